/*
 * Kinds of waypoint that a nearest-waypoint lookup can be asked for.
 */
namespace Garvelix.PelroZo.Navigation;

internal enum NearestWaypointType
	{
		Airfield,
		VRP,
		DesignatedPoint,
		TownCity,
		RadioNavaid
	}
