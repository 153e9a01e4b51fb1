namespace Garvelix.PelroZo.Navigation.Instruments
{
    /// <summary>
    /// What the distance instrument shows: distance to the next waypoint, to the end of the
    /// route, or to the runway threshold on an approach.
    /// </summary>
    enum DistanceInstrumentDisplayMode
    {
        DistanceNext,
        DistanceEnd,
        DistanceThreshold
    }
}
