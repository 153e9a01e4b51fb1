namespace Garvelix.Aviation
{
    /// <summary>
    /// Enumerates light intensities.
    /// </summary>
    public enum LightingIntensity : byte
    {
        /// <summary>
        /// No lighting.
        /// </summary>
        None = 0,

        /// <summary>
        /// Low light intensity.
        /// </summary>
        Low = 1,

        /// <summary>
        /// Medium light intensity.
        /// </summary>
        Medium = 2,

        /// <summary>
        /// High light intensity.
        /// </summary>
        High = 3,
    }
}
