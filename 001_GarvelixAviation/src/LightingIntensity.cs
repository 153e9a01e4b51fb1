namespace Garvelix.Aviation
{
    /// <summary>
    /// Represents intensity of lighting
    /// </summary>
    public enum LightingIntensity : byte
    {
        /// <summary>
        /// Byte-sized; None is zero.
        /// </summary>
        None,
        Low,
        Medium,
        High
    }
}
