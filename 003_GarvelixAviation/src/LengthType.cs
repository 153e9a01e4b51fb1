namespace Garvelix.Aviation
{
    /// <summary>
    /// Enumerates units of length.
    /// </summary>
    public enum LengthType
    {
        /// <summary>
        /// Length measured in metres.
        /// </summary>
        Metres,

        /// <summary>
        /// Length measured in feet.
        /// </summary>
        Feet,
    }
}
