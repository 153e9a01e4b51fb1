namespace Garvelix.Aviation
{
    public enum FlightType
    {
        /// <summary>
        /// Categories of flight.
        /// </summary>
        Scheduled,
        NonScheduled,
        General,
        Military,
        Training,
    }
}
