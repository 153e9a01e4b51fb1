namespace Garvelix.Aviation
{
    /// <summary>
    /// Enumerates sides of passing.
    /// </summary>
    public enum PassingSide
    {
        /// <summary>
        /// Pass on the left.
        /// </summary>
        Left,

        /// <summary>
        /// Pass on the right.
        /// </summary>
        Right
    }
}
