namespace Garvelix.PelroZo.Navigation
{
    using System;
    using Garvelix.Aviation;
    using Garvelix.Mapping;
    using Garvelix.PelroZo.Briefing;

    /// <summary>
    /// Provides information for the phase of the flight and the target altitude.
    /// </summary>
    class VerticalNavigationService
    {
        private Trip trip;
        private NavigationData navigationData;
        private CourseGuard courseGuard;
        private SituationService situationService;
        private bool enabled = true;
        private VerticalNavigationState state;

        public event EventHandler StateChanged;

        public VerticalNavigationService(Trip trip, NavigationData navigationData, CourseGuard courseGuard,
            SituationService situationService)
        {
            this.trip = trip;
            this.navigationData = navigationData;
            this.courseGuard = courseGuard;
            this.situationService = situationService;
            this.trip.SelectedJourneyChanged += this.OnDependentItemChanged;
            // The 0.25 passed here is the position change that must happen before the monitor
            // raises ValueChanged and the phase is analysed again.
            this.navigationData.GetPositionMonitor(0.25f).ValueChanged += this.OnDependentItemChanged;
            this.courseGuard.CourseChanged += this.OnDependentItemChanged;
            this.situationService.IsFlyingChanged += this.OnDependentItemChanged;
        }

        /// <summary>
        /// Gets or sets a value indicating whether or not the service is running.
        /// </summary>
        public bool Enabled
        {
            get { return this.enabled; }
            set
            {
                if (value != this.enabled)
                {
                    this.enabled = value;
                    if (this.enabled)
                    {
                        this.Analyse();
                    }
                    else
                    {
                        // Disabling clears the state so listeners see no phase, instead of a stale
                        // one.
                        this.State = null;
                    }
                }
            }
        }

        protected virtual void OnStateChanged(EventArgs e)
        {
            if (this.StateChanged != null)
            {
                StateChanged(this, e);
            }
        }
        
        /// <summary>
        /// Gets the current phase of navigation (for example, cruising or
        /// climbing) and the relevant target level if applicable.
        /// </summary>
        public VerticalNavigationState State
        {
            get { return this.state; }
            private set
            {
                // This is a reference comparison; Analyse checks phase and level itself before
                // assigning.
                if (value != this.state)
                {
                    this.state = value;
                    this.OnStateChanged(EventArgs.Empty);
                }
            }
        }

        private void OnDependentItemChanged(object sender, EventArgs e)
        {
            if (!this.enabled)
            {
                return;
            }

            this.Analyse();
        }

        /// <summary>
        /// Gets the current position on the route.
        /// </summary>
        /// <param name="position">
        /// A <see cref="EarthPosition"/> representing the position of the
        /// aircraft.
        /// </param>
        /// <param name="track">
        /// The track of the aircraft in degrees.
        /// </param>
        /// <param name="distanceAlongRoute">
        /// When this method returns, contains the distance along the route
        /// that the aircraft is.
        /// </param>
        /// <param name="startIndex">
        /// When this method returns, contains the index of the record before
        /// the calculated location on the route.
        /// </param>
        /// <returns>
        /// <b>true</b> if the position and track are valid and can be placed
        /// on the route; otherwise <b>false</b>.
        /// </returns>
        /// <remarks>
        /// This method is not guaranteed to take into account diversions, so
        /// only applies to the normal route.
        /// </remarks>
        public bool GetVerticalNavigationPosition(EarthPosition position, float track,
            out double distanceAlongRoute,
            out int startIndex)
        {
            distanceAlongRoute = Double.NaN;
            startIndex = 0;

            // A journey with no legs, or with no flight model, cannot be placed on the vertical
            // profile.
            if (this.trip.SelectedJourney.Legs.Count == 0 ||
                this.trip.SelectedJourney.Model == null)
            {
                return false;
            }

            var course = this.courseGuard.Course;
            if (course == null)
            {
                return false;
            }

            if (position == EarthPosition.Unknown ||
                Single.IsNaN(track))
            {
                return false;
            }

            // Find the fraction of the way through the leg we are.
            float fraction = LivePlogPreparation.GetRouteProgressPercentage(
                course,
                position,
                3);
            if (Single.IsNaN(fraction))
            {
                return false;
            }

            // Check that the track is reasonably close to the required track.
            if (Math.Abs(BearingUtilities.GetDifference(course.Track, track)) > 30)
            {
                return false;
            }

            // Find the distance along the route.
            double distanceAlongLeg = fraction * course.Distance;
            int legIndex = this.trip.SelectedJourney.Legs.IndexOf(course);
            if (legIndex == -1)
            {
                return false;
            }

            distanceAlongRoute = distanceAlongLeg;

            // Example: 20 km into leg 2, with legs 0 and 1 at 30 and 40 km, puts the aircraft 90
            // km along the route.
            for (int i = 0; i < legIndex; ++i)
            {
                distanceAlongRoute += this.trip.SelectedJourney.Legs[i].Distance;
            }

            FlightModel model = this.trip.SelectedJourney.Model;
            RhumbLineLegFlightModel legModel = model.RhumbLineVerticalNavigation[legIndex];
            FlightModelPositionEntry startEntry = null, endEntry = null;
            // The leg index variable is reused here as the entry index; it no longer holds the leg
            // after this point.
            for (legIndex = 0; legIndex < legModel.Entries.Length; ++legIndex)
            {
                // The entries are taken as sorted by distance: startEntry is the last at or before
                // the aircraft, endEntry the first after it.
                if (legModel.Entries[legIndex].DistanceAlongRoute <= distanceAlongRoute)
                {
                    startEntry = legModel.Entries[legIndex];
                    continue;
                }

                endEntry = legModel.Entries[legIndex];
                break;
            }

            // A position before the first entry or after the last one cannot be bracketed, so it
            // is treated as off the profile.
            if (startEntry == null ||
                endEntry == null)
            {
                return false;
            }

            startIndex = Array.IndexOf(model.LinearEntries, startEntry);
            return startIndex != -1;
        }

        public static VerticalNavigationState GetNavigationState(FlightModel model, FlightModelPositionEntry lastEntry)
        {
            int lastIndex = Array.IndexOf(model.LinearEntries, lastEntry);
            // lastEntry must not be the final linear entry, or this read goes past the end of the
            // array.
            FlightModelPositionEntry nextEntry = model.LinearEntries[lastIndex + 1];

            // Find the next VNAV reference.
            if (lastEntry.Altitude == nextEntry.Altitude)
            {
                return new VerticalNavigationState(FlightPhase.Cruise,
                    new VerticalPosition((int)Math.Round(lastEntry.Altitude)),
                    false);
            }

            FlightModelPositionEntry vnavReference = null;
            bool finalDescent = false;
            for (int i = lastIndex + 1; i < model.LinearEntries.Length; ++i)
            {
                // The reference is the next end-of-climb or end-of-descent marker; the last entry
                // stands in when no marker follows.
                if (model.LinearEntries[i].Label == VerticalNavigationLabelType.TopOfClimb ||
                    model.LinearEntries[i].Label == VerticalNavigationLabelType.BottomOfDescent ||
                    i == model.LinearEntries.Length - 1)
                {
                    if (i == model.LinearEntries.Length - 1)
                    {
                        // This flag is only reported when the phase is a descent; a climb always
                        // reports false.
                        finalDescent = true;
                    }
                    vnavReference = model.LinearEntries[i];
                    break;
                }
            }

            if (vnavReference == null)
            {
                return null;
            }

            if (nextEntry.Altitude > lastEntry.Altitude)
            {
                return new VerticalNavigationState(FlightPhase.Climb,
                    new VerticalPosition((int)Math.Round(vnavReference.Altitude)), false);
            }

            return new VerticalNavigationState(FlightPhase.Descent,
                new VerticalPosition((int)Math.Round(vnavReference.Altitude)), finalDescent);
        }

        private void Analyse()
        {

            double distanceAlongRoute;
            int lastEntryIndex;
            VerticalNavigationState newState = null;
            // The phase is only worked out while flying and placed on the route; otherwise
            // newState stays null.
            if (this.situationService.IsFlying &&
                this.GetVerticalNavigationPosition(this.navigationData.Position,
                this.navigationData.Track,
                out distanceAlongRoute,
                out lastEntryIndex))
            {
                FlightModel model = this.trip.SelectedJourney.Model;
                FlightModelPositionEntry lastEntry = model.LinearEntries[lastEntryIndex];
                newState = GetNavigationState(model, lastEntry);
            }

            // The null checks come first so the Phase and Level comparison only runs when both
            // states exist.
            if (this.state != null || newState != null)
            {
                // State changed?
                if (this.state == null && newState != null ||
                    this.state != null && newState == null ||
                    (this.state.Phase != newState.Phase ||
                    this.state.Level != newState.Level))
                {
                    this.State = newState;
                }
            }
        }
    }

    /// <summary>
    /// Represents the current phase of navigation.
    /// </summary>
    class VerticalNavigationState
    {
        private FlightPhase phase;
        private Garvelix.Mapping.VerticalPosition level;
        private bool finalDescent;

        public VerticalNavigationState(FlightPhase phase, Garvelix.Mapping.VerticalPosition level, bool finalDescent)
        {
            this.phase = phase;
            this.level = level;
            this.finalDescent = finalDescent;
        }
        
        /// <summary>
        /// Gets the phase of navigation that the aircraft is currently in.
        /// </summary>
        public FlightPhase Phase
        {
            get { return this.phase; }
        }

        /// <summary>
        /// Gets the level that the aircraft should currently be flying.
        /// </summary>
        public Garvelix.Mapping.VerticalPosition Level
        {
            get { return this.level; }
        }

        /// <summary>
        /// Gets a value indicating whether or not this state represents the
        /// final descent of the route.
        /// </summary>
        public bool FinalDescent
        {
            get { return this.finalDescent; }
        }
    }
}
