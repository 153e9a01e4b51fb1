/*
 * Describes one interval of a saved flight log bounded by two elapsed times, such as the
 * off-blocks/on-blocks and engine-on/engine-off pairs built by SavedFlightLog's analysis. The
 * constructor maps both times onto snapshot indices and sums the path distance once. The time
 * properties then derive wall-clock, rounded and elapsed values from the log's start time each
 * time they are read, and average speed combines the stored distance with the elapsed time.
 */
using System;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Analysis
{
	class FlightLogEventPair
	{
		SavedFlightLog log;
		TimeSpan startElapsedTime;
		TimeSpan stopElapsedTime;
		int startSnapshotIndex;
		int stopSnapshotIndex;
		double totalDistance;

		public FlightLogEventPair( SavedFlightLog log, TimeSpan startElapsedTime, TimeSpan stopElapsedTime )
		{
			this.log = log;
			this.startElapsedTime = startElapsedTime;
			this.stopElapsedTime = stopElapsedTime;

			// Start rounds down to the snapshot at or before it and stop rounds up to the one at
			// or after it, so the snapshot range covers the whole interval. For example, with
			// snapshots at 90,000 and 91,000 ms, a start of 90,500 ms picks the 90,000 ms one. The
			// cast drops fractional milliseconds.
			startSnapshotIndex = log.FindSnapshotAtOrBefore( (uint) ( this.StartElapsedTime.TotalMilliseconds ) );
			stopSnapshotIndex = log.FindSnapshotAtOrAfter( (uint) ( this.StopElapsedTime.TotalMilliseconds ) );

			totalDistance = 0;
			// Adds up great-circle legs between consecutive snapshots in that range; when both
			// indices are equal the loop never runs and the distance stays 0.
			for( int i = startSnapshotIndex + 1; i <= stopSnapshotIndex; i++ )
				totalDistance += GreatCircle.CalculateDistance( log.Snapshots[i - 1].Position, log.Snapshots[i].Position );
		}


		public TimeSpan StartElapsedTime
		{
			get
			{
				return startElapsedTime;
			}
		}

		public int StartSnapshotIndex
		{
			get
			{
				return startSnapshotIndex;
			}
		}

		public DateTime StartTime
		{
			get
			{
				return log.LogStartTime + StartElapsedTime;
			}
		}

		public DateTime RoundedStartTime
		{
			get
			{
				return SavedFlightLog.RoundTime( StartTime );
			}
		}

		public EarthPosition StartPosition
		{
			get
			{
				return log.Snapshots[startSnapshotIndex].Position;
			}
		}

		public TimeSpan StopElapsedTime
		{
			get
			{
				return stopElapsedTime;
			}
		}

		public int StopSnapshotIndex
		{
			get
			{
				return stopSnapshotIndex;
			}
		}

		public DateTime StopTime
		{
			get
			{
				return log.LogStartTime + StopElapsedTime;
			}
		}

		public DateTime RoundedStopTime
		{
			get
			{
				// Built from the rounded start plus the rounded duration rather than by rounding
				// StopTime, so rounded stop minus rounded start always equals RoundedElapsedTime.
				// For example, 10:00:29 to 10:00:31 gives 10:00 to 10:00, where rounding each end
				// alone would give 10:00 to 10:01.
				return RoundedStartTime + RoundedElapsedTime;
			}
		}

		public EarthPosition StopPosition
		{
			get
			{
				return log.Snapshots[stopSnapshotIndex].Position;
			}
		}

		public double TotalDistance
		{
			get
			{
				return totalDistance;
			}
		}

		public TimeSpan ElapsedTime
		{
			get
			{
				return StopElapsedTime - StartElapsedTime;
			}
		}

		public TimeSpan RoundedElapsedTime
		{
			get
			{
				return SavedFlightLog.RoundDuration( ElapsedTime );
			}
		}

		public float AverageSpeedKnots
		{
			get
			{
				return (float) TotalDistance / (float) ElapsedTime.TotalHours;
			}
		}
	}
}
