namespace Garvelix.Aviation
{
    using System.ComponentModel;

    /// <summary>
    /// Enumerates types of Visual Reporting Point.
    /// </summary>
    public enum ReportingPointType
    {
        /// <summary>
        /// A visual reporting point.
        /// </summary>
        [Description("Visual Reporting Point")]
        VisualReportingPoint = 0,

        /// <summary>
        /// A disused airfield.
        /// </summary>
        [Description("Disused Airfield")]
        DisusedAirfield = 1,

        /// <summary>
        /// Mandatory reporting point.
        /// </summary>
        [Description("Mandatory VFR Reporting Point")]
        Mandatory = 2,

        /// <summary>
        /// Helicopter reporting point.
        /// </summary>
        [Description("Helicopter Reporting Point")]
        HelicopterReportingPoint = 3,

        /// <summary>
        /// Airways reporting point.
        /// </summary>
        [Description("Airways Reporting Point")]
        AirwaysReportingPoint = 4,

        /// <summary>
        /// Glider turning point.
        /// </summary>
        [Description("Glider Turning Point")]
        GliderTurningPoint = 5,

        /// <summary>
        /// Aerodrome designated point.
        /// </summary>
        [Description("Aerodrome Designated Point")]
        AerodromeDesignatedPoint = 6,
    }
}
