namespace Garvelix.Aviation
{
    /// <summary>
    /// Enumerates the types of facilities within an airfield.
    /// </summary>
    public enum AirfieldFacilityType
    {
        /// <summary>
        /// The airfield is a civilian facility.
        /// </summary>
        Civilian,

        /// <summary>
        /// The airfield is a military facility.
        /// </summary>
        Military,

        /// <summary>
        /// The airfield is a private airfield.
        /// </summary>
        PrivateAerodrome,

        /// <summary>
        /// The airfield is a hospital.
        /// </summary>
        Hospital,

        /// <summary>
        /// The airfield is an offshore platform.
        /// </summary>
        OffshorePlatform,

        // Members the application uses that had none here.
        Helipad = 5,
        Heliport = 6,
        MilitaryAirfieldWithPublicTraffic = 7,
        MinorMilitaryAirfieldWithPublicTraffic = 8,
        PaveRunway = 9,
        MilitaryHeliport = 10,
        PrivateHeliport = 11,
    }
}
