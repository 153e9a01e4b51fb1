/*
 * Writes a journey as a Garmin flight-plan XML document; importing is not supported. ExportTo
 * walks the journey's turning points twice. The first pass resolves each distinct position to an
 * identifier and type, writes the waypoint table, and caches both values in dictionaries keyed by
 * position. The second pass writes the route from those cached values, so every route point refers
 * to an entry in the table. A seed passed by reference numbers the identifiers made up for points
 * that resolve to nothing usable.
 */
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

	internal class GarminFplFileImportExport : FileImportExportBase
	{
		/// <summary>
		/// Only airport, intersection, VOR and NDB entries get a country code, which is the first
		/// two characters of the identifier of the FIR containing the position; every other type,
		/// and any position outside a FIR, gets an empty string.
		/// </summary>
		private static string GetCountryCode(DataManager dataManager, string type, EarthPosition position)
		{
			if (type == "AIRPORT" || type == "INT" || type == "VOR" || type == "NDB")
			{
				var entity = dataManager.AirspaceManager.GetFirFromPoint(position);
				if (entity != null)
					return entity.Identifier.Substring(0, 2);
			}
			return string.Empty;
		}

		public override string[] Extensions { get { return new[] { "fpl" }; } }
		public override string Name { get { return "Garmin Flightplan"; } }
		public override bool CanExport { get { return true; } }
		public override bool CanImport { get { return false; } }

		public override void ExportTo(string filename, Stream stream, Journey journey, DataManager dataManager, string creator)
		{
			var waypointManager = dataManager.WaypointManager;

			// We wrap in a using clause to make sure the underlying Stream is flushed and closed.
			using (var writer = XmlWriter.Create(stream, new XmlWriterSettings { Indent = true, Encoding = Encoding.UTF8 }))
			{
				writer.WriteStartDocument();

				writer.WriteStartElement("flight-plan", "http://www8.garmin.com/xmlschemas/FlightPlan/v1");

				writer.WriteElementString("created", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture));

				// A position that appears twice in the journey gets one table entry, and both of
				// its route points reuse that entry's identifier.
				var positionToIdentifier = new Dictionary<EarthPosition, string>();
				var positionToType = new Dictionary<EarthPosition, string>();

				// Waypoint table
				writer.WriteStartElement("waypoint-table");

				// Starts at 1 and advances only when an identifier has to be generated, so
				// generated names count up in route order, e.g. MISC1 then MISC2.
				int seed = 1;
				foreach (var tp in journey.AllTurningpoints)
				{
					if (!positionToIdentifier.ContainsKey(tp.Position))
					{
						string type;
						var identifier = GetWaypointIdentifier(tp.Position, waypointManager, out type, ref seed);
						positionToIdentifier[tp.Position] = identifier;
						positionToType[tp.Position] = type;

						writer.WriteStartElement("waypoint");
						writer.WriteElementString("identifier", identifier);
						writer.WriteElementString("type", type);
						writer.WriteElementString("country-code", GetCountryCode(dataManager, type, tp.Position));
						writer.WriteElementString("lat", tp.Position.LatitudeInDegrees.ToString("f6", CultureInfo.InvariantCulture));
						writer.WriteElementString("lon", tp.Position.LongitudeInDegrees.ToString("f6", CultureInfo.InvariantCulture));
						writer.WriteElementString("comment", string.Empty);
						writer.WriteEndElement();
					}
				}
				writer.WriteEndElement();

				// Route block
				writer.WriteStartElement("route");
				writer.WriteElementString("route-name", GetRouteName(journey, waypointManager));
				writer.WriteElementString("flight-plan-index", "1");

				foreach (var tp in journey.AllTurningpoints)
				{
					writer.WriteStartElement("route-point");
					// This lookup cannot miss, because the table loop above visited the same
					// turning points and stored every position.
					var identifier = positionToIdentifier[tp.Position];
					var type = positionToType[tp.Position];
					writer.WriteElementString("waypoint-identifier", identifier);
					writer.WriteElementString("waypoint-type", type);
					writer.WriteElementString("waypoint-country-code", GetCountryCode(dataManager, type, tp.Position));
					writer.WriteEndElement();
				}

				writer.WriteEndElement();

				writer.WriteEndElement();

				writer.WriteEndDocument();
			}
		}

		/// <summary>
		/// Joins the ICAO identifiers of the aerodromes at the journey's start and finish with a
		/// space. Either end without an aerodrome that has an ICAO entity becomes ZZZZ, so
		/// aerodrome ABCD to an unnamed field gives "ABCD ZZZZ".
		/// </summary>
		private static string GetRouteName(Journey journey, WaypointManager waypointManager)
		{
			const string UnknownIcao = "ZZZZ";
			var startAerodrome = waypointManager.ResolveOrFindCloseWaypoint(journey.Start.Position) as Aerodrome;
			var destAerodrome = waypointManager.ResolveOrFindCloseWaypoint(journey.FinishPosition) as Aerodrome;
			var startIcao = startAerodrome != null && startAerodrome.IcaoEntity != null ? startAerodrome.IcaoEntity.Identifier : UnknownIcao;
			var endIcao = destAerodrome != null && destAerodrome.IcaoEntity != null ? destAerodrome.IcaoEntity.Identifier : UnknownIcao;
			return string.Format("{0} {1}", startIcao, endIcao);
		}

		/// <summary>
		/// The first matching check wins: aerodrome with an ICAO entity, VOR, NDB, instrument
		/// reporting point (by its name), intersection-type visual reporting point, then user
		/// waypoint with an identifier. An aerodrome lacking an ICAO entity, or any other radio
		/// aid, falls through to a generated name.
		/// </summary>
		private string GetWaypointIdentifier(EarthPosition position, WaypointManager waypointManager, out string type, ref int seed)
		{
			var waypoint = waypointManager.ResolveOrFindCloseWaypoint(position);

			var aerodrome = waypoint as Aerodrome;
			if (aerodrome != null && aerodrome.IcaoEntity != null)
			{
				type = "AIRPORT";
				return aerodrome.IcaoEntity.Identifier;
			}

			var vor = waypoint as RadioAid;
			if (vor != null && vor.IsVor)
			{
				type = "VOR";
				return vor.Identifier;
			}

			if (vor != null && vor.Type == RadioAidType.Ndb)
			{
				type = "NDB";
				return vor.Identifier;
			}

			var irp = waypoint as InstrumentReportingPoint;
			if (irp != null)
			{
				type = "INT";
				return irp.Name;
			}

			var vrp = waypoint as VisualReportingPoint;
			if (vrp != null && vrp.Type == ReportingPointType.Intersection)
			{
				type = "INT";
				return vrp.Identifier;
			}

			var user = waypoint as UserWaypoint;
			if (user != null && user.Identifier.Length > 0)
			{
				type = "USER WAYPOINT";
				return GetSafeWaypointIdentifier(user.Identifier);
			}

			// The generated name is the sanitised waypoint name, or MISC when nothing resolved,
			// followed by the seed.
			string generated;
			if (waypoint != null)
			{
				generated = GetSafeWaypointIdentifier(waypoint.Name) + seed.ToString(CultureInfo.InvariantCulture);
			}
			else
			{
				generated = "MISC" + seed.ToString(CultureInfo.InvariantCulture);
			}

			type = "USER WAYPOINT";
			++seed;
			return generated;
		}

		// Ensure the generated string can be parsed by Garmin software
		private string GetSafeWaypointIdentifier(string s)
		{
			// Keeps only letters and digits, upper-cased, and stops at ten characters, so "Old
			// Mill Farm-2" gives "OLDMILLFAR".
			var result = string.Empty;
			for (int i = 0; i < s.Length; i++)
			{
				if (char.IsLetterOrDigit(s, i))
				{
					result += char.ToUpper(s[i]);
				}

				if (result.Length >= 10)
				{
					// Limit things to 10 characters
					break;
				}
			}

			return result;
		}
	}
}
