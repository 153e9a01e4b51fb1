namespace Garvelix.Aviation
{
    /// <summary>
    /// Enumerates types of position notation.
    /// </summary>
    public enum PositionType
    {
        /// <summary>
        /// 12-3-4 notation.
        /// </summary>
        Dms,

        /// <summary>
        /// 12-3.456 notation.
        /// </summary>
        Dm,

        /// <summary>
        /// Degree decimal notation.
        /// </summary>
        Degrees,
    }
}
