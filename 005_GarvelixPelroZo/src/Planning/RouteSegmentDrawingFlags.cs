using System;

namespace Garvelix.PelroZo.Planning
{
    /// <summary>
    /// How a route segment is drawn; the flags combine.
    /// </summary>
    [Flags]
    internal enum RouteSegmentDrawingFlags
    {
        None = 0,
        /// <summary>The segment crosses airspace or terrain it should not: red.</summary>
        Danger = 1,
        /// <summary>The segment is under the pointer or selected: blended with the selection colour.</summary>
        Hot = 2,
        /// <summary>The route is being dragged: faded.</summary>
        DragInProgress = 4,
        /// <summary>Only the line is drawn, without the polygon and its arrows.</summary>
        SkipPolygon = 8,
        /// <summary>The leg being flown: marked along its line.</summary>
        CurrentlyNavigating = 16
    }
}
