namespace Garvelix.Aviation
{
    /// <summary>
    /// Enumerates types of Airspace.
    /// </summary>
    public enum AirspaceType
    {
        /// <summary>
        /// Not known what type of airspace this is.
        /// </summary>
        Unknown,

        /// <summary>
        /// This airspace is a danger area.
        /// </summary>
        DangerArea,

        /// <summary>
        /// This airspace is a prohibited area.
        /// </summary>
        ProhibitedArea,

        /// <summary>
        /// This airspace is a restricted area.
        /// </summary>
        RestrictedArea,

        /// <summary>
        /// This airspace is designated for sporting activities.
        /// </summary>
        Sporting,

        /// <summary>
        /// This airspace is designated for parachuting activities.
        /// </summary>
        Parachuting,

        /// <summary>
        /// This airspace is designated as an airway.
        /// </summary>
        Airway,

        /// <summary>
        /// This airspace is CTR or CTA.
        /// </summary>
        CtrCta,

        /// <summary>
        /// This airspace is MATZ.
        /// </summary>
        Matz,

        /// <summary>
        /// This airspace is ATZ.
        /// </summary>
        Atz,

        /// <summary>
        /// This airspace is a notam area.
        /// </summary>
        Notam,

        /// <summary>
        /// The airspace is of class 'other'.
        /// </summary>
        Other,

        /// <summary>
        /// The airspace is a flight information region.
        /// </summary>
        Fir,

        /// <summary>
        /// The airspace is a radio area.
        /// </summary>
        Radio,

        /// <summary>
        /// The airspace is a transponder mandatory zone.
        /// </summary>
        TransponderMandatoryZone,

        /// <summary>
        /// The airspace is a radio mandatory zone.
        /// </summary>
        RadioMandatoryZone,

        /// <summary>
        /// The airspace is a nature zone.
        /// </summary>
        NatureZone,

        // Members the application uses that had none here.
        Activity = 17,
        AdiznFirst = 18,
        Advisory = 19,
        AerialSport = 20,
        Aerial_Firing = 21,
        Atzb = 22,
        BirdSanctuary = 23,
        Bird_Sanctuary = 24,
        Category_G = 25,
        Class = 26,
        ClassA = 27,
        ClassB = 28,
        ClassC = 29,
        ClassCTZ = 30,
        ClassD = 31,
        ClassDTZ = 32,
        ClassE = 33,
        ClassF = 34,
        Clearance = 35,
        Cleared = 36,
        Cloud = 37,
        Control = 38,
        ControlAreaExtension = 39,
        ControlZone = 40,
        ControlledEsterelWest = 41,
        ControlledLower = 42,
        ControlledTma = 43,
        ControlledUpper = 44,
        Controller = 45,
        DangerExercise = 46,
        Edsz = 47,
        FIRUIR = 48,
        FIS = 49,
        FISSector = 50,
        Farfus = 51,
        Fis = 52,
        FormationArea = 53,
        GliderProhibited = 54,
        GliderSector = 55,
        Glider_Site = 56,
        Gliding = 57,
        Hazard = 58,
        Hazardous = 59,
        Info = 60,
        Information = 61,
        LowFlying = 62,
        LowFlyingArea = 63,
        MOA = 64,
        Mandatory = 65,
        Microlight_Training_Area = 66,
        Military = 67,
        MilitaryTrainingArea = 68,
        Mrt = 69,
        NOTAMDefaultBoundingBox = 70,
        Nas = 71,
        NetworkRadio6500 = 72,
        NetworkRadioSixHundred = 73,
        Nitra = 74,
        NoFlyZone = 75,
        NoGliding = 76,
        NonControlled = 77,
        OtherRadioService = 78,
        OutsideControlledAirspace = 79,
        Radar = 80,
        RadioMandatoryZoneExtension = 81,
        RestrictedAreaExtent = 82,
        Special = 83,
        SportsActivity = 84,
        TemporaryNotam = 85,
        TemporaryReservation = 86,
        TemporaryRestrictedArea = 87,
        Terminal = 88,
        TerminalControlArea = 90,
        TerminalManoeuvringArea = 91,
        TerminalRouteAreaLower = 92,
        TerminalRouteAreaUpper = 93,
        TraceableNotam = 94,
        TrafficCircuitArea = 95,
        Training = 96,
        UpperFIR = 97,
        UpperInformation = 98,
        Utl = 99,
        WildlifeSanctuary = 100,
        AreaSixHundred = 101,
        DeclaredAirspace = 102,
        NotifiedAirspace = 103,
        TemporaryReservedArea = 104,
    }
}
