/*
 * Scans the managed spot elevations for the highest one whose position lies inside the given
 * clipping region.
 */
using Garvelix.Mapping;
using Garvelix.Mapping.Managers;

namespace Garvelix.Aviation.Managers
{
    public class SpotElevationManager : PositionEntityManager<SpotElevation>
    {
        public SpotElevationManager(MapDataManager entityLoader)
            : base(entityLoader)
        {
        }

        public SpotElevation GetHighestSpotElevation(EarthClippingRegion region)
        {
            SpotElevation result = null;

            // Starting at zero means only positive elevations can win; if none qualify, null is
            // returned.
            int maxElevation = 0;

            foreach (SpotElevation se in this)
            {
                // The strict comparison keeps the first of equal maxima, and the region test runs
                // only for candidates that beat the current maximum.
                if (se.Elevation > maxElevation)
                {
                    var geometry = (PositionGeometry)se.Geometry;
                    if (region.Contains(geometry.Position))
                    {
                        maxElevation = se.Elevation;
                        result = se;
                    }
                }
            }

            return result;
        }
    }
}
