using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.IO
{
	internal static partial class ExporterUtilities
	{
		/// <summary>
		/// Positions in files written elsewhere are rounded, so a point that names no waypoint
		/// exactly is moved onto a waypoint within the close-match distance. A point given as plain
		/// coordinates keeps its position.
		/// </summary>
		public static void FixImportedPosition(WaypointManager waypointManager, ref EarthPosition position, ref ResolvedWaypointType type)
		{
			if (type == ResolvedWaypointType.Coordinates || waypointManager.ResolveWaypoint(position) != null)
				return;

			Waypoint waypoint = waypointManager.ResolveOrFindCloseWaypoint(position);
			if (waypoint != null)
				position = waypoint.Position;
		}
	}
}
