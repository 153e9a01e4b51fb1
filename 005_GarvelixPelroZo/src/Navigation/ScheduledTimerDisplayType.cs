namespace Garvelix.PelroZo.Navigation
{
    /// <summary>
    /// How an expired timer is shown: as a transient alert or as a persistent warning.
    /// </summary>
    public enum ScheduledTimerDisplayType
    {
        Warning,
        Alert
    }
}
