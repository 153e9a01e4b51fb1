/*
 * Models one route's forecast as an array of time slices and finds the slice covering a given
 * moment. Slices are grouped into chained triplets, in which each slice's To equals the next one's
 * From, by working backwards from the latest-starting slice. GetStateAt and
 * GetThreeMostRecentForecastEntries both search these triplets first. Within the class, only
 * MergeNewForecast changes an instance after construction, replacing the slice array and the
 * Updated time.
 */
using System;
using System.Collections.Generic;

namespace Garvelix.Aviation.Weather
{
    /// <summary>
    /// One route's forecast, made up of time slices. ValidUntil is the latest slice end, and it is
    /// worked out in the constructor and extended when forecasts are merged.
    /// </summary>
    public class GaforRouteForecast
    {
        private string routeIdentifier;
        private DateTime updated;
        private DateTime validUntil;
        private GaforRouteForecastEntry[] timeSlices;

        /// <summary>
        /// With an empty slice array, ValidUntil stays DateTime.MinValue, so GetValidForecasts in
        /// the manager never returns this forecast.
        /// </summary>
        public GaforRouteForecast(string routeIdentifier, DateTime updated, GaforRouteForecastEntry[] timeSlices)
        {
            this.routeIdentifier = routeIdentifier;
            this.updated = updated;
            this.timeSlices = timeSlices;
            validUntil = DateTime.MinValue;
            foreach (GaforRouteForecastEntry timeSlice in timeSlices)
            {
                if (timeSlice.To > validUntil)
                    validUntil = timeSlice.To;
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
        /// Intervals are half-open, covering From up to but not including To, so at a shared
        /// boundary the later slice matches. Every triplet entry is also in timeSlices, so the
        /// second loop can only find slices left out of any triplet. Null means no slice covers the
        /// time.
        /// </summary>
        public GaforRouteForecastEntry GetStateAt(DateTime time)
        {
            // Look through the chained triplets of time slices first, then fall back to the individual entries.
            foreach (GaforRouteForecastEntry[] triplet in GetForecastTriplets(this))
            {
                for (int i = 0; i < triplet.Length; ++i)
                {
                    if (triplet[i].From <= time && time < triplet[i].To)
                        return triplet[i];
                }
            }
            foreach (GaforRouteForecastEntry entry in timeSlices)
            {
                if (entry.From <= time && time < entry.To)
                    return entry;
            }
            return null;
        }

        /// <summary>
        /// Works on a sorted copy, so TimeSlices keeps its order; triplets come out latest first
        /// and no slice is used twice. Example with slices 10-12, 06-08 and 08-10: after sorting,
        /// the last slice is 10-12, the middle is 08-10 because its To is 10, and the first is
        /// 06-08, so that triplet is yielded. A last slice with no chain behind it is dropped and
        /// the loop retries; fewer than three remaining slices ends the search.
        /// </summary>
        public static IEnumerable<GaforRouteForecastEntry[]> GetForecastTriplets(GaforRouteForecast forecast)
        {
            List<GaforRouteForecastEntry> allEntries = new List<GaforRouteForecastEntry>(forecast.TimeSlices);
            allEntries.Sort(delegate(GaforRouteForecastEntry s1, GaforRouteForecastEntry s2) { return s1.From.CompareTo(s2.From); });
            while (allEntries.Count >= 3)
            {
                int lastIndex = allEntries.Count - 1;
                int middleIndex = FindTripletPrevious(allEntries, lastIndex);
                if (middleIndex == -1)
                {
                    allEntries.RemoveAt(lastIndex);
                    continue;
                }
                int firstIndex = FindTripletPrevious(allEntries, middleIndex);
                if (firstIndex == -1)
                {
                    allEntries.RemoveAt(lastIndex);
                    continue;
                }
                // Stitch together a triplet and return it.
                yield return new GaforRouteForecastEntry[] { allEntries[firstIndex], allEntries[middleIndex], allEntries[lastIndex] };
                // Removal runs from the highest index down. Since firstIndex < middleIndex <
                // lastIndex, each removal leaves the lower indices pointing at the right entries.
                allEntries.RemoveAt(lastIndex);
                allEntries.RemoveAt(middleIndex);
                allEntries.RemoveAt(firstIndex);
            }
        }

        /// <summary>
        /// Scans down from just below startIndex and returns the nearest index whose To equals the
        /// From at startIndex, or -1. Only lower indices can be returned, which keeps the first,
        /// middle, last order.
        /// </summary>
        private static int FindTripletPrevious(List<GaforRouteForecastEntry> allEntries, int startIndex)
        {
			for (int i = startIndex - 1; i >= 0; --i)
            {
                if (allEntries[i].To == allEntries[startIndex].From)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Returns the first triplet, in the latest-first order of GetForecastTriplets, that has a
        /// slice covering startingAt, or null. Slices outside any triplet are never considered.
        /// </summary>
        public static GaforRouteForecastEntry[] GetThreeMostRecentForecastEntries(GaforRouteForecast forecast, DateTime startingAt)
        {
            foreach (GaforRouteForecastEntry[] triplet in GetForecastTriplets(forecast))
            {
                for (int i = 0; i < triplet.Length; ++i)
                {
                    if (triplet[i].From <= startingAt && startingAt < triplet[i].To)
                        return triplet;
                }
            }
            return null;
        }

        /// <summary>
        /// Slices with an Unknown state never overwrite known data. A new slice replaces an
        /// existing one only if From and To both match exactly, and is otherwise added. ValidUntil
        /// is extended to the latest slice end.
        /// </summary>
        internal void MergeNewForecast(GaforRouteForecast forecast)
        {
            // Works on a list copy and assigns a new array at the end, so arrays read earlier from
            // TimeSlices are left as they were.
            List<GaforRouteForecastEntry> currentTimeSlices = new List<GaforRouteForecastEntry>(timeSlices);
            foreach (GaforRouteForecastEntry newEntry in forecast.TimeSlices)
            {
                if (newEntry.State == GaforRouteState.Unknown)
                    continue;
                // Removal is by reference to the entry found, so only the first slice with that
                // exact From and To is replaced.
                GaforRouteForecastEntry existingEntry = FindTimeSlice(currentTimeSlices, newEntry.From, newEntry.To);
                if (existingEntry != null)
                    currentTimeSlices.Remove(existingEntry);
                currentTimeSlices.Add(newEntry);
                // ValidUntil only grows here; replacing a slice never pulls it back.
                if (newEntry.To > validUntil)
                    validUntil = newEntry.To;
            }
            timeSlices = currentTimeSlices.ToArray();
            // Updated is taken from the new forecast even when all its slices were Unknown and
            // nothing else changed.
            updated = forecast.Updated;
        }

        /// <summary>
        /// Returns the first slice whose From and To both match exactly, or null.
        /// </summary>
        private GaforRouteForecastEntry FindTimeSlice(List<GaforRouteForecastEntry> timeSlices, DateTime from, DateTime to)
        {
            foreach (GaforRouteForecastEntry timeSlice in timeSlices)
            {
                if (timeSlice.From == from && timeSlice.To == to)
                    return timeSlice;
            }
            return null;
        }
    }
}
