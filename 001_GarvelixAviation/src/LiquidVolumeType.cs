namespace Garvelix.Aviation
{
    /// <summary>
    /// Represents the units of liquid volume measurement.
    /// </summary>
    public enum LiquidVolumeType
    {
        /// <summary>
        /// Units for liquid volume.
        /// </summary>
        Litres,
        USGallons,
        ImperialGallons
    }
}
