/*
 * Holds the finished vertical profile of a route: the sampled position entries in route order, one
 * model per leg, and totals for distance, time and fuel. The constructor maps each whole mile of
 * the route to the last entry at or before it, so distance lookups start their scan near the right
 * entry. Altitude and entry lookups share one search, which finds the pair of entries around a
 * distance and the fraction between them.
 */
using System;
using System.Collections.Generic;
using Garvelix.Mapping;

namespace Garvelix.Aviation {
    public class FlightModel {
        private FlightModelPositionEntry[] linearEntries;
        private RhumbLineLegFlightModel[] rhumbLineVerticalNavigation;

        private Dictionary<int, int> milesToIndices;

        private bool brokenData;

        private double totalDistance;
        private double totalFuel;
        private TimeSpan totalTime;

        internal FlightModel(FlightModelPositionEntry[] linearEntries,
            double totalDistance, RhumbLineLegFlightModel[] rhumbLineVerticalNavigation, bool brokenData) {
            this.linearEntries = linearEntries;
            this.rhumbLineVerticalNavigation = rhumbLineVerticalNavigation;
            this.totalDistance = totalDistance;
            this.brokenData = brokenData;

            // Time sums the entries' flying times plus each leg's extra time at start. Fuel comes
            // only from the leg models, which already include their entries' fuel and the burn
            // during the extra time.
            totalTime = TimeSpan.Zero;
            totalFuel = 0;
            foreach (var entry in linearEntries) {
                totalTime += entry.Time;
            }
            foreach (var entry in rhumbLineVerticalNavigation) {
                totalTime += entry.ExtraTimeAtStart;
                totalFuel += entry.FuelBurn;
            }

            milesToIndices = new Dictionary<int, int>((int)totalDistance);
            int index = 0;
            // Mile keys run from 0 to the whole part of the total distance, so a route of 12.7
            // miles gets keys 0 to 12.
            for (int i = 0; i <= totalDistance; i++) {
                while (index + 1 < linearEntries.Length && linearEntries[index + 1].DistanceAlongRoute <= i) {
                    index++;
                }
                if (index < linearEntries.Length) {
                    milesToIndices[i] = index;
                }
                else {
                    // Reached only when there are no entries, since the while loop keeps the index
                    // below the entry count.
                    throw new NotSupportedException();
                }
            }
        }

        public bool DataBroken {
            get { return brokenData; }
        }

        /// <summary>
        /// True when wind data was missing for part of the route (the same as DataBroken).
        /// </summary>
        public bool WindDataMissing {
            get { return brokenData; }
        }

        public double TotalFuel {
            get { return totalFuel; }
        }

        public double TotalDistance {
            get { return totalDistance; }
        }

        public TimeSpan TotalTime {
            get { return totalTime; }
        }

        public FlightModelPositionEntry[] LinearEntries {
            get { return linearEntries; }
        }

        public RhumbLineLegFlightModel[] RhumbLineVerticalNavigation {
            get { return rhumbLineVerticalNavigation; }
        }

        /// <summary>
        /// The labelled points of the profile, in route order.
        /// </summary>
        public IEnumerable<VerticalNavigationLabel> GetVerticalNavigationLabels() {
            foreach (var entry in linearEntries) {
                if (entry.Label != VerticalNavigationLabelType.None)
                    yield return new VerticalNavigationLabel(entry);
            }
        }

        public double GetAltitudeFromDistance(double distance) {
            try {
                int index1, index2;
                double fraction;
                // The altitude is linearly interpolated between the two entries around the
                // distance; a distance with no such pair yields 0.
                if (GetSnapshotCore(distance, out index1, out index2, out fraction)) {
                    return (linearEntries[index1].Altitude + (linearEntries[index2].Altitude - linearEntries[index1].Altitude) * fraction);
                }
            }
            catch (Exception ex) {
                // Any failure is rethrown with the distance and the entry count added to the
                // message.
                throw new Exception(distance.ToString() + "/" + milesToIndices.ToString() + "/" + linearEntries.Length.ToString(), ex);
            }
            return 0;
        }

        /// <summary>
        /// The index of the linear entry at or before the distance along the route, or -1 when the
        /// distance lies beyond the entries.
        /// </summary>
        public int GetEntryIndexFromDistance(double distance) {
            int index1, index2;
            double fraction;
            if (distance > totalDistance)
                return -1;
            // At the route's end the search pairs the last entry with the one before it, so this
            // returns the index of the second-last entry.
            return GetSnapshotCore(distance, out index1, out index2, out fraction) ? index1 : -1;
        }

        private bool GetSnapshotCore(double distance, out int index1, out int index2, out double fraction) {
            // Any distance below one whole mile, including a negative one, maps to the first entry
            // with fraction 0. An altitude lookup at 0.7 miles therefore returns the first entry's
            // altitude without interpolating.
            if ((int)distance <= 0) {
                index1 = 0;
                index2 = 0;
                fraction = 0;
                return true;
            }

            // A distance a rounding error past the last whole mile of the model (a route's legs
            // summed apart) starts the search at the last entry.
            int startIndex;
            if (!milesToIndices.TryGetValue((int)distance, out startIndex))
                startIndex = linearEntries.Length - 1;
            // The scan takes the first entry at or before the distance whose successor is at or
            // after it. With entries at 1.0 and 1.5, distance 1.2 starts at the entry for mile 1
            // and gives fraction 0.4.
            for (int i = startIndex; i < linearEntries.Length; i++) {
                if (linearEntries[i].DistanceAlongRoute <= distance && (i == linearEntries.Length - 1 || linearEntries[i + 1].DistanceAlongRoute >= distance)) {
                    if (i == linearEntries.Length - 1) {
                        fraction = 1;
                        index1 = i - 1;
                        index2 = i;
                        return true;
                    }
                    else {
                        index1 = i;
                        index2 = i + 1;

                        var legDist = linearEntries[index2].DistanceAlongRoute - linearEntries[index1].DistanceAlongRoute;
                        fraction = (distance - linearEntries[index1].DistanceAlongRoute) / legDist;
                        return true;
                    }
                }
            }
            // The callers turn this result into 0 for an altitude and -1 for an entry index.
            index1 = 0;
            index2 = 0;
            fraction = double.NaN;
            return false;
        }
    }
}
