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

        // Members the application uses that had none here.
        Aerodrome = 7,
        Airfield = 8,
        Airspace = 9,
        CausewayCrossing = 10,
        Circuit = 11,
        DesignatedWp = 12,
        Discretionary = 13,
        EnRouteReportingPoint = 14,
        Holding = 15,
        Instrument = 16,
        Intersection = 17,
        IntersectionOrIntegratedTransitionWaypoint = 18,
        Irp = 19,
        Joining = 20,
        LighthouseOrBeacon = 21,
        Navigation = 22,
        NondesignatedVfrReportingPoint = 23,
        Normal = 24,
        NotSpecified = 25,
        Remote = 26,
        RemoteInactive = 27,
        Reporting = 28,
        ReportingPoint = 29,
        ReportingPointInTma = 30,
        TemporaryReportingPoint = 31,
        Decoy = 32,
        Optional = 33,
        VisualSignificantPoint = 34,
    }
}
