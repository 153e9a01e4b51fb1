using System;


namespace Garvelix.Aviation
{
    /// <summary>
    /// Represents time information about some NOTAM in a timesheet.
    /// </summary>
    public class AlternativeTimesheetTime
    {
        /// <summary>
        /// Time type.
        /// </summary>
        public AlternativeTimeType Type;

        /// <summary>
        /// Time actual value.
        /// </summary>
        public TimesheetTime Time;

        /// <summary>
        /// Initializes a new instance of the <see cref="AlternativeTimesheetTime"/> class.
        /// </summary>
        /// <param name="type">Time type.</param>
        /// <param name="time">Time value.</param>
        public AlternativeTimesheetTime(AlternativeTimeType type, TimesheetTime time)
        {
            // Both fields are public and can be reassigned after construction.
            Type = type;
            Time = time;
        }
    }
}
