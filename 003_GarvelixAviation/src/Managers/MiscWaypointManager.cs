/*
 * Declares a waypoint manager that adds nothing to PositionEntityManager beyond binding it to
 * Waypoint.
 */
using Garvelix.Mapping;
using Garvelix.Mapping.Managers;

namespace Garvelix.Aviation.Managers
{
    public class MiscWaypointManager : PositionEntityManager<Waypoint>
    {
        public MiscWaypointManager(MapDataManager entityLoader)
            : base(entityLoader)
        {
        }
    }
}
