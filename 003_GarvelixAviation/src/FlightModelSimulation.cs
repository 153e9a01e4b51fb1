/*
 * Simulates a route's vertical profile: each leg is sampled into closely spaced position entries,
 * and three passes over one entry list fill in altitude, wind, airspeed, time and fuel. The
 * enroute pass walks forward at the legs' levels, climbing or descending at level changes, and
 * runs the backward pass where a change must be complete at a leg's start. The backward pass then
 * fits the end of the route to the landing altitude. The start climb pass climbs from the takeoff
 * altitude until it meets the profile. Each pass inserts an entry where two profiles meet and
 * returns true on failure.
 */
using System;
using System.Collections.Generic;
using Garvelix.Mapping;

namespace Garvelix.Aviation {
    public class FlightModelSimulation {
        private Journey journey;
        private RhumbLineLeg[] legs;

        private IFlightModelDataSupply dataSupply;
        private FlightPerformanceClimbProfile climbProfile;
        private FlightPerformanceDescentProfile descentProfile;
        private DateTime takeoffTime;

        /// <summary>
        /// Created anew for each run so its cache and broken-data flag start empty; all three
        /// passes fetch wind through it.
        /// </summary>
        private CachedWindManager windManager;

        public FlightModelSimulation(Journey journey, IFlightModelDataSupply dataSupply, FlightPerformanceClimbProfile climbProfile, 
            FlightPerformanceDescentProfile descentProfile, DateTime takeoffTime) {
            this.journey = journey;
            this.dataSupply = dataSupply;
            this.climbProfile = climbProfile;
            this.descentProfile = descentProfile;
            this.takeoffTime = takeoffTime;

            var legsArray = new RhumbLineLeg[journey.Legs.Count];
            journey.Legs.CopyTo(legsArray, 0);
            this.legs = legsArray;

            foreach (var leg in legsArray) {
                if (leg.Start.Position == EarthPosition.Unknown) {
                    throw new ArgumentException("legs");
                }
                if (leg.Finish.Position == EarthPosition.Unknown) {
                    throw new ArgumentException("legs");
                }
            }
        }

        private List<FlightModelPositionEntry> CreatePositionEntries(double distance) { 
            var level = legs[0].EffectiveLevel.GetAltitude(0);
            var entries = new List<FlightModelPositionEntry>((int)Math.Ceiling(distance * 1) + 10);
            var toDate = 0.0;
            for (int i = 0; i < legs.Length; i++) {
                // Each leg gets the larger of 2 and its rounded-up length plus 1 intervals, with
                // entries at both ends. A 3.2-mile leg gets 5 intervals and 6 entries 0.64 miles
                // apart, and a zero-length leg gets 3 entries at one distance.
                var quantize = Math.Max(2, (int)Math.Ceiling(legs[i].Distance * 1) + 1);
                // Because both ends are included, each boundary between legs appears twice at the
                // same route distance, once on each leg.
                for (int j = 0; j <= quantize; j++) {
                    var frac = (double)j / (double)quantize;
                    var entry = new FlightModelPositionEntry(legs[i], toDate + legs[i].Distance * frac, legs[i].Distance * frac);
                    // Only a leg's first entry can carry a level change, set when the leg's level
                    // differs from the level in force. The first leg never carries one, because
                    // the level starts at its own.
                    if (j == 0) {
                        var altitude = legs[i].EffectiveLevel.GetAltitude(0);
                        if (altitude != level) { 
                            entry.AltitudeChangeType = legs[i].AltitudeChangeDirection;
                            entry.ChangeAltitude = altitude;
                            level = altitude;    
                        }
                    }
                    entries.Add(entry);
                }
                toDate += legs[i].Distance;
            }
            return entries;
        }

        public FlightModel RunFlightModel() {
            double distance = 0;
            for (int i = 0; i < legs.Length; i++) {
                distance += legs[i].Distance;
            }
            // A route shorter than one mile yields no model.
            if (distance < 1) {
                return null;
            }
            // The data supply's altitudes at the route's first and last positions become the start
            // of the climb and the end of the profile.
            double takeoffAltitude = dataSupply.GetAltitude(legs[0].Start.Position);
            double landingAltitude = dataSupply.GetAltitude(legs[legs.Length - 1].Finish.Position);

            var entries = CreatePositionEntries(distance);

            if (entries.Count <= 2) {
                return null;
            }

            windManager = new CachedWindManager(dataSupply);
            var useTime = takeoffTime;
            // The enroute pass runs first so the landing and takeoff passes have a profile to
            // meet. It also returns the estimated time at the route's end, which the landing pass
            // uses for its wind.
            if (ProcessEnroutePhase(entries, out useTime)) {
                return null;
            }
            int finishIndex = entries.Count - 1;
            if (ProcessBackwardAltitudeChange(entries, ref finishIndex, (float)landingAltitude, useTime)) {
                return null;
            }
            // The climb from takeoff runs last and uses the takeoff time for all its wind lookups.
            if (ProcessStartClimb(entries, takeoffAltitude)) {
                return null;
            }

            LabelEntries(entries);

            var entriesArray = entries.ToArray();
            var perLegs = new RhumbLineLegFlightModel[legs.Length];
            for (int i = 0; i < legs.Length; i++) {
                var legEntries = new List<FlightModelPositionEntry>(entriesArray.Length);
                for (int j = 0; j < entriesArray.Length; j++) {
                    // Entries are grouped by their leg reference, so an inserted entry counts for
                    // whichever leg CreateIntermediate gave it.
                    if (entriesArray[j].Leg == legs[i]) {
                        legEntries.Add(entriesArray[j]);
                    }
                }
                perLegs[i] = new RhumbLineLegFlightModel(legs[i], legEntries, dataSupply);
            }

            return new FlightModel(entriesArray, distance, perLegs, windManager.BrokenData);
        }

        private void LabelEntries(List<FlightModelPositionEntry> entries) {
            // Starting in climb, the walk labels the entry before each change of vertical trend.
            // With altitudes 0, 1000, 2000, 2000, the third entry becomes top of climb and the
            // phase becomes cruise.
            var phase = FlightPhase.Climb;
            var altitude = entries[0].Altitude;
            for (int i = 1; i < entries.Count; i++) {
                // Steps of zero distance, such as the repeated points at leg boundaries, are
                // skipped and do not update the altitude being compared.
                if (entries[i].DistanceAlongRoute - entries[i - 1].DistanceAlongRoute > 0) {
                    switch (phase) {
                        case FlightPhase.Climb:
                            if (entries[i].Altitude <= altitude) {
                                entries[i - 1].Label = VerticalNavigationLabelType.TopOfClimb;
                                phase = (entries[i].Altitude == altitude) ? FlightPhase.Cruise : FlightPhase.Descent;
                            }
                            break;
                        case FlightPhase.Cruise:
                            if (entries[i].Altitude != altitude) {
                                entries[i - 1].Label = (entries[i].Altitude > altitude) ? VerticalNavigationLabelType.BottomOfClimb : VerticalNavigationLabelType.TopOfDescent;
                                phase = (entries[i].Altitude > altitude) ? FlightPhase.Climb : FlightPhase.Descent;
                            }
                            break;
                        case FlightPhase.Descent:
                            if (entries[i].Altitude >= altitude) {
                                entries[i - 1].Label = VerticalNavigationLabelType.BottomOfDescent;
                                phase = (entries[i].Altitude == altitude) ? FlightPhase.Cruise : FlightPhase.Climb;
                            }
                            break;
                    }
                    altitude = entries[i].Altitude;
                }
            }
        }

        /// <summary>
        /// Climbs forward from the takeoff altitude over the enroute profile, rewriting each
        /// entry's altitude, airspeed, time and fuel. When the climb line rises above an entry's
        /// existing altitude, it inserts the crossing point and returns false. It returns true on
        /// reaching the end without a crossing, on a ground speed below 5, or when no intersection
        /// is found.
        /// </summary>
        private bool ProcessStartClimb(List<FlightModelPositionEntry> entries, double startAltitude) {
            double prevAlt = startAltitude;

            double fpm = 0;
            double fuel = 0;

            // Holds the previous entry's altitude from the earlier pass, before this pass
            // overwrote it, so the crossing test can rebuild the old profile segment.
            double prevAltitude = prevAlt;
            for (int i = 0; i < entries.Count; i++) {
                var entryBefore = entries[i];
                var distFrom = i > 0 ? (entries[i].DistanceAlongRoute - entries[i - 1].DistanceAlongRoute) : 0;

                entryBefore.Wind = windManager.GetEffectiveWind(entryBefore.Leg, takeoffTime, GetEntryPosition(entryBefore), CreateVerticalPositionForWindRetrieval(entryBefore.Leg, prevAlt), i);
                if (i > 0) {
                    var prev = entries[i - 1];
                    var prevWind = Velocity.FindHeadingAndGroundspeed(entryBefore.Wind, entryBefore.Leg.Track, prev.TrueAirspeed);
                    if (prevWind == Velocity.Invalid || prevWind.Speed < 5) {
                        return true;
                    }

                    // The segment time uses the ground speed from the previous entry's airspeed,
                    // and the rate comes from the previous entry's altitude; a rate of 500 over 3
                    // minutes adds 1500.
                    var timeSpan = TimeSpan.FromHours(distFrom / prevWind.Speed);
                    var nextAlt = prevAlt + fpm * timeSpan.TotalMinutes;

                    if (nextAlt > entryBefore.Altitude) {
                        //chop the current entry
                        PointF intersectAt;
                        // The first segment is the old profile, from the previous entry's old
                        // altitude to this entry's altitude. The second is the climb, from the
                        // previous entry's new altitude to the projected one.
                        var doIntersect = DoLinesIntersect(new PointF((float)prev.DistanceAlongRoute, (float)prevAltitude),
                            new PointF((float)entryBefore.DistanceAlongRoute, entryBefore.Altitude),
                            new PointF((float)prev.DistanceAlongRoute, (float)prev.Altitude), 
                            new PointF((float)entryBefore.DistanceAlongRoute, (float)nextAlt), out intersectAt);
                        if (!doIntersect) {
                            return true;
                        }

                        // The share of the segment before the crossing is clamped to 0..1. A
                        // crossing at 10.25 between entries at 10 and 11 gives 0.25, which scales
                        // the climb time for the new point.
                        var fraction = (intersectAt.X - prev.DistanceAlongRoute) / (entryBefore.DistanceAlongRoute - prev.DistanceAlongRoute);
                        fraction = Math.Max(fraction, 0);
                        fraction = Math.Min(fraction, 1);

                        var pos = FlightModelPositionEntry.CreateIntermediate(prev, entryBefore, intersectAt.X);
                        pos.Wind = entryBefore.Wind;
                        pos.Time = TimeSpan.FromHours(timeSpan.TotalHours * fraction);
                        pos.Fuel = fuel * pos.Time.TotalHours;
                        pos.Altitude = intersectAt.Y;
                        pos.TrueAirspeed = climbProfile.GetTrueAirspeed((pos.Altitude + entries[i - 1].Altitude) / 2);
                        entries.Insert(i, pos);

                        // The rest of the segment keeps this entry's enroute time and fuel, scaled
                        // by the remaining fraction.
                        entryBefore.Time = TimeSpan.FromHours(entryBefore.Time.TotalHours * (1 - fraction));
                        entryBefore.Fuel = entryBefore.Fuel * (1 - fraction);

                        return false;
                    }
                    else {
                        entryBefore.Time = timeSpan;
                        entryBefore.Fuel = fuel * entryBefore.Time.TotalHours;
                        prevAlt = nextAlt;
                    }
                }
                prevAltitude = entryBefore.Altitude;
                entryBefore.Altitude = (float)prevAlt;
                entryBefore.TrueAirspeed = climbProfile.GetTrueAirspeed(i > 0 ? (prevAlt + entries[i - 1].Altitude) / 2 : prevAlt);

                // The rate and fuel flow for the next segment are taken at the altitude just
                // reached.
                fpm = climbProfile.GetClimbFpm(prevAlt);
                fuel = climbProfile.GetClimbFuel(prevAlt);
            }
            return true;
        }

        /// <summary>
        /// Flight-level legs get a flight level in hundreds of feet, truncated, so 34,950 becomes
        /// 349; other legs get the altitude truncated to a whole number.
        /// </summary>
        private VerticalPosition CreateVerticalPositionForWindRetrieval(RhumbLineLeg leg, double altitude) { 
            if (leg.EffectiveLevel.Type == VerticalPositionType.FlightLevel) {
                return VerticalPosition.FlightLevel((int)(altitude / 100));
            }
            else {
                return VerticalPosition.Altitude((int)altitude);
            }
        }

        /// <summary>
        /// Walks forward at the legs' levels, steering the altitude toward the level in force and
        /// filling in each entry's wind, time, fuel, altitude and airspeed. roughTime ends as the
        /// takeoff time plus all segment times. Returns true when a ground speed is below 5 or
        /// invalid, or when a backward change fails.
        /// </summary>
        private bool ProcessEnroutePhase(List<FlightModelPositionEntry> entries, out DateTime roughTime) {
            double prevAlt = legs[0].EffectiveLevel.GetAltitude(0);
            // Holds the level being climbed or descended to; being at this level means cruise.
            var climbAlt = prevAlt;

            double fpm = 0;
            double fuel = 0;

            double tas = 0;

            roughTime = takeoffTime;

            for (int i = 0; i < entries.Count; i++) {
                var entryBefore = entries[i];

                // A backward change must be complete at this entry, so the backward pass rewrites
                // the entries before it. If it inserts a point it raises the index by one, which
                // keeps the index on this entry.
                if (entries[i].AltitudeChangeType == AltitudeChangeDirection.Backward) {
                    if (ProcessBackwardAltitudeChange(entries, ref i, entries[i].ChangeAltitude, roughTime)) {
                        return true;
                    }
                    prevAlt = entries[i].ChangeAltitude;
                    climbAlt = prevAlt;
                }
                else {
                    var distFrom = i > 0 ? (entries[i].DistanceAlongRoute - entries[i - 1].DistanceAlongRoute) : 0;
                    entryBefore.Wind = windManager.GetEffectiveWind(entryBefore.Leg, roughTime, GetEntryPosition(entryBefore), CreateVerticalPositionForWindRetrieval(entryBefore.Leg, prevAlt), i);

                    if (i > 0) {
                        // The ground speed uses the airspeed chosen at the previous entry, because
                        // that entry's phase governs the flight to this one.
                        var prevWind = Velocity.FindHeadingAndGroundspeed(entryBefore.Wind, entryBefore.Leg.Track, tas);
                        if (prevWind == Velocity.Invalid || prevWind.Speed < 5) {
                            return true;
                        }

                        entryBefore.Time = TimeSpan.FromHours(distFrom / prevWind.Speed);
                        roughTime = roughTime + entryBefore.Time;

                        if (fpm != 0) {
                            var nextAlt = prevAlt + fpm * entryBefore.Time.TotalMinutes;
                            // Overshooting the target within this segment means the level is
                            // reached inside it. From 4000 toward 5000, a rate of 500 over 3
                            // minutes gives 5500, so frac is 1000/1500 and a point is inserted two
                            // thirds of the way along.
                            if ((fpm > 0 && nextAlt > climbAlt) || (fpm < 0 && nextAlt < climbAlt)) {
                                var frac = (climbAlt - prevAlt) / (nextAlt - prevAlt);
                                frac = Math.Max(frac, 0);
                                frac = Math.Min(frac, 1);

                                var pos = FlightModelPositionEntry.CreateIntermediate(entries[i - 1], entryBefore, entryBefore.DistanceAlongRoute - distFrom * (1 - frac));
                                pos.Wind = entryBefore.Wind;
                                pos.TrueAirspeed = entryBefore.TrueAirspeed;
                                pos.Time = TimeSpan.FromHours(distFrom * frac / prevWind.Speed);

                                pos.Fuel = fuel * pos.Time.TotalHours;
                                entries.Insert(i, pos);
                                entryBefore = pos;
                                prevAlt = climbAlt;
                                // The inserted point replaces the current entry for the rest of
                                // this iteration, so it gets the target altitude and cruise
                                // settings. The original entry moves to the next index and is
                                // timed again from the new point.
                                goto nocalc;
                            }
                            else {
                                entryBefore.Fuel = fuel * entryBefore.Time.TotalHours;
                                prevAlt = nextAlt;
                            }
                        }

                        if (fpm == 0) {
                            entryBefore.Fuel = fuel * entryBefore.Time.TotalHours;
                        }
                    }
                }
            nocalc:

                entryBefore.Altitude = (float)prevAlt;

                // A forward change starts at this entry, so the target level switches here and the
                // choice below begins the climb or descent.
                if (entryBefore.AltitudeChangeType == AltitudeChangeDirection.Forward) {
                    climbAlt = entryBefore.ChangeAltitude;
                }

                // The phase for the next segment follows from comparing the altitude with the
                // target. Climb and descent use the profiles' rates and their indicated airspeed
                // converted to true airspeed at this altitude; cruise uses the leg's cruise
                // profile.
                if (prevAlt < climbAlt) {
                    fpm = climbProfile.GetClimbFpm(prevAlt);
                    fuel = climbProfile.GetClimbFuel(prevAlt);
                    tas = Altimetry.CalibratedAirspeedToTrueAirspeed(climbProfile.IndicatedAirspeed, prevAlt);
                }
                else if (prevAlt > climbAlt) {
                    fpm = descentProfile.GetDescentFpm(prevAlt);
                    fuel = descentProfile.GetDescentFuel(prevAlt);
                    tas = Altimetry.CalibratedAirspeedToTrueAirspeed(descentProfile.IndicatedAirspeed, prevAlt);
                }
                else {
                    fpm = 0;
                    fuel = entryBefore.Leg.EffectiveCruiseProfile.GetFuelBurn(prevAlt);
                    tas = entryBefore.Leg.EffectiveCruiseProfile.GetTrueAirspeed(prevAlt);
                }

                entryBefore.TrueAirspeed = tas;
            }

            return false;
        }

        /// <summary>
        /// Works back from finishIndex, which is set to the target altitude, fitting a climb or
        /// descent that ends there until it meets the existing profile. The crossing is inserted as
        /// a new entry, and finishIndex is raised by one so it still names the same entry. Running
        /// out of entries without a crossing returns false; a ground speed below 5 or a missing
        /// intersection returns true.
        /// </summary>
        private bool ProcessBackwardAltitudeChange(List<FlightModelPositionEntry> entries, ref int finishIndex, float targetAltitude, DateTime time) { 
            double nextAlt = targetAltitude;
            double nextTargetAlt = targetAltitude;
            // A climb is assumed when the entry before the finish sits below the target, which
            // requires finishIndex to be at least 1.
            bool isClimb = entries[finishIndex - 1].Altitude < targetAltitude;

            entries[finishIndex].Altitude = targetAltitude;

            for (int j = finishIndex - 1; j >= 0; j--) {
                var entryBefore = entries[j];
                var entryAfter = entries[j + 1];

                double fpm;
                double fuel;
                double tas;
                if (isClimb) {
                    // Rates are taken at the later, already known altitude, since the walk runs
                    // backward.
                    fpm = climbProfile.GetClimbFpm(nextAlt);
                    fuel = climbProfile.GetClimbFuel(nextAlt);
                    tas = climbProfile.GetTrueAirspeed(nextAlt);
                }
                else {
                    fpm = descentProfile.GetDescentFpm(nextAlt);
                    fuel = descentProfile.GetDescentFuel(nextAlt);
                    tas = descentProfile.GetTrueAirspeed(nextAlt);
                }

                var distFrom = entryAfter.DistanceAlongRoute - entryBefore.DistanceAlongRoute;

                entryBefore.Wind = windManager.GetEffectiveWind(entryBefore.Leg, time, GetEntryPosition(entryBefore), CreateVerticalPositionForWindRetrieval(entryBefore.Leg, nextAlt), j);
                var nextWind = Velocity.FindHeadingAndGroundspeed(entryBefore.Wind, entryBefore.Leg.Track, tas);
                if (nextWind == Velocity.Invalid || nextWind.Speed < 5) {
                    return true;
                }

                var timeSpan = TimeSpan.FromHours(distFrom / nextWind.Speed);
                // The earlier altitude comes from undoing the rate over the segment time; a rate
                // of -700 over 2 minutes from 1000 gives 2400.
                var prevAlt = nextAlt - fpm * timeSpan.TotalMinutes;

                // A backward climb that falls below, or a descent that rises above, the entry's
                // existing altitude means the profiles cross within this segment.
                if ((fpm > 0 && prevAlt < entryBefore.Altitude) || (fpm < 0 && prevAlt > entryBefore.Altitude)) {
                    //chop the current entry
                    PointF intersectAt;
                    // The old profile runs from the later entry's previous altitude to this
                    // entry's altitude; the new one runs from the later entry's new altitude to
                    // the computed one.
                    var doIntersect = DoLinesIntersect(new PointF((float)entryAfter.DistanceAlongRoute, (float)nextTargetAlt), 
                        new PointF((float)entryBefore.DistanceAlongRoute, entryBefore.Altitude),
                        new PointF((float)entryAfter.DistanceAlongRoute, (float)entryAfter.Altitude),
                        new PointF((float)entryBefore.DistanceAlongRoute, (float)prevAlt), out intersectAt);
                    if (!doIntersect) {
                        return true;
                    }

                    var fraction = (intersectAt.X - entries[j].DistanceAlongRoute) / (entries[j + 1].DistanceAlongRoute - entries[j].DistanceAlongRoute);
                    fraction = Math.Max(fraction, 0);
                    fraction = Math.Min(fraction, 1);

                    var pos = FlightModelPositionEntry.CreateIntermediate(entryBefore, entryAfter, intersectAt.X);
                    pos.Wind = entryBefore.Wind;
                    // The new point keeps the share of the later entry's old time and fuel that
                    // lies before the crossing. The later entry then keeps the new profile's time
                    // after the crossing.
                    pos.Time = TimeSpan.FromHours(entryAfter.Time.TotalHours* fraction);
                    pos.Fuel = entryAfter.Fuel * fraction;
                    pos.TrueAirspeed = tas;
                    pos.Altitude = intersectAt.Y;

                    entries.Insert(j + 1, pos);

                    distFrom = entryAfter.DistanceAlongRoute - intersectAt.X;
                    entryAfter.Time = TimeSpan.FromHours(timeSpan.TotalHours * (1 - fraction));
                    entryAfter.Fuel = fuel * entryAfter.Time.TotalHours;

                    finishIndex++;
                    return false;
                }
                else {
                    entryAfter.Time = timeSpan;
                    entryAfter.Fuel = fuel * entryAfter.Time.TotalHours;

                    entryBefore.TrueAirspeed = tas;
                    nextAlt = prevAlt;
                    // The entry's old altitude is saved before it is overwritten, for the crossing
                    // test on the next, earlier segment.
                    nextTargetAlt = entryBefore.Altitude;
                    entryBefore.Altitude = (float)nextAlt;
                }
            }

            return false;
        }

        /// <summary>
        /// Intersects two line segments given by their end points. It returns false on a zero
        /// denominator, which means the lines are parallel, or on a parameter outside 0..1 for
        /// either segment. The point is placed along the first segment, so crossing (0,0)-(2,2)
        /// with (0,2)-(2,0) gives both parameters as 0.5 and the point (1,1).
        /// </summary>
        static bool DoLinesIntersect(PointF line1start, PointF line1finish, PointF line2start, PointF line2finish, out PointF intersection) {
            intersection = PointF.Empty;

            var x1 = line1start.X;
            var x2 = line1finish.X;
            var x3 = line2start.X;
            var x4 = line2finish.X;

            var y1 = line1start.Y;
            var y2 = line1finish.Y;
            var y3 = line2start.Y;
            var y4 = line2finish.Y;

            float d = (y4 - y3) * (x2 - x1) - (x4 - x3) * (y2 - y1);
            if (d == 0) {
                return false;
            }

            float na = (x2 - x1) * (y1 - y3) - (y2 - y1) * (x1 - x3);
            float ua = na / d;
            if (ua < 0f || ua > 1f) {
                //no intersection
                return false;
            }

            float nb = (x4 - x3) * (y1 - y3) - (y4 - y3) * (x1 - x3);
            float ub = nb / d;
            if (ub < 0f || ub > 1f) {
                //no intersection
                return false;
            }

            float x = x1 + ub * (x2 - x1);
            float y = y1 + ub * (y2 - y1);

            intersection = new PointF(x, y);
            return true;
        }



        private struct PointF {
            public float X;
            public float Y;

            public PointF(float x, float y) {
                this.X = x;
                this.Y = y;
            }

            public static readonly PointF Empty = new PointF();
        }


        /// <summary>
        /// A zero-length leg maps to its start instead of dividing by a zero distance, and an
        /// unknown result raises an exception naming the leg.
        /// </summary>
        private static EarthPosition GetEntryPosition(FlightModelPositionEntry entry) {
            EarthPosition r;
            if (entry.Leg.Distance == 0) {
                r = entry.Leg.Start.Position;
            }
            else {
                r = entry.Leg.GetPositionAtFraction(entry.DistanceAlongLeg / entry.Leg.Distance);
            }
            if (r == EarthPosition.Unknown) {
                throw new Exception("GetEntryPostion returning Unknown, leg " + entry.Leg.Start.Position.ToString() + " to " + entry.Leg.Finish.Position.ToString() + " dist " + entry.Leg.Distance.ToString());
            }
            return r;
        }
    }
}
