/*
 * Imports an ICAO flight-plan text file into a journey; exporting is not supported. ImportFrom
 * first parses the text. It then resolves the departure and the destination, either by ICAO lookup
 * or, for ZZZZ, from coordinates in item 18. Finally it parses the route between those two points.
 * The journey is cleared and rebuilt only after every step succeeds, so a failure throws and
 * leaves the existing journey unchanged.
 */
namespace Garvelix.PelroZo.IO
{
	using Garvelix.Aviation;
	using Garvelix.Mapping;
	using System;
	using System.Globalization;
	using System.IO;
	using Garvelix.PelroZo.Planning;

	internal class IcaoFlightplanImportExport : FileImportExportBase
	{
		public override string[] Extensions { get { return new[] { "icaofpl" }; } }
		public override string Name { get { return "ICAO Flightplan"; } }
		public override bool CanExport { get { return false; } }
		public override bool CanImport { get { return true; } }

		public override void ImportFrom(string filename, Stream stream, Journey journey, DataManager dataManager, out string warnings)
		{
			warnings = null;

			string data;
			using (var reader = new StreamReader(stream))
			{
				data = reader.ReadToEnd();
			}

			string item18No;
			// item18No receives the item 18 text, which GetZzzzAerodromePosition later searches
			// for its DEP and DEST sections.
			var flightPlan = FlightPlan.Parse(data, out item18No);
			if (flightPlan == null)
			{
				// Failed to parse the data into an ICAO flightplan
				throw new Exception("The data contained within the specified file could not be parsed into an ICAO flightplan." + Environment.NewLine + Environment.NewLine + data);
			}

			EarthPosition departure;
			EarthPosition destination;

			// Resolve departure
			if (flightPlan.DepartureAerodromeIdentifier == "ZZZZ")
			{
				departure = GetZzzzAerodromePosition(item18No, "DEP");
			}
			else
			{
				// Any identifier other than ZZZZ must match a loaded aerodrome, or the import
				// stops here before the journey is touched.
				var aerodrome = dataManager.WaypointManager.AerodromeManager.FindByIcao(Aviation.IcaoEntity.GetIcaoEntity(flightPlan.DepartureAerodromeIdentifier));
				if (aerodrome == null)
				{
					throw new Exception("The specified departure airfield " + flightPlan.DepartureAerodromeIdentifier + " could not be resolved. Check you have the appropriate charts loaded then try again.");
				}

				departure = aerodrome.Position;
			}

			// Resolve destination
			if (flightPlan.DestinationAerodromeIdentifier == "ZZZZ")
			{
				destination = GetZzzzAerodromePosition(item18No, "DEST");
			}
			else
			{
				var aerodrome = dataManager.WaypointManager.AerodromeManager.FindByIcao(Aviation.IcaoEntity.GetIcaoEntity(flightPlan.DestinationAerodromeIdentifier));
				if (aerodrome == null)
				{
					throw new Exception("The specified destination airfield " + flightPlan.DestinationAerodromeIdentifier + " could not be resolved. Check you have the appropriate charts loaded then try again.");
				}

				destination = aerodrome.Position;
			}

			// Resolve route
			int unresolvedPositionIndex;
			string errors;
			// Takes the already resolved end points, and overwrites the warnings that were set to
			// null at the start.
			var legs = FlightPlanImporter.ParseFlightPlan(flightPlan.Route, dataManager, departure, destination, new FlightPlanParseParameters(), out unresolvedPositionIndex, out errors, out warnings);
			if (legs == null)
			{
				throw new Exception("The route in the specified flightplan could not be resolved. " + errors);
			}


			// The journey is cleared only at this point, after all of the parsing and resolution
			// above has succeeded.
			journey.Clear();
			journey.Start.SetPosition(departure, ResolvedWaypointType.None);

			// Altitude
			if (flightPlan.CruisingLevelType == CruisingLevelType.Altitude)
			{
				// The altitude value counts in hundreds, so a value of 45 becomes Altitude(4500);
				// flight levels below pass through unchanged.
				journey.Level = VerticalPosition.Altitude(flightPlan.CruisingLevelValue * 100);
			}
			else if (flightPlan.CruisingLevelType == CruisingLevelType.FlightLevel)
			{
				journey.Level = VerticalPosition.FlightLevel(flightPlan.CruisingLevelValue);
			}
			else
			{
				// Default to the default cruising level of the aircraft
				journey.Level = journey.Trip.Aircraft.DefaultLevel;
			}

			// Legs
			foreach (var leg in legs)
			{
				journey.Legs.Add(leg);
			}
		}

		/// <summary>
		/// Takes the last space-separated token of the DEP or DEST section and accepts it only at
		/// exactly 11 characters. It splits the token after the fifth character so the parser sees
		/// latitude and longitude apart, e.g. "5130N00045W" becomes "5130N 00045W". A missing
		/// section, any other length or an unparseable position throws.
		/// </summary>
		private static EarthPosition GetZzzzAerodromePosition(string item18, string section)
		{
			string dataString = FlightPlan.GetItem18Section(item18, section);
			if (dataString != null)
			{
				int index = dataString.LastIndexOf(' ');
				if (index != -1)
				{
					dataString = dataString.Substring(index + 1).Trim();
				}

				if (dataString.Length == 11)
				{
					dataString = dataString.Substring(0, 5) + " " + dataString.Substring(5);
					var position = EarthPosition.ParseForgiving(dataString, CultureInfo.InvariantCulture);
					if (position != EarthPosition.Unknown)
					{
						return position;
					}
				}
			}

			throw new Exception("Failed to find the position of the " + section + " aerodrome.");
		}
	}
}
