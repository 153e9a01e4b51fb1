namespace Garvelix.PelroZo.Navigation.Instruments
{
    /// <summary>
    /// What the time instrument shows, in the order a tap cycles through them: time of arrival
    /// or time en route, at the next waypoint or at the end of the route.
    /// </summary>
    enum EtaEteDisplayMode
    {
        EtaNext,
        EteNext,
        EtaEnd,
        EteEnd
    }
}
