/*
 * Holds spot elevations and finds the highest one inside a region by scanning every entity.
 */
namespace Garvelix.Aviation.Managers
{
	using System;
	using Garvelix.Mapping;
	using Garvelix.Mapping.Managers;

	public class SpotElevation2Manager : PositionEntityManager<SpotElevation>
	{
		public SpotElevation2Manager(MapDataManager entityLoader)
			: base(entityLoader)
		{
		}
		
		public SpotElevation GetHighestSpotElevation(SphereRegion region)
		{
			SpotElevation result = null;
			// Starting at 0 means heights of zero feet or less are never returned; on a tie, the
			// first one found is kept.
			int maximumElevation = 0;

			foreach (SpotElevation se in this)
			{
				if (se.ElevationFeet > maximumElevation && region.Contains(se.Position))
				{
					maximumElevation = se.ElevationFeet;
					result = se;
				}
			}

			return result;
		}
	}
}
