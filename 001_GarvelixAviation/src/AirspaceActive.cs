namespace Garvelix.Aviation
{
    /// <summary>
    /// Represents days when airspace is actively enforced.
    /// </summary>
    public enum AirspaceActive : byte
    {
        /// <summary>
        /// Unspecified.
        /// </summary>
        Unspecified,
        /// <summary>
        /// Air space is active every day.
        /// </summary>
        EveryDay,
        /// <summary>
        /// Air space is active during the week days only.
        /// </summary>
        WeekDay,
        /// <summary>
        /// Air space is active when NOTAM is issued.
        /// </summary>
        ByNotam,
        /// <summary>
        /// Air space is active when published in an AUP.
        /// </summary>
        ByAup
    }
}
