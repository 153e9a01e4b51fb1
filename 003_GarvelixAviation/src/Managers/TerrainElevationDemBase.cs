/*
 * Base for elevation models: subclasses supply metre values, and the Feet methods convert them
 * while keeping NaN as the no-data result.
 */
using System;
using Garvelix.Mapping;

namespace Garvelix.Aviation.Managers
{
    public abstract class TerrainElevationDemBase
    {
        protected TerrainElevationDemBase()
        {
        }

        public abstract double GetInterpolatedElevationMetres(EarthPosition position);

        public double GetInterpolatedElevationFeet(EarthPosition position)
        {
            double d = GetInterpolatedElevationMetres(position);
            if (!Double.IsNaN(d))
                d *= 3.2808399;
            return d;
        }
        public abstract double GetElevationMetres(EarthPosition position);

        public double GetElevationFeet(EarthPosition position)
        {
            double d = GetElevationMetres(position);
            if (!Double.IsNaN(d))
                d *= 3.2808399;
            return d;
        }
    }
}
