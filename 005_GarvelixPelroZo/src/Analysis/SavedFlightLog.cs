/*
 * Extends NewFlightLog with analysis that is computed on first use and then reused. On the first
 * read of Flights, BlocksLog or EngineLog, the code derives flights from take-off and landing
 * events, falling back to a speed threshold when none are found, and also builds the block and
 * engine intervals. A per-snapshot cumulative distance array is also built once; the distance and
 * altitude lookups use it to locate the two snapshots around a point and an interpolation fraction
 * between them. Static helpers merge two logs on one timeline, round times, parse filename
 * suffixes and manage a "dirty" marker file in the logs folder.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Garvelix.Aviation;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Analysis
{
	internal class SavedFlightLog : NewFlightLog
	{
		public static readonly string MimeType = "application/pelrozoflightlog";
		public const string EXTENSION = ".flightlog";

		/// <summary>
		/// Null for logs built by FromLegacyData, CreateFromHeaders or Merge until the Filename
		/// setter assigns it.
		/// </summary>
		string filename;
		IncompleteFlightLogData incompleteData;

		List<FlightLogFlight> flights;
		FlightLogEventPair engineLog, blocksLog;
		bool analysisComplete;
		/// <summary>
		/// Entry i is the path distance from snapshot 0 to snapshot i, so entry 0 is always 0. It
		/// is built once by EnsureDistanceCache and is not rebuilt if snapshots change afterwards.
		/// </summary>
		double[] cumulativeDistances;

		private SavedFlightLog( string filename )
		{
			this.filename = filename;
		}

		public static TimeSpan RoundDuration( TimeSpan timeSpan )
		{
			// Math.Round uses banker's rounding by default, so a midpoint goes to the even minute:
			// 2.5 minutes gives 2 and 3.5 gives 4.
			return TimeSpan.FromMinutes( (int) Math.Round( timeSpan.TotalMinutes ) );
		}

		// Round our time, in seconds, to minutes.
		public static DateTime RoundTime( DateTime time )
		{
			// Sub-second parts are dropped. AddMinutes handles the carry, so 10:59:45 becomes
			// 11:00. The constructor produces an Unspecified kind, which is why SpecifyKind copies
			// the input's kind back.
			DateTime result = new DateTime( time.Year, time.Month, time.Day, time.Hour, time.Minute, 0 );
			if( time.Second >= 30 )
				result = result.AddMinutes( 1 );
			result = DateTime.SpecifyKind( result, time.Kind );
			return result;
		}

		public static void MarkFlightlogsDirty()
		{
			try
			{
				// The marker is a one-byte file named "dirty" in the logs folder. Any exception is
				// swallowed, so a failed write leaves the logs unmarked without telling the
				// caller.
				FileSystem.WriteFileContents( Path.Combine( StorageServices.Instance.LogsPath, "dirty" ), new byte[1] );
			}
			catch
			{
			}
		}
		
		public static void MarkFlightlogsClean()
		{
			if( AreFlightlogsDirty )
			{
				FileSystem.TryDeleteFile( Path.Combine( StorageServices.Instance.LogsPath, "dirty" ) );
			}
		}


		public static bool AreFlightlogsDirty
		{
			get
			{
				return FileSystem.FileExists( Path.Combine( StorageServices.Instance.LogsPath, "dirty" ) );
			}
		}

		public static SavedFlightLog FromLegacyData( DateTime logStartTime, IEnumerable<NewFlightLogSnapshot> snapshots, string notes )
		{
			SavedFlightLog result = new SavedFlightLog( null );
			result.LogStartTime = logStartTime;
			// Snapshots must be added before EnsureDistanceCache runs, because the cache is built
			// only once. With no snapshots the array is empty and TotalDistance keeps its
			// inherited value.
			result.snapshots.AddRange( snapshots );
			result.Notes = notes;

			result.EnsureDistanceCache();
			if( result.cumulativeDistances.Length > 0 )
				result.TotalDistance = result.cumulativeDistances[result.cumulativeDistances.Length - 1];

			return result;
		}

		public static SavedFlightLog CreateFromHeaders( DateTime logStartTime, double totalDistance, string aircraftRegistration, string notes, string pilotName, FlightLogFlags flags )
		{
			// Produces a log with headers only and no snapshots or events; the caller fills the
			// rest.
			SavedFlightLog result = new SavedFlightLog( null );
			result.LogStartTime = logStartTime;
			result.TotalDistance = totalDistance;
			result.AircraftRegistration = aircraftRegistration;
			result.Notes = notes;
			result.PilotName = pilotName;
			result.Flags = flags;

			return result;
		}

		public static SavedFlightLog Merge( SavedFlightLog first, SavedFlightLog second )
		{
			// Check that the second flightlog starts after the first one ends.
			if( second.LogStartTime < first.LogStopTime )
				throw new InvalidOperationException();

			SavedFlightLog result = CreateFromHeaders( first.LogStartTime, 0, first.AircraftRegistration, first.Notes, first.PilotName, first.Flags | FlightLogFlags.Merged );

			List<NewFlightLogSnapshot> snapshots = new List<NewFlightLogSnapshot>( first.Snapshots );
			// Gap between the two start times in milliseconds, added to each of the second log's
			// elapsed times so they count from the first log's start. For example, starts of 10:00
			// and 11:30 give 5,400,000 ms, and a snapshot at 60,000 ms moves to 5,460,000 ms.
			uint offset = (uint) ( second.LogStartTime - first.LogStartTime ).TotalMilliseconds;
			foreach( NewFlightLogSnapshot snapshot in second.Snapshots )
			{
				snapshots.Add( new NewFlightLogSnapshot
				{
					ElapsedTime = snapshot.ElapsedTime + offset,
					Position = snapshot.Position,
					Altitude = snapshot.Altitude,
					SpeedKnots = snapshot.SpeedKnots,
					TrackDegrees = snapshot.TrackDegrees
				} );
			}
			result.snapshots.AddRange( snapshots );

			// Runs only after all snapshots are in place, since the header above passed 0 as the
			// total distance.
			result.RecalculateTotalDistance();

			foreach( FlightLogEvent logEvent in first.Events )
			{
				// Keeps only the first log's events that fall more than one second before its stop
				// time. With a stop at 10:45:00, an event at 10:44:59.5 is dropped and one at
				// 10:44:58 is kept.
				if( first.LogStartTime + logEvent.ElapsedTimeSpan < first.LogStopTime.AddSeconds( -1 ) )
				{
					result.Events.Add( logEvent );
				}
			}

			foreach( FlightLogEvent logEvent in second.Events )
			{
				// Events are relative to the start of each flight log, so adjust.
				if( ( logEvent.Type == FlightLogEventType.AutomaticStartWhenTakeoffDetected || logEvent.Type == FlightLogEventType.TakeOff ) && ( logEvent.ElapsedTimeSpan.TotalSeconds < 1 ) )
					continue;
				// A new event is created so the second log's own event objects keep their original
				// times.
				result.Events.Add( new FlightLogEvent( logEvent.ElapsedTime + offset, logEvent.Type ) );
			}

			// The first log's route snapshot wins; the second log's is used only when the first
			// has none.
			if( first.RouteSnapshotData != null )
			{
				result.ApplyRouteSnapshot( first.RouteSnapshotType, first.RouteSnapshotData );
			}
			else if( second.RouteSnapshotData != null )
			{
				result.ApplyRouteSnapshot( second.RouteSnapshotType, second.RouteSnapshotData );
			}

			return result;
		}
		public IEnumerable<EarthPosition> Positions
		{
			get
			{
				for( int i = 0; i < Snapshots.Count; i++ )
					yield return Snapshots[i].Position;
			}
		}
		public FlightLogEventPair BlocksLog
		{
			get
			{
				// Null when no off-blocks/on-blocks pair was found, or when a flight already used
				// block times.
				EnsureAnalysis();
				return blocksLog;
			}
		}
		public FlightLogEventPair EngineLog
		{
			get
			{
				EnsureAnalysis();
				return engineLog;
			}
		}
		/// <summary>
		/// analysisComplete is set only after every step succeeds. If PopulateFlightsFromEvents
		/// throws, the next access starts over with a fresh list. Flights catches that exception,
		/// but BlocksLog and EngineLog let it through.
		/// </summary>
		void EnsureAnalysis()
		{
			if( !analysisComplete )
			{
				flights = new List<FlightLogFlight>();

				PopulateFlightsFromEvents();
				if( flights.Count == 0 )
					PopulateFlightsFromSpeeds();

				TimeSpan engineOnTime = TimeSpan.Zero;
				TimeSpan engineOffTime = TimeSpan.Zero;
				foreach( FlightLogEvent logEvent in Events )
				{
					// Takes the first EngineOn event and then the first EngineOff event after it.
					// TimeSpan.Zero serves as the "not found" marker, so an event at elapsed time
					// zero counts as absent.
					if( logEvent.Type == FlightLogEventType.EngineOn && engineOnTime == TimeSpan.Zero )
						engineOnTime = logEvent.ElapsedTimeSpan;
					else if( logEvent.Type == FlightLogEventType.EngineOff && engineOnTime != TimeSpan.Zero && engineOffTime == TimeSpan.Zero )
						engineOffTime = logEvent.ElapsedTimeSpan;
				}
				// An engine interval is created only when the off time comes strictly after the on
				// time.
				if( engineOnTime != TimeSpan.Zero && engineOffTime != TimeSpan.Zero && engineOffTime > engineOnTime )
					engineLog = new FlightLogEventPair( this, engineOnTime, engineOffTime );

				analysisComplete = true;
			}
		}
		/// <summary>
		/// True only when there is exactly one flight whose start lies within one second of the log
		/// start and whose duration lies within one second of the total logged time. No flights, or
		/// a failed analysis, gives false.
		/// </summary>
		public bool HasOneSimpleFlight
		{
			get
			{
				FlightLogFlight singleFlight = null;
				foreach( FlightLogFlight flight in Flights )
				{
					if( singleFlight == null )
						singleFlight = flight;
					else
						return false;
				}

				if( singleFlight == null )
					return false;

				if( Math.Abs( ( singleFlight.FlightTimes.StartTime - LogStartTime ).TotalSeconds ) < 1 )
					return Math.Abs( ( singleFlight.FlightTimes.ElapsedTime - TotalLoggedTime ).TotalSeconds ) < 1;

				return false;
			}
		}
		public IEnumerable<FlightLogFlight> Flights
		{
			get
			{
				try
				{
					EnsureAnalysis();
				}
				catch
				{
					return new FlightLogFlight[0];
				}
				return flights;
			}
		}
		/// <summary>
		/// Uses 30 knots as the threshold. The flight starts at the first snapshot at or above it,
		/// or at snapshot 0 if none is. It stops one snapshot after the last one at or above it,
		/// skipping NaN speeds, or at the final snapshot. For example, speeds [0,10,35,60,40,5,0]
		/// give start 2 and stop 5.
		/// </summary>
		void PopulateFlightsFromSpeeds()
		{
			if( Snapshots.Count == 0 )
				return;

			int startSnapshot = 0;
			for( int i = 0; i < Snapshots.Count; i++ )
			{
				NewFlightLogSnapshot sn = Snapshots[i];
				if( sn.SpeedKnots >= 30 )
				{
					startSnapshot = i;
					break;
				}
			}

			int stopSnapshot = Snapshots.Count - 1;
			for( int i = Snapshots.Count - 1; i >= 0; i-- )
			{
				NewFlightLogSnapshot sn = Snapshots[i];
				if( float.IsNaN( sn.SpeedKnots ) )
					continue;
				if( sn.SpeedKnots >= 30 )
				{
					if( i >= Snapshots.Count - 1 )
						break;
					stopSnapshot = i + 1;
					break;
				}
			}

			try
			{
				// Any exception while building the flight is swallowed, which leaves the list
				// empty.
				flights.Add( new FlightLogFlight( this, TimeSpan.FromMilliseconds( Snapshots[startSnapshot].ElapsedTime ), TimeSpan.FromMilliseconds( Snapshots[stopSnapshot].ElapsedTime ) ) );
			}
			catch
			{
			}
		}
		/// <summary>
		/// Pairs each TakeOff with the Landing that FindEvent returns for its time. A landing at or
		/// before the take-off's index throws. When the event just before the take-off is OffBlocks
		/// and the one just after the landing is OnBlocks, the flight spans the block times;
		/// otherwise it spans take-off to landing.
		/// </summary>
		void PopulateFlightsFromEvents()
		{
			bool singleFlightWithBlockTimes = false;

			for( int i = 0; i < Events.Count; i++ )
			{
				FlightLogEvent startEvent = Events[i];
				if( startEvent.Type != FlightLogEventType.TakeOff )
					continue;

				int stopEventIndex;
				FlightLogEvent stopEvent = FindEvent( FlightLogEventType.Landing, startEvent.ElapsedTime, out stopEventIndex );
				if( stopEvent != null )
				{
					if( stopEventIndex <= i )
						throw new InvalidOperationException();

					if( i > 0 && stopEventIndex < Events.Count - 1 && Events[i - 1].Type == FlightLogEventType.OffBlocks && Events[stopEventIndex + 1].Type == FlightLogEventType.OnBlocks )
					{
						singleFlightWithBlockTimes = true;
						flights.Add( new FlightLogFlight( this, Events[i - 1].ElapsedTimeSpan, Events[stopEventIndex + 1].ElapsedTimeSpan ) );
						// Jumps past the OnBlocks event; the loop's increment then resumes
						// scanning after it.
						i = stopEventIndex + 1;
					}
					else
					{
						flights.Add( new FlightLogFlight( this, startEvent.ElapsedTimeSpan, stopEvent.ElapsedTimeSpan ) );
						i = stopEventIndex;
					}
				}
				else
				{
					// A take-off with no landing runs to the end of the log, and scanning stops
					// there.
					flights.Add( new FlightLogFlight( this, startEvent.ElapsedTimeSpan, TotalLoggedTime ) );
					break;
				}
			}

			// Block times are collected separately only when no flight used them. The code takes
			// the first OffBlocks event, then the first OnBlocks event after it, again with
			// TimeSpan.Zero as the "not found" marker.
			if( !singleFlightWithBlockTimes )
			{
				TimeSpan offBlocksEvent = TimeSpan.Zero, onBlocksEvent = TimeSpan.Zero;
				for( int i = 0; i < Events.Count; i++ )
				{
					FlightLogEvent logEvent = Events[i];
					if( logEvent.Type == FlightLogEventType.OffBlocks && offBlocksEvent == TimeSpan.Zero )
						offBlocksEvent = logEvent.ElapsedTimeSpan;
					else if( logEvent.Type == FlightLogEventType.OnBlocks && offBlocksEvent != TimeSpan.Zero && onBlocksEvent == TimeSpan.Zero )
						onBlocksEvent = logEvent.ElapsedTimeSpan;
				}
				if( offBlocksEvent != TimeSpan.Zero && onBlocksEvent != TimeSpan.Zero )
					blocksLog = new FlightLogEventPair( this, offBlocksEvent, onBlocksEvent );
			}
		}


		/// <summary>
		/// Linear scan that assumes elapsed times rise through the list. If no snapshot is late
		/// enough it returns the last index, or -1 when the list is empty.
		/// </summary>
		internal int FindSnapshotAtOrAfter( uint elapsedTime )
		{
			for( int i = 0; i < snapshots.Count; i++ )
			{
				if( snapshots[i].ElapsedTime >= elapsedTime )
					return i;
			}

			// We should never get here, but if we do, return the last snapshot.
			return snapshots.Count - 1;
		}
		/// <summary>
		/// Scans backward and falls back to 0 when every snapshot is later than the requested time.
		/// </summary>
		internal int FindSnapshotAtOrBefore( uint elapsedTime )
		{
			for( int i = snapshots.Count - 1; i >= 0; i-- )
			{
				if( snapshots[i].ElapsedTime <= elapsedTime )
					return i;
			}

			// We should never get here, but if we do, return the first snapshot.
			return 0;
		}
		/// <summary>
		/// Matches exact milliseconds only; -1 means no snapshot has that time.
		/// </summary>
		internal int FindSnapshotAt( uint elapsedTime )
		{
			for( int i = 0; i < snapshots.Count; i++ )
			{
				if( snapshots[i].ElapsedTime == elapsedTime )
					return i;
			}

			return -1;
		}

		/// <summary>
		/// Returns the first pair with the earlier snapshot at or before elapsed and the later one
		/// at or after it, plus a linear fraction between them. For example, snapshots at 1000 and
		/// 3000 ms with elapsed 1500 give a fraction of 0.25. Past the last snapshot it returns the
		/// final pair with a fraction of 1. Before the first snapshot it returns false with NaN.
		/// </summary>
		public bool GetSnapshotFromElapsedTime( TimeSpan elapsed, out int snapshot1index, out int snapshot2index, out NewFlightLogSnapshot snapshot1, out NewFlightLogSnapshot snapshot2, out double fraction )
		{
			// Zero elapsed returns the first pair directly, which needs at least two snapshots.
			if( elapsed == TimeSpan.Zero )
			{
				snapshot1index = 0;
				snapshot2index = 1;
				snapshot1 = Snapshots[0];
				snapshot2 = Snapshots[1];
				fraction = 0;
				return true;
			}

			EnsureDistanceCache();

			for( int i = 0; i < Snapshots.Count; i++ )
			{
				if( TimeSpan.FromMilliseconds( Snapshots[i].ElapsedTime ) <= elapsed )
				{
					if( i == Snapshots.Count - 1 || TimeSpan.FromMilliseconds( Snapshots[i + 1].ElapsedTime ) >= elapsed )
					{
						if( i == Snapshots.Count - 1 )
						{
							fraction = 1;

							snapshot1index = i - 1;
							snapshot2index = i;
							snapshot1 = Snapshots[i - 1];
							snapshot2 = Snapshots[i];

							return true;
						}

						snapshot1index = i;
						snapshot2index = i + 1;
						snapshot1 = Snapshots[i];
						snapshot2 = Snapshots[i + 1];

						TimeSpan intervalTime = TimeSpan.FromMilliseconds( snapshot2.ElapsedTime ) - TimeSpan.FromMilliseconds( snapshot1.ElapsedTime );
						fraction = ( ( elapsed.TotalMilliseconds - snapshot1.ElapsedTime ) / intervalTime.TotalMilliseconds );

		

						return true;
					}
				}
			}

			snapshot1index = -1;
			snapshot2index = -1;
			snapshot1 = default( NewFlightLogSnapshot );
			snapshot2 = default( NewFlightLogSnapshot );
			fraction = double.NaN;

			return false;
		}
		/// <summary>
		/// Same search as by time, but over cumulative distances. For example, with cumulative [0,
		/// 2, 5] and distance 3.5, i is 1 and the fraction is (3.5-2)/3 = 0.5. A distance beyond
		/// the total returns the last pair with a fraction of 1.
		/// </summary>
		public bool GetSnapshotFromDistance( double distance, out int snapshot1index, out int snapshot2index, out NewFlightLogSnapshot snapshot1, out NewFlightLogSnapshot snapshot2, out double fraction )
		{
			if( distance == 0 )
			{
				snapshot1index = 0;
				snapshot2index = 1;
				snapshot1 = Snapshots[0];
				snapshot2 = Snapshots[1];
				fraction = 0;
				
				return true;
			}

			EnsureDistanceCache();

			for( int i = 0; i < Snapshots.Count; i++ )
			{
				if( cumulativeDistances[i] <= distance )
				{
					if( i == Snapshots.Count - 1 || cumulativeDistances[i + 1] >= distance )
					{
						if( i == Snapshots.Count - 1 )
						{
							fraction = 1;

							snapshot1index = i - 1;
							snapshot2index = i;
							snapshot1 = Snapshots[i - 1];
							snapshot2 = Snapshots[i];

							return true;
						}

						snapshot1index = i;
						snapshot2index = i + 1;
						snapshot1 = Snapshots[i];
						snapshot2 = Snapshots[i + 1];

						double intervalDistance = ( cumulativeDistances[i + 1] - cumulativeDistances[i] );
						fraction = ( ( distance - cumulativeDistances[i] ) / intervalDistance );

						return true;
					}
				}
			}

			snapshot1index = -1;
			snapshot2index = -1;
			snapshot1 = default( NewFlightLogSnapshot );
			snapshot2 = default( NewFlightLogSnapshot );
			fraction = double.NaN;

			return false;
		}
		/// <summary>
		/// Builds the array only while it is null, so it reflects whatever snapshots existed at
		/// that moment.
		/// </summary>
		void EnsureDistanceCache()
		{
			if( cumulativeDistances == null )
			{
				cumulativeDistances = new double[snapshots.Count];
				double distance = 0;
				for( int i = 1; i < snapshots.Count; i++ )
				{
					distance += GreatCircle.CalculateDistance( snapshots[i - 1].Position, snapshots[i].Position );
					cumulativeDistances[i] = distance;
				}
			}
		}

		public TimeSpan GetElapsedSnapshot( double distance )
		{
			int snapshot1index, snapshot2index;
			NewFlightLogSnapshot snapshot1, snapshot2;
			double fraction;
			if( GetSnapshotFromDistance( distance, out snapshot1index, out snapshot2index, out snapshot1, out snapshot2, out fraction ) )
			{
				// Interpolates the elapsed milliseconds between the pair; an unmatched distance
				// gives TimeSpan.Zero.
				return TimeSpan.FromMilliseconds( ( snapshot2.ElapsedTime - snapshot1.ElapsedTime ) * fraction + snapshot1.ElapsedTime );
			}

			return TimeSpan.Zero;
		}

		public double GetAltitudeSnapshot( double distance )
		{
			int snapshot1index, snapshot2index;
			NewFlightLogSnapshot snapshot1, snapshot2;
			double fraction;
			if( GetSnapshotFromDistance( distance, out snapshot1index, out snapshot2index, out snapshot1, out snapshot2, out fraction ) )
			{
				// NaN is returned when either altitude is NaN or the distance lookup fails.
				if( !float.IsNaN( snapshot2.Altitude ) && !float.IsNaN( snapshot1.Altitude ) )
					return ( snapshot2.Altitude - snapshot1.Altitude ) * fraction + snapshot1.Altitude;
			}

			return double.NaN;
		}

		public double GetSpeedSnapshot( double distance )
		{
			int snapshot1index, snapshot2index;
			NewFlightLogSnapshot snapshot1, snapshot2;
			double fraction;
			if( GetSnapshotFromDistance( distance, out snapshot1index, out snapshot2index, out snapshot1, out snapshot2, out fraction ) )
			{
				// Unlike altitude, NaN speeds are not checked here, so they pass through the
				// arithmetic into the result.
				return ( snapshot2.SpeedKnots - snapshot1.SpeedKnots ) * fraction + snapshot1.SpeedKnots;
			}

			return double.NaN;
		}

		// Create an intermediate snapshot between two given snapshots by interpolating.
		public NewFlightLogSnapshot CreateIntermediateSnapshot( int snapshot1index, int snapshot2index, double fraction, out double cumulativeDistance )
		{
			// Both indices must be valid snapshot indices; the cumulative distance returned
			// through the out parameter is interpolated from the cache with the same fraction.
			NewFlightLogSnapshot snapshot1 = snapshots[snapshot1index];
			NewFlightLogSnapshot snapshot2 = snapshots[snapshot2index];
			EnsureDistanceCache();
			cumulativeDistance = ( cumulativeDistances[snapshot2index] - cumulativeDistances[snapshot1index] ) * fraction + cumulativeDistances[snapshot1index];

			TimeSpan ts = TimeSpan.FromMilliseconds( ( snapshot2.ElapsedTime - snapshot1.ElapsedTime ) * fraction + snapshot1.ElapsedTime );
			// Moves from snapshot1 along the initial great-circle heading toward snapshot2 by the
			// fraction of the leg length, instead of averaging latitude and longitude.
			EarthPosition earthPosition = GreatCircle.CalculatePosition( snapshot1.Position, GreatCircle.CalculateHeading( snapshot1.Position, snapshot2.Position ), GreatCircle.CalculateDistance( snapshot1.Position, snapshot2.Position ) * fraction );
			double altitude = ( snapshot2.Altitude - snapshot1.Altitude ) * fraction + snapshot1.Altitude;
			double speed = ( snapshot2.SpeedKnots - snapshot1.SpeedKnots ) * fraction + snapshot1.SpeedKnots;

			return new NewFlightLogSnapshot { ElapsedTime = (uint) ts.TotalMilliseconds, Position = earthPosition, Altitude = (float) altitude, SpeedKnots = (float) speed };
		}

		/// <summary>
		/// Reports the largest gap between consecutive snapshots through the out parameter, and
		/// returns true if any gap is 30 seconds or more. For example, times 0, 10,000 and 45,000
		/// ms give a largest gap of 35 s and true.
		/// </summary>
		public bool HasGaps( out TimeSpan largestGap )
		{
			bool gapOver30 = false;

			largestGap = TimeSpan.Zero;
			for( int i = 1; i < snapshots.Count; i++ )
			{
				TimeSpan diff = TimeSpan.FromMilliseconds( snapshots[i].ElapsedTime - snapshots[i - 1].ElapsedTime );
				if( diff > largestGap )
					largestGap = diff;
				if( diff.TotalSeconds >= 30 )
					gapOver30 = true;
			}

			return gapOver30;
		}


		internal void ApplyRouteSnapshot( PlannedRouteSnapshotType routeSnapshotType, byte[] routeSnapshotData )
		{
			RouteSnapshotType = routeSnapshotType;
			RouteSnapshotData = routeSnapshotData;
		}

		public string Filename
		{
			get => filename;
			internal set => filename = value;
		}

		public IncompleteFlightLogData IncompleteData
		{
			get => incompleteData;
			internal set => incompleteData = value;
		}

		public bool Simulated
		{
			get => ( Flags & FlightLogFlags.Simulated ) == FlightLogFlags.Simulated;
			set
			{
				if( value )
					Flags |= FlightLogFlags.Simulated;
				else
					Flags &= ~FlightLogFlags.Simulated;
			}
		}

		public static bool DoesFiletitleHaveDateSuffix( string filetitle, out string suffix )
		{
			// Requires a space followed by exactly 12 trailing digits. The suffix returned is the
			// 12 digits without the space, so "Trip 123456789012" yields "123456789012".
			if( filetitle.Length >= 13 && filetitle[filetitle.Length - 13] == ' ' )
			{
				bool containsDateSuffix = true;
				for( int i = filetitle.Length - 12; i < filetitle.Length; i++ )
				{
					if( !char.IsDigit( filetitle, i ) )
						containsDateSuffix = false;
				}

				if( containsDateSuffix )
				{
					suffix = filetitle.Substring( filetitle.Length - 12 );
					return true;
				}
			}

			suffix = null;
			return false;
		}

		public static string TrimFilename( string filenameWithExtension )
		{
			// "Trip 123456789012.flightlog" becomes "Trip", while a title without the suffix only
			// loses its extension.
			string filetitle = Path.GetFileNameWithoutExtension( filenameWithExtension );

			string suffix;
			if( DoesFiletitleHaveDateSuffix( filetitle, out suffix ) )
				filetitle = filetitle.Substring( 0, filetitle.Length - 13 );

			return filetitle;
		}

		public double GetCulumativeDistanceFromSnapshotIndex(int index)
		{
			EnsureDistanceCache();
			// Builds the cache on first use; index must lie within the snapshot range.
			return cumulativeDistances[index];
		}

		public void UpdateAircraftRegistration( string aircraftRegistration )
		{
			AircraftRegistration = aircraftRegistration;
		}

	}
}
