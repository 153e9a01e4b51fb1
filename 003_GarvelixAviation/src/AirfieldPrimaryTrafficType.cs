namespace Garvelix.Aviation
{
    /// <summary>
    /// Enumerates the expected values of the primary usage of an airfield.
    /// </summary>
    public enum AirfieldPrimaryTrafficType : int
    {
        /// <summary>
        /// The airfield is primarily to allow takeoffs and landings
        /// by powered conventional take-off and landing aircraft.
        /// </summary>
        Airfield,

        /// <summary>
        /// The airfield is primarily to allow takeoffs and landings
        /// by powered helicopters.
        /// </summary>
        Heliport,

        /// <summary>
        /// The airfield is primarily a seaplane base.
        /// </summary>
        SeaplaneBase,

        /// <summary>
        /// The airfield is primarily a microlight site.
        /// </summary>
        MicrolightSite,

        /// <summary>
        /// The airfield is primarily a gliding site.
        /// </summary>
        GlidingSite,

        /// <summary>
        /// The airfield is mostly disused.
        /// </summary>
        Disused,

        /// <summary>
        /// The airfield is used by balloons.
        /// </summary>
        BallooningSite,

        // Members the application uses that had none here.
        CivilIfrVfr = 7,
        CivilianMixed = 8,
        GA = 9,
        HelicopterAndMicrolight = 10,
        Military = 11,
        MilitaryMixed = 12,
        NotApplicable = 13,
        NotAvailableForVFR = 14,
        OperatedUsingFixedWingPowered = 15,
        Other = 16,
        Skydiving = 17,
    }
}
