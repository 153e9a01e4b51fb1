/*
 * Builds and wires together the in-flight navigation services around one shared NavigationData and
 * GpsServices pair, then reacts to their events with speech, alerts, reminders and map option
 * changes. The constructor creates each service in dependency order, passing earlier ones into
 * later ones, and subscribes handlers for altitude, position, GPS device state, course, runway,
 * warning, METAR and logging events. Opening or closing the GPS device switches the object between
 * planning and flight mode, and the timers, map follow, clipping, NOTAM filtering, night airspace
 * and the device manager follow that state. The route editing methods (shortcut, divert and
 * direct-to) rewrite the current journey's legs between BeginBulkChanges and EndBulkChanges calls.
 * A static factory builds a GPS simulator, and the simulator timer then steers and climbs that
 * simulator's aircraft along the route.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Aviation.Weather;
using Garvelix.Mapping;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Navigation.Instruments;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.Properties;

namespace Garvelix.PelroZo.Navigation
{
    /// <summary>
    /// Holds together all the navigation and inflight services for the application.
    /// </summary>
    class NavigationServices
    {
        /// <summary>
        /// Source of the options, data, planning and interface objects; several fields below are
        /// copied from it once in the constructor, while Options is read through it on every get.
        /// </summary>
        ApplicationEnvironment environment;

        private Trip trip;
        private DataManager dataManager;
        private PlanningServices planningServices;
        private MappingOptions mappingOptions;
        private AircraftDisplayOptions aircraftDisplayOptions;
        private NavigationOptions navigationOptions;
        private Options options;
        private InstrumentOptions instrumentOptions;
        private DocumentManagement documentManagement;
        private WaypointManager waypointManager;
        private AtmosphericModelManager atmosphericModel;

        /// <summary>
        /// Ticks once a minute to refresh NOTAM filter dates and night airspace;
        /// OnGpsDeviceStateChanged enables it only while the GPS device is open.
        /// </summary>
        private IndependentTimer flyingMinuteTimer;
        /// <summary>
        /// Ticks every second to steer and climb the simulated aircraft; OnGpsDeviceStateChanged
        /// enables it only while the open primary device is a GpsSimulator.
        /// </summary>
        private IndependentTimer flyingSimulatorTimer;

        /// <summary>
        /// Live navigation state handed to most of the services below and read by the handlers here
        /// for position, track and altitude.
        /// </summary>
        private NavigationData navigationData;
        private GpsServices gpsServices;
        private NavigationPenetrationCalculation penetrationCalculation;
        private ApproachingFeaturesData approachingFeaturesData;
        private CourseGuard courseGuard;
        private JourneyLogger journeyLogger;
        private WarningService warningService;
        private ApproachServices extendedCentreline;
        private SituationService situationService;
        private GroundSituationService groundSituationService;

        private ReminderService reminderService;
        private TimerService timerService;
        private TurningpointReminderService turningpointReminderService;
        private GlideSafe glideSafe;

        private OtherAircraftService otherAircraftService;
        private GroundstationMonitoring groundstationMonitoring;
        private RadarService radarService;
        private AutoPlateLoader autoPlateLoader;


        /// <summary>
        /// Created when the GPS device opens and set back to null when it closes, so every reader
        /// must allow for null.
        /// </summary>
        private NavigationDeviceManager deviceManager;

        /// <summary>
        /// Created lazily by the TacticalRainfallOverlay property.
        /// </summary>
        private TacticalRainfallOverlay tacticalRainfallOverlay;


        /// <summary>
        /// Each service is created before the services that take it as an argument: for example,
        /// courseGuard comes before journeyLogger, and both come before warningService.
        /// </summary>
        public NavigationServices(ApplicationEnvironment environment, Trip trip, DataManager dataManager, WarningThresholdOptions thresholdOptions)
        {
            this.environment = environment; 
            this.trip = trip;
            this.dataManager = environment.DataManager;
            this.planningServices = environment.PlanningServices;
            this.mappingOptions = environment.Options.MappingOptions;
            this.aircraftDisplayOptions = environment.Options.AircraftDisplayOptions;
            this.documentManagement = environment.DocumentManagement;
            this.navigationOptions = environment.Options.NavigationOptions;
            this.instrumentOptions = environment.Options.InstrumentOptions;
            this.options = environment.Options;
            this.waypointManager = environment.DataManager.WaypointManager;
            this.atmosphericModel = environment.AtmosphericModelManager;

            // Neither timer's enabled state is set here; OnGpsDeviceStateChanged sets it from
            // whether the GPS device is open.
            this.flyingMinuteTimer = new IndependentTimer(TimeSpan.FromMinutes(1.0));
            this.flyingMinuteTimer.Tick += OnFlyingMinuteTimerTick;
            this.flyingSimulatorTimer = new IndependentTimer(TimeSpan.FromSeconds(1.0), OnFlyingSimulatorTimerTick);

            // This single instance is shared by every service built below, so they all see the
            // same live state.
            this.navigationData = new NavigationData();
            this.gpsServices = new GpsServices(this.navigationData, environment);

            this.reminderService = new ReminderService(this.gpsServices);
            this.situationService = new SituationService(this.gpsServices, this.navigationData, dataManager, trip);
            this.groundSituationService = new GroundSituationService(situationService, this.navigationData);
            this.penetrationCalculation = new NavigationPenetrationCalculation(dataManager, this.NavigationData, this.GpsServices, this.SituationService, thresholdOptions);
            this.approachingFeaturesData = new ApproachingFeaturesData(dataManager, this.navigationData, this.gpsServices, this.situationService, thresholdOptions);
            this.courseGuard = new CourseGuard(this.planningServices, this.navigationData, this.situationService);
            this.journeyLogger = new JourneyLogger(environment.PlanningServices, this.gpsServices, this.navigationData, this.situationService, this.courseGuard);
            this.warningService = new WarningService(this.gpsServices, this.situationService, this.penetrationCalculation,
                this.NavigationData, environment.Options.NavigationOptions, thresholdOptions, environment.Options.MappingOptions,
                this.courseGuard, this.reminderService, planningServices, journeyLogger);
            this.timerService = new TimerService(this.situationService, this.reminderService, this.warningService);
            this.turningpointReminderService = new TurningpointReminderService(this.reminderService, this.courseGuard, this.gpsServices, dataManager.WaypointManager);
            this.extendedCentreline = new ApproachServices(environment.PlanningServices, this.courseGuard, this.situationService, dataManager.WaypointManager, environment.Options.ExtendedCentrelineOptions, this.navigationData);
            this.glideSafe = new GlideSafe(this.navigationData, dataManager, this.atmosphericModel, this.trip, environment.Options.GlideSafeOptions);

            this.otherAircraftService = new OtherAircraftService(this.trip, this.navigationData, this.situationService);
            this.groundstationMonitoring = new GroundstationMonitoring(this.navigationData);
            this.radarService = new RadarService(this.otherAircraftService, dataManager, this.navigationData, this.situationService, this.gpsServices,
                this.warningService, environment.AtmosphericModelManager, environment.Options.NavigationOptions);
            this.autoPlateLoader = new AutoPlateLoader(
                environment.PlanningServices, this.navigationData, this.planningServices.PlateDownloadManager, environment.Options.PlateFilteringOptions,
                environment.Options.NavigationOptions);

            // Open the geoid 30 data
            string geoidDatFilename = Path.Combine(dataManager.PackagedResourcesPath, "GEOID30.DAT");
            // The geoid table is optional. When the packaged file is absent, gpsServices.Geoid is
            // left as it was.
            if (FileSystem.FileExists(geoidDatFilename))
            {
                var geoidDatStream = File.OpenRead(geoidDatFilename);
                gpsServices.Geoid = new GeoidLookupTable30(geoidDatStream);
            }

            // Applies the configured voice now; OnSpeechSynthesisOptionsChanged reapplies it when
            // the speech options change.
            this.SetSpeechSynthesisVoice();

            // Handlers are attached only after every field above is assigned, so no handler runs
            // against an unassigned service.
            this.navigationData.GetAltitudeMonitor(100f).ValueChanged += this.OnAltitudeChanged;
            this.navigationData.GetPositionMonitor(10.0).ValueChanged += this.OnPositionChanged;
            this.gpsServices.DeviceStateChanged += OnGpsDeviceStateChanged;
            this.courseGuard.CourseChanged += OnCourseChanged;
            this.mappingOptions.OptionsChanged += OnMappingOptionsChanged;
            this.groundSituationService.InsideRunwayChanged += OnInsideRunwayChanged;
            this.warningService.WarningChanged += OnWarningChanged;
            this.warningService.AlertActivated += OnAlertActivated;
            this.options.SpeechSynthesisOptions.OptionsChanged += OnSpeechSynthesisOptionsChanged;
            this.environment.TafMetarContainer.MetarAdded += OnMetarChanges;
            this.journeyLogger.LoggingStopped += OnLoggingStopped;

            // Sets the initial IFR flag; OnMappingOptionsChanged keeps it in step when the chart
            // features change later.
            this.warningService.Ifr = this.mappingOptions.Features == ChartFeatures.Ifr;

        }

        /// <summary>
        /// When a flight log ends while the GPS device is open, checks whether the flight crossed
        /// between countries. It does this by comparing the country codes of the FIRs that contain
        /// the log's start position and last position. An invalid position or a missing FIR ends
        /// the check without any reminder.
        /// </summary>
        private void OnLoggingStopped(object sender, FlightLogEventArgs e)
        {
            if (!gpsServices.IsDeviceOpen) return;
            var log = e.FlightLog;
            if (!EarthPosition.IsValid(log.StartPosition) || !EarthPosition.IsValid(log.LastPosition)) return; // Can't get locations for start and stop

            IcaoEntity startFir = dataManager.AirspaceManager.GetFirFromPoint(log.StartPosition);
            IcaoEntity endFir = dataManager.AirspaceManager.GetFirFromPoint(log.LastPosition);
            if (startFir is null || endFir is null) return; // Can't find the firs

            string startFirCountry = IcaoCountry.GetCountryCodeFromIdentifier(startFir.Identifier);
            string endFirCountry = IcaoCountry.GetCountryCodeFromIdentifier(endFir.Identifier);
            // Equal country codes mean a domestic flight, so no usage is recorded and no reminder
            // is queued.
            if (startFirCountry == endFirCountry) return; // Not international
            ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.LoggedInternationalFlight);

            // If the destination country code resolves, the reminder has the title "Welcome to
            // <name>" and the flight plan text as content. Otherwise the flight plan text becomes
            // the title and the content is null.
            IcaoCountry destinationCountry = IcaoCountry.Find(endFirCountry);
            string closeFpl = "Remember to close your flightplan";
            string title = destinationCountry is not null ? "Welcome to " + destinationCountry.Name : closeFpl;
            string content = destinationCountry is not null ? closeFpl : null;
            var r = new SimpleReminder(title, content);
            this.reminderService.EnqueueReminder(r);
        }

        /// <summary>
        /// True only while the GPS device is open and a device manager exists, and then only when
        /// the device manager itself reports it can send.
        /// </summary>
        public bool CanSendFrequencyToRadio
        {
            get
            {
                if (!this.gpsServices.IsDeviceOpen || this.deviceManager == null)
                    return false;

                return this.deviceManager.CanSendFrequencyToRadio;
            }
        }

        public PlanningServices PlanningServices { get { return planningServices; } }

        public Trip Trip { get { return trip; } }

        public Options Options { get { return environment.Options; } }

        public DataManager DataManager { get { return dataManager; } }

        /// <summary>
        /// Announces METAR changes only in flight mode, and only for airfields in the planning
        /// services' interested list. Each matching change goes into one of two spoken lists:
        /// "worse" when both old and new reports exist and the conditions category dropped,
        /// otherwise "new", which includes a first report with no old METAR. Example: airfield A
        /// going from Good to Marginal and a first report at airfield B give "Worsening me-tar
        /// received for A" and then "New me-tar received for B".
        /// </summary>
        private void OnMetarChanges(object sender, MetarChangesEventArgs e)
        {
            if (!gpsServices.IsDeviceOpen) return;

            try
            {
                var newMetars = new List<string>();
                var worseMetars = new List<string>();
                List<Aerodrome> interestedAirfields = planningServices.GetInterestedAirfields(false);
                foreach (var metar in e.MetarChanges)
                {
                    // Takes the first interested airfield whose IcaoEntity equals the change's
                    // entity; changes for any other station are skipped.
                    Aerodrome airfield = interestedAirfields.Where(a => a.IcaoEntity == metar.Entity).FirstOrDefault();
                    if (airfield is null) continue;

                    if (metar.OldMetar is not null && metar.NewMetar is not null && IsNewMetarWorseThanOldMetar(metar.OldMetar, metar.NewMetar))
                    {
                        worseMetars.Add(airfield.Name);
                    }
                    else
                    {
                        newMetars.Add(airfield.Name);
                    }
                }

                if (worseMetars.Count > 0)
                {
                    string names = string.Join(", ", worseMetars);
                    // Worsening announcements are queued before new ones, so they are enqueued
                    // first.
                    SpeechQueue.Instance.EnqueueSpeech(new SpeechItem("Worsening me-tar received for " + names));
                }

                if (newMetars.Count > 0)
                {
                    string names = string.Join(", ", newMetars);
                    SpeechQueue.Instance.EnqueueSpeech(new SpeechItem("New me-tar received for " + names));
                }
            }
            catch (Exception ex)
            {
                // Any failure while building or queuing the announcements is logged under this tag
                // and swallowed, so it does not propagate to the event source.
                CrashReporter.LogException(ex, "OnMetarAdded");
            }
        }

        /// <summary>
        /// Returns true only for a drop in VFR category, judged with the weather warning options:
        /// Good to Marginal, Good to Bad, or Marginal to Bad. Every other pair returns false, for
        /// example Bad to Good, Marginal to Marginal, or any pair involving a category outside
        /// these three.
        /// </summary>
        private bool IsNewMetarWorseThanOldMetar(Metar oldMetar, Metar newMetar)
        {
            VfrConditionsType type1 = WeatherWarningOptions.GetVfrConditionsWithUnknown(oldMetar, environment.Options.WeatherWarningOptions);
            VfrConditionsType type2 = WeatherWarningOptions.GetVfrConditionsWithUnknown(newMetar, environment.Options.WeatherWarningOptions);
            if (type1 == VfrConditionsType.Good)
            {
                if (type2 == VfrConditionsType.Bad || type2 == VfrConditionsType.Marginal)
                {
                    return true;
                }
            }

            if (type1 == VfrConditionsType.Marginal && type2 == VfrConditionsType.Bad)
            {
                return true;
            }

            return false;
        }

        private void OnSpeechSynthesisOptionsChanged(object sender, EventArgs e)
        {
            this.SetSpeechSynthesisVoice();
        }

        private void SetSpeechSynthesisVoice()
        {
            SpeechQueue.Instance.SetVoice(options.SpeechSynthesisOptions.WindowsVoice);
        }

        /// <summary>
        /// Speaks the warning service's current alert sound at Normal priority. This happens only
        /// when sound for warnings is enabled and an alert is present.
        /// </summary>
        private void OnAlertActivated(object sender, AlertEventArgs e)
        {
            if (!this.environment.Options.NavigationOptions.ProduceSoundForWarnings)
            {
                return;
            }

            if (this.warningService.CurrentAlert != null)
            {
                SpeechQueue.Instance.EnqueueSpeech(new SpeechItem(this.warningService.CurrentAlert.Sound, null, SpeechPriority.Normal));
            }
        }
        
        /// <summary>
        /// Turns the current warning into a speech item, respecting the separate sound and speech
        /// options. Nothing is queued when there is no warning or when both options are off.
        /// </summary>
        private void OnWarningChanged(object sender, EventArgs e)
        {
            if (this.warningService.Warning == null)
            {
                return;
            }

            if (!this.environment.Options.NavigationOptions.ProduceSoundForWarnings && !this.environment.Options.NavigationOptions.ProduceSpeechForWarnings)
            {
                return;
            }

            // A traffic warning for a known aircraft is left to the radar when radar is enabled
            // and neither general silence nor a temporary silence for that aircraft applies. In
            // every other case it is spoken here like any other warning.
            TrafficWarning trafficWarning = this.warningService.Warning as TrafficWarning;
            if (trafficWarning != null && trafficWarning.Aircraft != null && environment.Options.NavigationOptions.EnableRadar)
            {
                if (!radarService.IsGeneralSilence && !radarService.IsTemporarilySilenced(trafficWarning.Aircraft.UniqueIdentifier))
                {
                    // We should play it through radar
                    return;
                }
            }

            SpeechItem speech = this.warningService.Warning.ProduceSound(this.navigationData);
            if (speech == null)
            {
                return;
            }
            
            // With only speech enabled, the sound is cleared to None; with only sound enabled, the
            // phrase is cleared. The case with both off has already returned above.
            if (!this.environment.Options.NavigationOptions.ProduceSoundForWarnings)
            {
                speech.Sound = SkyDemonSound.None;
            }
            if (!this.environment.Options.NavigationOptions.ProduceSpeechForWarnings)
            {
                speech.Phrase = null;
            }

            SpeechQueue.Instance.EnqueueSpeech(speech);
        }

        /// <summary>
        /// Announces which runway the aircraft has entered, naming the runway end whose threshold
        /// is nearer.
        /// </summary>
        private void OnInsideRunwayChanged(object sender, EventArgs e)
        {
            Runway runway = this.groundSituationService.InsideRunway;
            if (runway == null)
            {
                return;
            }
            
            if (this.situationService.Situation == FlightSituation.Stopped)
            {
                // Ignore aircraft having just stopped - extrapolated position may take them away
                if (this.situationService.LastChangeTime.AddMilliseconds(100) > DateTime.UtcNow)
                {
                    return;
                }
            }

            // Only speak if we know where the aircraft is, which surface it considers to be active and its options to produce the speech are set
            if (runway != null && this.navigationData.Position != EarthPosition.Unknown 
                && this.options.NavigationOptions.ProduceSpeechForWarnings)
            {
                // The nearer threshold picks the identifier spoken: nearer the far threshold gives
                // FarIdentifier, otherwise BaseIdentifier. A tie goes to the base end, and so does
                // an empty far-end identifier.
                EarthPosition baseThreshold = runway.BaseThresholdPosition;
                EarthPosition farThreshold = runway.FarThresholdPosition;
                double baseDistance = GreatCircle.CalculateDistance(this.navigationData.Position, baseThreshold);
                double farDistance = GreatCircle.CalculateDistance(this.navigationData.Position, farThreshold);

                string spokenText;
                if (farDistance < baseDistance 
                    && runway.FarEnd.Identifier.Length != 0) // Don't speak it for invalid identifiers
                {
                    spokenText = "Entered Runway " + SpeechFormatter.Current.FormatRunwayIdentifier(runway.FarIdentifier);
                }
                else
                {
                    spokenText = "Entered Runway " + SpeechFormatter.Current.FormatRunwayIdentifier(runway.BaseIdentifier);
                }

                SpeechQueue.Instance.EnqueueSpeech(new SpeechItem(spokenText, SpeechPriority.Normal));
            }
        }

        /// <summary>
        /// Created with the weather warning options on first access; the same instance is returned
        /// on every later get.
        /// </summary>
        public TacticalRainfallOverlay TacticalRainfallOverlay
        {
            get
            {
                if (this.tacticalRainfallOverlay == null)
                {
                    this.tacticalRainfallOverlay = new TacticalRainfallOverlay(environment.Options.WeatherWarningOptions);
                }

                return this.tacticalRainfallOverlay;
            }
        }

        /// <summary>
        /// Keeps the warning service's IFR flag matching the chart features selected in the mapping
        /// options.
        /// </summary>
        private void OnMappingOptionsChanged(object sender, EventArgs e)
        {
            this.warningService.Ifr = this.mappingOptions.Features == ChartFeatures.Ifr;
        }

        /// <summary>
        /// Builds and starts a GPS simulator placed according to the selected journey and the map
        /// view. A map scale of 25000 or less counts as VFR scale: the aircraft then starts at zero
        /// speed, preferably on a runway end. At larger scales it starts at the journey's true
        /// airspeed at its planned level. Example: at scale 50000 with a route, the simulator
        /// starts at the first leg's start position, on that leg's track, with cruise speed and the
        /// takeoff elevation.
        /// </summary>
        public static GpsSimulator CreateSimulator(ApplicationEnvironment environment)
        {
            // need to work out position, level, and speed.
            GpsSimulator simulator;

            Journey journey = environment.Trip.SelectedJourney;
            DataManager dataManager = environment.DataManager;
            MapView mapView = environment.Interface.MapController.MapView;

            bool isVfrScale = mapView.Projection.Scale <= 25000;

            float startSpeed = isVfrScale ? 0 : (float)journey.CruiseProfile.GetTrueAirspeed(journey.Level.GetAltitude(0));

            if (journey.Legs.Count != 0)
            {
                // Start the simulator at the beginning of the route
                RhumbLineLeg firstLeg = journey.Legs[0];
                EarthPosition startPosition = firstLeg.Start.Position;
                float heading = (float)firstLeg.Track;

                if (isVfrScale)
                {
                    // At VFR scale, a runway end near the route start may replace the start
                    // position and supply its own heading.
                    startPosition = FindAppropriateSimulatorStartPosition(environment.DataManager.WaypointManager.AerodromeManager, startPosition, out heading);
                }

                // A NaN heading means no usable runway end was found, so the first leg's track is
                // restored.
                if (float.IsNaN(heading))
                {
                    heading = (float)firstLeg.Track;
                }

                // Starts at the takeoff or landing elevation of the chosen position at any scale,
                // even when the start speed is not zero.
                float altitude = (float)environment.Trip.DataSupply.GetTakeoffOrLandingElevation(startPosition);

                simulator = new GpsSimulator(
                    environment.InFlightServices.OtherAircraftService, 
                    dataManager.TerrainElevation, environment.AtmosphericModelManager,
                    startPosition,
                    altitude, startSpeed, heading);
            }
            else
            {
                // There is no route, just start the simulator roughly in the centre of the 
                // map view.
                EarthPosition position;
                float heading;
                // Without legs, starts near the map centre, on a runway end when an aerodrome is
                // close enough.
                position = FindAppropriateSimulatorStartPosition(environment.DataManager.WaypointManager.AerodromeManager, mapView.Projection.CentrePoint, out heading);
                // Inside KrakenRegion, the heading points at the last monster named "Kraken" in
                // the environment's list, when one exists; this replaces any runway heading.
                if (ApplicationEnvironment.KrakenRegion.Contains(position)) // Find the Kraken
                {
                    Monster kraken = null;
                    foreach (Monster monster in environment.Monsters)
                    {
                        if (monster.Name == "Kraken")
                        {
                            kraken = monster;
                        }
                    }

                    if (kraken != null)
                    {
                        heading = (float)GreatCircle.CalculateHeading(position, kraken.Position);
                    }
                }
                else if (float.IsNaN(heading))
                {
                    // Outside that region and with no runway heading, a random heading in the
                    // range 0 to 360 is used.
                    heading = (float)(new Random().NextDouble() * 360.0);
                }

                // Starts at the terrain elevation at the position, raised by 1000 at non-VFR
                // scales so the aircraft starts above the ground.
                float altitude = dataManager.TerrainElevation.GetPreciseElevationFeet(position);

                if (!isVfrScale)
                {
                    altitude += 1000;
                }    
                
                simulator = new GpsSimulator(environment.InFlightServices.OtherAircraftService,
                    dataManager.TerrainElevation, environment.AtmosphericModelManager, position,
                    altitude, startSpeed, heading);
            }

            // The simulator's aircraft is started before the simulator is returned to the caller.
            simulator.Aircraft.Start();

            return simulator;
        }

        /// <summary>
        /// Returns the threshold of a randomly chosen usable runway end of the nearest aerodrome
        /// within 1.0 of the default position, and sets heading to that end's true bearing. Runway
        /// ends with an invalid threshold or a NaN bearing are discarded. If there is no aerodrome
        /// or no usable end remains, the default position is returned with heading NaN, which the
        /// callers test for.
        /// </summary>
        private static EarthPosition FindAppropriateSimulatorStartPosition(AerodromeManager aerodromeManager, EarthPosition defaultStartPosition, out float heading)
        {
            // If there's an aerodrome nearby then start at one of its runway ends
            // going in the wind direction.
            heading = float.NaN;
            Aerodrome aerodrome = aerodromeManager.FindNearest(defaultStartPosition, 1.0);

            if (aerodrome is not null)
            {
                List<RunwayEnd> options = new List<RunwayEnd>(aerodrome.RunwayEnds);
                options.RemoveAll(delegate(RunwayEnd r) { return !EarthPosition.IsValid(r.ThresholdPosition) || double.IsNaN(r.GetTrueBearing()); });

                if (options.Count != 0)
                {
                    Random random = new Random();
                    RunwayEnd runwayEnd = options[random.Next(options.Count)]; // Pick one randomly

                    heading = (float)runwayEnd.GetTrueBearing();
                    return runwayEnd.ThresholdPosition;
                }
            }

            return defaultStartPosition;
        }

        /// <summary>
        /// When the active course changes in flight, alerts the pilot to turn if the current track
        /// is 15 degrees or more off the bearing to the new course's finish and that finish is at
        /// least 1.0 away. Example: track 090, bearing 110 and distance 5 give an alert; a bearing
        /// of 100 gives none.
        /// </summary>
        private void OnCourseChanged(object sender, EventArgs e)
        {
            if (!this.navigationOptions.AlertForTurning)
            {
                return;
            }

            if (this.courseGuard.Course == null || !this.situationService.IsFlying)
            {
                return;
            }
            
            if (float.IsNaN(this.navigationData.Track) || this.navigationData.Position == EarthPosition.Unknown)
            {
                return;
            }

            // Track on this leg
            double bearingToNextTurningpoint = GreatCircle.CalculateHeading(this.navigationData.Position, this.courseGuard.Course.Finish.Position);
            double distanceToNextTurningpoint = GreatCircle.CalculateDistance(this.navigationData.Position, this.courseGuard.Course.Finish.Position);
            if (Math.Abs(BearingUtilities.GetDifference((double)this.navigationData.Track, bearingToNextTurningpoint)) >= 15.0
                && distanceToNextTurningpoint >= 1.0)
            {
                string nextTurningpointName = "Next Waypoint";
                // Falls back to the generic "Next Waypoint" name when no waypoint resolves at or
                // near the finish position.
                Waypoint waypoint = this.waypointManager.ResolveOrFindCloseWaypoint(this.courseGuard.Course.Finish.Position);
                if (waypoint != null)
                {
                    nextTurningpointName = waypoint.Name;
                }

                bool isHeading = false;

                // Turn into a heading if there is a good wind.
                if (!float.IsNaN(this.navigationData.Altitude))
                {
                    // When the altitude and a valid wind are known, the bearing is replaced by the
                    // heading that makes good that bearing at the course's cruise true airspeed.
                    var wind = this.atmosphericModel.GetWind(DateTime.UtcNow, this.navigationData.Position, VerticalPosition.Altitude((int)this.navigationData.Altitude));
                    if (wind != Velocity.Invalid)
                    {
                        double tas = this.courseGuard.Course.EffectiveCruiseProfile.GetTrueAirspeed(navigationData.Altitude);
                        Velocity headingAndSpeed = Velocity.FindHeadingAndGroundspeed(wind, bearingToNextTurningpoint, tas);
                        if (headingAndSpeed != Velocity.Invalid)
                        {
                            bearingToNextTurningpoint = headingAndSpeed.Direction;
                            isHeading = true;
                        }
                    }
                }

                string unit = "T";

                // Magnetic is used when the display is set to magnetic, and always for a
                // wind-corrected heading. Example: 110 true with a declination of 3 becomes 107,
                // with unit "M".
                if (this.instrumentOptions.TrackDisplayType == TrackDisplayType.DegreesMagnetic || isHeading)
                {
                    MagneticDeclinationWarning warning;
                    float declination = (float)this.dataManager.MagneticDeclination.CalculateDeclination(DateTime.Now, (float)this.navigationData.Position.LatitudeInDegrees, (float)this.navigationData.Position.LongitudeInDegrees,
                        this.navigationData.Altitude, out warning);
                    bearingToNextTurningpoint -= declination;
                    unit = "M";
                }

                string warningString;
                if (isHeading)
                {
                    warningString = string.Format(LanguageStrings.NoticeTurnForWaypointHeading, nextTurningpointName, FormattingOptions.Default.FormatAngle(bearingToNextTurningpoint, true) + unit);
                }
                else
                {
                    warningString = string.Format(LanguageStrings.NoticeTurnForWaypointTrack, nextTurningpointName, FormattingOptions.Default.FormatAngle(bearingToNextTurningpoint, true) + unit);
                }
                this.warningService.AddAlert(new Alert(warningString, SkyDemonSound.Information));
            }
        }

        /// <summary>
        /// Nearby aerodromes come first in the result, and interested planned airfields follow,
        /// each added once thanks to the Contains check. With an unknown position the nearby search
        /// is skipped, so only the planned airfields are returned.
        /// </summary>
        public IEnumerable<Aerodrome> GetRouteDirectTargets(Journey journey, WaypointManager waypointManager)
        {
            // Add 50 (nm) airfields nearest to the aircraft, fall back on 100 if there are no airfields within 50.
            List<Aerodrome> answer = new List<Aerodrome>();
            if (this.navigationData.Position != EarthPosition.Unknown)
            {
                answer.AddRange(waypointManager.AerodromeManager.FindWithin(this.navigationData.Position, 50.0));
                if (answer.Count == 0)
                {
                    answer.AddRange(waypointManager.AerodromeManager.FindWithin(this.navigationData.Position, 100.0));
                }
            }

            // Add planned aerodromes
            foreach (Aerodrome aerodrome in this.planningServices.GetInterestedAirfields(false))
            {
                if (!answer.Contains(aerodrome))
                {
                    answer.Add(aerodrome);
                }
            }

            return answer;
        }

        /// <summary>
        /// Public form of the check that discards the leg indexes.
        /// </summary>
        public static bool CanTakeShortcut(CourseGuard courseGuard, EarthPosition position)
        {
            int navigatingLegIndex, shortcutLegIndex;
            return CanTakeShortcut(courseGuard, position, out navigatingLegIndex, out shortcutLegIndex);
        }

        /// <summary>
        /// Succeeds when the position lies within 0.1 of the finish of the active leg or of any
        /// later leg. It then outputs the active leg's index and the index of the first such leg.
        /// When it returns false, the output indexes carry no meaning for callers.
        /// </summary>
        private static bool CanTakeShortcut(CourseGuard courseGuard, EarthPosition position, out int navigatingLegIndex, out int shortcutLegIndex)
        {
            navigatingLegIndex = 0;
            shortcutLegIndex = 0;

            if (courseGuard.Course == null)
            {
                return false;
            }

            Journey journey = courseGuard.Course.Journey;

            // Does this position lie on an imminent course?
            navigatingLegIndex = journey.Legs.IndexOf(courseGuard.Course);
            if (navigatingLegIndex == -1)
            {
                return false;
            }

            for (int i = navigatingLegIndex; i < journey.Legs.Count; i++)
            {
                if (GreatCircle.CalculateDistance(journey.Legs[i].Finish.Position, position) < 0.1)
                {
                    shortcutLegIndex = i;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Cuts the route from the active leg to the matched leg. Legs between them are removed
        /// from the highest index down, so lower indexes stay valid. A leg at the current position
        /// is then inserted where the active leg was. Example: with legs L0 to L3, active 1 and
        /// match 3, L2 and L1 are removed giving L0,L3, and the insert gives L0,current,L3.
        /// </summary>
        public bool TakeShortcut(EarthPosition targetPosition)
        {
            if (this.navigationData.Position == EarthPosition.Unknown)
            {
                return false;
            }

            int navigatingLegIndex, shortcutLegIndex;
            if (!CanTakeShortcut(courseGuard, targetPosition, out navigatingLegIndex, out shortcutLegIndex))
            {
                return false;
            }

            Journey journey = courseGuard.Course.Journey;

            journey.BeginBulkChanges();

            for (int i = shortcutLegIndex - 1; i >= navigatingLegIndex; i--)
            {
                journey.Legs.RemoveAt(i);
            }

            journey.Legs.Insert(navigatingLegIndex, new RhumbLineLeg(new Turningpoint(this.navigationData.Position)));
            
            journey.EndBulkChanges();

            return true;
        }

        /// <summary>
        /// Public form of the check that discards the leg indexes.
        /// </summary>
        public static bool CanDivertBy(DataManager dataManager, CourseGuard courseGuard, EarthPosition position)
        {
            int navigatingLegIndex, targetLegIndex;
            return CanDivertBy(dataManager, courseGuard, position, out navigatingLegIndex, out targetLegIndex);
        }

        /// <summary>
        /// Allows a divert only through a reporting point or town resolved at the position. The
        /// position must lie on a leg found by CourseGuard.GetNavigatingLeg using the course track,
        /// and that leg must be the active leg or a later one.
        /// </summary>
        private static bool CanDivertBy(DataManager dataManager, CourseGuard courseGuard, EarthPosition position, out int navigatingLegIndex, out int targetLegIndex)
        {
            navigatingLegIndex = 0;
            targetLegIndex = 0;

            if (courseGuard.Course == null)
            {
                return false;
            }

            Journey journey = courseGuard.Course.Journey;

            navigatingLegIndex = journey.Legs.IndexOf(courseGuard.Course);
            if (navigatingLegIndex == -1)
            {
                return false;
            }

            Waypoint waypoint = dataManager.WaypointManager.ResolveWaypoint(position);
            if (waypoint == null || (!(waypoint is ReportingPoint) && !(waypoint is Town)))
            {
                return false;
            }
            
            // Find the leg that this position is on
            RhumbLineLeg leg = CourseGuard.GetNavigatingLeg(journey.Legs, position, (float)courseGuard.Course.Track);
            if (leg == null)
            {
                return false;
            }

            targetLegIndex = journey.Legs.IndexOf(leg);
            return targetLegIndex >= navigatingLegIndex;
        }

        /// <summary>
        /// Removes the legs from the active one up to, but not including, the target leg. It then
        /// inserts a target leg and, at the same index, a leg at the current position, so the
        /// current position ends up first. Example: with legs L0 to L3, active 1 and target 2,
        /// removing L1 gives L0,L2,L3, and the two inserts give L0,current,target,L2,L3. When the
        /// target equals the active leg, nothing is removed.
        /// </summary>
        public bool DivertBy(EarthPosition targetPosition)
        {
            if (this.navigationData.Position == EarthPosition.Unknown)
            {
                return false;
            }

            int navigatingLegIndex, targetLegIndex;
            if (!CanDivertBy(dataManager, courseGuard, targetPosition, out navigatingLegIndex, out targetLegIndex))
            {
                return false;
            }

            Journey journey = courseGuard.Course.Journey;
            
            journey.BeginBulkChanges();

            for (int i = targetLegIndex - 1; i >= navigatingLegIndex; i--)
            {
                journey.Legs.RemoveAt(i);
            }

            journey.Legs.Insert(navigatingLegIndex, new RhumbLineLeg(new Turningpoint(targetPosition)));
            journey.Legs.Insert(navigatingLegIndex, new RhumbLineLeg(new Turningpoint(this.navigationData.Position)));
            
            journey.EndBulkChanges();

            return true;
        }

        /// <summary>
        /// Tries, in order, a shortcut along the route, a divert via a reporting point or town, and
        /// finally a plain direct-to. The position check comes before the null check, so a null
        /// waypoint with an invalid position returns false instead of throwing.
        /// </summary>
        public bool RouteDirect(Trip trip, Waypoint waypoint)
        {
            if (!EarthPosition.IsValid(this.navigationData.Position))
            {
                return false;
            }

            if (waypoint == null)
            {
                throw new ArgumentNullException("waypoint");
            }

            if (CanTakeShortcut(this.courseGuard, waypoint.Position))
            {
                ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.TakeShortcut);
                return TakeShortcut(waypoint.Position);
            }

            if (CanDivertBy(this.dataManager, this.courseGuard, waypoint.Position))
            {
                ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.TakeShortcut);
                return DivertBy(waypoint.Position);
            }

            ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.DirectTo);

            // Automatically show new airfield page
            Aerodrome aerodrome = this.environment.DataManager.WaypointManager.AerodromeManager.FindNearest(waypoint.Position, 0.1);
            // Opens the airfield page when an aerodrome lies within 0.1 of the waypoint; the
            // shortcut and divert paths above return before reaching this.
            if (aerodrome != null)
            {
                this.environment.Interface.MainScreen.LaunchFeature(MajorFeature.ShowAirfieldPage, aerodrome);
            }

            // Route direct - remove everything from current leg and switch.
            if (this.courseGuard.Course != null)
            {
                Journey journey = this.courseGuard.Course.Journey;
                int navigatingLegIndex = journey.Legs.IndexOf(this.courseGuard.Course);

                if (navigatingLegIndex != -1)
                {
                    journey.BeginBulkChanges();

                    // Removes the active leg and everything after it, working back from the end,
                    // then appends a leg at the current position and one at the waypoint. Example:
                    // with legs L0 to L3 and active 2, L3 and L2 are removed, giving
                    // L0,L1,current,waypoint.
                    for (int i = journey.Legs.Count - 1; i >= navigatingLegIndex; i--)
                    {
                        journey.Legs.RemoveAt(i);
                    }

                    journey.Legs.Add(new RhumbLineLeg(new Turningpoint(this.navigationData.Position)));
                    journey.Legs.Add(new RhumbLineLeg(new Turningpoint(waypoint)));

                    // An alternate whose finish is the waypoint itself is dropped from the
                    // journey.
                    if (journey.Alternate != null && journey.Alternate.Finish.Position == waypoint.Position)
                    {
                        journey.Alternate = null;
                    }

                    journey.EndBulkChanges();

                    return true;
                }
            }

            // Start direct
            this.documentManagement.StartAgain();
            // Reached when there is no active leg on the journey. The document is started again,
            // and the selected journey becomes a two-point route from the current position to the
            // waypoint. NotifyRouteImported is called after the bulk changes end.
            trip.SelectedJourney.BeginBulkChanges();
            trip.SelectedJourney.Clear();
            trip.SelectedJourney.AddTurningpoint(this.navigationData.Position);
            trip.SelectedJourney.AddTurningpoint(waypoint.Position);
            trip.SelectedJourney.EndBulkChanges();

            documentManagement.NotifyRouteImported();

            return true;
        }

        /// <summary>
        /// Each tick steers the simulated aircraft along the active course and moves its altitude
        /// toward the planned profile. elapsedHours holds the timer interval in minutes, which is
        /// 1/60 for the one-second timer. That makes turnRate 3 degrees per tick toward the current
        /// finish, and 6 degrees when within 1.0 of it and aiming at the following leg's finish.
        /// </summary>
        private void OnFlyingSimulatorTimerTick(object sender, EventArgs e)
        {
            // The timer is enabled only while the primary device is a GpsSimulator, and this cast
            // depends on that.
            GpsSimulator simulator = (GpsSimulator)this.gpsServices.PrimaryDevice;
            float elapsedHours = (float)this.flyingSimulatorTimer.Interval.TotalMinutes;

            if (this.situationService.IsFlying && this.courseGuard.Course != null)
            {
                // Keep the simulator on the centre line
                EarthPosition pointToAimFor;
                double turnRate;
                // aim at next waypoint if we're approaching it
                if (GreatCircle.CalculateDistance(simulator.Aircraft.Position, courseGuard.Course.Finish.Position) <= 1.0
                    && courseGuard.Course.Finish.RouteStartingFrom != null && courseGuard.Course.Finish.RouteStartingFrom != courseGuard.Course.Journey.Alternate)
                {
                    // The following leg is aimed at only when it exists and is not the journey's
                    // alternate, so this branch does not aim at the alternate.
                    pointToAimFor = courseGuard.Course.Finish.RouteStartingFrom.Finish.Position;
                    turnRate = 360.0f * elapsedHours;
                }
                else
                {
                    pointToAimFor = courseGuard.Course.Finish.Position;
                    turnRate = 180.0f * elapsedHours;
                }

                // The bearing is computed as great-circle or rhumb-line to match the course type.
                double bearing = courseGuard.Course.CourseType == CourseType.GreatCircle
                    ? GreatCircle.CalculateHeading(simulator.Aircraft.Position, pointToAimFor)
                    : RhumbLine.CalculateHeading(simulator.Aircraft.Position, pointToAimFor);

                double difference = BearingUtilities.GetDifference(bearing, simulator.Aircraft.Heading);
                // The heading changes only when it is off by at least twice the turn rate, which
                // stops the aircraft hunting back and forth around the target bearing. Example: at
                // a 3-degree rate, being 10 degrees off gives a 3-degree step, while 5 degrees off
                // gives none.
                if (Math.Abs(difference) >= turnRate * 2.0)
                {
                    simulator.Aircraft.Heading += (float)(difference > 0.0 ? -turnRate : turnRate);
                }
            }

            // Set the aircraft altitude
            if (this.situationService.IsFlying && simulator.Aircraft.Speed >= 20)
            {
                double weight;
                int index;
                // When the course details map into the journey's vertical model, the target is the
                // next model entry's altitude. The aircraft climbs or descends by the profile rate
                // times elapsedHours on each tick and is clamped so it does not pass the target.
                // Example: a 600 fpm climb gives 10 feet per tick.
                if (CourseGuard.GetModelEntriesForCourseDetails(this.courseGuard.CourseDetails, out weight, out index))
                {
                    float nextHeight = this.courseGuard.CourseDetails.Leg.Journey.Model.LinearEntries[index + 1].Altitude;
                    if (nextHeight > simulator.Aircraft.Altitude)
                    {
                        simulator.Aircraft.Altitude = (float)Math.Min(simulator.Aircraft.Altitude + (float)this.trip.Aircraft.ClimbProfile.GetClimbFpm((double)simulator.Aircraft.Altitude) * elapsedHours, nextHeight);
                    }
                    else if (nextHeight < simulator.Aircraft.Altitude)
                    {
                        simulator.Aircraft.Altitude = (float)Math.Max(simulator.Aircraft.Altitude + (float)this.trip.Aircraft.DescentProfile.GetDescentFpm((double)simulator.Aircraft.Altitude) * elapsedHours, nextHeight);
                    }
                }
                else
                {
                    // With no model entry, the aircraft climbs toward 1000 above the simplified
                    // maximum terrain elevation at its position, with no clamp on the last step.
                    int fallbackHeight = TerrainElevationProvider.SimplifyElevation(this.dataManager.TerrainElevation.GetMaximumElevationFeet(simulator.Aircraft.Position)) + 1000;
                    if (simulator.Aircraft.Altitude < fallbackHeight)
                    {
                        // climbing along without a course
                        simulator.Aircraft.Altitude += (float)this.trip.Aircraft.ClimbProfile.GetClimbFpm((double)simulator.Aircraft.Altitude) * elapsedHours;
                    }
                }
            }
        }
        
        /// <summary>
        /// Minute tick in flight mode: refreshes the NOTAM filter dates and night airspace.
        /// </summary>
        private void OnFlyingMinuteTimerTick(object sender, EventArgs e)
        {
            this.SetNotamFilterTimes();
            this.SetAutomaticNightAirspace();
        }

        /// <summary>
        /// Switches between flight mode and planning mode whenever the GPS device opens or closes.
        /// Opening enables the minute timer, the simulator timer for a simulator device, map follow
        /// and altitude-based clipping, and applies NOTAM and night airspace settings at once. It
        /// also shows a simulator help alert or a trial notice, then creates and starts a new
        /// device manager. Closing returns NOTAM filtering, night airspace and clipping to planned
        /// values, drops the device manager, records the map orientation in use and resets the
        /// checklists.
        /// </summary>
        private void OnGpsDeviceStateChanged(object sender, EventArgs e)
        {
            this.flyingMinuteTimer.IsEnabled = this.gpsServices.IsDeviceOpen;

            this.planningServices.ApplyPlannedTimesToNotamFiltering = !this.gpsServices.IsDeviceOpen;
            this.planningServices.ApplyPlannedTimesToAutomaticNightAirspace = !this.gpsServices.IsDeviceOpen;
            if (this.gpsServices.IsDeviceOpen)
            {
                this.SetNotamFilterTimes();
                this.SetAutomaticNightAirspace();
            }

            // Enable fake position when in flight
            this.flyingSimulatorTimer.IsEnabled = this.gpsServices.IsDeviceOpen && this.gpsServices.PrimaryDevice is GpsSimulator;
            // Enable map follow only when in flight
            this.aircraftDisplayOptions.FollowEnabled = this.gpsServices.IsDeviceOpen;
            // Disable/restore level based clipping
            this.planningServices.ApplyPlannedLevelsToMapClipping = !this.gpsServices.IsDeviceOpen;
            if (this.gpsServices.IsDeviceOpen)
            {
                this.SetMapClipping();

                DeviceLogin login = this.environment.Licensing.DeviceLogin;
                // We are entering flight mode

                if (this.gpsServices.PrimaryDevice is GpsSimulator)
                {
                    this.WarningService.AddAlert(new Alert(LanguageStrings.HelpSimulator, SkyDemonSound.None));
                }
                else if (this.gpsServices.IsTrialVersion
                    && login != null
                    && login.LicenseType == SkyDemonLicenseType.Evaluation)
                {
                    UserInterfaceServices.Instance.ShowMessage(
                        string.Format(LanguageStrings.NoticeNavigationFreeTrial, 30));
                }
                else if (this.gpsServices.IsTrialVersion)
                {
                    UserInterfaceServices.Instance.ShowMessage(
                        string.Format(LanguageStrings.NoticeNavigationEmergencyUse, 30));
                }

                // A new device manager is created on every open; CanSendFrequencyToRadio and
                // DeviceManager both read this field.
                this.deviceManager = new NavigationDeviceManager(this, environment.HighlightingService);
                this.deviceManager.StartDevices();
            }
            else
            {
                this.deviceManager = null;
                switch (options.AircraftDisplayOptions.MapFollowMode)
                {
                    case MapFollowMode.FollowNorthUp:
                        ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.MapOrientationNorthUp);
                        break;
                    case MapFollowMode.FollowHeadingUp:
                        ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.MapOrientationHeadingUp);
                        break;
                    case MapFollowMode.FollowCourseUp:
                        ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.MapOrientationCourseUp);
                        break;
                }

                // We leave flight mode, so make sure all checklists are reset
                if (this.trip.Aircraft.Checklists != null)
                {
                    this.trip.Aircraft.Checklists.Reset();
                }
            }

            // The in-flight token is updated last, in both modes, from the current device state.
            InFlightTokens.UpdateInFlightToken(this.gpsServices.IsDeviceOpen);
        }

        /// <summary>
        /// Called on each minute tick and whenever the device opens.
        /// </summary>
        private void SetNotamFilterTimes()
        {
            this.dataManager.NotamManager.MappingOptions.SetGeneralDates(2, false);
        }

        /// <summary>
        /// Position monitor events refresh night airspace as the aircraft moves, in between minute
        /// ticks.
        /// </summary>
        private void OnPositionChanged(object sender, EventArgs e)
        {
            this.SetAutomaticNightAirspace();
        }

        /// <summary>
        /// Shows night airspace when the sun calculation for the current position says it is not
        /// daytime at the current UTC time. An invalid position leaves both flags unchanged.
        /// </summary>
        private void SetAutomaticNightAirspace()
        {
            if (!EarthPosition.IsValid(this.navigationData.Position))
            {
                return;
            }

            // Check if the current aircraft position is in daytime
            DateTime now = DateTime.UtcNow;
            bool isNight = !SunCalculations.ForDate(this.navigationData.Position.LatitudeInDegrees, this.navigationData.Position.LongitudeInDegrees, now, false).IsDaytime(now);
            this.SetAutomaticNightAirspace(isNight);
        }

        /// <summary>
        /// Applies the same flag to both the VFR and the IFR chart settings.
        /// </summary>
        private void SetAutomaticNightAirspace(bool nightAirspaceVisible)
        {
            this.mappingOptions.Vfr.ShowNightAirspaceAutomatic = nightAirspaceVisible;
            this.mappingOptions.Ifr.ShowNightAirspaceAutomatic = nightAirspaceVisible;
        }

        /// <summary>
        /// Clipping follows altitude only while the device is open; in planning mode, planned
        /// levels apply instead.
        /// </summary>
        private void OnAltitudeChanged(object sender, EventArgs e)
        {
            if (this.gpsServices.IsDeviceOpen)
            {
                this.SetMapClipping();
            }
        }

        private void SetMapClipping()
        {
            this.mappingOptions.SetVerticalClippingForNavigation(this.navigationData.Altitude);
        }

        /// <summary>
        /// Determine the last known position of the aircraft.
        /// </summary>
        public EarthPosition LastKnownPosition
        {
            get
            {
                // Falls back to the current journey log's last position when the live position is
                // invalid; with no log, the invalid position itself is returned.
                EarthPosition answer = this.NavigationData.Position;
                if (!EarthPosition.IsValid(answer) && this.JourneyLogger.CurrentLog != null)
                {
                    answer = this.JourneyLogger.CurrentLog.LastPosition;
                }

                return answer;
            }
        }

        public OtherAircraftService OtherAircraftService
        {
            get
            {
                return this.otherAircraftService;
            }
        }

        public GroundstationMonitoring GroundstationMonitoring
        {
            get
            {
                return this.groundstationMonitoring;
            }
        }

        public AutoPlateLoader AutoPlateLoader
        {
            get
            {
                return this.autoPlateLoader;
            }
        }

        public GlideSafe GlideSafe
        {
            get
            {
                return this.glideSafe;
            }
        }

        public SituationService SituationService
        {
            get { return this.situationService; }
        }

        public GroundSituationService GroundSituationService
        {
            get { return this.groundSituationService; }
        }

        public TimerService TimerService
        {
            get { return this.timerService; }
        }

        public ApproachServices ExtendedCentrelinePlotter
        {
            get { return this.extendedCentreline; }
        }

        public WarningService WarningService
        {
            get { return this.warningService; }
        }

        public JourneyLogger JourneyLogger
        {
            get { return this.journeyLogger; }
        }

        public CourseGuard CourseGuard
        {
            get { return this.courseGuard; }
        }

        public NavigationPenetrationCalculation PenetrationCalculation
        {
            get { return this.penetrationCalculation; }
        }

        /// <summary>
        /// The airspace and features ahead of the aircraft, refreshed at most every five seconds,
        /// for the live plog and the nearby services.
        /// </summary>
        public ApproachingFeaturesData ApproachingFeaturesData
        {
            get { return this.approachingFeaturesData; }
        }

        public GpsServices GpsServices
        {
            get { return this.gpsServices; }
        }

        public NavigationData NavigationData
        {
            get { return this.navigationData; }
        }

        public RadarService RadarService
        {
            get { return this.radarService; }
        }
        
        /// <summary>
        /// Null while the GPS device is closed.
        /// </summary>
        public NavigationDeviceManager DeviceManager
        {
            get
            {
                return this.deviceManager;
            }
        }
    }
}
