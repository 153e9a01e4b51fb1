namespace Garvelix.Aviation
{
    public enum CruisingLevelType
    {
        /// <summary>
        /// Ways a cruising level can be given.
        /// </summary>
        FlightLevel,
        Altitude,
        StandardLevel,
        Metric,
        Vfr,
    }
}
