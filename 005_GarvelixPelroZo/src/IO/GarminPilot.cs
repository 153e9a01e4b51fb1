using System.Collections.Generic;
using System.Globalization;
using Garvelix.Aviation;
using Garvelix.PelroZo.Planning;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.IO
{
	static class GarminPilot
	{
		public static string GetGarminPilotUrl(Journey journey, DataManager dataManager)
		{
			// Route points are joined with spaces and then every space becomes '+', so the route
			// part of the link holds no raw spaces.
			string url = "garminpilot://flightplan?source=PelroZo" +
				"&route=" + GetRoute(journey, dataManager).Replace(' ', '+') +
				"&altitude=" + journey.Level.GetAltitude(0).ToString(CultureInfo.CurrentCulture);
			string registration = SanitiseRegistration(journey.Trip.Aircraft.Registration);
			// The registration is added only for a non-default aircraft, and only when something
			// is left after sanitising.
			if ((journey.Trip.Aircraft != Aircraft.Default) &&
				(registration.Length > 0))
			{
				url += "&aircraft=" + registration;
			}

			return url;
		}

		private static string SanitiseRegistration(string registration)
		{
			registration = FlightPlanExporter.RemoveDiacritics(registration);
			string s = string.Empty;
			for (int i = 0; i < registration.Length; i++)
			{
				// Only letters and digits survive, so "G-ABCD" becomes "GABCD".
				if (char.IsLetterOrDigit(registration, i))
				{
					s += registration[i];
				}
			}
			return s;
		}

		private static string GetRoute(Journey journey, DataManager dataManager)
		{
			// Turning points are collected in journey order, which is the order the route lists
			// them.
			var list = new List<Turningpoint>();
			foreach (Turningpoint turningpoint in journey.AllTurningpoints)
			{
				list.Add(turningpoint);
			}

			var toReturn = new string[list.Count];
			for (int i = 0; i < list.Count; i++)
			{
				toReturn[i] = GetWaypointString(list[i].Position, dataManager);
			}

			return string.Join(" ", toReturn);
		}

		private static string GetWaypointString(EarthPosition position, DataManager dataManager)
		{
			var airportNearStart = dataManager.WaypointManager.AerodromeManager.FindNearest(position, 0.1);
			var radioAidNearStart = dataManager.WaypointManager.RadioAidManager.FindNearest(position, 0.1);
			var visualReportNearStart = dataManager.WaypointManager.VisualReportingPointManager.FindNearest(position, 0.1);
			string s;

            // The first match wins: an aerodrome with an ICAO identifier, then a radio aid, then a
            // visual point of the reporting type.
            if ((airportNearStart != null) &&
				(airportNearStart.IcaoEntity != null))
			{
				s = airportNearStart.IcaoEntity.Identifier + ",";
			}
			else if (radioAidNearStart != null)
			{
				s = radioAidNearStart.Identifier + ",";
			}
			else if ((visualReportNearStart != null) &&
				(visualReportNearStart.Type == ReportingPointType.Reporting))
			{
				s = visualReportNearStart.Identifier + ",";
			}
			else
			{
				s = string.Empty;
			}
			// Coordinates always follow, with six decimals in invariant culture, giving for
			// example "ABCD,51.500000/-0.125000", or just the pair when no identifier matched.
			s += position.LatitudeInDegrees.ToString("f6", CultureInfo.InvariantCulture) + "/" + position.LongitudeInDegrees.ToString("f6", CultureInfo.InvariantCulture);

			return s;
		}
	}
}
