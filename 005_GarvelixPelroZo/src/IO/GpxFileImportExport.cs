namespace Garvelix.PelroZo.IO
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;
	using System.Text;
	using System.Xml;
	using Garvelix.Aviation;
	using Garvelix.Aviation.Managers;
	using Garvelix.Mapping;

	using Garvelix.PelroZo.Analysis;

	internal class GpxFileImportExport : FileImportExportBase
	{
		public static readonly string MimeType = "application/gpx+xml";

		public override string[] Extensions { get { return new[] { "GPX" }; } }
		public override string Name { get { return "GPX"; } }

		private static XmlWriter CreateXmlWriter(Stream stream)
		{
			// CheckCharacters is off so that names and creator strings holding characters invalid
			// in XML are written as they are instead of throwing.
			return XmlWriter.Create(stream, new XmlWriterSettings { Indent = true, Encoding = Encoding.UTF8, CheckCharacters = false });
		}

		public static void ExportFlightLog(SavedFlightLog flightLog, Stream stream, string creator)
		{
			// We wrap in a using clause to make sure the underlying Stream is flushed and closed.
			using (XmlWriter writer = CreateXmlWriter(stream))
			{
				writer.WriteStartDocument();

				writer.WriteStartElement("gpx", "http://www.topografix.com/GPX/1/1");
				writer.WriteAttributeString("xmlns", "xsi", null, "http://www.w3.org/2001/XMLSchema-instance");
				writer.WriteAttributeString("xsi", "schemaLocation", null, "http://www.topografix.com/GPX/1/1 http://www.topografix.com/GPX/1/1/gpx.xsd");
				writer.WriteAttributeString("version", "1.1");
				writer.WriteAttributeString("creator", creator);

				// Track information
				writer.WriteStartElement("trk");
				// Track names come from the log file name, passed through TrimFilename.
				writer.WriteElementString("name", SavedFlightLog.TrimFilename(flightLog.Filename));

				// Track segment
				writer.WriteStartElement("trkseg");

				// Each trackpoint time is the log start plus the snapshot's elapsed milliseconds,
				// written with a literal Z, so LogStartTime is assumed to be UTC.
				var logStartTime = flightLog.LogStartTime;
				foreach (NewFlightLogSnapshot snapshot in flightLog.Snapshots)
				{
					NewFlightLogSnapshot currentSnapshot = snapshot;

					// Trackpoint
					writer.WriteStartElement("trkpt");

					// Write the coordinate information
					writer.WriteAttributeString("lat", currentSnapshot.Position.LatitudeInDegrees.ToString("f6", CultureInfo.InvariantCulture));
					writer.WriteAttributeString("lon", currentSnapshot.Position.LongitudeInDegrees.ToString("f6", CultureInfo.InvariantCulture));

					// Write the elevation and speed
					if (!float.IsNaN(currentSnapshot.Altitude))
						writer.WriteElementString("ele", (currentSnapshot.Altitude / 3.28084f).ToString("f4", CultureInfo.InvariantCulture));
					// GPX speed is in metres per second; dividing knots by 1.94384449 converts,
					// e.g. 100 kt is about 51.444444 m/s.
					if (!float.IsNaN(currentSnapshot.SpeedKnots))
						writer.WriteElementString("speed", (currentSnapshot.SpeedKnots / 1.94384449).ToString("f6", CultureInfo.InvariantCulture));

					// Write the date
					writer.WriteElementString("time", (logStartTime + TimeSpan.FromMilliseconds(currentSnapshot.ElapsedTime)).ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture));

					writer.WriteEndElement();
				}

				writer.WriteEndElement();
				writer.WriteEndElement();

				writer.WriteEndElement();
				writer.WriteEndDocument();
			}
		}

		public static void ExportTo(Stream stream, Journey journey, DataManager dataManager, string creator, string routeName)
		{
			var waypointManager = dataManager.WaypointManager;

			// We wrap in a using clause to make sure the underlying Stream is flushed and closed.
			using (XmlWriter writer = CreateXmlWriter(stream))
			{
				writer.WriteStartDocument();

				writer.WriteStartElement("gpx", "http://www.topografix.com/GPX/1/1");
				writer.WriteAttributeString("xmlns", "xsi", null, "http://www.w3.org/2001/XMLSchema-instance");
				// The skd prefix declared here is the one the level extension below is written
				// under, and that the importer also recognises.
				writer.WriteAttributeString("xmlns", "skd", null, "http://www.planner.example/gpxextensions");
				writer.WriteAttributeString("xsi", "schemaLocation", null, "http://www.topografix.com/GPX/1/1 http://www.topografix.com/GPX/1/1/gpx.xsd");
				writer.WriteAttributeString("version", "1.1");
				writer.WriteAttributeString("creator", creator);

				// We are outputting just one route so we can do away with the waypoints and write simple route points
				writer.WriteStartElement("rte");
				writer.WriteElementString("name", routeName);
				writer.WriteElementString("number", "1");

				foreach (var tp in journey.AllTurningpoints)
				{
					writer.WriteStartElement("rtept");
					writer.WriteAttributeString("lat", tp.Position.LatitudeInDegrees.ToString("f6", CultureInfo.InvariantCulture));
					writer.WriteAttributeString("lon", tp.Position.LongitudeInDegrees.ToString("f6", CultureInfo.InvariantCulture));

					// Compute the elevation from the terrain, and output in meters
					var ele = (float)dataManager.TerrainElevation.GetPreciseElevationFeet(tp.Position) * 0.3048f;
					if (!float.IsNaN(ele))
						writer.WriteElementString("ele", ele.ToString("f4", CultureInfo.InvariantCulture));

					var waypoint = waypointManager.ResolveOrFindCloseWaypoint(tp.Position);
					if (waypoint != null)
					{
						writer.WriteElementString("name", waypoint.Name);
						if (waypoint.Identifier.Length > 0)
							writer.WriteElementString("sym", waypoint.Identifier);
					}
					else
					{
						writer.WriteElementString("name", string.Empty);
					}

					// Write extensions
					writer.WriteStartElement("extensions");

					// Level extension
					if (tp.RouteStartingFrom != null)
					{
						writer.WriteStartElement("skd", "level", null);
						writer.WriteAttributeString("type", tp.RouteStartingFrom.EffectiveLevel.Type == VerticalPositionType.FlightLevel ? "F" : "A");
						writer.WriteAttributeString("value", tp.RouteStartingFrom.EffectiveLevel.Value.ToString(CultureInfo.InvariantCulture));
						writer.WriteEndElement();
					}

					writer.WriteEndElement();

					writer.WriteEndElement();
				}

				writer.WriteEndElement();

				writer.WriteEndElement();

				writer.WriteEndDocument();
			}
		}

		public override void ExportTo(string filename, Stream stream, Journey journey, DataManager dataManager, string creator)
		{
			ExportTo(stream, journey, dataManager, creator, journey.ToString(dataManager.WaypointManager));
		}

		private static Dictionary<string, string> ReadAttributes(XmlReader reader)
		{
			var d = new Dictionary<string, string>();
			while (reader.MoveToNextAttribute())
			{
				// Later duplicates of an attribute name overwrite earlier ones.
				d[reader.Name] = reader.Value;
			}

			return d;
		}

		public override void ImportFrom(string filename, Stream stream, Journey journey, DataManager dataManager, out string warnings)
		{
			warnings = null;

			var reader = XmlReader.Create(stream, new XmlReaderSettings { IgnoreWhitespace = true });

			// Only the first rte in the file is imported; a file without one is rejected.
			if (!reader.ReadToFollowing("rte"))
			{
				throw new InvalidOperationException("The file could not be loaded.");
			}

			// Seeds the level of the leg before the first point; it is overwritten before any leg
			// is added.
			var lastPointLevel = VerticalPosition.Altitude(3000);

			// This loop looks for the route points <rtept> and extracts the lat/lon component of
			// the route.
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "rte")
				{
					break;
				}

				if (reader.NodeType == XmlNodeType.Element && reader.Name == "rtept")
				{
					// Load the point lat/lon
					var lat = double.Parse(reader.GetAttribute("lat"), CultureInfo.InvariantCulture);
					var lon = double.Parse(reader.GetAttribute("lon"), CultureInfo.InvariantCulture);
					var position = new EarthPosition(lon, lat);
					var pointType = ResolvedWaypointType.None;

					// GPX 1.0 would specify a name, in 1.1 this is not mandatory, but we still support
					// this property by reading and discarding it.
					ExporterUtilities.FixImportedPosition(dataManager.WaypointManager, ref position, ref pointType);
					if (dataManager.WaypointManager.ResolveWaypoint(position) == null && reader.ReadToDescendant("name"))
					{
						if (!reader.IsEmptyElement)
						{
							reader.ReadElementContentAsString();
						}
						else
						{
							reader.Read();
						}
					}

					// Load extensions to see if we have any hints about the level.
					var thisPointLevel = journey.Level;
					// Reading past the name may already leave the reader on extensions, so that
					// case is checked before searching descendants.
					if (reader.Name == "extensions" || reader.ReadToDescendant("extensions"))
					{
						if (!reader.IsEmptyElement)
						{
							while (reader.Read())
							{
								if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "extensions")
								{
									break;
								}

								if (reader.NodeType == XmlNodeType.Element)
								{
									// Matches both the unprefixed and skd-prefixed forms, so files
									// from other writers still load.
									if (reader.Name == "level" || reader.Name == "skd:level")
									{
										string levelType = reader.GetAttribute("type");
										thisPointLevel.Type = (levelType == "F") ? VerticalPositionType.FlightLevel : VerticalPositionType.Altitude;
										thisPointLevel.Value = int.Parse(reader.GetAttribute("value"), CultureInfo.InvariantCulture);
									}
								}
							}
						}
					}

					// The journey is assumed to start empty with an unknown start; the first point
					// becomes the start and its level becomes the journey level.
					if (journey.Start.Position == EarthPosition.Unknown)
					{
						// This is the first point, so we treat it as the start position, make a note of its position/type
						// and find the next point
						journey.Start.SetPosition(position, pointType);
						journey.Level = thisPointLevel;
					}
					else
					{
						// Add to the list, then set up to find the next point
						var leg = new RhumbLineLeg(new Turningpoint(position, pointType));
						// A leg carries its own level only when it differs from the journey level,
						// using the level stored on the point the leg starts from.
						if (lastPointLevel != journey.Level)
						{
							leg.Level = lastPointLevel;
						}

						journey.Legs.Add(leg);
					}

					lastPointLevel = thisPointLevel;
				}
			}
		}
	}
}
