namespace Garvelix.Aviation
{
    /// <summary>
    /// Represents the source of magnetic declination
    /// </summary>
    public enum MagneticDeclinationSource
    {
        /// <summary>
        /// Where a declination value came from; Unknown is zero.
        /// </summary>
        Unknown,
        Specified,
        Calculated
    }
}
