/*
 * Turns the navigation state into NMEA 0183 text sentences and writes them as ASCII bytes to an
 * autopilot over an IDeviceTransport. Each Heartbeat first works out one steering leg and target
 * position, then builds and sends every sentence type enabled in the AutopilotMessages setting.
 * Every sentence for that tick uses the same leg and target. The steering choice can switch early
 * to the next route leg before a turn, and AutopilotState keeps that switch between heartbeats.
 * The route is sent over many heartbeats: one burst of GPRTE sentences, then one GPWPL per call.
 * Any journey or course change drops the pending route transfer so it starts again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.PelroZo.IO.Devices.Transport;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.Planning;

namespace Garvelix.PelroZo.IO.Devices
{
	class Autopilot : ITransportObject
	{
		#region Constants

		/// <summary>
		/// Upper limit on a GPRTE sentence's length, used when splitting the waypoint list across
		/// several sentences.
		/// </summary>
		private const int GPRTE_MAX_SENTENCE_LENGTH = 80;
		/// <summary>
		/// Multiplier from knots to km/h, used for the K speed field of GPVTG.
		/// </summary>
		private const double KNOT_TO_KM_IN_H = 1.852;
		/// <summary>
		/// Multiplier from feet to metres; GPGGA reports NavigationData.Altitude in metres.
		/// </summary>
		private const double FEET_TO_METERS = 0.3048;
		private const double DEG_TO_RAD = 0.01745329238474369;
		/// <summary>
		/// Lowest Speed at which an early switch to the next leg is considered, in the same unit as
		/// NavigationData.Speed.
		/// </summary>
		private const float TRANSITION_MINIMUM_SPEED = 30f;
		/// <summary>
		/// An early switch is only considered while the absolute cross-track error is below this
		/// value.
		/// </summary>
		private const double TRANSITION_MAXIMUM_XTE = 2;
		/// <summary>
		/// Assumed turn rate used to estimate how long a turn onto the next leg takes.
		/// </summary>
		private const double TRANSITION_TURN_RATE_IN_DEGREES_PER_SECOND = 3;
		/// <summary>
		/// Seconds added to the turn time when the turn is 20 degrees or more.
		/// </summary>
		private const double TRANSITION_PREPARATION_SECONDS = 4;
		/// <summary>
		/// Margin added to the distance from the leg end when the snap-out radius of a transition
		/// is computed.
		/// </summary>
		private const double TRANSITION_EXTRA_SNAP_OUT_RADIUS = 0.01;
		#endregion

		#region Construction

		/// <summary>
		/// Keeps the transport, services and message selection, and subscribes to journey and
		/// course changes so a route transfer in progress can be dropped. The AutopilotState starts
		/// with no transition.
		/// </summary>
		public Autopilot(IDeviceTransport transport, NavigationServices navigationServices, AutopilotMessages autopilotMessages)
		{
			this.transport = transport;
			this.navigationServices = navigationServices;
			this.autopilotMessages = autopilotMessages;
			// Both events go to the same handler, so either change makes SendRoute rebuild its
			// waypoint list on its next call.
			this.navigationServices.Trip.SelectedJourneyChanged += OnCourseOrRouteChanged;
			this.navigationServices.CourseGuard.CourseChanged += OnCourseOrRouteChanged;
			this.state = new AutopilotState();
		}
		#endregion

		#region Public methods

		/// <summary>
		/// Called once per tick. It does nothing while the transport is disconnected or
		/// SendAutopilotData is false. Otherwise it sends each enabled sentence in a fixed order,
		/// ending with the route step.
		/// </summary>
		public void Heartbeat()
		{
			if (!Transport.IsConnected || !SendAutopilotData)
				return;

			RhumbLineLeg course;
			EarthPosition targetPosition;
			// This is done once per heartbeat because it can start or end a transition in
			// this.state. Every sentence below then shares the resulting course and target.
			GetCourseAndTargetPosition(this.navigationServices.NavigationData, this.navigationServices.CourseGuard, this.state, out course, out targetPosition);

			// Stays NaN unless both a valid position and an altitude are known. A NaN declination
			// leaves the magnetic fields of GPVTG, GPBOD and GPBWC empty, and makes GPAPB report
			// true bearings instead.
			float declination = float.NaN;

			if (EarthPosition.IsValid(this.navigationServices.NavigationData.Position) && !float.IsNaN(this.navigationServices.NavigationData.Altitude))
			{
				MagneticDeclinationWarning warning;
				declination = this.navigationServices.DataManager.MagneticDeclination.CalculateDeclination(DateTime.UtcNow, this.navigationServices.NavigationData.Position.LatitudeInDegrees, this.navigationServices.NavigationData.Position.LongitudeInDegrees, this.navigationServices.NavigationData.Altitude, out warning);
			}

			// Auto turns on every sentence type. Otherwise each type is sent only when its flag
			// bit is set in autopilotMessages.
			if (this.autopilotMessages == AutopilotMessages.Auto || (this.autopilotMessages & AutopilotMessages.Gprmc) == AutopilotMessages.Gprmc)
			{
				SendSentence(GenerateGprmc(this.navigationServices.NavigationData));
			}

			if (this.autopilotMessages == AutopilotMessages.Auto || (this.autopilotMessages & AutopilotMessages.Gprmb) == AutopilotMessages.Gprmb)
			{
				SendSentence(GenerateGprmb(this.navigationServices.NavigationData, course, targetPosition, this.navigationServices.DataManager.WaypointManager));
			}

			if (this.autopilotMessages == AutopilotMessages.Auto || (this.autopilotMessages & AutopilotMessages.Gpgga) == AutopilotMessages.Gpgga)
			{
				SendSentence(GenerateGpgga(this.navigationServices.NavigationData));
			}

			if (this.autopilotMessages == AutopilotMessages.Auto || (this.autopilotMessages & AutopilotMessages.Gpgsa) == AutopilotMessages.Gpgsa)
			{
				SendSentence(GenerateGpgsa(this.navigationServices.NavigationData));
			}

			if (this.autopilotMessages == AutopilotMessages.Auto || (this.autopilotMessages & AutopilotMessages.Gpgll) == AutopilotMessages.Gpgll)
			{
				SendSentence(GenerateGpgll(this.navigationServices.NavigationData));
			}

			if (this.autopilotMessages == AutopilotMessages.Auto || (this.autopilotMessages & AutopilotMessages.Gpbod) == AutopilotMessages.Gpbod)
			{
				SendSentence(GenerateGpbod(this.navigationServices.NavigationData, course, targetPosition, this.navigationServices.DataManager.WaypointManager, declination));
			}

			if (this.autopilotMessages == AutopilotMessages.Auto || (this.autopilotMessages & AutopilotMessages.Gpbwc) == AutopilotMessages.Gpbwc)
			{
				SendSentence(GenerateGpbwc(this.navigationServices.NavigationData, course, targetPosition, this.navigationServices.DataManager.WaypointManager, declination));
			}

			if (this.autopilotMessages == AutopilotMessages.Auto || (this.autopilotMessages & AutopilotMessages.Gpvtg) == AutopilotMessages.Gpvtg)
			{
				SendSentence(GenerateGpvtg(this.navigationServices.NavigationData, declination));
			}

			if (this.autopilotMessages == AutopilotMessages.Auto || (this.autopilotMessages & AutopilotMessages.Gpxte) == AutopilotMessages.Gpxte)
			{
				SendSentence(GenerateGpxte(this.navigationServices.NavigationData, course, targetPosition));
			}

			if (this.autopilotMessages == AutopilotMessages.Auto || (this.autopilotMessages & AutopilotMessages.Gpapb) == AutopilotMessages.Gpapb)
			{
				SendSentence(GenerateGpapb(this.navigationServices.NavigationData, course, targetPosition, this.navigationServices.DataManager.WaypointManager, declination));
			}

			if (this.autopilotMessages == AutopilotMessages.Auto || (this.autopilotMessages & AutopilotMessages.GprteGpwpl) == AutopilotMessages.GprteGpwpl)
			{
				// Sends either the whole GPRTE list or a single GPWPL per heartbeat, depending on
				// how far the current route transfer has got.
				SendRoute();
			}
		}
		#endregion

		#region Private methods

		/// <summary>
		/// Throws away the route transfer in progress. The next SendRoute builds a new one and
		/// begins again with GPRTE.
		/// </summary>
		private void OnCourseOrRouteChanged(object sender, EventArgs e)
		{
			this.currentRouteTransfer = null;
		}

		/// <summary>
		/// Works as a small cycle driven by NextWaypointIndex. At -1 it sends all GPRTE sentences
		/// and moves to 0. At 0 or above it sends one GPWPL for that waypoint and advances. After
		/// the last waypoint it returns to -1, so the route repeats for as long as heartbeats
		/// continue.
		/// </summary>
		private void SendRoute()
		{
			// Sends nothing without legs or an active course. An existing transfer is kept for the
			// next call.
			if (this.navigationServices.Trip.SelectedJourney.Legs.Count == 0 || this.navigationServices.CourseGuard.Course == null)
				return;

			if (this.currentRouteTransfer == null)
				this.currentRouteTransfer = CreateRouteToTransfer(this.navigationServices.DataManager.WaypointManager, this.navigationServices.Trip.SelectedJourney, this.navigationServices.CourseGuard.Course);

			// -1 means the GPRTE list is due. The first call after the transfer is created always
			// lands here.
			if (this.currentRouteTransfer.NextWaypointIndex == -1)
			{
				List<string> waypointStrings = new List<string>();
				StringBuilder currentLine = new StringBuilder();

				// Construct the list of waypoints that will be transmitted.
				for (int i = 0; i < this.currentRouteTransfer.Waypoints.Length; i++)
				{
					var waypoint = this.currentRouteTransfer.Waypoints[i];

					// Register this waypoint on the current or a new line.
					if (currentLine.Length + 20 + waypoint.Identifier.Length >= GPRTE_MAX_SENTENCE_LENGTH)
					{
						waypointStrings.Add(currentLine.ToString());
						currentLine.Clear();
					}

					if (currentLine.Length != 0)
						currentLine.Append(",");

					currentLine.Append(waypoint.Identifier);
				}
				// Adds the last partial line. With no waypoints nothing is added and no GPRTE is
				// sent.
				if (currentLine.Length != 0)
					waypointStrings.Add(currentLine.ToString());

				for (int i = 0; i < waypointStrings.Count; i++)
				{
					// Each GPRTE carries the total sentence count, its own 1-based number, the
					// fixed type "c" and route number 0, then the comma-separated identifiers.
					string rteMessage = "$GPRTE," + waypointStrings.Count.ToString(CultureInfo.InvariantCulture) + "," + (i + 1).ToString(CultureInfo.InvariantCulture) + ",c,0," + waypointStrings[i];
					SendSentence(rteMessage);
				}

				// The GPWPL sentences start from the first waypoint on the next heartbeat.
				this.currentRouteTransfer.NextWaypointIndex = 0;
				return;
			}

			// Sends the position of one waypoint, named the same as in the GPRTE list, so the
			// autopilot can resolve the identifiers.
			AutopilotRouteWaypoint currentWaypoint = this.currentRouteTransfer.Waypoints[this.currentRouteTransfer.NextWaypointIndex];

			string latDir, lat, lonDir, lon;
			FormatGpsPosition(currentWaypoint.Position, out latDir, out lat, out lonDir, out lon);
			string wplMessage = "$GPWPL," + lat + "," + latDir + "," + lon + "," + lonDir + "," + currentWaypoint.Identifier;
			SendSentence(wplMessage);
			
			this.currentRouteTransfer.NextWaypointIndex++;

			// Wraps to -1 after the last waypoint, so the next call sends the GPRTE list again.
			if (this.currentRouteTransfer.NextWaypointIndex >= this.currentRouteTransfer.Waypoints.Length)
				this.currentRouteTransfer.NextWaypointIndex = -1;
		}
		#endregion

		#region Private static methods

		/// <summary>
		/// Builds the waypoint list from the current leg onward: the start of that leg, then the
		/// finish of it and of every later leg. Example: legs A-B, B-C, C-D with current leg B-C
		/// gives B, C, D. If the current leg is not in the journey, it starts from the first leg.
		/// The transfer begins with NextWaypointIndex -1.
		/// </summary>
		private static AutopilotRouteTransfer CreateRouteToTransfer(WaypointManager waypointManager, Journey journey, RhumbLineLeg currentLeg)
		{
			int firstLegIndex = journey.Legs.IndexOf(currentLeg);
			if (firstLegIndex == -1)
				firstLegIndex = 0;

			List<AutopilotRouteWaypoint> waypoints = new List<AutopilotRouteWaypoint>();

			// Counter shared by reference across the whole list, so positions without an
			// identifier get the names 001, 002 and so on in route order.
			int unnamedSeed = 1;

			waypoints.Add(CreateRouteWaypoint(waypointManager, journey.Legs[firstLegIndex].Start.Position, ref unnamedSeed));

			for (int legIndex = firstLegIndex; legIndex < journey.Legs.Count; legIndex++)
				waypoints.Add(CreateRouteWaypoint(waypointManager, journey.Legs[legIndex].Finish.Position, ref unnamedSeed));

			return new AutopilotRouteTransfer
			{
				Waypoints = waypoints.ToArray(),
				NextWaypointIndex = -1
			};
		}

		/// <summary>
		/// Uses the identifier of the waypoint that WaypointManager resolves or finds close to the
		/// position. It does not fall back to the waypoint's Name and is not sanitised. With no
		/// usable identifier it takes the next three-digit number and advances the seed, e.g. seed
		/// 7 gives "007" and leaves 8.
		/// </summary>
		private static AutopilotRouteWaypoint CreateRouteWaypoint(WaypointManager waypointManager, EarthPosition position, ref int unnamedSeed)
		{
			Waypoint closeWaypoint = waypointManager.ResolveOrFindCloseWaypoint(position);

			if (closeWaypoint != null && closeWaypoint.Identifier.Length != 0)
				return new AutopilotRouteWaypoint(closeWaypoint.Identifier, position);

			string name = unnamedSeed.ToString("000", CultureInfo.InvariantCulture);
			unnamedSeed++;

			return new AutopilotRouteWaypoint(name, position);
		}

		/// <summary>
		/// Does nothing when disconnected. NmeaDevice.WrapSentence turns the body into the form
		/// that is sent, and the result is encoded as ASCII before being handed to the transport.
		/// </summary>
		private void SendSentence(string sentenceWithoutChecksum)
		{
			if (!Transport.IsConnected)
				return;

			string sentence = NmeaDevice.WrapSentence(sentenceWithoutChecksum);

			// We assume that NMEA sentences are ASCII; we are within our rights to assume that
			// the firmware cannot cope with being asked to be multi-lingual.
			var bytes = Encoding.ASCII.GetBytes(sentence);

			Transport.SendBytes(bytes, 0, bytes.Length);
		}
		#endregion

		#region Public static sentence generation methods

		// $GPXTE,A,A,0.67,L,N*6F
		// $GPXTE,A,A,,R,N*64
		// $GPXTE,V,V,0.00,R,N*6F
		public static string GenerateGpxte(NavigationData navigationData, RhumbLineLeg course, EarthPosition targetPosition)
		{
			// A means the current position is valid and V means it is not. The remaining fields
			// stay empty without a course or a valid position.
			string valid = EarthPosition.IsValid(navigationData.Position) ? "A" : "V";
			string snapType = "A";
			string errorAmount = string.Empty;
			string lorR = string.Empty;
			string unit = string.Empty;

			if (course != null && EarthPosition.IsValid(navigationData.Position))
			{
				// A negative error is reported as R and any other value as L. The size is capped
				// at 9.99 so it fits the f2 field. Example: -0.673 becomes "0.67" with "R"; 12.4
				// becomes "9.99" with "L".
				double xte = GreatCircle.CalculateCrossTrackError(course.Start.Position, course.Finish.Position, navigationData.Position);
				lorR = (xte < 0) ? "R" : "L";
				xte = Math.Min(Math.Abs(xte), 9.99);
				errorAmount = xte.ToString("f2", CultureInfo.InvariantCulture);
				unit = "N";
			}

			return String.Join(",", new string[] { "$GPXTE", valid, snapType, errorAmount, lorR, unit });
		}

		// $GPVTG,082.4,T,067.0,M,029.5,N,054.7,K*5F
		public static string GenerateGpvtg(NavigationData navigationData, float declination)
		{
			string courseT = string.Empty;
			string courseTLit = string.Empty;
			string courseM = string.Empty;
			string courseMLit = string.Empty;

			// Empty track and speed fields are written as empty strings, so the sentence always
			// has the same number of commas.
			if (!float.IsNaN(navigationData.Track))
			{
				courseT = navigationData.Track.ToString("f1", CultureInfo.InvariantCulture);
				courseTLit = "T";

				if (!float.IsNaN(declination))
				{
					// Magnetic course is true track minus declination. Example: track 82.4 with
					// declination 15.4 gives 67.0. The value is not normalised, so a result below
					// 0 is sent as it is.
					courseM = (navigationData.Track - declination).ToString("f1", CultureInfo.InvariantCulture);
					courseMLit = "M";
				}
			}

			string speedN = string.Empty;
			string speedNLit = string.Empty;
			string speedK = string.Empty;
			string speedKLit = string.Empty;

			if (!float.IsNaN(navigationData.Speed))
			{
				speedN = navigationData.Speed.ToString("f1", CultureInfo.InvariantCulture);
				speedNLit = "N";

				// Example: 10.0 knots times 1.852 is 18.52, formatted as "18.5".
				speedK = (navigationData.Speed * KNOT_TO_KM_IN_H).ToString("f1", CultureInfo.InvariantCulture);
				speedKLit = "K";
			}

			string mode = "A";

			return String.Join(",", new string[] { "$GPVTG", courseT, courseTLit, courseM, courseMLit, speedN, speedNLit, speedK, speedKLit, mode });
		}

		// $GPBWC,220517,5130.02,N,00046.53,W,213.8,T,218.0,M,0004.6,N,EGLM*21 
		// $GPBWC,220516,5130.02,N,00046.53,W,213.8,T,218.0,M,0004.6,N,EGLM*21
		// $GPBWC,092751,5321.68,N,00630.09,W,074.03,T,034.02,M,001.02,N,EGCN*29
		public static string GenerateGpbwc(NavigationData navigationData, RhumbLineLeg course, EarthPosition targetPosition, WaypointManager waypointManager, float declination)
		{
			// The time is taken from the system UTC clock, not from the navigation data.
			string sentenceTime = DateTime.UtcNow.ToString("HHmmss", CultureInfo.InvariantCulture);

			string sentenceLat, sentenceLon, sentenceLatHem, sentenceLonHem;
			// Empty strings when the target position is invalid.
			FormatGpsPosition(targetPosition, out sentenceLatHem, out sentenceLat, out sentenceLonHem, out sentenceLon);

			string heading = string.Empty;
			string headingLit = string.Empty;
			string headingMagn = string.Empty;
			string headingMagnLit = string.Empty;
			string distance = string.Empty;
			string distanceLit = string.Empty;
			string waypoint = string.Empty;

			// Bearing, distance and waypoint are filled only with a course, a valid position and a
			// known altitude. Otherwise those fields are empty while the time and target
			// coordinates are still sent.
			if (course != null && EarthPosition.IsValid(navigationData.Position) && !float.IsNaN(navigationData.Altitude))
			{
				double trueHeading = GreatCircle.CalculateHeading(navigationData.Position, targetPosition);
				heading = trueHeading.ToString("f1", CultureInfo.InvariantCulture);
				headingLit = "T";

				if (!float.IsNaN(declination))
				{
					double magnHeading = trueHeading - declination;
					headingMagn = magnHeading.ToString("f1", CultureInfo.InvariantCulture);
					headingMagnLit = "M";
				}

				distance = GreatCircle.CalculateDistance(navigationData.Position, targetPosition).ToString("f3", CultureInfo.InvariantCulture);
				distanceLit = "N";

				// Truncated to six characters, with DEST when no waypoint name can be found.
				waypoint = GetWaypointIdentifier(waypointManager, targetPosition, "DEST", 6);
			}

			return string.Join(",", new string[] {
				"$GPBWC", sentenceTime, sentenceLat, sentenceLatHem, sentenceLon, sentenceLonHem, heading, headingLit, headingMagn, headingMagnLit, distance, distanceLit, waypoint });
		}

		// $GPBOD,282.1,T,297.2,M* 

		// $GLBOD,242.0,T,246.7,M,W01,EGRH*09 
		public static string GenerateGpbod(NavigationData navigationData, RhumbLineLeg course, EarthPosition targetPosition, WaypointManager waypointManager, float declination)
		{
			// The bearing comes from the leg's own Track, not from the present position. The
			// magnetic value and waypoint names also need a valid position and altitude.
			string bearing = string.Empty;
			string bearingLit = string.Empty;
			string bearingMagn = string.Empty;
			string bearingMagnLit = string.Empty;
			string destWaypoint = string.Empty;
			string originWaypoint = string.Empty;

			if (course != null)
			{
				double trueDeparture = course.Track;
				bearing = trueDeparture.ToString("f1", CultureInfo.InvariantCulture);
				bearingLit = "T";

				if (EarthPosition.IsValid(navigationData.Position) && !float.IsNaN(navigationData.Altitude))
				{
					if (!float.IsNaN(declination))
					{
						bearingMagn = (course.Track - declination).ToString("f1", CultureInfo.InvariantCulture);
						bearingMagnLit = "M";
					}

					// Destination comes before origin in this sentence, and these names are not
					// truncated.
					destWaypoint = GetWaypointIdentifier(waypointManager, targetPosition, "DEST");
					originWaypoint = GetWaypointIdentifier(waypointManager, course.Start.Position, "ORIGIN");
				}
			}

			return string.Join(",", new string[] { "$GPBOD", bearing, bearingLit, bearingMagn, bearingMagnLit, destWaypoint, originWaypoint });
		}

		// $GPGLL,5130.02,N,00046.53,W,092751.00,A,A*5D
		// $GPGLL,5321.68,N,00630.09,W,074354,A,A*45
		public static string GenerateGpgll(NavigationData navigationData)
		{
			string sentenceLat, sentenceLon, sentenceLatHem, sentenceLonHem;
			FormatGpsPosition(navigationData.Position, out sentenceLatHem, out sentenceLat, out sentenceLonHem, out sentenceLon);

			string sentenceTime = DateTime.UtcNow.ToString("HHmmss", CultureInfo.InvariantCulture);

			// Unlike GPGGA, empty coordinates are still joined in, and the status field shows V
			// when the position is invalid.
			string valid = EarthPosition.IsValid(navigationData.Position) ? "A" : "V";

			string mode = "A";

			return string.Join(",", new string[] { "$GPGLL", sentenceLat, sentenceLatHem, sentenceLon, sentenceLonHem, sentenceTime, valid, mode });
		}

		// $GPGSA,A,3,04,05,,09,12,,,24,,,,,2.5,1.3,2.1*39
		public static string GenerateGpgsa(NavigationData navigationData)
		{
			// Fix mode is 1 without a valid position, 2 with a position but no altitude, and 3
			// with both. The DOP values are fixed at 1.1.
			string modeAC = "A";

			string mode123 = "1";
			if (EarthPosition.IsValid(navigationData.Position))
				mode123 = float.IsNaN(navigationData.Altitude) ? "2" : "3";

			string modeL = "1.1";
			string modeP = "1.1";
			string modeV = "1.1";

			// The literal holds 11 commas. Joined with its neighbours, it gives the 12 empty
			// satellite-ID fields between the fix mode and the DOP values.
			return string.Join(",", new string[] { "$GPGSA", modeAC, mode123, ",,,,,,,,,,,", modeL, modeP, modeV });
		}

		// $GPGGA,133211.00,5130.02,N,00046.53,W,1,08,1.0,18.1,M,1.1,M,,*59
		public static string GenerateGpgga(NavigationData navigationData)
		{
			string sentenceTime = DateTime.UtcNow.ToString("HHmmss", CultureInfo.InvariantCulture);
			string sentenceLat = string.Empty;
			string sentenceLatHemisphere = string.Empty;
			string sentenceLon = string.Empty;
			string sentenceLonHemisphere = string.Empty;

			// Splits the degrees-and-minutes string in the same way as FormatGpsPosition:
			// hemisphere at 0, latitude in 1..9, hemisphere at 11, longitude from 12.
			if (EarthPosition.IsValid(navigationData.Position))
			{
				string sentencePos = navigationData.Position.ToStringDm(CultureInfo.InvariantCulture, 4);
				sentenceLatHemisphere = sentencePos.Substring(0, 1);
				sentenceLat = sentencePos.Substring(1, 9);
				sentenceLonHemisphere = sentencePos.Substring(11, 1);
				sentenceLon = sentencePos.Substring(12);
			}

			// Fix quality, satellite count, HDOP and geoid height are fixed values, not measured
			// ones.
			string positionFixIndicator = "1";
			string satellitesUsed = "10";
			string hdop = "1.0";
			// Altitude is taken as feet and sent in metres. Example: 1000 ft gives "304.8". A NaN
			// altitude gives an empty field.
			string altitude = float.IsNaN(navigationData.Altitude) ? string.Empty : (navigationData.Altitude * FEET_TO_METERS).ToString("f1", CultureInfo.InvariantCulture);
			string altManit = "M";
			string heightOfGeoid = "1.1";
			string heightOfGeoidManit = "M";
			string timeSinceLastDgpsUpdate = string.Empty;
			string dgpsReferenceStationId = string.Empty;

			return string.Join(",", new string[] { "$GPGGA", sentenceTime, sentenceLat, sentenceLatHemisphere, sentenceLon, sentenceLonHemisphere, positionFixIndicator, satellitesUsed, hdop, altitude, altManit, heightOfGeoid, heightOfGeoidManit, timeSinceLastDgpsUpdate, dgpsReferenceStationId });
		}

		// $GPRMC,092751.00,A,5321.68,N,00630.09,W,0.07,231.63,130600,00.0,E,A*72
		public static string GenerateGprmc(NavigationData navigationData)
		{
			string sentenceTime = DateTime.UtcNow.ToString("HHmmss", CultureInfo.InvariantCulture);

			string sentenceValid = EarthPosition.IsValid(navigationData.Position) ? "A" : "V";

			string sentenceLat, sentenceLon, sentenceLatHemisphere, sentenceLonHemisphere;
			// The local names do not match what the outputs receive. sentenceLat gets the N/S
			// letter, sentenceLon the latitude digits, sentenceLatHemisphere the E/W letter and
			// sentenceLonHemisphere the longitude digits. Combined with the join order below, the
			// fields come out as latitude, N/S, longitude, E/W.
			FormatGpsPosition(navigationData.Position, out sentenceLat, out sentenceLon, out sentenceLatHemisphere, out sentenceLonHemisphere);

			string sentenceSpeed = float.IsNaN(navigationData.Speed) ? string.Empty : navigationData.Speed.ToString("f1", CultureInfo.InvariantCulture);
			string sentenceCourse = float.IsNaN(navigationData.Track) ? string.Empty : navigationData.Track.ToString("f1", CultureInfo.InvariantCulture);
			string sentenceDate = DateTime.UtcNow.ToString("ddMMyy", CultureInfo.InvariantCulture);
			// Magnetic variation is always sent as 0.0 E, whatever declination was computed.
			string sentenceMagnVar = "0.0";
			string sentenceMagnDir = "E";
			string modeIndicator = "A";

			return string.Join(",", new string[] {
				"$GPRMC", sentenceTime, sentenceValid, sentenceLon, sentenceLat, sentenceLonHemisphere, sentenceLatHemisphere, sentenceSpeed, sentenceCourse, sentenceDate, sentenceMagnVar, sentenceMagnDir, modeIndicator });
		}
		#endregion

		#region Public static methods

		/// <summary>
		/// Gives four empty strings for an invalid position. Otherwise it slices ToStringDm with
		/// four decimal places: one hemisphere letter, nine latitude characters, a separator at
		/// index 10, the longitude hemisphere at 11, and longitude digits from index 12 to the end.
		/// </summary>
		public static void FormatGpsPosition(EarthPosition position, out string latDir, out string lat, out string lonDir, out string lon)
		{
			lat = string.Empty;
			latDir = string.Empty;
			lon = string.Empty;
			lonDir = string.Empty;

			if (EarthPosition.IsValid(position))
			{
				string sentencePos = position.ToStringDm(CultureInfo.InvariantCulture, 4);
				latDir = sentencePos.Substring(0, 1);
				lat = sentencePos.Substring(1, 9);
				lonDir = sentencePos.Substring(11, 1);
				lon = sentencePos.Substring(12);
			}
		}
		#endregion

		#region Private static methods

		/// <summary>
		/// This picks the leg the autopilot should steer. Only the trip's legs count, not the leg to
		/// the alternate. Near a leg's end it may switch early to the next route leg and remember
		/// that in state.Transition for later heartbeats.
		/// </summary>
		private static void GetCourseAndTargetPosition(NavigationData navigationData, CourseGuard courseGuard, AutopilotState state, out RhumbLineLeg course, out EarthPosition targetPosition)
		{
			// The state must be present because a transition is read from it and written back into
			// it.
			if (state == null)
				throw new ArgumentNullException("state");

			course = courseGuard.Course;

			// A leg to the alternate is never steered here; the course becomes null but the target
			// position is still taken from CourseGuard.
			if (course != null && course.IsAlternate)
				course = null;

			targetPosition = courseGuard.TargetPosition;

			// An existing transition ends if CourseGuard has moved to some other leg, if either
			// leg has left its journey, if the aircraft is farther from the old leg's end than the
			// snap-out radius, or if CourseGuard has itself reached the next leg. Otherwise the
			// next leg stays in force, and no new transition is checked this call.
			if (state.Transition != null)
			{
				if (course != state.Transition.From && course != state.Transition.To)
				{
					state.Transition = null;
				}
				else if (state.Transition.From.Journey == null || state.Transition.To.Journey == null)
				{
					state.Transition = null;
				}
				else if (EarthPosition.IsValid(navigationData.Position) && GreatCircle.CalculateDistance(state.Transition.From.Finish.Position, navigationData.Position) >= state.Transition.SnapOutRadius)
				{
					state.Transition = null;
				}
				else if (course == state.Transition.To)
				{
					state.Transition = null;
				}
				else
				{
					course = state.Transition.To;
					targetPosition = state.Transition.To.Finish.Position;
					return;
				}
			}

			// Consider starting a transition to the next leg of the route if appropriate
			double alongTrackDistance;
			// A new transition needs a valid position, speed of at least the minimum, a following
			// route leg, cross-track error under the limit, and an along-track distance short of
			// the leg's end.
			if (EarthPosition.IsValid(navigationData.Position) && !float.IsNaN(navigationData.Speed) && navigationData.Speed >= TRANSITION_MINIMUM_SPEED &&
				course != null && course.Finish.RouteStartingFrom != null &&
				Math.Abs(GreatCircle.CalculateCrossTrackError(course.Start.Position, course.Finish.Position, navigationData.Position, out alongTrackDistance)) < TRANSITION_MAXIMUM_XTE &&
				alongTrackDistance < course.Distance)
			{
				RhumbLineLeg nextRouteLeg = course.Finish.RouteStartingFrom;

				double changeInAngle = BearingUtilities.GetDifference(course.Track, nextRouteLeg.Track);

				// Turns of 135 degrees or more either way never start an early switch.
				if (changeInAngle > -135 && changeInAngle < 135)
				{
					// Example: a 60-degree turn takes 60 / 3 = 20 s, plus 4 s because it is at
					// least 20 degrees, so 24 s in all. At 120 knots that gives 120 × 24 / 3600 =
					// 0.8 along the leg.
					TimeSpan turnTime = TimeSpan.FromSeconds(Math.Abs(changeInAngle / TRANSITION_TURN_RATE_IN_DEGREES_PER_SECOND));
					if (Math.Abs(changeInAngle) >= 20)
						turnTime += TimeSpan.FromSeconds(TRANSITION_PREPARATION_SECONDS);

					double turnDistance = navigationData.Speed * turnTime.TotalHours;

					// The switch starts once the remaining distance on the leg is within the turn
					// distance, and only if the next leg is at least that long.
					if (alongTrackDistance >= (course.Distance - turnDistance) && nextRouteLeg.Distance >= turnDistance)
					{
						// The snap-out radius is the current distance to the leg's end plus a
						// small margin. Moving back out past it ends the transition on a later
						// heartbeat.
						double snapOutRadius = GreatCircle.CalculateDistance(course.Finish.Position, navigationData.Position) + TRANSITION_EXTRA_SNAP_OUT_RADIUS;

						state.Transition = new AutopilotWaypointTransition(course, course.Finish.RouteStartingFrom, snapOutRadius);
						course = nextRouteLeg;
						targetPosition = course.Finish.Position;
					}
				}
			}
		}

		// $GPAPB,A,A,0.10,R,N,V,V,011,M,DEST,011,M,011,M*3C
		public static string GenerateGpapb(NavigationData navigationData, RhumbLineLeg course, EarthPosition targetPosition, WaypointManager waypointManager, float declination)
		{
			// A needs a valid position, speed, track and target. A missing one gives V.
			string generalStatus = EarthPosition.IsValid(navigationData.Position) && !float.IsNaN(navigationData.Speed) && !float.IsNaN(navigationData.Track) && EarthPosition.IsValid(targetPosition) ? "A" : "V";
			
			// Cycle lock is always A, and arrival circle is always V.
			string cycleLockStatus = "A";
			
			string crossTrackError = string.Empty;
			string lorR = string.Empty;
			if (course != null && EarthPosition.IsValid(navigationData.Position))
			{
				double xte = GreatCircle.CalculateCrossTrackError(course.Start.Position, course.Finish.Position, navigationData.Position);
				lorR = (xte < 0) ? "R" : "L";
				xte = Math.Min(Math.Abs(xte), 9.99);
				crossTrackError = xte.ToString("f2", CultureInfo.InvariantCulture);
			}
			
			string degreesMiles = "N";
			
			string arrivalCircleStatus = "V";

			// The leg's direction at its end is compared with the bearing from the end point to
			// the aircraft. If they are within 90 degrees, the aircraft is past the perpendicular
			// through the end point and the field is A; otherwise it is V. Without a course or a
			// valid position the field is empty.
			string perpendicularPassedStatus = string.Empty;
			if (course != null && EarthPosition.IsValid(navigationData.Position))
			{
				double reciprocalTrackAngle = GreatCircle.CalculateHeading(course.Finish.Position, course.Start.Position) - 180;
				double currentLocationAngle = GreatCircle.CalculateHeading(course.Finish.Position, navigationData.Position);
				double diff = BearingUtilities.GetDifference(reciprocalTrackAngle, currentLocationAngle);
				if (diff > -90 && diff < 90)
					perpendicularPassedStatus = "A";
				else
					perpendicularPassedStatus = "V";
			}

			string originBearing = string.Empty;
			string originBearingLit = string.Empty;
			if (course != null)
			{
				// These bearings are magnetic when a declination is known and true otherwise, and
				// the letter after each value says which.
				double nonMagneticTrackAngle = GreatCircle.CalculateHeading(course.Start.Position, course.Finish.Position);
				if (!float.IsNaN(declination))
				{
					double magneticTrackAngle = nonMagneticTrackAngle - declination;
					originBearing = magneticTrackAngle.ToString("f1", CultureInfo.InvariantCulture);
					originBearingLit = "M";
				}
				else
				{
					originBearing = nonMagneticTrackAngle.ToString("f1", CultureInfo.InvariantCulture);
					originBearingLit = "T";
				}
			}

			// Waypoint ID
			string destinationWaypointId = string.Empty;
			if (EarthPosition.IsValid(targetPosition))
			{
				// Not truncated here, unlike the GPRMB and GPBWC waypoint fields.
				destinationWaypointId = GetWaypointIdentifier(waypointManager, targetPosition, "DEST");
			}

			// Bearing, present position to destination
			string presentBearing = string.Empty;
			string presentBearingLit = string.Empty;
			if (EarthPosition.IsValid(navigationData.Position) && EarthPosition.IsValid(targetPosition))
			{
				// The same present-position-to-target heading is written both as the bearing and
				// as the heading to steer.
				double nonMagneticTrackAngle = GreatCircle.CalculateHeading(navigationData.Position, targetPosition);
				if (!float.IsNaN(declination))
				{
					double magneticTrackAngle = nonMagneticTrackAngle - declination;
					presentBearing = magneticTrackAngle.ToString("f1", CultureInfo.InvariantCulture);
					presentBearingLit = "M";
				}
				else
				{
					presentBearing = nonMagneticTrackAngle.ToString("f1", CultureInfo.InvariantCulture);
					presentBearingLit = "T";
				}
			}

			// Heading to steer to destination
			string heading = string.Empty;
			string headingLit = string.Empty;
			if (EarthPosition.IsValid(navigationData.Position) && EarthPosition.IsValid(targetPosition))
			{
				double nonMagneticTrackAngle = GreatCircle.CalculateHeading(navigationData.Position, targetPosition);
				if (!float.IsNaN(declination))
				{
					double magneticTrackAngle = nonMagneticTrackAngle - declination;
					heading = magneticTrackAngle.ToString("f1", CultureInfo.InvariantCulture);
					headingLit = "M";
				}
				else
				{
					heading = nonMagneticTrackAngle.ToString("f1", CultureInfo.InvariantCulture);
					headingLit = "T";
				}
			}

			return String.Join(",",
				new string[] {
					"$GPAPB",		// APB: Autopilot Sentence "B"
					generalStatus,
					cycleLockStatus,
					crossTrackError,
					lorR,
					degreesMiles,
					arrivalCircleStatus,
					perpendicularPassedStatus,
					originBearing,
					originBearingLit,
					destinationWaypointId,
					presentBearing,
					presentBearingLit,
					heading,
					headingLit
				});
		}

		// $GPRMB,A,0.47,L,030,008,5231.850,N,00012.870,W,000.069,63,000.0,V,A*2D
		// $GPRMB,V,,L,,,,,,,EGCN,,,,,,,,A*03
		// $GPRMB,A,8.75,L,Trip,002,5241.280,N,00018.230,E,024.849,342,001.0,A,V*7D
		public static string GenerateGprmb(NavigationData navigationData, CourseGuard courseGuard, WaypointManager waypointManager, AutopilotState state)
		{
			RhumbLineLeg course;
			EarthPosition targetPosition;
			GetCourseAndTargetPosition(navigationData, courseGuard, state, out course, out targetPosition);

			return GenerateGprmb(navigationData, course, targetPosition, waypointManager);
		}

		public static string GenerateGprmb(NavigationData navigationData, RhumbLineLeg course, EarthPosition targetPosition, WaypointManager waypointManager)
		{
			// A needs a valid position, speed, track and target, and V is sent otherwise, in the
			// same way as GPAPB.
			string generalStatus = EarthPosition.IsValid(navigationData.Position) && !float.IsNaN(navigationData.Speed) && !float.IsNaN(navigationData.Track) && EarthPosition.IsValid(targetPosition) ? "A" : "V";
			
			string crossTrackError = string.Empty;
			string lorR = string.Empty;
			if (course != null && EarthPosition.IsValid(navigationData.Position))
			{
				double xte = GreatCircle.CalculateCrossTrackError(course.Start.Position, course.Finish.Position, navigationData.Position);
				lorR = (xte < 0) ? "R" : "L";
				xte = Math.Min(Math.Abs(xte), 9.99);
				crossTrackError = xte.ToString("f2", CultureInfo.InvariantCulture);
			}
			
			// Originated waypoint ID
			string originatedWaypointId = string.Empty;
			if (course != null)
			{
				// The origin name is the waypoint at the leg's start, cut to six characters, with
				// ORIGIN when none is found.
				originatedWaypointId = GetWaypointIdentifier(waypointManager, course.Start.Position, "ORIGIN", 6);
			}

			// Destination waypoint ID
			string destinationWaypointId = string.Empty;
			if (EarthPosition.IsValid(targetPosition))
			{
				destinationWaypointId = GetWaypointIdentifier(waypointManager, targetPosition, "DEST", 6);
			}

			// Destination position
			string destLat = string.Empty, destLatHem = string.Empty, destLon =  string.Empty, destLonHem = string.Empty;
			if (EarthPosition.IsValid(targetPosition))
			{
				string sentencePos = targetPosition.ToStringDm(CultureInfo.InvariantCulture, 4);
				// The destination coordinates are filled only when the degrees-and-minutes text is
				// exactly 22 characters long. Any other length leaves all four fields empty.
				if (sentencePos.Length == 22)
				{
					destLat = sentencePos.Substring(1, 9);
					destLatHem = sentencePos.Substring(0, 1);
					destLon = sentencePos.Substring(12, 10);
					destLonHem = sentencePos.Substring(11, 1);
				}
			}

			// Range to destination
			string destRange = string.Empty;
			if (EarthPosition.IsValid(targetPosition) && EarthPosition.IsValid(navigationData.Position))
			{
				double range = GreatCircle.CalculateDistance(navigationData.Position, targetPosition);
				// The range is capped at 999.9 before formatting with three decimals.
				range = Math.Min(range, 999.9);
				destRange = range.ToString("f3", CultureInfo.InvariantCulture);
			}

			// Bearing to destination
			string destBearing = string.Empty;
			string destTangentialSpeed = string.Empty;
			if (!float.IsNaN(navigationData.Track) && EarthPosition.IsValid(targetPosition) && EarthPosition.IsValid(navigationData.Position))
			{
				double bearing = BearingUtilities.Normalize(GreatCircle.CalculateHeading(navigationData.Position, targetPosition));
				destBearing = bearing.ToString("f1", CultureInfo.InvariantCulture);
				// The closing speed is speed times the cosine of the angle between track and
				// bearing. Example: 100 at a 60-degree difference gives 50.0. The field stays
				// empty without a speed.
				double difference = BearingUtilities.GetDifference(navigationData.Track, bearing);
				difference = BearingUtilities.Normalize(difference);

				if (!float.IsNaN(navigationData.Speed))
					destTangentialSpeed = (navigationData.Speed * Math.Cos(difference * DEG_TO_RAD)).ToString("f1", CultureInfo.InvariantCulture);
			}

			// Arrival status
			string arrivalStatus = string.Empty;
			if (course != null && EarthPosition.IsValid(navigationData.Position))
			{
				// Arrival status uses the same perpendicular test as GPAPB.
				double reciprocalTrackAngle = GreatCircle.CalculateHeading(course.Finish.Position, course.Start.Position) - 180;
				double currentLocationAngle = GreatCircle.CalculateHeading(course.Finish.Position, navigationData.Position);
				double diff = BearingUtilities.GetDifference(reciprocalTrackAngle, currentLocationAngle);
				if (diff > -90 && diff < 90)
					arrivalStatus = "A";
				else
					arrivalStatus = "V";
			}
			string modeIndicator = "A";

			return String.Join(",",
				new string[] {
					"$GPRMB",		// RMB: Recommended Minimum Navigation Information 
					generalStatus,
					crossTrackError,
					lorR,
					originatedWaypointId,
					destinationWaypointId,
					destLat,
					destLatHem,
					destLon,
					destLonHem,
					destRange,
					destBearing,
					destTangentialSpeed,
					arrivalStatus,
					modeIndicator
				});
		}

		/// <summary>
		/// Prefers the waypoint's identifier, then its name, each passed through Sanitise, and
		/// otherwise uses the fallback unchanged. A maxLength of 0 means no limit. Example: "EGLL
		/// TOWER" with limit 6 becomes "EGLL T".
		/// </summary>
		private static string GetWaypointIdentifier(WaypointManager waypointManager, EarthPosition position, string fallback, int maxLength = 0)
		{
			string name;

			Waypoint waypoint = waypointManager.ResolveOrFindCloseWaypoint(position);

			if (waypoint != null && waypoint.Identifier.Length != 0)
				name = Sanitise(waypoint.Identifier);
			else if (waypoint != null && waypoint.Name.Length != 0)
				name = Sanitise(waypoint.Name);
			else
				name = fallback;

			if (maxLength > 0 && name.Length > maxLength)
				name = name.Substring(0, maxLength);

			return name;
		}

		// Sentences should be limited to 80 characters including "$" and "\r\n" (and perhaps NUL also).
		private static string Sanitise(string name)
		{
			try
			{
				// Remove disallowed characters.
				StringBuilder sb = null;
				for (int i = 0; i < name.Length; i++)
				{
					if (!char.IsLetterOrDigit(name, i) && name[i] != ' ')
					{
						// The builder is created only at the first disallowed character and seeded
						// with the text before it, so names without one are never copied.
						if (sb == null)
							sb = new StringBuilder(name.Substring(0, i));

						if (sb.Length != 0 && sb[sb.Length - 1] != ' ')
							sb.Append(' ');
					}
					else if (sb != null)
						sb.Append(name[i]);
				}

				if (sb != null)
					name = sb.ToString();

				// Shorten the name to 32 chars.
				if (name.Length > 32)
					name = name.Substring(0, 32);

				// Change all letters to upper case.
				name = name.ToUpperInvariant();

				// Replace non-ASCII characters with ASCII equivalents where possible.
				bool dubious = false;
				// Any character above 'z' marks the name for the diacritics step. Names with only
				// lower characters are returned at this point.
				foreach (var ch in name)
					if (ch > 0x7A /* 'z' */)
						dubious = true;

				if (!dubious)
					return name;

				name = FlightPlanExporter.RemoveDiacritics(name);
				// Drops every character still above 'z' after RemoveDiacritics has run.
				name = RemoveUpperCharacters(name);
				return name;
			}
			catch (Exception exc)
			{
				// Wraps any failure with the name being processed so the offending text shows in
				// the error.
				throw new Exception("Exception encountered when trying to sanitise string \"" + name + "\"", exc);
			}
		}

		/// <summary>
		/// Keeps only characters whose code is at or below 'z' and drops all others.
		/// </summary>
		private static string RemoveUpperCharacters(string name)
		{
			string tly = string.Empty;
			foreach (var ch in name)
				if (ch <= 0x7A /* 'z' */)
					tly += ch;
			return tly;
		}
		#endregion

		#region ITransportObject members

		public IDeviceTransport Transport
		{
			get { return this.transport; }
		}
		#endregion

		#region Public properties

		/// <summary>
		/// While false, Heartbeat sends nothing even with the transport connected.
		/// </summary>
		public bool SendAutopilotData { get; set; } = true;
		#endregion

		#region Private instance variables

		/// <summary>
		/// The transport that sentences are written to. SendSentence checks IsConnected before each
		/// write.
		/// </summary>
		private readonly IDeviceTransport transport;
		private NavigationServices navigationServices;
		private AutopilotMessages autopilotMessages;
		/// <summary>
		/// Holds the active leg transition between heartbeats. It is read and replaced only by
		/// GetCourseAndTargetPosition.
		/// </summary>
		private AutopilotState state;
		/// <summary>
		/// Null means no transfer exists yet. SendRoute builds one on demand, and the journey and
		/// course events set it back to null.
		/// </summary>
		private AutopilotRouteTransfer currentRouteTransfer;
		#endregion
	}
}
