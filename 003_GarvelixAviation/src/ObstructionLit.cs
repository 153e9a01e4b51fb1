namespace Garvelix.Aviation
{
    /// <summary>
    /// Enumerates types of obstruction lighting.
    /// </summary>
    public enum ObstructionLit : byte
    {
        /// <summary>
        /// Obstruction is unlit.
        /// </summary>
        No,

        /// <summary>
        /// Obstruction is lit.
        /// </summary>
        Yes,

        /// <summary>
        /// It's unknown whether obstruction is lit.
        /// </summary>
        Unknown,
    }
}
