/*
 * Works out which leg of the selected journey the aircraft is flying and which point it is heading
 * for. The constructor subscribes to changes in the selected journey, local flight, navigating
 * state, position, speed and track, and routes all of them to OnDependentItemChanged. That handler
 * picks the nearest leg with GetNavigatingCourse, sets TargetPosition to that leg's finish or to
 * the local flight centre, and then recomputes per-leg arrival estimates from that target.
 * SetCourseDetails records an arrival time for a leg when the aircraft moves onto the next leg
 * close to its start. These arrival times are cleared whenever the flying state turns on.
 */
using System;
using System.Collections.Generic;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Planning;
using System.Diagnostics.CodeAnalysis;

namespace Garvelix.PelroZo.Navigation
{
    internal class CourseGuard
    {
        PlanningServices planning;
        NavigationData navigationData;
        SituationService situationService;
        NavigatingCourse courseDetails;
        RhumbLineLeg course;
        EarthPosition targetPosition;
        FutureWaypointArrivalDetails[] futureWaypointArrivalDetails;
        /// <summary>
        /// Actual arrival times keyed by the leg just completed. SetCourseDetails fills this,
        /// GetAta reads it, and OnIsFlyingChanged empties it.
        /// </summary>
        Dictionary<RhumbLineLeg, DateTime> atas;
        Waypoint trackingWaypoint;
        /// <summary>
        /// This is NaN when a tracking waypoint was set without a radial.
        /// </summary>
        double trackingRadial;

        public event EventHandler CourseChanged, TrackingWaypointChanged, TargetPositionChanged, FutureWaypointArrivalDetailsChanged;

        public CourseGuard(PlanningServices planning, NavigationData navigationData, SituationService situationService)
        {
            this.planning = planning;
            this.navigationData = navigationData;
            this.situationService = situationService;
            this.atas = new Dictionary<RhumbLineLeg, DateTime>();

            planning.Trip.SelectedJourneyChanged += OnDependentItemChanged;
            planning.LocalFlightChanged += OnDependentItemChanged;
            navigationData.NavigatingChanged += OnDependentItemChanged;
            navigationData.GetPositionMonitor(0.1).ValueChanged += OnDependentItemChanged;
            navigationData.GetSpeedMonitor(2).ValueChanged += OnDependentItemChanged;
            navigationData.GetTrackMonitor(2).ValueChanged += OnDependentItemChanged;

            // Flying-state changes only reset recorded arrival times; they do not recompute the
            // course.
            situationService.IsFlyingChanged += OnIsFlyingChanged;
        }

        protected virtual void OnFutureWaypointArrivalDetailsChanged(EventArgs e)
        {
            if (this.FutureWaypointArrivalDetailsChanged != null) { this.FutureWaypointArrivalDetailsChanged(this, e); }
        }

        protected virtual void OnCourseChanged(EventArgs e)
        {
            if (this.CourseChanged != null) { this.CourseChanged(this, e); }
        }

        protected virtual void OnTargetPositionChanged(EventArgs e)
        {
            if (this.TargetPositionChanged != null) { this.TargetPositionChanged(this, e); }
        }

        protected virtual void OnTrackingWaypointChanged(EventArgs e)
        {
            if (this.TrackingWaypointChanged != null) { this.TrackingWaypointChanged(this, e); }
        }

        public Waypoint TrackingWaypoint { get { return this.trackingWaypoint; } }
        public double TrackingRadial { get { return this.trackingRadial; } }

        /// <summary>
        /// This raises the event only when a waypoint was set, and it leaves trackingRadial
        /// unchanged.
        /// </summary>
        public void ClearTrackingWaypoint()
        {
            if (this.trackingWaypoint != null)
            {
                this.trackingWaypoint = null;
                this.OnTrackingWaypointChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Setting the radial to NaN marks the tracking as waypoint-only. The event fires even when
        /// the same waypoint is set again.
        /// </summary>
        public void SetTrackingWaypoint(Waypoint waypoint)
        {
            this.trackingWaypoint = waypoint;
            this.trackingRadial = Double.NaN;
            this.OnTrackingWaypointChanged(EventArgs.Empty);
        }

        public void SetTrackingWaypoint(Waypoint waypoint, double radialTrue)
        {
            this.trackingWaypoint = waypoint;
            this.trackingRadial = radialTrue;
            this.OnTrackingWaypointChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Arrival times are cleared when flying starts, so a new flight does not show arrivals
        /// from an earlier one.
        /// </summary>
        void OnIsFlyingChanged(object sender, EventArgs e)
        {
            if (this.situationService.IsFlying)
            {
                this.atas.Clear();
            }
        }

        /// <summary>
        /// This returns null when there are no legs, because the empty course has no leg.
        /// </summary>
        public static RhumbLineLeg GetNavigatingLeg(IEnumerable<RhumbLineLeg> legsEnumerable, EarthPosition position, float heading)
        {
            var segment = GetNavigatingCourse(legsEnumerable, position, heading);
            return segment.Leg;
        }

        /// <summary>
        /// Keeps the two legs closest to the position, then chooses between them. Proximity is the
        /// absolute cross-track error. When that is NaN or at least 25, it is replaced by the
        /// distance to the nearer end of the leg. Once two legs are held, a closer leg replaces the
        /// farther of the two; on a tie, the second is replaced. With no legs the result is Empty.
        /// </summary>
        public static NavigatingCourse GetNavigatingCourse(IEnumerable<RhumbLineLeg> legsEnumerable, EarthPosition position, float currentTrack)
        {

            var first = NavigatingCourse.Empty;
            var second = NavigatingCourse.Empty;

            foreach (var leg in legsEnumerable)
            {
                var courseBase = leg.CreateCourse();
                double distanceAlongTrack;
                double crossTrackError = courseBase.CalculateCrossTrackError(position, out distanceAlongTrack);
                double proximity = Math.Abs(crossTrackError);

                if (Double.IsNaN(proximity) || proximity >= 25)
                {
                    // If we don't have any information on the position vs the course, for example
                    // because the course is very short, then calculate proximity based on the position vs
                    // the end points.
                    proximity = Math.Min(GreatCircle.CalculateDistance(courseBase.Start, position), GreatCircle.CalculateDistance(courseBase.Finish, position));
                }

                if (first.IsEmpty)
                {
                    // First course to be found:
                    first = new NavigatingCourse
                    {
                        Course = courseBase,
                        CrossTrackError = crossTrackError,
                        Leg = leg,
                        DistanceAlongTrack = distanceAlongTrack,
                        Proximity = proximity,
                    };
                }
                else if (second.IsEmpty)
                {
                    // Second course to be found:
                    second = new NavigatingCourse
                    {
                        Course = courseBase,
                        CrossTrackError = crossTrackError,
                        Leg = leg,
                        DistanceAlongTrack = distanceAlongTrack,
                        Proximity = proximity,
                    };
                }
                else if (proximity < Math.Max(first.Proximity, second.Proximity))
                {
                    // Better course found:
                    if (first.Proximity > second.Proximity)
                    {
                        first = new NavigatingCourse
                        {
                            Course = courseBase,
                            CrossTrackError = crossTrackError,
                            Leg = leg,
                            DistanceAlongTrack = distanceAlongTrack,
                            Proximity = proximity,
                        };
                    }
                    else
                    {
                        second = new NavigatingCourse
                        {
                            Course = courseBase,
                            CrossTrackError = crossTrackError,
                            Leg = leg,
                            DistanceAlongTrack = distanceAlongTrack,
                            Proximity = proximity,
                        };
                    }
                }
            }

            // With no legs, first is Empty. With exactly one leg, that leg is returned.
            if (first.IsEmpty || second.IsEmpty)
            {
                // If we didn't find at least two courses, return the first.
                return first;
            }

            // When both proximities are within 0.05, the leg whose track is nearer the current
            // track wins. For example, at proximities 1.00 and 1.03 with a track of 90, a leg
            // tracking 85 beats one tracking 270, whichever is closer.
            if (Math.Abs(first.Proximity - second.Proximity) < 0.05 && !Single.IsNaN(currentTrack))
            {
                // If two offered courses are almost equally in proximity, then use whichever comes closest in angle
                // to the current track.
                double firstInterceptAngle = Math.Abs(Garvelix.Mapping.BearingUtilities.GetDifference(second.Course.Track, currentTrack));
                double secondInterceptAngle = Math.Abs(Garvelix.Mapping.BearingUtilities.GetDifference(first.Course.Track, currentTrack));

                if (firstInterceptAngle < secondInterceptAngle)
                {
                    return second;
                }
                else
                {
                    return first;
                }
            }

            // When the proximities are equal, second is returned.
            return first.Proximity < second.Proximity
                ? first
                : second;
        }

        /// <summary>
        /// Each of the three early exits clears the course. Only the no-legs case still gives a
        /// target, the local flight centre. Any change to FutureWaypointArrivalDetails raises its
        /// event.
        /// </summary>
        void OnDependentItemChanged(object sender, EventArgs e)
        {
            if (!this.navigationData.Navigating)
            {
                this.SetCourseDetails(NavigatingCourse.Empty);
                this.TargetPosition = EarthPosition.Unknown;
                this.ClearTrackingWaypoint();

                this.FutureWaypointArrivalDetails = null;
                return;
            }

            // Legs holds the planned legs; the course search below uses AllLegs.
            if (this.planning.Trip.SelectedJourney.Legs.Count == 0)
            {
                // If there are no waypoints planned, we're 'heading towards home'.
                this.SetCourseDetails(NavigatingCourse.Empty);
                this.TargetPosition = this.planning.LocalFlightCentre;

                this.FutureWaypointArrivalDetails = null;
                return;
            }

            if (this.navigationData.Position == EarthPosition.Unknown)
            {
                // If there's no position available, we can't say anything about our relative position to the course.
                this.SetCourseDetails(NavigatingCourse.Empty);
                this.TargetPosition = EarthPosition.Unknown;

                this.FutureWaypointArrivalDetails = null;
                return;
            }

            // GetNavigatingCourse knows how to cope with legsEnumerable being empty.
            this.SetCourseDetails(CourseGuard.GetNavigatingCourse(this.planning.Trip.SelectedJourney.AllLegs, this.navigationData.Position, this.navigationData.Track));

            // If we're navigating and there's no course, that means we are beyond the
            // ends of the course. Head towards home.
            this.TargetPosition = this.CourseDetails.IsEmpty
                ? this.planning.LocalFlightCentre
                : this.CourseDetails.Course.Finish;

            // This must run after TargetPosition is set, because the estimate measures the
            // distance from the position to that target.
            this.FutureWaypointArrivalDetails = CalculateFutureWaypointArrivalDetails();
        }

        /// <summary>
        /// Returns one entry per planned leg, indexed like Legs; entries before the current leg
        /// stay null. The first entry uses the straight distance to the target at the actual speed.
        /// Each later leg adds its extra start time and its distance divided by its planned ground
        /// speed, scaled by actual over planned speed on the current leg. For example, at 120
        /// actual against 100 planned, a later leg planned at 80 is taken at 96.
        /// </summary>
        FutureWaypointArrivalDetails[] CalculateFutureWaypointArrivalDetails()
        {
            const double TargetDistanceConcernThreshold = 0.01;
            const double SpeedConcernThreshold = 0.001;

            if (this.navigationData.Position == EarthPosition.Unknown || Single.IsNaN(this.navigationData.Speed) || this.TargetPosition == EarthPosition.Unknown)
            {
                // A time & distance calculation needs a known position, speed and target.
                return null;
            }

            // Speed is held to at least 0.001, so the time division below never divides by zero.
            var speed = Math.Max((double)this.navigationData.Speed, SpeedConcernThreshold);

            var journey = this.planning.Trip.SelectedJourney;
            var details = new FutureWaypointArrivalDetails[journey.Legs.Count];

            // The distance is held to at least 0.01.
            var targetDistance = Math.Max(GreatCircle.CalculateDistance(this.navigationData.Position, this.TargetPosition), TargetDistanceConcernThreshold); // clamp to a really small number
            var time = TimeSpan.FromHours(targetDistance / speed);

            // With no current leg, the result is a single entry for the journey to the target
            // rather than one per leg.
            if (this.Course == null)
            {
                // Not on course? Assume we're heading for home.
                return new[]
                    {
                        new FutureWaypointArrivalDetails
                            {
                                Distance = targetDistance,
                                Time = time
                            }
                    };
            }

            // The course is picked from AllLegs, so it may not be in Legs; in that case there are
            // no estimates.
            var currentLegIndex = journey.Legs.IndexOf(this.Course);
            if (currentLegIndex == -1)
            {
                return null;
            }

            var groundSpeedFactor = 1.0;

            // Scale the planned ground speeds by the ratio of the actual speed to the planned speed on the current leg.
            groundSpeedFactor = speed / journey.GetLegModel(this.Course).GroundSpeed;
            // A NaN factor, for example from a NaN planned speed, falls back to using planned
            // speeds unchanged.
            if (Double.IsNaN(groundSpeedFactor))
            {
                groundSpeedFactor = 1.0;
            }

            details[currentLegIndex] = new FutureWaypointArrivalDetails
                {
                    Time = time,
                    Distance = targetDistance,
                };

            for (int i = currentLegIndex + 1; i < journey.Legs.Count; i++)
            { 
                time += journey.Legs[i].ExtraTimeAtStart;

                var distance = journey.Legs[i].Distance;
                var journeyLegSpeed = journey.GetLegModel(journey.Legs[i]).GroundSpeed * groundSpeedFactor;

                // Some models return NaN for some fields in the model;
                // those can be turned into infinite times.
                if (Double.IsNaN(journeyLegSpeed))
                {
                    // A NaN speed becomes 0.0001, and Math.Max raises any lower speed to 0.0001,
                    // so such legs give very long times rather than NaN.
                    journeyLegSpeed = 0.0001;
                }

                // TimeSpan.FromHours throws when the hours are too large or NaN. The catch
                // rethrows a general Exception carrying the leg's distance and speed.
                try
                {
                    time += TimeSpan.FromHours(distance / Math.Max(journeyLegSpeed, 0.0001));
                }
                catch
                {
                    throw new Exception(
                          "Debug: d: " + distance.ToString()
                        + ", speed: " + journeyLegSpeed.ToString());
                }

                // The running distance and time accumulate, so each entry is measured from the
                // current position, not from the previous waypoint.
                targetDistance += distance;

                details[i] = new FutureWaypointArrivalDetails
                    {
                        Time = time,
                        Distance = targetDistance,
                    };
            }

            return details;
        }

        /// <summary>
        /// DateTime.MinValue means no arrival was recorded for this leg.
        /// </summary>
        public DateTime GetAta(RhumbLineLeg leg)
        {
            DateTime ata;
            if (this.atas.TryGetValue(leg, out ata))
            {
                return ata;
            }

            return DateTime.MinValue;
        }

        /// <summary>
        /// Converts a position on one leg into a distance along the whole journey. It adds the
        /// distances of all earlier legs to the distance along the current leg; for example,
        /// earlier legs of 10 and 15 with 4 along the current leg give 29. It then asks the
        /// journey's model for the matching entry. It returns false, with 0 and -1 in the outputs,
        /// when the course is empty, the along-track distance is NaN, there is no journey or model,
        /// or the leg is not in Legs. It also returns false when the model finds no entry.
        /// </summary>
        public static bool GetModelEntriesForCourseDetails(NavigatingCourse courseDetails, out double distanceAlongEntireRoute, out int entryBeforeIndex)
        {
            distanceAlongEntireRoute = 0;
            entryBeforeIndex = -1;

            if (courseDetails.IsEmpty || Double.IsNaN(courseDetails.DistanceAlongTrack)) { return false; }

            var journey = courseDetails.Leg.Journey;

            if (journey == null || journey.Model == null) { return false; }

            var index = journey.Legs.IndexOf(courseDetails.Leg);
            if (index == -1) { return false; }

            distanceAlongEntireRoute = courseDetails.DistanceAlongTrack;

            for (int i = 0; i < index; i++)
            {
                distanceAlongEntireRoute += courseDetails.Leg.Journey.Legs[i].Distance;
            }

            entryBeforeIndex = journey.Model.GetEntryIndexFromDistance(distanceAlongEntireRoute);
            return entryBeforeIndex != -1;
        }

        /// <summary>
        /// Gets or sets the point the navigation system is heading towards.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1065", Justification = "Unknown.")]
        public EarthPosition TargetPosition
        {
            get
            {
                return this.targetPosition;
            }
            // The event fires only when the value actually changes, so repeated updates to the
            // same target are silent.
            set
            {
                if (value != this.targetPosition)
                {
                    this.targetPosition = value;
                    this.OnTargetPositionChanged(EventArgs.Empty);
                }
            }
        }

        public PlanningServices Planning
        {
            get
            {
                return this.planning;
            }
        }

        /// <summary>
        /// Always stores the new details, but raises CourseChanged only when the leg itself
        /// changes. An arrival time is recorded for the old leg only when the new leg directly
        /// follows it in Legs and the position is within 3.0 of the new leg's start. A jump to a
        /// non-adjacent leg records nothing.
        /// </summary>
        void SetCourseDetails(NavigatingCourse courseDetails)
        {
            var oldCourse = this.course;
            this.course = courseDetails.Leg;
            this.courseDetails = courseDetails;

            if (this.course != oldCourse)
            {
                if (oldCourse != null && this.course != null)
                {
                    if (planning.Trip.SelectedJourney.Legs.Contains(oldCourse)
                        && planning.Trip.SelectedJourney.Legs.Contains(this.course))
                    {
                        if (planning.Trip.SelectedJourney.Legs.IndexOf(this.course) ==
                            planning.Trip.SelectedJourney.Legs.IndexOf(oldCourse) + 1)
                        {
                            if (navigationData.Position != EarthPosition.Unknown)
                            {
                                if (GreatCircle.CalculateDistance(navigationData.Position, this.course.Start.Position) <= 3.0)
                                {
                                    this.atas[oldCourse] = DateTime.UtcNow;
                                }
                            }
                        }
                    }
                }

                this.OnCourseChanged(EventArgs.Empty);
            }
        }

        public NavigatingCourse CourseDetails { get { return this.courseDetails; } }
        public RhumbLineLeg Course { get { return this.course; } }

        public FutureWaypointArrivalDetails[] FutureWaypointArrivalDetails
        {
            get
            {
                return this.futureWaypointArrivalDetails;
            }

            // Each recalculation builds a new array, so this fires on every recompute; only a
            // null-to-null update stays silent.
            private set
            {
                if (value != this.futureWaypointArrivalDetails)
                {
                    this.futureWaypointArrivalDetails = value;
                    this.OnFutureWaypointArrivalDetailsChanged(EventArgs.Empty);
                }
            }
        }
    }
}
