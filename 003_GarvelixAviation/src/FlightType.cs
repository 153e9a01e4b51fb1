namespace Garvelix.Aviation
{
    /// <summary>
    /// Enumerates types of flights.
    /// </summary>
    public enum FlightType
    {
        /// <summary>
        /// Scheduled commercial flight type.
        /// </summary>
        Scheduled,

        /// <summary>
        /// Non-scheduled flight type.
        /// </summary>
        NonScheduled,

        /// <summary>
        /// General aviation flight type.
        /// </summary>
        General,

        /// <summary>
        /// Military flight type.
        /// </summary>
        Military,

        /// <summary>
        /// Training flight type.
        /// </summary>
        Training,

        // Members the application uses that had none here.
        Exercise = 5,
        Tactical = 6,
        Vfr = 7,
    }
}
