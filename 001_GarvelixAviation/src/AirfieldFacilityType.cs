namespace Garvelix.Aviation
{
    /// <summary>
    /// Represents a facility type of a given airfield.
    /// </summary>
    public enum AirfieldFacilityType
    {
        /// <summary>
        /// The kind of facility an airfield is.
        /// </summary>
        Civilian,
        Military,
        PrivateAerodrome,
        Hospital,
        OffshorePlatform,
    }
}
