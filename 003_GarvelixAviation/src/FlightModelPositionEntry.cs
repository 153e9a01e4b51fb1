/*
 * Represents one sampled point of a route's vertical profile: its leg, its distance along the
 * route and along that leg, and the figures the simulation fills in for it. Time and fuel describe
 * the stretch flown from the previous entry to this one, so summing them over entries gives a leg
 * or route total. An entry at the start of a leg whose level differs from the one before carries
 * the new altitude and whether the change starts there or must be complete there.
 */
using System;
using Garvelix.Mapping;

namespace Garvelix.Aviation {
    public class FlightModelPositionEntry {
        private RhumbLineLeg leg;
        private double distanceAlongRoute;
        private double distanceAlongLeg;
        private double trueAirspeed = 0;
        private TimeSpan time = TimeSpan.Zero;
        /// <summary>
        /// NaN until the simulation assigns an altitude.
        /// </summary>
        private float altitude = float.NaN;
        private double fuel;
        private VerticalNavigationLabelType label = VerticalNavigationLabelType.None;
        private Velocity wind;
        private float changeAltitude = float.NaN;
        private AltitudeChangeDirection altitudeChangeType = AltitudeChangeDirection.None;

        internal FlightModelPositionEntry(RhumbLineLeg leg, double distanceAlongRoute, double distanceAlongLeg) {
            this.leg = leg;
            this.distanceAlongRoute = distanceAlongRoute;
            this.distanceAlongLeg = distanceAlongLeg;
        }

        /// <summary>
        /// Builds an entry between two neighbours by extending the offset along entry1's leg, and
        /// moves onto entry2's leg when that offset runs past the leg's end. With entry1 8 miles
        /// into a 9-mile leg at route mile 10, route mile 11.5 gives 9.5, which is past the end, so
        /// the entry lands 0.5 miles into entry2's leg.
        /// </summary>
        internal static FlightModelPositionEntry CreateIntermediate(FlightModelPositionEntry entry1, FlightModelPositionEntry entry2, double distanceAlongRoute) {
            var leg = entry1.Leg;
            var distanceAlongLeg = distanceAlongRoute - entry1.DistanceAlongRoute + entry1.DistanceAlongLeg;
            if (distanceAlongLeg > leg.Distance) {
                leg = entry2.Leg;
                distanceAlongLeg -= entry1.Leg.Distance;
            }
            return new FlightModelPositionEntry(leg, distanceAlongRoute, distanceAlongLeg);
        }

        public float ChangeAltitude {
            get { return changeAltitude; }
            internal set { this.changeAltitude = value; }
        }

        internal AltitudeChangeDirection AltitudeChangeType {
            get { return altitudeChangeType; }
            set { this.altitudeChangeType = value; }
        }

        public Velocity Wind {
            get { return wind; }
            internal set { this.wind = value; }
        }

        public double Fuel {
            get { return fuel; }
            internal set { this.fuel = value; }
        }

        public double TrueAirspeed {
            get { return trueAirspeed; }
            internal set { this.trueAirspeed = value; }
        }

        public VerticalNavigationLabelType Label {
            get { return label; }
            internal set { this.label = value; }
        }

        public RhumbLineLeg Leg {
            get { return leg; }
        }

        public double DistanceAlongRoute {
            get { return distanceAlongRoute; }
        }

        public double DistanceAlongLeg {
            get { return distanceAlongLeg; }
        }

        /// <summary>
        /// The position of the entry on its leg.
        /// </summary>
        public EarthPosition Position {
            get { return leg.GetPositionAtFraction(distanceAlongLeg / leg.Distance); }
        }

        public float Altitude {
            get { return altitude; }
            set { this.altitude = value; }
        }

        public override string ToString() {
            // Fields are joined with commas, with an empty field after the distance, and fuel is
            // shown to one decimal place.
            return FormattingOptions.Default.FormatDistance(DistanceAlongRoute) + ", , " +
                FormattingOptions.Default.FormatVerticalDistance(Altitude) 
                + ", " + FormattingOptions.Default.FormatTimeSpan(Time) + ", " + Fuel.ToString("f1") + ", " + Label.ToString();

        }

        public TimeSpan Time {
            get { return time; }
            internal set { this.time = value; }
        }
    }
    
}
