using System;
using System.Collections.Generic;
using System.IO;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Aviation.Weather;
using Garvelix.Mapping;
using Garvelix.PelroZo.Briefing;

namespace Garvelix.PelroZo.Planning
{
    /// <summary>
    /// Whether a flight with no exact takeoff time is planned for today, or for today or tomorrow.
    /// </summary>
    internal enum UnplannedTakeoffTimeWindow
    {
        Today,
        TodayOrTomorrow
    }

    /// <summary>
    /// The planning side of the environment: the penetration calculation and warnings of the
    /// selected journey, the local flight (a centre and radius instead of a route), the airfields
    /// of interest and the plate index. While planning (no GPS device open) it also applies the
    /// planned times and levels to NOTAM filtering, night airspace and map clipping.
    /// </summary>
    internal class PlanningServices
    {
        private ApplicationEnvironment environment;
        private PlanningPenetrationCalculation penetrationCalculation;
        private PlanningWarningService planningWarningService;
        private PlanningWarningProvisionService planningWarningProvisionService;
        private PlateDownloadManager plateDownloadManager;

        private EarthPosition localFlightCentre = EarthPosition.Unknown;
        private double localFlightRadius;
        private UnplannedTakeoffTimeWindow takeoffTimeWindow;

        private bool applyPlannedTimesToNotamFiltering = true;
        private bool applyPlannedTimesToAutomaticNightAirspace = true;
        private bool applyPlannedLevelsToMapClipping = true;

        public event EventHandler LocalFlightChanged;
        public event EventHandler InterestedAirfieldsChanged;

        public PlanningServices(ApplicationEnvironment environment)
        {
            this.environment = environment;

            penetrationCalculation = new PlanningPenetrationCalculation(environment.DataManager, environment.Trip, environment.Options.PlanningWarningThresholdOptions, environment.Options.NotamBriefingOptions);
            planningWarningService = new PlanningWarningService();
            planningWarningProvisionService = new PlanningWarningProvisionService(environment, penetrationCalculation, planningWarningService, environment.Options.PlanningWarningOptions);
            plateDownloadManager = new PlateDownloadManager(environment.InternetConnectivity, environment.BulletinDownloadManager);

            // A new, opened or cleared route replaces a local flight.
            environment.DocumentManagement.RouteCleared += OnRouteReplaced;
            environment.DocumentManagement.RouteLoaded += OnRouteReplaced;

            environment.Trip.AnyJourneyChanged += OnTripChanged;
            environment.Trip.JourneysChanged += OnTripChanged;
            environment.Trip.SelectedJourneyChanged += OnSelectedJourneyChanged;
            environment.Options.FavouriteAirfieldOptions.AirfieldsChanged += OnInterestedAirfieldsDependentItemChanged;

            // The weather kept up to date for the briefing: the FIRs the route crosses and the airfields of interest.
            penetrationCalculation.ResultsChanged += (sender, e) => environment.BulletinDownloadManager.SetPermanentFirs(penetrationCalculation.PenetratedFirs);
            InterestedAirfieldsChanged += (sender, e) => environment.BulletinDownloadManager.SetPermanentAirfields(GetTafMetarInterestFromRoute(this, true));
            // The winds aloft asked for the route: the region its legs cross; new forecasts work its flight model out again.
            environment.Trip.SelectedJourneyChanged += (sender, e) => { foreach (RhumbLineLeg leg in Trip.SelectedJourney.AllLegs) environment.AtmosphericModelManager.Requirements.SetRouteRegion(leg.CreateCourse().ClippingRegion); };
            environment.AtmosphericModelManager.ForecastDataChanged += (sender, e) => Trip.NotifyDataSupplyChanged();
        }

        #region Properties

        public Trip Trip
        {
            get { return environment.Trip; }
        }

        public DataManager DataManager
        {
            get { return environment.DataManager; }
        }

        public Options Options
        {
            get { return environment.Options; }
        }

        public PlanningPenetrationCalculation PenetrationCalculation
        {
            get { return penetrationCalculation; }
        }

        public PlanningWarningService PlanningWarningService
        {
            get { return planningWarningService; }
        }

        public PlateDownloadManager PlateDownloadManager
        {
            get { return plateDownloadManager; }
        }

        /// <summary>
        /// The centre of the local flight, or EarthPosition.Unknown when a route is planned instead.
        /// </summary>
        public EarthPosition LocalFlightCentre
        {
            get { return localFlightCentre; }
        }

        /// <summary>
        /// The radius of the local flight in nautical miles.
        /// </summary>
        public double LocalFlightRadius
        {
            get { return localFlightRadius; }
        }

        /// <summary>
        /// Used when the selected journey has no exact takeoff time.
        /// </summary>
        public UnplannedTakeoffTimeWindow TakeoffTimeWindow
        {
            get { return takeoffTimeWindow; }
            set
            {
                if (value != takeoffTimeWindow)
                {
                    takeoffTimeWindow = value;
                    ApplyPlannedTimes();
                }
            }
        }

        /// <summary>
        /// The file name of the route without its extension, or else the route's text (for example
        /// "EGKA - EGHI"); empty when nothing is planned.
        /// </summary>
        public string SelectedJourneyTitle
        {
            get
            {
                string filename = environment.DocumentManagement.Filename;
                if (filename.Length != 0)
                {
                    return Path.GetFileNameWithoutExtension(filename);
                }

                if (Trip.SelectedJourney.Legs.Count == 0)
                {
                    return string.Empty;
                }

                return Trip.ToString(DataManager.WaypointManager);
            }
        }

        public bool ApplyPlannedTimesToNotamFiltering
        {
            get { return applyPlannedTimesToNotamFiltering; }
            set
            {
                applyPlannedTimesToNotamFiltering = value;
                ApplyPlannedTimes();
            }
        }

        public bool ApplyPlannedTimesToAutomaticNightAirspace
        {
            get { return applyPlannedTimesToAutomaticNightAirspace; }
            set
            {
                applyPlannedTimesToAutomaticNightAirspace = value;
                ApplyPlannedTimes();
            }
        }

        public bool ApplyPlannedLevelsToMapClipping
        {
            get { return applyPlannedLevelsToMapClipping; }
            set
            {
                applyPlannedLevelsToMapClipping = value;
                ApplyPlannedLevels();
            }
        }

        #endregion

        #region Local flight

        /// <summary>
        /// Plans a local flight within the radius (nautical miles) of the centre.
        /// </summary>
        public void SetLocalFlight(EarthPosition centre, double radius)
        {
            localFlightCentre = centre;
            localFlightRadius = radius;
            OnLocalFlightChanged(EventArgs.Empty);
        }

        private void ClearLocalFlight()
        {
            if (localFlightCentre != EarthPosition.Unknown)
            {
                localFlightCentre = EarthPosition.Unknown;
                localFlightRadius = 0;
                OnLocalFlightChanged(EventArgs.Empty);
            }
        }

        protected virtual void OnLocalFlightChanged(EventArgs e)
        {
            if (LocalFlightChanged != null)
            {
                LocalFlightChanged(this, e);
            }

            OnInterestedAirfieldsChanged(EventArgs.Empty);
            ApplyPlannedTimes();
        }

        #endregion

        #region Interested airfields

        /// <summary>
        /// The airfields of the local flight or of the selected journey, then those of the other
        /// journeys, then (if asked for) the favourites; each airfield once.
        /// </summary>
        public List<Aerodrome> GetInterestedAirfields(bool includeFavourites)
        {
            InterestedAirfieldsList detailed = GetInterestedAirfieldsDetailed(includeFavourites);
            List<Aerodrome> result = new List<Aerodrome>();
            foreach (List<Aerodrome> list in new[] { detailed.FromRoute, detailed.OtherRoute, detailed.GeneralFavourites })
            {
                foreach (Aerodrome airfield in list)
                {
                    if (!result.Contains(airfield))
                    {
                        result.Add(airfield);
                    }
                }
            }

            return result;
        }

        public InterestedAirfieldsList GetInterestedAirfieldsDetailed(bool includeFavourites)
        {
            AerodromeManager aerodromeManager = DataManager.WaypointManager.AerodromeManager;
            InterestedAirfieldsList result = new InterestedAirfieldsList();

            if (localFlightCentre != EarthPosition.Unknown)
            {
                AddAirfield(result.FromRoute, aerodromeManager.FindAt(localFlightCentre));
            }

            foreach (Journey journey in Trip.Journeys)
            {
                List<Aerodrome> list = journey == Trip.SelectedJourney ? result.FromRoute : result.OtherRoute;
                foreach (Turningpoint turningpoint in journey.AllTurningpoints)
                {
                    AddAirfield(list, aerodromeManager.FindAt(turningpoint.Position));
                }

                foreach (Aerodrome airfield in journey.ReferencedAirfields.GetResolvedAirfields(aerodromeManager))
                {
                    AddAirfield(list, airfield);
                }
            }

            if (includeFavourites)
            {
                foreach (Aerodrome airfield in Options.FavouriteAirfieldOptions.Airfields.GetResolvedAirfields(aerodromeManager))
                {
                    AddAirfield(result.GeneralFavourites, airfield);
                }
            }

            return result;
        }

        private static void AddAirfield(List<Aerodrome> list, Aerodrome airfield)
        {
            if (airfield != null && !list.Contains(airfield))
            {
                list.Add(airfield);
            }
        }

        /// <summary>
        /// An airfield can be pinned to (or unpinned from) a planned route, unless it is already
        /// one of the route's own turning points.
        /// </summary>
        public bool IsRoutePinningAvailable(Aerodrome airfield)
        {
            Journey journey = Trip.SelectedJourney;
            if (journey.Legs.Count == 0)
            {
                return false;
            }

            foreach (Turningpoint turningpoint in journey.AllTurningpoints)
            {
                if (turningpoint.Position == airfield.Position)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The airfields whose TAF and METAR belong in the weather brief: the interested airfields,
        /// and each airfield with a cached TAF or METAR within the local flight's radius or
        /// within 30 nm of the selected journey.
        /// </summary>
        public static IEnumerable<IcaoEntity> GetTafMetarInterestFromRoute(PlanningServices planningServices, bool includeFavourites)
        {
            HashSet<IcaoEntity> result = new HashSet<IcaoEntity>();
            foreach (Aerodrome airfield in planningServices.GetInterestedAirfields(includeFavourites))
            {
                if (airfield.IcaoEntity != null)
                {
                    result.Add(airfield.IcaoEntity);
                }
            }

            AerodromeManager aerodromeManager = planningServices.DataManager.WaypointManager.AerodromeManager;
            TafMetarContainer container = planningServices.environment.TafMetarContainer;
            List<IcaoEntity> reporting = new List<IcaoEntity>();
            foreach (Metar metar in container.AllCachedMetars)
            {
                reporting.Add(metar.Entity);
            }
            foreach (Taf taf in container.AllCachedTafs)
            {
                reporting.Add(taf.Entity);
            }

            foreach (IcaoEntity icao in reporting)
            {
                if (result.Contains(icao))
                {
                    continue;
                }

                Aerodrome airfield = aerodromeManager.FindByIcao(icao);
                if (airfield == null)
                {
                    continue;
                }

                bool near;
                if (planningServices.LocalFlightCentre != EarthPosition.Unknown)
                {
                    near = GreatCircle.CalculateDistance(planningServices.LocalFlightCentre, airfield.Position) <= planningServices.LocalFlightRadius;
                }
                else
                {
                    near = !double.IsNaN(TafMetarSorter.CalculateDistanceAlongRoute(planningServices.Trip.SelectedJourney, airfield.Position, 30));
                }

                if (near)
                {
                    result.Add(icao);
                }
            }

            return result;
        }

        protected virtual void OnInterestedAirfieldsChanged(EventArgs e)
        {
            if (InterestedAirfieldsChanged != null)
            {
                InterestedAirfieldsChanged(this, e);
            }
        }

        #endregion

        /// <summary>
        /// The pilot's name from the flight plan options, or null when none is set.
        /// </summary>
        public string GetPilotName()
        {
            string name = Options.FlightPlanGenerationOptions.PilotName;
            return string.IsNullOrEmpty(name) ? null : name;
        }

        #region Planned times and levels

        /// <summary>
        /// NOTAMs are filtered to the planned flight (from takeoff to landing) or to the unplanned
        /// takeoff window, unless the user set the dates; night airspace shows when the planned
        /// takeoff (or now) is at night at the start of the flight.
        /// </summary>
        private void ApplyPlannedTimes()
        {
            Journey journey = Trip.SelectedJourney;

            if (applyPlannedTimesToNotamFiltering)
            {
                NotamMappingOptions notamOptions = DataManager.NotamManager.MappingOptions;
                if (notamOptions != null && !notamOptions.DatesSetManually)
                {
                    if (journey.TakeoffTime != DateTime.MinValue)
                    {
                        notamOptions.SetSpecificDates(journey.TakeoffTime, journey.TakeoffTime + journey.TotalTime, false);
                    }
                    else if (takeoffTimeWindow == UnplannedTakeoffTimeWindow.Today)
                    {
                        notamOptions.SetTodayPlanningDates();
                    }
                    else
                    {
                        notamOptions.SetTodayTomorrowPlanningDates();
                    }
                }
            }

            if (applyPlannedTimesToAutomaticNightAirspace)
            {
                EarthPosition position = localFlightCentre != EarthPosition.Unknown ? localFlightCentre
                    : journey.Legs.Count != 0 ? journey.Start.Position : EarthPosition.Unknown;
                if (EarthPosition.IsValid(position))
                {
                    DateTime time = journey.TakeoffTime != DateTime.MinValue ? journey.TakeoffTime : DateTime.UtcNow;
                    bool isNight = !SunCalculations.ForDate(position.LatitudeInDegrees, position.LongitudeInDegrees, time, false).IsDaytime(time);
                    Options.MappingOptions.Vfr.ShowNightAirspaceAutomatic = isNight;
                    Options.MappingOptions.Ifr.ShowNightAirspaceAutomatic = isNight;
                }
            }
        }

        /// <summary>
        /// The map shows features up to the highest planned altitude of the selected journey.
        /// </summary>
        private void ApplyPlannedLevels()
        {
            if (!applyPlannedLevelsToMapClipping)
            {
                return;
            }

            int maximumAltitude = 0;
            foreach (RhumbLineLeg leg in Trip.SelectedJourney.AllLegs)
            {
                maximumAltitude = Math.Max(maximumAltitude, leg.EffectiveLevel.GetAltitude(0));
            }

            Options.MappingOptions.SetVerticalClippingForPlanning(maximumAltitude);
        }

        #endregion

        private void OnRouteReplaced(object sender, EventArgs e)
        {
            ClearLocalFlight();
        }

        private void OnSelectedJourneyChanged(object sender, RouteChangeEventArgs e)
        {
            if (Trip.SelectedJourney.Legs.Count != 0)
            {
                ClearLocalFlight();
            }

            ApplyPlannedTimes();
            ApplyPlannedLevels();
        }

        private void OnTripChanged(object sender, EventArgs e)
        {
            OnInterestedAirfieldsChanged(EventArgs.Empty);
        }

        private void OnInterestedAirfieldsDependentItemChanged(object sender, EventArgs e)
        {
            OnInterestedAirfieldsChanged(EventArgs.Empty);
        }
    }
}
