/*
 * Moves flight data between the application and GPS units: it reads GPX track logs into saved
 * flight logs and sends the selected journey to Garmin or Magellan devices as a route. Route
 * export first looks for a removable drive laid out like an aviation Garmin unit and writes a GPX
 * 1.1 file there. If no such drive is found, it falls back to a device link through the Waymex
 * library, building device waypoints and a route with a free route number. Import and export share
 * GetAeraPath for locating the drive. Device errors end up as warning messages rather than
 * exceptions.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using Garvelix.PelroZo.Properties;
using System.IO;
using Garvelix.Mapping.Drawing;
using System.Drawing.Imaging;
using Garvelix.PelroZo.Analysis;
using Waymex.Gps;
using System.Xml;
using Garvelix.PelroZo.Planning;
using Garvelix.Aviation;
using Garvelix.Mapping.Commands;
using Garvelix.Mapping;
using Garvelix.Aviation.Managers;
using Waypoint = Garvelix.Aviation.Waypoint;
using Route = Waymex.Gps.Route;

namespace Garvelix.PelroZo.IO
{
	static class GarminMagellanExporter
	{
		/// <summary>
		/// Checks removable, ready drives in the order DriveInfo returns them. For each drive it
		/// first tries GPX\Aviation, and only then a GPX folder on a drive whose volume label is
		/// GARMIN in any case. Any exception while probing a drive, such as reading its label, is
		/// swallowed and the next drive is tried. Returns null when no drive matches.
		/// </summary>
		static string GetAeraPath()
		{
			foreach (DriveInfo drive in DriveInfo.GetDrives())
			{
				if (drive.DriveType == DriveType.Removable && drive.IsReady)
				{
					try
					{
						string path = Path.Combine(drive.RootDirectory.Name, @"GPX\Aviation");
						if (Directory.Exists(path))
						{
							return path;
						}
						path = Path.Combine(drive.RootDirectory.Name, "GPX");
						if (StringComparer.InvariantCultureIgnoreCase.Compare(drive.VolumeLabel, "GARMIN") == 0 && Directory.Exists(path))
						{
							return path;
						}
					}
					catch
					{
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Each trk element yields one or more logs, and snapshots from all of its trkseg children
		/// are appended in document order. The optional waypoint manager argument is not read here.
		/// </summary>
		public static SavedFlightLog[] GetFlightLogsFromGpx(XmlDocument doc, WaypointManager waypointManager)
		{
			List<SavedFlightLog> resultLogs = new List<SavedFlightLog>();

			foreach (XmlNode trk in doc.GetElementsByTagName("trk"))
			{
				DateTime logStartTime = DateTime.MinValue;
				List<NewFlightLogSnapshot> logSnapshots = new List<NewFlightLogSnapshot>();
				foreach (XmlNode trkseg in trk.ChildNodes)
				{
					if (trkseg.Name != "trkseg")
					{
						continue;
					}
					// True only for the first point of a segment that comes after points already
					// collected. It is cleared after the first point is added, so gaps are tested
					// only at segment boundaries and never within a segment.
					bool followsEarlierTrackPoints = logSnapshots.Count != 0;
					foreach (XmlNode point in trkseg.ChildNodes)
					{
						if (point.Name != "trkpt")
						{
							continue;
						}
						NewFlightLogSnapshot snapshot = GetGpxTrackSnapshot(point, ref logStartTime);

						// at the start of a segment that follows earlier track points, determine whether
						// this begins a new individual flight, i.e. that more than 35 seconds have elapsed
						// since the last track point.
						if (followsEarlierTrackPoints)
						{
							// Example: the last point has ElapsedTime 600000 and the next segment
							// opens at 700000. The gap of 100000 ms exceeds 35000, so the
							// collected points are closed off as their own log.
							if (snapshot.ElapsedTime > logSnapshots[logSnapshots.Count - 1].ElapsedTime + (35 * 1000))
							{
								resultLogs.Add(SavedFlightLog.FromLegacyData(logStartTime, logSnapshots, string.Empty));
								// this is the first point from a new saved log.
								logStartTime = DateTime.MinValue;
								// The point is parsed again with the start time reset, so it
								// becomes the new log's start time and its ElapsedTime is 0 rather
								// than an offset from the earlier flight.
								snapshot = GetGpxTrackSnapshot(point, ref logStartTime);
								logSnapshots = new List<NewFlightLogSnapshot>();
							}
						}

						logSnapshots.Add(snapshot);
						followsEarlierTrackPoints = false;
					}
				}
				// A track with no trkpt children adds no log.
				if (logSnapshots.Count != 0)
				{
					resultLogs.Add(SavedFlightLog.FromLegacyData(logStartTime, logSnapshots, string.Empty));
				}
			}

			return resultLogs.ToArray();
		}

		/// <summary>
		/// Returns false when no suitable drive or no current.gpx exists. Otherwise it returns true
		/// with the parsed logs, and XML load or parse errors propagate to the caller.
		/// </summary>
		private static bool AttemptAeraImport(ApplicationEnvironment environment, out SavedFlightLog[] logsArray)
		{
			logsArray = null;
			string aeraPath = GetAeraPath();

			if (aeraPath == null)
			{
				return false;
			}

			string gpxPath = Path.Combine(aeraPath, "current.gpx");
			if (!File.Exists(gpxPath))
			{
				return false;
			}

			XmlDocument doc = new XmlDocument();
			doc.Load(gpxPath);
			logsArray = GetFlightLogsFromGpx(doc, environment.DataManager.WaypointManager);

			return true;
		}

		/// <summary>
		/// Latitude and longitude attributes are required and parsed with the invariant culture, so
		/// a missing attribute or bad number throws. Elevation, time and speed are optional and
		/// stay NaN or MinValue when absent.
		/// </summary>
		private static NewFlightLogSnapshot GetGpxTrackSnapshot(XmlNode trkptNode, ref DateTime startTime)
		{
			double latitude = double.Parse(trkptNode.Attributes["lat"].Value, System.Globalization.CultureInfo.InvariantCulture);
			double longitude = double.Parse(trkptNode.Attributes["lon"].Value, System.Globalization.CultureInfo.InvariantCulture);
			float altitudeFeet = float.NaN;
			XmlNode ele = trkptNode["ele"];
			if (ele != null)
			{
				// GPX elevation is in metres, and 3.28084 converts it to feet.
				altitudeFeet = float.Parse(ele.FirstChild.Value, System.Globalization.CultureInfo.InvariantCulture) * 3.28084f;
			}

			// e.g. 2017-04-23T08:58:49Z
			DateTime dt = DateTime.MinValue;
			XmlNode xmlTime = trkptNode["time"];
			if (xmlTime != null)
			{
				// Only two shapes are accepted: whole seconds with Z, or milliseconds of exactly
				// .000 with Z. The second is cut back to the first before parsing. Any other
				// length leaves dt at MinValue, which then leaves startTime unset and ElapsedTime
				// untouched.
				if (xmlTime.FirstChild.Value.Length == "yyyy-MM-ddTHH:mm:ssZ".Length)
				{
					dt = DateTime.ParseExact(xmlTime.FirstChild.Value, "yyyy-MM-ddTHH:mm:ssZ", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal);
				}
				else if (xmlTime.FirstChild.Value.Length == "yyyy-MM-ddTHH:mm:ss.000Z".Length
					&& xmlTime.FirstChild.Value.EndsWith(".000Z"))
				{
					dt = DateTime.ParseExact(xmlTime.FirstChild.Value.Substring(0, "yyyy-MM-ddTHH:mm:ss".Length) + "Z", "yyyy-MM-ddTHH:mm:ssZ", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal);
				}
				dt = DateTime.SpecifyKind(dt, DateTimeKind.Utc);

				// startTime is shared by reference across a log's points, so the first timed point
				// fixes the log's start.
				if (startTime == DateTime.MinValue)
				{
					startTime = dt;
				}
			}

			float speedKnots = float.NaN;
			XmlNode xmlSpeed = trkptNode["speed"];
			if (xmlSpeed != null)
			{
				// GPX speed is in metres per second, and 1.9438444 converts it to knots.
				speedKnots = float.Parse(xmlSpeed.FirstChild.Value, System.Globalization.CultureInfo.InvariantCulture) * 1.9438444f;
			}

			NewFlightLogSnapshot snapshot = new NewFlightLogSnapshot()
			{
				Position = new EarthPosition(longitude, latitude),
				Altitude = altitudeFeet,
				SpeedKnots = speedKnots,
				TrackDegrees = float.NaN
			};
			// Example: a start of 08:58:49Z and a point at 08:59:30Z give 41 seconds, so
			// ElapsedTime becomes 41000 ms.
			if (startTime != DateTime.MinValue && dt != DateTime.MinValue)
			{
				snapshot.ElapsedTime = (uint)(dt - startTime).TotalMilliseconds;
			}

			return snapshot;
		}

		/// <summary>
		/// Writes the trip's selected journey, not the journey argument. Returns false only when no
		/// suitable drive exists, and file write errors propagate.
		/// </summary>
		private static bool AttemptAeraExport(ApplicationEnvironment environment, Journey journey, string routeName)
		{
			string aeraPath = GetAeraPath();
			if (aeraPath == null)
			{
				return false;
			}

			string gpxPath = Path.Combine(aeraPath, routeName + ".gpx");
			// Avoids overwriting: if Route.gpx exists, it tries Route (1).gpx, then Route (2).gpx
			// and so on, until it finds a free name.
			if (File.Exists(gpxPath))
			{
				int i = 1;
				while (true)
				{
					gpxPath = Path.Combine(aeraPath, routeName + " (" + i.ToString(System.Globalization.CultureInfo.InvariantCulture) + ").gpx");
					if (!File.Exists(gpxPath))
					{
						break;
					}
					i++;
				}
			}

			using (FileStream fs = new FileStream(gpxPath, FileMode.Create, FileAccess.Write))
			{
				string creator = ApplicationEnvironment.ProductName + " v" + Application.ProductVersion;
				ExportToGarminGpx(fs, environment.Trip.SelectedJourney, environment.DataManager, creator, routeName);
			}

			return true;
		}

		private static void ExportToGarminGpx(Stream stream, Journey journey, DataManager dataManager, string creator, string routeName)
		{
			WaypointManager waypointManager = dataManager.WaypointManager;
			// Writes a GPX 1.1 document holding one route numbered 1, with one rtept per turning
			// point in journey order.
			using (XmlWriter writer = XmlWriter.Create(stream, new XmlWriterSettings { Indent = true, Encoding = Encoding.UTF8 }))
			{
				writer.WriteStartDocument();
				writer.WriteStartElement("gpx", "http://www.topografix.com/GPX/1/1");
				writer.WriteAttributeString("xmlns", "xsi", null, "http://www.w3.org/2001/XMLSchema-instance");
				writer.WriteAttributeString("xmlns", "skd", null, "http://www.pelrozo.aero/gpxextensions");
				writer.WriteAttributeString("xsi", "schemaLocation", null, "http://www.topografix.com/GPX/1/1 http://www.topografix.com/GPX/1/1/gpx.xsd");
				writer.WriteAttributeString("version", "1.1");
				writer.WriteAttributeString("creator", creator);
				writer.WriteStartElement("rte");
				writer.WriteElementString("name", routeName);
				writer.WriteElementString("number", "1");

				foreach (Garvelix.Aviation.Turningpoint turningpoint in journey.AllTurningpoints)
				{
					writer.WriteStartElement("rtept");
					writer.WriteAttributeString("lat", turningpoint.Position.LatitudeInDegrees.ToString("f6", System.Globalization.CultureInfo.InvariantCulture));
					writer.WriteAttributeString("lon", turningpoint.Position.LongitudeInDegrees.ToString("f6", System.Globalization.CultureInfo.InvariantCulture));

					// Terrain elevation is given in feet, and 0.3048 turns it into metres. A NaN
					// elevation stays NaN, so the ele element is left out.
					float elevationMetres = dataManager.TerrainElevation.GetPreciseElevationFeet(turningpoint.Position) * 0.3048f;
					if (!float.IsNaN(elevationMetres))
					{
						writer.WriteElementString("ele", elevationMetres.ToString("f4", System.Globalization.CultureInfo.InvariantCulture));
					}

					Waypoint waypoint = waypointManager.ResolveOrFindCloseWaypoint(turningpoint.Position);
					if (waypoint != null)
					{
						// Uses the identifier of the resolved or nearby waypoint, or its name when
						// the identifier is empty. Points with no such waypoint get an empty name
						// element.
						writer.WriteElementString("name", waypoint.Identifier.Length != 0 ? waypoint.Identifier : waypoint.Name);
					}
					else
					{
						writer.WriteElementString("name", string.Empty);
					}
					writer.WriteEndElement();
				}

				// The first end closes rte and the second closes the gpx root.
				writer.WriteEndElement();
				writer.WriteEndElement();

				writer.WriteEndDocument();
			}
		}

		/// <summary>
		/// The default name joins the start and finish aerodrome identifiers with today's local
		/// date. Cancelling the name dialog aborts the export. After that, the drive export is
		/// tried first, and the device link is used only when no drive is found.
		/// </summary>
		public static void ExportRouteToGarmin(ApplicationEnvironment environment, Journey journey)
		{
			Aerodrome start = environment.DataManager.WaypointManager.AerodromeManager.FindAt(environment.Trip.SelectedJourney.Start.Position);
			Aerodrome finish = environment.DataManager.WaypointManager.AerodromeManager.FindAt(environment.Trip.SelectedJourney.FinishPosition);

			string routeName = GetIdentifier(start) + "-" + GetIdentifier(finish) + "-" + DateTime.Now.ToString("ddMMMyy", System.Globalization.CultureInfo.InvariantCulture);
			using (RouteNameWindow ramsDialog = new RouteNameWindow() { RouteName = routeName })
			{
				if (ramsDialog.ShowDialog() != DialogResult.OK)
				{
					return;
				}
				else
				{
					routeName = ramsDialog.RouteName;
				}
			}

			if (AttemptAeraExport(environment, journey, routeName))
			{
				environment.Interface.ShowInfoMessage(Resources.NoticeGarminMagellanExportSucceeded);
				return;
			}

			ExportRouteCore(environment, new GarminDevice(), environment.Trip.SelectedJourney, routeName);
		}

		/// <summary>
		/// Values are cast to short and stored in the device waypoint's Class field by
		/// ExportRouteCore.
		/// </summary>
		enum GarminWaypointClass : short
		{
			USER_WPT = 0,           // 0 : Standard user waypiont 
			AVTN_APT_WPT = 64,      // 40h : Aviation airport waypoint 
			AVTN_INT_WPT = 65,      // 41h : Aviation intersection waypoint 
			AVTN_NDB_WPT = 66,      // 42h : Aviation NDB waypoint 
			AVTN_VOR_WPT = 67,      // 43h : Aviation VOR waypoint 
			AVTN_ARWY_WPT = 68,     // 44h : Aviation runway waypoint 
			AVTN_AINT_WPT = 69,     // 45h : Aviation airway intersection waypoint 
			AVTN_ANDB_WPT = 70,     // 46h : Aviation airway NDB waypoint 
			MAP_PNT_WPT = 128,      // 80h : Mapping point waypoint 
			MAP_AREA_WPT = 129,     // 81h : Mapping area definition waypoint 
			MAP_INT_WPT = 130,      // 82h : Mapping intersection waypoint 
			MAP_ADRS_WPT = 131,     // 83h : Mapping address waypoint 
			MAP_LABEL_WPT = 132,    // 84h : Mapping label waypoint 
			MAP_LINE_WPT = 133,     // 85h : Mapping line waypoint 
		}

		/// <summary>
		/// Prefers the ICAO identifier, then the local one. Both a missing aerodrome and one with
		/// neither identifier give ZZZZ.
		/// </summary>
		private static string GetIdentifier(Aerodrome airfield)
		{
			if (airfield == null)
			{
				return "ZZZZ";
			}
			if (airfield.IcaoEntity != null)
			{
				return airfield.IcaoEntity.Identifier;
			}
			if (airfield.LocalIdentifier.Length != 0)
			{
				return airfield.LocalIdentifier;
			}
			return "ZZZZ";
		}

		
		/// <summary>
		/// The route name comes from the selected journey's own text form, and no naming dialog is
		/// shown.
		/// </summary>
		public static void ExportRouteToMagellan(ApplicationEnvironment environment)
		{
			ExportRouteCore(environment, new MagellanDevice(), environment.Trip.SelectedJourney, environment.Trip.SelectedJourney.ToString(environment.DataManager.WaypointManager));
		}

		/// <summary>
		/// Works on the trip's selected journey, not the journey argument. The port comes from the
		/// options: -1 opens the default port and a positive value opens that port. Any other value
		/// makes no OpenPort call before reading routes.
		/// </summary>
		static void ExportRouteCore(ApplicationEnvironment environment, DeviceBase device, Journey journey, string routeName)
		{
			RouteCollection existingRoutes;
			try
			{
				if (environment.Options.ConnectivityOptions.GarminDevicePort == -1)
				{
					device.OpenPort();
				}
				else if (environment.Options.ConnectivityOptions.GarminDevicePort > 0)
				{
					device.OpenPort(environment.Options.ConnectivityOptions.GarminDevicePort);
				}
				// Existing routes are read so that the new route gets a number not already used on
				// the device.
				existingRoutes = device.GetRoutes();
			}
			catch (Exception ex)
			{
				// Closing is best effort: a failure to close is ignored, so the original error is
				// the one shown.
				try
				{
					device.ClosePort();
				}
				catch
				{
				}
				environment.Interface.ShowWarningMessage(ex.Message);
				return;
			}

			WaypointCollection deviceWaypoints = new WaypointCollection();
			int unknownIdCounter = 1;
			foreach (Turningpoint turningpoint in environment.Trip.SelectedJourney.AllTurningpoints)
			{
				Waymex.Gps.Waypoint deviceWaypoint = new Waymex.Gps.Waypoint();
				deviceWaypoint.Latitude = turningpoint.Position.LatitudeInDegrees;
				deviceWaypoint.Longitude = turningpoint.Position.LongitudeInDegrees;

				Waypoint skyWaypoint = environment.DataManager.WaypointManager.ResolveOrFindCloseWaypoint(turningpoint.Position);
				if (skyWaypoint != null)
				{
					deviceWaypoint.Comment = skyWaypoint.Name;
					deviceWaypoint.SymbolIdentifier = GetSymbolIdentifier(skyWaypoint);
					deviceWaypoint.Identifier = skyWaypoint.Identifier;
					// An empty identifier falls back to the upper-cased name.
					if (deviceWaypoint.Identifier.Length == 0)
					{
						deviceWaypoint.Identifier = skyWaypoint.Name.ToUpperInvariant();
					}

					Aerodrome aerodrome = skyWaypoint as Aerodrome;
					if (aerodrome != null && aerodrome.HasElevation)
					{
						deviceWaypoint.Altitude = aerodrome.Elevation;
					}

					deviceWaypoint.Class = (short)GetGarminWaypointClass(skyWaypoint);
				}
				// Points still without an identifier are numbered MISC1, MISC2 and so on. The
				// counter advances only for such points.
				if (deviceWaypoint.Identifier.Length == 0)
				{
					deviceWaypoint.Identifier = "MISC" + unknownIdCounter++;
				}

				// If someone can figure out what should go here, that would be great. I have only seen it
				// used in files sent from Garmin.
				deviceWaypoint.RouteLinkClass = (short)(Waymex.Gps.RouteLinkClass.RoutePoint);

				deviceWaypoints.Add(deviceWaypoint);
			}

			Route route = new Route();
			// Every call path sends a new route, so routes already on the device are kept.
			route.Number = GetUniqueRouteNumber(existingRoutes);
			route.Identifier = routeName;
			route.Comment = routeName;
			route.Waypoints = deviceWaypoints;

			try
			{
				// The port is closed only after SetRoute succeeds. A failure in either call leads
				// to the catch block, which retries the close and shows a warning.
				device.SetRoute(route);
				device.ClosePort();
				environment.Interface.ShowInfoMessage(Resources.NoticeGarminMagellanExportSucceeded);
			}
			catch (Exception error)
			{
				try
				{
					device.ClosePort();
				}
				catch
				{
				}
				environment.Interface.ShowWarningMessage(error.Message);
			}
		}

		/// <summary>
		/// Aerodromes map to airport, instrument reporting points and causeway-crossing visual
		/// points map to intersection, and VOR/DME, TACAN and DME map to VOR. NDB maps to NDB, and
		/// anything else is a user waypoint.
		/// </summary>
		private static GarminWaypointClass GetGarminWaypointClass(Waypoint waypoint)
		{
			if (waypoint is Aerodrome)
			{
				return GarminWaypointClass.AVTN_APT_WPT;
			}
			if (waypoint is InstrumentReportingPoint)
			{
				return GarminWaypointClass.AVTN_INT_WPT;
			}
			VisualReportingPoint vrp = waypoint as VisualReportingPoint;
			if (vrp != null)
			{
				if (vrp.Type == ReportingPointType.CausewayCrossing)
				{
					return GarminWaypointClass.AVTN_INT_WPT;
				}
			}
			RadioAid radioAid = waypoint as RadioAid;
			if (radioAid != null)
			{
				switch (radioAid.Type)
				{
					case RadioAidType.VorDme:
					case RadioAidType.Tacan:
					case RadioAidType.Dme:
						return GarminWaypointClass.AVTN_VOR_WPT;
					case RadioAidType.Ndb:
						return GarminWaypointClass.AVTN_NDB_WPT;
				}
			}
			return GarminWaypointClass.USER_WPT;
		}

		/// <summary>
		/// Returns the lowest number from 1 upward that no existing route uses. Example: routes 1,
		/// 2 and 4 give 3. Each candidate rescans the whole collection.
		/// </summary>
		static short GetUniqueRouteNumber(RouteCollection existingRoutes)
		{
			short result = 1;
			while (true)
			{
				bool found = false;
				foreach (Route route in existingRoutes)
				{
					if (route.Number == result)
					{
						found = true;
						break;
					}
				}
				if (!found)
				{
					break;
				}
				else
				{
					result++;
				}
			}
			return result;
		}

		/// <summary>
		/// Order matters: towns and radio aids are checked before aerodromes. Instrument reporting
		/// points are told apart from other reporting points inside the ReportingPoint branch.
		/// Waypoints of any other type get the generic map point symbol.
		/// </summary>
		static SymbolId GetSymbolIdentifier(Waypoint skyWaypoint)
		{
			if (skyWaypoint is Town)
			{
				switch (((Town)skyWaypoint).Importance)
				{
					case TownImportance.Major:
						return SymbolId.ICON_City;
					case TownImportance.Minor:
						return SymbolId.ICON_Land_Cities_Medium;
					case TownImportance.Village:
					default:
						return SymbolId.ICON_Land_Cities_Small;
				}
			}
			if (skyWaypoint is RadioAid)
			{
				switch (((RadioAid)skyWaypoint).Type)
				{
					case RadioAidType.VorDme:
						return SymbolId.ICON_VOR;
					case RadioAidType.Tacan:
						return SymbolId.ICON_VORTAC;
					case RadioAidType.Dme:
						return SymbolId.ICON_VORDME;
					case RadioAidType.Ndb:
					case RadioAidType.NdbDme:
						return SymbolId.ICON_NDB;
					case RadioAidType.AmplitudeModulation:
						return SymbolId.ICON_TACAN;
					default:
						return SymbolId.Unknown;
				}
			}
			if (skyWaypoint is Aerodrome)
			{
				return SymbolId.PilotFacilities;
			}
			if (skyWaypoint is ReportingPoint)
			{
				if (skyWaypoint is InstrumentReportingPoint)
				{
					return SymbolId.ICON_EntryFix;
				}				
				else
				{
					return SymbolId.ICON_NaturalPoint;
				}
			}
			return SymbolId.MapPoint;
		}
	}
}
