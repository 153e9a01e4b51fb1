namespace Garvelix.Aviation
{
    /// <summary>
    /// Represents availability of an airfield.
    /// </summary>
    public enum AirfieldAvailability
    {
        /// <summary>
        /// Whether an airfield is open to the public.
        /// </summary>
        Private,
        Public,
        Unknown,
    }
}
