/*
 * Holds the time slices forecast for one route and finds the slice that covers a given moment.
 * ValidUntil is the latest slice end; the constructor sets it and merges only ever move it later.
 * GetForecastTriplets groups slices into chains of three back-to-back periods. GetStateAt searches
 * those chains first and then falls back to all slices, while GetThreeMostRecentForecastEntries
 * searches only the chains. MergeNewForecast applies an update to an existing route.
 */
namespace Garvelix.Aviation.Weather
{
    using System;
    using System.Collections.Generic;

    public class GaforRouteForecast
    {
        private string routeIdentifier;
        private DateTime updated;
        /// <summary>
        /// Stays DateTime.MinValue when the slice array is empty, so such a forecast never counts
        /// as valid in the manager's ValidUntil test.
        /// </summary>
        private DateTime validUntil;

        private GaforRouteForecastEntry[] timeSlices;

        public GaforRouteForecast(string routeIdentifier, DateTime updated, GaforRouteForecastEntry[] timeSlices)
        {
            this.routeIdentifier = routeIdentifier;
            this.updated = updated;
            this.timeSlices = timeSlices;

            validUntil = DateTime.MinValue;
            foreach (GaforRouteForecastEntry slice in timeSlices)
            {
                if (slice.To > this.validUntil)
                {
                    this.validUntil = slice.To;
                }
            }
        }

        public string RouteIdentifier
        {
            get
            {
                return routeIdentifier;
            }
        }

        public DateTime Updated
        {
            get
            {
                return updated;
            }
        }

        public DateTime ValidUntil
        {
            get
            {
                return validUntil;
            }
        }

        public GaforRouteForecastEntry[] TimeSlices
        {
            get
            {
                return timeSlices;
            }
        }

        /// <summary>
        /// Searches the forecast list for the given time. If a forecasted
        /// result cannot be found, then the forecast is considered SAFE.
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public GaforRouteForecastEntry GetStateAt(DateTime time)
        {
            // Each slice covers From up to but not including To, so a time on a boundary belongs
            // to the later slice. Slices inside a chain win over loose ones. Chains come latest
            // first, so where periods overlap, the slice from the most recent chain is returned.
            foreach (var triplet in GetForecastTriplets(this))
            {
                foreach (GaforRouteForecastEntry entry in triplet)
                {
                    if (entry.From <= time && entry.To > time)
                    {
                        return entry;
                    }
                }
            }

            // Fallback over all slices in stored order. The result is null when no slice covers
            // the time, and callers must handle that.
            foreach (GaforRouteForecastEntry entry in timeSlices)
            {
                if (entry.From <= time && entry.To > time)
                {
                    return entry;
                }
            }

            return null;
        }

        public static IEnumerable<GaforRouteForecastEntry[]> GetForecastTriplets(GaforRouteForecast forecast)
        {
            var allEntries = new List<GaforRouteForecastEntry>(forecast.TimeSlices);
            // Sorts a copy by start time, so the stored array keeps its own order.
            allEntries.Sort((s1, s2) => s1.From.CompareTo(s2.From));

            // Works backward from the latest-starting slice: it looks for an earlier slice that
            // ends exactly where this one starts, then for one that ends where that one starts.
            // For slices of hours 6–9, 9–12 and 12–15, the last slice chains to 9–12 and then to
            // 6–9, and the three are yielded in time order. If no chain forms, only the last slice
            // is dropped and the search repeats.
            while (allEntries.Count >= 3)
            {
                var fi = allEntries.Count - 1;
                var i1 = FindTripletPrevious(allEntries, fi);
                if (i1 == -1)
                {
                    allEntries.RemoveAt(fi);
                    continue;
                }

                var i2 = FindTripletPrevious(allEntries, i1);
                if (i2 == -1)
                {
                    allEntries.RemoveAt(fi);
                    continue;
                }

                yield return new GaforRouteForecastEntry[] {
                    allEntries[i2],
                    allEntries[i1],
                    allEntries[fi]
                };

                // Removes the highest index first. fi is above i1 and i1 is above i2, so earlier
                // removals don't shift the indices still to be removed.
                allEntries.RemoveAt(fi);
                allEntries.RemoveAt(i1);
                allEntries.RemoveAt(i2);
            }
        }

        /// <summary>
        /// Scans downward from just before startIndex. It returns the nearest slice whose To equals
        /// the start slice's From, which after sorting is the latest-starting match, or -1 if there
        /// is none.
        /// </summary>
        private static int FindTripletPrevious(List<GaforRouteForecastEntry> allEntries, int startIndex)
        {
            for (int i = startIndex - 1; i >= 0; --i)
            {
                if (allEntries[i].To == allEntries[startIndex].From)
                {
                    return i;
                }
            }
           
            return -1;
        }

        /// <summary>
        /// Returns the first chain that has a slice covering startingAt, which is also the
        /// latest-starting such chain, or null. Loose slices outside any chain are never returned
        /// here.
        /// </summary>
        public static GaforRouteForecastEntry[] GetThreeMostRecentForecastEntries(GaforRouteForecast forecast, DateTime startingAt)
        {
            foreach (var triplet in GetForecastTriplets(forecast))
            {
                foreach (GaforRouteForecastEntry entry in triplet)
                {
                    if (entry.From <= startingAt && entry.To > startingAt)
                    {
                        return triplet;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Slices with the same From and To are replaced; Safe slices in the update are not stored,
        /// so an existing slice for that period is removed and the period reads as Safe.
        /// </summary>
        internal void MergeNewForecast(GaforRouteForecast forecast)
        {
            // Works on a copy and swaps the array in at the end, so an array a caller got earlier
            // from TimeSlices is left unchanged.
            var ourSlices = new List<GaforRouteForecastEntry>(timeSlices);

            foreach (GaforRouteForecastEntry newEntry in forecast.TimeSlices)
            {
                // ValidUntil only grows here; removing a slice never pulls it back. For example, a
                // Safe update for the last period removes that slice, but ValidUntil still reaches
                // its end.
                if (newEntry.To > this.validUntil)
                {
                    this.validUntil = newEntry.To;
                }

                GaforRouteForecastEntry existingTimeSlice = FindTimeSlice(ourSlices, newEntry.From, newEntry.To);
                if (existingTimeSlice != null)
                {
                    ourSlices.Remove(existingTimeSlice);
                }

                if (newEntry.State == GaforRouteState.Safe)
                {
                    // We don't need to store Safe.
                    continue;
                }

                ourSlices.Add(newEntry);
            }

            // ValidUntil is extended above to the latest end among the existing and merged slices.
            this.timeSlices = ourSlices.ToArray();
            // Updated takes the incoming time even if it is earlier than the current one.
            this.updated = forecast.Updated;
        }

        /// <summary>
        /// Matches on exact From and To only. A slice that merely overlaps the new period is kept
        /// alongside it.
        /// </summary>
        private GaforRouteForecastEntry FindTimeSlice(List<GaforRouteForecastEntry> timeSlices, DateTime from, DateTime to)
        {
            foreach (GaforRouteForecastEntry slice in timeSlices)
            {
                if (slice.From == from && slice.To == to)
                {
                    return slice;
                }
            }

            return null;
        }
    }
}
