using System.ComponentModel;

namespace Garvelix.Aviation
{
    /// <summary>
    /// Represents the type of a visual reporting point.
    /// </summary>
    public enum NewWaypointType
    {
        /// <summary>
        /// A Visual Reporting Point.
        /// </summary>
        [Description("Visual Reporting Point")]
        VisualReportingPoint,
        /// <summary>
        /// A disused airfield.
        /// </summary>
        [Description("Disused Airfield")]
        DisusedAirfield,
        /// <summary>
        /// A Mandatory VFR Reporting Point.
        /// </summary>
        [Description("Mandatory VFR Reporting Point")]
        Mandatory,
        /// <summary>
        /// A Helicopter Reporting Point.
        /// </summary>
        [Description("Helicopter Reporting Point")]
        HelicopterReportingPoint,
        /// <summary>
        /// An Airways Reporting or Holding Point.
        /// </summary>
        [Description("Airways Reporting Point")]
        AirwaysReportingPoint,
        /// <summary>
        /// A Glider Turning Point.
        /// </summary>
        [Description("Glider Turning Point")]
        GliderTurningPoint,
        /// <summary>
        /// Aerodrome Designated Point.
        /// </summary>
        [Description("Aerodrome Designated Point")]
        AerodromeDesignatedPoint,
    }
}
