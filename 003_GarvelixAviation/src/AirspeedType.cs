namespace Garvelix.Aviation
{
    /// <summary>
    /// Enumerates types of airspeeds.
    /// </summary>
    public enum AirspeedType
    {
        /// <summary>
        /// Indicated airspeed.
        /// </summary>
        Indicated,

        /// <summary>
        /// True airspeed.
        /// </summary>
        True,

        // Members the application uses that had none here.
        Calibrated = 2,
    }
}
