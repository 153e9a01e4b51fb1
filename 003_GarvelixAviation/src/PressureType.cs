namespace Garvelix.Aviation
{
    /// <summary>
    /// Enumerates units of pressure.
    /// </summary>
    public enum PressureType
    {
        /// <summary>
        /// Pressure measured in hectopascals.
        /// </summary>
        Hpa,

        /// <summary>
        /// Pressure measured in inches of mercury.
        /// </summary>
        Inches,
    }
}
