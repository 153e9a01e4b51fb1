namespace Garvelix.Aviation
{
    /// <summary>
    /// Enumerates the traffic a NOTAM applies to.
    /// </summary>
    public enum NotamTraffic : byte
    {
        /// <summary>
        /// Unknown traffic.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// IFR traffic.
        /// </summary>
        Ifr = 1,

        /// <summary>
        /// VFR traffic.
        /// </summary>
        Vfr = 2,

        /// <summary>
        /// IFR and VFR traffic.
        /// </summary>
        IfrVfr = 3,

        /// <summary>
        /// Checklist.
        /// </summary>
        Checklist = 4,

        // Members the application uses that had none here.
        All = 5,
    }
}
