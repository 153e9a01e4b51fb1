namespace Garvelix.PelroZo.Navigation
{
    /// <summary>
    /// Reception of a PilotAware ground station, as GroundstationMonitoring grades it.
    /// </summary>
    enum GroundstationStrength
    {
        Poor,
        Medium,
        Good
    }
}
