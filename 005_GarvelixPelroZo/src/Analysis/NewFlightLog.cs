/*
 * Holds the in-memory model of a flight log: a list of position snapshots in recording order, a
 * list of events, a serialized planned-route snapshot, and header fields such as registration,
 * pilot and total distance. Start position, last position, logged time and stop time are all read
 * from the snapshot list, and the last snapshot's elapsed time marks the log's length. Subclasses
 * fill the protected lists and setters. The keep-or-discard tests combine snapshot count,
 * distance, position validity and whether a take-off event exists.
 */
namespace Garvelix.PelroZo.Analysis
{
	using System;
	using System.Collections.Generic;

	using Garvelix.Mapping;

	internal abstract class NewFlightLog
	{
		private string aircraftRegistration = string.Empty;
		private DateTime logStartTime;
		private string notes = string.Empty;
		private string pilotName = string.Empty;
		private double totalDistance;

		private PlannedRouteSnapshotType routeSnapshotType;
		private byte[] routeSnapshotData;

		protected List<NewFlightLogSnapshot> snapshots;
		protected List<FlightLogEvent> events;

		private FlightLogPositions positions;

		protected NewFlightLog()
		{
			// The initial capacity of 1000 only sizes the list up front; it is not a limit on the
			// number of snapshots.
			snapshots = new List<NewFlightLogSnapshot>(1000);
			events = new List<FlightLogEvent>();
		}

		/// <summary>
		/// Finds a log event matching the given event type.
		/// </summary>
		/// <param name="eventType">The type of event to find.</param>
		/// <returns>The <see cref="FlightLogEvent"/> found, or <b>null</b>.</returns>
		public FlightLogEvent FindEvent(FlightLogEventType eventType)
		{
			int unused;
			return FindEvent(eventType, 0, out unused);
		}

		/// <summary>
		/// Finds a log event matching the given event type.
		/// </summary>
		/// <param name="eventType">The type of event to find.</param>
		/// <param name="afterElapsedTime">Optional elapsed time of the log
		/// to search after.</param>
		/// <param name="eventIndex">Index of the event within the <see cref="Events"/> collection,
		/// or <b>-1</b> if none found.</param>
		/// <returns>The <see cref="FlightLogEvent"/> found, or <b>null</b>.</returns>
		public FlightLogEvent FindEvent(FlightLogEventType eventType, uint afterElapsedTime, out int eventIndex)
		{
			// Scans linearly in list order, so the first matching event wins. An afterElapsedTime
			// of 0 means no lower bound; otherwise the event must be strictly later. For example,
			// with take-offs at 60000 and 900000 ms, passing 60000 returns the second one and sets
			// eventIndex to its position in the list.
			for (int i = 0; i < this.Events.Count; i++)
			{
				FlightLogEvent candi = this.Events[i];
				if (candi.Type == eventType)
				{
					if (afterElapsedTime == 0 || candi.ElapsedTime > afterElapsedTime)
					{
						eventIndex = i;
						return candi;
					}
				}
			}
			eventIndex = -1;
			return null;
		}

		public bool IsWorthExploring()
		{
			// A log qualifies only with at least 24 snapshots, a total distance of at least 1.0,
			// and a valid position in every snapshot; a single invalid position rejects it.
			if (this.Snapshots.Count >= 24 && this.TotalDistance >= 1.0)
			{
				foreach (NewFlightLogSnapshot snap in this.Snapshots)
				{
					if (!EarthPosition.IsValid(snap.Position))
					{
						return false;
					}
				}
				return true;
			}
			return false;
		}

		public bool IsWorthKeeping()
		{
			// Keeping needs everything that exploring needs, plus at least one TakeOff event.
			return this.IsWorthExploring() && this.FindEvent(FlightLogEventType.TakeOff) != null;
		}

		public string AircraftRegistration
		{
			get { return this.aircraftRegistration; }
			protected set
			{
				// Keeps only letters and digits and upper-cases them, so "g-abcd" is stored as
				// "GABCD". A null value fails when its Length is read.
				this.aircraftRegistration = string.Empty;
				for (int i = 0; i < value.Length; ++i)
				{
					if (char.IsLetterOrDigit(value, i))
					{
						this.aircraftRegistration += char.ToUpper(value[i]).ToString();
					}
				}
			}
		}

		public void RecalculateTotalDistance()
		{
			// Rebuilds the total from scratch by summing great-circle legs between consecutive
			// snapshots; with fewer than two snapshots the total stays 0.
			this.totalDistance = 0;
			for (int i = 1; i < this.snapshots.Count; i++)
			{
				this.totalDistance += GreatCircle.CalculateDistance(this.snapshots[i - 1].Position, this.snapshots[i].Position);
			}
		}

		public IReadOnlyList<EarthPosition> Positions
		{
			get
			{
				// The view is created once, on first use. It reads through Snapshots on every
				// access, so it reflects later additions and a replaced snapshot list without
				// copying.
				if (this.positions == null)
				{
					this.positions = new FlightLogPositions(this);
				}
				return this.positions;
			}
		}

		#region Data
		public DateTime LogStopTime
		{
			// Stop time is derived, not stored: it is the start time plus the last snapshot's
			// elapsed time.
			get { return this.LogStartTime + this.TotalLoggedTime; }
		}

		/// <summary>
		/// The time the log was started.
		/// </summary>
		/// <value>The log start time.</value>
		public DateTime LogStartTime
		{
			get { return this.logStartTime; }
			protected set {  this.logStartTime=value; }
		}

		public PlannedRouteSnapshotType RouteSnapshotType
		{
			get { return this.routeSnapshotType; }
			protected set { this.routeSnapshotType = value; }
		}

		public byte[] RouteSnapshotData
		{
			get { return this.routeSnapshotData; }
			protected set { this.routeSnapshotData = value; }
		}

		public string Notes
		{
			get { return this.notes; }
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException();
				}
				this.notes = value;
			}
		}

		public string PilotName
		{
			get { return this.pilotName; }
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException();
				}
				this.pilotName = value;
			}
		}

		public FlightLogFlags Flags { get; set; }

		public double TotalDistance
		{
			get { return this.totalDistance; }
			protected set { this.totalDistance = value; }
		}
		#endregion Data

		#region Lists
		public IList<NewFlightLogSnapshot> Snapshots
		{
			// Returns the live list itself, so changes made through it alter the log.
			get { return this.snapshots; }
		}

		public IList<FlightLogEvent> Events
		{
			get { return this.events; }
		}
		#endregion Lists

		#region Derived properties
		/// <summary>
		/// Position of the first snapshot recorded for this log.
		/// </summary>
		public EarthPosition StartPosition
		{
			get
			{
				if (this.snapshots.Count == 0)
				{
					return EarthPosition.Unknown;
				}
				else
				{
					return this.snapshots[0].Position;
				}
			}
		}

		public EarthPosition LastPosition
		{
			get
			{
				if (this.snapshots.Count == 0)
				{
					return EarthPosition.Unknown;
				}
				else
				{
					return this.snapshots[this.snapshots.Count - 1].Position;
				}
			}
		}

		public TimeSpan TotalLoggedTime
		{
			get
			{
				if (this.snapshots.Count == 0)
				{
					return TimeSpan.Zero;
				}
				else
				{
					// Elapsed times are milliseconds since LogStartTime, and the last snapshot is
					// taken as the latest; with no snapshots the logged time is zero.
					return TimeSpan.FromMilliseconds(this.snapshots[this.snapshots.Count - 1].ElapsedTime);
				}
			}
		}
		#endregion Derived properties

		/// <summary>
		/// A read-only positional view over the owning log's snapshots that indexes and enumerates
		/// their Position fields.
		/// </summary>
		private class FlightLogPositions : IReadOnlyList<EarthPosition>
		{
			private NewFlightLog flightLog;

			public FlightLogPositions(NewFlightLog flightLog)
			{
				this.flightLog = flightLog;
			}

			public EarthPosition this[int index]
			{
				get { return this.flightLog.Snapshots[index].Position; }
			}

			public int Count
			{
				get { return this.flightLog.Snapshots.Count; }
			}

			public IEnumerator<EarthPosition> GetEnumerator()
			{
				foreach (var snapshot in this.flightLog.Snapshots)
				{
					yield return snapshot.Position;
				}
			}

			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				return this.GetEnumerator();
			}
		}
	}
}
