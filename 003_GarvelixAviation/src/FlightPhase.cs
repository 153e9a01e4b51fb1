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
        Descent,

        // Members the application uses that had none here.
        Approach = 3,
        Departure = 4,
        Unspecified = 5,
    }
}
