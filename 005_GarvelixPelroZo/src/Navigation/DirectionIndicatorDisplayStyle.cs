namespace Garvelix.PelroZo.Navigation
{
    /// <summary>
    /// The direction indicator shown in flight: the track wheel, the HSI, the course correction
    /// indicator, or a fixed strip at the top.
    /// </summary>
    public enum DirectionIndicatorDisplayStyle
    {
        Wheel,
        Hsi,
        Cci,
        FixedTop
    }
}
