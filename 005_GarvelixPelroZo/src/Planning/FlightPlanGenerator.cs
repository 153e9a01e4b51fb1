/*
 * Turns a filed route string into a list of rhumb-line legs, and holds the defaults used when
 * plans are generated. FlightPlanImporter.ParseFlightPlan uppercases the text and splits it into
 * tokens. It resolves each token to a position from one of these forms: a bearing and distance off
 * a waypoint or VOR, degree-minute coordinates, or an identifier lookup. A token that matches no
 * waypoint but names an airway is held until the next resolved position, when
 * AirwaysRoutingUtilities appends the airway legs, or a direct leg is added with a warning if the
 * airway cannot be joined or left. The parse ends with a leg to the landing position, unless an
 * error has already returned null. FlightPlanRouting wraps an optional route name that prints as
 * DCT when absent, and FlightPlanGenerationOptions buffers pilot details and equipment defaults
 * copied from a flight plan.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;

using Garvelix.PelroZo.Properties;

namespace Garvelix.PelroZo.Planning {
	/// <summary>
	/// Immutable route choice that can only be built through the two factory methods, since the
	/// constructor is private; a null identifier stands for a direct routing.
	/// </summary>
	internal class FlightPlanRouting {

		#region Private data members
		private string routeIdentifier;
		#endregion

		#region Constructors
		private FlightPlanRouting(string routeIdentifier) {
			this.routeIdentifier = routeIdentifier;
		}
		#endregion

		#region Public static members
		/// <summary>Returns a new <see cref="FlightPlanRouting"/> instance which is direct.</summary>
		public static FlightPlanRouting CreateDirect() {
			return new FlightPlanRouting(null);
		}

		/// <summary>Returns a new <see cref="FlightPlanRouting"/> instance flying a NAMED route.</summary>
		public static FlightPlanRouting CreateViaRoute(string routeIdentifier) {
			return new FlightPlanRouting(routeIdentifier);
		}
		#endregion

		#region Public members
		/// <summary>Gets the name of the route to fly.</summary>
		/// <remarks>May be null if DCT.</remarks>
		public string RouteIdentifier {
			get {
				return this.routeIdentifier;
			}
		}

		/// <summary>
		/// Null maps to the text DCT, so a direct routing and a named route both give a printable
		/// token.
		/// </summary>
		public override string ToString() {
			if (routeIdentifier == null) return "DCT";
			else return routeIdentifier;
		}
		#endregion

	}


	/// <summary>
	/// An implementation of the <see cref="Garvelix.Aviation.Managers.BufferedOptions"/> base class for recording 
	/// options pertaining to the generation of flight plans/global auto plans, e.g. LifeJackets, PilotName, etc.
	/// </summary>
	public class FlightPlanGenerationOptions : BufferedOptions {

		#region Private data members
		/// <summary>
		/// The VFR and VRP flags start true and the GAR flag starts false for a new options object.
		/// </summary>
		private bool garAcknowleged;
		private bool useVfrOnFlightplans = true;
		private bool allowVrpsInFlightplans = true;

		private string pilotName = string.Empty;
		private string pilotTelephone = string.Empty;
		#endregion

		#region Constructors
		/// <summary>Creates a new instance an initialises the default settings.</summary>
		public FlightPlanGenerationOptions () {
			// Gives the colour auto-property an empty string rather than null before any defaults
			// are recorded.
			this.DinghiesColour = string.Empty;
		}
		#endregion

		#region Public properties
		/// <summary>Gets or sets whether VRPs are allowed to be used in flightplans</summary>
		public bool AllowVrpsInFlightplans {
			get { return this.allowVrpsInFlightplans; }
			set { this.allowVrpsInFlightplans = value; }
		}

		/// <summary>Gets or sets whether the user has acknowleged GAR guidance.</summary>
		public bool GarAcknowleged {
			get { return this.garAcknowleged; }
			set { this.garAcknowleged = value; }
		}
		/// <summary>Gets or sets a flag indicating whether VFR flight plans should be used in generated auto plans</summary>
		public bool UseVfrOnFlightplans {
			get { return this.useVfrOnFlightplans; }
			set { this.useVfrOnFlightplans = value; }
		}
		/// <summary>Gets or sets the Pilot's Name used in auto generated plans.  Max Length 24 characters.</summary>
		public string PilotName {
			get { return this.pilotName; }
			set {
				// The value is trimmed before the comparison, so a value that differs only by
				// surrounding whitespace raises no change notification; value must not be null,
				// since Trim is called on it.
				value = value.Trim();
				if (value != this.pilotName) {
					// Truncation happens after the comparison, so a longer value whose first 24
					// characters equal the stored name is still reassigned and notified.
					if (value.Length > 24) value = value.Substring(0, 24);
					this.pilotName = value;
					this.NotifyPropertyChanged();
				}
			}
		}
		/// <summary>Gets or sets the Pilot's Phone used in auto plans. Max Length 24 characters.</summary>
		public string PilotTelephone {
			get { return this.pilotTelephone; }
			set {
				// Unlike PilotName, the raw value is compared before trimming, so "123 " against a
				// stored "123" passes the check and notifies even though the stored text ends up
				// the same.
				if (value != this.PilotTelephone) {
					value = value.Trim();
					if (value.Length > 24) value = value.Substring(0, 24);
					this.pilotTelephone = value;
					this.NotifyPropertyChanged();
				}
			}
		}
		/// <summary>Records the equipment values of the given flight plan as the defaults.
		/// </summary>
		/// <param name="fp">The flight plan to copy the defaults from.  Object must not be null.</param>
		public void RecordDefaults(FlightPlan fp) {
			// Copies sixteen equipment values from the plan's survival, life jacket, emergency
			// radio and dinghy groups; the plan and each of those groups must be non-null, and
			// these auto-properties raise no change notification.
			this.SurvivalEquipmentDesert = fp.SurvivalEquipment.Desert;
			this.SurvivalEquipmentJungle = fp.SurvivalEquipment.Jungle;
			this.SurvivalEquipmentMaritime = fp.SurvivalEquipment.Maritime;
			this.SurvivalEquipmentPolar = fp.SurvivalEquipment.Polar;
			this.LifeJacketsGeneral = fp.LifeJackets.General;
			this.LifeJacketsFluorescent = fp.LifeJackets.Fluorescent;
			this.LifeJacketsLight = fp.LifeJackets.Light;
			this.LifeJacketsUhf = fp.LifeJackets.Uhf;
			this.LifeJacketsVhf = fp.LifeJackets.Vhf;
			this.EmergencyRadioElba = fp.EmergencyRadio.Elba;
			this.EmergencyRadioUhf = fp.EmergencyRadio.Uhf;
			this.EmergencyRadioVhf = fp.EmergencyRadio.Vhf;
			this.DinghiesNumber = fp.Dinghies.Number;
			this.DinghiesCapacity = fp.Dinghies.Capacity;
			this.DinghiesColour = fp.Dinghies.Colour;
			this.DinghiesCover = fp.Dinghies.Cover;
		}
		#endregion
		#region Properties that map onto FlightPlanEquipment for default planning fields
		/// <summary>
		/// Plain auto-properties with no notification, filled by RecordDefaults and read as
		/// defaults for planning fields.
		/// </summary>
		public bool EmergencyRadioUhf { get; set; }

		public bool EmergencyRadioVhf { get; set; }

		public bool EmergencyRadioElba { get; set; }

		public bool LifeJacketsGeneral { get; set; }

		public bool LifeJacketsLight { get; set; }

		public bool LifeJacketsFluorescent { get; set; }

		public bool LifeJacketsUhf { get; set; }

		public bool LifeJacketsVhf { get; set; }

		public bool SurvivalEquipmentPolar { get; set; }

		public bool SurvivalEquipmentDesert { get; set; }

		public bool SurvivalEquipmentMaritime { get; set; }

		public bool SurvivalEquipmentJungle { get; set; }

		public int DinghiesNumber { get; set; }

		public int DinghiesCapacity { get; set; }

		public bool DinghiesCover { get; set; }

		public string DinghiesColour { get; set; }
		#endregion
	}

	/// <summary>
	/// Stateless parser that works only through the DataManager passed in; lookups and airway
	/// routing come from its managers.
	/// </summary>
	internal static class FlightPlanImporter {

		/// <summary>Returns the legs implied by a route.</summary>
		public static RhumbLineLeg[] ParseFlightPlan(
			string input,
			DataManager dataManager,
			EarthPosition takeoffPosition,
			EarthPosition landingPosition,
			FlightPlanParseParameters parameters,
			out int minimumAltitude,
			out string errors,
			out string warnings) {

			WaypointManager wm = dataManager.WaypointManager;

			List<RhumbLineLeg> legs = new List<RhumbLineLeg>();

			minimumAltitude = 0;
			errors = string.Empty;
			// Errors stay empty and warnings stay null unless something is reported; any error is
			// paired with a null return value.
			warnings = null;

			/* Pull apart the elements of the route */
			string filed = input.ToUpper(System.Globalization.CultureInfo.InvariantCulture).Replace("\n", " ").Replace("\r", " ");
			// Splitting on single spaces leaves empty entries wherever spaces repeat, for example
			// after a newline has been replaced.
			List<string> tokenList = new List<string>(filed.Split(' '));

			/* Remove the blanks; remove them backwards */
			for (int i = tokenList.Count - 1; i >= 0; i--) {
				// Walking from the end keeps RemoveAt from shifting entries that have not been
				// checked yet.
				if (tokenList[i].Length == 0) tokenList.RemoveAt(i);
			}
			string[] tokens = tokenList.ToArray();

			/* Step through the route, figuring out each waypoint in turn */
			EarthPosition lastPosition = takeoffPosition;
			// The vertical position starts at sea level and is only changed by a speed/level
			// suffix, which is read after that token's leg is added, so it affects the following
			// legs.
			VerticalPosition vp = VerticalPosition.SeaLevel;
			string routeName = null;

			foreach (string tokenWithSpeedLevel in tokens) {
				string token = tokenWithSpeedLevel;
				string sl = string.Empty;
				// A token such as "ABC/N0120A045" splits into "ABC" and "N0120A045"; without a
				// slash the suffix stays empty.
				if (tokenWithSpeedLevel.IndexOf('/') != -1) {
					token = tokenWithSpeedLevel.Substring(0, tokenWithSpeedLevel.IndexOf('/'));
					sl = tokenWithSpeedLevel.Substring(tokenWithSpeedLevel.IndexOf('/') + 1);
				}

				if (token.Length == 0) continue;
				// These words add no leg; a DCT between two points leads to a direct leg because
				// no airway name is pending.
				if (token == "DCT" || token == "VFR" || token == "IFR") continue;

				EarthPosition position = EarthPosition.Unknown;

				/* Skip FCG's special form of waypoint for VRPs */
				if (position == EarthPosition.Unknown) {
					// Tokens like "ABC1D" are dropped entirely, producing no leg and leaving the
					// previous position unchanged.
					if (System.Text.RegularExpressions.Regex.IsMatch(token, @"^[A-Z]{3,5}[0-9][A-Z]$")) {
						continue;
					}
				}

				/* Try to match FCG's special form of wayoint for named things */
				if (position == EarthPosition.Unknown) {
					// Three or five letters followed by five or six digits: the letters name the
					// reference point, then three digits of radial and the rest as distance.
					if (System.Text.RegularExpressions.Regex.IsMatch(token, @"^(([A-Z]{3})|([A-Z]{5}))([0-9]{5,6})$")) {

						// A letter at index 3 means the five-letter form, e.g. "ABCDE090010" gives
						// identifier ABCDE, radial 090, distance 010.
						if (Char.IsLetter(token, 3)) {
							List<Waypoint> results = new List<Waypoint>(wm.SearchByIdentifier(token.Substring(0, 5)));
							if (results.Count == 0) {
								errors = string.Format(LanguageStrings.NoticeWaypointNotFound, token.Substring(0, 5));
								return null;
							}
							// Among several matches, the one nearest the previous position is used
							// as the reference.
							results.Sort(
								delegate(Waypoint s1, Waypoint s2) {
									return GreatCircle.CalculateDistance(lastPosition, s1.Position).CompareTo(
										GreatCircle.CalculateDistance(lastPosition, s2.Position));
								}
							);
							int magneticRadial = int.Parse(token.Substring(5, 3));
							int distance = int.Parse(token.Substring(8));
							// This form uses the radial as written, while the three-letter VOR
							// form adds magnetic declination in FindVorRadialWaypoint.
							position = GreatCircle.CalculatePosition(results[0].Position, magneticRadial, distance);
						}
						else {
							// Three-letter references resolve only to VORs, e.g. "XYZ09015" gives
							// VOR XYZ, radial 090, distance 15.
							List<RadioAid> results = TrimRadioAidResultsToVors(wm.RadioAidManager.Find(token.Substring(0, 3)));
							if (results.Count == 0) {
								errors = string.Format(LanguageStrings.NoticeWaypointNotFound, token.Substring(0, 3));
								return null;
							}
							results.Sort(
								delegate(RadioAid s1, RadioAid s2) {
									return GreatCircle.CalculateDistance(lastPosition, s1.Position).CompareTo(
										GreatCircle.CalculateDistance(lastPosition, s2.Position));
								}
							);
							int magneticRadial = int.Parse(token.Substring(3, 3));
							int distance = int.Parse(token.Substring(6));
							position = FindVorRadialWaypoint(results[0], magneticRadial, distance);
						}
					}
				}

				/* Try lat/long etc */
				if (position == EarthPosition.Unknown) {
					if (System.Text.RegularExpressions.Regex.IsMatch(token, @"^([0-9]{4})(N|S)([0-9]{5})(W|E)$")) {
						// "5130N00012W" gives latitude 51 + 30/60 = 51.5 and longitude -(0 +
						// 12/60) = -0.2; note the constructor takes longitude first.
						double lat = int.Parse(token.Substring(0, 2), System.Globalization.CultureInfo.InvariantCulture);
						lat += (int.Parse(token.Substring(2, 2), System.Globalization.CultureInfo.InvariantCulture) / 60.0);
						if (token[4] == 'S') lat = -lat;
						double lng = int.Parse(token.Substring(5, 3), System.Globalization.CultureInfo.InvariantCulture);
						lng += (int.Parse(token.Substring(8, 2), System.Globalization.CultureInfo.InvariantCulture) / 60.0);
						if (token[10] == 'W') lng = -lng;
						position = new EarthPosition(lng, lat);
					}
				}



				/* Loop up waypoint name by ident*/
				if (position == EarthPosition.Unknown) {
					// The plain identifier lookup runs last, after every coded form has failed to
					// give a position.
					List<Waypoint> results = new List<Waypoint>(wm.SearchByIdentifier(token));
					for (int i = results.Count - 1; i >= 0; i--) {

						// Backward removal drops collocated VOR/DME records, airfield reporting
						// points, aerodromes whose local identifier equals the token, and glider
						// turning points unless the parameters allow them.
						if (results[i] is RadioAid &&
							((RadioAid)results[i]).Type == RadioAidType.VordmeCollocated) {
							results.RemoveAt(i);
						} else if (results[i] is VisualReportingPoint &&
							((VisualReportingPoint)results[i]).Type == ReportingPointType.Airfield) {
							results.RemoveAt(i);
						} else if (results[i] is Aerodrome &&
							((Aerodrome)results[i]).LocalIdentifier == token) {
							results.RemoveAt(i);
						} else if (
							results[i] is VisualReportingPoint &&
							((VisualReportingPoint)results[i]).Type == ReportingPointType.GliderTurningPoint &&
							parameters.AllowGliderTurnpoints == false) {
							results.RemoveAt(i);
						}
					}

					if (results.Count == 0) {
						// A token with no waypoint match is tried as an airway, and if that fails,
						// again without a leading U, so "UL9" also tries "L9".
						List<Airway> routeResults = new List<Airway>(dataManager.AirwayManager.FindAirways(token));
						if (routeResults.Count == 0 && token.StartsWith("U")) {
							routeResults.AddRange(dataManager.AirwayManager.FindAirways(token.Substring(1)));
						}

						if (routeResults.Count == 0) {
							errors = string.Format(LanguageStrings.NoticeWaypointNotFound, token);
							return null;
						}
						// The airway name is remembered and no leg is added yet; if another airway
						// token follows before any position, it replaces this one.
						routeName = token;
						continue;
					}
					
					if (results.Count > 1) {
						// PickWaypoint may sort the results list in place, which is harmless here
						// as the list is local.
						position = PickWaypoint(results, lastPosition).Position;
					}
					else {
						position = results[0].Position;
					}
				}

				/* Validate */
				if (!EarthPosition.IsValid(position)) {
					// This throws instead of setting errors, unlike the lookup failures above.
					throw new Exception("No valid waypoint position for token " + token + " in flightplan " + filed);
				}

				/* Add a route from last to here */
				if (routeName != null) {
					int localMin;
					AirwaysRoutingUtilities utilities = new AirwaysRoutingUtilities(dataManager.AirwayManager, dataManager.WaypointManager, routeName);
					// Success raises minimumAltitude to the highest minimum seen on any airway; a
					// join or leave failure instead adds a warning and a direct leg.
					AirwaysRoutingResult result = utilities.AppendAirwaysRoute(
						legs, lastPosition, position, vp, out localMin);
					if (result == AirwaysRoutingResult.FailedToJoin ||
						result == AirwaysRoutingResult.FailedToLeave) {
						string failMessage = result == AirwaysRoutingResult.FailedToJoin ?
							LanguageStrings.NoticeFailedToJoinAirway :
							LanguageStrings.NoticeFailedToLeaveAirway;
						failMessage = string.Format(failMessage, routeName,
							dataManager.WaypointManager.GetPositionName(lastPosition),
							dataManager.WaypointManager.GetPositionName(position));
						AppendWarning(ref warnings, failMessage);
						AppendDirectRoute(legs, lastPosition, position, vp);
					}
					else {
						minimumAltitude = Math.Max(minimumAltitude, localMin);
					}

					routeName = null;
				}
				else {
					// Only direct legs are checked for a zero-length hop; the airway branch above
					// has no such check.
					if (GreatCircle.CalculateDistance(lastPosition, position) < 0.01) {
						errors = "Cannot route from one waypoint to the same waypoint (" + token + ").";
						return null;
					}
					AppendDirectRoute(legs, lastPosition, position, vp);
				}

				// Updated after the leg is added, so the nearest-match sorts for the next token
				// measure from this point.
				lastPosition = position;

				/* Pick up any speed/level change */
				if (System.Text.RegularExpressions.Regex.IsMatch(sl, @"^(N)([0-9]{4})(A|F)([0-9]{3})$")) {
					double speed = double.Parse(sl.Substring(1, 4));
					int level = int.Parse(sl.Substring(6, 3));
					if (sl[5] == 'A') {
						vp = VerticalPosition.Altitude(level * 100);
					}
					else {
						vp = VerticalPosition.FlightLevel(level);
					}
				}
			}

			// Closes the route at the landing position, using any airway name still pending, with
			// the same fallback and minimum-altitude rules as inside the loop.
			if (routeName != null) {
				int localMin;
				AirwaysRoutingUtilities utilities = new AirwaysRoutingUtilities(dataManager.AirwayManager, dataManager.WaypointManager, routeName);
				AirwaysRoutingResult result = utilities.AppendAirwaysRoute(
					legs, lastPosition, landingPosition, vp, out localMin);
				if (result == AirwaysRoutingResult.FailedToJoin ||
						result == AirwaysRoutingResult.FailedToLeave) {
					string failMessage = result == AirwaysRoutingResult.FailedToJoin ?
						LanguageStrings.NoticeFailedToJoinAirway :
						LanguageStrings.NoticeFailedToLeaveAirway;
					failMessage = string.Format(failMessage, routeName,
						dataManager.WaypointManager.GetPositionName(lastPosition),
						dataManager.WaypointManager.GetPositionName(landingPosition));
					AppendWarning(ref warnings, failMessage);
					AppendDirectRoute(legs, lastPosition, landingPosition, vp);
				}
				else {
					minimumAltitude = Math.Max(minimumAltitude, localMin);
				}
				routeName = null;
			}
			else {
				if (GreatCircle.CalculateDistance(lastPosition, landingPosition) < 0.01) {
					errors = "Cannot route from one waypoint to the same waypoint.";
					return null;
				}
				AppendDirectRoute(legs, lastPosition, landingPosition, vp);
			}

			return legs.ToArray();
		}

		/// <summary>Pick the best waypoint from a set of choices.</summary>
		/// <remarks>
		/// Assumes we're routing to somewhere where finding a VOR is good, if there is a VOR.
		/// </remarks>
		private static Waypoint PickWaypoint(List<Waypoint> results, EarthPosition lastPosition) {
			/* There are special cases where Navigraphs create multiple results; find them and treat them */
			bool vor = false, vrp = false;
			// The vrp flag is set by NDB records, so the special case below needs one VOR and one
			// NDB.
			foreach (Waypoint waypoint in results) {
				RadioAid radioAid = waypoint as RadioAid;
				if (radioAid != null) {
					if (radioAid.IsVor) {
						vor = true;
					}
					else if (radioAid.Type == RadioAidType.Ndb) {
						vrp = true;
					}
				}
			}

			// With exactly two results and both flags set, both entries are RadioAids, so the
			// casts succeed; the pair must also be under 10 nm apart for the VOR to win.
			if (vrp && vor && results.Count == 2
				&& GreatCircle.CalculateDistance(results[0].Position, results[1].Position) < 10.0 /* nm */) {
				/* This is the special case. Return the VOR. */
				if (((RadioAid)results[0]).IsVor) return results[0];
				else return results[1];
			}

			/* Otherwise just pick */
			results.Sort(
				delegate(Waypoint s1, Waypoint s2) {
					return GreatCircle.CalculateDistance(lastPosition, s1.Position).CompareTo(
						GreatCircle.CalculateDistance(lastPosition, s2.Position));
				}
				);

			// Otherwise the match nearest the previous position is returned, after sorting the
			// caller's list.
			return results[0];
		}

		/// <summary>
		/// Joins messages with a full stop and a space, so "A" followed by "B" gives "A. B", and
		/// "A." followed by "B" gives "A. B" too.
		/// </summary>
		private static void AppendWarning(ref string warnings, string w) {
			if (warnings == null) warnings = string.Empty;
			if (warnings.Length != 0) {
				if (!warnings.EndsWith(".")) warnings += ".";
				warnings += " ";
			}
			warnings += w;
		}

		/// <summary>Utility method for creating a direct route towards a point</summary>
		private static void AppendDirectRoute(List<RhumbLineLeg> legs, EarthPosition lastPosition, EarthPosition waypointPosition, VerticalPosition verticalPosition) {
			// Each leg is built only from the destination as a simple turning point and the
			// vertical position in force.
			legs.Add(new RhumbLineLeg(
				new Turningpoint(waypointPosition, ResolvedWaypointType.Simple),
				verticalPosition
				));
		}

		/// <summary>
		/// Keeps only radio aids whose IsVor is true, in their original order; an empty input gives
		/// an empty list.
		/// </summary>
		private static List<RadioAid> TrimRadioAidResultsToVors(IList<RadioAid> results) {
			List<RadioAid> r = new List<RadioAid>();
			foreach (RadioAid w in results) {
				if (w.IsVor) {
					r.Add(w);
				}
			}
			return r;
		}

		private static EarthPosition FindVorRadialWaypoint(RadioAid radioAid, int radial, int distance) {
			// Adds the aid's magnetic declination to the radial before projecting the distance
			// from the aid's position.
			return GreatCircle.CalculatePosition(radioAid.Position, radial + radioAid.MagneticDeclination, distance);
		}
	}

	/// <summary>
	/// Options that change how ParseFlightPlan filters identifier matches; glider turning points
	/// are filtered out unless this is set.
	/// </summary>
	internal class FlightPlanParseParameters {

		public bool AllowGliderTurnpoints {
			get;
			set;
		}
	}
}
