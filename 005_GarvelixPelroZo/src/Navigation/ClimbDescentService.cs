/*
 * Works out the vertical rate needed to reach a target level by a target position. It divides the
 * altitude still to go by the minutes to reach that position. Setting Target starts a one-second
 * timer, created the first time a target is set, and recalculates at once; a change of selected
 * journey also recalculates. The time comes from CourseGuard's predicted arrival when the position
 * is the finish of a leg, and otherwise from great-circle distance over current speed. Coming
 * within 10 of the target altitude clears the target. TargetFpm is NaN whenever no rate can be
 * given.
 */
namespace Garvelix.PelroZo.Navigation
{
    using System;

    using Garvelix.Aviation;
    using Garvelix.Mapping;
    using Garvelix.PelroZo.Navigation.Instruments;

    internal class ClimbDescentService
    {
        private NavigationData navigationData;
        private Trip trip;
        private CourseGuard courseGuard;
        private IndependentTimer updateTimer;
        private ClimbDescentTarget target;
        /// <summary>
        /// NaN means no result. The value is 0 until the first calculation runs.
        /// </summary>
        private float targetFpm;

        public event EventHandler TargetFpmChanged;

        public ClimbDescentService(NavigationData navigationData, Trip trip, CourseGuard courseGuard)
        {
            this.navigationData = navigationData;
            this.trip = trip;
            this.courseGuard = courseGuard;

            this.trip.SelectedJourneyChanged += this.OnDependentItemChanged;
        }

        protected virtual void OnTargetFpmChanged(EventArgs e)
        {
            if (this.TargetFpmChanged != null)
            {
                TargetFpmChanged(this, e);
            }
        }

        public ClimbDescentTarget Target
        {
            get { return this.target; }
            set
            {
                if (value != this.target)
                {
                    this.target = value;

                    if (this.target != null)
                    {
                        // The timer is created lazily on the first non-null target and reused
                        // afterwards.
                        if (this.updateTimer == null)
                        {
                            this.updateTimer = new IndependentTimer(TimeSpan.FromMilliseconds(1000));
                            this.updateTimer.Tick += (sender, e) => { this.UpdateCalculation(); };
                        }

                        this.updateTimer.Start();
                    }
                    else
                    {
                        this.updateTimer.Stop();
                    }

                    // Recalculates immediately rather than waiting up to a second for the next
                    // tick.
                    this.UpdateCalculation();
                }
            }
        }

        public float TargetFpm
        {
            get { return this.targetFpm; }
            private set
            {
                if (value != this.targetFpm)
                {
                    this.targetFpm = value;
                    OnTargetFpmChanged(EventArgs.Empty);
                }
            }
        }

        private void OnDependentItemChanged(object sender, EventArgs e)
        {
            this.UpdateCalculation();
        }

        private void UpdateCalculation()
        {
            // No rate is given without a target, a known position, altitude and speed, or when
            // speed is below 10.
            if (this.Target == null ||
                this.navigationData.Position == EarthPosition.Unknown ||
                Single.IsNaN(this.navigationData.Altitude) ||
                Single.IsNaN(this.navigationData.Speed) ||
                this.navigationData.Speed < 10)
            {
                this.TargetFpm = Single.NaN;
                return;
            }

            double targetAltitude = (double)this.Target.Level.GetAltitude(0);
            double difference = targetAltitude - this.navigationData.Altitude;
            // Within 10 of the target altitude it counts as reached. Clearing Target re-enters the
            // setter, which stops the timer and recalculates, and that sets TargetFpm to NaN.
            if (Math.Abs(difference) <= 10)
            {
                this.Target = null;
                return;
            }

            TimeSpan time = this.GetTimeToPosition(this.target.Position);
            // A signed rate, negative for descent. For example, a 1200 difference and 12 minutes
            // to go give 100.
            this.TargetFpm = (float)difference / (float)time.TotalMinutes;
        }

        private TimeSpan GetTimeToPosition(EarthPosition position)
        {
            // The predicted arrival is used only when a course exists, the position is the finish
            // of a leg, and the prediction at that leg's index is present. Otherwise the code
            // falls back to distance over speed.
            if (this.courseGuard.Course != null)
            {
                int index = this.GetIndexOfLegFinishingAt(position);
                var result = this.courseGuard.FutureWaypointArrivalDetails;
                if (result != null &&
                    index != -1 &&
                    result[index] != null)
                {
                    return result[index].Time;
                }
            }

            // Distance and speed must share a unit, since the quotient is taken as hours. For
            // example, 20 at speed 100 is 0.2 h, or 12 minutes. The floors keep the time above
            // zero so the division in UpdateCalculation stays finite.
            float speed = Math.Max(this.navigationData.Speed, 0.0001f);
            return TimeSpan.FromHours(Math.Max(GreatCircle.CalculateDistance(
                this.navigationData.Position, position), 0.01) / speed);
        }

        private int GetIndexOfLegFinishingAt(EarthPosition position)
        {
            Journey journey = this.trip.SelectedJourney;
            // Returns the first leg whose finish exactly equals the position, or -1 if none does.
            for (int i = 0; i < journey.Legs.Count; ++i)
            {
                if (journey.Legs[i].Finish.Position == position)
                {
                    return i;
                }
            }

            return -1;
        }
    }

    /// <summary>
    /// Immutable pairing of the position where the level should be reached and the level itself.
    /// </summary>
    public class ClimbDescentTarget
    {
        private EarthPosition position;
        private VerticalPosition level;

        public ClimbDescentTarget(EarthPosition position, VerticalPosition level)
        {
            this.position = position;
            this.level = level;
        }

        public EarthPosition Position
        {
            get { return this.position; }
        }

        public VerticalPosition Level
        {
            get { return this.level; }
        }
    }
}
