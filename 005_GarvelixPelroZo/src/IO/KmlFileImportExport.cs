/*
 * Writes KML documents and cannot import them. ExportTo hands journeys to KmlTouring, while
 * ExportFlightLog writes a saved flight log through one XmlWriter: two shared styles, then a
 * gx:Track whose when and coord elements follow the snapshot order, then floating markers for log
 * start, each flight's takeoff and landing, and log stop. The snapshot list must be non-empty,
 * because the first and last snapshots are indexed directly. Altitudes are stored in feet and
 * written in meters.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using DI = Garvelix.Aviation;
using Garvelix.PelroZo.Analysis;
using System.Runtime.CompilerServices;

namespace Garvelix.PelroZo.IO
{
	internal class KmlFileImportExport : FileImportExportBase
	{
		/// <summary>
		/// The registered MIME type for KML documents.
		/// </summary>
		public static readonly string MimeType = "application/vnd.google-earth.kml+xml";

		public override string[] Extensions
		{
			get
			{
				return new string[] { "KML" };
			}
		}

		public override string Name
		{
			get { return "Google Earth"; }
		}

		private static XmlWriter CreateXmlWriter(Stream stream)
		{
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent = true;
			settings.Encoding = System.Text.Encoding.UTF8;
			// With CheckCharacters off, the writer does not reject characters outside the XML
			// character range in names or text.
			settings.CheckCharacters = false;
			return XmlWriter.Create(stream, settings);
		}

		public static void ExportFlightLog(SavedFlightLog flightLog, Stream stream, string creator)
		{
			// Disposing the writer does not close the stream, since CloseOutput keeps its default
			// of false.
			using (XmlWriter writer = CreateXmlWriter(stream))
			{
				string gxns = "http://www.google.com/kml/ext/2.2";

				writer.WriteStartDocument();
				writer.WriteStartElement("kml", "http://www.opengis.net/kml/2.2");
				writer.WriteAttributeString("xmlns", "gx", null, gxns);

				writer.WriteAttributeString("creator", creator);

				writer.WriteStartElement("Document");

				writer.WriteElementString("name", "PelroZo Track Log");

				writer.WriteStartElement("Style");
				writer.WriteAttributeString("id", "pelrozoLogStyle");
				writer.WriteStartElement("LineStyle");
				writer.WriteElementString("color", "7f00ffff");
				writer.WriteElementString("width", "4");
				writer.WriteEndElement();
				writer.WriteStartElement("PolyStyle");
				writer.WriteElementString("color", "7fffa400");
				writer.WriteEndElement();
				writer.WriteEndElement();

				writer.WriteStartElement("Style");
				writer.WriteAttributeString("id", "downArrowIcon");
				writer.WriteStartElement("IconStyle");
				writer.WriteElementString("href", "http://maps.google.com/mapfiles/kml/pal4/icon28.png");
				writer.WriteEndElement();
				writer.WriteEndElement();

				// The log-start marker uses snapshot 0 with the log's start time as its label.
				WriteFloatingPlacemark(writer, flightLog, flightLog.Snapshots[0], "Log Start: " + DI.FormattingOptions.Default.FormatDateTime(flightLog.LogStartTime, false));

				writer.WriteStartElement("Placemark");
				writer.WriteElementString("name", SavedFlightLog.TrimFilename(flightLog.Filename));
				writer.WriteElementString("styleUrl", "#pelrozoLogStyle");
				// gx:Track needs the extension namespace declared on the root, and takes when and
				// coord elements in matching order.
				writer.WriteStartElement("gx", "Track", gxns);
				writer.WriteElementString("extrude", "1");
				writer.WriteElementString("altitudeMode", "absolute");
				DateTime originTime = flightLog.LogStartTime;
				StringBuilder builder = new StringBuilder();
				foreach (NewFlightLogSnapshot snapshot in flightLog.Snapshots)
				{
					// ElapsedTime is in milliseconds from log start; 90000 gives a point 1:30
					// after LogStartTime, written in round-trip "o" format.
					DateTime snapshotTime = originTime + TimeSpan.FromMilliseconds(snapshot.ElapsedTime);
					// Feet to meters, so 1500 ft becomes 457.2; a NaN altitude is written as 0.
					float meters = float.IsNaN(snapshot.Altitude) ? 0f : snapshot.Altitude * 0.3048f;
					writer.WriteElementString("when", snapshotTime.ToString("o"));
					// gx:coord separates longitude, latitude and altitude by spaces, whereas Point
					// coordinates use commas.
					writer.WriteElementString("gx", "coord", gxns,
						snapshot.Position.LongitudeInDegrees.ToString(CultureInfo.InvariantCulture) + " " + snapshot.Position.LatitudeInDegrees.ToString(CultureInfo.InvariantCulture) + " " + meters.ToString(CultureInfo.InvariantCulture));

				}
				writer.WriteElementString("coordinates", builder.ToString());

				writer.WriteEndElement();
				writer.WriteEndElement();


				// The snapshot indexes stored per flight must lie within Snapshots, or the lookup
				// throws.
				foreach (FlightLogFlight flight in flightLog.Flights)
				{
					WriteFloatingPlacemark(writer, flightLog, flightLog.Snapshots[flight.FlightTimes.StartSnapshotIndex], "Takeoff: " + DI.FormattingOptions.Default.FormatDateTime(flight.FlightTimes.RoundedStartTime, false));
					WriteFloatingPlacemark(writer, flightLog, flightLog.Snapshots[flight.FlightTimes.StopSnapshotIndex], "Landing: " + DI.FormattingOptions.Default.FormatDateTime(flight.FlightTimes.RoundedStopTime, false));
				}

				WriteFloatingPlacemark(writer, flightLog, flightLog.Snapshots[flightLog.Snapshots.Count - 1], "Log Stop: " + DI.FormattingOptions.Default.FormatDateTime(flightLog.LogStartTime + flightLog.TotalLoggedTime));

				writer.WriteEndElement();
				writer.WriteEndElement();
				writer.WriteEndDocument();
				writer.Flush();
			}
		}

		/// <summary>
		/// Draws a point at the snapshot's absolute altitude in meters; the description element is
		/// left out when null.
		/// </summary>
		private static void WriteAltitudePlacemark(XmlWriter writer, SavedFlightLog flightLog, NewFlightLogSnapshot snapshot, string name, string description)
		{
			writer.WriteStartElement("Placemark");
			writer.WriteElementString("name", name);
			if (description != null)
				writer.WriteElementString("description", description);
			writer.WriteStartElement("Point");
			writer.WriteElementString("altitudeMode", "absolute");
			writer.WriteElementString("coordinates",
				snapshot.Position.LongitudeInDegrees.ToString(CultureInfo.InvariantCulture) + "," +
				snapshot.Position.LatitudeInDegrees.ToString(CultureInfo.InvariantCulture) + "," +
				(snapshot.Altitude * 0.3048f).ToString(CultureInfo.InvariantCulture)
			);
			writer.WriteEndElement();
			writer.WriteEndElement();
		}

		/// <summary>
		/// Markers sit 20 m above ground rather than at logged altitude, so they stay visible
		/// whatever the altitude record holds.
		/// </summary>
		private static void WriteFloatingPlacemark(XmlWriter writer, SavedFlightLog flightLog, NewFlightLogSnapshot snapshot, string name)
		{
			writer.WriteStartElement("Placemark");
			writer.WriteElementString("name", name);
			writer.WriteElementString("styleUrl", "#downArrowIcon");
			writer.WriteStartElement("Point");
			writer.WriteElementString("altitudeMode", "relativeToGround");
			writer.WriteElementString("coordinates",
				snapshot.Position.LongitudeInDegrees.ToString(CultureInfo.InvariantCulture) + "," +
				snapshot.Position.LatitudeInDegrees.ToString(CultureInfo.InvariantCulture) + "," +
				"20"
			);
			writer.WriteEndElement();
			writer.WriteEndElement();
		}


		/// <summary>
		/// All journey geometry and styling is produced by KmlTouring; this class only exposes it
		/// as a file format.
		/// </summary>
		public override void ExportTo(string filename, Stream stream, DI.Journey journey, DI.DataManager dataManager, string creator)
		{
			KmlTouring.ExportJourney(journey, stream, creator, dataManager);
		}

		public override bool CanImport
		{
			get
			{
				return false;
			}
		}
	}
}
