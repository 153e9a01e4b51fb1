/*
 * Summarises the flight over one leg from the position entries that fall on it. It gives total
 * time and fuel, the time-weighted average true airspeed, the wind at the middle entry, ground
 * speed, and true and magnetic track and heading. All values are computed once in the constructor
 * and exposed through read-only properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garvelix.Mapping;
using Garvelix.Aviation.Managers;

namespace Garvelix.Aviation {
    public class RhumbLineLegFlightModel : LegModelBase {
        private FlightModelPositionEntry[] entries;
        private double totalDistance;
        private double totalFuel;
        private TimeSpan totalTime;
        private TimeSpan extraTimeAtStart;
        private double averageTrueAirspeed;
        private double trueHeading;
        private double groundSpeed;
        private double trueTrack;
        private double magneticTrack;
        private double magneticHeading;
        private Velocity midpointWind;

        public RhumbLineLegFlightModel(RhumbLineLeg leg, List<FlightModelPositionEntry> entries, IFlightModelDataSupply dataSupply) {
            this.entries = entries.ToArray();
            this.extraTimeAtStart = leg.ExtraTimeAtStart;
            totalDistance = leg.Distance;
            totalTime = TimeSpan.Zero;
            // Fuel starts with the cruise burn for the leg's extra time at start, taken at the
            // first entry's altitude. The entries then add their own time and fuel, so Time leaves
            // out the extra time while fuel includes it.
            totalFuel = entries.Count != 0 ? leg.EffectiveCruiseProfile.GetFuelBurn(entries[0].Altitude) * leg.ExtraTimeAtStart.TotalHours : 0;
            foreach (var entry in entries) {
                totalTime += entry.Time;
                totalFuel += entry.Fuel;
            }

            if (entries.Count != 0) {
                // The middle entry is at index Count / 2, so both 7 entries and 6 entries give
                // index 3.
                midpointWind = entries[entries.Count / 2].Wind;
            }
            else {
                midpointWind = Velocity.Empty;
            }
            averageTrueAirspeed = 0;
            foreach (var entry in entries)
                averageTrueAirspeed += entry.TrueAirspeed * entry.Time.TotalSeconds;
            averageTrueAirspeed /= totalTime.TotalSeconds;

            this.trueTrack = leg.Track;
            var headingAndSpeed = Velocity.FindHeadingAndGroundspeed(midpointWind, leg.Track, averageTrueAirspeed);
            this.trueHeading = headingAndSpeed == Velocity.Invalid ? double.NaN : headingAndSpeed.Direction;
            // Ground speed is the leg's distance over the flown time, which leaves out the extra
            // time at start.
            this.groundSpeed = totalDistance / totalTime.TotalHours;
            // Declination is taken at the start of a great-circle leg and at the midpoint of other
            // legs, for the current date and the leg's level.
            var pos = (leg.CourseType == CourseType.GreatCircle) ? leg.Start.Position : leg.GetPositionAtFraction(0.5);
            var magneticDeclination = (float)dataSupply.CalculateMagneticDeclination(DateTime.Now, (float)pos.LatitudeInDegrees, (float)pos.LongitudeInDegrees, leg.EffectiveLevel.GetAltitude(0), out MagneticDeclinationWarning warning);
            // Magnetic values subtract the declination from the true ones, so a NaN true heading
            // gives a NaN magnetic heading.
            this.magneticTrack = leg.Track - magneticDeclination;
            this.magneticHeading = this.trueHeading - magneticDeclination;
        }

        public FlightModelPositionEntry[] Entries {
            get { return entries; }
        }

        public double TotalDistance {
            get { return totalDistance; }
        }

        public override Velocity Wind {
            get {
                return midpointWind;
            }
        }

        public override double FuelBurn {
            get { return totalFuel; }
        }

        public override double TrueTrack {
            get { return trueTrack; }
        }

        public TimeSpan ExtraTimeAtStart {
            get { return extraTimeAtStart; }
        }

        public override TimeSpan Time {
            get { return totalTime; }
        }

        public TimeSpan TotalTime {
            get { return totalTime; }
        }

        public override double GroundSpeed {
            get { return groundSpeed; }
        }

        public override double TrueAirspeed {
            get { return averageTrueAirspeed; }
        }

        public override double TrueHeading {
            get {
                return trueHeading;
            }
        }

        public override double MagneticHeading {
            get {
                return magneticHeading;
            }
        }

        public override double MagneticTrack {
            get {
                return magneticTrack;
            }
        }
    }
}
