/*
 * Writes one KML document in a single pass of an XmlWriter over the caller's stream. The turning
 * point positions are read once into a list, and that list feeds the route line, the placemarks
 * and the tour stops, so all three match in count and order. The tour loop carries a heading
 * forward from leg to leg. Numbers are written with the invariant culture, so coordinates never
 * get a decimal comma.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using DI = Garvelix.Aviation;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.IO
{
	/// <summary>
	/// Writes a planned route as a Google Earth file: the route line on the ground, a named
	/// placemark at each turning point, and a tour that flies from each turning point towards the
	/// next.
	/// </summary>
	internal static class KmlTouring
	{
		private const string KmlNamespace = "http://www.opengis.net/kml/2.2";
		private const string GxNamespace = "http://www.google.com/kml/ext/2.2";

		/// <summary>
		/// How long the tour takes to fly from one turning point to the next.
		/// </summary>
		private const double FlyToSeconds = 5;

		public static void ExportJourney(DI.Journey journey, Stream stream, string creator, DI.DataManager dataManager)
		{
			DI.Managers.WaypointManager waypointManager = dataManager.WaypointManager;
			// An empty journey gives an empty coordinate string and an empty playlist, and
			// repeated positions are kept.
			List<EarthPosition> positions = journey.AllTurningpoints.Select(tp => tp.Position).ToList();

			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent = true;
			settings.Encoding = System.Text.Encoding.UTF8;
			// Names that hold characters XML forbids do not make the writer throw.
			settings.CheckCharacters = false;
			using (XmlWriter writer = XmlWriter.Create(stream, settings))
			{
				writer.WriteStartDocument();
				writer.WriteStartElement("kml", KmlNamespace);
				// Declaring the gx prefix on the root lets every gx element below reuse it.
				writer.WriteAttributeString("xmlns", "gx", null, GxNamespace);
				writer.WriteAttributeString("creator", creator);

				writer.WriteStartElement("Document");
				writer.WriteElementString("name", journey.ToString(waypointManager));

				writer.WriteStartElement("Style");
				writer.WriteAttributeString("id", "pelrozoRouteStyle");
				writer.WriteStartElement("LineStyle");
				// KML colours are aabbggrr, so this is opaque magenta.
				writer.WriteElementString("color", "ffff00ff");
				writer.WriteElementString("width", "4");
				writer.WriteEndElement();
				writer.WriteEndElement();

				writer.WriteStartElement("Placemark");
				writer.WriteElementString("name", journey.ToString(waypointManager));
				writer.WriteElementString("styleUrl", "#pelrozoRouteStyle");
				writer.WriteStartElement("LineString");
				writer.WriteElementString("tessellate", "1");
				writer.WriteElementString("altitudeMode", "clampToGround");
				// Each triple is longitude,latitude,altitude, and the triples are separated by
				// spaces.
				writer.WriteElementString("coordinates", string.Join(" ", positions.Select(p => FormatCoordinates(p, 0))));
				writer.WriteEndElement();
				writer.WriteEndElement();

				foreach (EarthPosition position in positions)
				{
					writer.WriteStartElement("Placemark");
					writer.WriteElementString("name", waypointManager.GetPositionName(position));
					writer.WriteStartElement("Point");
					writer.WriteElementString("coordinates", FormatCoordinates(position, 0));
					writer.WriteEndElement();
					writer.WriteEndElement();
				}

				// The camera looks along each leg from behind its start; the last turning point
				// keeps the heading of the leg that reaches it.
				writer.WriteStartElement("gx", "Tour", GxNamespace);
				writer.WriteElementString("name", "Fly the Route");
				writer.WriteStartElement("gx", "Playlist", GxNamespace);
				double heading = 0;
				for (int i = 0; i < positions.Count; i++)
				{
					// Coincident neighbours and the last point keep the previous heading, and if
					// no leg has length the heading stays 0. For example, legs east and then north
					// give 90 at the first stop and 0 at the second and third.
					if (i + 1 < positions.Count && positions[i] != positions[i + 1])
						heading = GreatCircle.CalculateHeading(positions[i], positions[i + 1]);

					writer.WriteStartElement("gx", "FlyTo", GxNamespace);
					// The first stop takes no time, so the tour starts at the first turning point
					// instead of flying there.
					writer.WriteElementString("gx", "duration", GxNamespace, (i == 0 ? 0 : FlyToSeconds).ToString(CultureInfo.InvariantCulture));
					writer.WriteElementString("gx", "flyToMode", GxNamespace, "smooth");
					writer.WriteStartElement("LookAt");
					writer.WriteElementString("longitude", positions[i].LongitudeInDegrees.ToString(CultureInfo.InvariantCulture));
					writer.WriteElementString("latitude", positions[i].LatitudeInDegrees.ToString(CultureInfo.InvariantCulture));
					writer.WriteElementString("altitude", "0");
					writer.WriteElementString("heading", heading.ToString("f1", CultureInfo.InvariantCulture));
					writer.WriteElementString("tilt", "60");
					writer.WriteElementString("range", "5000");
					writer.WriteElementString("altitudeMode", "relativeToGround");
					writer.WriteEndElement();
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
				writer.WriteEndElement();

				writer.WriteEndElement();
				writer.WriteEndElement();
				writer.WriteEndDocument();
				// CloseOutput is left false, so the caller's stream stays open after the writer is
				// disposed.
				writer.Flush();
			}
		}

		/// <summary>
		/// Both callers pass an altitude of 0.
		/// </summary>
		private static string FormatCoordinates(EarthPosition position, double altitudeMetres)
		{
			return position.LongitudeInDegrees.ToString(CultureInfo.InvariantCulture) + "," +
				position.LatitudeInDegrees.ToString(CultureInfo.InvariantCulture) + "," +
				altitudeMetres.ToString(CultureInfo.InvariantCulture);
		}
	}
}
