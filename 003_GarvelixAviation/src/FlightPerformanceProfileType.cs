namespace Garvelix.Aviation
{
    /// <summary>
    /// Enumerates types of flight performance profiles.
    /// </summary>
    public enum FlightPerformanceProfileType
    {
        /// <summary>
        /// Climb profile.
        /// </summary>
        Climb,

        /// <summary>
        /// Cruise profile.
        /// </summary>
        Cruise,

        /// <summary>
        /// Descent profile.
        /// </summary>
        Descent,
    }
}
