/*
 * Keeps one route forecast per route identifier, folds updates into the stored object, and saves
 * or loads the whole set as a binary stream. It also maps identifiers to airspace entities and
 * airway sections from the two managers passed in. Each lookup table is built on first use and
 * dropped when its manager raises a change event, and that event in turn raises
 * ForecastDataChanged so listeners resolve again. Deserialize replaces the whole set, while
 * NotifyNewRouteForecast adds or merges one route at a time. Either manager may be null, and then
 * the matching Find method throws.
 */
namespace Garvelix.Aviation.Weather
{
    using Garvelix.Aviation.Managers;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;

    /// <summary>
    /// Keeps a span of RouteForecasts and matches them to airspaces and airways.
    /// </summary>
    public class GaforForecastManager
    {
        /// <summary>
        /// Raised when the forecast data is loaded or the known airspaces or airways change.
        /// </summary>
        public event EventHandler ForecastDataChanged;

        private AirwayManager airwayManager;
        private AirspaceManager airspaceManager;

        /// <summary>
        /// Lazy cache for FindGaforRoute, keyed by airway identifier and by the prefixed aliases
        /// built there; null means it is rebuilt from the airway manager on the next lookup.
        /// </summary>
        private Dictionary<string, AirwaySection> gaforRoutes;
        /// <summary>
        /// Lazy cache for FindGaforArea, keyed by entity name; it is reset to null whenever the
        /// airspace manager reports a change.
        /// </summary>
        private Dictionary<string, AirspaceEntity> gaforAreas;
        /// <summary>
        /// One forecast per route identifier. Later merges change the stored object in place, so a
        /// reference returned by GetCachedForecast sees those updates.
        /// </summary>
        private Dictionary<string, GaforRouteForecast> forecasts;

        /// <summary>
        /// DateTime.MinValue means nothing has been loaded yet. It is written to the stream as 0,
        /// because ToFileTimeUtc throws for DateTime.MinValue.
        /// </summary>
        private DateTime lastDataChange = DateTime.MinValue;

        public GaforForecastManager(AirwayManager airwayManager, AirspaceManager airspaceManager)
        {
            this.airwayManager = airwayManager;
            this.airspaceManager = airspaceManager;

            this.forecasts = new Dictionary<string, GaforRouteForecast>();

            // Null managers are accepted: no event is subscribed, and the matching Find method
            // later throws InvalidOperationException.
            if (airwayManager != null)
            {
                this.airwayManager.AirwaysChanged += OnAirwaysChanged;
            }

            if (airspaceManager != null)
            {
                this.airspaceManager.EntitiesChanged += this.OnAirspaceChanged;
            }
        }

        public int ForecastCount
        {
            get
            {
                return forecasts.Count;
            }
        }

        /// <summary>
        /// The time the route forecasts were obtained from the server.
        /// </summary>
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
        /// An existing route is merged in place, which drops Safe slices and can only move
        /// ValidUntil later. A route seen for the first time is stored exactly as given, Safe
        /// slices included.
        /// </summary>
        public void NotifyNewRouteForecast(GaforRouteForecast forecast)
        {
            GaforRouteForecast prevForecast;
            if (forecasts.TryGetValue(forecast.RouteIdentifier, out prevForecast))
            {
                prevForecast.MergeNewForecast(forecast);
            }
            else
            {
                forecasts[forecast.RouteIdentifier] = forecast;
            }
        }

        #region Serialization

        /*
         * Format:
         *  4 bytes     file identifier
         *  2 bytes     version
         *  
         *  8 bytes     last data change
         *  2 bytes     #routes
         *  
         * For each route:
         *  x bytes     route identifier
         *  8 bytes     updated
         *  2 bytes     #timeslices
         *  
         *  For each time slice:
         *      8 bytes     from
         *      8 bytes     to
         *      1 byte      state
         */
        public void Serialize(Stream stream)
        {
            // BinaryWriter.Write(string) writes a length prefix and then UTF-8 bytes, which makes
            // up the variable-size route identifier in the layout above. The writer is never
            // disposed, so the caller's stream stays open.
            BinaryWriter bw = new BinaryWriter(stream, Encoding.UTF8);
            bw.Write((int)0x1c2099e2);
            bw.Write((ushort) 1);

            bw.Write(this.lastDataChange == DateTime.MinValue ? 0L : this.lastDataChange.ToFileTimeUtc());
            bw.Write((ushort) this.forecasts.Count);

            foreach (var entry in this.forecasts)
            {
                GaforRouteForecast forecast = entry.Value;

                bw.Write(forecast.RouteIdentifier);
                bw.Write(forecast.Updated.ToFileTimeUtc());
                // Each slice that follows takes 17 bytes: two 8-byte file times and the state cast
                // to one byte.
                bw.Write((ushort) forecast.TimeSlices.Length);
                foreach (GaforRouteForecastEntry slice in forecast.TimeSlices)
                {
                    bw.Write(slice.From.ToFileTimeUtc());
                    bw.Write(slice.To.ToFileTimeUtc());
                    bw.Write((byte) slice.State);
                }
            }
        }

        public void Deserialize(Stream stream)
        {
            BinaryReader br = new BinaryReader(stream, Encoding.UTF8);
            // The identifier check runs before any state changes, so an unrecognised stream leaves
            // the current forecasts as they were.
            if (br.ReadInt32() != 0x1c2099e2)
            {
                throw new InvalidOperationException();
            }

            int version = br.ReadUInt16();

            // The stored time is applied and the set is cleared before the version check. A stream
            // with a version above 1 therefore ends with no forecasts, the stored LastDataChange
            // and no ForecastDataChanged event.
            long lastChange = br.ReadInt64();
            this.lastDataChange = lastChange == 0 ? DateTime.MinValue : DateTime.FromFileTimeUtc(lastChange);

            this.forecasts.Clear();

            if (version > 1)
            {
                return;
            }

            ushort numRoutes = br.ReadUInt16();
            for (int i = 0; i < numRoutes; ++i)
            {
                string identifier = br.ReadString();

                DateTime updated = DateTime.FromFileTimeUtc(br.ReadInt64());

                // Slices are rebuilt as read, with no merging, so Safe slices that were written
                // come back unchanged.
                GaforRouteForecastEntry[] timeSlices = new GaforRouteForecastEntry[br.ReadUInt16()];
                for (int j = 0; j < timeSlices.Length; ++j)
                {
                    DateTime from = DateTime.FromFileTimeUtc(br.ReadInt64());
                    DateTime to = DateTime.FromFileTimeUtc(br.ReadInt64());
                    GaforRouteState state = (GaforRouteState)br.ReadByte();
                    timeSlices[j] = new GaforRouteForecastEntry(from, to, state);
                }

                // If the stream repeats an identifier, the later route overwrites the earlier one.
                this.forecasts[identifier] = new GaforRouteForecast(identifier, updated, timeSlices);
            }

            // Listeners are told only after every route has been read; if reading fails partway,
            // no event is raised.
            OnForecastDataChanged(EventArgs.Empty);
        }

        #endregion

        /// <summary>
        /// Called by Deserialize and by both manager change handlers; a subclass can override it to
        /// react before or instead of the event.
        /// </summary>
        protected virtual void OnForecastDataChanged(EventArgs e)
        {
            if (this.ForecastDataChanged != null)
            {
                this.ForecastDataChanged(this, e);
            }
        }

        /// <summary>
        /// Returns the live stored object rather than a copy, or null for an unknown identifier.
        /// </summary>
        public GaforRouteForecast GetCachedForecast(string routeIdentifier)
        {
            GaforRouteForecast forecast;
            if (this.forecasts.TryGetValue(routeIdentifier, out forecast))
            {
                return forecast;
            }

            return null;
        }

        public AirspaceEntity FindGaforArea(string areaIdentifier)
        {
            if (this.airspaceManager == null)
            {
                throw new InvalidOperationException();
            }

            // Built once, on the first lookup after construction or after an airspace change. When
            // several entities share a name, the last one enumerated wins.
            if (gaforAreas == null)
            {
                gaforAreas = new Dictionary<string, AirspaceEntity>();
                foreach (AirspaceEntity entity in this.airspaceManager)
                {
                    if (entity.Type == AirspaceType.Radio && entity.SubType == "GAFOR")
                    {
                        gaforAreas[entity.Name] = entity;
                    }
                }
            }

            AirspaceEntity result;
            if (gaforAreas.TryGetValue(areaIdentifier, out result))
            {
                return result;
            }

            return null;
        }

        public AirwaySection FindGaforRoute(string routeIdentifier)
        {
            if (this.airwayManager == null)
            {
                throw new InvalidOperationException();
            }

            if (gaforRoutes == null)
            {
                gaforRoutes = new Dictionary<string, AirwaySection>();

                foreach (Airway airway in this.airwayManager)
                {
                    // Only airways with exactly one section, of type GaforRoute, are indexed;
                    // airways with more sections are ignored even if one of them has that type.
                    if (airway.Sections.Count == 1 && airway.Sections[0].Type == AirwayType.GaforRoute)
                    {
                        gaforRoutes[airway.Identifier] = airway.Sections[0];
                        // Identifiers of three or more characters also get an alias: a leading A
                        // becomes LO and a leading S becomes LS, so A12 is found as both A12 and
                        // LO12, both pointing at the same section. An alias and a real identifier
                        // with the same text overwrite each other in enumeration order.
                        if (airway.Identifier.Length >= 3)
                        {
                            if (airway.Identifier.StartsWith("A"))
                            {
                                gaforRoutes["LO" + airway.Identifier.Substring(1)] = airway.Sections[0];
                            }
                            else if (airway.Identifier.StartsWith("S"))
                            {
                                gaforRoutes["LS" + airway.Identifier.Substring(1)] = airway.Sections[0];
                            }
                        }
                    }
                }
            }

            AirwaySection result;
            if (gaforRoutes.TryGetValue(routeIdentifier, out result))
            {
                return result;
            }
            return null;
        }

        /// <summary>
        /// Stops at the first forecast that is still valid instead of counting all of them.
        /// </summary>
        public bool HasValidForecasts
        {
            get
            {
                foreach (GaforRouteForecast forecast in GetValidForecasts())
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Lazy iterator that reads DateTime.UtcNow for each forecast. A forecast counts as valid
        /// while ValidUntil is at or after now. The dictionary must not gain entries while a caller
        /// is still enumerating, or the enumerator throws.
        /// </summary>
        public IEnumerable<GaforRouteForecast> GetValidForecasts()
        {
            foreach (GaforRouteForecast forecast in this.forecasts.Values)
            {
                if (forecast.ValidUntil >= DateTime.UtcNow)
                {
                    yield return forecast;
                }
            }
        }

        /// <summary>
        /// Yields the live stored objects lazily, not a snapshot.
        /// </summary>
        public IEnumerable<GaforRouteForecast> GetAllForecasts()
        {
            foreach (GaforRouteForecast forecast in this.forecasts.Values)
            {
                yield return forecast;
            }
        }

        /// <summary>
        /// Dropping the cache before notifying means any FindGaforArea call made by a listener
        /// rebuilds from the current entities.
        /// </summary>
        private void OnAirspaceChanged(object sender, EventArgs e)
        {
            this.gaforAreas = null;
            OnForecastDataChanged(EventArgs.Empty);
        }

        private void OnAirwaysChanged(object sender, EventArgs e)
        {
            this.gaforRoutes = null;
            OnForecastDataChanged(EventArgs.Empty);
        }
    }
}
