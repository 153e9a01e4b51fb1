using System;
using System.Collections.Generic;
using System.Linq;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.Aviation.Managers;

namespace Garvelix.PelroZo.Navigation
{
    /// <summary>
    /// Calculates and maintains data about airspace and features ahead of the aircraft. When the
    /// data inputs (such as the aircraft's position or the airspace data) change, the calculations
    /// are refreshed.
    /// </summary>
    class ApproachingFeaturesData
    {
        /// <summary>
        /// Ten-mile look-ahead, also passed as the altitude monitor setting.
        /// </summary>
        public const int VIEWAHEADMILES = 10;
        public const int VIEWBEHINDMILES = 1;
        public const int VIEWAHEADMINUTES = 12;

        public ApproachingFeaturesData(DataManager dataManager, NavigationData navigationData
            , GpsServices gpsServices, SituationService situationService
            , WarningThresholdOptions thresholdOptions)
        {
            this.dataManager = dataManager;
            this.navigationData = navigationData;
            this.gpsServices = gpsServices;
            this.thresholdOptions = thresholdOptions;
            // Results start as an empty, invalid set so Results and Results.Parameters are never
            // null before the first calculation.
            PopulateWithNullData();

            // Throttle back to once every five seconds, since we don't actually need to come back up to date that quickly
            pendingRefreshTimer = new IndependentTimer(TimeSpan.FromMilliseconds(5000));
            pendingRefreshTimer.Tick += OnUpdateTimerTick;

            gpsServices.DeviceStateChanged += OnGpsDeviceStateChanged;
            dataManager.AirspaceManager.EntitiesChanged += OnTriggerRefreshNextUpdate;
            dataManager.NotamManager.NotamsChanged += OnTriggerRefreshNextUpdate;

            thresholdOptions.OptionsChanged += OnTriggerRefreshNextUpdate;

            // These are listed in a pseudo order of the impact they have
            navigationData.GetAltitudeMonitor(ApproachingFeaturesData.VIEWAHEADMILES).ValueChanged += OnNavigationDataChanged;
            navigationData.GetTrackMonitor(2f).ValueChanged += OnNavigationDataChanged;
            navigationData.GetPositionMonitor(0.5).ValueChanged += OnNavigationDataChanged;
            navigationData.GetSpeedMonitor(10).ValueChanged += OnNavigationDataChanged;
            navigationData.GetVerticalSpeedMonitor(250).ValueChanged += OnNavigationDataChanged;

            situationService.IsFlyingChanged += this.OnIsFlyingChanged;
        }

        public DataManager DataManager
        {
            get { return this.dataManager; }
        }

        #region Events
        /// <summary>
        /// This is raised when the penetration data recalculates
        /// </summary>
        public event EventHandler DataChanged;
        #endregion

        #region Event handlers
        void OnIsFlyingChanged(object sender, EventArgs e)
        {
            this.Refresh();
        }

        void OnGpsDeviceStateChanged(object sender, EventArgs e)
        {
            // On device close, pending work stops, results are blanked and the simulator hook is
            // removed so no further moves trigger refreshes.
            if (!gpsServices.IsDeviceOpen) // Coming here from closed state
            {
                pendingRefreshTimer.Stop();
                PopulateWithNullData();
                this.OnDataChanged(EventArgs.Empty);

                if (simulator != null)
                {
                    simulator.AfterAircraftMove -= OnAfterSimulatedAircraftMove;
                }
                simulator = null;
            }
            else // Coming here from open state
            {
                // On open, the first fully valid fix triggers an immediate refresh instead of
                // waiting for the timer.
                navigationDataChanged = false;
                updateImmediatelyWhenValidDataReceived = true;

                pendingRefreshTimer.Start();

                simulator = gpsServices.PrimaryDevice as GpsSimulator;
                if (simulator != null)
                {
                    simulator.AfterAircraftMove += OnAfterSimulatedAircraftMove;
                }
            }
        }

        void OnAfterSimulatedAircraftMove(object sender, AircraftSimulatorEventArgs e)
        {
            // Live GPS updates aren't detected as normal property change events (GpsGeometry immediately after a MoveTo)
            if (e.Aircraft == null) // Aircraft being null here is actually GPS receeiving an update, rather than a new connection...
            {
                navigationDataChanged = true;
                OnUpdateTimerTick(this, e);
            }
        }

        private void PopulateWithNullData()
        {
            List<PassedGeometryEntity<AirspaceEntity>> emptyPenetrationInfo = new List<PassedGeometryEntity<AirspaceEntity>>();
            List<PassedPositionedEntity> emptySpotEntityList = new List<PassedPositionedEntity>();
            EnrouteElevationEntry[][] emptyElevations = new EnrouteElevationEntry[0][];
            InFlightParameters invalidFlightParameters = InFlightParameters.CreateInvalid();

            this.results = new PenetrationCalculationResults
            {
                GeometryEntityResults = emptyPenetrationInfo,
                EnrouteElevations = emptyElevations,
                Parameters = invalidFlightParameters,
                SpotEntityResults = emptySpotEntityList,
                Msa = new float[0],
            };
        }

        void OnTriggerRefreshNextUpdate(object sender, EventArgs e)
        {
            navigationDataChanged = true;
        }

        void OnNavigationDataChanged(object sender, EventArgs e)
        {
            // Nothing to check if a refresh is already pending and we aren't waiting for valid data
            if (navigationDataChanged && !updateImmediatelyWhenValidDataReceived)
                return;

            // The cast assumes Results always holds InFlightParameters, which PopulateWithNullData
            // and Refresh ensure.
            InFlightParameters oldParams = Results.Parameters as InFlightParameters;

            // Check if we need to recalc at all
            if (float.IsNaN(oldParams.Altitude) || float.IsNaN(oldParams.Track) || float.IsNaN(oldParams.Speed) || float.IsNaN(oldParams.VerticalSpeed) || oldParams.Position == EarthPosition.Unknown)
            {
                // OldParams are no good
                navigationDataChanged = true;
            }
            else if (float.IsNaN(navigationData.Altitude) || float.IsNaN(navigationData.Track) || float.IsNaN(navigationData.Speed) || navigationData.Position == EarthPosition.Unknown)
            {
                // NewParams are no good
                navigationDataChanged = true;
            }
            else if (Math.Abs(BearingUtilities.GetDifference(oldParams.Track, navigationData.Track)) >= 3) // Track changed
            {
                navigationDataChanged = true;
            }
            else if (Math.Abs(oldParams.Altitude - navigationData.Altitude) >= 200) // Altitude changed
            {
                navigationDataChanged = true;
            }
            else if (Math.Abs(oldParams.Speed - navigationData.Speed) >= 15) // Heading speed changed
            {
                navigationDataChanged = true;
            }
            else if (Math.Abs(oldParams.VerticalSpeed - navigationData.VerticalSpeed) >= 100) // VS changed
            {
                navigationDataChanged = true;
            }
            else // positions changed
            {
                double distanceMovedBearing = GreatCircle.CalculateHeading(oldParams.Position, navigationData.Position);
                double distanceMovedNM = GreatCircle.CalculateDistance(oldParams.Position, navigationData.Position);
                // Counts as a deviation only if the movement bearing is more than 1 degree off
                // track and at least 0.1 NM long; otherwise a refresh needs more than 1 NM of
                // travel.
                if (Math.Abs(BearingUtilities.GetDifference(distanceMovedBearing, oldParams.Track)) > 1 && distanceMovedNM >= 0.1) // The movement is only on the larger size on a significant bearing changes
                {
                    navigationDataChanged = true;
                }

                if (!navigationDataChanged) // Nothing above has new us to doing it yet
                {
                    // Move more than a NM at any speed
                    if (distanceMovedNM > 1.0)
                        navigationDataChanged = true;
                }
            }

            // Overriding these other parts, we'll refresh if we get a valid parameter for all values thats different to the previous update where we didn't have it
            if (updateImmediatelyWhenValidDataReceived)
            {
                // Vertical speed is not required here because Refresh substitutes 0 when it is
                // NaN.
                if (!float.IsNaN(navigationData.Altitude) && !float.IsNaN(navigationData.Track) && !float.IsNaN(navigationData.Speed) && navigationData.Position != EarthPosition.Unknown)
                {
                    updateImmediatelyWhenValidDataReceived = false;
                    this.Refresh();
                }
            }
        }

        void OnUpdateTimerTick(object sender, EventArgs e)
        {
            if (navigationDataChanged)
            {
                navigationDataChanged = false;
                this.Refresh();
            }
        }
        #endregion

        protected virtual void OnDataChanged(EventArgs e)
        {
            if (DataChanged != null)
            {
                DataChanged(this, e);
            }
        }

        async void Refresh()
        {
            if (currentCalculationCancellationToken != null)
            {
                currentCalculationCancellationToken.Cancel();
            }

            // Recalc only works if we have a valid position / it might spot calculation errors so the main menu doesn't crash
            if (!EarthPosition.IsValid(this.navigationData.Position) ) // Because we wont know our radar altitude until next "pass"
            {
                PopulateWithNullData(); // We might have just lost GPS, and are on the ground
                this.OnDataChanged(EventArgs.Empty);
            }
            else if (float.IsNaN(navigationData.Altitude) || float.IsNaN(navigationData.Track) || float.IsNaN(navigationData.Speed)) // Ignore calculation if we don't have a GPS fix
            {
                PopulateWithNullData(); // We've lost GPS, but still have a position, blank out the hazards now we can't use that number to inform what to look for anymore
                this.OnDataChanged(EventArgs.Empty);
            }
            else
            {
                float vs = float.IsNaN(navigationData.VerticalSpeed) ? 0 : navigationData.VerticalSpeed;
                float speed = float.IsNaN(navigationData.Speed) ? 0 : navigationData.Speed;

                // Arbitrary point a short way in front of the current position - just so the geometry isn't degenerate
                float metersFromAircraft = Math.Max(speed * 0.2f, 10);

                // Vector.
                RhumbLine vector1 = new RhumbLine(navigationData.Position, GreatCircle.CalculatePosition(navigationData.Position, navigationData.Track, metersFromAircraft));

                // A 1 m segment behind the aircraft, placed before the forward one, so the path
                // runs through the current position.
                RhumbLine vector2 = new RhumbLine(GreatCircle.CalculatePosition(navigationData.Position, navigationData.Track - 180, 1), navigationData.Position);

                // Create a calculation that penetrates these entities
                InFlightParameters parameters = new InFlightParameters(dataManager, navigationData.Track, speed, navigationData.Altitude, vs, navigationData.Position);
                PenetrationCalculation calculation = new PenetrationCalculation(parameters, dataManager.TerrainElevation, thresholdOptions);

                // Calculate that shit yo
                currentCalculationCancellationToken = parameters.CancellationToken;
                PenetrationCalculationResults newResults = null;
                await System.Threading.Tasks.Task.Run(() => newResults = calculation.CalculateSync());

                // A pass cancelled by a newer Refresh is dropped without notifying listeners.
                if (parameters.CancellationToken.Cancelled || newResults == null)
                {
                    // Discard the results
                    return;
                }
                else
                {
                    currentCalculationCancellationToken = null;
                    // Store the results
                    this.Results = newResults;
                }
                // Raise data changed event
                this.OnDataChanged(EventArgs.Empty);
            }
        }

        #region Properties

        /// <summary>
        /// The results of a penetration calculation, either from the existing route or from a hypothetical future
        /// flight.
        /// </summary>
        public PenetrationCalculationResults Results
        {
            get
            {
                return this.results;
            }
            private set
            {
                this.results = value;
            }
        }
        #endregion
        #region Private fields
        DataManager dataManager;
        NavigationData navigationData;
        GpsServices gpsServices;
        WarningThresholdOptions thresholdOptions;
        GpsSimulator simulator;
        bool navigationDataChanged;
        bool updateImmediatelyWhenValidDataReceived;
        // Timer to avoid updates being done too frequently
        IndependentTimer pendingRefreshTimer;
        PenetrationCalculationResults results;
        CancellationToken currentCalculationCancellationToken;
        #endregion
    }
}
