/*
 * Holds visual reporting points, adding nothing beyond the PositionEntityManager base.
 */
namespace Garvelix.Aviation.Managers
{
	using Garvelix.Mapping.Managers;

	public class VisualReportingPointManager : PositionEntityManager<VisualReportingPoint>
	{
		public VisualReportingPointManager(MapDataManager entityLoader)
			: base(entityLoader)
		{
		}
	}
}
