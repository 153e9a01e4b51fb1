namespace Garvelix.Aviation
{
    /// <summary>
    /// Enumerates NOTAM scopes.
    /// </summary>
    public enum NotamScope : byte
    {
        /// <summary>
        /// Unknown scope.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Aerodrome.
        /// </summary>
        Aerodrome = 1,

        /// <summary>
        /// Aerodrome and enroute.
        /// </summary>
        AerodromeEnroute = 2,

        /// <summary>
        /// Enroute.
        /// </summary>
        Enroute = 3,

        /// <summary>
        /// Navigation warning.
        /// </summary>
        Warning = 4,

        /// <summary>
        /// Aerodrome and navigation warning.
        /// </summary>
        AerodromeWarning = 5,

        /// <summary>
        /// Checklist.
        /// </summary>
        Checklist = 6,

        // Members the application uses that had none here.
        En_Route_High = 7,
        En_Route_Low = 8,
        En_Route_Medium = 9,
        Navigation = 10,
    }
}
