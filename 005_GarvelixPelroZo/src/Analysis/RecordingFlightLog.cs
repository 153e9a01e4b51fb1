/*
 * Records a flight log live from navigation data. Go subscribes to the position, altitude, track
 * and speed monitors, to situation and course changes, and to a 5-second timer; each trigger
 * appends a snapshot, while LogEvent appends events. When a file is in use, snapshots and events
 * are streamed to disk as they arrive, in snapshot blocks whose 2-byte count is written as a
 * placeholder and patched when the block closes. Stop unsubscribes, closes any open phases, writes
 * the route and final distance, then renames or deletes the partial file. Static helpers find or
 * convert partial files in the logs folder.
 */
namespace Garvelix.PelroZo.Analysis
{
	using System;
	using System.IO;
	using System.Text;
	using System.Globalization;
	using System.Collections.Generic;
	using System.Threading;

	using Garvelix.Mapping;
	using Garvelix.Aviation;
	using Garvelix.Aviation.Managers;
	using Garvelix.PelroZo;
	using Garvelix.PelroZo.IO;
	using Garvelix.PelroZo.Planning;
	using Garvelix.PelroZo.Navigation;

	/// <summary>
	/// Handles the recording of SkyDemon flight logs.
	/// </summary>
	internal class RecordingFlightLog : NewFlightLog
	{
		/// <summary>
		/// Partial files carry this extension, and the static helpers search the logs folder for
		/// it.
		/// </summary>
		public const string EXTENSION = ".partialflightlog";
		/// <summary>
		/// A speed at or above this value, in the units of NavigationData.Speed, counts as moving
		/// for off-blocks detection and for block-time estimates.
		/// </summary>
		public const double OFFBLOCKSTHRESHOLD = 3.0;

		private PlanningServices planningServices;
		private NavigationData navigationData;
		private SituationService situationService;
		private CourseGuard courseGuard;
		private DateTime engineOnTime;
		private DateTime offBlocksTime;
		private DateTime takeoffTime;
		private DateTime landingTime;
		private DateTime onBlocksTime;
		private DateTime engineOffTime;
		private DateTime logStopTime;
		private bool enableAutomaticTakeoffLandingLogging = true;
		private bool monitoringForFirstMovement = false;
		private bool isFlying;

		private IndependentTimer logTimer;
		/// <summary>
		/// Set once EngineOff is logged. The change handlers then stop recording, though LogEvent
		/// itself still accepts events.
		/// </summary>
		private bool finished;

		// logging to disk
		private string filename;
		private Stream stream;
		private BinaryWriter writer;
		/// <summary>
		/// Stream offset of the current snapshot block's 2-byte count, which FinishLoggingSnapshots
		/// patches.
		/// </summary>
		private int lastBulkSnapshotOffset;
		/// <summary>
		/// Counts snapshots written since that count was last patched, not the total held in
		/// memory.
		/// </summary>
		private int snapshotCount;

		/// <summary>
		/// Initializes a new <see cref="RecordingFlightLog"/>.
		/// </summary>
		/// <param name="planningServices">The PlanningServices instance.</param>
		/// <param name="navigationData">The NavigationData instance.</param>
		/// <param name="situationService">The SituationService instance.</param>
		/// <param name="courseGuard">The CourseGuard instance.</param>
		/// <param name="flags">Which flags to set for this new log.</param>
		public RecordingFlightLog(PlanningServices planningServices,
			NavigationData navigationData, SituationService situationService, CourseGuard courseGuard, FlightLogFlags flags)
		{
			this.planningServices = planningServices;
			this.navigationData = navigationData;
			this.situationService = situationService;
			this.courseGuard = courseGuard;
			this.Flags = flags;
			// The timer keeps snapshots coming every 5 seconds even when no monitored value
			// changes.
			this.logTimer = new IndependentTimer(TimeSpan.FromSeconds(5.0));
			this.logTimer.Tick += this.OnLoggableItemChanged;
		}

		public event EventHandler EventAdded;
		protected virtual void OnEventAdded(EventArgs e)
		{
			if (this.EventAdded != null)
			{
				this.EventAdded(this, e);
			}
		}

		public bool EnableAutomaticTakeoffLandingLogging
		{
			get { return this.enableAutomaticTakeoffLandingLogging; }
			set { this.enableAutomaticTakeoffLandingLogging = value; }
		}

		public static void CleanUpPartialFlightLogs(WaypointManager waypointManager, bool allowHelipads)
		{
			// An unreadable file is skipped and left in place. A readable one worth keeping is
			// saved as a full log under a generated name, and only then is the partial file
			// deleted. Any other readable file is deleted.
			string[] partialLogs = Garvelix.Aviation.FileSystem.GetFiles(StorageServices.Instance.LogsPath, "*" + RecordingFlightLog.EXTENSION);

			foreach (string partialLog in partialLogs)
			{
				SavedFlightLog log = null;
				try
				{
					log = FlightLogSerialization.Deserialize(partialLog, false);
				}
				catch
				{
				}

				if (log != null)
				{
					if (log.IsWorthKeeping())
					{
						string savePath = FlightLogSerialization.GetSuitableFilename(log, waypointManager, allowHelipads);
						savePath = Path.Combine(StorageServices.Instance.LogsPath, savePath);
						// An existing file with the target name blocks conversion, so the partial
						// file stays in place for a later call.
						if (!System.IO.File.Exists(savePath))
						{
							try
							{
								FlightLogSerialization.SerializeFlightLog(savePath, log);
								Garvelix.Aviation.FileSystem.TryDeleteFile(partialLog);
							}
							catch
							{
								//isn't the end of the world if this isn't cleand up
								//it'll just be cleaned up the next time.
							}
						}
					}
					else
					{
						Garvelix.Aviation.FileSystem.TryDeleteFile(partialLog);
					}
				}
			}
		}

		public static SavedFlightLog GetFlightLogInProgress()
		{
			DateTime latestTime = DateTime.MinValue;
			SavedFlightLog logInProgress = null;

			string[] partialLogs = Garvelix.Aviation.FileSystem.GetFiles(StorageServices.Instance.LogsPath, "*" + RecordingFlightLog.EXTENSION);
			foreach (string partialLog in partialLogs)
			{
				SavedFlightLog log = null;
				try
				{
					log = FlightLogSerialization.Deserialize(partialLog, false);
				}
				catch
				{
					// oh well
				}
				if (log != null)
				{
					// Only logs that still have incomplete data qualify. Among those whose stop
					// time is under five minutes ago, the one with the latest start time wins; if
					// none qualify, the result is null.
					if (log.IncompleteData != null && log.LogStartTime > latestTime)
					{
						// if the log finished in the last five minutes, it might be still logging
						if ((DateTime.UtcNow - log.LogStopTime).TotalMinutes < 5)
						{
							logInProgress = log;
							latestTime = log.LogStartTime;
						}
					}
				}
			}

			return logInProgress;
		}

		public void Go(FlightLogEventType startEventType, bool serializeLog)
		{
			// A file name set by an earlier call makes a second call throw.
			if (this.filename != null)
			{
				throw new InvalidOperationException();
			}

			SavedFlightLog inProgressLog = GetFlightLogInProgress();

			// Resuming happens only when an in-progress log exists and the start was an automatic
			// take-off detection. The earlier log's data is copied in, and no start event is
			// logged.
			if (null != inProgressLog && startEventType == FlightLogEventType.AutomaticStartWhenTakeoffDetected)
			{
				this.AircraftRegistration = inProgressLog.AircraftRegistration;
				this.LogStartTime = inProgressLog.LogStartTime;
				this.RouteSnapshotType = inProgressLog.RouteSnapshotType;
				this.RouteSnapshotData = inProgressLog.RouteSnapshotData;
				this.snapshots = new List<NewFlightLogSnapshot>(inProgressLog.Snapshots);
				this.events = new List<FlightLogEvent>(inProgressLog.Events);
				startEventType = FlightLogEventType.None;
				// Rebuilding the distance and phase times from the copied data keeps the Can
				// checks and IsDone consistent with what was logged before.
				this.RecalculateTotalDistance();
				this.RecalculateLiveTimes();

				// Reopen the log file for writing, so we can start writing to it again.
				this.filename = inProgressLog.Filename;

				try
				{
					this.stream = new FileStream(this.filename, FileMode.Open, FileAccess.Write);
					this.writer = new BinaryWriter(this.stream, Encoding.UTF8);
					this.lastBulkSnapshotOffset = inProgressLog.IncompleteData.SnapshotStartOffset;
					// Writing resumes after the snapshots already in the open block, assuming 19
					// bytes per snapshot: with 10 of them, that is 2 + 190 = 192 bytes past the
					// block's start.
					this.snapshotCount = inProgressLog.IncompleteData.SnapshotCount;

					// seek to the right write position if necessary
					// + 2 is to skip over the count at the start of the bulk snapshot block
					this.stream.Seek(inProgressLog.IncompleteData.SnapshotStartOffset + 2 + (this.snapshotCount * 19), SeekOrigin.Begin);
				}
				catch
				{
					// Any failure leaves the log recording in memory only, because every write
					// path checks for a null writer.
					this.stream = null;
					this.writer = null;
				}
			}
			else
			{
				this.AircraftRegistration = this.planningServices.Trip.Aircraft.Registration;
				this.LogStartTime = DateTime.UtcNow;
				this.PilotName = this.planningServices.GetPilotName() ?? String.Empty;

				// Create the route snapshot.
				PlannedRouteSnapshotType routeSnapshotType;
				byte[] routeSnapshotData;
				// Captures the planned route at the start; Stop replaces it with the route as it
				// stands at the end.
				FlightLogSerialization.SerializePlannedRouteStatus(this.planningServices, out routeSnapshotType, out routeSnapshotData);
				this.RouteSnapshotType = routeSnapshotType;
				this.RouteSnapshotData = routeSnapshotData;

				// Without serializeLog no file is created, and filename stays null.
				if (serializeLog)
				{
					// Setup the log file for writing.
					this.filename = "Partial Flight Log " + this.LogStartTime.ToString("yyyyMMddHHmm", CultureInfo.InvariantCulture) + RecordingFlightLog.EXTENSION;
					this.filename = Garvelix.Aviation.FileSystem.GetValidFilename(this.filename);
					this.filename = Path.Combine(StorageServices.Instance.LogsPath, this.filename);
					try
					{
						this.stream = Garvelix.Aviation.FileSystem.OpenWriteStream(this.filename);
						this.writer = new BinaryWriter(this.stream, Encoding.UTF8);
						FlightLogSerialization.WriteFlightLogStart(this.writer, this);
						FlightLogSerialization.WriteStartOfSnapshots(this.writer, 0xFFFF);
						// The block header ends with the 2-byte placeholder count 0xFFFF, so its
						// offset is the current position minus 2. FinishLoggingSnapshots later
						// writes the real count there.
						this.lastBulkSnapshotOffset = (int)stream.Position - 2;
						this.snapshotCount = 0;
					}
					catch
					{
						this.stream = null;
						this.writer = null;
					}

				}

				// An automatic start is logged as its own event first, and a TakeOff event follows
				// once the monitors are attached.
				if (startEventType == FlightLogEventType.AutomaticStartWhenTakeoffDetected)
				{
					this.LogEvent(startEventType);
					startEventType = FlightLogEventType.TakeOff;
				}
			}

			SavedFlightLog.MarkFlightlogsDirty();

			// Changes in position, altitude, track and speed all feed OnLoggableItemChanged, so
			// each one appends a snapshot.
			this.navigationData.GetPositionMonitor(1.0).ValueChanged += this.OnLoggableItemChanged;
			this.navigationData.GetAltitudeMonitor(100).ValueChanged += this.OnLoggableItemChanged;
			this.navigationData.GetTrackMonitor(10).ValueChanged += this.OnLoggableItemChanged;
			this.navigationData.GetSpeedMonitor(10).ValueChanged += this.OnLoggableItemChanged;
			this.situationService.SituationChanged += this.OnSituationChanged;
			this.courseGuard.CourseChanged += this.OnCourseChanged;
			this.logTimer.Start();

			// Fire the start event, if any.
			if (startEventType != FlightLogEventType.None)
			{
				this.LogEvent(startEventType);
			}
		}

		public void Stop()
		{

			this.logStopTime = DateTime.UtcNow;
			// Clearing this flag also detaches the first-movement speed handler if it was
			// attached.
			this.MonitoringForFirstMovement = false;

			this.navigationData.GetPositionMonitor(1.0).ValueChanged -= this.OnLoggableItemChanged;
			this.navigationData.GetAltitudeMonitor(100).ValueChanged -= this.OnLoggableItemChanged;
			this.navigationData.GetTrackMonitor(10).ValueChanged -= this.OnLoggableItemChanged;
			this.navigationData.GetSpeedMonitor(10).ValueChanged -= this.OnLoggableItemChanged;
			this.situationService.SituationChanged -= this.OnSituationChanged;
			this.courseGuard.CourseChanged -= this.OnCourseChanged;
			this.logTimer.Stop();

			// Log the end of the route
			PlannedRouteSnapshotType routeSnapshotType;
			byte[] routeSnapshotData;
			FlightLogSerialization.SerializePlannedRouteStatus(this.planningServices, out routeSnapshotType, out routeSnapshotData);
			this.RouteSnapshotType = routeSnapshotType;
			this.RouteSnapshotData = routeSnapshotData;

			// Open phases are closed in this order: landing, on blocks, engine off. Logging
			// EngineOff also sets finished.
			if (this.FindEvent(FlightLogEventType.TakeOff) != null && this.FindEvent(FlightLogEventType.Landing) == null)
			{
				this.LogEvent(FlightLogEventType.Landing);
			}

			if (this.FindEvent(FlightLogEventType.OffBlocks) != null && this.FindEvent(FlightLogEventType.OnBlocks) == null)
			{
				this.LogEvent(FlightLogEventType.OnBlocks);
			}

			if (this.FindEvent(FlightLogEventType.EngineOn) != null && this.FindEvent(FlightLogEventType.EngineOff) == null)
			{
				this.LogEvent(FlightLogEventType.EngineOff);
			}

			// Write the end of the file.

			if (this.writer == null)
			{
				// Without a file nothing more is done: no write, no rename or delete, and no dirty
				// marking.
				return;
			}

			try
			{
				// Check that any outstanding snapshots have been written.
				this.FinishLoggingSnapshots();

				// Write the planned route portion.
				FlightLogSerialization.WriteSerializedRoute(this.writer, this);

				// Write the final total distance.
				this.writer.Flush();
				// Seeks back to byte offset 13 and overwrites the eight bytes there with the final
				// total distance.
				this.stream.Seek(13, SeekOrigin.Begin);
				this.writer.Write(this.TotalDistance);
				this.writer.Flush();
				this.stream.Close();
			}
			catch
			{
				// Swallow the exception. If writing the log fails, there's nothing we can reasonably do.
			}
			finally
			{
				this.writer = null;
				this.stream = null;
			}

			// rename the file if appropriate, otherwise delete it
			if (!this.IsWorthKeeping())
			{
				// A log that fails IsWorthKeeping has its file deleted.
				Garvelix.Aviation.FileSystem.TryDeleteFile(this.filename);
				return;
			}

			string saveFilename = FlightLogSerialization.GetSuitableFilename(this, this.planningServices.DataManager.WaypointManager, this.planningServices.Options.MappingOptions.CurrentMappingOptions.HelicopterThingsEnabled);
			saveFilename = Path.Combine(StorageServices.Instance.LogsPath, saveFilename);
			if (Garvelix.Aviation.FileSystem.FileExists(this.filename) && !Garvelix.Aviation.FileSystem.FileExists(saveFilename))
			{
				// The move is tried up to three times, with 100 ms pauses between tries. It runs
				// only if the partial file exists and the target name is free; otherwise the
				// partial file remains.
				for (int counter = 0; counter < 3; counter++)
				{
					try
					{
						Garvelix.Aviation.FileSystem.MoveFile(this.filename, saveFilename);
						this.filename = saveFilename;
					}
					catch
					{
						Thread.Sleep(100);
						continue;
					}

					break;
				}
			}

			SavedFlightLog.MarkFlightlogsDirty();
		}

		private void OnCourseChanged(object sender, EventArgs e)
		{
			if (this.finished)
			{
				return;
			}

			// Only a change to a non-null course is logged.
			if (this.courseGuard.Course != null)
			{
				this.LogEvent(FlightLogEventType.CourseChanged);
			}
		}

		private void OnSituationChanged(object sender, EventArgs e)
		{
			if (this.finished)
			{
				return;
			}

			if (!this.EnableAutomaticTakeoffLandingLogging)
			{
				return;
			}

			// isFlying makes take-off and landing edge-triggered: repeated Flying reports log a
			// single TakeOff, and the next Stopped report logs a single Landing.
			if (this.situationService.Situation == FlightSituation.Flying && !this.isFlying)
			{
				this.LogEvent(FlightLogEventType.TakeOff);
				this.isFlying = true;
			}
			else if (this.situationService.Situation == FlightSituation.Stopped && this.isFlying)
			{
				this.LogEvent(FlightLogEventType.Landing);
				this.isFlying = false;
			}
		}
		
		private void RecalculateLiveTimes()
		{
			// Recalculate live times.
			

			foreach (FlightLogEvent e in this.events)
			{
				switch (e.Type)
				{
					case FlightLogEventType.EngineOn:
						this.engineOnTime = this.LogStartTime + TimeSpan.FromMilliseconds(e.ElapsedTime);
						break;
					case FlightLogEventType.OffBlocks:
						this.offBlocksTime = this.LogStartTime + TimeSpan.FromMilliseconds(e.ElapsedTime);
						this.onBlocksTime = DateTime.MinValue; // Trim ON BLOCKS events when OFF BLOCKS is done again
						break;
					case FlightLogEventType.TakeOff:
						this.takeoffTime = this.LogStartTime + TimeSpan.FromMilliseconds(e.ElapsedTime);
						this.landingTime = DateTime.MinValue; // Trim LANDING events when TAKE OFF is done again
						break;
					case FlightLogEventType.Landing:
						this.landingTime = this.LogStartTime + TimeSpan.FromMilliseconds(e.ElapsedTime);
						break;
					case FlightLogEventType.OnBlocks:
						this.onBlocksTime = this.LogStartTime + TimeSpan.FromMilliseconds(e.ElapsedTime);
						break;
					case FlightLogEventType.EngineOff:
						this.engineOffTime = this.LogStartTime + TimeSpan.FromMilliseconds(e.ElapsedTime);
						break;
				}
			}
		}

		#region Logging
		private uint GetElapsedTime()
		{
			// Milliseconds since LogStartTime, truncated to uint, which covers about 49.7 days.
			return (uint)(DateTime.UtcNow - this.LogStartTime).TotalMilliseconds;
		}

		private void OnLoggableItemChanged(object sender, EventArgs e)
		{
			if (this.finished)
			{
				return;
			}

			this.LogSnapshot(this.GetElapsedTime());
		}

		public void LogEvent(FlightLogEventType eventType, TimeSpan elapsed)
		{
			uint elapsedTime = (uint)elapsed.TotalMilliseconds;
			// Retrospective events keep the supplied time and do not add a snapshot.
			this.LogEvent(new FlightLogEvent(elapsedTime, eventType), true);
		}

		public void LogEvent(FlightLogEventType eventType)
		{
			this.LogEvent(new FlightLogEvent(this.GetElapsedTime(), eventType), false);
		}

		public void LogNote(string note)
		{
			this.LogEvent(new FlightLogTextEvent(this.GetElapsedTime(), note), false);
		}

		private void LogEvent(FlightLogEvent e, bool retrospective)
		{
			if (!retrospective)
			{
				// A live event first records a snapshot at the same elapsed time, so the event's
				// position appears in the track.
				this.LogSnapshot(e.ElapsedTime);
			}
			this.events.Add(e);
			this.RecalculateLiveTimes();

			// Write the event to the stream, if appropriate.

			if (this.writer != null)
			{
				try
				{
					// Check that any outstanding snapshots have been written.
					this.FinishLoggingSnapshots();

					// On disk an event splits snapshot blocks: the open block's count is patched,
					// the event is written, and a new block is opened with a placeholder count.
					FlightLogSerialization.WriteEvent(this.writer, e);

					// Open a new snapshot block.
					FlightLogSerialization.WriteStartOfSnapshots(this.writer, 0xFFFF);
					this.lastBulkSnapshotOffset = (int)stream.Position - 2;
				}
				catch
				{
					// Swallow the exception. If writing the log fails, there's nothing we can reasonably do.
				}
			}

			// EngineOn starts watching for the first movement and OffBlocks stops it. EngineOff
			// sets finished, so later monitor, situation and course callbacks are ignored.
			if (e.Type == FlightLogEventType.EngineOn)
			{
				this.MonitoringForFirstMovement = true;
			}
			else if (e.Type == FlightLogEventType.OffBlocks)
			{
				this.MonitoringForFirstMovement = false;
			}

			if (e.Type == FlightLogEventType.EngineOff)
			{
				this.finished = true;
			}

			this.OnEventAdded(EventArgs.Empty);
		}

		private bool MonitoringForFirstMovement
		{
			get
			{
				return this.monitoringForFirstMovement;
			}
			set
			{
				// Subscribing only when the value actually changes keeps this property from
				// attaching the handler more than once.
				if (value != this.monitoringForFirstMovement)
				{
					this.monitoringForFirstMovement = value;
					if (this.monitoringForFirstMovement)
					{
						this.navigationData.GetSpeedMonitor(1).ValueChanged += this.OnSpeedChanged;
					}
					else
					{
						this.navigationData.GetSpeedMonitor(1).ValueChanged -= this.OnSpeedChanged;
					}
				}
			}
		}

		private void OnSpeedChanged(object sender, EventArgs e)
		{
			if (this.MonitoringForFirstMovement)
			{
				// The first speed at or above the threshold after engine start logs OffBlocks
				// automatically and detaches the handler.
				if (this.navigationData.Speed >= RecordingFlightLog.OFFBLOCKSTHRESHOLD)
				{
					this.MonitoringForFirstMovement = false;
					this.LogEvent(FlightLogEventType.OffBlocks);
				}
			}
		}

		private void FinishLoggingSnapshots()
		{
			if (this.writer != null)
			{
				try
				{
					// Patches the open block's count at lastBulkSnapshotOffset, returns to the end
					// of the stream, then resets the counter for the next block.
					int currentOffset = (int)stream.Position;
					stream.Seek(this.lastBulkSnapshotOffset, SeekOrigin.Begin);

					// Write the correct snapshot count.
					this.writer.Write((ushort)snapshotCount);

					stream.Seek(currentOffset, SeekOrigin.Begin);
					this.snapshotCount = 0;
				}
				catch
				{
					// Swallow the exception. If writing the log fails, there's nothing we can reasonably do.
				}
			}
		}

		private static NewFlightLogSnapshot CreateSnapshotFromNavigationData(uint elapsedTime, NavigationData navigationData)
		{
			NewFlightLogSnapshot snapshot = new NewFlightLogSnapshot();
			snapshot.ElapsedTime = elapsedTime;
			snapshot.Position = navigationData.Position;
			snapshot.Altitude = navigationData.Altitude;
			snapshot.SpeedKnots = navigationData.Speed;
			snapshot.TrackDegrees = navigationData.Track;

			return snapshot;
		}

		private void LogSnapshot(uint elapsedTime)
		{
			// A snapshot without a valid position is dropped entirely: it is not stored, written
			// or added to the distance.
			if (EarthPosition.IsValid(this.navigationData.Position))
			{
				NewFlightLogSnapshot snapshot = RecordingFlightLog.CreateSnapshotFromNavigationData(elapsedTime, this.navigationData);
				this.snapshots.Add(snapshot);

				// Write the snapshot to the stream, if appropriate.
				if (this.writer != null)
				{
					try
					{
						FlightLogSerialization.WriteSnapshot(this.writer, snapshot, true);
						++this.snapshotCount;
					}
					catch
					{
						// Swallow the exception. If writing the log fails, there's nothing we can reasonably do.
					}
				}

				// Calculate the total distance.
				if (this.snapshots.Count >= 2)
				{
					// Distance grows incrementally by the leg from the previous snapshot to the
					// current position.
					this.TotalDistance += GreatCircle.CalculateDistance(this.navigationData.Position, this.snapshots[this.snapshots.Count - 2].Position);
				}
			}
		}
		#endregion Logging
		#region Automation methods
		public bool IsDone()
		{
			// Done is judged by the earliest phase that was logged: engine on needs engine off;
			// otherwise off blocks needs on blocks; otherwise both a take-off and a landing are
			// needed.
			if (this.EngineOnTime != DateTime.MinValue)
			{
				return this.EngineOffTime != DateTime.MinValue;
			}
			else if (this.OffBlocksTime != DateTime.MinValue)
			{
				return this.OnBlocksTime != DateTime.MinValue;
			}
			else
			{
				return this.TakeoffTime != DateTime.MinValue && this.LandingTime != DateTime.MinValue;
			}
		}

		public bool CanLogEngineStart()
		{
			// Engine start is offered only while no phase time has been recorded.
			return this.EngineOnTime == DateTime.MinValue
				&& this.OffBlocksTime == DateTime.MinValue
				&& this.TakeoffTime == DateTime.MinValue
				&& this.LandingTime == DateTime.MinValue
				&& this.OnBlocksTime == DateTime.MinValue
				&& this.EngineOffTime == DateTime.MinValue;
		}

		public bool CanLogEngineStop()
		{
			// Engine stop needs engine on, no engine off yet, and either a take-off or a landing
			// time.
			return (this.EngineOnTime != DateTime.MinValue)
				&& this.EngineOffTime == DateTime.MinValue
				&& (this.TakeoffTime != DateTime.MinValue
					|| this.LandingTime != DateTime.MinValue);
		}

		public bool CanLogOffBlocks()
		{
			// Off blocks is allowed only before any off-blocks, take-off, landing or on-blocks
			// time.
			return this.OffBlocksTime == DateTime.MinValue
				&& this.TakeoffTime == DateTime.MinValue
				&& this.LandingTime == DateTime.MinValue
				&& this.OnBlocksTime == DateTime.MinValue;
		}

		public bool CanLogOnBlocks()
		{
			// On blocks needs off blocks, no on blocks yet, and both a take-off and a landing.
			bool inBlocksPhase = this.TakeoffTime != DateTime.MinValue
				&& this.LandingTime != DateTime.MinValue;
			return (this.OffBlocksTime != DateTime.MinValue)
				&& (this.OnBlocksTime == DateTime.MinValue)
				&& inBlocksPhase;
		}

		public bool CanLogTakeoff()
		{
			// A take-off is allowed the first time, or again after a landing while not yet on
			// blocks.
			return this.TakeoffTime == DateTime.MinValue
				|| (this.TakeoffTime != DateTime.MinValue
					&& this.LandingTime != DateTime.MinValue
					&& this.OnBlocksTime == DateTime.MinValue);
		}

		public bool CanLogLanding()
		{
			return (this.TakeoffTime != DateTime.MinValue)
				&& (this.LandingTime == DateTime.MinValue);
		}

		public TimeSpan EstimateBlocksTime()
		{
			// With no off-blocks time the estimate is zero. A logged on-blocks time gives the
			// exact difference, and current movement at or above the threshold gives the time
			// since off blocks.
			if (this.OffBlocksTime == DateTime.MinValue)
			{
				return TimeSpan.Zero;
			}

			// If we have logged an ON BLOCKS, just return a differential with that.
			if (this.OnBlocksTime != DateTime.MinValue)
			{
				return this.OnBlocksTime - this.OffBlocksTime;
			}

			// Let's see if it's currently moving.
			if (this.navigationData.Speed >= RecordingFlightLog.OFFBLOCKSTHRESHOLD)
			{
				return DateTime.UtcNow - this.OffBlocksTime;
			}

			// It's not. We need to find when the OFF BLOCKS event occurred, and work out if the
			// aircraft has or hasn't moved in the meantime.

			for (int i = this.Snapshots.Count - 1; i >= 0; i--)
			{
				// Walks snapshots newest first, back to the off-blocks time, looking for the
				// latest moving one. If that is the newest snapshot, block time runs to now;
				// otherwise it runs to that snapshot's time. For example, off blocks at 10:00 with
				// the last moving snapshot at 10:45 and stationary ones after it gives 45 minutes.
				DateTime time = this.LogStartTime + TimeSpan.FromMilliseconds(this.Snapshots[i].ElapsedTime);

				if (this.OffBlocksTime > time)
				{
					// We've passed the OFF BLOCKS state without finding a snapshot during movement.
					break;
				}

				if (this.Snapshots[i].SpeedKnots >= RecordingFlightLog.OFFBLOCKSTHRESHOLD)
				{
					return (i == this.Snapshots.Count - 1 ? DateTime.UtcNow : time) - this.OffBlocksTime;
				}
			}

			// With no moving snapshot since off blocks, the estimate runs to now.
			return DateTime.UtcNow - this.OffBlocksTime;
		}
		#endregion Automation methods

		public DateTime EngineOnTime
		{
			get { return this.engineOnTime; }
		}

		public DateTime OffBlocksTime
		{
			get { return this.offBlocksTime; }
		}

		public DateTime TakeoffTime
		{
			get { return this.takeoffTime; }
		}

		public DateTime LandingTime
		{
			get { return this.landingTime; }
		}

		public DateTime OnBlocksTime
		{
			get { return this.onBlocksTime; }
		}

		public DateTime EngineOffTime
		{
			get { return this.engineOffTime; }
		}

		public DateTime LogStopTime
		{
			// Set when Stop runs; it is DateTime.MinValue until then.
			get { return this.logStopTime; }
		}
	}
}
