using System;
using System.Linq;

namespace Garvelix.Aviation.Managers
{
    /// <summary>
    /// Contains options for NOTAM mapping.
    /// </summary>
    public class NotamMappingOptions : BufferedOptions
    {
        private bool ifr;
        private bool datesSetManually;
        private DateTime minDate;
        private DateTime maxDate;

        private bool vfr = true;
        /// <summary>
        /// MaximumRadius is in nautical miles and its setter enforces a floor of 10.
        /// </summary>
        private double maximumRadius = 15;
        private DateTime lastNotamHideDate = DateTime.MinValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="NotamMappingOptions"/> class.
        /// </summary>
        public NotamMappingOptions()
        {
            SetTodayTomorrowPlanningDates();
        }

        /// <summary>
        /// Gets or sets the last notam hide date.
        /// </summary>
        /// <value>The last notam hide date.</value>
        public DateTime LastNotamHideDate
        {
            get { return lastNotamHideDate; }
            set { lastNotamHideDate = value; }
        }

        public bool ShowSwipeRightHint
        {
            // The hint shows when there has been no hide in the last 28 days, including when no
            // hide has ever been made.
            get { return lastNotamHideDate.AddDays(28) < DateTime.UtcNow; }
        }

        public static bool ShouldAllowManualDates(Journey journey)
        {
            // Manual dates are allowed only when the journey has no takeoff time set.
            return journey.TakeoffTime == DateTime.MinValue;
        }

		public void SetTodayPlanningDates()
		{
			// Changes are wrapped in Begin/EndChanges so that setting both dates produces one
			// buffered notification instead of two refilters.
			BeginChanges();

			// The start is truncated to the current UTC hour. For example, 14:37 becomes 14:00.
			DateTime start = new DateTime(
				DateTime.UtcNow.Year,
				DateTime.UtcNow.Month,
				DateTime.UtcNow.Day,
				DateTime.UtcNow.Hour,
				0,
				0);

			start = DateTime.SpecifyKind(start, DateTimeKind.Utc);

			SetMinDate(start);
			// The end is one minute before next midnight UTC, that is 23:59 today.
			SetMaxDate(DateTime.UtcNow.Date.AddDays(1).AddMinutes(-1));
			datesSetManually = false;

			EndChanges();
		}

        public void SetTodayTomorrowPlanningDates()
        {
			BeginChanges();

			DateTime start = new DateTime(
				DateTime.UtcNow.Year,
				DateTime.UtcNow.Month,
				DateTime.UtcNow.Day,
				DateTime.UtcNow.Hour,
				0,
				0);

			start = DateTime.SpecifyKind(start, DateTimeKind.Utc);
            
            SetMinDate(start);
			// The end is 23:59 UTC tomorrow.
			SetMaxDate(DateTime.UtcNow.Date.AddDays(2).AddMinutes(-1));
			datesSetManually = false;

			EndChanges();
        }


        public void SetGeneralDates(int hoursAhead, bool datesSetManually)
        {
            BeginChanges();

            DateTime now = DateTime.UtcNow;
            // Minutes are rounded down to a multiple of 5. For example, 14:37 becomes 14:35, and
            // with hoursAhead 3 the end is 17:34.
            now = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute / 5 * 5, 0);
            now = DateTime.SpecifyKind(now, DateTimeKind.Utc);

            SetMinDate(now);
            SetMaxDate(now.AddHours(hoursAhead).AddMinutes(-1));
            this.datesSetManually = datesSetManually;
            
            EndChanges();
        }

        public void SetSpecificDates(DateTime start, DateTime finish, bool datesSetManually)
        {
            BeginChanges();

            SetMinDate(start);
            SetMaxDate(finish);
            this.datesSetManually = datesSetManually;

            EndChanges();
        }

        public bool DatesSetManually
        {
            get { return datesSetManually; }
        }
        
        /// <summary>
        /// Gets or sets the maximum size of the NOTAM to be mapped. Expressed as radius in nautical miles.
        /// </summary>
        /// <value>The maximum size of the NOTAM to be mapped.</value>
        public double MaximumRadius
        {
            get
            {
                return maximumRadius;
            }
            set
            {
                // Values below 10 NM are raised to 10.
                value = Math.Max(value, 10);

                if (value != maximumRadius)
                {
                    maximumRadius = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Sets the flight rules.
        /// </summary>
        /// <param name="flightRules">The flight rules.</param>
        public void SetFlightRules(JourneyFlightRules flightRules)
        {
            // Mixed enables both flight rules. Any other value turns both off.
            Vfr = flightRules == JourneyFlightRules.Vfr || flightRules == JourneyFlightRules.Mixed;
            Ifr = flightRules == JourneyFlightRules.Ifr || flightRules == JourneyFlightRules.Mixed;
        }

        /// <summary>
        /// Gets a value indicating whether we should display VFR NOTAMs.
        /// </summary>
        /// <value><c>true</c> if VFR; otherwise, <c>false</c>.</value>
        public bool Vfr
        {
            get
            {
                return vfr;
            }
            internal set
            {
                if (value != vfr)
                {
                    vfr = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether we should display IFR NOTAMs.
        /// </summary>
        /// <value><c>true</c> if ifr; otherwise, <c>false</c>.</value>
        public bool Ifr
        {
            get
            {
                return ifr;
            }
            internal set
            {
                if (value != ifr)
                {
                    ifr = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets the minimum date.
        /// </summary>
        /// <value>The min date.</value>
        public DateTime MinDate { get { return minDate; } }

        /// <summary>
        /// Sets the min date.
        /// </summary>
        /// <param name="value">The value.</param>
        private void SetMinDate(DateTime value)
        {
            if (value != minDate)
            {
                minDate = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Gets the max date.
        /// </summary>
        /// <value>The max date.</value>
        public DateTime MaxDate { get { return maxDate; } }

        /// <summary>
        /// Sets the max date.
        /// </summary>
        /// <param name="value">The value.</param>
        private void SetMaxDate(DateTime value)
        {
            if (value != maxDate)
            {
                maxDate = value;
                NotifyPropertyChanged();
            }
        }
    }
}
