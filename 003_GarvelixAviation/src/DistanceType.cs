namespace Garvelix.Aviation
{
    /// <summary>
    /// Enumerates types of distance measurements.
    /// </summary>
    public enum DistanceType
    {
        /// <summary>
        /// Distance measured in nautical miles.
        /// </summary>
        NauticalMiles,

        /// <summary>
        /// Distance measured in statute miles.
        /// </summary>
        StatuteMiles,

        /// <summary>
        /// Distance measured in kilometres.
        /// </summary>
        Kilometres,
    }
}
