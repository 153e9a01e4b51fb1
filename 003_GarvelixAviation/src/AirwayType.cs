namespace Garvelix.Aviation
{
    using System.ComponentModel;

    /// <summary>
    /// Enumerates types of airway.
    /// </summary>
    public enum AirwayType : byte
    {
        /// <summary>
        /// Unknown airway class.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Class A airway.
        /// </summary>
        [Description("Class A")]
        ClassA = 1,

        /// <summary>
        /// Class B airway.
        /// </summary>
        [Description("Class B")]
        ClassB = 2,

        /// <summary>
        /// Class C airway.
        /// </summary>
        [Description("Class C")]
        ClassC = 3,

        /// <summary>
        /// Class D airway.
        /// </summary>
        [Description("Class D")]
        ClassD = 4,

        /// <summary>
        /// Class E airway.
        /// </summary>
        [Description("Class E")]
        ClassE = 5,

        /// <summary>
        /// Helicopter route airway.
        /// </summary>
        [Description("Helicopter Route")]
        HeliRoute = 6,

        /// <summary>
        /// VFR route airway.
        /// </summary>
        [Description("VFR Route")]
        VfrRoute = 7,

        /// <summary>
        /// ATS route airway.
        /// </summary>
        [Description("ATS Route")]
        AtsRoute = 8,

        /// <summary>
        /// Military route airway.
        /// </summary>
        [Description("Military Route")]
        MilitaryRoute = 9,

        /// <summary>
        /// GAFOR route airway.
        /// </summary>
        [Description("GAFOR Route")]
        GaforRoute = 10,

        /// <summary>
        /// Class E and TMZ airway.
        /// </summary>
        [Description("Class E and TMZ")]
        ClassETmz = 11,

        /// <summary>
        /// Mountain pass route airway.
        /// </summary>
        [Description("Mountain Pass Route")]
        PassRoute = 12,

        // Members the application uses that had none here.
        Arrival = 13,
        Corridor = 14,
        Flyway = 15,
        Gas = 16,
        HighLevel = 17,
        HighLevelAgasCid = 18,
        HighLevelRnavCid = 19,
        HoldingPattern = 20,
        LowLevel = 21,
        LowLevelAirway = 22,
        LowLevelRnav = 23,
        LowerAirway = 24,
        Mea = 25,
        MilAerobatic = 26,
        NdbLowLevelJet = 27,
        OceanicDesignatedRoute = 28,
        OceanicTrack = 29,
        OneMinute = 30,
        OnlyRnavWaypoints = 31,
        Plog = 32,
        PublishedDepartureRouteRnav = 33,
        River = 34,
        Rnav = 35,
        RnavHighLevelFuture = 36,
        Senet = 37,
        Sul = 38,
        TerminalArrival = 39,
        UpperAirway = 40,
        UpperGNSSAirway = 41,
        UpperRNAVAirway = 42,
        User = 43,
        UserAirway = 44,
        VeryLowLevelJet = 45,
        Vrp = 46,
        FlightLevel = 47,
        MatzCrossing = 48,
        NationalClassE = 49,
    }
}
