/*
 * Keeps an in-memory cache of GAFOR route forecasts keyed by route identifier. Each new forecast
 * for a route already held is merged into the one already there. The cache can be saved to and
 * restored from a compact binary form. Route and area geometry come from the airway and airspace
 * managers passed in: each lookup builds its index on first use, and the managers' change events
 * drop that index and raise ForecastDataChanged so listeners can refresh. Valid forecasts are
 * checked against the current UTC time on each enumeration, so the same cache yields fewer of them
 * as time passes.
 */
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Garvelix.Aviation.Weather
{
    public class GaforForecastManager
    {
        private AirwayManager airwayManager;
        private AirspaceManager airspaceManager;
        /// <summary>
        /// Index from route identifier, including the LO/LS aliases, to its section. It is null
        /// until FindGaforRoute first runs, and set back to null after AirwaysChanged.
        /// </summary>
        private Dictionary<string, AirwaySection> gaforRoutes;
        /// <summary>
        /// Index from area name to airspace entity. It is null until FindGaforArea first runs, and
        /// set back to null after EntitiesChanged.
        /// </summary>
        private Dictionary<string, AirspaceEntity> gaforAreas;
        /// <summary>
        /// Holds one forecast per RouteIdentifier; later forecasts for the same route are merged
        /// into the stored object rather than replacing it.
        /// </summary>
        private Dictionary<string, GaforRouteForecast> forecasts;

        public event EventHandler ForecastDataChanged;
        /// <summary>
        /// MinValue means no change has been recorded; Serialize writes it as 0 and Deserialize
        /// maps 0 back to MinValue.
        /// </summary>
        private DateTime lastDataChange = DateTime.MinValue;

        /// <summary>
        /// Either manager may be null. In that case no event is subscribed, and the matching Find
        /// method throws InvalidOperationException instead of returning null.
        /// </summary>
        public GaforForecastManager(AirwayManager airwayManager, AirspaceManager airspaceManager)
        {
            this.airwayManager = airwayManager;
            this.airspaceManager = airspaceManager;
            forecasts = new Dictionary<string, GaforRouteForecast>();
            if (airwayManager != null)
                airwayManager.AirwaysChanged += new EventHandler(OnAirwaysChanged);
            if (airspaceManager != null)
                airspaceManager.EntitiesChanged += new EventHandler(OnAirspaceChanged);
        }

        public int ForecastCount
        {
            get
            {
                return forecasts.Count;
            }
        }

        public DateTime LastDataChange
        {
            get
            {
                return lastDataChange;
            }
            set
            {
                lastDataChange = value;
            }
        }

        /// <summary>
        /// An already cached route is updated in place, so references handed out earlier by
        /// GetCachedForecast see the merged slices; otherwise the new object itself is stored.
        /// Neither path raises ForecastDataChanged or changes LastDataChange.
        /// </summary>
        public void NotifyNewRouteForecast(
            GaforRouteForecast forecast)
        {
            GaforRouteForecast existingForecast;
            if (forecasts.TryGetValue(forecast.RouteIdentifier, out existingForecast))
            {
                existingForecast.MergeNewForecast(forecast);
            }
            else
                forecasts[forecast.RouteIdentifier] = forecast;
        }

        /// <summary>
        /// Layout in order: a fixed header int, version ushort 1, the last-change FILETIME, and a
        /// ushort forecast count. Each forecast then adds its length-prefixed UTF-8 route
        /// identifier, its updated FILETIME and a ushort slice count. Each slice adds its From and
        /// To FILETIMEs and its state as one byte. Deserialize reads back the same order.
        /// </summary>
        public void Serialize(Stream stream)
        {
            BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8);
            writer.Write(471898594);
            writer.Write((ushort)1);
            // DateTime.MinValue lies before the FILETIME epoch and cannot be converted, so no
            // recorded change is written as 0.
            writer.Write(lastDataChange == DateTime.MinValue ? 0L : lastDataChange.ToFileTimeUtc());
            writer.Write((ushort)forecasts.Count);
            foreach (KeyValuePair<string, GaforRouteForecast> pair in forecasts)
            {
                GaforRouteForecast forecast = pair.Value;
                writer.Write(forecast.RouteIdentifier);
                writer.Write(forecast.Updated.ToFileTimeUtc());
                writer.Write((ushort)forecast.TimeSlices.Length);
                foreach (GaforRouteForecastEntry entry in forecast.TimeSlices)
                {
                    writer.Write(entry.From.ToFileTimeUtc());
                    writer.Write(entry.To.ToFileTimeUtc());
                    writer.Write((byte)entry.State);
                }
            }
        }

        public void Deserialize(Stream stream)
        {
            BinaryReader reader = new BinaryReader(stream, Encoding.UTF8);
            // A stream that does not start with the header value is rejected with
            // InvalidOperationException before any state is touched.
            if (reader.ReadInt32() != 471898594)
                throw new InvalidOperationException();
            ushort version = reader.ReadUInt16();
            long lastChange = reader.ReadInt64();
            lastDataChange = lastChange == 0 ? DateTime.MinValue : DateTime.FromFileTimeUtc(lastChange);
            // The cache is cleared and the timestamp set before the version check. A stream with a
            // newer version therefore leaves an empty cache and returns without raising
            // ForecastDataChanged.
            forecasts.Clear();
            if (version > 1)
                return;
            int forecastCount = (int)reader.ReadUInt16();
            for (int i = 0; i < forecastCount; ++i)
            {
                string routeIdentifier = reader.ReadString();
                DateTime updated = DateTime.FromFileTimeUtc(reader.ReadInt64());
                GaforRouteForecastEntry[] timeSlices = new GaforRouteForecastEntry[(int)reader.ReadUInt16()];
                for (int j = 0; j < timeSlices.Length; ++j)
                {
                    DateTime from = DateTime.FromFileTimeUtc(reader.ReadInt64());
                    DateTime to = DateTime.FromFileTimeUtc(reader.ReadInt64());
                    // The byte is cast straight back to the enum, mirroring the byte cast in
                    // Serialize.
                    GaforRouteState state = (GaforRouteState)reader.ReadByte();
                    timeSlices[j] = new GaforRouteForecastEntry(from, to, state);
                }
                // Restored forecasts are stored directly, not merged; a route listed twice keeps
                // its last entry. The constructor recomputes ValidUntil from the slices, since it
                // is not stored in the stream.
                forecasts[routeIdentifier] = new GaforRouteForecast(routeIdentifier, updated, timeSlices);
            }
            // The event is raised only after every forecast has been read; a read that throws
            // partway raises nothing.
            OnForecastDataChanged(EventArgs.Empty);
        }

        protected virtual void OnForecastDataChanged(EventArgs e)
        {
            if (ForecastDataChanged != null)
                ForecastDataChanged(this, e);
        }

        /// <summary>
        /// Returns null for a route with no cached forecast.
        /// </summary>
        public GaforRouteForecast GetCachedForecast(string routeIdentifier)
        {
            GaforRouteForecast forecast;
            if (forecasts.TryGetValue(routeIdentifier, out forecast))
                return forecast;
            return null;
        }

        /// <summary>
        /// On first call the index is built from Radio airspaces whose SubType is exactly "GAFOR",
        /// keyed by Name; when two share a name the later one wins. A name not in the index gives
        /// null.
        /// </summary>
        public AirspaceEntity FindGaforArea(string areaIdentifier)
        {
            if (airspaceManager == null)
                throw new InvalidOperationException();
            AirspaceEntity entity;
            if (gaforAreas == null)
            {
                gaforAreas = new Dictionary<string, AirspaceEntity>();
                foreach (AirspaceEntity entity2 in airspaceManager)
                {
                    if ((entity2.Type == AirspaceType.Radio) && (entity2.SubType == "GAFOR"))
                    {
                        gaforAreas[entity2.Name] = entity2;
                    }
                }
            }
            if (gaforAreas.TryGetValue(areaIdentifier, out entity))
                return entity;
            return null;
        }

        /// <summary>
        /// Only airways with exactly one section of type GaforRoute are indexed, keyed by
        /// Identifier. An identifier of three or more characters starting with A is also stored as
        /// LO plus the rest, and one starting with S as LS plus the rest, so "A12" is found under
        /// both "A12" and "LO12".
        /// </summary>
        public AirwaySection FindGaforRoute(string routeIdentifier)
        {
            if (airwayManager == null)
                throw new InvalidOperationException();
            AirwaySection section;
            if (gaforRoutes == null)
            {
                gaforRoutes = new Dictionary<string, AirwaySection>();
                foreach (Airway airway in airwayManager)
                {
                    if ((airway.Sections.Count == 1) && (airway.Sections[0].Type == AirwayType.GaforRoute))
                    {
                        gaforRoutes[airway.Identifier] = airway.Sections[0];
                        // Also register the route under its older LO/LS identifier.
                        if (airway.Identifier.Length >= 3 && airway.Identifier.StartsWith("A"))
                            gaforRoutes["LO" + airway.Identifier.Substring(1)] = airway.Sections[0];
                        if (airway.Identifier.Length >= 3 && airway.Identifier.StartsWith("S"))
                            gaforRoutes["LS" + airway.Identifier.Substring(1)] = airway.Sections[0];
                    }
                }
            }
            if (gaforRoutes.TryGetValue(routeIdentifier, out section))
                return section;
            return null;
        }

        /// <summary>
        /// Stops at the first forecast that is still valid instead of walking the whole cache.
        /// </summary>
        public bool HasValidForecasts
        {
            get
            {
                foreach (GaforRouteForecast forecast in GetValidForecasts())
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Lazy: the UtcNow comparison runs as the caller enumerates, and a forecast counts as
        /// valid while its ValidUntil is not earlier than now. Changing the cache during
        /// enumeration makes the dictionary enumerator throw.
        /// </summary>
        public IEnumerable<GaforRouteForecast> GetValidForecasts()
        {
            foreach (GaforRouteForecast forecast in forecasts.Values)
            {
                if (forecast.ValidUntil >= DateTime.UtcNow)
                    yield return forecast;
            }
        }

        /// <summary>
        /// Wraps the values in an iterator, so callers get no collection they can modify; changing
        /// the cache while enumerating still throws.
        /// </summary>
        public IEnumerable<GaforRouteForecast> GetAllForecasts()
        {
            foreach (GaforRouteForecast forecast in forecasts.Values)
                yield return forecast;
        }

        /// <summary>
        /// Dropping the index makes the next FindGaforArea rebuild it from the changed airspace
        /// set.
        /// </summary>
        private void OnAirspaceChanged(object sender, EventArgs e)
        {
            gaforAreas = null;
            OnForecastDataChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Dropping the index makes the next FindGaforRoute rebuild it, aliases included, from the
        /// changed airways.
        /// </summary>
        private void OnAirwaysChanged(object sender, EventArgs e)
        {
            gaforRoutes = null;
            OnForecastDataChanged(EventArgs.Empty);
        }
    }
}
