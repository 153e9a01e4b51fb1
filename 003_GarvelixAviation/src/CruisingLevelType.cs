namespace Garvelix.Aviation
{
    /// <summary>
    /// Enumerates types of cruising level.
    /// </summary>
    public enum CruisingLevelType
    {
        /// <summary>
        /// Flight level cruising level type.
        /// </summary>
        FlightLevel,

        /// <summary>
        /// Altitude cruising level type.
        /// </summary>
        Altitude,

        /// <summary>
        /// Standard level cruising level type.
        /// </summary>
        StandardLevel,

        /// <summary>
        /// Metric cruising level type.
        /// </summary>
        Metric,

        /// <summary>
        /// VFR cruising level type.
        /// </summary>
        Vfr,
    }
}
