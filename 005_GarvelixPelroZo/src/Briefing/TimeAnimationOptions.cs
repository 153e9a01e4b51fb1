using System;

namespace Garvelix.PelroZo.Briefing
{
    /// <summary>
    /// Specifies the speed and range of weather animations.
    /// </summary>
    public class TimeAnimationOptions
    {
        private int pastMinutes = 120;
        private int futureMinutes = 30;
        private int speed = 1000;

        /// <summary>
        /// Gets or sets the animation speed. This value can be between 300 and 3000.
        /// </summary>
        public int Speed
        {
            get
            {
                return speed;
            }

            set
            {
                // Clamped to 300..3000 rather than rejected.
                value = Math.Max(value, 300);
                value = Math.Min(value, 3000);
                if (value != speed)
                {
                    speed = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets how many minutes ago animation should go to.
        /// </summary>
        public int PastMinutes
        {
            get { return pastMinutes; }
            set
            {
                // Clamped to 0..600, that is at most ten hours back.
                value = Math.Max(value, 0);
                value = Math.Min(value, 600);
                if (value != pastMinutes)
                {
                    pastMinutes = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets how many minutes ahead animation should go to.
        /// </summary>
        public int FutureMinutes
        {
            get { return futureMinutes; }
            set
            {
                // Clamped to 0..1440, that is at most one day ahead.
                value = Math.Max(value, 0);
                value = Math.Min(value, 1440);
                if (value != futureMinutes)
                {
                    futureMinutes = value;
                }
            }
        }
    }
}
