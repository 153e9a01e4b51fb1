/*
 * Finds a path along the airways that share one designator, from a joining position to a leaving
 * position, and appends that path to a leg list as rhumb-line legs. The constructor flattens each
 * airway's sections into index-aligned segment and position lists, and every later search reads
 * these lists. AppendAirwaysRoute tries in turn each airway that contains the joining position.
 * The two RouteAlongAirways overloads then walk waypoint by waypoint in both directions and hop to
 * another airway at an airway's end, in a depth-first search that backtracks through shared stacks
 * of airways and waypoints. On success CommitAirwaysRoute drops unnamed straight-through waypoints
 * and adds the legs.
 */
using System;
using System.Collections.Generic;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.Aviation.Managers;
using Garvelix.Aviation.Loaders;
using AirwayRawSegment = Garvelix.Aviation.Loaders.AirwayRawSegment;

namespace Garvelix.PelroZo.Planning
{
	class AirwaysRoutingUtilities
	{
		AirwayManager airwayManager;
		WaypointManager waypointManager;
		string airwayDesignator;
		List<Airway> airways;

		/// <summary>
		/// For each airway, the N+1 waypoint positions of its N segments: position i is the start
		/// of segment i and position i+1 is its finish, so indices in both maps line up.
		/// </summary>
		Dictionary<Airway, List<EarthPosition>> airwayPositions;
		Dictionary<Airway, List<AirwayRawSegment>> airwaySegments;

		public AirwaysRoutingUtilities(AirwayManager airwayManager, WaypointManager waypointManager, string airwayDesignator)
		{
			this.airwayManager = airwayManager;
			this.waypointManager = waypointManager;
			this.airwayDesignator = airwayDesignator;

			airways = new List<Airway>(airwayManager.FindAirways(airwayDesignator));
			airwayPositions = new Dictionary<Airway, List<EarthPosition>>();
			airwaySegments = new Dictionary<Airway, List<AirwayRawSegment>>();
			foreach (Airway airway in airways)
			{
				List<AirwayRawSegment> segments = new List<AirwayRawSegment>();
				foreach (AirwaySection section in airway.Sections)
				{
					// Each pair of consecutive geometry points becomes one segment carrying its
					// section's limits and attributes, so a section with k points gives k-1
					// segments.
					for (int a = 0; a < section.Geometry.Points.Length - 1; ++a)
					{
						AirwayRawSegment segment = new AirwayRawSegment(airway.Identifier,
							section.Geometry.Points[a],
							section.MinimumLevel,
							section.MaximumLevel,
							section.LeftWidthByte,
							section.Flags,
							section.Type,
							section.Direction);
						segment.FinishPosition = section.Geometry.Points[a + 1];
						segments.Add(segment);
					}
				}
				airwaySegments[airway] = segments;

				// Built from every segment start plus the last finish, giving segments.Count + 1
				// entries; segments from different sections are simply concatenated.
				List<EarthPosition> positions = new List<EarthPosition>(segments.Count + 1);
				for (int a = 0; a < segments.Count; ++a)
				{
					positions.Add(segments[a].StartPosition);
				}
				positions.Add(segments[segments.Count - 1].FinishPosition);
				airwayPositions[airway] = positions;
			}
		}

		/// <summary>
		/// Calculates a route through the waypoints of one designated airway, between two given positions. This method
		/// updates the legs contained in the provided legs collection.
		/// </summary>
		/// <param name="legs">Existing leg collection.</param>
		/// <param name="joiningPosition">Position of turningpoint where airway overfly is to commence.</param>
		/// <param name="leavingPosition">Position of turningpoint where airway overfly is to cease.</param>
		/// <param name="verticalPosition">Vertical position to use for new legs.</param>
		/// <param name="minimumAltitude">Minimum en-route altitude along selected airway(s).</param>
		public AirwaysRoutingResult AppendAirwaysRoute(List<RhumbLineLeg> legs, EarthPosition joiningPosition, EarthPosition leavingPosition, VerticalPosition verticalPosition, out int minimumAltitude)
		{
			// Stays 0 on every failure path; on success it holds the largest rounded minimum
			// altitude gathered along the route that was found.
			minimumAltitude = 0;

			// Airways already tried as the first airway of the route; each pass picks a fresh one,
			// so the loop runs at most once per airway.
			Stack<Airway> usedAirways = new Stack<Airway>();
			bool hasEncounteredPositiveAttempt = false;

			while (usedAirways.Count != airways.Count)
			{
				int joinPositionIndex;
				Airway joiningAirway = FindJoiningAirway(usedAirways, joiningPosition, out joinPositionIndex);
				if (joiningAirway == null)
				{
					// No airway has contained the joining position at all; this is reported apart
					// from the case where joining worked but no chain of airways reached the
					// leaving position.
					if (!hasEncounteredPositiveAttempt)
					{
						return AirwaysRoutingResult.FailedToJoin;
					}
					return AirwaysRoutingResult.FailedToLeave;
				}

				hasEncounteredPositiveAttempt = true;
				usedAirways.Push(joiningAirway);

				// Fresh stacks for each attempt; the recursive search pushes and pops the current
				// airway chain and the waypoints walked so far on these.
				Stack<Airway> usedAirwayContents = new Stack<Airway>();
				Stack<EarthPosition> usedWaypoints = new Stack<EarthPosition>();

				AirwaysRoutingResult result = RouteAlongAirways(legs, usedAirwayContents, usedWaypoints, joiningAirway, joinPositionIndex, leavingPosition, verticalPosition, out minimumAltitude);

				if (result == AirwaysRoutingResult.Success)
				{
					return result;
				}
			}

			if (hasEncounteredPositiveAttempt)
			{
				return AirwaysRoutingResult.FailedToLeave;
			}

			return AirwaysRoutingResult.FailedToJoin;
		}

		/// <summary>
		/// Routes along one airway from the waypoint at joiningIndex, first forward towards the
		/// last position, then backward towards the first, seeding minimumAltitude with the segment
		/// next to the join point in that direction. Both walks start at the neighbour of the join
		/// point. If neither walk succeeds, the airway and the join waypoint are popped so the
		/// caller's stacks are as they were, and FailedToLeave is returned with minimumAltitude 0.
		/// </summary>
		AirwaysRoutingResult RouteAlongAirways(List<RhumbLineLeg> legs, Stack<Airway> usedAirways, Stack<EarthPosition> usedWaypoints, Airway joiningAirway, int joiningIndex, EarthPosition leavingPosition, VerticalPosition verticalPosition, out int minimumAltitude)
		{
			usedAirways.Push(joiningAirway);

			List<EarthPosition> positions = this.airwayPositions[joiningAirway];
			List<AirwayRawSegment> segments = this.airwaySegments[joiningAirway];

			usedWaypoints.Push(positions[joiningIndex]);

			if (joiningIndex < positions.Count - 1)
			{
				minimumAltitude = GetMinimumEnrouteAltitude(segments[joiningIndex]);

				AirwaysRoutingResult result = RouteAlongAirways(legs, usedAirways, usedWaypoints, positions, segments,
					joiningIndex + 1, positions.Count - 1, leavingPosition, verticalPosition, ref minimumAltitude);
				if (result == AirwaysRoutingResult.Success)
				{
					return result;
				}
			}

			if (joiningIndex > 0)
			{
				minimumAltitude = GetMinimumEnrouteAltitude(segments[joiningIndex - 1]);

				AirwaysRoutingResult result = RouteAlongAirways(legs, usedAirways, usedWaypoints, positions, segments,
					joiningIndex - 1, 0, leavingPosition, verticalPosition, ref minimumAltitude);
				if (result == AirwaysRoutingResult.Success)
				{
					return result;
				}
			}

			usedWaypoints.Pop();
			usedAirways.Pop();

			minimumAltitude = 0;
			return AirwaysRoutingResult.FailedToLeave;
		}

		/// <summary>
		/// Walks positions from startIndex to finishIndex one step at a time, in whichever
		/// direction that implies. A position matching the leaving position commits the waypoints
		/// pushed so far. Otherwise, at finishIndex the search tries to continue on another airway;
		/// at any other index the position is pushed and its segment's minimum altitude is folded
		/// in.
		/// </summary>
		AirwaysRoutingResult RouteAlongAirways(List<RhumbLineLeg> legs, Stack<Airway> usedAirways, Stack<EarthPosition> usedWaypoints, List<EarthPosition> positions, List<AirwayRawSegment> segments, int startIndex, int finishIndex, EarthPosition leavingPosition, VerticalPosition verticalPosition, ref int minimumAltitude)
		{
			// Stack depth at entry, so a failed walk can pop exactly the waypoints it pushed and
			// leave the caller's entries intact.
			int pushCount = usedWaypoints.Count;

			int index = startIndex;
			while (true)
			{
				EarthPosition position = positions[index];

				const double computePositionMatchDistanceTolerance = 0.055; // nm

				// A match is an equal position or one within 0.055 nm by great-circle distance;
				// the matched position is not pushed, because the leaving position itself ends the
				// committed list.
				if (position == leavingPosition || GreatCircle.CalculateDistance(position, leavingPosition) <= computePositionMatchDistanceTolerance)
				{
					CommitAirwaysRoute(legs, usedWaypoints, leavingPosition, verticalPosition);
					return AirwaysRoutingResult.Success;
				}

				// usedAirways holds the whole chain from the start, so no airway already on it is
				// joined again, which limits the recursion depth to the number of airways.
				if (index == finishIndex)
				{
					int joiningIndex;
					Airway joiningAirway = FindJoiningAirway(usedAirways, position, out joiningIndex);

					if (joiningAirway != null)
					{
						int altitude;
						if (RouteAlongAirways(legs, usedAirways, usedWaypoints, joiningAirway, joiningIndex, leavingPosition, verticalPosition, out altitude) == AirwaysRoutingResult.Success)
						{
							// The joined airway's altitude comes back separately and is merged
							// here, so the result is the highest over the whole chain.
							minimumAltitude = Math.Max(minimumAltitude, altitude);
							return AirwaysRoutingResult.Success;
						}
					}

					while (usedWaypoints.Count > pushCount)
					{
						usedWaypoints.Pop();
					}

					return AirwaysRoutingResult.FailedToLeave;
				}
				else
				{
					usedWaypoints.Push(positions[index]);

					AirwayRawSegment segment = null;
					// In either direction this selects the segment just travelled to reach index:
					// segments[index - 1] going forward, segments[index] going backward. On the
					// first step this is the segment the caller already counted, and Math.Max
					// leaves the value unchanged.
					if (startIndex < finishIndex)
					{
						segment = index > 0 ? segments[index - 1] : null;
					}
					else
					{
						segment = segments[index];
					}
					if (segment != null)
					{
						minimumAltitude = Math.Max(minimumAltitude, GetMinimumEnrouteAltitude(segment));
					}
				}

				index = startIndex < finishIndex ? index + 1 : index - 1;
			}
		}

		/// <summary>
		/// Rounds up to the next whole thousand: 2300 gives 3000, while 3000 stays 3000.
		/// </summary>
		private static int GetMinimumEnrouteAltitude(AirwayRawSegment segment)
		{
			return (int)Math.Ceiling(segment.MinimumAltitude.GetAltitude(0) / 1000.0) * 1000;
		}

		void CommitAirwaysRoute(List<RhumbLineLeg> legs, Stack<EarthPosition> usedWaypoints, EarthPosition leavingPosition, VerticalPosition verticalPosition)
		{
			// Stack.ToArray lists the top entry first, so reversing restores the walked order from
			// the first join point before the leaving position is appended; the list always has at
			// least two entries.
			List <EarthPosition> positions = new List<EarthPosition>(usedWaypoints.ToArray());
			positions.Reverse();
			positions.Add(leavingPosition);

			// See if there are any unnecessary positions along airway that can be removed. If the heading
			// doesn't change at a waypoint, and if the waypoint is unnamed, then don't add it as a turning point.

			double legToNextHeading = GreatCircle.CalculateHeading(positions[0], positions[1]);

			for (int a = 1; a < positions.Count - 1; ++a)
			{
				double nextLegFromHereHeading = GreatCircle.CalculateHeading(positions[a], positions[a + 1]);

				// A heading change under 1 degree, such as legs at 90.2 and 90.7, counts as
				// straight, and the point is dropped only if no waypoint resolves there. After
				// RemoveAt, --a makes the loop revisit the index that now holds the following
				// point.
				if (Math.Abs(legToNextHeading - nextLegFromHereHeading) < 1)
				{
					// We have not changed heading at this waypoint.
					if (waypointManager.ResolveOrFindCloseWaypoint(positions[a]) == null)
					{
						// This waypoint is redundant along this leg. Remove it.
						positions.RemoveAt(a);
						--a;
					}
				}

				legToNextHeading = nextLegFromHereHeading;
			}

			// Starting at 1 leaves out the first join point; each remaining point, ending with the
			// leaving position, becomes a leg with the given vertical position.
			for (int a = 1; a < positions.Count; ++a)
			{
				legs.Add(new RhumbLineLeg(new Turningpoint(positions[a], ResolvedWaypointType.Position), verticalPosition));
			}
		}

		/// <summary>
		/// Finds an airway whose waypoints contain the given position. If not found, returns null.
		/// </summary>
		/// <param name="usedAirways">Airways that have been tried already and should not be returned again, or null if you don't mind which one is returned.</param>
		Airway FindJoiningAirway(Stack<Airway> usedAirways, EarthPosition joiningPosition, out int joiningPositionIndex)
		{
			joiningPositionIndex = -1;

			foreach (Airway airway in airways)
			{
				if (usedAirways != null && usedAirways.Contains(airway))
				{
					continue;
				}

				joiningPositionIndex = FindPositionIndex(airwayPositions[airway], joiningPosition);

				if (joiningPositionIndex != -1)
				{
					return airway;
				}
			}

			return null;
		}

		/// <summary>
		/// Exact equality is searched across the whole list before the 0.055 nm tolerance pass, so
		/// an exact match at index 5 beats a near match at index 2.
		/// </summary>
		private static int FindPositionIndex(List<EarthPosition> positionList, EarthPosition joiningPosition)
		{
			for (int a = 0; a < positionList.Count; ++a)
			{
				if (positionList[a] == joiningPosition)
				{
					return a;
				}
			}

			const double computePositionMatchDistanceTolerance = 0.055; // nm

			for (int a = 0; a < positionList.Count; ++a)
			{
				if (GreatCircle.CalculateDistance(positionList[a], joiningPosition) <= computePositionMatchDistanceTolerance)
				{
					return a;
				}
			}

			return -1;
		}


		/// <summary>
		/// True when some segment endpoint is within 0.1 of from and some endpoint, possibly a
		/// different one, is within 0.1 of to; order and direction are not checked, and no sections
		/// gives false.
		/// </summary>
		public static bool ArePositionsOnAirwaySegmentGroup(IEnumerable<AirwaySection> sections, EarthPosition from, EarthPosition to)
		{
			bool fromFound = false;
			bool toFound = false;
			foreach (AirwaySection section in sections)
			{
				for (int a = 0; a < section.Geometry.Points.Length - 1; ++a)
				{
					EarthPosition start = section.Geometry.Points[a];
					EarthPosition finish = section.Geometry.Points[a + 1];
					
					if (GeometryUtilities.ArePositionsClose(start, from, 0.1) || GeometryUtilities.ArePositionsClose(finish, from, 0.1))
					{
						fromFound = true;
					}
					if (GeometryUtilities.ArePositionsClose(start, to, 0.1) || GeometryUtilities.ArePositionsClose(finish, to, 0.1))
					{
						toFound = true;
					}
				}
			}

			return fromFound && toFound;
		}
	}
}
