namespace Garvelix.PelroZo.Navigation
{
    /// <summary>
    /// When the glide range is shown: never, only while over water, or always.
    /// </summary>
    public enum GlideSafeMode
    {
        Off,
        WhenOverWater,
        On
    }
}
