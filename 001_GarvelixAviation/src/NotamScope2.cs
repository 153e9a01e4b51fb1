namespace Garvelix.Aviation
{
    public enum NotamScope2
    {
        /// <summary>
        /// Unknown is zero, the default.
        /// </summary>
        Unknown,
        Aerodrome,
        AerodromeEnroute,
        Enroute,
        Warning,
        AerodromeWarning,
        Checklist,
    }
}
