namespace Garvelix.PelroZo.Navigation
{
    /// <summary>
    /// Threat of another aircraft. The first values follow the FLARM alarm level (0 no alarm,
    /// 1 low level, 2 important, 3 urgent), which the PFLAA/PFLAU parsers cast straight in;
    /// None is the same value as NoThreat. Unspecified marks an alarm level that can't be used
    /// as a collision warning (a PilotAware level on a bearingless sighting).
    /// </summary>
    enum AircraftThreatType
    {
        NoThreat = 0,
        None = NoThreat,
        LowLevel = 1,
        Important = 2,
        Urgent = 3,
        Unspecified = 4
    }
}
