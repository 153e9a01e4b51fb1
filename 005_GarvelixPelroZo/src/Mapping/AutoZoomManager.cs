/*
 * Picks the aerodrome that the map follower should auto-zoom toward, and the distance within which
 * to zoom onto it, using navigation, situation and planning state. Every subscribed event ends in
 * OnDependentItemChanged, which tries these in order: the airfield just stopped at, while still
 * near it; a local-flight centre; a round-trip journey's start; an A-to-B journey's finish or
 * start; and the last stopped airfield once the aircraft is far enough away. Three fields carry
 * state between events: the remembered airfield, whether the aircraft is still at it, and whether
 * it has departed far enough.
 */
using System;
using System.Drawing.Drawing2D;

using Garvelix.Mapping;
using Garvelix.Aviation;
using Garvelix.PelroZo;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.Planning;

namespace Garvelix.PelroZo.Mapping
{
	class AutoZoomManager
	{
		public AutoZoomManager(MapFollower follower, PlanningServices planningServices, NavigationData navigationData, SituationService situationService)
		{
			this.follower = follower;
			this.planningServices = planningServices;
			this.navigationData = navigationData;
			this.situationService = situationService;

			planningServices.LocalFlightChanged += OnDependentItemChanged;
			planningServices.Trip.SelectedJourneyChanged += OnSelectedJourneyChanged;
			navigationData.GetPositionMonitor(0.5).ValueChanged += OnDependentItemChanged;
			situationService.SituationChanged += OnSituationChanged;
		}

		private void OnSituationChanged(object sender, EventArgs e)
		{
			// A stop resets both latches, so the next evaluation holds focus on this airfield and
			// the departure distance must be crossed again.
			if (this.situationService.Situation == FlightSituation.Stopped)
			{
				this.atAirfield = true;
				this.departedFromAirfield = false;
			}

			if ((this.situationService.Situation == FlightSituation.Flying) && (this.navigationData.Position != EarthPosition.Unknown))
			{
				// On becoming airborne, the nearest aerodrome within one mile replaces the
				// remembered one; if none is that close, the earlier value is kept.
				Aerodrome current = this.planningServices.DataManager.WaypointManager.AerodromeManager.FindNearest(this.navigationData.Position, AutoZoomManager.LEAVINGAIRFIELDMILES);

				if (current != null)
					this.lastStoppedAtAirfield = current;
			}


			this.OnDependentItemChanged(sender, e);
		}

		private void OnSelectedJourneyChanged(object sender, EventArgs e)
		{
			// When a journey that is not a round trip ends at the remembered airfield, that
			// airfield is forgotten, so SetFocusAirfieldAtoB focuses on the finish rather than the
			// start.
			if ((this.planningServices.Trip.SelectedJourney.Legs.Count != 0) &&
				(this.planningServices.Trip.SelectedJourney.Start.Position != this.planningServices.Trip.SelectedJourney.FinishPosition) &&
				(this.lastStoppedAtAirfield != null) &&
				(this.lastStoppedAtAirfield.Position == this.planningServices.Trip.SelectedJourney.FinishPosition))
			{
				this.lastStoppedAtAirfield = null;
			}

			this.OnDependentItemChanged(sender, e);
		}

		private void OnDependentItemChanged(object sender, EventArgs e)
		{
			if (!this.navigationData.Navigating)
			{
				// A null focus also turns off the follower's auto-zoom, because the follower
				// requires a focus airfield.
				this.follower.SetFocusAirfield(null, 0);
				return;
			}

			if (this.navigationData.Position == EarthPosition.Unknown)
				return;

			// The runway is discarded, and a null airfield keeps the earlier value.
			if (this.situationService.Situation == FlightSituation.Stopped)
			{				
				RunwayEnd runway;
				Aerodrome lastNearest = this.situationService.GetAirfield(out runway);
				if (lastNearest != null)
					this.lastStoppedAtAirfield = lastNearest;
			}

			// Once the aircraft is outside the airfield's region inflated by half a mile and more
			// than one mile from its position, atAirfield stays false until the next stop.
			// Selection then falls through to the planning-based choices.
			if (this.atAirfield && (this.lastStoppedAtAirfield != null))
			{
				// We may stop navigating if the destination is far away from where we are,
				// so we check that only while we haven't left the airfield (lastStoppedAt is cleared when we leave).
				if (!MapFollower.AreWeNearAirfield(this.lastStoppedAtAirfield, this.navigationData.Position, AutoZoomManager.LEAVINGAIRFIELDMILES))
					this.atAirfield = false;

				if (this.atAirfield)
				{
					this.follower.SetFocusAirfield(this.lastStoppedAtAirfield, AutoZoomManager.LEAVINGAIRFIELDMILES);
					return;
				}
			}

			// A local-flight centre takes precedence over any journey, and a round trip is treated
			// as a local flight around its start.
			if (this.planningServices.LocalFlightCentre != EarthPosition.Unknown)
			{
				this.SetFocusAirfieldLocalFlight(this.planningServices.LocalFlightCentre);
			}
			else if ((this.planningServices.Trip.SelectedJourney.Legs.Count != 0) && (this.planningServices.Trip.SelectedJourney.Start.Position == this.planningServices.Trip.SelectedJourney.FinishPosition))
			{
				this.SetFocusAirfieldLocalFlight(this.planningServices.Trip.SelectedJourney.Start.Position);
			}
			else if ((this.planningServices.Trip.SelectedJourney.Legs.Count != 0) && (this.planningServices.Trip.SelectedJourney.Start.Position != this.planningServices.Trip.SelectedJourney.FinishPosition))
			{
				this.SetFocusAirfieldAtoB();
			}
			else if (this.lastStoppedAtAirfield != null)
			{
				// departedFromAirfield latches, so focus is withheld until the distance first
				// reaches 5.0. For example, 4.9 changes nothing, while 5.0 sets focus, and that
				// focus holds even after the aircraft returns inside 5.
				if (!this.departedFromAirfield && (GreatCircle.CalculateDistance(this.navigationData.Position, this.lastStoppedAtAirfield.Position) >= AutoZoomManager.JOININGAIRFIELDMILES))
					this.departedFromAirfield = true;

				if (this.departedFromAirfield)
					this.follower.SetFocusAirfield(this.lastStoppedAtAirfield, AutoZoomManager.JOININGAIRFIELDMILES);
			}
		}

		private void SetFocusAirfieldLocalFlight(EarthPosition origin)
		{
			// Uses the same departure latch as the last-stopped branch.
			if (!this.departedFromAirfield && (GreatCircle.CalculateDistance(this.navigationData.Position, origin) >= AutoZoomManager.JOININGAIRFIELDMILES))
				this.departedFromAirfield = true;

			if (this.departedFromAirfield)
				this.SetFocusAirfieldPosition(origin, AutoZoomManager.JOININGAIRFIELDMILES);
		}

		private void SetFocusAirfieldAtoB()
		{
			Journey trip = this.planningServices.Trip.SelectedJourney;
			EarthPosition focus;

			// Sometimes, journeys start on the runway, that way this prevents it from winding out again.
			if ((this.lastStoppedAtAirfield != null) && (GreatCircle.CalculateDistance(this.lastStoppedAtAirfield.Position, trip.FinishPosition) < AutoZoomManager.LEAVINGAIRFIELDMILES))
				focus = trip.Start.Position;
			else
				focus = trip.FinishPosition;

			this.SetFocusAirfieldPosition(focus, AutoZoomManager.JOININGAIRFIELDMILES);
		}

		private void SetFocusAirfieldPosition(EarthPosition position, double proximity)
		{
			// Only an aerodrome at that position is applied; any other waypoint leaves the
			// follower's previous focus unchanged.
			Waypoint waypoint = this.planningServices.DataManager.WaypointManager.ResolveWaypoint(position);

			Aerodrome airfield = waypoint as Aerodrome;

			if (airfield != null)
				this.follower.SetFocusAirfield(airfield, proximity);
		}

		/// <summary>
		/// Used as both the near-airfield radius and the search radius when leaving.
		/// JOININGAIRFIELDMILES serves as both the departure threshold and the proximity passed to
		/// the follower.
		/// </summary>
		private const double LEAVINGAIRFIELDMILES = 1.0;
		private const double JOININGAIRFIELDMILES = 5.0;

		private MapFollower follower;
		private PlanningServices planningServices;
		private NavigationData navigationData;
		private SituationService situationService;

		private Aerodrome lastStoppedAtAirfield;
		private bool atAirfield;
		private bool departedFromAirfield;
	}
}
