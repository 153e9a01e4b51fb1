/*
 * Names the screens or modes from which waypoint tools are opened.
 */
namespace Garvelix.PelroZo.Planning
{
    enum WaypointToolsScreenContext
    {
        WhatsHereScreenMainMap,
        WhatsHereScreenVirtualRadar,
        InFlightFind,
        PlanningEdit,
    }
}
