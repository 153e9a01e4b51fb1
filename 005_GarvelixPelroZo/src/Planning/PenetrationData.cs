using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.Aviation.Managers;
using Garvelix.PelroZo.Briefing;

namespace Garvelix.PelroZo.Planning
{
    /// <summary>
    /// Calculates and maintains data about route penetration. When the data inputs (such as the
    /// flight plan or the terrain data) changes, the calculations are refreshed. It is expected
    /// that this class will eventually replace the progress dialog stuff in PlanMapUI.
    /// </summary>
    class PenetrationData
    {
        /// <summary>
        /// Subscribes to manager, option and trip events, so the instance stays referenced by those
        /// sources for as long as they live; nothing here unsubscribes.
        /// </summary>
        public PenetrationData(DataManager dataManager, Trip trip
            , WarningThresholdOptions planningWarningThresholds, NotamBriefingOptions notamBriefingOptions)
        {
            this.dataManager = dataManager;
            this.trip = trip;
            this.planningWarningThresholds = planningWarningThresholds;
            this.notamBriefingOptions = notamBriefingOptions;
            this.enrouteNotams = new List<Notam>();
            this.penetratedFirs = new HashSet<IcaoEntity>();

            // Subscribe to changes
            dataManager.AirspaceManager.EntitiesChanged += OnJourneyDependentItemChanged;
            dataManager.NotamManager.NotamsChanged += OnJourneyDependentItemChanged;
            dataManager.TerrainElevation.TerrainDataAvailabilityChanged += OnJourneyDependentItemChanged;
            planningWarningThresholds.OptionsChanged += OnJourneyDependentItemChanged;
            dataManager.BackgroundLoadingStatusChanged += OnBackgroundLoadingStatusChanged;

            // Subscribe to changes in the journey.
            trip.SelectedJourneyChanged += OnSelectedJourneyChanged;

            // If the flight planning briefing options change, we will want to recalc.
            notamBriefingOptions.OptionsChanged += OnNotamBriefingOptionsChanged;
        }
        #region Events
        /// <summary>
        /// This is raised when the penetration data recalculates
        /// </summary>
        public event EventHandler DataChanged;
        #endregion
        #region Event handlers
        private void OnNotamBriefingOptionsChanged(object sender, EventArgs e)
        {
            TriggerRefresh();
        }

        /// <summary>
        /// Recalculates only when background loading finishes, so the pass runs against fully
        /// loaded data rather than once per partial load.
        /// </summary>
        private void OnBackgroundLoadingStatusChanged(object sender, EventArgs e)
        {
            if (!dataManager.IsBackgroundLoading)
            {
                TriggerRefresh();
            }
        }

        /// <summary>
        /// Changes to airspace, NOTAMs, terrain or thresholds only matter once the journey has
        /// legs, so an empty plan does not cause a recalculation.
        /// </summary>
        private void OnJourneyDependentItemChanged(object sender, EventArgs e)
        {
            if (trip.SelectedJourney.Legs.Count > 0)
            {
                TriggerRefresh();
            }
        }

        private void OnSelectedJourneyChanged(object sender, RouteChangeEventArgs e)
        {
            TriggerRefresh();
        }

        /// <summary>
        /// Check to see if we are making frequent changes, in which case we'll wait a while to
        /// see if we settle down.
        /// </summary>
        void TriggerRefresh()
        {
            // Debounce: each call restarts a 50 ms timer, so a burst of change events produces a
            // single Refresh once events stop arriving for 50 ms.
            if (pendingRefreshTimer == null)
            {
                pendingRefreshTimer = new IndependentTimer(TimeSpan.FromMilliseconds(50));
                pendingRefreshTimer.Tick += OnPendingRefreshTimerTick;
            }
            pendingRefreshTimer.Stop();
            pendingRefreshTimer.Start();
        }

        /// <summary>
        /// The timer is stopped before refreshing so it fires once per burst rather than
        /// repeatedly.
        /// </summary>
        void OnPendingRefreshTimerTick(object sender, EventArgs e)
        {
            pendingRefreshTimer.Stop();
            Refresh();
        }
        #endregion

        protected virtual void OnDataChanged(EventArgs e)
        {
            if (DataChanged != null)
            {
                DataChanged(this, e);
            }
        }

        /// <summary>
        /// Async void: runs on the caller's context, and exceptions from the awaited calculation
        /// are not returned to any caller.
        /// </summary>
        async void Refresh()
        {
            // Cancels any calculation still running so its results are thrown away when it
            // finishes; only the latest pass publishes.
            if (currentCalculationCancellationToken != null)
            {
                currentCalculationCancellationToken.Cancel();
            }

            // A journey with no legs or zero total distance gives nothing to penetrate, so all
            // outputs are cleared and listeners are still told.
            if (trip.SelectedJourney.Legs.Count == 0 || trip.SelectedJourney.TotalDistance == 0.0)
            {
                this.enrouteNotams.Clear();
                this.penetratedFirs.Clear();
                this.Results = null;
                OnDataChanged(EventArgs.Empty);
            }
            else
            {
                // Get the region encompassing the whole journey
                SphereRegion region = SphereRegion.Empty;
                // AllLegs is used here and in the MSA loop, so its legs define both the search
                // region and the MSA slots.
                foreach (RhumbLineLeg leg in trip.SelectedJourney.AllLegs)
                {
                    if (region.IsEmpty)
                        region = leg.CreateCourse().ClippingRegion;
                    else
                        region = SphereRegion.Union(region, leg.CreateCourse().ClippingRegion);
                }

                // Inflate a bit to pick up things we haven't quite encountered
                region = region.InflateNauticalMiles(10);

                // Create a calculation that penetrates these entities
                IEnumerable<AirspaceEntity> candidate = GetPlanningCandidateAirspace(region);
                // Candidates are passed as a lazy enumerable, so the manager and NOTAM queries run
                // when the calculation enumerates them, on the worker thread.
                Garvelix.Aviation.PlannedRouteParameters parameters = new Garvelix.Aviation.PlannedRouteParameters(trip.SelectedJourney, candidate, dataManager);
                PenetrationCalculation calculation = new PenetrationCalculation(parameters, dataManager.TerrainElevation, planningWarningThresholds);

                // Calculate the penetration asynchronously if possible
                currentCalculationCancellationToken = parameters.CancellationToken;
                PenetrationCalculationResults newResults = null;
                // The calculation runs on the thread pool; everything after the await resumes on
                // the captured context.
                await Task.Run(() => newResults = calculation.CalculateSync());

                // A newer Refresh may have cancelled this pass while it ran; returning without
                // raising DataChanged leaves the previous results in place.
                if (parameters.CancellationToken.Cancelled || newResults == null)
                {
                    // Discard the results
                    return;
                }
                else
                {
                    currentCalculationCancellationToken = null;

                    // FIRs are taken from the full result list before the NOTAM entries are
                    // filtered out below.
                    this.PenetratedFirs = GetPenetratedFirs(newResults.GeometryEntityResults);

                    // Record the penetration results.
                    List<PassedGeometryEntity<AirspaceEntity>> realAirspaces = new List<PassedGeometryEntity<AirspaceEntity>>();
                    List<HitTestNotam> penetratedHitTestNotams = new List<HitTestNotam>();

                    // Iterate over each hit test Notam; if penetrated, add to penetratedNotams
                    foreach (PassedGeometryEntity<AirspaceEntity> entityResult in newResults.GeometryEntityResults)
                    {
                        // HitTestNotam entries are split off here: penetrated ones feed the
                        // en-route NOTAM list, and all of them are removed from the published
                        // airspace results.
                        if (entityResult.Airspace is HitTestNotam nam)
                        {
                            if (entityResult.Penetrated)
                                penetratedHitTestNotams.Add(nam);
                        }
                        else
                        {
                            // Its a real airspace, not a Notam
                            realAirspaces.Add(entityResult);
                        }
                    }
                    newResults.GeometryEntityResults = realAirspaces;

                    // Uses the FIR set assigned just above, so this must run after PenetratedFirs
                    // is set.
                    this.EnrouteNotams = NarrowRouteBrief.GetNotamsWithinPenetratedFirs(this.penetratedFirs, penetratedHitTestNotams);

                    // Record the new results
                    this.Results = newResults;

                    // Round up the MSAs the route
                    if (this.Results.Msa != null && trip.SelectedJourney.Legs.Count + (trip.SelectedJourney.HasAlternate ? 1 : 0) == this.Results.Msa.Length - 2)
                    {
                        // The MSA array has one slot before and one after the per-leg values, so
                        // leg i maps to Msa[i + 1]. The length check skips rounding whenever that
                        // layout does not match.
                        int i = 0;
                        foreach (RhumbLineLeg leg in trip.SelectedJourney.AllLegs)
                        {
                            // Rounds up to the next 100, for example 1234 becomes 1300 and 1200
                            // stays 1200. The rounded value is also written back onto the leg.
                            this.Results.Msa[i + 1] = (float)Math.Ceiling(this.Results.Msa[i + 1] / 100) * 100;
                            leg.Msa = this.Results.Msa[i + 1];
                            i++;
                        }
                    }
                }
                // Raise data changed event
                OnDataChanged(EventArgs.Empty);
            }
        }

        // Helper method that calculates all the airspace that we might want to penetrate calculations with
        IEnumerable<AirspaceEntity> GetPlanningCandidateAirspace(SphereRegion region)
        {
            // Returns all normal airspace
            foreach (AirspaceEntity entity in dataManager.AirspaceManager)
            {
                yield return entity;
            }

            // Returns and NOTAMs that are narrow routes or defined as polygons rather than circles also adds alternative definitions for notams that refer to existing airspace (that may have been specifically penetrated against)
            foreach (AirspaceEntity entity in GetNotamAirspaceForPenetrationCalculation(dataManager, region))
            {
                yield return entity;
            }

            // Returns all other Narrow Route notams too, the penetration calc needs to know about narrow route notams too for statistics and for the customs brief
            foreach (AirspaceEntity entity in NarrowRouteBrief.GetNarrowRouteNotamInput(dataManager.NotamManager, notamBriefingOptions.HorizontalProximity, notamBriefingOptions.VerticalProximity))
            {
                yield return entity;
            }
        }

        // Helper method that returns any NOTAM airspace that might have an impact on the route
        public static IEnumerable<AirspaceEntity> GetNotamAirspaceForPenetrationCalculation(DataManager dataManager, SphereRegion region)
        {
            // Iterate over NOTAMs in region
            IReadOnlyList<AirspaceEntity> entities = dataManager.NotamManager.GetCurrentMappedEntities();
            // The manager may return null, in which case no NOTAM airspace is yielded.
            if (entities != null)
            {
                foreach (AirspaceEntity candidateNotam in entities)
                {
                    // Is NOTAM in region?
                    if (region.IntersectsWith(candidateNotam.Geometry.ClippingRegion))
                    {
                        // Is NOTAM a default root airspace (200NM circle approx) - this needs to be displayed for a penetration today
                        if (candidateNotam is NotamDefaultAirspace defaultAirspace)
                        {
                            // a notam with XXX201209090849 depicated data can have a radius defined and not just default it would seem - not really sure how they work when operational???
                            if (defaultAirspace.Notam.Radius != 999)
                            {
                                // Check for a specific type of notam with override representation as an reference to existing airspace (e.g. temporary restricted area)
                                if (defaultAirspace.Notam.OverrideRepresentation is NotamReferenceToExistingAirspace notamReferenceToExistingAirspace)
                                {
                                    // Spedically take this as unresolved and don't output the default displayable airspace (as resolving the NOTAM should have resulted in real airspace being returned)
                                    if (!notamReferenceToExistingAirspace.Resolved)
                                    {
                                        // Resolves lazily on first use, against current airspace
                                        // and alterations; the result is kept on the
                                        // representation.
                                        notamReferenceToExistingAirspace.Resolve(dataManager.AirspaceManager, dataManager.AirspaceAlterationsManager);
                                    }
                                    if (notamReferenceToExistingAirspace.Airspaces != null && notamReferenceToExistingAirspace.Airspaces.Length > 0) // We found at least one airspace for this
                                    {
                                        // When real airspace was found for the reference, this
                                        // default NOTAM is not yielded.
                                        continue; // Process next Notam - we found some real airspace that corresponds to this NOTAM reference to airspace
                                    }
                                }

                                // Is the NOTAM a narrow route, or defined as a polygon
                                NotamRouteRepresentation route = defaultAirspace.Notam.OverrideRepresentation as NotamRouteRepresentation;
                                NotamPositionsRepresentation positions = defaultAirspace.Notam.OverrideRepresentation as NotamPositionsRepresentation;
                                // Route and position NOTAMs are left out here; narrow routes are
                                // supplied separately in GetPlanningCandidateAirspace.
                                if (route == null && positions == null)
                                {
                                    yield return candidateNotam;
                                }
                            }
                        }
                        else
                        {
                            // Alter class NOTAMs
                            yield return candidateNotam;
                        }
                    }
                }
            }
        } // GetNotamAirspaceForPenetrationCalculation

        // Helper method that returns FIR id's
        public static HashSet<IcaoEntity> GetPenetratedFirs(IList<PassedGeometryEntity<AirspaceEntity>> penetratedAirspace)
        {
            HashSet<IcaoEntity> result = new HashSet<IcaoEntity>();

            foreach (PassedGeometryEntity<AirspaceEntity> penetrated in penetratedAirspace)
            {
                // Only penetrated FIR entries with a valid ICAO identifier are counted; the
                // HashSet removes duplicates.
                if (penetrated.Penetrated
                    && penetrated.Airspace.Type == AirspaceType.Fir
                    && IcaoEntity.IsValidIdentifier(penetrated.Airspace.Identifier))
                {
                    IcaoEntity fir = IcaoEntity.GetIcaoEntity(penetrated.Airspace.Identifier);
                    result.Add(fir);
                }
            }

            return result;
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

        /// <summary>
        /// A list of all NOTAMs in FIRs that are penetrated
        /// </summary>
        public IList<Notam> EnrouteNotams
        {
            get
            {
                return this.enrouteNotams;
            }
            private set
            {
                this.enrouteNotams = value;
            }
        }

        /// <summary>
        /// The set of FIRs (Flight Information Regions) that this trip passes through. This is used
        /// to trim the list of NOTAMs to just those that are likely to be relevant.
        /// </summary>
        /// <remarks>
        /// The contents of this set are the ICAO identifiers of the FIRs.
        /// </remarks>
        public HashSet<IcaoEntity> PenetratedFirs
        {
            get
            {
                return this.penetratedFirs;
            }
            private set
            {
                this.penetratedFirs = value;
            }
        }
        #endregion
        #region Private fields
        DataManager dataManager;
        Trip trip;
        WarningThresholdOptions planningWarningThresholds;
        NotamBriefingOptions notamBriefingOptions;
        // Timer to avoid updates being done too frequently
        IndependentTimer pendingRefreshTimer = null;
        CancellationToken currentCalculationCancellationToken;
        PenetrationCalculationResults results;
        IList<Notam> enrouteNotams;
        HashSet<IcaoEntity> penetratedFirs;
        #endregion
    }
}
