/*
 * Holds the autopilot's current waypoint transition, null until set.
 */
namespace Garvelix.PelroZo.IO.Devices
{
    internal class AutopilotState
    {
        public AutopilotWaypointTransition Transition { get; set; }
    }
}
