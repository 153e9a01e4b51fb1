namespace Garvelix.Aviation
{
    /// <summary>
    /// Represents direction of an airway.
    /// </summary>
    public enum AirwayDirection : byte
    {
        /// <summary>
        /// Byte-sized direction of travel along an airway.
        /// </summary>
        Unidirectional,
        Forwards,
        Backwards,
        ForwardsAndBackwards
    }
}
