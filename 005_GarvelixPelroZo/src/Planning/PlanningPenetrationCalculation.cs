/*
 * Recomputes airspace penetration for the trip's selected journey in the background in response to
 * changes in airspace, NOTAMs, terrain data, warning thresholds, briefing options, loading status
 * or the selected journey. Every such event ends in TriggerRefresh, which restarts a 50 ms timer
 * so a burst of events leads to one Refresh. Refresh cancels any calculation still running, builds
 * PlannedRouteParameters from the journey and runs PenetrationCalculation on a worker thread. When
 * that finishes it derives the penetrated FIRs and the route-brief NOTAMs, removes hit-test
 * NOTAMs, rounds each leg's MSA up and publishes Results, which raises ResultsChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.Mapping.Managers;
using Garvelix.PelroZo.Briefing;

namespace Garvelix.PelroZo.Planning
{
	internal class EarthPositionEventArgs : EventArgs 
	{
		EarthPosition position;
		public EarthPositionEventArgs(EarthPosition position)
		{
			this.position = position;
		}

		public EarthPosition Position
		{
			get { return position; }
		}
	}

	internal class PlanningPenetrationCalculation
	{
		#region Private Fields

		DataManager dataManager;
		Trip trip;
		WarningThresholdOptions planningWarningThresholds;
		NotamBriefingOptions notamBriefingOptions;

		/// <summary>
		/// Created on the first TriggerRefresh and reused after that.
		/// </summary>
		IndependentTimer pendingRefreshTimer;
		/// <summary>
		/// Token source of the most recently started calculation, or null when that calculation has
		/// finished.
		/// </summary>
		CancellationTokenSource cancellationTokenSource;

		PenetrationCalculationResults results;
		IEnumerable<Notam> enrouteAndWarningNotams;
		HashSet<IcaoEntity> penetratedFirs;

		#endregion

		#region Construction

		public event EventHandler ResultsChanged;

		public PlanningPenetrationCalculation(DataManager dataManager, Trip trip, WarningThresholdOptions planningWarningThresholds, NotamBriefingOptions notamBriefingOptions)
		{
			this.dataManager = dataManager;
			this.trip = trip;
			this.planningWarningThresholds = planningWarningThresholds;
			this.notamBriefingOptions = notamBriefingOptions;
			this.PenetratedFirs = new HashSet<IcaoEntity>();

			// Changes to airspace, NOTAMs, terrain and thresholds are ignored while the selected
			// journey has no legs (see OnJourneyDependentItemChanged).
			dataManager.AirspaceManager.EntitiesChanged += OnJourneyDependentItemChanged;
			dataManager.NotamManager.NotamsChanged += OnJourneyDependentItemChanged;
			dataManager.TerrainElevation.TerrainDataAvailabilityChanged += OnJourneyDependentItemChanged;
			planningWarningThresholds.OptionsChanged += OnJourneyDependentItemChanged;
			dataManager.BackgroundLoadingStatusChanged += OnBackgroundLoadingStatusChanged;
			trip.SelectedJourneyChanged += OnSelectedJourneyChanged;
			notamBriefingOptions.OptionsChanged += OnNotamBriefingOptionsChanged;
		}

		void OnNotamBriefingOptionsChanged(object sender, EventArgs e)
		{
			TriggerRefresh();
		}

		void OnBackgroundLoadingStatusChanged(object sender, EventArgs e)
		{
			// Refreshes only once background loading has finished, so the calculation sees the
			// loaded data.
			if (dataManager.IsBackgroundLoading == false)
				TriggerRefresh();
		}

		void OnJourneyDependentItemChanged(object sender, EventArgs e)
		{
			if (trip.SelectedJourney.Legs.Count > 0)
				TriggerRefresh();
		}

		void OnSelectedJourneyChanged(object sender, RouteChangeEventArgs e)
		{
			TriggerRefresh();
		}

		void TriggerRefresh()
		{
			if (this.pendingRefreshTimer == null)
			{
				this.pendingRefreshTimer = new IndependentTimer(TimeSpan.FromMilliseconds(50));
				this.pendingRefreshTimer.Tick += OnPendingRefreshTimerTick;
			}

			// Stop followed by Start restarts the countdown: three events 20 ms apart give one
			// Refresh, 50 ms after the last event.
			this.pendingRefreshTimer.Stop();
			this.pendingRefreshTimer.Start();
		}

		void OnPendingRefreshTimerTick(object sender, EventArgs e)
		{
			// Stopped here so that only a later TriggerRefresh starts the timer again.
			this.pendingRefreshTimer.Stop();
			this.Refresh();
		}

		protected virtual void OnResultsChanged(EventArgs e)
		{
			if (ResultsChanged != null)
				ResultsChanged(this, e);
		}

		#endregion

		#region Implementation

		async void Refresh()
		{
			// Cancelling the earlier run makes it drop its own results at the cancellation check
			// below.
			if (this.cancellationTokenSource != null)
				this.cancellationTokenSource.Cancel();

			// The same condition makes FromJourney return null, so the outputs are cleared instead
			// of running a calculation.
			if (trip.SelectedJourney.Legs.Count == 0 || trip.SelectedJourney.TotalDistance == 0.0)
			{
				this.EnrouteAndWarningNotams = null;
				this.PenetratedFirs.Clear();
				this.Results = null;
				return;
			}

			var parameters = PlannedRouteParameters.FromJourney(trip.SelectedJourney, dataManager, notamBriefingOptions);
			var calculation = new PenetrationCalculation(parameters, dataManager.TerrainElevation, planningWarningThresholds);
			// The lambda and the later checks use this local source, so a newer Refresh that
			// replaces the field does not change which token this run tests.
			var thisPenetrationCalcTokenSource = new CancellationTokenSource();
			this.cancellationTokenSource = thisPenetrationCalcTokenSource;

			var penetrationResults = await Task.Run(() => { return calculation.CalculateSync(thisPenetrationCalcTokenSource.Token); });

			// Clears the field only if no newer Refresh has replaced it.
			if (this.cancellationTokenSource == thisPenetrationCalcTokenSource)
				this.cancellationTokenSource = null;

			// A cancelled or null result is dropped, and the previous Results stay in place.
			if (thisPenetrationCalcTokenSource.Token.IsCancellationRequested || penetrationResults == null)
				return;

			this.PenetratedFirs = GetPenetratedFirs(penetrationResults.GeometryEntityResults);
			this.EnrouteAndWarningNotams = NarrowRouteBrief.GetNotamsWithinPenetratedFirs(PenetratedFirs, GetHitTestNotamsFromResults(penetrationResults.GeometryEntityResults));

			// these HitTestNotams were only used to determine that the NOTAM should be included in the route brief.
			// now that it's done their job, the HitTestNotams can be removed from the penetration calc results so they don't appear in the map view.
			penetrationResults.GeometryEntityResults = penetrationResults.GeometryEntityResults.Where((t) => { return !(t.Airspace is HitTestNotam); }).ToList();

			// Msa has one entry per parameter leg, including the start and finish buffer legs.
			// With 3 legs plus an alternate that is 6 entries, and entries 1 to 4 line up with
			// AllLegs.
			if (trip.SelectedJourney.Legs.Count + (trip.SelectedJourney.HasAlternate ? 1 : 0) == penetrationResults.Msa.Length - 2)
			{
				// replace MSA for each leg with raised value for each leg after rounding up. This means the sector at
				// the end of the leg will be at least the same height at the start of the next leg, but it could be higher.
				var i = 0;
				foreach (var leg in trip.SelectedJourney.AllLegs)
				{
					// Rounds up to the next 100, so 2340 becomes 2400 and 2400 stays 2400.
					penetrationResults.Msa[i + 1] = (float) Math.Ceiling(penetrationResults.Msa[i + 1] / 100f) * 100f;
					leg.Msa = penetrationResults.Msa[i + 1];
					i++;
				}

			}
			this.Results = penetrationResults;
		}

		/// <summary>
		/// Yields lazily, and only the hit-test NOTAMs the calculation marked as penetrated.
		/// </summary>
		private static IEnumerable<HitTestNotam> GetHitTestNotamsFromResults(IEnumerable<PassedGeometryEntity<AirspaceEntity>> results)
		{
			foreach (var result in results)
			{
				var notam = result.Airspace as HitTestNotam;
				if (notam != null && result.Penetrated)
					yield return notam;
			}
		}

		/// <summary>
		/// Collects the penetrated FIR-type airspaces whose identifier is a valid ICAO identifier,
		/// as ICAO entities in a set.
		/// </summary>
		public static HashSet<IcaoEntity> GetPenetratedFirs(IList<PassedGeometryEntity<AirspaceEntity>> penetratedAirspace)
		{
			var penetratedFIRs = new HashSet<IcaoEntity>();

			foreach (var intersectResult in penetratedAirspace)
			{
				// filter out non-FIRs.

				if (intersectResult.Penetrated == false || intersectResult.Airspace.Type != AirspaceType.Fir || !IcaoEntity.IsValidIdentifier(intersectResult.Airspace.Identifier))
					continue;

				var fir = IcaoEntity.GetIcaoEntity(intersectResult.Airspace.Identifier);
				penetratedFIRs.Add(fir);
			}
			return penetratedFIRs;
		}

		#endregion

		#region Properties

		public PenetrationCalculationResults Results
		{
			get { return results; }
			private set
			{
				// Compares references, so setting null when Results is already null raises no
				// event.
				if (value != results)
				{
					results = value;
					OnResultsChanged(EventArgs.Empty);
				}
			}
		}

		public IEnumerable<Notam> EnrouteAndWarningNotams
		{
			get { return enrouteAndWarningNotams; }
			private set { enrouteAndWarningNotams = value; }
		}

		public HashSet<IcaoEntity> PenetratedFirs
		{
			get { return penetratedFirs; }
			private set { penetratedFirs = value; }
		}

		#endregion
	}
}
