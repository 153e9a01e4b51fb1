/*
 * Plain data holders for a route: an array of waypoints, each pairing an identifier with an earth
 * position, plus an integer index into that array for the next waypoint.
 */
using Garvelix.Aviation;

namespace Garvelix.PelroZo.IO.Devices
{
    class AutopilotRouteTransfer
    {
        public AutopilotRouteWaypoint[] Waypoints { get; set; }
        public int NextWaypointIndex { get; set; }
    }

    class AutopilotRouteWaypoint
    {
        public AutopilotRouteWaypoint(string identifier, Garvelix.Mapping.EarthPosition position)
        {
            Identifier = identifier;
            Position = position;
        }

        public string Identifier { get; set; }
        public Garvelix.Mapping.EarthPosition Position { get; set; }
    }
}
