using System;

using Garvelix.PelroZo.Analysis;
using Garvelix.PelroZo.IO.Devices;
using Garvelix.PelroZo.Planning;

namespace Garvelix.PelroZo.Navigation
{
	/// <summary>
	/// Manages flight log recordings and present status.
	/// </summary>
	internal class JourneyLogger
	{
		private readonly PlanningServices planningServices;
		private readonly GpsServices gpsServices;
		private readonly NavigationData navigationData;
		private readonly SituationService situationService;
		private readonly CourseGuard courseGuard;
		/// <summary>
		/// currentLog is the recording in progress. displayLog can keep pointing at a stopped log
		/// until the device closes or a new log starts.
		/// </summary>
		private RecordingFlightLog currentLog;
		private RecordingFlightLog displayLog;

		/// <summary>
		/// Occurs when the displayed log changes.
		/// </summary>
		public event EventHandler DisplayLogChanged;

		/// <summary>
		/// Occurs when logging of the current log stops.
		/// </summary>
		public event EventHandler<FlightLogEventArgs> LoggingStopped;

		/// <summary>
		/// Creates a new JourneyLogger object.
		/// </summary>
		/// <param name="planningServices">Publishes information about current route planning data.</param>
		/// <param name="gpsServices">Publishes information about the current gps device situation.</param>
		/// <param name="navigationData">Publishes information about current navigation situation.</param>
		/// <param name="situationService">Publishes information about the current situation.</param>
		/// <param name="courseGuard">Monitors the course being flown.</param>
		public JourneyLogger(PlanningServices planningServices, GpsServices gpsServices, NavigationData navigationData, SituationService situationService, CourseGuard courseGuard)
		{
			this.planningServices = planningServices;
			this.gpsServices = gpsServices;
			this.navigationData = navigationData;
			this.situationService = situationService;
			this.courseGuard = courseGuard;

			situationService.SituationChanged += new EventHandler(OnSituationChanged);
			gpsServices.DeviceStateChanged += new EventHandler(OnGpsDeviceStateChanged);
		}

		/// <summary>
		/// Respond to change of display log.
		/// </summary>
		protected virtual void OnDisplayLogChanged(EventArgs e)
		{
			if (DisplayLogChanged != null)
				DisplayLogChanged(this, e);
		}

		/// <summary>
		/// Handle the device state changing.
		/// </summary>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="e">Event arguments.</param>
		private void OnGpsDeviceStateChanged(object sender, EventArgs e)
		{
			// If the device is closing make sure the flight stops and releases the device.
			if (!gpsServices.IsDeviceOpen)
			{
				// Stopping comes before clearing the display, so LoggingStopped listeners still
				// see the finished log displayed.
				StopLogging();
				DisplayLog = null;
			}
		}

		/// <summary>
		/// Gets a reference to the current log.
		/// </summary>
		public RecordingFlightLog CurrentLog
		{
			get { return currentLog; }
		}

		/// <summary>
		/// Starts recording a flight manually.
		/// </summary>
		public void StartLoggingManually(FlightLogEventType eventType)
		{
			// A manual start while a log is running does nothing, so StartFlightLog is never
			// reached in a state where it would throw.
			if (CurrentLog == null)
				StartFlightLog(eventType);
		}

		/// <summary>
		/// Checks whether the flight log was triggered by takeoff detection.
		/// </summary>
		public bool StartedAutomatically
		{
			// A log counts as automatic only if its first event is the takeoff-detected start; a
			// manual start is never stopped automatically.
			get { return CurrentLog != null && CurrentLog.Events.Count > 0 && CurrentLog.Events[0].Type == FlightLogEventType.AutomaticStartWhenTakeoffDetected; }
		}

		/// <summary>
		/// Stops logging a flight/
		/// </summary>
		public void StopLogging()
		{
			if (CurrentLog != null)
			{
				var oldLog = CurrentLog;
				oldLog.Stop();
				// The field is cleared before the event fires, so handlers see no current log and
				// can start a new one.
				currentLog = null;
				OnLoggingStopped(new FlightLogEventArgs(oldLog));
			}
		}

		protected virtual void OnLoggingStopped(FlightLogEventArgs e)
		{
			if (LoggingStopped != null)
				LoggingStopped(this, e);
		}

		/// <summary>
		/// Starts or stops logging automatically when the flight situation changes.
		/// </summary>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="e">Event arguments.</param>
		private void OnSituationChanged(object sender, EventArgs e)
		{
			if (situationService.Situation == FlightSituation.Flying)
			{
				if (currentLog == null)
					StartFlightLog(FlightLogEventType.AutomaticStartWhenTakeoffDetected);
			}
			else if (situationService.Situation == FlightSituation.Stopped)
			{
				// Landing stops only logs that were started by takeoff detection.
				if (currentLog != null && StartedAutomatically)
					StopLogging();
			}
		}

		/// <summary>
		/// Start a new flight log
		/// </summary>
		/// <param name="eventType">The event type that triggered the action.</param>
		private RecordingFlightLog StartFlightLog(FlightLogEventType eventType)
		{
			// Verify we don't have one open already.
			if (CurrentLog != null)
				throw new InvalidOperationException();

			// Determine flags.
			FlightLogFlags flags = FlightLogFlags.None;
			// Logs from simulator sources are flagged as simulated. Only GpsSimulator logs are
			// unsynchronised.
			if (gpsServices.PrimaryDevice is XPlaneGps || gpsServices.PrimaryDevice is GpsSimulator)
				flags = flags | FlightLogFlags.Simulated;

			bool synchronised = !(gpsServices.PrimaryDevice is GpsSimulator);

			currentLog = new RecordingFlightLog(planningServices, navigationData, situationService, courseGuard, flags);
			currentLog.Go(eventType, synchronised);

			// The new log always becomes the displayed one, replacing any earlier finished log.
			DisplayLog = currentLog;
			return currentLog;
		}

		/// <summary>
		/// Gets or sets the log to display.
		/// </summary>
		public RecordingFlightLog DisplayLog
		{
			get
			{
				return displayLog;
			}
			private set
			{
				// Assigning the same log again raises no event.
				if (value != displayLog)
				{
					displayLog = value;
					OnDisplayLogChanged(EventArgs.Empty);
				}
			}
		}
	}

	/// <summary>
	/// Gives event arguments describing a flight log
	/// </summary>
	internal class FlightLogEventArgs : EventArgs
	{
		/// <summary>
		/// Creates a new flightlog event arguments object.
		/// </summary>
		/// <param name="flightLog">The flight log concerned.</param>
		public FlightLogEventArgs(NewFlightLog flightLog)
		{
			FlightLog = flightLog;
		}

		/// <summary>
		/// Gets the flight log concerned.
		/// </summary>
		public NewFlightLog FlightLog { get; private set; }
	}
}
