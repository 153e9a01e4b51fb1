namespace Garvelix.Aviation
{
    /// <summary>
    /// Enumerates flight rules of flights.
    /// </summary>
    public enum FlightRules
    {
        /// <summary>
        /// Flight is flying IFR.
        /// </summary>
        Ifr,

        /// <summary>
        /// Flight is flying pure VFR.
        /// </summary>
        Vfr,

        /// <summary>
        /// Flight began as IFR and has switched to VFR afterwards.
        /// </summary>
        IfrToVfr,

        /// <summary>
        /// Flight began as VFR and has switched to IFR afterwards.
        /// </summary>
        VfrToIfr
    }
}
