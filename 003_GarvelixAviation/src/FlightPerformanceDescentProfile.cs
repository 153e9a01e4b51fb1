/*
 * Describes a descent by one indicated airspeed, fuel burn and vertical speed that hold at every
 * altitude. The altitude arguments are ignored, except when the airspeed is converted to true
 * airspeed through Altimetry. Property changes go through the base class's NotifyPropertyChanged
 * to the owning aircraft.
 */
using System;

namespace Garvelix.Aviation
{
    public class FlightPerformanceDescentProfile : FlightPerformanceProfile
    {
        private double indicatedAirspeed;
        private double fuelBurn;
        private double fpm;

        /// <summary>
        /// The vertical speed must be negative, meaning a descent, and the fuel burn and airspeed
        /// must be positive. The constructor throws on bad values, whereas the setters clamp them.
        /// </summary>
        public FlightPerformanceDescentProfile(string text, double indicatedAirspeed, double fuelBurn, double fpm)
            : base(text)
        {
            if (fpm >= 0)
                throw new ArgumentException("fpm");
            if (fuelBurn <= 0)
                throw new ArgumentException("fuelBurn");
            if (indicatedAirspeed <= 0)
                throw new ArgumentException("indicatedAirspeed");

            this.indicatedAirspeed = indicatedAirspeed;
            this.fuelBurn = fuelBurn;
            this.fpm = fpm;
        }

        public override FlightPerformanceProfileType Type
        {
            get { return FlightPerformanceProfileType.Descent; }
        }

        public double IndicatedAirspeed
        {
            get { return this.indicatedAirspeed; }
            set
            {
                // Clamped to 10..2000, the same range as cruise entry airspeeds. The value is
                // compared after clamping, so repeating a clamped value raises no notification.
                value = Math.Max(value, 10);
                value = Math.Min(value, 2000);

                if (value != this.indicatedAirspeed)
                {
                    this.indicatedAirspeed = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public override double GetIndicatedAirspeed(double altitude)
        {
            return this.IndicatedAirspeed;
        }

        public double FuelBurn
        {
            get { return this.fuelBurn; }
            set
            {
                value = Math.Max(value, 0);
                if (value != this.fuelBurn)
                {
                    this.fuelBurn = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public double Fpm
        {
            get { return this.fpm; }
            set
            {
                // Caps the value at -100: -50 and 200 are both stored as -100, while -500 is kept.
                value = Math.Min(value, -100);
                if (value != this.fpm)
                {
                    this.fpm = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// The stored speed is treated as calibrated and converted to true airspeed for the given
        /// altitude.
        /// </summary>
        public override double GetTrueAirspeed(double altitude)
        {
            return Altimetry.CalibratedAirspeedToTrueAirspeed(this.IndicatedAirspeed, altitude);
        }

        /// <summary>
        /// Altitude is ignored; the same rate applies throughout the descent.
        /// </summary>
        public double GetDescentFpm(double altitude)
        {
            return Fpm;
        }

        public double GetDescentFuel(double altitude)
        {
            return FuelBurn;
        }
    }
}
