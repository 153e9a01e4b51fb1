namespace Garvelix.Aviation
{
    /// <summary>
    /// Represents the type of airspeed.
    /// </summary>
    public enum AirspeedType
    {
        /// <summary>
        /// Which kind of airspeed a value is.
        /// </summary>
        Indicated,
        True
    }
}
