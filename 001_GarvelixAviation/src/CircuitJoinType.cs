namespace Garvelix.Aviation
{
    /// <summary>
    /// Represents method for joining the circuit
    /// </summary>
    public enum CircuitJoinType : byte
    {
        /// <summary>
        /// Byte-sized ways to join a circuit.
        /// </summary>
        Downwind,
        Base,
        LongFinals,
        StandardOverhead,
        StandardDownwind45,
        StandardDownwind90
    }
}
