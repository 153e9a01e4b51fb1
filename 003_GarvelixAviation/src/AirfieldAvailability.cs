namespace Garvelix.Aviation
{
    /// <summary>
    /// Enumerates the availability of an airfield.
    /// </summary>
    public enum AirfieldAvailability
    {
        /// <summary>
        /// The airfield is private.
        /// </summary>
        Private,

        /// <summary>
        /// The airfield is public.
        /// </summary>
        Public,

        /// <summary>
        /// The availability is unknown.
        /// </summary>
        Unknown,

        // Members the application uses that had none here.
        Closed = 3,
        CustomsOnRequest = 4,
        Military = 5,
        PPR = 6,
    }
}
