namespace Garvelix.Aviation
{
    /// <summary>
    /// Represents whether an obstacle has lights.
    /// </summary>
    public enum ObstructionLit : byte
    {
        /// <summary>
        /// Byte-sized; Unknown is 2, not zero, so zero means No.
        /// </summary>
        No,
        Yes,
        Unknown
    }
}
