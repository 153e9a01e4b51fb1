namespace Garvelix.Aviation
{
    /// <summary>
    /// Enumerates types of circuit position joins.
    /// </summary>
    public enum CircuitJoinType : byte
    {
        /// <summary>
        /// Downwind leg join.
        /// </summary>
        Downwind = 0,

        /// <summary>
        /// Base leg join.
        /// </summary>
        Base = 1,

        /// <summary>
        /// Long finals leg join.
        /// </summary>
        LongFinals = 2,

        /// <summary>
        /// Standard overhead join.
        /// </summary>
        StandardOverhead = 3,

        /// <summary>
        /// Standard 45 degrees downwind leg join.
        /// </summary>
        StandardDownwind45 = 4,

        /// <summary>
        /// Standard 90 degrees downwind leg join.
        /// </summary>
        StandardDownwind90 = 5,

        // Members the application uses that had none here.
        Crosswind = 6,
        Straight = 7,
        WideRight = 8,
    }
}
