/*
 * Turns the positions and threat analyses of other aircraft into spoken traffic warnings and an
 * on-screen traffic warning while the own aircraft is flying. Changes to the aircraft list, the
 * flight situation or a collision-warning device lead to OnDependentItemChanged, which prunes
 * stale temporary silences and then runs PerformTrafficAnalysis. Aircraft are sorted by threat,
 * filtered, checked against the last warning given for them, and passed to IssueWarning, which
 * queues speech from ProduceSound and records the warning in previousWarnings. The on-screen
 * warning comes from the GPS device's own collision warning when it offers one, otherwise from the
 * nearest-severity urgent aircraft.
 */
using System;
using System.Collections.Generic;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Briefing;

namespace Garvelix.PelroZo.Navigation
{

	internal class RadarService
	{
		OtherAircraftService otherAircraft;
		DataManager dataManager;
		NavigationData navigationData;
		SituationService situationService;
		GpsServices gpsServices;
		WarningService warningService;
		AtmosphericModelManager atmosphericModel;
		NavigationOptions options;

		/// <summary>
		/// Set only while the open primary device is a simulator; used to detach the
		/// BeforeAircraftMove handler when the device closes.
		/// </summary>
		GpsSimulator simulator;
		IGpsProviderWithCollisionWarning collisionWarningDevice;

		/// <summary>
		/// Last warning given per aircraft, used both to throttle repeats and to list recent
		/// warnings.
		/// </summary>
		Dictionary<OtherAircraftIdentifier, PreviousAircraftWarning> previousWarnings;
		/// <summary>
		/// Time each aircraft was silenced; entries go after 5 minutes, once the aircraft is more
		/// than 4 distance units away, or when the device state changes.
		/// </summary>
		Dictionary<OtherAircraftIdentifier, DateTime> temporarySilences;
		bool generalSilence;

		public RadarService(OtherAircraftService otherAircraft, DataManager dataManager, NavigationData navigationData, SituationService situationService, GpsServices gpsServices, WarningService warningService, AtmosphericModelManager atmosphericModel, NavigationOptions options)
		{
			this.otherAircraft = otherAircraft;
			this.dataManager = dataManager;
			this.navigationData = navigationData;
			this.situationService = situationService;
			this.gpsServices = gpsServices;
			this.warningService = warningService;
			this.atmosphericModel = atmosphericModel;
			this.options = options;

			previousWarnings = new Dictionary<OtherAircraftIdentifier, PreviousAircraftWarning>();
			temporarySilences = new Dictionary<OtherAircraftIdentifier, DateTime>();

			otherAircraft.AircraftChanged += OnDependentItemChanged;
			situationService.SituationChanged += OnDependentItemChanged;
			gpsServices.DeviceStateChanged += OnGpsDeviceStateChanged;
		}

		public void SetGeneralSilence(bool generalSilence)
		{
			this.generalSilence = generalSilence;
		}

		public bool IsGeneralSilence
		{
			get { return generalSilence; }
		}

		public void SilenceTemporarily(OtherAircraftIdentifier identifier)
		{
			temporarySilences[identifier] = DateTime.UtcNow;
		}

		public bool IsTemporarilySilenced(OtherAircraftIdentifier identifier)
		{
			return temporarySilences.ContainsKey(identifier);
		}

		/// <summary>
		/// Runs only after OnDependentItemChanged has found valid navigation data and a Flying
		/// situation.
		/// </summary>
		void PerformTrafficAnalysis()
		{
			// copy the collection of aircraft with positions, and sort them into priority order:
			List<OtherAircraft> list = new List<OtherAircraft>(otherAircraft.AircraftWithPosition);

			// Orders by descending threat type value, then ascending severity, so the loop below
			// meets higher threat types first.
			list.Sort(AircraftThreatSorter);

			// issue warnings
			if (options.EnableRadar && !IsGeneralSilence)
			{
				// Record which threat levels were met earlier in this pass, so lower-level
				// aircraft can be held back behind them.
				bool issuedUrgentWarning = false;
				bool issuedImportantWarning = false;

				foreach (OtherAircraft aircraft in list)
				{
					if (aircraft.ThreatAnalysis.Type == AircraftThreatType.None || IsTemporarilySilenced(aircraft.UniqueIdentifier))
						continue;

					if (aircraft.LastSighting.AirborneState == GroundAirborneState.OnGround)
						continue;

					if (aircraft.LastSighting.AirborneState == GroundAirborneState.Unknown && aircraft.LastSighting.IsLikelyOnGround(dataManager.TerrainElevation))
						continue;

					// A LowLevel aircraft is skipped if an Urgent or Important one came earlier in
					// the pass; an Important one is skipped behind an Urgent one.
					if (aircraft.ThreatAnalysis.Type == AircraftThreatType.LowLevel && (issuedUrgentWarning || issuedImportantWarning))
						continue;

					if (aircraft.ThreatAnalysis.Type == AircraftThreatType.Important && issuedUrgentWarning)
						continue;

					// The flags are set before the repeat check below, so an Urgent aircraft still
					// inside its 15-second repeat window keeps suppressing lower threats even
					// though it is not spoken again.
					issuedUrgentWarning = issuedUrgentWarning || aircraft.ThreatAnalysis.Type == AircraftThreatType.Urgent;
					issuedImportantWarning = issuedImportantWarning || aircraft.ThreatAnalysis.Type == AircraftThreatType.Important;

					PreviousAircraftWarning previousWarning;
					if (!previousWarnings.TryGetValue(aircraft.UniqueIdentifier, out previousWarning))
						previousWarning = null;

					// Speak at once for an aircraft with no earlier warning or whose threat type
					// value has risen; otherwise wait until the repeat interval for the earlier
					// type has passed, e.g. an Important warning at 10:00:00 repeats at 10:00:30
					// or later.
					if (previousWarning == null || previousWarning.ThreatType < aircraft.ThreatAnalysis.Type)
						this.IssueWarning(aircraft);
					else if (DateTime.UtcNow >= previousWarning.Timestamp.AddSeconds(GetWarningRepeatSeconds(previousWarning.ThreatType)))
						this.IssueWarning(aircraft);
				}
			}

			// The on-screen warning is refreshed even when radar is disabled or generally
			// silenced, since only the spoken warnings are gated above.
			if (collisionWarningDevice != null && collisionWarningDevice.CollisionWarning != null)
				warningService.SetTrafficWarning(collisionWarningDevice.CollisionWarning);
			else
				warningService.SetTrafficWarning(AnalyseTrafficForOnscreenWarning());
		}

		/// <summary>
		/// Comparison for List.Sort: y is compared with x for the type so higher type values sort
		/// first, and x with y for severity so lower severity values sort first within a type.
		/// </summary>
		int AircraftThreatSorter(OtherAircraft x, OtherAircraft y)
		{
			// compare threat first
			int retval = y.ThreatAnalysis.Type.CompareTo(x.ThreatAnalysis.Type);

			if (retval != 0)
				return retval;

			// then severity
			return x.ThreatAnalysis.Severity.CompareTo(y.ThreatAnalysis.Severity);
		}

		/// <summary>
		/// Returns null when there are no aircraft or none is Urgent; otherwise describes the
		/// Urgent aircraft with the lowest severity value.
		/// </summary>
		TrafficWarning AnalyseTrafficForOnscreenWarning()
		{
			if (otherAircraft.AircraftCount == 0)
				return null;

			// We have to consider all aircraft with positions to determine which is the nearest
			// urgent threat. Sorting the aircraft by severity will help us to ignore
			// aircraft which don't have urgent threat types, and also help us to iterate until
			// an urgent threat type is found. But the closing velocity isn't taken into consideration
			// when determining which is the most severe threat.

			double severity = double.MaxValue;
			OtherAircraft urgentAircraft = null;

			foreach (OtherAircraft aircraft in otherAircraft.AircraftWithPosition)
			{
				if (aircraft.ThreatAnalysis.Type == AircraftThreatType.Urgent && aircraft.ThreatAnalysis.Severity < severity)
				{
					severity = aircraft.ThreatAnalysis.Severity;
					urgentAircraft = aircraft;
				}
			}

			if (urgentAircraft == null)
				return null;

			// Distance and relative bearing are measured from the own position; the bearing is
			// relative to the heading from GetHeading, not to the ground track.
			double distance = GreatCircle.CalculateDistance(urgentAircraft.LastSighting.Position, navigationData.Position);
			double bearing = BearingUtilities.GetDifference(GetHeading(navigationData, atmosphericModel), GreatCircle.CalculateHeading(navigationData.Position, urgentAircraft.LastSighting.Position));
			// The value passed as verticalSpeed is the altitude of the other aircraft minus the
			// own altitude.
			float verticalSpeed = (float)(urgentAircraft.LastSighting.Altitude - navigationData.Altitude);

			return new TrafficWarning(urgentAircraft, (float)distance, verticalSpeed, (float)bearing);
		}

		/// <summary>
		/// Seconds before a warning of the given type may be repeated at the same type; any other
		/// type yields double.MaxValue.
		/// </summary>
		double GetWarningRepeatSeconds(AircraftThreatType threatType)
		{
			if (threatType == AircraftThreatType.Urgent)
				return 15;
			else if (threatType == AircraftThreatType.Important)
				return 30;
			else if (threatType == AircraftThreatType.LowLevel)
				return 120;
			else
				return double.MaxValue;
		}

		/// <summary>
		/// Joins the formatted parts as type, direction, then the optional "estimated " prefix on
		/// the clock bearing, then distance and relative level, each after a comma.
		/// </summary>
		public static string ProduceHeadlinePhrase(AircraftWarningParameters parameters)
		{
			DirectionCategory category = BearingUtilities.CategoriseDirection(parameters.RelativeBearing);

			string type = SpeechFormatter.Current.FormatTrafficType(parameters.Type);
			string direction = SpeechFormatter.Current.FormatDirectionCategory(category);
			string estimatedPhrase = parameters.Estimated ? "estimated " : string.Empty;
			string bearing = SpeechFormatter.Current.FormatBearingIntoClockReading(parameters.RelativeBearing);
			string distance = SpeechFormatter.Current.FormatDistance(parameters.Distance, 0.5);
			string verticalLevel = SpeechFormatter.Current.FormatRelativeLevel(parameters.FeetAbove);

			return type + " " + direction + ", " + estimatedPhrase + bearing + ", " + distance + ", " + verticalLevel;
		}

		/// <summary>
		/// Starts from the ground track and replaces it with the heading needed to fly that track
		/// in the modelled wind; if the wind or the solution is Velocity.Invalid, the track is
		/// returned unchanged.
		/// </summary>
		static double GetHeading(NavigationData navigationData, AtmosphericModelManager atmosphericModel)
		{
			double trueHeading = navigationData.Track;

			Velocity wind = atmosphericModel.GetWind(DateTime.UtcNow, navigationData.Position, VerticalPosition.Altitude((int)navigationData.Altitude));

			if (wind != Velocity.Invalid)
			{
				Velocity movement = Velocity.FindHeadingAndGroundspeed(wind, navigationData.Track, navigationData.Speed);
				if (movement != Velocity.Invalid)
					trueHeading = movement.Direction;      // the heading needed to achieve this ground track
			}

			return trueHeading;
		}

		/// <param name="parameters">Contains the 'headline' details of the aircraft warning that was spoken.</param>
		public static SpeechItem ProduceSound(NavigationData navigationData, AtmosphericModelManager atmosphericModel, OtherAircraft aircraft, out AircraftWarningParameters parameters)
		{
			parameters = new AircraftWarningParameters();

			double trueHeading = GetHeading(navigationData, atmosphericModel);

			parameters.Type = aircraft.LastSighting.Type;
			parameters.Estimated = IsAddressTypeEstimated(aircraft.UniqueIdentifier.Type);
			parameters.RelativeBearing = BearingUtilities.GetDifference(trueHeading, GreatCircle.CalculateHeading(navigationData.Position, aircraft.LastSighting.Position));
			parameters.Distance = GreatCircle.CalculateDistance(navigationData.Position, aircraft.LastSighting.Position);
			parameters.FeetAbove = aircraft.LastSighting.Altitude - navigationData.Altitude;

			string headline = ProduceHeadlinePhrase(parameters);

			if (aircraft.ThreatAnalysis.Type == AircraftThreatType.Urgent)
				headline = "Danger! " + headline;
			else if (aircraft.ThreatAnalysis.Type == AircraftThreatType.Important)
				headline = "Warning! " + headline;

			// Only the direction of the own velocity is used, to turn the other aircraft's track
			// into a direction relative to the own track.
			Velocity yourVelocity = new Velocity(navigationData.Track, navigationData.Speed);

			Velocity relativeVelocity = new Velocity(aircraft.LastSighting.Track, aircraft.LastSighting.GroundSpeed);
			relativeVelocity.Direction -= yourVelocity.Direction;

			DirectionCategory category = BearingUtilities.CategoriseDirection(parameters.RelativeBearing);

			switch (category)
			{
				case DirectionCategory.Ahead:
					// Tested in this order with a 45-degree tolerance, so a relative direction on
					// a boundary takes the first phrase that matches; a direction matching none
					// adds nothing.
					if (BearingUtilities.AreAnglesClose(180, relativeVelocity.Direction, 45))
						headline += ", reciprocal heading";
					else if (BearingUtilities.AreAnglesClose(270, relativeVelocity.Direction, 45))
						headline += ", passing right to left";
					else if (BearingUtilities.AreAnglesClose(90, relativeVelocity.Direction, 45))
						headline += ", passing left to right";
					else if (BearingUtilities.AreAnglesClose(0, relativeVelocity.Direction, 45))
						headline += ", same heading";

					break;
				case DirectionCategory.Behind:
					// An aircraft behind is called overtaking when it moves roughly the same way
					// (within 90 degrees) and its closing velocity points within 90 degrees of
					// 180.
					if (BearingUtilities.AreAnglesClose(0, relativeVelocity.Direction, 90) && BearingUtilities.AreAnglesClose(180, aircraft.ThreatAnalysis.ClosingVelocity.Direction, 90))
						headline += ", overtaking at " + SpeechFormatter.Current.FormatSpeed(aircraft.ThreatAnalysis.ClosingVelocity.Speed);

					break;
			}

			// Only Urgent warnings get high speech priority.
			return new SpeechItem(headline, aircraft.ThreatAnalysis.Type == AircraftThreatType.Urgent ? SpeechPriority.High : SpeechPriority.Normal);
		}

		public static bool IsAddressTypeEstimated(OtherAircraftIdentifierType type)
		{
			return type == OtherAircraftIdentifierType.EstimatedAddress || type == OtherAircraftIdentifierType.SkyDemonUniqueIdentifier;
		}

		/// <summary>
		/// Queues the speech and then creates or updates the entry in previousWarnings, which
		/// PerformTrafficAnalysis reads to throttle repeats.
		/// </summary>
		void IssueWarning(OtherAircraft aircraft)
		{
			AircraftWarningParameters parameters;

			SpeechItem item = ProduceSound(navigationData, atmosphericModel, aircraft, out parameters);
			SpeechQueue.Instance.EnqueueSpeech(item);

			PreviousAircraftWarning previousWarning;
			if (!previousWarnings.TryGetValue(aircraft.UniqueIdentifier, out previousWarning))
			{
				previousWarning = new PreviousAircraftWarning(aircraft.UniqueIdentifier);
				previousWarnings[aircraft.UniqueIdentifier] = previousWarning;
			}

			previousWarning.RecordWarning(aircraft.ThreatAnalysis.Type, parameters);
		}

		/// <summary>
		/// On open, attaches to the primary device if it is a simulator or offers collision
		/// warnings; on close, detaches and forgets both. Either way all temporary and general
		/// silences are cleared.
		/// </summary>
		void OnGpsDeviceStateChanged(object sender, EventArgs e)
		{
			if (gpsServices.IsDeviceOpen)
			{
				simulator = gpsServices.PrimaryDevice as GpsSimulator;
				if (simulator != null)
					simulator.BeforeAircraftMove += OnBeforeSimulatedAircraftMove;

				collisionWarningDevice = gpsServices.PrimaryDevice as IGpsProviderWithCollisionWarning;
				if (collisionWarningDevice != null)
					collisionWarningDevice.CollisionWarningChanged += OnDependentItemChanged;
			}
			else
			{
				if (simulator != null)
					simulator.BeforeAircraftMove -= OnBeforeSimulatedAircraftMove;

				simulator = null;

				if (collisionWarningDevice != null)
					collisionWarningDevice.CollisionWarningChanged -= OnDependentItemChanged;

				collisionWarningDevice = null;
			}

			temporarySilences.Clear();
			generalSilence = false;
		}

		/// <summary>
		/// Returns warnings recorded within the last minute, newest first.
		/// </summary>
		public List<PreviousAircraftWarning> GetRecentAircraftWarnings()
		{
			List<PreviousAircraftWarning> list = new List<PreviousAircraftWarning>();

			foreach (KeyValuePair<OtherAircraftIdentifier, PreviousAircraftWarning> pair in previousWarnings)
			{
				if ((DateTime.UtcNow - pair.Value.Timestamp).TotalMinutes < 1)
					list.Add(pair.Value);
			}

			list.Sort((s1, s2) => s2.Timestamp.CompareTo(s1.Timestamp));

			return list;
		}

		/// <summary>
		/// A null aircraft clears every recorded warning; otherwise only the moved simulated
		/// aircraft's record is dropped, so it is warned about afresh.
		/// </summary>
		void OnBeforeSimulatedAircraftMove(object sender, AircraftSimulatorEventArgs e)
		{
			if (e.Aircraft == null)
			{
				previousWarnings.Clear();
				return;
			}

			OtherAircraftIdentifier identifier = new OtherAircraftIdentifier(OtherAircraftIdentifierType.Simulated, (uint)e.Aircraft.Number);
			if (previousWarnings.ContainsKey(identifier))
				previousWarnings.Remove(identifier);
		}

		/// <summary>
		/// Does nothing until all navigation data is valid, and clears the on-screen warning
		/// whenever the situation is not Flying.
		/// </summary>
		void OnDependentItemChanged(object sender, EventArgs e)
		{
			if (!navigationData.AllValid)
				return;

			if (situationService.Situation != FlightSituation.Flying)
			{
				warningService.SetTrafficWarning(null);
				return;
			}

			// there's no need to remove old traffic silences from the radar service when a specific aircraft previously silenced
			// moves out of range, because it will have been cleared when it gets re-acquired. BUT, we need to cover cleanup of
			// the situation where the aircraft ISN'T seen again. The radar service is the only one which cares about the
			// temporary silences dictionary, therefore we should do the cleanup here.

			List<OtherAircraftIdentifier> removals = null;

			foreach (KeyValuePair<OtherAircraftIdentifier, DateTime> pair in temporarySilences)
			{
				OtherAircraft a = otherAircraft.FindAircraft(pair.Key);

				// Removes a silence after 5 minutes, or earlier if the aircraft is still tracked
				// and now more than 4 units away; an aircraft no longer found keeps its silence
				// until the 5 minutes pass.
				if ((DateTime.UtcNow - pair.Value).TotalMinutes > 5
					|| (a != null && GreatCircle.CalculateDistance(a.LastSighting.Position, navigationData.Position) > 4))
				{
					// Removals are collected first because the dictionary cannot be changed while
					// it is being enumerated.
					if (removals == null)
						removals = new List<OtherAircraftIdentifier>();

					removals.Add(pair.Key);
				}
			}

			foreach (OtherAircraftIdentifier identifier in (IEnumerable<OtherAircraftIdentifier>)removals ?? new OtherAircraftIdentifier[0])
				temporarySilences.Remove(identifier);

			PerformTrafficAnalysis();
		}
	}

	/// <summary>
	/// Holds the type, parameters and UTC time of the most recent warning for one aircraft;
	/// RecordWarning overwrites all three.
	/// </summary>
	internal class PreviousAircraftWarning
	{
		OtherAircraftIdentifier aircraftIdentifier;

		public DateTime Timestamp;
		public AircraftThreatType ThreatType;
		public AircraftWarningParameters Parameters;

		public PreviousAircraftWarning(OtherAircraftIdentifier aircraftIdentifier)
		{
			this.aircraftIdentifier = aircraftIdentifier;
		}

		public OtherAircraftIdentifier AircraftIdentifier
		{
			get { return aircraftIdentifier; }
		}

		public void RecordWarning(AircraftThreatType threatType, AircraftWarningParameters parameters)
		{
			this.Timestamp = DateTime.UtcNow;
			this.ThreatType = threatType;
			this.Parameters = parameters;
		}
	}

	/// <summary>
	/// Defaults to the port name "Simulate" at 9600 baud.
	/// </summary>
	public class GpsPortOptions
	{
		public GpsPortOptions()
		{
			PortName = "Simulate";
			BaudRate = 9600;
		}

		public string PortName { get; set; }
		public int BaudRate { get; set; }
	}
}
