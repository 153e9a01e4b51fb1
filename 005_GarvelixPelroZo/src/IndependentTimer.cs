using System;
using Android.OS;

namespace Garvelix.PelroZo
{
    /// <summary>
    /// A timer that belongs to no view: Tick runs on the UI thread (the main looper) every Interval
    /// while the timer is enabled. Each Start registers a new TimerTickHandler; a tick that was
    /// posted for a handler that has since been replaced or stopped does nothing.
    /// </summary>
    internal class IndependentTimer : IDisposable
    {
        private TimeSpan interval;
        private Handler handler = new Handler(Looper.MainLooper);
        internal TimerTickHandler tickHandler;

        public event EventHandler Tick;

        public IndependentTimer(TimeSpan interval)
        {
            this.interval = interval;
        }

        public IndependentTimer(TimeSpan interval, EventHandler tick)
            : this(interval)
        {
            this.Tick += tick;
        }

        /// <summary>
        /// A change while the timer runs applies from the next tick on.
        /// </summary>
        public TimeSpan Interval
        {
            get { return interval; }
            set { interval = value; }
        }

        /// <summary>
        /// Enabling a stopped timer starts it; enabling a running one leaves its interval running.
        /// </summary>
        public bool IsEnabled
        {
            get { return tickHandler != null; }
            set
            {
                if (!value)
                {
                    Stop();
                }
                else if (tickHandler == null)
                {
                    Start();
                }
            }
        }

        /// <summary>
        /// Starting a running timer starts its interval again.
        /// </summary>
        public void Start()
        {
            tickHandler = new TimerTickHandler(this);
            PostTick(tickHandler);
        }

        public void Stop()
        {
            tickHandler = null;
        }

        /// <summary>
        /// Called by the registered TimerTickHandler. The next tick is posted before Tick is
        /// raised, so a handler of Tick may stop or restart the timer.
        /// </summary>
        internal void OnTimerTick()
        {
            PostTick(tickHandler);
            if (Tick != null)
            {
                Tick(this, EventArgs.Empty);
            }
        }

        private void PostTick(TimerTickHandler tick)
        {
            handler.PostDelayed(tick.OnTimerTick, Math.Max(1, (long)interval.TotalMilliseconds));
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
