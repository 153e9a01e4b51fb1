namespace Garvelix.Aviation
{
    public enum FlightPhase
    {
        /// <summary>
        /// Cruise is zero, the default.
        /// </summary>
        Cruise,
        Climb,
        Descent
    }
}
