namespace Garvelix.Aviation
{
    /// <summary>
    /// Enumerates types of cruising speed.
    /// </summary>
    public enum CruisingSpeedType
    {
        /// <summary>
        /// Speed measured in knots.
        /// </summary>
        Knots,

        /// <summary>
        /// Speed measured in Mach.
        /// </summary>
        Mach,
        
        /// <summary>
        /// Speed measure in Km/h.
        /// </summary>
        Kmph,
    }
}
