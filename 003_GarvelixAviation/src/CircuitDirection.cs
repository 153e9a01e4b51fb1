namespace Garvelix.Aviation
{
    /// <summary>
    /// Enumerates circuit directions.
    /// </summary>
    public enum CircuitDirection : byte
    {
        /// <summary>
        /// Left hand circuit.
        /// </summary>
        LeftHand = 0,

        /// <summary>
        /// Right hand circuit.
        /// </summary>
        RightHand = 1,
    }
}
