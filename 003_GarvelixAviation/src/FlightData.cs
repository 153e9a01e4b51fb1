using System;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    /// <summary>
    /// One leg worked out without the flight model: flown level at the cruise settings of its
    /// level, with the wind at the middle of the leg. Journey uses it where the flight model does
    /// not reach (the alternate, or no model) and for its totals.
    /// </summary>
    public class FlightData : LegModelBase
    {
        private double trueTrack;
        private double magneticTrack;
        private double trueHeading;
        private double magneticHeading;
        private double groundSpeed;
        private TimeSpan time;
        private double trueAirspeed;
        private double fuelBurn;
        private Velocity wind;

        private FlightData()
        {
        }

        public override double TrueTrack { get { return trueTrack; } }
        public override double MagneticTrack { get { return magneticTrack; } }
        public override double TrueHeading { get { return trueHeading; } }
        public override double MagneticHeading { get { return magneticHeading; } }
        public override double GroundSpeed { get { return groundSpeed; } }

        /// <summary>
        /// The time to fly the leg, without the leg's extra time at its start.
        /// </summary>
        public override TimeSpan Time { get { return time; } }
        public override double TrueAirspeed { get { return trueAirspeed; } }

        /// <summary>
        /// The fuel for the leg, including its extra time at the start burnt at the cruise rate,
        /// as the flight model counts it.
        /// </summary>
        public override double FuelBurn { get { return fuelBurn; } }
        public override Velocity Wind { get { return wind; } }

        /// <summary>
        /// Works the leg out at its own cruise profile, or at the given one when it has none, at
        /// the given time. Missing wind counts as calm, as in the flight model; when the aircraft
        /// cannot make way against the wind the heading is NaN and the still-air time is kept.
        /// </summary>
        public static FlightData Calculate(RhumbLineLeg leg, IFlightModelDataSupply dataSupply, CruiseProfile cruiseProfile, DateTime time)
        {
            FlightData data = new FlightData();
            CruiseProfile profile = leg.CruiseProfile ?? cruiseProfile;
            VerticalPosition level = leg.EffectiveLevel;
            float altitude = level.GetAltitude(0);
            data.trueTrack = leg.Track;
            data.trueAirspeed = profile.GetTrueAirspeed(altitude);
            data.wind = Velocity.Empty;

            EarthPosition middle = leg.GetPositionAtFraction(0.5);
            if (EarthPosition.IsValid(middle))
            {
                bool outOfBounds;
                Velocity wind = dataSupply.GetWind(time, middle, level, leg, out outOfBounds);
                // As CachedWindManager: no wind at the level falls back to the surface wind.
                if (wind == Velocity.Invalid && !outOfBounds)
                    wind = dataSupply.GetWind(time, middle, VerticalPosition.Surface, leg, out outOfBounds);
                if (wind != Velocity.Invalid)
                    data.wind = wind;
            }

            Velocity headingAndSpeed = Velocity.FindHeadingAndGroundspeed(data.wind, leg.Track, data.trueAirspeed);
            bool flyable = headingAndSpeed != Velocity.Invalid && headingAndSpeed.Speed > 0;
            data.trueHeading = flyable ? headingAndSpeed.Direction : double.NaN;
            data.groundSpeed = flyable ? headingAndSpeed.Speed : data.trueAirspeed;
            data.time = data.groundSpeed > 0 ? TimeSpan.FromHours(leg.Distance / data.groundSpeed) : TimeSpan.Zero;
            data.fuelBurn = profile.GetFuelBurn(altitude) * (data.time + leg.ExtraTimeAtStart).TotalHours;

            // Great-circle legs take the declination at the start, others at the midpoint, as the
            // flight model does.
            EarthPosition declinationPosition = (leg.CourseType == CourseType.GreatCircle) ? leg.Start.Position : middle;
            if (EarthPosition.IsValid(declinationPosition))
            {
                MagneticDeclinationWarning warning;
                double declination = dataSupply.CalculateMagneticDeclination(time, declinationPosition.LatitudeInDegrees, declinationPosition.LongitudeInDegrees, altitude, out warning);
                data.magneticTrack = data.trueTrack - declination;
                data.magneticHeading = data.trueHeading - declination;
            }
            else
            {
                data.magneticTrack = double.NaN;
                data.magneticHeading = double.NaN;
            }
            return data;
        }
    }
}
