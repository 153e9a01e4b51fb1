/*
 * Manages visual reporting points through the generic position-entity base and adds no members.
 */
using Garvelix.Mapping.Managers;

namespace Garvelix.Aviation.Managers
{
    public class VisualReportingPointManager : PositionEntityManager<VisualReportingPoint>
    {
        public VisualReportingPointManager(MapDataManager entityLoader)
            : base(entityLoader)
        {
        }
    }
}
