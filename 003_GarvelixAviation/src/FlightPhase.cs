namespace Garvelix.Aviation
{
    /// <summary>
    /// Enumerates phases of flight.
    /// </summary>
    public enum FlightPhase
    {
        /// <summary>
        /// Cruise.
        /// </summary>
        Cruise, 

        /// <summary>
        /// Climb.
        /// </summary>
        Climb,

        /// <summary>
        /// Descent.
        /// </summary>
        Descent
    }
}
