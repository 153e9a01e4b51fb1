using System;
using Garvelix.Aviation.Weather;
using Garvelix.PelroZo.Mapping;

namespace Garvelix.PelroZo.Briefing
{
    /// <summary>
    /// Provides animation of the underlying digital forecast data.
    /// </summary>
    internal class WeatherTimeService
    {
        /// <summary>
        /// How far back in time the inspection time can be set to.
        /// This should equal the amount of history that the forecast data supports.
        /// </summary>
        public const int MAXIMUMHOURSBEHIND = 4;

        /// <summary>
        /// Starts on live time: EffectiveInspectionTime follows the clock until SetInspectionTime
        /// fixes a time.
        /// </summary>
        private bool now = true;
        private int animationSpeed = 1;

        private bool paused;
        private DateTime inspectionTime;
        private IndependentTimer updateTimer;
        private IndependentTimer animationTimer;
        private DateTime animationTime;
        /// <summary>
        /// Zero while frames advance; from 1 upward counts ticks held on the last frame before the
        /// loop restarts.
        /// </summary>
        private int waitingAtEnd;
        /// <summary>
        /// True while animationTimer drives a glide towards glideTarget (AnimateTo) rather than
        /// the looping animation.
        /// </summary>
        private bool gliding;
        private DateTime glideStart;
        private DateTime glideTarget;
        private DateTime glideStartedAt;
        /// <summary>
        /// How long a glide from one inspection time to another takes.
        /// </summary>
        private static readonly TimeSpan GlideDuration = TimeSpan.FromMilliseconds(500);

        /// <summary>
        /// Creates a new WeatherTimeService.
        /// </summary>
        public WeatherTimeService()
        {
            inspectionTime = DateTime.UtcNow;
            // Once a minute, so that listeners redraw while following live time, and a fixed time
            // near or far from now falls back to live time.
            updateTimer = new IndependentTimer(TimeSpan.FromMinutes(1.0));
            updateTimer.Tick += new EventHandler(OnUpdateTimerTick);
            updateTimer.Start();
        }

        /// <summary>
        /// Occurs when the current time has been changed.
        /// </summary>
        public event EventHandler TimeUpdated;

        /// <summary>
        /// Occurs after animating has been started, but before the
        /// first frame is drawn.
        /// </summary>
        public event EventHandler<TimeAnimationEventArgs> BeforeAnimation;

        /// <summary>
        /// Occurs after an animation (the looping animation or a glide) has ended.
        /// </summary>
        public event EventHandler AfterAnimation;

        /// <summary>
        /// Gets or sets whether the user is dragging the time (the time picker sets it for the
        /// length of a pan). Meanwhile the minute timer leaves the time alone.
        /// </summary>
        public bool UserManipulating
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the animation speed. This value can be between 1 and 16.
        /// </summary>
        public int AnimationSpeed
        {
            get
            {
                return animationSpeed;
            }

            set
            {
                // Clamped to 1..16 rather than rejected, so the divisor in
                // GetAnimationTimerInterval is never zero.
                value = Math.Max(value, 1);
                value = Math.Min(value, 16);
                if (value != animationSpeed)
                {
                    animationSpeed = value;
                    // A running animation picks up the new speed at once; otherwise the next
                    // StartAnimating reads it.
                    if (animationTimer != null)
                        animationTimer.Interval = TimeSpan.FromMilliseconds(GetAnimationTimerInterval());
                }
            }
        }

        /// <summary>
        /// While paused, sets the current animating time.
        /// </summary>
        public void SetAnimationTime(DateTime time)
        {
            // Only valid while animating and paused; a running animation would overwrite the time
            // on the next tick.
            if (!IsAnimating || !Paused)
                throw new InvalidOperationException();

            animationTime = time;
            OnTimeUpdated(EventArgs.Empty);
        }

        /// <summary>
        /// Begin animating.
        /// </summary>
        public void StartAnimating()
        {
            if (IsAnimating)
                throw new InvalidOperationException();

            animationTimer = new IndependentTimer(TimeSpan.FromMilliseconds(GetAnimationTimerInterval()));
            animationTimer.Tick += new EventHandler(OnAnimationTimerTick);
            paused = false;
            // The start time is set before the timer starts and before BeforeAnimation fires, so
            // listeners receive the real range.
            animationTime = GetAnimationStartTime();
            animationTimer.Start();

            FireBeforeAnimationEvent();

            OnTimeUpdated(EventArgs.Empty);
        }

        /// <summary>
        /// Stop animating
        /// </summary>
        public void StopAnimating()
        {
            if (!IsAnimating)
                throw new InvalidOperationException();

            paused = false;
            // Clearing the field makes IsAnimating false, so EffectiveInspectionTime goes back to
            // the live or fixed time.
            gliding = false;
            animationTimer.Stop();
            animationTimer.Dispose();
            animationTimer = null;

            OnTimeUpdated(EventArgs.Empty);
            OnAfterAnimation(EventArgs.Empty);
        }

        /// <summary>
        /// Moves the inspection time smoothly from the effective time to target over half a
        /// second, then fixes it there (or goes back to live time when target is within two
        /// minutes of now). Any animation already running is stopped first. The projection is
        /// that of the map the request comes from; the glide itself needs only the times.
        /// </summary>
        public void AnimateTo(DateTime target, MercatorProjection projection)
        {
            if (IsAnimating)
                StopAnimation(false);

            glideStart = EffectiveInspectionTime;
            glideTarget = DateTime.SpecifyKind(target, DateTimeKind.Utc);
            glideStartedAt = DateTime.UtcNow;
            gliding = true;
            paused = false;
            animationTime = glideStart;

            // About 25 frames a second.
            animationTimer = new IndependentTimer(TimeSpan.FromMilliseconds(40));
            animationTimer.Tick += new EventHandler(OnGlideTimerTick);
            animationTimer.Start();
        }

        private void OnGlideTimerTick(object sender, EventArgs e)
        {
            double progress = (DateTime.UtcNow - glideStartedAt).TotalMilliseconds / GlideDuration.TotalMilliseconds;
            if (progress >= 1)
            {
                StopAnimation(true);
                return;
            }

            // Eases out: fast at first, slowing towards the target.
            double eased = 1 - (1 - progress) * (1 - progress);
            animationTime = glideStart + TimeSpan.FromTicks((long)((glideTarget - glideStart).Ticks * eased));
            OnTimeUpdated(EventArgs.Empty);
        }

        /// <summary>
        /// Stops a glide or the looping animation, whichever is running. The time reached is kept
        /// as the fixed inspection time; with jumpToEnd a glide goes to its target at once (the
        /// looping animation to its last frame). A time within two minutes of now goes back to
        /// live time.
        /// </summary>
        public void StopAnimation(bool jumpToEnd)
        {
            if (!IsAnimating)
                return;

            DateTime time = animationTime;
            if (jumpToEnd)
                time = gliding ? glideTarget : GetAnimationFinishTime();

            paused = false;
            waitingAtEnd = 0;
            gliding = false;
            animationTimer.Stop();
            animationTimer.Dispose();
            animationTimer = null;

            if (Math.Abs((DateTime.UtcNow - time).TotalMinutes) < 2)
            {
                now = true;
            }
            else
            {
                inspectionTime = time;
                now = false;
            }

            OnTimeUpdated(EventArgs.Empty);
            OnAfterAnimation(EventArgs.Empty);
        }

        /// <summary>
        /// Receives the AfterAnimation event.
        /// </summary>
        protected virtual void OnAfterAnimation(EventArgs e)
        {
            if (AfterAnimation != null)
                AfterAnimation(this, e);
        }

        private void FireBeforeAnimationEvent()
        {
            OnBeforeAnimation(new TimeAnimationEventArgs(animationTime, GetAnimationFinishTime()));
        }

        private void OnAnimationTimerTick(object sender, EventArgs e)
        {
            if (Paused)
                return;

            // After reaching the end, four more ticks hold the last frame before restarting
            // (counter 1 to 5).
            if (waitingAtEnd != 0)
            {
                waitingAtEnd++;
                if (waitingAtEnd >= 5)
                {
                    // The pause at the end of the animation is over.
                    // Restart from the beginning.
                    waitingAtEnd = 0;
                    animationTime = GetAnimationStartTime();
                    FireBeforeAnimationEvent();
                }
            }
            else
            {
                // How much time can be played according to the model/picture files we have?
                DateTime finishTime = GetAnimationFinishTime();

                // Is it time to pause?
                if (animationTime.AddMinutes(5) > finishTime)
                {
                    // The animation will pause for a bit now.
                    waitingAtEnd = 1;
                }
                else
                {
                    // Move forward.
                    animationTime = animationTime.AddMinutes(5);
                }
            }

            OnTimeUpdated(EventArgs.Empty);
        }

        /// <summary>
        /// Makes the animation pause. It can be resumed with the Play method.
        /// </summary>
        public void Pause()
        {
            if (!IsAnimating)
                throw new InvalidOperationException();

            if (!paused)
            {
                paused = true;

                OnTimeUpdated(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Resumes a animation which has been paused.
        /// </summary>
        public void Play()
        {
            if (!IsAnimating || !Paused)
                throw new InvalidOperationException();

            paused = false;
            // Restarting the timer gives a full interval before the next automatic tick.
            animationTimer.Stop();
            animationTimer.Start();

            // When held at the end, or when the paused time is past the finish, resuming starts
            // over instead of stepping past the range.
            if (waitingAtEnd != 0 || animationTime > GetAnimationFinishTime())
            {
                waitingAtEnd = 0;
                animationTime = GetAnimationStartTime();
                OnTimeUpdated(EventArgs.Empty);
            }
            else
            {
                // Advances one frame at once so Play responds without waiting a whole interval.
                OnAnimationTimerTick(animationTimer, EventArgs.Empty);
            }
        } 

        private int GetAnimationTimerInterval()
        {
            // Speed 1 gives 800 ms per 5-minute frame; speed 16 gives 50 ms.
            return 800 / animationSpeed;
        }

        /// <summary>
        /// Returns the time of the last possible frame in a time animation.
        /// Animation times are UTC.
        /// </summary>
        /// <returns></returns>
        public static DateTime GetAnimationFinishTime()
        {
            // One hour ahead, floored to 5 minutes: at 10:37 UTC the last frame is 11:35.
            DateTime finishTime = DateTime.UtcNow.AddHours(1);

            // Round to previous five minutes
            finishTime = new DateTime(finishTime.Year, finishTime.Month, finishTime.Day,
                finishTime.Hour, finishTime.Minute / 5 * 5, 0);
            // The constructor yields Unspecified kind, so the kind is set again to keep the time
            // comparable as UTC.
            finishTime = DateTime.SpecifyKind(finishTime, DateTimeKind.Utc);
            return finishTime;
        }

        /// <summary>
        /// Returns the time of the first frame in a time animation.
        /// Animation times are UTC.
        /// </summary>
        /// <returns></returns>
        public static DateTime GetAnimationStartTime()
        {
            // Three hours back, floored to 5 minutes: at 10:37 UTC the first frame is 07:35.
            DateTime startTime = DateTime.UtcNow.AddHours(-3);

            // Round to previous five minutes
            startTime = new DateTime(startTime.Year, startTime.Month, startTime.Day,
                startTime.Hour, startTime.Minute / 5 * 5, 0);
            startTime = DateTime.SpecifyKind(startTime, DateTimeKind.Utc);
            return startTime;
        }

        /// <summary>
        /// Gets a value indicating whether animation is ongoing.
        /// </summary>
        public bool IsAnimating
        {
            get
            {
                // A stopped timer also reads as not animating.
                return animationTimer != null && animationTimer.IsEnabled;
            }
        }

        /// <summary>
        /// Receives the BeforeAnimation event.
        /// </summary>
        protected virtual void OnBeforeAnimation(TimeAnimationEventArgs e)
        {
            if (BeforeAnimation != null)
                BeforeAnimation(this, e);
        }

        /// <summary>
        /// Gets a value indicating whether animation is paused.
        /// </summary>
        public bool Paused
        {
            get { return paused; }
        }

        /// <summary>
        /// Determines whether the given time should have METAR
        /// or TAF conditions.
        /// </summary>
        /// <returns>True when TAF is appropriate, false for METAR.</returns>
        public static bool DetermineMetarOrTaf(DateTime inspectionTime, Metar metar, Taf taf)
        {
            // Within two minutes of now counts as now, the same tolerance OnUpdateTimerTick uses
            // to return to live time.
            if (Math.Abs((DateTime.UtcNow - inspectionTime).TotalMinutes) < 2)
            {
                // Show latest available
                if (metar != null)
                {
                    // A METAR counts as current only if observed within the last 70 minutes and
                    // not in the future.
                    if (metar.Observed > DateTime.UtcNow.AddMinutes(-70) &&
                        metar.Observed < DateTime.UtcNow)
                    {
                        // Prefer latest reported conditions
                        return false;
                    }
                    else
                    {
                        // Otherwise make prefer current trend
                        return taf != null;
                    }
                }
                else
                {
                    // With no METAR, true is returned even when taf is null.
                    return true;
                }
            }
            else
            {
                // Show conditions at requested time.
                if (inspectionTime < DateTime.UtcNow && metar != null &&
                    inspectionTime >= metar.Observed)
                {
                    // We should show reported conditions
                    return false;
                }
                else if (taf != null)
                {
                    // We should show the trend
                    return true;
                }
                else
                {
                    // No trend available. Show reported conditions.
                    return false;
                }
            }
        }

        private void OnUpdateTimerTick(object sender, EventArgs e)
        {
            // Paused animation, and a drag in progress, also block the return to live time.
            if (Paused || UserManipulating)
                return;

            if (Now)
            {
                // Make sure the actual time stays up to date
                OnTimeUpdated(EventArgs.Empty);
            }
            else
            {
                // Revert to the current time if close enough (within two minutes)
                if (Math.Abs((DateTime.UtcNow - InspectionTime).TotalMinutes) < 2)
                {
                    SetNow();
                }
                // Revert to the current time if the time is too far away
                if (InspectionTime < DateTime.UtcNow.AddHours(-4))
                {
                    SetNow();
                }
            }
        }

        /// <summary>
        /// Receives the TimeUpdated event.
        /// </summary>
        protected virtual void OnTimeUpdated(EventArgs e)
        {
            if (TimeUpdated != null)
                TimeUpdated(this, e);
        }

        /// <summary>
        /// Gets a value indicating whether the current time is being used.
        /// </summary>
        public bool Now
        {
            get { return now; }
        }

        /// <summary>
        /// Returns the effective current time. When the current time is being used,
        /// always returns now. Otherwise the last set time.
        /// </summary>
        public DateTime EffectiveInspectionTime
        {
            get
            {
                // Animation takes precedence over both live and fixed times.
                if (IsAnimating)
                    return animationTime;

                if (Now)
                    return DateTime.UtcNow;
                
                return InspectionTime;
            }
        }

        private DateTime InspectionTime
        {
            get { return inspectionTime; }
        }

        /// <summary>
        /// Sets the current time as the current time, thereby updating automatically when
        /// time passes.
        /// </summary>
        public void SetNow()
        {
            if (!Now)
            {
                now = true;
                OnTimeUpdated(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Sets a fixed current time.
        /// </summary>
        public void SetInspectionTime(DateTime inspectionTime)
        {
            // Only UTC is accepted, since every comparison here is against DateTime.UtcNow.
            if (inspectionTime.Kind != DateTimeKind.Utc)
                throw new InvalidOperationException();

            // Leaving live mode always notifies, even when the stored time equals the new one.
            if (Now || inspectionTime != this.inspectionTime)
            {
                this.inspectionTime = inspectionTime;
                now = false;
                OnTimeUpdated(EventArgs.Empty);
            }
        }
    }
}
