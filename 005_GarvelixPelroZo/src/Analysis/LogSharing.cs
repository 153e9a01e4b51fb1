/*
 * Builds an Android share intent for a saved flight log, with a subject, a plain-text summary and
 * three attachments: the log file's own bytes, a GPX export and a KML export. Each export is
 * written to a memory stream, and the bytes go to EmailUtilities.AttachTemporaryFile.
 * GenerateSummaryText names places by finding the nearest waypoint to each position, falling back
 * to "Unknown" when the lookup returns null, and writes one paragraph per flight.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using Android.Content;
using Android.OS;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.IO;

namespace Garvelix.PelroZo.Analysis
{
    internal static class LogSharing
    {
        public static Intent CreateSharingIntent(SavedFlightLog flightLog, DataManager dataManager, Options options)
        {
            // The name without its extension is the base for all three attachments, so
            // "trip.flightlog" also yields "trip.gpx" and "trip.kml".
            string fileName = Path.GetFileNameWithoutExtension(flightLog.Filename);
            var intent = new Intent("android.intent.action.SEND_MULTIPLE");
            intent.SetType("text/plain");
            intent.PutExtra("android.intent.extra.SUBJECT", SavedFlightLog.TrimFilename(flightLog.Filename));
            intent.PutExtra("android.intent.extra.TEXT", GenerateSummaryText(flightLog, dataManager, options));
            var attachments = new List<IParcelable>();
            EmailUtilities.AttachTemporaryFile(attachments, fileName + ".flightlog", SavedFlightLog.MimeType, GetNativeBytes(flightLog));
            EmailUtilities.AttachTemporaryFile(attachments, fileName + ".gpx", GpxFileImportExport.MimeType, GetGpxBytes(flightLog));
            EmailUtilities.AttachTemporaryFile(attachments, fileName + ".kml", KmlFileImportExport.MimeType, GetKmlBytes(flightLog));
            intent.PutParcelableArrayListExtra("android.intent.extra.STREAM", attachments);
            return intent;
        }

        private static byte[] GetNativeBytes(SavedFlightLog log)
        {
            // Reads the log file from disk exactly as stored; File.ReadAllBytes throws if the file
            // is missing.
            return File.ReadAllBytes(log.Filename);
        }

        private static byte[] GetGpxBytes(SavedFlightLog log)
        {
            using (var memoryStream = new MemoryStream())
            {
                // The exporter writes into memory, and ToArray copies the whole buffer whatever
                // the stream's position.
                GpxFileImportExport.ExportFlightLog(log, memoryStream, ApplicationEnvironment.ProductName);
                return memoryStream.ToArray();
            }
        }

        private static byte[] GetKmlBytes(SavedFlightLog log)
        {
            using (var memoryStream = new MemoryStream())
            {
                KmlFileImportExport.ExportFlightLog(log, memoryStream, ApplicationEnvironment.ProductName);
                return memoryStream.ToArray();
            }
        }

        public static string GenerateSummaryText(SavedFlightLog flightLog, DataManager dataManager, Options options)
        {
            // The helicopter setting from the current mapping options is passed to every
            // nearest-waypoint lookup in this method.
            var startWaypoint = FlightLogSerialization.FindNearestWaypointForFlightLogFilename(dataManager.WaypointManager, flightLog.StartPosition, options.MappingOptions.CurrentMappingOptions.HelicopterThingsEnabled);
            string startAirfield = (startWaypoint == null) ? "Unknown" : startWaypoint.Name;
            var endWaypoint = FlightLogSerialization.FindNearestWaypointForFlightLogFilename(dataManager.WaypointManager, flightLog.LastPosition, options.MappingOptions.CurrentMappingOptions.HelicopterThingsEnabled);
            string endAirfield = (endWaypoint == null) ? "Unknown" : endWaypoint.Name;
            var builder = new StringBuilder();
            // The header line with the log-level start and end places is written only when the log
            // isn't a single simple flight.
            if (!flightLog.HasOneSimpleFlight)
            {
                builder.AppendLine("This is a SkyDemon log started at " + FormattingOptions.Default.FormatDateTime(flightLog.LogStartTime) + " from " + startAirfield + " to " + endAirfield + ".");
                builder.AppendLine();
            }
            // The engine paragraph appears only when the log has an engine log.
            if (flightLog.EngineLog != null)
            {
                builder.AppendLine("Engine on time was " + FormattingOptions.Default.FormatDateTime(flightLog.EngineLog.StartTime) + " and engine off time was " + FormattingOptions.Default.FormatDateTime(flightLog.EngineLog.StopTime) + " with a total logged engine time of " + FormattingOptions.Default.FormatTimeSpan(flightLog.EngineLog.ElapsedTime) + ".");
                builder.AppendLine();
            }
            // Count and ElementAt each enumerate Flights again on every pass, so the loop works on
            // any enumerable.
            for (int i = 0; i < flightLog.Flights.Count(); i++)
            {
                var flight = flightLog.Flights.ElementAt(i);
                // Each flight's start and stop positions are looked up separately from the
                // log-level positions used in the header.
                var flightStartWaypoint = FlightLogSerialization.FindNearestWaypointForFlightLogFilename(dataManager.WaypointManager, flight.FlightTimes.StartPosition, options.MappingOptions.CurrentMappingOptions.HelicopterThingsEnabled);
                string flightStartAirfield = (flightStartWaypoint == null) ? "Unknown" : flightStartWaypoint.Name;
                var flightEndWaypoint = FlightLogSerialization.FindNearestWaypointForFlightLogFilename(dataManager.WaypointManager, flight.FlightTimes.StopPosition, options.MappingOptions.CurrentMappingOptions.HelicopterThingsEnabled);
                string flightEndAirfield = (flightEndWaypoint == null) ? "Unknown" : flightEndWaypoint.Name;
                builder.AppendLine("My flight from " + flightStartAirfield + " to " + flightEndAirfield);
                builder.AppendLine();
                // Take-off uses FormatTime while landing uses FormatDateTime, so only the landing
                // carries the date.
                builder.AppendLine("I took off at " + FormattingOptions.Default.FormatTime(flight.FlightTimes.StartTime) + " and flew " + FormattingOptions.Default.FormatDistance(flight.FlightTimes.TotalDistance) + " before landing at " + flightEndAirfield + 
                    " at " + FormattingOptions.Default.FormatDateTime(flight.FlightTimes.StopTime) + " after " + FormattingOptions.Default.FormatTimeSpan(flight.FlightTimes.ElapsedTime) + ".");
                builder.AppendLine("My maximum groundspeed during the flight was " + FormattingOptions.Default.FormatSpeed(flight.MaximumSpeed) + 
                    " and I reached a maximum altitude of " + FormattingOptions.Default.FormatVerticalDistance(flight.MaximumAltitude));
            }            
            // The closing line is appended after the loop even when Flights is empty.
            builder.AppendLine("The flight was planned and flown using SkyDemon.");
            return builder.ToString();
        }
    }
}
