namespace Garvelix.Aviation
{
    /// <summary>
    /// Represents the direction of the traffic pattern.
    /// </summary>
    public enum CircuitDirection : byte
    {
        /// <summary>
        /// Byte-sized circuit side.
        /// </summary>
        LeftHand,
        RightHand
    }
}
