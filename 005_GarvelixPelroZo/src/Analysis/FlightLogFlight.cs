using System;
using System.Collections.Generic;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Analysis
{
    /// <summary>
    /// Represents a flight represented by a pair of start and stop meter events.
    /// </summary>
    class FlightLogFlight
    {
        /// <summary>
        /// The log.
        /// </summary>
        private SavedFlightLog log;

        /// <summary>
        /// The elapsed time at which the flight starts.
        /// </summary>
        private TimeSpan startElapsedTime;

        /// <summary>
        /// The elapsed time at which the flight stops.
        /// </summary>
        private TimeSpan stopElapsedTime;

        /// <summary>
        /// The index in the log of the start snapshot.
        /// </summary>
        private int startSnapshotIndex;

        /// <summary>
        /// The index in the log of the stop snapshot.
        /// </summary>
        private int stopSnapshotIndex;

        /// <summary>
        /// The inner event pair of events marked by take-off and landing.
        /// </summary>
        private FlightLogEventPair flightTimes;

        /// <summary>
        /// The outer event pair of events marked by off-blocks and on-blocks.
        /// </summary>
        private FlightLogEventPair blockTimes;

        /// <summary>
        /// The maximum altitude reached during the flight.
        /// </summary>
        private float maximumAltitude;

        /// <summary>
        /// The maximum speed reach during the flight.
        /// </summary>
        private float maximumSpeed;

        /// <summary>
        /// Construct a flight log flight.
        /// </summary>
        /// <param name="log">
        /// The flight log to which the flight belongs.
        /// </param>
        /// <param name="startElapsedTime">
        /// The start of the flight.
        /// </param>
        /// <param name="stopElapsedTime">
        /// The stop of the flight.
        /// </param>
        public FlightLogFlight(SavedFlightLog log, TimeSpan startElapsedTime, TimeSpan stopElapsedTime)
        {
            this.log = log;
            this.startElapsedTime = startElapsedTime;
            this.stopElapsedTime = stopElapsedTime;

            // Compute the log snapshot indices
            startSnapshotIndex = log.FindSnapshotAtOrBefore((uint)startElapsedTime.TotalMilliseconds);
            // Start searches at-or-before and stop searches at-or-after, so the snapshot range
            // spans the whole window. Casting to uint drops fractional milliseconds.
            stopSnapshotIndex = log.FindSnapshotAtOrAfter((uint)stopElapsedTime.TotalMilliseconds);

            // Work out the event types
            TimeSpan offBlocksTime = TimeSpan.Zero, takeOffTime = TimeSpan.Zero, landingTime = TimeSpan.Zero,
                onBlocksTime = TimeSpan.Zero;
            // A later event of the same type overwrites an earlier one, so the last off-blocks,
            // take-off, landing and on-blocks inside the window win.
            foreach (FlightLogEvent ev in Events)
            {
                if (ev.Type == FlightLogEventType.OffBlocks)
                {
                    offBlocksTime = ev.ElapsedTimeSpan;
                }
                else if (ev.Type == FlightLogEventType.TakeOff)
                {
                    takeOffTime = ev.ElapsedTimeSpan;
                }
                else if (ev.Type == FlightLogEventType.Landing)
                {
                    landingTime = ev.ElapsedTimeSpan;
                }
                else if (ev.Type == FlightLogEventType.OnBlocks)
                {
                    onBlocksTime = ev.ElapsedTimeSpan;
                }
            }
            // Zero doubles as "not seen", so an event logged at elapsed time zero counts as
            // missing. If either block event is missing or on-blocks is not after off-blocks,
            // blockTimes stays null.
            if (offBlocksTime != TimeSpan.Zero && onBlocksTime != TimeSpan.Zero && onBlocksTime > offBlocksTime)
            {
                blockTimes = new FlightLogEventPair(log, offBlocksTime, onBlocksTime);
            }

            if (takeOffTime != TimeSpan.Zero && landingTime != TimeSpan.Zero && landingTime > takeOffTime)
            {
                flightTimes = new FlightLogEventPair(log, takeOffTime, landingTime);
            }
            else
            {
                // Without a usable take-off and landing pair, the whole start-to-stop window
                // stands in, so FlightTimes is never null.
                flightTimes = new FlightLogEventPair(log, startElapsedTime, stopElapsedTime);
            }

            // Compute maximum altitude and speed
            maximumAltitude = float.MinValue;
            // Speed starts at zero, so it is never negative and is 0 when every speed is NaN.
            // Altitude starts at float.MinValue and keeps that value when every altitude is NaN.
            maximumSpeed = 0.0f;
            for (int i = startSnapshotIndex; i <= stopSnapshotIndex; i++)
            {
                // NaN readings are skipped; Math.Max would return NaN and spoil the rest of the
                // scan.
                if (!float.IsNaN(log.Snapshots[i].Altitude))
                {
                    maximumAltitude = Math.Max(maximumAltitude, log.Snapshots[i].Altitude);
                }
                if (!float.IsNaN(log.Snapshots[i].SpeedKnots))
                {
                    maximumSpeed = Math.Max(maximumSpeed, log.Snapshots[i].SpeedKnots);
                }
            }
        }

        /// <summary>
        /// Returns the event pair for the flight.
        /// </summary>
        public FlightLogEventPair FlightTimes
        {
            get { return flightTimes; }
        }

        /// <summary>
        /// Returns the block times event pair for the flight.
        /// </summary>
        public FlightLogEventPair BlockTimes
        {
            // Null when no valid off-blocks and on-blocks pair lies within the flight.
            get { return blockTimes; }
        }

        /// <summary>
        /// Returns a collection of events that happen within the boundary of this flight.
        /// </summary>
        private IEnumerable<FlightLogEvent> Events
        {
            get
            {
                foreach (FlightLogEvent ev in log.Events)
                {
                    // Both bounds are inclusive, so events exactly at the start or stop time
                    // belong to this flight.
                    if (ev.ElapsedTimeSpan >= startElapsedTime && ev.ElapsedTimeSpan <= stopElapsedTime)
                    {
                        yield return ev;
                    }
                }
            }
        }

        /// <summary>
        /// Return the start position.
        /// </summary>
        public EarthPosition StartPosition
        {
            get { return log.Snapshots[startSnapshotIndex].Position; }
        }

        /// <summary>
        /// Return the end position.
        /// </summary>
        public EarthPosition StopPosition
        {
            get { return log.Snapshots[stopSnapshotIndex].Position; }
        }

        /// <summary>
        /// Returns the maximum altitude reached within the flight.
        /// </summary>
        public float MaximumAltitude
        {
            get { return maximumAltitude; }
        }

        /// <summary>
        /// Returns the maximum speed reached within the flight.
        /// </summary>
        public float MaximumSpeed
        {
            get { return maximumSpeed; }
        }
    }
}
