namespace Garvelix.Aviation;

using System.ComponentModel;

/// <summary>
/// Full list of waypoint types.
/// </summary>
public enum NewWaypointType
{
    /// <summary>
    /// Visual Reporting Point
    /// </summary>
    [Description("Visual Reporting Point")]        
    VisualReportingPoint,

    /// <summary>
    /// Disused Airfield
    /// </summary>
    [Description("Disused Airfield")]
    DisusedAirfield,

    /// <summary>
    /// Mandatory VFR Reporting Point
    /// </summary>
    [Description("Mandatory VFR Reporting Point")]
    Mandatory,

    /// <summary>
    /// Helicopter Reporting Point
    /// </summary>
    [Description("Helicopter Reporting Point")]
    HelicopterReportingPoint,

    /// <summary>
    /// Airways Reporting Point
    /// </summary>
    [Description("Airways Reporting Point")]
    AirwaysReportingPoint,

    /// <summary>
    /// Glider Turning Point
    /// </summary>
    [Description("Glider Turning Point")]
    GliderTurningPoint,

    /// <summary>
    /// Aerodrome Designated Point
    /// </summary>
    [Description("Aerodrome Designated Point")]
    AerodromeDesignatedPoint
}
