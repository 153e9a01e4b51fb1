/*
 * Specializes the base position entity manager for PointGeography and passes the map data to it.
 */
using Garvelix.Mapping.Managers;

namespace Garvelix.Aviation.Managers
{
    public class PointGeographyManager : PositionEntityManager<PointGeography>
    {
        public PointGeographyManager(MapDataManager mapData)
            : base(mapData)
        {
        }
    }
}
