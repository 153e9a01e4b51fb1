namespace Garvelix.Aviation
{
    /// <summary>
    /// Defines the type of a FlightPerformanceProfile.
    /// </summary>
    public enum FlightPerformanceProfileType
    {
        /// <summary>
        /// Profile kinds for climb, cruise and descent.
        /// </summary>
        Climb,
        Cruise,
        Descent
    }
}
