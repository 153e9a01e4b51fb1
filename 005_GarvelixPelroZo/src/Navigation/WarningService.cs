using System;
using System.Collections.Generic;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Planning;

namespace Garvelix.PelroZo.Navigation
{
	/// <summary>
	/// Decides the one warning shown in flight and queues the short alerts. The warning is the
	/// most pressing of: traffic, loss of position, terrain, obstruction and airspace ahead (from
	/// the in-flight penetration calculation, within the warning minutes of the navigation
	/// options), off course, and the active reminder. It also reports the airspace the aircraft
	/// enters and leaves.
	/// </summary>
	internal class WarningService
	{
		/// <summary>
		/// How long each alert stays current before the next queued one.
		/// </summary>
		const int ALERTSECONDS = 5;

		GpsServices gpsServices;
		SituationService situationService;
		NavigationPenetrationCalculation penetrationCalculation;
		NavigationData navigationData;
		NavigationOptions options;
		WarningThresholdOptions thresholdOptions;
		MappingOptions mappingOptions;
		CourseGuard courseGuard;
		ReminderService reminderService;
		PlanningServices planningServices;
		JourneyLogger journeyLogger;

		FlyingWarning warning;
		TrafficWarning trafficWarning;

		// Dismissals: airspace and obstructions by entity, the others as states that end when
		// their condition ends.
		HashSet<AirspaceEntity> dismissedAirspace = new HashSet<AirspaceEntity>();
		HashSet<SpotEntity> dismissedObstructions = new HashSet<SpotEntity>();
		bool gpsWarningDismissed;
		bool terrainWarningDismissed;
		bool offCourseWarningDismissed;

		// Off course holds until back within the on-course threshold; each episode is a new version.
		bool offCourse;
		int offCourseVersion;
		int timerWarningVersion;

		// Loss of position after a fix was held is spoken as a lost device once.
		bool hadPositionSinceGpsWarning;

		List<AirspaceEntity> insideAirspace = new List<AirspaceEntity>();

		Queue<Alert> pendingAlerts = new Queue<Alert>();
		Alert currentAlert;
		IndependentTimer alertTimer;
		IndependentTimer updateTimer;

		public event EventHandler WarningChanged;
		public event EventHandler<AlertEventArgs> AlertActivated;
		public event EventHandler<AirspaceEventArgs> AirspaceEntered;
		public event EventHandler<AirspaceEventArgs> AirspaceExited;

		public WarningService(GpsServices gpsServices, SituationService situationService, NavigationPenetrationCalculation penetrationCalculation,
			NavigationData navigationData, NavigationOptions options, WarningThresholdOptions thresholdOptions, MappingOptions mappingOptions,
			CourseGuard courseGuard, ReminderService reminderService, PlanningServices planningServices, JourneyLogger journeyLogger)
		{
			this.gpsServices = gpsServices;
			this.situationService = situationService;
			this.penetrationCalculation = penetrationCalculation;
			this.navigationData = navigationData;
			this.options = options;
			this.thresholdOptions = thresholdOptions;
			this.mappingOptions = mappingOptions;
			this.courseGuard = courseGuard;
			this.reminderService = reminderService;
			this.planningServices = planningServices;
			this.journeyLogger = journeyLogger;

			alertTimer = new IndependentTimer(TimeSpan.FromSeconds(ALERTSECONDS));
			alertTimer.Tick += OnAlertTimerTick;

			// Loss of position, course and timers are rechecked each second while a device is open.
			updateTimer = new IndependentTimer(TimeSpan.FromSeconds(1));
			updateTimer.Tick += OnDependentItemChanged;

			gpsServices.DeviceStateChanged += OnDeviceStateChanged;
			penetrationCalculation.ResultsChanged += OnDependentItemChanged;
			courseGuard.CourseChanged += OnDependentItemChanged;
			reminderService.ActiveReminderChanged += OnDependentItemChanged;
			options.OptionsChanged += OnDependentItemChanged;
		}

		public PlanningServices PlanningServices
		{
			get { return planningServices; }
		}

		/// <summary>
		/// Set from the chart features: in IFR mode airspace ahead is not warned about.
		/// </summary>
		public bool Ifr { get; set; }

		public FlyingWarning Warning
		{
			get { return warning; }
		}

		public Alert CurrentAlert
		{
			get { return currentAlert; }
		}

		public static bool IsDangerAirspace(AirspaceEntity airspace)
		{
			// The airspace whose warnings are red: prohibited, restricted and danger areas, and
			// class A.
			switch (airspace.Type)
			{
				case AirspaceType.ProhibitedArea:
				case AirspaceType.RestrictedArea:
				case AirspaceType.DangerArea:
					return true;
				case AirspaceType.Class:
				case AirspaceType.Controller:
					return airspace.Classification == AirspaceClassification.A;
				default:
					return false;
			}
		}

		/// <summary>
		/// The banner text, colours and buttons of a warning; a null title when there is none.
		/// </summary>
		public static void GetWarningParameters(FlyingWarning warning, NavigationData navigationData, out string title, out string detail,
			out SkyDemonWarningColors colors, out bool hasDismissButton, out bool hasInformationButton)
		{
			if (warning == null)
			{
				title = null;
				detail = null;
				colors = null;
				hasDismissButton = false;
				hasInformationButton = false;
				return;
			}

			warning.GetPresentationParameters(navigationData, out colors, out title, out detail, out hasDismissButton, out hasInformationButton);
		}

		public void AddAlert(Alert alert)
		{
			pendingAlerts.Enqueue(alert);
			if (currentAlert == null)
				ShowNextAlert();
		}

		void OnAlertTimerTick(object sender, EventArgs e)
		{
			ShowNextAlert();
		}

		void ShowNextAlert()
		{
			currentAlert = pendingAlerts.Count == 0 ? null : pendingAlerts.Dequeue();
			alertTimer.IsEnabled = currentAlert != null;
			// Raised when the alert runs out too, so views can hide it; handlers test CurrentAlert.
			OnAlertActivated(new AlertEventArgs(currentAlert));
		}

		protected virtual void OnAlertActivated(AlertEventArgs e)
		{
			if (AlertActivated != null)
				AlertActivated(this, e);
		}

		/// <summary>
		/// A null warning clears the traffic warning.
		/// </summary>
		public void SetTrafficWarning(TrafficWarning trafficWarning)
		{
			this.trafficWarning = trafficWarning;
			Update();
		}

		public void DismissWarning(FlyingWarning warning)
		{
			AirspaceWarning airspaceWarning = warning as AirspaceWarning;
			if (airspaceWarning != null)
				dismissedAirspace.Add(airspaceWarning.PassedAirspace.Airspace);

			ObstructionWarning obstructionWarning = warning as ObstructionWarning;
			if (obstructionWarning != null)
				dismissedObstructions.Add(obstructionWarning.PassedEntity.Entity);

			Update();
		}

		public void DismissGpsWarning()
		{
			gpsWarningDismissed = true;
			Update();
		}

		public void DismissOffCourseWarning()
		{
			offCourseWarningDismissed = true;
			Update();
		}

		public void DismissTerrainWarning()
		{
			terrainWarningDismissed = true;
			Update();
		}

		/// <summary>
		/// The simulated aircraft was moved by hand: what it was inside and what was dismissed no
		/// longer apply, and no entry or exit is announced for the jump.
		/// </summary>
		public void OnSimulatorManipulated()
		{
			insideAirspace.Clear();
			dismissedAirspace.Clear();
			dismissedObstructions.Clear();
			terrainWarningDismissed = false;
			offCourseWarningDismissed = false;
			Update();
		}

		void OnDeviceStateChanged(object sender, EventArgs e)
		{
			// Each navigation session starts clean.
			insideAirspace.Clear();
			dismissedAirspace.Clear();
			dismissedObstructions.Clear();
			gpsWarningDismissed = false;
			terrainWarningDismissed = false;
			offCourseWarningDismissed = false;
			offCourse = false;
			hadPositionSinceGpsWarning = false;
			trafficWarning = null;

			updateTimer.IsEnabled = gpsServices.IsDeviceOpen;
			Update();
		}

		void OnDependentItemChanged(object sender, EventArgs e)
		{
			Update();
		}

		void Update()
		{
			PenetrationCalculationResults results = penetrationCalculation.Results;
			InFlightParameters parameters = results == null ? null : results.Parameters as InFlightParameters;

			UpdateInsideAirspace(results, parameters);

			FlyingWarning newWarning = null;
			if (gpsServices.IsDeviceOpen)
			{
				newWarning = trafficWarning;
				if (newWarning == null)
					newWarning = GetGpsWarning();
				if (newWarning == null && parameters != null)
					newWarning = GetTerrainWarning(results, parameters);
				if (newWarning == null && parameters != null)
					newWarning = GetObstructionWarning(results, parameters);
				if (newWarning == null && parameters != null)
					newWarning = GetAirspaceWarning(results, parameters);
				if (newWarning == null)
					newWarning = GetOffCourseWarning();
				if (newWarning == null)
					newWarning = GetReminderWarning();
			}

			// A warning about the same thing takes the new figures without being announced again.
			bool changed = !IsSameWarning(warning, newWarning);
			warning = newWarning;
			if (changed)
				OnWarningChanged(EventArgs.Empty);
		}

		static bool IsSameWarning(FlyingWarning a, FlyingWarning b)
		{
			if (a == null || b == null)
				return a == b;
			if (a.GetType() != b.GetType())
				return false;

			if (a is AirspaceWarning)
				return ((AirspaceWarning)a).PassedAirspace.Airspace == ((AirspaceWarning)b).PassedAirspace.Airspace;
			if (a is ObstructionWarning)
				return ((ObstructionWarning)a).PassedEntity.Entity == ((ObstructionWarning)b).PassedEntity.Entity;
			if (a is TrafficWarning)
			{
				OtherAircraft aircraftA = ((TrafficWarning)a).Aircraft, aircraftB = ((TrafficWarning)b).Aircraft;
				if (aircraftA == null || aircraftB == null)
					return aircraftA == aircraftB;
				return aircraftA.UniqueIdentifier == aircraftB.UniqueIdentifier;
			}
			if (a is OffCourseWarning)
				return ((OffCourseWarning)a).Version == ((OffCourseWarning)b).Version;
			if (a is TimerWarning)
				return ((TimerWarning)a).Timer == ((TimerWarning)b).Timer;
			if (a is ReminderWarning)
				return ((ReminderWarning)a).Reminder == ((ReminderWarning)b).Reminder;

			// Terrain and position: one state each.
			return true;
		}

		protected virtual void OnWarningChanged(EventArgs e)
		{
			if (WarningChanged != null)
				WarningChanged(this, e);
		}

		GpsWarning GetGpsWarning()
		{
			if (EarthPosition.IsValid(navigationData.Position))
			{
				hadPositionSinceGpsWarning = true;
				gpsWarningDismissed = false;
				return null;
			}

			if (gpsWarningDismissed || gpsServices.PrimaryDevice == null)
				return null;

			string message, submessage;
			NoLocationStatus status = gpsServices.PrimaryDevice.GetNoLocationMessage(out message, out submessage);

			// The same loss keeps its first warning (and so its first-loss flag) with fresh text.
			GpsWarning current = warning as GpsWarning;
			if (current != null && current.NoLocationStatus == status)
			{
				current.HeaderText = message;
				current.DetailText = submessage;
				return current;
			}

			bool firstLossOfDevice = hadPositionSinceGpsWarning && status != NoLocationStatus.NoFix;
			hadPositionSinceGpsWarning = false;
			return new GpsWarning(message, submessage, status, status == NoLocationStatus.NoDeviceOfferBackup, firstLossOfDevice);
		}

		/// <summary>
		/// Distance flown in the given warning time at the present ground speed.
		/// </summary>
		double GetWarningDistance(double minutes, InFlightParameters parameters)
		{
			return parameters.Speed * minutes / 60.0;
		}

		TerrainWarning GetTerrainWarning(PenetrationCalculationResults results, InFlightParameters parameters)
		{
			if (!options.WarnAboutTerrain || results.EnrouteElevations == null || results.EnrouteElevations.Length < 2)
				return null;

			double warningDistance = GetWarningDistance(options.TerrainWarningMinutes, parameters);
			// Entries of the leg ahead (index 1) are measured from the present position.
			foreach (EnrouteElevationEntry entry in results.EnrouteElevations[1])
			{
				if (entry.Distance > warningDistance)
					break;

				double distanceAlongRoute = parameters.StartBufferDistance + entry.Distance;
				float clearanceAltitude = entry.MaximumElevation + (float)thresholdOptions.VerticalTerrainClearance;
				if (parameters.GetAltitude(distanceAlongRoute) < clearanceAltitude)
				{
					if (terrainWarningDismissed)
						return null;

					// The recommended altitude is the clearance altitude rounded up to 100 ft.
					double recommendedAltitude = Math.Ceiling(clearanceAltitude / 100.0) * 100.0;
					return new TerrainWarning(entry.Distance, recommendedAltitude, distanceAlongRoute, entry.MaximumElevation);
				}
			}

			// Once no terrain is ahead, a dismissal no longer applies.
			terrainWarningDismissed = false;
			return null;
		}

		ObstructionWarning GetObstructionWarning(PenetrationCalculationResults results, InFlightParameters parameters)
		{
			if (!options.WarnAboutObstructions || results.SpotEntityResults == null)
				return null;

			double warningDistance = GetWarningDistance(options.ObstructionWarningMinutes, parameters);
			PassedPositionedEntity nearest = null;
			foreach (PassedPositionedEntity passed in results.SpotEntityResults)
			{
				// Danger marks an obstruction within the clearances of the present track and altitude.
				double distanceAhead = passed.DistanceAlongRoute - parameters.StartBufferDistance;
				if (!passed.Danger || !(passed.Entity is Obstruction) || distanceAhead < 0 || distanceAhead > warningDistance)
					continue;
				if (dismissedObstructions.Contains(passed.Entity))
					continue;
				if (nearest == null || passed.DistanceAlongRoute < nearest.DistanceAlongRoute)
					nearest = passed;
			}

			if (nearest == null)
				return null;

			Obstruction obstruction = (Obstruction)nearest.Entity;
			int recommendedAltitude = (int)(Math.Ceiling((obstruction.Altitude + thresholdOptions.VerticalObstacleClearance) / 100.0) * 100.0);
			return new ObstructionWarning(nearest, nearest.DistanceAlongRoute - parameters.StartBufferDistance, recommendedAltitude,
				(float)nearest.DistanceAlongRoute, parameters.Track);
		}

		AirspaceWarning GetAirspaceWarning(PenetrationCalculationResults results, InFlightParameters parameters)
		{
			if (Ifr || results.GeometryEntityResults == null)
				return null;

			// On the planned course the pilot has already seen the airspace of the route.
			if (options.SuppressAirspaceWarningsWhenOnCourse && IsOnCourse())
				return null;

			double warningDistance = GetWarningDistance(options.AirspaceWarningMinutes, parameters);
			AirspaceWarning nearest = null;
			foreach (PassedGeometryEntity<AirspaceEntity> passed in results.GeometryEntityResults)
			{
				if (!passed.Penetrated || passed.Penetrations == null || dismissedAirspace.Contains(passed.Airspace) || !ShouldWarnAboutAirspace(passed.Airspace))
					continue;

				foreach (PassedEntityPenetration penetration in passed.Penetrations)
				{
					// Only penetrations still ahead; one the aircraft is already in is an entry, not a warning.
					double distanceAhead = penetration.EnteredDistance - parameters.StartBufferDistance;
					if (distanceAhead <= 0 || distanceAhead > warningDistance)
						continue;

					if (nearest == null || distanceAhead < nearest.Distance)
						nearest = new AirspaceWarning(passed, penetration, distanceAhead, penetration.EnteredPosition, parameters.Track,
							parameters.GetAltitude(penetration.EnteredDistance), navigationData);
					break;
				}
			}

			return nearest;
		}

		/// <summary>
		/// Which airspace the navigation options ask to be warned about, as the planning warnings
		/// judge it: airspace hidden by the chart's applicability settings never is.
		/// </summary>
		bool ShouldWarnAboutAirspace(AirspaceEntity airspace)
		{
			if (!mappingOptions.CurrentMappingOptions.AirspacePassesApplicabilityControls(airspace))
				return false;

			if (airspace.IsParachuteDropzone())
				return options.WarnAboutParachuteDropzones;
			if (airspace.IsWinchLaunching())
				return true;
			if (AirspaceEntity.IsTransponderMandatoryZone(airspace))
				return options.WarnAboutTmz;
			if (AirspaceEntity.IsRadioMandatoryZone(airspace))
				return options.WarnAboutRmz;

			switch (airspace.Type)
			{
				case AirspaceType.ProhibitedArea:
				case AirspaceType.RestrictedArea:
				case AirspaceType.DangerArea:
					return options.WarnAboutDangerProhibitedRestricted;
				case AirspaceType.Sporting:
				case AirspaceType.TemporaryReservation:
					return options.WarnAboutSporting;
				case AirspaceType.Class:
				case AirspaceType.Controller:
				case AirspaceType.Control:
				case AirspaceType.CtrCta:
					switch (airspace.Classification)
					{
						case AirspaceClassification.A:
							return options.WarnAboutClassA;
						case AirspaceClassification.B:
						case AirspaceClassification.C:
						case AirspaceClassification.D:
							return options.WarnAboutClassBToD;
						case AirspaceClassification.E:
						case AirspaceClassification.F:
							return options.WarnAboutClassEAndF;
						default:
							return false;
					}
				case AirspaceType.Matz:
					return options.WarnAboutMatz;
				case AirspaceType.Atz:
					return options.WarnAboutAtz;
				case AirspaceType.Military:
				case AirspaceType.Clearance:
				case AirspaceType.Notam:
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Tracks the warned-about airspace the present position lies in, from the penetrations
		/// that span the present position (the end of the leg behind), and reports the changes.
		/// </summary>
		void UpdateInsideAirspace(PenetrationCalculationResults results, InFlightParameters parameters)
		{
			if (!gpsServices.IsDeviceOpen)
			{
				insideAirspace.Clear();
				return;
			}
			// Without results (stopped, or no fix) the last known state is kept.
			if (parameters == null || results.GeometryEntityResults == null)
				return;

			List<AirspaceEntity> inside = new List<AirspaceEntity>();
			double here = parameters.StartBufferDistance;
			foreach (PassedGeometryEntity<AirspaceEntity> passed in results.GeometryEntityResults)
			{
				if (!passed.Penetrated || passed.Penetrations == null || !ShouldWarnAboutAirspace(passed.Airspace))
					continue;

				foreach (PassedEntityPenetration penetration in passed.Penetrations)
				{
					if (penetration.EnteredDistance <= here && penetration.ExitedDistance >= here)
					{
						inside.Add(passed.Airspace);
						break;
					}
				}
			}

			List<AirspaceEntity> entered = inside.FindAll(a => !insideAirspace.Contains(a));
			List<AirspaceEntity> exited = insideAirspace.FindAll(a => !inside.Contains(a));
			insideAirspace = inside;

			if (exited.Count != 0 && AirspaceExited != null)
				AirspaceExited(this, new AirspaceEventArgs(exited));
			if (entered.Count != 0 && AirspaceEntered != null)
				AirspaceEntered(this, new AirspaceEventArgs(entered));
		}

		bool IsOnCourse()
		{
			return courseGuard.Course != null && Math.Abs(courseGuard.CourseDetails.CrossTrackError) <= options.OnCourseThreshold;
		}

		OffCourseWarning GetOffCourseWarning()
		{
			if (courseGuard.Course == null || situationService.Situation != FlightSituation.Flying)
			{
				offCourse = false;
				return null;
			}

			// Off course beyond the threshold, and on course again only within half of it.
			double distanceOffTrack = Math.Abs(courseGuard.CourseDetails.CrossTrackError);
			if (!offCourse && distanceOffTrack > options.OffCourseThreshold)
			{
				offCourse = true;
				offCourseWarningDismissed = false;
				++offCourseVersion;
			}
			else if (offCourse && distanceOffTrack <= options.OnCourseThreshold)
			{
				offCourse = false;
			}

			if (!offCourse || offCourseWarningDismissed)
				return null;

			OffCourseWarning current = warning as OffCourseWarning;
			if (current != null && current.Version == offCourseVersion)
				return current;
			return new OffCourseWarning(courseGuard, offCourseVersion);
		}

		FlyingWarning GetReminderWarning()
		{
			Reminder reminder = reminderService.ActiveReminder;
			if (reminder == null)
				return null;

			// A timer's reminder shows while the timer is due; resetting the timer's counter (the
			// banner's dismiss) ends it, and the reminder with it.
			TimerReminder timerReminder = reminder as TimerReminder;
			if (timerReminder != null)
			{
				if (!timerReminder.Timer.Due())
				{
					reminderService.DismissReminder(timerReminder);
					return null;
				}

				TimerWarning current = warning as TimerWarning;
				if (current != null && current.Timer == timerReminder.Timer)
					return current;
				return new TimerWarning(timerReminder.Timer, ++timerWarningVersion);
			}

			ReminderWarning currentReminder = warning as ReminderWarning;
			if (currentReminder != null && currentReminder.Reminder == reminder)
				return currentReminder;
			return new ReminderWarning(reminder);
		}
	}
}
