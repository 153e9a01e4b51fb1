/*
 * Raises one spoken reminder for each turning point that has user reminder text, once the
 * estimated time to reach it falls to its configured number of minutes. It reacts to course guard
 * updates of arrival estimates, walking the journey legs alongside the estimate array. Turning
 * points already reminded are remembered, so later updates skip them. A GPS device state change
 * forgets that set, so the reminders can fire again.
 */
using System;
using System.Collections.Generic;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Properties;

namespace Garvelix.PelroZo.Navigation
{
	internal class TurningpointReminderService
	{
        public TurningpointReminderService(ReminderService reminderService, CourseGuard courseGuard, GpsServices gpsServices, WaypointManager waypointManager)
		{
			this.reminderService = reminderService;
			this.courseGuard = courseGuard;
			this.waypointManager = waypointManager;
            passedTurningpoints = new HashSet<Turningpoint>();

			gpsServices.DeviceStateChanged += OnGpsDeviceStateChanged;
			courseGuard.FutureWaypointArrivalDetailsChanged += OnFutureWaypointArrivalDetailsChanged;
		}

        private void OnFutureWaypointArrivalDetailsChanged(object sender, EventArgs e)
		{
			// The estimate array is indexed by leg, so its length must match the leg count.
			// Otherwise the pairing in ProduceReminders would be shifted or out of range.
			if (this.courseGuard.FutureWaypointArrivalDetails == null || this.courseGuard.Course == null || 
                this.courseGuard.FutureWaypointArrivalDetails.Length != this.courseGuard.Course.Journey.Legs.Count)
				return;

			ProduceReminders();
		}

		private void ProduceReminders()
		{
			 Journey journey = courseGuard.Course.Journey;
            for (int i = 0; i < journey.Legs.Count; i++)
			{
				Turningpoint turningpoint = journey.Legs[i].Finish;
                if (string.IsNullOrEmpty(turningpoint.UserReminder))
                    continue;
                
                if(passedTurningpoints.Contains(turningpoint))
                    continue;
                
                FutureWaypointArrivalDetails details = courseGuard.FutureWaypointArrivalDetails[i];
                TimeSpan difference = TimeSpan.FromMinutes(turningpoint.UserReminderMinutes);
                // For example, UserReminderMinutes 5 fires once the estimate is 5 minutes or less,
                // and 0 fires when the estimate reaches zero or below.
                if (details.Time <= difference)
                {

                    string detail;
                    if (turningpoint.UserReminderMinutes == 0)
                        detail = "Arrival at " + waypointManager.GetPositionName(turningpoint);
                    else
                        detail = FormattingOptions.Default.FormatTimeSpan(difference) + " before " + waypointManager.GetPositionName(turningpoint);
                    SimpleReminder reminder = new SimpleReminder(turningpoint.UserReminder, detail) { EnunciateHeader = true };
                    reminderService.EnqueueReminder(reminder);
                    // Recording the turning point stops the same reminder from being queued again
                    // on each later estimate update.
                    passedTurningpoints.Add(turningpoint);
                }
			}
		}

		private void OnGpsDeviceStateChanged(object sender, EventArgs e)
		{
            passedTurningpoints.Clear();
		}
		private ReminderService reminderService;
		private CourseGuard courseGuard;
		private WaypointManager waypointManager;
		private HashSet<Turningpoint> passedTurningpoints;
	}
}
