using System;
using System.Collections.Generic;

#if !coupled
namespace Garvelix.PelroZo.Navigation
{

	internal class ReminderService
	{
		GpsServices gpsServices;

		Queue<Reminder> reminders;

		public event EventHandler ActiveReminderChanged;

		public ReminderService(GpsServices gpsServices)
		{
			this.gpsServices = gpsServices;
			reminders = new Queue<Reminder>();
			gpsServices.DeviceStateChanged += OnDeviceStateChanged;
		}

		void OnDeviceStateChanged(object sender, EventArgs e)
		{
			// we probably don't ever want to actually save ANY reminders, particularly when an event like DeviceClosed could be caused
			// by the USB lead falling out
			foreach (var reminder in reminders)
				reminder.OnDismissed();

			if (reminders.Count != 0)
			{
				reminders.Clear();
				OnActiveReminderChanged(e);
			}
		}

		/// <summary>
		/// Enqueues a reminder for displaying in the control.
		/// </summary>
		/// <param name="reminder">The reminder to enqueue.</param>
		/// <exception cref="ArgumentNullException"><paramref name="reminder" /> is <see langword="null" />.</exception>
		/// <exception cref="ArgumentException">The reminder was already enqueued.</exception>
		public void EnqueueReminder(Reminder reminder)
		{
			if (reminder == null)
				throw new ArgumentNullException("reminder");

			if (reminders.Contains(reminder))
				throw new ArgumentException("reminder");

			reminders.Enqueue(reminder);
			if (reminders.Count == 1)
				OnActiveReminderChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Dismisses a reminder which was previously queued.
		/// </summary>
		/// <param name="reminder">The reminder to dismiss.</param>
		/// <exception cref="ArgumentNullException"><paramref name="reminder" /> is <see langword="null" />.</exception>
		public void DismissReminder(Reminder reminder)
		{
			if (reminder == null)
				throw new ArgumentNullException("reminder");

			if (reminder != ActiveReminder)
				return;

			reminders.Dequeue().OnDismissed();
			OnActiveReminderChanged(EventArgs.Empty);
		}

		public Reminder ActiveReminder
		{
			get { return reminders.Count == 0 ? null : reminders.Peek(); }
		}

		protected virtual void OnActiveReminderChanged(EventArgs e)
		{
			if (ActiveReminderChanged != null)
				ActiveReminderChanged(this, e);
		}
	}
}
#endif
