/*
 * Defines elevation models where subclasses supply metre lookups, both exact and interpolated, and
 * the two feet methods wrap them. The feet methods multiply by 3.2808399 and pass NaN through
 * unchanged as a no-data result, so 100 m comes back as 328.08399 ft.
 */
using System;
using Garvelix.Mapping;

namespace Garvelix.Aviation.Managers
{
    public abstract class TerrainElevationDemBase
    {        
        public abstract double GetInterpolatedElevationMetres(EarthPosition position);
        public abstract double GetElevationMetres(EarthPosition position);

        protected TerrainElevationDemBase()
		{

		}

		public double GetInterpolatedElevationFeet(EarthPosition position)
		{
			//Convert to feet
			double result = GetInterpolatedElevationMetres(position);
			if (!double.IsNaN(result))
				result *= 3.2808399;
			return result;
		}

		public double GetElevationFeet(EarthPosition position)
		{
			//Convert to feet
			double result = GetElevationMetres(position);
			if (!double.IsNaN(result))
				result *= 3.2808399;
			return result;
		}
	}
}
