namespace Garvelix.Aviation
{
    /// <summary>
    /// Enumerates sources of magnetic declination values.
    /// </summary>
    public enum MagneticDeclinationSource
    {
        /// <summary>
        /// The source is unknown.
        /// </summary>
        Unknown,

        /// <summary>
        /// The declination was specified.
        /// </summary>
        Specified,

        /// <summary>
        /// The declination was calculated.
        /// </summary>
        Calculated,
    }
}
