namespace Garvelix.Aviation
{
    public enum FlightRules
    {
        /// <summary>
        /// Ifr is zero, the default.
        /// </summary>
        Ifr,
        Vfr,
        IfrToVfr,
        VfrToIfr,
    }
}
