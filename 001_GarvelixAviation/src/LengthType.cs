namespace Garvelix.Aviation
{
    /// <summary>
    /// Represents a distance unit
    /// </summary>
    public enum LengthType
    {
        /// <summary>
        /// Units for lengths.
        /// </summary>
        Metres,
        Feet,
    }
}
