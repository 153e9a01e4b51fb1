namespace Garvelix.Aviation
{
    using System;

    /// <summary>
    /// Enumerates the kinds of times at which airspace is active.
    /// </summary>
    public enum AirspaceActive : Byte
    {
        /// <summary>
        /// Not clear from the source chart when airspace is active.
        /// </summary>
        Unspecified = 0,

        /// <summary>
        /// The airspace is active everyday, at the times specified.
        /// </summary>
        EveryDay = 1,

        /// <summary>
        /// The airspace is active weekdays, at the times specified.
        /// </summary>
        WeekDay = 2,

        /// <summary>
        /// The airspace's activation is published by Notam.
        /// </summary>
        ByNotam = 3,

        /// <summary>
        /// The airspace is active at times published by AUP.
        /// </summary>
        ByAup = 4,

        // Members the application uses that had none here.
        Active = 5,
        ActiveMilitary = 6,
        Active_Known = 7,
        Active_Unknown = 8,
        Dynamic = 9,
        False = 10,
        Hours = 11,
        Inactive = 12,
        Intermittent = 13,
        No = 14,
        Permanent = 15,
        TimeSchedule = 16,
        True = 17,
    }
}
