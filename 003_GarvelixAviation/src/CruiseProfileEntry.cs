/*
 * One row of a cruise table: a level, an airspeed kept within 10 to 2000 and a fuel burn, with a
 * back-reference to the CruiseProfile that holds it. Setters act only when the stored value really
 * changes, and they pass the change to the owning profile. A level change makes the profile
 * re-sort, while other changes go to its NotifyPropertyChanged. An entry with no profile raises
 * nothing.
 */
using Garvelix.Mapping;
using System;

namespace Garvelix.Aviation
{
    public class CruiseProfileEntry
    {
        /// <summary>
        /// Rejects an Invalid level and clamps the airspeed, so 5 becomes 10 and 2500 becomes 2000.
        /// </summary>
        public CruiseProfileEntry(VerticalPosition level, double airspeed, double fuelBurn)
        {
            if (level.Type == VerticalPositionType.Invalid)
                throw new ArgumentException();

            airspeed = Math.Max(airspeed, 10);
            airspeed = Math.Min(airspeed, 2000);

            this.level = level;
            this.airspeed = airspeed;
            this.fuelBurn = fuelBurn;
        }

        public override string ToString()
        {
            return this.Level.ToString() + ", " + FormattingOptions.Default.FormatSpeed(airspeed) + ", " + fuelBurn.ToString();
        }

        public CruiseProfile CruiseProfile
        {
            get { return this.cruiseProfile; }
            // Set only from within the assembly; CruiseProfile assigns it when it takes an entry
            // in or lets one go.
            internal set { this.cruiseProfile = value; }
        }

        private void NotifyPropertyChanged()
        {
            if (cruiseProfile != null)
                this.cruiseProfile.NotifyPropertyChanged();
        }

        public VerticalPosition Level
        {
            get { return this.level; }
            set
            {
                if (value.Type == VerticalPositionType.Invalid)
                    throw new ArgumentException();

                if (value != this.level)
                {
                    this.level = value;
                    if (cruiseProfile != null)
                        this.cruiseProfile.NotifyEntryLevelChanged(this);
                }
            }
        }

        public double Airspeed
        {
            get { return this.airspeed; }
            set
            {
                value = Math.Max(value, 10);
                value = Math.Min(value, 2000);

                // The value is compared after clamping, so setting 2500 while 2000 is stored
                // raises no notification.
                if (value != this.airspeed)
                {
                    this.airspeed = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public double FuelBurn
        {
            get { return this.fuelBurn; }
            set
            {
                // Negative fuel burns are stored as 0.
                value = Math.Max(value, 0);
                if (value != this.fuelBurn)
                {
                    this.fuelBurn = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private CruiseProfile cruiseProfile;
        private VerticalPosition level;
        private double airspeed;
        private double fuelBurn;

    }
}
