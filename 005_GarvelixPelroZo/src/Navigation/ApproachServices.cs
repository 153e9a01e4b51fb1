using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Planning;
using System;
using Garvelix.Aviation.Managers;

namespace Garvelix.PelroZo.Navigation
{
	#region ApproachServices class

	/// <summary>
	/// Provides methods for tracking the situation impending operations at a destination airfield
	/// on a journey.
	/// </summary>
	internal class ApproachServices
	{
		#region Private fields

		private PlanningServices planningServices;
		private Trip trip;
		private CourseGuard courseGuard;
		private SituationService situationService;
		private WaypointManager waypointManager;
		private ExtendedCentrelineOptions options;
		private NavigationData navigationData;

		private Aerodrome implicitAirfield;
		private Aerodrome localFlightAirfield;
		private RunwayAtAirfield implicitRunwayEnd;
		private RunwayApproach implicitApproach;
		private RunwayApproach explicitApproach;

		#endregion

		#region Constructors

		public ApproachServices(PlanningServices planningServices, CourseGuard courseGuard, 
			SituationService situationService, WaypointManager waypointManager, 
			ExtendedCentrelineOptions options, NavigationData navigationData)
		{
			// Save parameters
			this.planningServices = planningServices;
			this.trip = planningServices.Trip;
			this.courseGuard = courseGuard;
			this.situationService = situationService;
			this.waypointManager = waypointManager;
			this.options = options;
			this.navigationData = navigationData;

			// Subscribe to the continually updating parts of the navigation system.
			this.planningServices.LocalFlightChanged += OnLocalFlightChanged;
			this.trip.SelectedJourneyChanged += OnCourseOrAirfieldsChanged;
			this.courseGuard.CourseChanged += OnCourseOrAirfieldsChanged;
			this.waypointManager.AerodromeManager.EntitiesChanged += OnCourseOrAirfieldsChanged;
			// The airfield is re-evaluated when the position moves 0.5 units; final approach is
			// re-evaluated at the finer 0.25 step and whenever the track changes by 1 degree.
			this.navigationData.GetPositionMonitor(0.5).ValueChanged += OnPositionChanged;
			this.navigationData.GetPositionMonitor(0.25).ValueChanged += OnPositionOrHeadingChanged;
			this.navigationData.GetTrackMonitor(1.0f).ValueChanged += OnPositionOrHeadingChanged;
			this.options.OptionsChanged += OnCourseOrAirfieldsChanged;
			this.situationService.SituationChanged += OnCourseOrAirfieldsChanged;
		}
		#endregion

		#region Airfield selection

		public event EventHandler ImplicitAirfieldChanged;

		private void OnLocalFlightChanged(object sender, EventArgs e)
		{
			// This is worked out once per local-flight change, so position updates never have to
			// repeat the aerodrome lookup.
			this.localFlightAirfield = EarthPosition.IsValid(planningServices.LocalFlightCentre)
				? planningServices.DataManager.WaypointManager.AerodromeManager.FindAt(planningServices.LocalFlightCentre)
				: null;

			OnCourseOrAirfieldsChanged(sender, e);
		}

		protected virtual void OnImplicitAirfieldChanged(EventArgs e)
		{
			if (ImplicitAirfieldChanged != null)
				ImplicitAirfieldChanged(this, e);
		}

		private void OnCourseOrAirfieldsChanged(object sender, EventArgs e)
		{
			EvaluateImplicitAirfield();
		}

		private void OnPositionChanged(object sender, EventArgs e)
		{
			EvaluateImplicitAirfield();
			FindImplicitRunwayEnd();
		}

		private void EvaluateImplicitAirfield()
		{
			// Based on the journey and the current position, find which airfield we're
			// close to or approaching, if any.

			// If extended centrelines are turned off, there's no approach interest
			if (!options.EnableExtendedCentrelines)
			{
				ImplicitAirfield = null;
				return;
			}

			// Only bother if we're flying
			FlightSituation situation = situationService.Situation;
			if (situation != FlightSituation.Flying)
			{
				ImplicitAirfield = null;
				return;
			}

			// With no position fix the previous airfield is kept rather than cleared.
			if (navigationData.Position == EarthPosition.Unknown)
				return;

			// If a centred local flight is active, its airfield always takes precedence
			if (planningServices.LocalFlightCentre != EarthPosition.Unknown)
			{
				ImplicitAirfield = localFlightAirfield;
				return;
			}

			RhumbLineLeg course = courseGuard.Course;
			if (course == null)
				return;

			// On an alternate course the original destination still wins until the aircraft is 3
			// miles or more from it.
			if (course == course.Journey.Alternate)
			{
				// If we're on an alternate course and have moved away from the original
				// destination, the alternate's airfield is the one of interest.
				const double MinimumDistanceForAlternateChecks = 3.0;	// In miles

				if (GreatCircle.CalculateDistance(navigationData.Position, course.Journey.FinishPosition) >= MinimumDistanceForAlternateChecks)
				{
					ImplicitAirfield = waypointManager.ResolveOrFindCloseWaypoint(course.Journey.Alternate.Finish.Position) as Aerodrome;
					return;
				}
			}

			// ApproachToolsDistance is kept between 5 and 40, so only the last 5 to 40 miles of
			// the journey count as approaching.
			if (GreatCircle.CalculateDistance(navigationData.Position, course.Journey.FinishPosition) <= options.ApproachToolsDistance)
			{
				ImplicitAirfield = waypointManager.ResolveOrFindCloseWaypoint(course.Journey.FinishPosition) as Aerodrome;
				return;
			}

			ImplicitAirfield = null;
		}

		/// <summary>
		/// Gets the airfield that we're approaching or returning to based on the journey plan and current position,
		/// if any.
		/// </summary>
		public Aerodrome ImplicitAirfield
		{
			get { return this.implicitAirfield; }
			private set
			{
				if (value != this.implicitAirfield)
				{
					this.implicitAirfield = value;

					// Find the approach runway end
					FindImplicitRunwayEnd();
					OnImplicitAirfieldChanged(EventArgs.Empty);

					// When there's no implicit airfield, there can't be an explicit airfield either
					if (this.implicitAirfield == null)
						ClearExplicitApproach();

					// Any user-selected approach is dropped whenever the airfield changes, because
					// it belongs to the previous airfield.
					if (this.explicitApproach != null)
						ClearExplicitApproach();
				}
			}
		}
		#endregion

		private void FindImplicitRunwayEnd()
		{
			if (ImplicitAirfield == null || navigationData.Position == EarthPosition.Unknown)
			{
				ImplicitRunwayEnd = null;
				return;
			}

			// Which of an airfield's ends is more relevant to us is a bit difficult to determine,
			// for example because we might be to the side of it. We have to use the heading
			// between where it's pointing and the centreline heading to find out how close we are.

			RunwayEnd bestEnd = null;
			double leastError = double.MaxValue;

			foreach (RunwayEnd end in ImplicitAirfield.RunwayEnds)
			{
				// The chosen end is the one whose bearing is closest to the bearing from the
				// aircraft to its threshold. An aircraft lined up behind an end sees a difference
				// near 0; for the opposite end the difference is near 180.
				double reciprocalBearing = end.GetTrueBearing();

				if (!double.IsNaN(reciprocalBearing))
				{
					EarthPosition thresholdPosition =
						(end.ThresholdPosition == EarthPosition.Unknown ?
						ImplicitAirfield.Position : end.ThresholdPosition);

					double headingToRunwayEnd = GreatCircle.CalculateHeading(navigationData.Position, thresholdPosition);

					double errorAngle = Math.Abs(BearingUtilities.GetDifference(headingToRunwayEnd, reciprocalBearing));

					if (errorAngle < leastError)
					{
						bestEnd = end;
						leastError = errorAngle;
					}
				}
			}

			ImplicitRunwayEnd = (bestEnd != null ? new RunwayAtAirfield(ImplicitAirfield, bestEnd) : null);
		}

		/// <summary>
		/// Gets the runway end that we're approaching or returning to based on the journey plan
		/// and current position, if any.
		/// </summary>
		public RunwayAtAirfield ImplicitRunwayEnd
		{
			get { return this.implicitRunwayEnd; }
			set
			{
				if (value != implicitRunwayEnd)
				{
					implicitRunwayEnd = value;

					CreateImplicitApproach();
				}
			}
		}

		#region Approach runway ends

		private void CreateImplicitApproach()
		{
			RunwayApproach oldApproach = SelectedApproach;

			// Based on the journey and the current position, find which runway end we're 
			// close to or approaching, if any.
			if (ImplicitRunwayEnd != null)
				this.implicitApproach = new RunwayApproach(ImplicitRunwayEnd.Airfield, ImplicitRunwayEnd.RunwayEnd);
			else
				this.implicitApproach = null;

			// While the user's approach is in force the implicit one changes silently, because
			// SelectedApproach has not changed.
			if (this.explicitApproach == null)
				OnSelectedApproachChanged(new ApproachChangedEventArgs(oldApproach, SelectedApproach));
		}

		/// <summary>
		/// Gets the trip that the controller is currently subscribed to.
		/// </summary>
		public Trip Trip
		{
			get { return this.trip; }
		}
		#endregion

		#region Approach selection

		public event EventHandler<ApproachChangedEventArgs> SelectedApproachChanged;

		protected virtual void OnSelectedApproachChanged(ApproachChangedEventArgs e)
		{
			EvaluateApproachingRunwayEnd();
			if (SelectedApproachChanged != null)
				SelectedApproachChanged(this, e);
			if (SelectedRunwayEndChanged != null)
				SelectedRunwayEndChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// Raised with SelectedApproachChanged, for those that follow only the runway end.
		/// </summary>
		public event EventHandler SelectedRunwayEndChanged;

		/// <summary>
		/// Gets the runway end of the selected approach, if any.
		/// </summary>
		public RunwayEnd SelectedRunwayEnd
		{
			get { return (SelectedApproach == null ? null : SelectedApproach.RunwayEnd); }
		}

		/// <summary>
		/// Selects an approach to the runway end at the airfield; a null end reverts to the
		/// implicit approach.
		/// </summary>
		public void SelectRunwayEnd(Aerodrome airfield, RunwayEnd runwayEnd)
		{
			if (runwayEnd == null)
				ClearExplicitApproach();
			else
				SelectExplicitApproach(new RunwayApproach(airfield, runwayEnd));
		}

		/// <summary>
		/// Clears the approach selected by the user.
		/// </summary>
		/// <remarks>
		///	The controller will automatically revert to the implicit approach based on its
		/// own judgement of the situation.
		/// </remarks>
		public void ClearExplicitApproach()
		{
			RunwayApproach oldApproach = SelectedApproach;
			this.explicitApproach = null;
			OnSelectedApproachChanged(new ApproachChangedEventArgs(oldApproach, SelectedApproach));
		}

		/// <summary>
		/// Explicitly sets the selected approach.
		/// </summary>
		/// <param name="approach">
		/// An object that identifies the airfield and runway end that is to be the
		/// current approach.
		/// </param>
		/// <remarks>
		/// To revert to automatic selection of the approach, call ClearExplicitApproach().
		/// </remarks>
		public void SelectExplicitApproach(RunwayApproach approach)
		{
			RunwayApproach oldApproach = SelectedApproach;
			this.explicitApproach = approach;
			OnSelectedApproachChanged(new ApproachChangedEventArgs(oldApproach, SelectedApproach));
		}

		/// <summary>
		/// Gets the most relevant approach to be considered for display, whether selected explicitly
		/// or automatically based on the situation and imminent operations on the journey.
		/// </summary>
		public RunwayApproach SelectedApproach
		{
			get { return (this.explicitApproach == null ? this.implicitApproach : this.explicitApproach); }
		}

		/// <summary>
		/// Gets a value indicating whether the selected approach was explicitly chosen by the
		/// user, rather than being selected implicitly.
		/// </summary>
		public bool IsExplicitApproach
		{
			get { return (this.explicitApproach != null); }
		}

		/// <summary>
		/// Gets the object that contains the specific view options for interception
		/// centrelines.
		/// </summary>
		public ExtendedCentrelineOptions Options
		{
			get { return options; }
		}
		#endregion

		#region Final approach

		public event EventHandler FinalApproachChanged;

		protected virtual void OnFinalApproachChanged(EventArgs e)
		{
			if (FinalApproachChanged != null)
				FinalApproachChanged(this, e);
		}

		private void OnPositionOrHeadingChanged(object sender, EventArgs e)
		{
			EvaluateApproachingRunwayEnd();
		}

		/// <summary>
		/// int.MinValue means no interception time has been stamped. Environment.TickCount wraps,
		/// so elapsed time is taken by subtraction.
		/// </summary>
		private int timeOfInterception = int.MinValue;

		private void EvaluateApproachingRunwayEnd()
		{
			if (SelectedApproach != null)
			{
				// A circuit or instrument approach to a precise runway counts as final at once,
				// with no checks on distance or angle.
				if (SelectedApproach is GenericCircuitApproach)
				{
					// For a circuit approach to a precisely known runway, the approach is to that runway.
					GenericCircuitApproach circuitApproach = SelectedApproach as GenericCircuitApproach;
					if (circuitApproach.Runway.IsPrecise)
					{
						FinalApproachRunway = circuitApproach.RunwayEnd;
						return;
					}
				}
				else
				if (SelectedApproach is InstrumentApproach)
				{
					// If we're approaching an instrument approach, extend the runway centreline too.
					InstrumentApproach instrumentApproach = SelectedApproach as InstrumentApproach;
					if (instrumentApproach.Runway.IsPrecise)
					{
						FinalApproachRunway = instrumentApproach.RunwayEnd;
						return;
					}
				}
			}

			// Otherwise, judge based on the explicit/implicit approach selection.

			if (SelectedApproach == null
				|| !SelectedApproach.Runway.IsPrecise
				|| float.IsNaN(navigationData.Track)
				|| navigationData.Position == EarthPosition.Unknown
				|| GreatCircle.CalculateDistance(navigationData.Position, SelectedApproach.RunwayEnd.ThresholdPosition) > 25)
			{
				FinalApproachRunway = null;
				return;
			}

			double runwayReciprocalAngle = SelectedApproach.RunwayEnd.GetTrueBearing() + 180;
			double bearingToThreshold = GreatCircle.CalculateHeading(SelectedApproach.RunwayEnd.ThresholdPosition, navigationData.Position);

			// The aircraft must lie within 40 degrees of the extended centreline, seen from the
			// threshold.
			if (!BearingUtilities.AreAnglesClose(runwayReciprocalAngle, bearingToThreshold, 40))
			{
				FinalApproachRunway = null;
				return;
			}

			// Use a larger angular range once we've been on final for this runway
			// for a while.
			double anglularRange = 30;

			// Once the aircraft has held final for this runway for 5 seconds, the allowed track
			// error widens from 30 to 45 degrees. This keeps small heading changes from switching
			// final approach on and off.
			if (FinalApproachRunway != null && FinalApproachRunway == SelectedApproach.RunwayEnd && Environment.TickCount - timeOfInterception >= 5000)
				anglularRange = 45;

			if (!BearingUtilities.AreAnglesClose(GreatCircle.CalculateHeading(navigationData.Position, SelectedApproach.RunwayEnd.ThresholdPosition), navigationData.Track, anglularRange))
			{
				FinalApproachRunway = null;
				return;
			}

			FinalApproachRunway = SelectedApproach.RunwayEnd;
		}

		private RunwayEnd finalApproachRunway;

		/// <summary>
		/// Gets the runway end at which the aircraft is believed to be on final approach,
		/// if any.
		/// </summary>
		public RunwayEnd FinalApproachRunway
		{
			get { return this.finalApproachRunway; }
			private set
			{
				// Assert invariants
				if (value != null && value.ThresholdPosition == EarthPosition.Unknown)
					throw new InvalidOperationException();

				if (value != finalApproachRunway)
				{
					finalApproachRunway = value;

					// Timestamp it
					if (value != null)
						timeOfInterception = Environment.TickCount;
					else
						timeOfInterception = Int32.MinValue;

					OnFinalApproachChanged(EventArgs.Empty);
				}
			}
		}
		#endregion
	}

	#endregion

	#region ApproachChangedEventArgs class

	/// <summary>
	/// Arguments passed when the approach on which the center line guard's attention
	/// is focussed changes.
	/// </summary>
	internal class ApproachChangedEventArgs : EventArgs
	{
		public ApproachChangedEventArgs(RunwayApproach oldApproach, RunwayApproach newApproach)
		{
			this.oldApproach = oldApproach;
			this.newApproach = newApproach;
		}

		private RunwayApproach oldApproach;

		/// <summary>
		/// Gets a reference to the approach on which the center line guard's attention was
		/// previously focussed.
		/// </summary>
		public RunwayApproach OldApproach
		{
			get { return this.oldApproach; }
		}

		private RunwayApproach newApproach;

		/// <summary>
		/// Gets a reference to the approach on which the center line guard's attention is
		/// now focussed.
		/// </summary>
		public RunwayApproach NewApproach
		{
			get { return this.newApproach; }
		}
	}
	#endregion
}
