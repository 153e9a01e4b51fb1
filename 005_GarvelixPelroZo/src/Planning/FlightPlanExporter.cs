using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using Garvelix.Aviation;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Planning
{
	// Utility class to assist with exporting FlightPlans.
	static class FlightPlanExporter
	{
		/// <summary>
		/// Returns the default takeoff time to use on flight plans (now rounded up to 5 minutes, then +1 hour)
		/// </summary>
		public static DateTime GetDefaultFlightTime()
		{
			// The hour is truncated first so the rounding below only has to handle the minutes
			// past the hour.
			DateTime now = DateTime.UtcNow;
			DateTime flighttime = new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0);
			flighttime = DateTime.SpecifyKind(flighttime, DateTimeKind.Utc);

			// Ceil up to the nearest 5 minutes
			TimeSpan remainder = now - flighttime;
			// For example, at 14:07:30 the remainder is 7.5 minutes, which rounds up to 10, giving
			// 14:10 and then 15:10 after the extra hour. At exactly 14:00:00 the remainder is 0,
			// so the result is 15:00. At 14:57 the remainder rounds up to 60, which AddMinutes
			// carries into the next hour.
			int minutesRemainder = (int)(Math.Ceiling(remainder.TotalMinutes / 5.0) * 5);
			flighttime = flighttime.AddMinutes(minutesRemainder);

			// Add an hour
			flighttime = flighttime.AddHours(1);

			return flighttime;
		}

		// The item 18 entries and their relative sort order
		private static Dictionary<string, int> item18order = new Dictionary<string, int>();
		/// <summary>
		/// Only relative order matters, so the gaps leave room for new entries. Any key missing
		/// from this table sorts as 0, ahead of PBN.
		/// </summary>
		static FlightPlanExporter()
		{
			item18order["PBN"] = 1;
			item18order["NAV"] = 3;
			item18order["COM"] = 4;
			item18order["DAT"] = 5;
			item18order["SUR"] = 6;
			item18order["DEP"] = 8;
			item18order["DEST"] = 10;
			item18order["DOF"] = 12;
			item18order["REG"] = 14;
			item18order["EET"] = 16;
			item18order["TYP"] = 18;
			item18order["ALTN"] = 24;
			item18order["RALT"] = 25;
			item18order["RMK"] = 30;
		}

		/// <summary>
		/// Creates a Flight Plan from this journey
		/// </summary>
		public static FlightPlan CreateFlightPlan(
			DataManager dataManager,
			Journey journey,
			PenetrationCalculationResults penetrationResults,
			FlightPlanGenerationOptions options)
		{
			List<KeyValuePair<string, string>> item18list = new List<KeyValuePair<string, string>>();

			FlightPlan flightPlan = new FlightPlan();

			// Only letters and digits are kept, up to 7 of them, so a registration such as
			// "G-ABCD" becomes "GABCD". If nothing is left, the identification is not set at all.
			string callsign = ClipString(journey.Trip.Aircraft.Registration, 7, true);
			if (callsign.Length != 0)
			{
				flightPlan.AircraftIdentification = callsign;
			}

			flightPlan.FlightRules = FlightRules.Vfr;
			flightPlan.FlightType = FlightType.General;

			flightPlan.NumberOfAircraft = 1;

			string aircraftType = journey.Trip.Aircraft.Type;
			if (aircraftType.Length != 0)
			{
				string typeDesignator = ClipString(aircraftType, 4, true);
				// A designator shorter than two characters after clipping is dropped rather than
				// filed.
				if (typeDesignator.Length >= 2)
				{
					flightPlan.AircraftType = typeDesignator;
				}
			}

			flightPlan.WakeTurbulenceCategory = WakeTurbulenceCategory.Unspecified;
			flightPlan.Equipment1 = AircraftEquipmentList.GetCnaText(journey.Trip.Aircraft.EquipmentListCna);
			flightPlan.Equipment2 = AircraftEquipmentList.GetSurvText(journey.Trip.Aircraft.EquipmentListSurv);

			if (journey.Trip.Aircraft.OtherCommsEquipment.Trim().Length != 0)
			{
				AddToItem18(item18list, "COM", journey.Trip.Aircraft.OtherCommsEquipment.Trim());
			}

			if (journey.Trip.Aircraft.OtherNavEquipment.Trim().Length != 0)
			{
				AddToItem18(item18list, "NAV", journey.Trip.Aircraft.OtherNavEquipment.Trim());
			}

			if (journey.Trip.Aircraft.PbnEquipment.Trim().Length != 0)
			{
				AddToItem18(item18list, "PBN", journey.Trip.Aircraft.PbnEquipment.Trim());
			}

			// TYP/ only adds the aircraft name when the type field itself carries ZZZZ.
			if (flightPlan.AircraftType == "ZZZZ" && journey.Trip.Aircraft.Name.Length != 0)
			{
				// This may happen if the Aircraft hasn't been given a correct AircraftType.
				AddToItem18(item18list, "TYP", journey.Trip.Aircraft.Name.ToUpperInvariant());
			}

			Waypoint startAerodrome = FindAerodrome(dataManager.WaypointManager, journey.Start.Position);
			flightPlan.DepartureAerodromeIdentifier = PopulateAerodromeInformation(item18list, startAerodrome, journey.Start.Position, "DEP");

			// A takeoff time already in the past is not filed. DateTime.MinValue stands in for "no
			// departure time".
			flightPlan.DepartureTime =
				journey.TakeoffTime >= DateTime.UtcNow ?
				DateTime.SpecifyKind(journey.TakeoffTime, DateTimeKind.Utc) :
				DateTime.SpecifyKind(DateTime.MinValue, DateTimeKind.Utc);

			// Speed and level are taken from the first leg only. Later changes appear in the route
			// as /Nxxxx tokens.
			double speed = journey.Legs[0].EffectiveCruiseProfile.GetTrueAirspeed(journey.Legs[0].EffectiveLevel.GetAltitude(0));
			flightPlan.CruisingSpeedType = CruisingSpeedType.Knots;
			flightPlan.CruisingSpeedValue = (int)Math.Round(speed);

			VerticalPosition level = journey.Legs[0].EffectiveLevel;
			if (options.UseVfrOnFlightplans)
			{
				flightPlan.CruisingLevelType = CruisingLevelType.Vfr;
			}
			else
			{
				flightPlan.CruisingLevelType = (level.Type == VerticalPositionType.Altitude) ?
					CruisingLevelType.Altitude : CruisingLevelType.FlightLevel;
			}

			if (flightPlan.CruisingLevelType == CruisingLevelType.FlightLevel)
			{
				flightPlan.CruisingLevelValue = level.Value;
			}
			else
			{
				// Both VFR and feet AMSL are filed in hundreds of feet, so 2400 ft becomes 24.
				// Flight levels are already in hundreds and are passed through unchanged.
				flightPlan.CruisingLevelValue = (int)Math.Round(level.Value / 100.0);
			}

			Waypoint endAerodrome = FindAerodrome(dataManager.WaypointManager, journey.FinishPosition);
			flightPlan.DestinationAerodromeIdentifier = PopulateAerodromeInformation(item18list, endAerodrome, journey.FinishPosition, "DEST");

			flightPlan.Route = GetRouting(journey, dataManager, options.UseVfrOnFlightplans, options.AllowVrpsInFlightplans);

			// EET is clamped to between 1 minute and 99 hours. In between, it is rounded up to
			// whole minutes, so 72.2 minutes becomes 73.
			if (journey.TotalTime.TotalMinutes < 1)
			{
				flightPlan.EstimatedEnrouteTime = TimeSpan.FromMinutes(1);
			}
			else if (journey.TotalTime.TotalMinutes > (99 * 60))
			{
				flightPlan.EstimatedEnrouteTime = TimeSpan.FromMinutes(99 * 60);
			}
			else
			{
				flightPlan.EstimatedEnrouteTime = TimeSpan.FromMinutes(Math.Ceiling(journey.TotalTime.TotalMinutes));
			}

			if (journey.Alternate != null)
			{
				Waypoint alternateAerodrome = FindAerodrome(dataManager.WaypointManager, journey.Alternate.Finish.Position);
				// If no waypoint is found near the alternate, the plan simply has no alternate.
				// When one is found, ALTN/ may still be added if it is not an ICAO aerodrome.
				if (alternateAerodrome != null)
				{
					flightPlan.AlternateAerodrome1Identifier = PopulateAerodromeInformation(item18list, alternateAerodrome, journey.Alternate.Finish.Position, "ALTN");
				}
			}

			if (penetrationResults != null)
			{
				PopulateEstimatedTimes(journey, penetrationResults, item18list);
			}

			// Any failure computing endurance leaves Endurance unset instead of aborting the whole
			// plan.
			try
			{
				if (journey.Trip.Aircraft.HasFuelTanks)
				{
					double totalPlannedFuel;
					double totalFuel = journey.WeightBalanceFuel.GetTotalPlannedFuel(out totalPlannedFuel);
					flightPlan.Endurance = WeightBalanceFuel.CalculateEndurance(
						journey.CruiseProfile,
						totalFuel,
						journey.Level,
						journey.WeightBalanceFuel.FuelResults);
				}
			}
			catch
			{
				// ignore
			}

			// The estimate never goes below 1, because the pilot is always counted.
			flightPlan.PersonsOnBoard = EstimatePersonsOnBoard(journey);

			try
			{
				flightPlan.AircraftColourAndMarkings = FlightPlan.MakeAftnFriendly(journey.Trip.Aircraft.ColourMarkings).Replace("/", string.Empty);
			}
			catch
			{
				// ignore
			}

			string pilotinfo = options.PilotName;
			if (pilotinfo.Length != 0)
			{
				flightPlan.PilotInCommand = pilotinfo;
				if (options.PilotTelephone.Length != 0)
				{
					pilotinfo = pilotinfo + " " + options.PilotTelephone;
				}
				// The pilot name is filed twice: as PilotInCommand, and within RMK/ together with
				// the telephone number if one is given.
				AddToItem18(item18list, "RMK", "PILOT " + pilotinfo);
			}

			AddToItem18(item18list, "RMK", "CREATED BY PELROZO");
			AddToItem18(item18list, "RMK", "SUPP INFO RQS KBLIHAEX");

			// AddToItem18 merges repeated keys, so each key occurs once. The sort therefore only
			// orders distinct keys and never reorders values within a key.
			item18list.Sort(delegate(KeyValuePair<string, string> s1, KeyValuePair<string, string> s2)
			{
				return GetItem18SortOrder(s1.Key).CompareTo(GetItem18SortOrder(s2.Key));
			});

			string other = string.Empty;
			foreach (KeyValuePair<string, string> pair in item18list)
			{
				if (other.Length != 0) other += " ";
				other = other + pair.Key + "/" + pair.Value;
			}

			// We'll sanitise against embedded slashes etc...
			other = FlightPlan.MakeAftnFriendly(other);

			flightPlan.Other = other;

			if (journey.Trip.Aircraft.BallisticRecoverySystem)
			{
				flightPlan.Remarks = "BALLISTIC PARACHUTE RECOVERY SYSTEM";
			}

			flightPlan.SurvivalEquipment.Desert = options.SurvivalEquipmentDesert;
			flightPlan.SurvivalEquipment.Jungle = options.SurvivalEquipmentJungle;
			flightPlan.SurvivalEquipment.Maritime = options.SurvivalEquipmentMaritime;
			flightPlan.SurvivalEquipment.Polar = options.SurvivalEquipmentPolar;
			flightPlan.LifeJackets.General = options.LifeJacketsGeneral;
			flightPlan.LifeJackets.Fluorescent = options.LifeJacketsFluorescent;
			flightPlan.LifeJackets.Light = options.LifeJacketsLight;
			flightPlan.LifeJackets.Uhf = options.LifeJacketsUhf;
			flightPlan.LifeJackets.Vhf = options.LifeJacketsVhf;
			flightPlan.EmergencyRadio.Elba = options.EmergencyRadioElba;
			flightPlan.EmergencyRadio.Uhf = options.EmergencyRadioUhf;
			flightPlan.EmergencyRadio.Vhf = options.EmergencyRadioVhf;
			flightPlan.Dinghies.Number = options.DinghiesNumber;
			flightPlan.Dinghies.Capacity = options.DinghiesCapacity;
			flightPlan.Dinghies.Colour = options.DinghiesColour;
			flightPlan.Dinghies.Cover = options.DinghiesCover;

			return flightPlan;
		}

		private static Waypoint FindAerodrome(Garvelix.Aviation.Managers.WaypointManager waypointManager, EarthPosition position)
		{
			// If no aerodrome lies within 0.055 of the position, a fallback search is used below.
			// That fallback may return a non-aerodrome waypoint, or null.
			Waypoint aerodrome = waypointManager.AerodromeManager.FindNearest(position, 0.055);
			if (aerodrome == null)
			{
				// Could be a helipad - resolve or find the closest waypoint
				return waypointManager.ResolveOrFindCloseWaypoint(position);
			}
			return aerodrome;
		}

		public static bool CanRouteBeEditedViaTokens(Journey journey, DataManager dataManager)
		{
			// Must be more than one leg
			if (journey.Legs.Count < 2) return false;

			// The route counts as token-editable only if every turning point resolves to a point
			// type that GetRoutingTokens can express by identifier.
			foreach (Turningpoint turningpointToCheck in journey.AllTurningpoints)
			{
				// Get info about this location
				Waypoint waypoint = dataManager.WaypointManager.ResolveWaypoint(turningpointToCheck.Position);

				// We can handle instrument points, ICAO aerodromes at the ends of the route and remote VRPs
				VisualReportingPoint vrp = waypoint as VisualReportingPoint;
				Aerodrome aerodrome = waypoint as Aerodrome;

				if (waypoint == null)
				{
					// Not a valid waypoint - we may have some custom route?
					return false;
				}
				else if (waypoint is InstrumentReportingPoint || waypoint is RadioAid)
				{
					// Instrument objects are OK
					continue;
				}
				else if (aerodrome != null && aerodrome.IcaoEntity != null)
				{
					// Aerodromes are OK, but only if they're the start, finish or alternate
					if ((aerodrome.Position == journey.Start.Position) ||
						(aerodrome.Position == journey.FinishPosition) ||
						((journey.Alternate != null) &&
						(aerodrome.Position == journey.Alternate.Finish.Position)))
					{
						continue;
					}
					else
					{
						// An ICAO aerodrome in mid-route cannot be filed as a route point, so the
						// route cannot be token-edited.
						return false;
					}
				}
				else if (vrp != null &&
					(vrp.Type == ReportingPointType.Remote ||
					vrp.Type == ReportingPointType.RemoteInactive))
				{
					// Remote VRPs are OK
					continue;
				}
				else
				{
					return false;
				}
			}

			return true;
		}

		public static List<object> GetRoutingTokens(
			Journey journey,
			DataManager dataManager,
			bool useVfrLevel,
			bool allowVrps)
		{
			// Use this to generate flight plan tokens
			Waypoint fromWaypoint = dataManager.WaypointManager.ResolveOrFindCloseWaypoint(journey.Start.Position);
			Waypoint toWaypoint = dataManager.WaypointManager.ResolveOrFindCloseWaypoint(journey.FinishPosition);
			VerticalPosition level = journey.Legs[0].EffectiveLevel;
			double speed = journey.Legs[0].EffectiveCruiseProfile.GetTrueAirspeed(journey.Legs[0].EffectiveLevel.GetAltitude(0));

			List<object> tokens = new List<object>();

			int extraTimeCount = 0;
			// A departure from an ICAO aerodrome is already given in item 13. Any other start is
			// written out as coordinates so the route begins at a known point.
			if ((fromWaypoint == null) ||
				(!(fromWaypoint is Aerodrome)) ||
				(((Aerodrome)fromWaypoint).IcaoEntity == null))
			{
				tokens.Add(ConvertPositionToWholeMinutes(journey.Start.Position));
			}
			EarthPosition lastPosition = EarthPosition.Unknown;
			foreach (RhumbLineLeg leg in journey.Legs)
			{
				// A stay can only be attached to a previous point, so extra time on the very first
				// leg is never recorded. Stays are numbered STAY1, STAY2 and so on in route order.
				if ((leg.ExtraTimeAtStart.TotalMinutes > 0) &&
					(lastPosition != EarthPosition.Unknown))
				{
					// Record the stay at the previous position
					extraTimeCount++;
					tokens.Add("STAY" + extraTimeCount.ToString(CultureInfo.InvariantCulture) + "/" +
						FlightPlan.FormatTimeSpan(leg.ExtraTimeAtStart) + " " + lastPosition.ToString());
				}

				// The first leg is always DCT, because there is no previous point to match against
				// an airway.
				if (lastPosition == EarthPosition.Unknown)
				{
					tokens.Add(FlightPlanRouting.CreateDirect());
				}
				else
				{
					string preferredRouteName = null;
					// The last token is the previous point, and the one before it is the routing
					// that led there. Preferring that airway keeps consecutive legs on one airway,
					// so RemoveRedundantAirwaysRoutings can merge them.
					if (tokens.Count >= 2 && tokens[tokens.Count - 2] is FlightPlanRouting)
					{
						preferredRouteName = ((FlightPlanRouting)tokens[tokens.Count - 2]).RouteIdentifier;
					}
					FlightPlanRouting routing = FindAirwaysFlightPlanRouting(
						lastPosition, leg.Finish.Position, leg.EffectiveLevel.GetAltitude(0), dataManager, preferredRouteName);
					tokens.Add(routing);

					// This only affects legs from here on. Speed and level changes already skipped
					// while VFR stay omitted.
					if (routing.RouteIdentifier != null)
					{
						// If we're given a route, we can't possibly be flying VFR
						useVfrLevel = false;
					}
				}

				// The final leg ends at the destination, which is given elsewhere, so no point
				// token is added. Breaking here also guarantees RouteStartingFrom below is only
				// read on legs that have a successor.
				if (leg == journey.Legs[journey.Legs.Count - 1]) break;

				tokens.Add(GetPositionDescription(leg.Finish.Position, dataManager.WaypointManager, allowVrps));

				lastPosition = leg.Finish.Position;

				// We can add the cruise speed and level for the next leg now.
				// If this *is* the last leg, we never try to do this as the
				// checks above mean we never go around...
				RhumbLineLeg nextLeg = leg.Finish.RouteStartingFrom;
				double nextSpeed = nextLeg.EffectiveCruiseProfile.GetTrueAirspeed(
					nextLeg.EffectiveLevel.GetAltitude(0));

				// Only add a speed and level when they change from the previous leg
				if (nextSpeed != speed || nextLeg.EffectiveLevel != level)
				{
					speed = nextSpeed;
					level = nextLeg.EffectiveLevel;
					if (!useVfrLevel)
					{
						// The change is appended to the point where it takes effect. For example,
						// 105 kt at 2400 ft gives "/N0105A024". The "000" format rounds the
						// fractional hundreds.
						tokens[tokens.Count - 1] = tokens[tokens.Count - 1] + "/" +
							GetSpeedText(speed) + GetLevelText(level);
					}
				}
			}

			if ((toWaypoint == null) ||
				(!(toWaypoint is Aerodrome)) ||
				(((Aerodrome)toWaypoint).IcaoEntity == null))
			{
				tokens.Add(ConvertPositionToWholeMinutes(journey.FinishPosition));
			}

			RemoveRedundantAirwaysRoutings(tokens);

			return tokens;
		}

		private static void RemoveRedundantAirwaysRoutings(List<object> tokens)
		{
			// Where a point without a speed/level change lies between two routings along the
			// same airway, drop the point and the second routing.

			bool redundantRouteFound;
			do
			{
				redundantRouteFound = false;

				// After each removal the scan restarts from the beginning, because indices have
				// shifted. The loop only ends on a pass with no removals.
				for (int i = 0; i < tokens.Count; i++)
				{
					// A point whose token contains '/' carries a speed or level change and must
					// stay in the route even when it lies between two routings on the same airway.
					if (tokens[i] is string &&
						i > 0 &&
						i < tokens.Count - 1 &&
						tokens[i - 1] is FlightPlanRouting &&
						tokens[i + 1] is FlightPlanRouting &&
						((string)tokens[i]).IndexOf('/') == -1)
					{
						FlightPlanRouting beforeRouting = (FlightPlanRouting)tokens[i - 1];
						FlightPlanRouting afterRouting = (FlightPlanRouting)tokens[i + 1];

						if (beforeRouting.RouteIdentifier != null &&
							afterRouting.RouteIdentifier != null &&
							beforeRouting.RouteIdentifier == afterRouting.RouteIdentifier)
						{
							// The first call removes the point. The second then removes the
							// routing that has shifted into its place, leaving the first routing
							// to run straight on to the next point.
							tokens.RemoveAt(i);
							tokens.RemoveAt(i);
							redundantRouteFound = true;
							break;
						}
					}
				}
			}
			while (redundantRouteFound);
		}

		public static FlightPlanRouting FindAirwaysFlightPlanRouting(
			EarthPosition from,
			EarthPosition to,
			int altitude,
			DataManager dataManager,
			string preferredRouteName)
		{
			// Be aggressive on the regions, otherwise we'll miss out on a lot of starts/ends of airways...
			SphereRegion region = new SphereRegion(from);
			region.AddRangePoint(to);
			// This 1 NM margin lets sections that start or end just beyond either point still be
			// found.
			region = region.InflateNauticalMiles(1.0);

			// Find airways in a region close to each point...
			Dictionary<string, List<AirwaySection>> candidateAirways = new Dictionary<string, List<AirwaySection>>();
			foreach (Airway airway in dataManager.AirwayManager)
			{
				foreach (AirwaySection section in airway.Sections)
				{
					if (!CanFollowAirwayInFlightplan(section.Type) || section == null)
					{
						continue;
					}

					if (!section.Geometry.ClippingRegion.IntersectsWith(region))
					{
						continue;
					}

					// Only sections whose level band contains the leg's altitude are candidates.
					if (section.MinimumLevel.GetAltitude(0) > altitude)
					{
						continue;
					}

					if (section.MaximumLevel.GetAltitude(0) < altitude)
					{
						continue;
					}

					List<AirwaySection> sectionList;
					if (!candidateAirways.TryGetValue(airway.Identifier, out sectionList))
					{
						sectionList = new List<AirwaySection>();
						candidateAirways[airway.Identifier] = sectionList;
					}
					sectionList.Add(section);
				}
			}

			// If we already have a route name, perhaps it has this segment on it?
			if (preferredRouteName != null &&
				candidateAirways.ContainsKey(preferredRouteName) &&
				AirwaysRoutingUtilities.ArePositionsOnAirwaySegmentGroup(
					candidateAirways[preferredRouteName], from, to))
			{
				return FlightPlanRouting.CreateViaRoute(preferredRouteName);
			}

			// When several airways match, the first one found in dictionary enumeration order is
			// used.
			foreach (KeyValuePair<string, List<AirwaySection>> airwayCheck in candidateAirways)
			{
				if (AirwaysRoutingUtilities.ArePositionsOnAirwaySegmentGroup(airwayCheck.Value, from, to))
				{
					return FlightPlanRouting.CreateViaRoute(airwayCheck.Key);
				}
			}

			// Nothing...
			return FlightPlanRouting.CreateDirect();
		}

		private static bool CanFollowAirwayInFlightplan(AirwayType type)
		{
			switch (type)
			{
				case AirwayType.HighLevel:
				case AirwayType.LowLevel:
				case AirwayType.VeryLowLevelJet:
				case AirwayType.NdbLowLevelJet:
				case AirwayType.Rnav:
				case AirwayType.RnavHighLevelFuture:
					// Only these airway types are filed by name. All others fall back to DCT.
					return true;
			}
			return false;
		}

		public static string GetRouting(
			Journey journey,
			DataManager dataManager,
			bool useVfrLevel,
			bool allowVrps)
		{
			List<object> tokens = GetRoutingTokens(journey, dataManager, useVfrLevel, allowVrps);

			string[] tokenValues = new string[tokens.Count];
			for (int i = 0; i < tokens.Count; i++)
			{
				tokenValues[i] = tokens[i].ToString();
			}

			return string.Join(" ", tokenValues);
		}

		private static int GetItem18SortOrder(string item)
		{
			int order;
			if (item18order.TryGetValue(item, out order))
			{
				return order;
			}
			return 0;
		}

		/// <summary>
		/// Adds a value to those already made against item 18
		/// </summary>
		private static void AddToItem18(List<KeyValuePair<string, string>> item18List, string item, string value)
		{
			// Simplify the output
			value = RemoveDiacritics(value);
			// Flightplans don't accept forward slashes in item 18 for some unknown reason. Recommended procedure
			// is to replace any slashes as accepted by the user with whitespace.
			value = value.Replace('/', ' ');

			for (int i = 0; i < item18List.Count; i++)
			{
				KeyValuePair<string, string> pair = item18List[i];
                if (pair.Key == item)
                {
                    // Repeated entries for the same key are merged into one, separated by ", ", in
                    // the order they were added.
                    string newValue = pair.Value + ", " + value;
                    item18List[i] = new KeyValuePair<string, string>(item, newValue);
                    return;
                }
			}

			item18List.Add(new KeyValuePair<string, string>(item, value));
		}

		/// <summary>
		/// Estimates the number of persons onboard for the flightplan
		/// </summary>
		private static int EstimatePersonsOnBoard(Journey journey)
		{
			int people = 0;
			foreach (LoadingPointBase loadingPoint in journey.Trip.Aircraft.LoadingPoints)
			{
				if (journey.WeightBalanceFuel.GetLoadingPointValue(loadingPoint) > 0)
				{
					// A loading point counts as one person if it is loaded and its name mentions
					// pilot or passenger but not baggage or luggage.
					if (loadingPoint.Name.IndexOf("pilot", StringComparison.InvariantCultureIgnoreCase) != -1 ||
						loadingPoint.Name.IndexOf("passenger", StringComparison.InvariantCultureIgnoreCase) != -1)
					{
						if (loadingPoint.Name.IndexOf("baggage", StringComparison.InvariantCultureIgnoreCase) == -1 &&
							loadingPoint.Name.IndexOf("luggage", StringComparison.InvariantCultureIgnoreCase) == -1)
						{
							people++;
						}
					}
				}
			}
			return Math.Max(people, 1);
		}

		/// <summary>
		/// Populates estimated times in the other item of the FlightPlan
		/// </summary>
		private static void PopulateEstimatedTimes(Journey journey, PenetrationCalculationResults penetrationResults, List<KeyValuePair<string, string>> item18list)
		{
			List<KeyValuePair<string, TimeSpan>> estimatedTimes = new List<KeyValuePair<string, TimeSpan>>();
			PlannedRouteParameters parameters = (PlannedRouteParameters)penetrationResults.Parameters;
			// The distance excludes the finish buffer and, when there is an alternate, the
			// second-to-last leg. This keeps ATZ entries on those stretches out of EET/.
			double totalRouteDistance = parameters.TotalDistance - parameters.FinishBufferDistance - (parameters.HasAlternate ? parameters.Legs[parameters.Legs.Length - 2].Distance : 0);
			foreach (PassedGeometryEntity<AirspaceEntity> obj in penetrationResults.GeometryEntityResults)
			{
				// Only ATZs entered strictly after departure and before the end of that distance
				// are listed.
				if (obj.Penetrated && obj.Airspace.Type == AirspaceType.Atz && obj.BeginsDistance > 0 && obj.BeginsDistance < totalRouteDistance)
				{
					TimeSpan time = journey.GetTimeFromDistance(obj.BeginsDistance);
					if (time != TimeSpan.Zero)
					{
						estimatedTimes.Add(new KeyValuePair<string, TimeSpan>(obj.Airspace.Identifier, time));
					}
				}
			}
			if (estimatedTimes.Count != 0)
			{
				estimatedTimes.Sort(delegate(KeyValuePair<string, TimeSpan> s1, KeyValuePair<string, TimeSpan> s2)
				{
					return s1.Value.CompareTo(s2.Value);
				});

				string value = string.Empty;
				foreach (KeyValuePair<string, TimeSpan> pair in estimatedTimes)
				{
					if (value.Length != 0) value += " ";
					// Each entry is the airspace identifier followed by HHMM elapsed time, listed
					// in order of time.
					value = value + pair.Key + pair.Value.Hours.ToString("00") + pair.Value.Minutes.ToString("00");
				}

				AddToItem18(item18list, "EET", value);
			}
		}

		private static string GetLevelText(VerticalPosition level)
		{
			switch (level.Type)
			{
				case VerticalPositionType.Altitude: // Altitude
					{
						double hundreds = level.Value / 100.0;
						return "A" + hundreds.ToString("000", CultureInfo.InvariantCulture);
					}
				case VerticalPositionType.FlightLevel: // Flight Level
					return "F" + level.Value.ToString("000", CultureInfo.InvariantCulture);
				default:
					// Only AMSL altitudes and flight levels can be written in ICAO route syntax.
					throw new NotSupportedException();
			}
		}

		private static string GetSpeedText(double speed)
		{
			return "N" + speed.ToString("0000", CultureInfo.InvariantCulture);
		}

		private static string ConvertPositionToWholeMinutes(EarthPosition position)
		{
			// Convert coordinates to the ICAO degrees and whole minutes format, e.g. "5117N00009W"

			// Do degrees minutes encoding
			string turningpointText = position.ToStringDm(CultureInfo.InvariantCulture, 0).Replace(" ", string.Empty);

			// Move each hemisphere letter after its digits
			turningpointText =
				turningpointText.Substring(1, 4) +
				turningpointText.Substring(0, 1) +
				turningpointText.Substring(6, 5) +
				turningpointText.Substring(5, 1);

			return turningpointText;
		}

		private static string AppendRouteTurningpoint(
			Garvelix.Aviation.Managers.WaypointManager waypointManager,
			ref string route,
			EarthPosition position,
			bool allowVrps
			)
		{
			// Get a description of where this waypoint is
			string positionDescription = GetPositionDescription(position, waypointManager, allowVrps);

			// Append it to the route text
			AppendOtherInformation(ref route, positionDescription);

			return positionDescription;
		}

		private static string GetPositionDescription(EarthPosition position, Garvelix.Aviation.Managers.WaypointManager waypointManager, bool allowVrps)
		{
			// Best: use VOR or NDB identifiers, if possible...
			RadioAid nearestRadioAid = waypointManager.RadioAidManager.FindNearest(position, 0.1);
			// Identifiers that contain brackets, slashes or hyphens cannot be filed as route
			// points, so the search moves on.
			if (nearestRadioAid != null &&
                nearestRadioAid.Identifier.Length != 0 &&
                nearestRadioAid.Identifier.IndexOf('(') == -1 && // remove bracketed
                nearestRadioAid.Identifier.IndexOf('/') == -1 && // remove MORS
                nearestRadioAid.Identifier.IndexOf('-') == -1)   // remove frequencies
            {
				return nearestRadioAid.Identifier;
			}

			// Next best: use a VRP with a code, if VRPs are allowed
			VisualReportingPoint nearestVrp = waypointManager.VisualReportingPointManager.FindNearest(position, 0.1, delegate(VisualReportingPoint point) {
				return point.Type == ReportingPointType.Intersection || point.Type == ReportingPointType.ReportingPoint;
			});
			if (nearestVrp != null && nearestVrp.Identifier.Length != 0 && allowVrps)
			{
				// In practice, this means the nearby aerodrome... Add it if the VRP identifier is a single character
				if (nearestVrp.Identifier.Length == 1)
				{
					foreach (string associatedEntity in nearestVrp.GetAssociatedEntities())
					{
						if (associatedEntity.Length == 4 && Garvelix.Aviation.IcaoEntity.IsValidIdentifier(associatedEntity))
						{
							// A one-letter VRP code is only meaningful with its aerodrome, so it
							// is prefixed with the first valid 4-letter ICAO identifier associated
							// with it.
							return associatedEntity + nearestVrp.Identifier;
						}
					}
				}

				return nearestVrp.Identifier;
			}

			// Next best: use a remote VRP
			VisualReportingPoint remoteVrp = waypointManager.VisualReportingPointManager.FindNearest(
				position, 0.1, delegate(VisualReportingPoint point) {
				return point.Type == ReportingPointType.Remote;
			});
			// Remote VRPs are used even when allowVrps is false.
			if (remoteVrp != null && remoteVrp.Identifier.Length != 0)
			{
				return remoteVrp.Identifier;
			}

			// Fall back to using coordinates
			return ConvertPositionToWholeMinutes(position);
		}

		/// <summary>
		/// Gets the nearest VOR or NDB, and the magnetic bearing and distance from it to the specified position
		/// </summary>
		/// <param name="radioAid">The named radio aid, or null if distance and heading is NaN</param>
		/// <param name="heading">The magnetic bearing in degrees from the radio aid to position, or NaN if no navaids were found</param>
		/// <param name="distance">The distance in NM, or NaN if no navaids were found</param>
		public static void GetNearestVorDme(EarthPosition position, Garvelix.Aviation.Managers.WaypointManager waypointManager, out RadioAid radioAid, out double heading, out double distance)
		{
			// Find nearest radio aid
			double nearestRadioAidDistance = double.MaxValue;
			radioAid = null;

			foreach (RadioAid testRadioAid in waypointManager.RadioAidManager)
			{
				if (testRadioAid.Type == RadioAidType.Vor || testRadioAid.Type == RadioAidType.Ndb)
				{
					double nearbyTestRadioAidDistance = GreatCircle.CalculateDistance(position, testRadioAid.Position);
					if (nearbyTestRadioAidDistance < nearestRadioAidDistance)
					{
						nearestRadioAidDistance = nearbyTestRadioAidDistance;
						radioAid = testRadioAid;
					}
				}
			}

			if (radioAid != null)
			{
				// Radial from the navaid to this position
				heading = GreatCircle.CalculateHeading(radioAid.Position, position) - radioAid.MagneticDeclination;
				distance = GreatCircle.CalculateDistance(radioAid.Position, position);
				heading = BearingUtilities.Normalize(heading);
				return;
			}

			// No nearby navaid
			heading = double.NaN;
			distance = double.NaN;
		}

		private static string ClipString(string s, int characters, bool onlyLettersAndDigits)
		{
			StringBuilder ret = new StringBuilder();

			for (int i = 0; i < s.Length; i++)
			{
				if (!onlyLettersAndDigits || char.IsLetter(s, i) || char.IsDigit(s, i))
				{
					ret.Append(s[i]);
				}

				// Skipped characters do not count toward the limit, so the result can take
				// characters from anywhere in the input.
				if (ret.Length == characters)
					break;
			}

			
			return ret.ToString();
		}

		private static string PopulateAerodromeInformation(
			List<KeyValuePair<string, string>> item18list,
			Waypoint waypoint,
			EarthPosition position,
			string otherPrefix)
		{
			Aerodrome aerodrome = waypoint as Aerodrome;
			if (aerodrome != null && aerodrome.IcaoEntity != null)
			{
				return aerodrome.IcaoEntity.Identifier;
			}
			else
			{
				// A non-ICAO point is filed as ZZZZ, with its name (or "UNNAMED LOCATION") and
				// coordinates under the given item 18 key.
				string identifier = (waypoint != null ? NameOrIdentifier(waypoint) : "UNNAMED LOCATION") + " " + ConvertPositionToWholeMinutes(position);
				AddToItem18(item18list, otherPrefix, identifier);
				return "ZZZZ";
			}
		}

		public static string RemoveDiacritics(string text)
		{
			// These letters do not decompose under FormD, so they are mapped explicitly before the
			// marks are stripped.
			text = text.Replace("ß", "SS");
			text = text.Replace("ø", "o");
			text = text.Replace("Ł", "L");

			string normalisedString = text.Normalize(NormalizationForm.FormD);
			StringBuilder stringBuilder = new StringBuilder();
			
			foreach (char c in normalisedString)
			{
				// FormD splits a letter such as "é" into "e" followed by a combining mark.
				// Dropping the marks leaves "e", and FormC then recombines anything that is left.
				if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
				{
					stringBuilder.Append(c);
				}
			}
			
			return stringBuilder.ToString().Normalize(NormalizationForm.FormC);
		}

		private static void AppendOtherInformation(ref string other, string information)
		{
			if (other.Length != 0) other += " ";
			other = other + information;
		}

		// Takes the waypoint identifier if one is set, otherwise the name
		private static string IdentifierOrName(Waypoint waypoint)
		{
			if (waypoint.Identifier.Length != 0) return waypoint.Identifier;
			return waypoint.Name;
		}

		// Takes the waypoint name if one is set, otherwise the identifier
		private static string NameOrIdentifier(Waypoint waypoint)
		{
			if (waypoint.Name.Length != 0) return waypoint.Name;
			return waypoint.Identifier;
		}
	}
}
