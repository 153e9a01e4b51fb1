/*
 * Abstract base for aircraft performance profiles. It holds the display text and the owning
 * aircraft, and declares the airspeed-by-altitude queries and the profile type that each kind of
 * profile supplies.
 */
using System;

namespace Garvelix.Aviation
{
    public abstract class FlightPerformanceProfile
    {
        protected FlightPerformanceProfile(string text)
        {
            this.text = text;
        }

        public Aircraft Aircraft
        {
            get { return this.aircraft; }
            // Assigned only inside the assembly; while it is null, change notifications go
            // nowhere.
            internal set { this.aircraft = value; }
        }

        public string Text
        {
            get { return this.text; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                if (value != this.text)
                {
                    this.text = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Forwards any profile change to the owning aircraft's NotifySubPropertyChanged, so
        /// editing a profile is reported as a change to its aircraft.
        /// </summary>
        internal void NotifyPropertyChanged()
        {
            if (this.Aircraft != null)
                this.Aircraft.NotifySubPropertyChanged();
        }

        public override string ToString()
        {
            // Joins the text and the type, so "Normal" on a cruise profile would give "Normal
            // Cruise". CruiseProfile overrides this to return the text alone.
            return this.Text + " " + this.Type.ToString();
        }

        public abstract double GetIndicatedAirspeed(double altitude);
        public abstract double GetTrueAirspeed(double altitude);
        public abstract FlightPerformanceProfileType Type { get; }

        private string text;

        private Aircraft aircraft;
    }
}
