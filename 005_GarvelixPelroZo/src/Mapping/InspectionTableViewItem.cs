/*
 * Turns an arbitrary object picked on the map into a table row with a title, a detail line and an
 * optional icon. Each of these is chosen by testing the object against a chain of type checks in a
 * fixed order. The constructor runs the three static lookups once and keeps the object so callers
 * can read it back. A radar airspace with exactly one radio station is shown as that station, with
 * callsign, frequency and no icon, rather than as the airspace. String key/value pairs become rows
 * whose layout depends on their length.
 */
using System;
using System.Collections.Generic;
using Garvelix.Aviation;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.UI;
using Garvelix.Mapping;
using Garvelix.Aviation.Weather;
using Android.Graphics;

namespace Garvelix.PelroZo.Mapping
{
    internal class InspectionTableViewItem : TableViewDetailItem
    {
        /// <summary>
        /// The picked object as given, returned unchanged by Object.
        /// </summary>
        private object o;

        public InspectionTableViewItem(object o, DataManager dataManager, WeatherTimeService timeService, WeatherWarningOptions weatherOptions) : base(string.Empty, string.Empty)
        {
            this.o = o;

            this.Text = GetInformationText(o, dataManager);
            this.Detail = GetInformationDetailText(o, dataManager);
            this.Image = GetInformationImage(o, dataManager, timeService, weatherOptions);

            if (o is KeyValuePair<string, string>)
            {
                KeyValuePair<string, string> kvp = (KeyValuePair<string, string>)o;

                // A key or value of 20 or more characters selects Subtitle, otherwise Value1; e.g.
                // a 25-character value gives Subtitle, while a 5-character key with an 8-character
                // value gives Value1. Objects that are not pairs keep the base style.
                if (kvp.Key.Length >= 20 || kvp.Value.Length >= 20)
                {
                    Style = TableCellLayout.Subtitle;
                    return;
                }

                Style = TableCellLayout.Value1;
            }
        }

        public object Object
        {
            get { return o; }
        }

        protected override internal void OnWillAppear()
        {
            base.OnWillAppear();
        }

        public static Bitmap GetInformationImage(object o, DataManager dataManager, WeatherTimeService timeService, WeatherWarningOptions weatherOptions)
        {
            AirspaceEntity airspace = o as AirspaceEntity;

            // Same radar test as in the text and detail methods; the three must agree so the row
            // shows the station without the airspace icon.
            if (airspace != null && airspace.Type == AirspaceType.Radar && airspace.RadioStations.Length == 1)
                return null;
                        
                        
            // Any other entity, airspaces included, gets its map image at the table's ideal
            // height; objects that are not an Entity get no image.
            Entity entity = o as Entity;

            if (entity != null)
                return ExampleMapImages.GetImageForTableView(entity, SimpleTableViewController.IdealImageHeight);
                    
            return null;
        }

        internal static string GetInformationText(object o, DataManager dataManager)
        {
            AirspaceEntity airspace = o as AirspaceEntity;

            if (airspace != null && airspace.Type == AirspaceType.Radar && airspace.RadioStations.Length == 1)
                return airspace.RadioStations[0].Callsign;

            Entity entity = o as Entity;

            if (entity != null)
                return entity.GetNameForDisplay();

            // METAR and TAF titles name the aerodrome when it is found by its ICAO entity, and
            // otherwise fall back to the raw identifier.
            Metar metar = o as Aviation.Weather.Metar;

            if (metar != null)
            {
                Aerodrome aerodrome = dataManager.WaypointManager.AerodromeManager.FindByIcao(metar.Entity);

                return "METAR for " + (aerodrome != null ? aerodrome.Name : metar.Entity.Identifier);
            }

            Aviation.Weather.Taf taf = o as Aviation.Weather.Taf;

            if (taf != null)
            {
                Aerodrome aerodrome = dataManager.WaypointManager.AerodromeManager.FindByIcao(taf.Entity);

                return "TAF for " + (aerodrome != null ? aerodrome.Name : taf.Entity.Identifier);
            }

            if (o is KeyValuePair<string, string>)
            {
                KeyValuePair<string, string> kvp = (KeyValuePair<string, string>)o;

                return kvp.Key;
            }

            // Anything else is titled by its own ToString.
            return o.ToString();
        }

        internal static string GetInformationDetailText(object o, DataManager dataManager)
        {
            AirspaceEntity airspace = o as AirspaceEntity;

            if (airspace != null && airspace.Type == AirspaceType.Radar && airspace.RadioStations.Length == 1)
                return RadioService.FormatFrequency(airspace.RadioStations[0].FrequencyMhz, false);

            // Non-radar airspaces, and radar ones with zero or several stations, show their
            // vertical limits.
            if (airspace != null)
                return airspace.VerticalGeometry.ToString();

            Obstruction obstruction = o as Obstruction;

            if (obstruction != null)
                return "Alt " + FormattingOptions.Default.FormatVerticalDistance(obstruction.AltitudeFeet);

            AirwaySection section = o as AirwaySection;

            // An airway section with no friendly levels falls through the remaining checks and
            // ends with an empty detail.
            if (section != null)
            {
                string result = section.GetFriendlyLevels(true);

                if (result != null)
                    return result;
            }

            Metar metar = o as Aviation.Weather.Metar;

            // The age is the current UTC time minus the observation time; a report observed 40
            // minutes ago reads "Observed " plus the formatter's rendering of 40 minutes plus "
            // ago".
            if (metar != null)
                return "Observed " + FormattingOptions.Default.FormatTimeSpan(DateTime.UtcNow - metar.Observed) + " ago";

            Aviation.Weather.Taf taf = o as Aviation.Weather.Taf;

            if (taf != null)
                return "Forecast " + FormattingOptions.Default.FormatTimeSpan(DateTime.UtcNow - taf.Forecast) + " ago";

            if (o is KeyValuePair<string, string>)
            {
                KeyValuePair<string, string> kvp = (KeyValuePair<string, string>)o;

                return kvp.Value;
            }

            return string.Empty;
        }
    }
}
