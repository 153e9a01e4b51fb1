namespace Garvelix.Aviation
{
    /// <summary>
    /// Enumerates units of liquid volume.
    /// </summary>
    public enum LiquidVolumeType
    {
        /// <summary>
        /// Volume measured in litres.
        /// </summary>
        Litres,

        /// <summary>
        /// Volume measured in US gallons.
        /// </summary>
        USGallons,

        /// <summary>
        /// Volume measured in imperial gallons.
        /// </summary>
        ImperialGallons,
    }
}
