using System;

namespace Garvelix.PelroZo.Briefing
{
    /// <summary>
    /// Provides details of the time range to which an animation can extend.
    /// </summary>
    internal class TimeAnimationEventArgs : EventArgs
    {
        /// <summary>
        /// Values are stored as given; WeatherTimeService passes UTC times rounded to 5 minutes.
        /// </summary>
        private DateTime fromTime;
        private DateTime toTime;

        /// <summary>
        /// Creates a new TimeAnimationEventArgs.
        /// </summary>
        public TimeAnimationEventArgs(DateTime fromTime, DateTime toTime)
        {
            this.fromTime = fromTime;
            this.toTime = toTime;
        }

        /// <summary>
        /// Gets the first appropriate time of the animation.
        /// </summary>
        public DateTime FromTime
        {
            get { return fromTime; }
        }

        /// <summary>
        /// Gets the last appropriate time of the animation.
        /// </summary>
        public DateTime ToTime
        {
            // The finish time taken when the event was raised; the real finish keeps moving with
            // the clock.
            get { return toTime; }
        }
    }
}
