/*
 * Keeps the list of scheduled timers and drives them from a one-minute clock that runs only while
 * the situation service reports flight. Each change in flying state zeroes every counter, creates
 * the clock the first time, and then enables or disables it. On each tick every counter is bumped.
 * A timer that reaches its interval either queues a TimerReminder, which restarts the timer when
 * dismissed, or raises an alert and restarts at once. Edits to the list raise TimersChanged.
 */
using System;
using System.Collections.Generic;
using Garvelix.PelroZo.Properties;

namespace Garvelix.PelroZo.Navigation
{
	internal class TimerService
	{
		public TimerService(SituationService situationService, ReminderService reminderService, WarningService warningService)
		{
			this.situationService = situationService;
			this.reminderService = reminderService;
			this.warningService = warningService;
			this.timers = new List<ScheduledTimer>();

			situationService.IsFlyingChanged += OnIsFlyingChanged;

		}

		public void ClearTimers()
		{
			this.timers.Clear();
			this.OnTimersChanged(EventArgs.Empty);
		}

		public void RemoveTimer(ScheduledTimer timer)
		{
			this.timers.Remove(timer);
			this.OnTimersChanged(EventArgs.Empty);
		}

		public void AddTimer(ScheduledTimer timer)
		{
			this.timers.Add(timer);
            // Starting from zero means a newly added timer first fires a full Duration of ticks
            // later.
            timer.ResetCounter();
			this.OnTimersChanged(EventArgs.Empty);
		}

		public IEnumerable<ScheduledTimer> Timers
		{
			get { return this.timers; }
		}

		protected virtual void OnTimersChanged(EventArgs e)
		{
			if (this.TimersChanged != null)
				this.TimersChanged(this, e);
		}
		public event EventHandler TimersChanged;

        private void OnIsFlyingChanged(object sender, EventArgs e)
        {
            // Zeroing counters on both takeoff and landing gives each flight a fresh start on
            // every interval.
            ResetTimers();

            // The clock is created lazily on the first flying change, so there are no ticks before
            // that event.
            if (incrementTimer == null)
            {
                incrementTimer = new IndependentTimer(TimeSpan.FromMinutes(1));
                incrementTimer.Tick += OnIncrementTimerTick;
            }
            incrementTimer.IsEnabled = situationService.IsFlying;
        }

        private void OnIncrementTimerTick(object sender, EventArgs e)
        {
            //If flying, increment all timers
            foreach (ScheduledTimer timer in timers)
            {
                if (timer.IncrementCounter())
                    this.TriggerTimerAction(timer);
            }
        }

        private void TriggerTimerAction(ScheduledTimer timer)
        {
            switch (timer.DisplayType)
            {
                // A Warning timer is not reset here. Its counter runs past Duration until the
                // reminder is dismissed, so no second reminder is queued in the meantime.
                case ScheduledTimerDisplayType.Warning:
                    TimerReminder reminder = new TimerReminder(timer);
                    reminderService.EnqueueReminder(reminder);
                    ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.ShowedPersistentTimer);
                    break;
                case ScheduledTimerDisplayType.Alert:
                    warningService.AddAlert(new Alert("Timer", timer.Text, SkyDemonSound.Information));
                    timer.ResetCounter();
                    ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.ShowedTransitiveTimer);
                    break;
            }
        }

        private void ResetTimers()
        {
            foreach (ScheduledTimer timer in timers)
            {
                timer.ResetCounter();
            }
        }

		private SituationService situationService;
		private ReminderService reminderService;
		private WarningService warningService;

		private List<ScheduledTimer> timers;
        private IndependentTimer incrementTimer;

    }
}
