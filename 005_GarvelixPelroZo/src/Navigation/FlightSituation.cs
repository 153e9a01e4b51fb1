namespace Garvelix.PelroZo.Navigation
{
    /// <summary>
    /// What the aircraft is doing, as SituationService judges it from the GPS data: None without
    /// a device or usable data, Stopped on the ground or slow and low, Flying once the aircraft
    /// meets its flying criteria.
    /// </summary>
    enum FlightSituation
    {
        None,
        Stopped,
        Flying
    }
}
