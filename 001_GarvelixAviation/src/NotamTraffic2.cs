namespace Garvelix.Aviation
{
    public enum NotamTraffic2
    {
        /// <summary>
        /// Unknown is zero, the default.
        /// </summary>
        Unknown,
        Ifr,
        Vfr,
        IfrVfr,
        Checklist,
    }
}
