/*
 * Turns free-text airspace descriptions into area geometries and can pair each one with vertical
 * limits. Each coordinate group found by ScrapingUtilities is converted point by point. The text
 * between two coordinates decides whether that edge is a straight line, an arc, or a stretch that
 * follows the nearest FIR boundary from the supplied airspaces. Boundary following projects both
 * end points onto a FIR polygon and walks its vertices in the clearly shorter direction. Problems
 * are collected in the shared ScrapingParameters, and both public entry points stop at the first
 * conversion that leaves a warning.
 */
using System;
using System.Collections.Generic;
using Garvelix.Aviation;
using Garvelix.Mapping;
using System.Text.RegularExpressions;

namespace Garvelix.PelroZo.Scraping
{
	internal static class GeometryScraping
	{
		/// <summary>
		/// Requires at least one coordinate match. All groups share one ScrapingParameters, so a
		/// warning from any conversion ends the loop, and the method returns null with that warning
		/// text. On success, warnings is null. More than one group is rejected unless
		/// allowMultiPolygons is set.
		/// </summary>
		public static Geometry[] GetNotamGeometriesFromText(string text, CoordinateScrapingMatch[] coordinateMatches, IEnumerable<AirspaceEntity> airspaces, bool allowMultiPolygons, out string warnings)
		{
			bool allowOpenPolygons = false;
			// Open polygons are allowed only when the six characters ending one before the first
			// coordinate read WITHIN, ignoring case. For "AREA WITHIN 5130N..." the coordinate is
			// at index 12, and Substring(5, 6) is "WITHIN". The Index > 10 guard keeps the
			// substring start non-negative.
			if(coordinateMatches[0].Index > 10 && StringComparer.InvariantCultureIgnoreCase.Compare(text.Substring(coordinateMatches[0].Index - 7, 6), "WITHIN") == 0)
				allowOpenPolygons = true;

			// Warnings about open polygons are turned off here, because any warning left in p
			// makes this method return null below.
			ScrapingParameters p = new ScrapingParameters() { AllowOpenPolygons = allowOpenPolygons, WarnAboutOpenPolygons = false };
			CoordinateGroup[] polygonGroups = ScrapingUtilities.GetCoordinateGroupsFromMatches(text, coordinateMatches, p);
			// Warnings raised while grouping, or finding no group at all, end the method with
			// null.
			if(p.HasWarnings || polygonGroups.Length == 0)
			{
				warnings = p.Warnings;
				return null;
			}
			else if(polygonGroups.Length > 1 && !allowMultiPolygons)
			{
				warnings = "Too many polygons detected.";
				return null;
			}
			else
			{
				Geometry[] geometries = new Geometry[polygonGroups.Length];
				for(int i = 0; i < geometries.Length; ++i)
				{
					// ConvertCoordinateGroupToGeometry returns null only after adding a warning,
					// so checking HasWarnings also covers a null result. A self-intersection
					// warning aborts here too, even though a geometry was returned.
					geometries[i] = ConvertCoordinateGroupToGeometry(text, polygonGroups[i], airspaces, p);
					if(p.HasWarnings)
					{
						warnings = p.Warnings;
						return null;
					}
				}
				warnings = null;
				return geometries;
			}
		}

		/// <summary>
		/// Returns an empty array on every failure and leaves the reason in p. Each polygon group
		/// must be matched by exactly one vertical limit pair from GetVerticalGeometriesFromText,
		/// in the same order of appearance.
		/// </summary>
		public static GeometryVerticalPair[] GetGeometriesFromText(string text, IEnumerable<AirspaceEntity> airspaces, ScrapingParameters p)
		{
			// find polygons
			CoordinateGroup[] polygonGroups = ScrapingUtilities.GetCoordinateGroupsFromText(text, p);
			if(polygonGroups.Length == 0)
				return new GeometryVerticalPair[0];

			// find vertical limits
			VerticalGeometryMatch[] verticalGeometryMatches = GetVerticalGeometriesFromText(text);
			if(verticalGeometryMatches.Length != polygonGroups.Length)
			{
				p.AddWarning("Vertical limit count differs from polygon count.");
				return new GeometryVerticalPair[0];
			}

			// The i-th vertical limit must start between the end of the previous group (or the
			// text start) and the start of the next group (or the text end). With groups at
			// [10,40) and [60,90), the first limit may sit at 0..60 and the second at 40..text
			// end.
			for(int i = 0; i < polygonGroups.Length; ++i)
			{
				int start = (i == 0 ? 0 : (polygonGroups[i - 1].Start + polygonGroups[i - 1].Length));
				int end = (i < polygonGroups.Length - 1 ? polygonGroups[i + 1].Start : text.Length);
				if(verticalGeometryMatches[i].Index < start || verticalGeometryMatches[i].Index > end)
				{
					p.AddWarning("Vertical limits are separated from polygons.");
					return new GeometryVerticalPair[0];
				}
			}

			// convert to geometry
			AreaGeometry[] polygons = new AreaGeometry[polygonGroups.Length];
			for(int i = 0; i < polygons.Length; ++i)
			{
				// A warning already in p, including one left by the grouping step, also makes this
				// return empty.
				polygons[i] = ConvertCoordinateGroupToGeometry(text, polygonGroups[i], airspaces, p);
				if(polygons[i] == null || p.HasWarnings)
					return new GeometryVerticalPair[0];
			}

			// merge into geometry+vertical
			List<GeometryVerticalPair> geometryVerticalPairs = new List<GeometryVerticalPair>();
			{
				// Pairs are formed by index, which relies on the order and placement checks above.
				for(int i = 0; i < polygonGroups.Length; ++i)
				{
					AreaGeometry polygon = polygons[i];

					geometryVerticalPairs.Add(new GeometryVerticalPair(polygon, verticalGeometryMatches[i].VerticalGeometry));
				}
			}
			return geometryVerticalPairs.ToArray();
		}

		/// <summary>
		/// Finds the any of the strings within 'text'.
		/// </summary>
		static int IndexOfAny(string text, string[] any, StringComparison comparison)
		{
			// Int32.MaxValue marks that nothing was found. The earliest hit among all needles
			// wins, so CIRCLE at 30 and CLOCKWISE at 12 gives 12.
			int minIndex = Int32.MaxValue;
			foreach(string a in any)
			{
				int index = text.IndexOf(a, comparison);
				if(index != -1 && index < minIndex)
					minIndex = index;
			}
			return minIndex == Int32.MaxValue ? -1 : minIndex;
		}

		/// <returns><c>true</c> if successful.</returns>
		static bool CheckForUKGeometry(ref string text, ref CoordinateGroup coordinateGroup)
		{
			// Only the text between the group start and its first coordinate is searched for a
			// circle keyword. Without one, the group is left untouched and true is returned.
			// Otherwise, the text GetTextBefore returns for coordinate 1 must be exactly BETWEEN.
			// Any exception, such as an out-of-range Substring, becomes false.
			try
			{
				string textBeforeCoordinates = text.Substring(
					coordinateGroup.Start, coordinateGroup.CoordinateMatches[0].Index - coordinateGroup.Start);
				int circleIndex = IndexOfAny(
					textBeforeCoordinates,
					new string[] { "CIRCLE", "CLOCKWISE", "ANTICLOCKWISE", "ANTI-CLOCKWISE" },
					StringComparison.InvariantCultureIgnoreCase);
				if(circleIndex == -1)
					return true;
				// circleIndex becomes an absolute position in text for the splice below. A keyword
				// before position 20, or fewer than three coordinates, rejects the group.
				circleIndex += coordinateGroup.Start;
				if(circleIndex < 20 || coordinateGroup.CoordinateMatches.Length < 3)
					return false;
				List<CoordinateScrapingMatch> coordinateMatches = new List<CoordinateScrapingMatch>(coordinateGroup.CoordinateMatches);

				string textBeforeFirstCoordinate = coordinateGroup.GetTextBefore(text, 1).Trim();
				if(StringComparer.InvariantCultureIgnoreCase.Compare(textBeforeFirstCoordinate, "BETWEEN") != 0)
					return false;

				// Get second coordinate
				string secondCoordinate = text.Substring(coordinateGroup.CoordinateMatches[1].Index, coordinateGroup.CoordinateMatches[1].Length);

				// Insert second coordinate at the CIRCLE index
				text = text.Substring(0, circleIndex - secondCoordinate.Length - 2) + " " + secondCoordinate + " " + text.Substring(circleIndex);

				// Fix up coordinate array
				coordinateMatches.Insert(0, coordinateMatches[1]);
				// By this point a copy of the second coordinate has replaced the length+2
				// characters just before the keyword with space, coordinate, space. Text therefore
				// keeps its length, and later match indices stay valid. The list goes from
				// [A,B,C,D] to [B,A,C,D]: Insert gives [B,A,B,C,D], and RemoveAt(2) drops the old
				// B.
				coordinateMatches.RemoveAt(2);
				CoordinateScrapingMatch temp = coordinateMatches[0];
				// The moved entry now points at the copy, which starts one character after the
				// splice start, at circleIndex minus the coordinate length minus 1.
				temp.Index = circleIndex - secondCoordinate.Length - 1;
				coordinateMatches[0] = temp;

				// Fix up closing arc
				if(coordinateMatches[coordinateMatches.Count - 1].Position == coordinateMatches[1].Position)
				{
					// If the ring closed on A, the old first point, its last entry becomes a
					// zero-length match at B's position with the same index. The ring then closes
					// on the new first point.
					coordinateMatches[coordinateMatches.Count - 1] = new CoordinateScrapingMatch(coordinateMatches[0].Position, coordinateMatches[coordinateMatches.Count - 1].Index, 0);
				}

				// Because text and coordinateGroup are ref parameters, the caller continues with
				// the rewritten text and the reordered matches.
				coordinateGroup.CoordinateMatches = coordinateMatches.ToArray();
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Matching ignores case. "ARC " needs its trailing space, and CLOCKWISE also matches
		/// inside ANTICLOCKWISE.
		/// </summary>
		static bool TextMentionsArc(string text)
		{
			return text.IndexOf("ANTICLOCKWISE", StringComparison.InvariantCultureIgnoreCase) != -1 ||
				text.IndexOf("CLOCKWISE", StringComparison.InvariantCultureIgnoreCase) != -1 ||
				text.IndexOf("ARC ", StringComparison.InvariantCultureIgnoreCase) != -1;
		}

		/// <summary>
		/// Matching ignores case and includes the French word Frontière.
		/// ConvertCoordinateGroupToGeometry checks this before arc wording, so a gap mentioning
		/// both is treated as a boundary.
		/// </summary>
		static bool TextMentionsBorder(string text)
		{
			return text.IndexOf("STATE BOUNDARY", StringComparison.InvariantCultureIgnoreCase) != -1 ||
				text.IndexOf("BORDER", StringComparison.InvariantCultureIgnoreCase) != -1 ||
				text.IndexOf("STATE BDRY", StringComparison.InvariantCultureIgnoreCase) != -1 ||
				text.IndexOf("Frontière", StringComparison.InvariantCultureIgnoreCase) != -1 ||
				text.IndexOf("FIR BDRY", StringComparison.InvariantCultureIgnoreCase) != -1 ||
				text.IndexOf("TERRITORY DIVIDING", StringComparison.InvariantCultureIgnoreCase) != -1;
		}

		/// <summary>
		/// Walks consecutive coordinate pairs and classifies each gap by its text, in this
		/// priority: boundary wording, arc wording, FOLLOW/ALONG/COAST, otherwise a straight edge.
		/// Returns null only after adding a warning: rejected special formatting, an unfinished
		/// arc, or a dateline crossing. Other problems only add warnings and still return a
		/// geometry.
		/// </summary>
		public static AreaGeometry ConvertCoordinateGroupToGeometry(string text, CoordinateGroup coordinateGroup, IEnumerable<AirspaceEntity> airspaces, ScrapingParameters p)
		{
			List<ComplexGeometryStep> positions = new List<ComplexGeometryStep>();

			// Some specific formatting used in the UK
			// Perform a pass that makes dirty, dirty hacks to handle this nonsense.
			if(!CheckForUKGeometry(ref text, ref coordinateGroup))
			{
				p.AddWarning("UK-specific formatting of geometry detected, aborting.");
				return null;
			}

			// Add first point
			positions.Add(new ComplexGeometryStep(coordinateGroup.CoordinateMatches[0].Position));

			// Set once any arc is added. It decides between ComplexGeometry and a plain
			// PolygonGeometry.
			bool complex = false;
			for(int i = 1; i < coordinateGroup.CoordinateMatches.Length; ++i)
			{
				CoordinateScrapingMatch nextMatch = coordinateGroup.CoordinateMatches[i];
				// The gap text runs from the end of the previous match to the start of this one.
				int intermediateTextStart = (coordinateGroup.CoordinateMatches[i - 1].Index + coordinateGroup.CoordinateMatches[i - 1].Length);
				string intermediateText = text.Substring(intermediateTextStart, coordinateGroup.CoordinateMatches[i].Index - intermediateTextStart);
				if(TextMentionsBorder(intermediateText))
				{
					// find closest FIR polygon
					EarthPosition currentStart = positions[positions.Count - 1].FinishPosition;
					// lastPosition tracks the last point added, so boundary vertices repeating it
					// are skipped. The finish coordinate is added only if the boundary path did
					// not already end on it.
					EarthPosition lastPosition = currentStart;
					EarthPosition currentFinish = nextMatch.Position;
					// Null when no nearby FIR polygon could be followed. The edge then becomes a
					// straight line to the next coordinate, with a warning.
					EarthPosition[] intermediatePositions = FollowStateBoundary(airspaces, currentStart, currentFinish, p);
					if(intermediatePositions != null)
					{
						foreach(EarthPosition pos in intermediatePositions)
						{
							if(pos != lastPosition)
							{
								positions.Add(new ComplexGeometryStep(pos));
								lastPosition = pos;
							}
						}
					}
					else
					{
						p.AddWarning("Failed to follow boundary.");
					}
					if(currentFinish != lastPosition)
						positions.Add(new ComplexGeometryStep(currentFinish));
				}
				else if(TextMentionsArc(intermediateText))
				{
					// Appends the text after this coordinate, up to the following one, so radius
					// and direction wording placed after it is also seen.
					if(i < coordinateGroup.CoordinateMatches.Length - 1)
					{
						int nextIntermediateTextStart = (coordinateGroup.CoordinateMatches[i].Index + coordinateGroup.CoordinateMatches[i].Length);
						intermediateText = intermediateText + " " + text.Substring(nextIntermediateTextStart, coordinateGroup.CoordinateMatches[i + 1].Index - nextIntermediateTextStart);
					}
					// Clockwise is the default. COUNTER or ANTI anywhere in the combined text
					// makes the arc anticlockwise.
					bool clockwise = intermediateText.IndexOf("COUNTER", StringComparison.InvariantCultureIgnoreCase) == -1 &&
						intermediateText.IndexOf("ANTI", StringComparison.InvariantCultureIgnoreCase) == -1;

					double overriddenRadius = Double.NaN;
					// The text from RADIUS onward is tried first. If that yields NaN, the whole
					// combined text is tried.
					int radiusIndex = intermediateText.IndexOf("RADIUS", StringComparison.InvariantCultureIgnoreCase);
					if(radiusIndex != -1)
						overriddenRadius = ScrapingUtilities.ScrapeDistance(intermediateText.Substring(radiusIndex));
					if(Double.IsNaN(overriddenRadius))
						overriddenRadius = ScrapingUtilities.ScrapeDistance(intermediateText);
					if(Double.IsNaN(overriddenRadius))
					{
						// This usually happens when an arc is defined in the text, but no radius is given.
						// Assume that we can just use a straight line from the previous point to this one.
						positions.Add(new ComplexGeometryStep(nextMatch.Position));
					}
					else
					{
						// We've got an arc; make sure the radius given is about equal to the length of one path
						EarthPosition lastPos = positions[positions.Count - 1].Point;
						// The radius is checked against the distance from the last point (or,
						// after an arc, its ToPoint) to this coordinate. A difference of 1.0 or
						// more in CalculateDistance units only warns.
						ComplexGeometryArcStep arcStep = positions[positions.Count - 1] as ComplexGeometryArcStep;
						if(arcStep != null)
							lastPos = arcStep.ToPoint;
						double calculatedRadius = GreatCircle.CalculateDistance(lastPos, nextMatch.Position);
						if(Math.Abs(calculatedRadius - overriddenRadius) >= 1.0)
							p.AddWarning("Actual radius of " + FormattingOptions.Default.FormatDistance(calculatedRadius) + " differs too much from that given (" + FormattingOptions.Default.FormatDistance(overriddenRadius) + ").");

						// Figure out the start and finish points of the arc
						EarthPosition arcStart = nextMatch.Position;
						// The next coordinate is taken as the arc's finish. If it equals where the
						// previous step ended, one more is taken. Running past the last coordinate
						// at either step aborts with null. For P0, C, P0, P1 after P0, the finish
						// becomes P1.
						++i;
						if(!(i < coordinateGroup.CoordinateMatches.Length))
						{
							p.AddWarning("Arc started but not finished.");
							return null;
						}
						EarthPosition arcFinish = coordinateGroup.CoordinateMatches[i].Position;
						if(arcFinish == positions[positions.Count - 1].FinishPosition)
						{
							++i;
							if(!(i < coordinateGroup.CoordinateMatches.Length))
							{
								p.AddWarning("Arc started but not finished.");
								return null;
							}
							arcFinish = coordinateGroup.CoordinateMatches[i].Position;
						}

						// We definitely have a complex geometry - add it
						positions.Add(new ComplexGeometryArcStep(arcStart, overriddenRadius, arcFinish, clockwise));
						complex = true;
					}
				}
				else if(intermediateText.IndexOf("FOLLOW", StringComparison.InvariantCultureIgnoreCase) != -1 ||
					intermediateText.IndexOf("ALONG", StringComparison.InvariantCultureIgnoreCase) != -1 ||
					intermediateText.IndexOf("COAST", StringComparison.InvariantCultureIgnoreCase) != -1)
				{
					// Only FOLLOWING POINTS passes silently. Any other feature to follow becomes a
					// straight edge with a warning.
					if(intermediateText.IndexOf("FOLLOWING POINTS", StringComparison.InvariantCultureIgnoreCase) == -1)
						p.AddWarning("Failed to follow unknown feature to " + nextMatch.Position.ToPlainString());
					positions.Add(new ComplexGeometryStep(nextMatch.Position));
				}
				else
				{
					positions.Add(new ComplexGeometryStep(nextMatch.Position));
				}
			}

			AreaGeometry geometry;
			if(complex)
				geometry = new ComplexGeometry(positions.ToArray());
			else
			{
				// Without arcs, only each step's Point is kept. Boundary vertices are plain steps,
				// so they become polygon vertices.
				EarthPosition[] p2 = new EarthPosition[positions.Count];
				for(int i = 0; i < p2.Length; ++i)
					p2[i] = positions[i].Point;
				geometry = new PolygonGeometry(p2);
			}

			// A dateline crossing is rejected with null. Self-intersection below only warns and
			// still returns the geometry.
			if(geometry.CrossesDateline)
			{
				p.AddWarning("Crossing the dateline is not supported.");
				return null;
			}

			if(GeometryUtilities.DoesSelfIntersect(geometry))
				p.AddWarning("Resulting geometry is self-intersecting.");

			return geometry;
		}

		/// <summary>
		/// Returns an empty array when both ends coincide, and null when no FIR near from can be
		/// followed. Among the FIR polygons that succeed, the path with the fewest points wins
		/// rather than the shortest distance, and ties keep the first one found.
		/// </summary>
		private static EarthPosition[] FollowStateBoundary(IEnumerable<AirspaceEntity> airspaces, EarthPosition from, EarthPosition to, ScrapingParameters p)
		{
			if(from == to)
				return new EarthPosition[0];

			EarthPosition[] bestPositions = null;
			double bestLength = Double.MaxValue;
			foreach(AreaGeometry firGeometry in FindCloseFirGeometries(airspaces, from, 1.0))
			{
				// try to follow the border in this FIR geometry
				// Diverging lines may reside within the same FIR, thereby causing us to zoom down an unrelated path.
				EarthPosition[] currentPositions;
				if(FollowPolygon(firGeometry.GetPointsUnfiltered(), from, to, 1.0, p, out currentPositions))
				{
					double currentLength = (double)currentPositions.Length;
					if(currentLength < bestLength)
					{
						bestPositions = currentPositions;
						bestLength = currentLength;
					}
				}
			}

			return bestPositions;
		}

		/// <summary>
		/// Projects from and to onto the polygon, and both must lie within threshold, otherwise it
		/// returns false with null. The path starts at the start projection if there is one, runs
		/// through polygon vertices, and ends at the finish projection if there is one.
		/// </summary>
		private static bool FollowPolygon(EarthPosition[] polygon, EarthPosition from, EarthPosition to, double threshold, ScrapingParameters p, out EarthPosition[] intermediatePositions)
		{
			if(from == to)
			{
				intermediatePositions = new EarthPosition[0];
				return true;
			}

			// find closest path from end to start
			int startIndex, finishIndex;
			EarthPosition startIntermediatePosition;
			double startDistance = GetClosestPosition(polygon, from, out startIndex, out startIntermediatePosition);
			EarthPosition finishIntermediatePosition;
			double finishDistance = GetClosestPosition(polygon, to, out finishIndex, out finishIntermediatePosition);
			if(startDistance > threshold || finishDistance > threshold)
			{
				intermediatePositions = null;
				return false;
			}

			// find closest path along the polygon
			List<EarthPosition> bestPath = new List<EarthPosition>();
			// GetClosestPosition leaves each projection on the edge from its index to the next
			// distinct vertex forward. The index adjustments below rely on this.
			if(startIntermediatePosition != EarthPosition.Unknown)
				bestPath.Add(startIntermediatePosition); // add starting point manually
			if(startIndex == finishIndex)
			{
				// we dont bother going along the borders if were starting and finishing at the samle point
				if(finishIntermediatePosition != EarthPosition.Unknown)
					bestPath.Add(finishIntermediatePosition); // add finish point manually
				intermediatePositions = bestPath.ToArray();
				return true;
			}

			// let's find the most suitable direction
			double startLengthForward = (startIntermediatePosition != EarthPosition.Unknown ? GreatCircle.CalculateDistance(startIntermediatePosition, polygon[FindNextPosition(polygon, startIndex, 1, false)]) : GreatCircle.CalculateDistance(polygon[startIndex], polygon[FindNextPosition(polygon, startIndex, 1, false)]));
			for(int i = FindNextPosition(polygon, startIndex, 1, false); i != finishIndex; i = FindNextPosition(polygon, i, 1, false))
				startLengthForward += GreatCircle.CalculateDistance(polygon[i], polygon[FindNextPosition(polygon, i, 1, false)]);

			double startLengthBackward = (startIntermediatePosition != EarthPosition.Unknown ? GreatCircle.CalculateDistance(startIntermediatePosition, polygon[startIndex]) : 0.0);
			for(int i = startIndex; i != finishIndex; i = FindNextPosition(polygon, i, -1, false))
				startLengthBackward += GreatCircle.CalculateDistance(polygon[i], polygon[FindNextPosition(polygon, i, -1, false)]);

			int direction;
			// A direction wins only if it is under half the other: forward 40 against backward 100
			// goes forward. 70 against 100 is ambiguous and is settled by the shorter length only
			// when AllowAmbiguousBorderFollowDirections is set. Otherwise the method fails with an
			// empty array.
			if(startLengthForward < startLengthBackward * 0.5) // for this to be false it'd have to be significally shorter in the other direction
				direction = 1;
			else if(startLengthBackward < startLengthForward * 0.5)
				direction = -1;
			else if(p.AllowAmbiguousBorderFollowDirections)
				direction = (startLengthForward <= startLengthBackward ? 1 : -1);
			else
			{
				intermediatePositions = new EarthPosition[0];
				return false;
			}

			// Going forward from a start projection, startIndex lies behind it and is skipped.
			// Going backward toward a finish projection, the vertex after finishIndex is reached
			// first, so the walk ends there instead.
			int firstPositionIndex = startIndex;
			if(startIntermediatePosition != EarthPosition.Unknown && direction == 1)
				firstPositionIndex = FindNextPosition(polygon, firstPositionIndex, direction, true);
			int lastPositionIndex = finishIndex;
			if(finishIntermediatePosition != EarthPosition.Unknown && direction == -1)
				lastPositionIndex = FindNextPosition(polygon, lastPositionIndex, -direction, true);
			// The loop excludes lastPositionIndex, so that vertex is added right after it.
			for(int i = firstPositionIndex; i != lastPositionIndex; i = FindNextPosition(polygon, i, direction, false))
				bestPath.Add(polygon[i]);
			bestPath.Add(polygon[lastPositionIndex]); // add last one manually

			if(finishIntermediatePosition != EarthPosition.Unknown)
				bestPath.Add(finishIntermediatePosition); // add finish point manually

			intermediatePositions = bestPath.ToArray();
			return true;
		}

		/// <summary>
		/// Lazily yields the geometry of each FIR airspace whose closest point to from is under
		/// THRESHOLD. The inflated clipping region is a cheap rejection before the full vertex
		/// scan. A null airspaces yields nothing.
		/// </summary>
		private static IEnumerable<AreaGeometry> FindCloseFirGeometries(IEnumerable<AirspaceEntity> airspaces, EarthPosition from, double THRESHOLD)
		{
			if(airspaces == null)
				yield break;

			foreach(AirspaceEntity airspace in airspaces)
			{
				if(airspace.Type != AirspaceType.Fir)
					continue;

				SphereRegion bounds = airspace.Geometry.ClippingRegion.InflateNauticalMiles(THRESHOLD);
				if(!bounds.Contains(from))
					continue;

				EarthPosition[] positions = airspace.Geometry.GetPointsUnfiltered();
				int positionIndex;
				EarthPosition intermediatePosition;
				double distance = GetClosestPosition(positions, from, out positionIndex, out intermediatePosition);
				if(distance < THRESHOLD)
					yield return airspace.Geometry;
			}
		}

		/// <summary>
		/// Finds the nearest vertex, then tries projecting target onto the edges to the next
		/// distinct vertex on either side. A projection is used only when it is below 0.8 of the
		/// vertex distance and below the other side's. Vertex 1.0 with edges 0.5 and 0.7 returns
		/// 0.5, while 0.9 keeps the vertex with Unknown. Equal edge distances also keep the vertex.
		/// positions must not be empty.
		/// </summary>
		static double GetClosestPosition(EarthPosition[] positions, EarthPosition target, out int positionIndex, out EarthPosition intermediatePosition)
		{
			double minDistance = Double.MaxValue;
			positionIndex = -1;
			for(int i = 0; i < positions.Length; ++i)
			{
				double distance = GreatCircle.CalculateDistance(target, positions[i]);
				if(distance < minDistance)
				{
					minDistance = distance;
					positionIndex = i;
				}
			}

			// precedingPosition is the next distinct vertex at +1, and followingPosition the one
			// at -1. When the -1 edge wins, positionIndex moves to it, so the projection always
			// lies on the edge from positionIndex forward.
			int precedingPosition = FindNextPosition(positions, positionIndex, 1, true);
			EarthPosition precedingIntermediatePosition;
			double precedingDistance = FindDistanceFromLineSegment(
				positions[positionIndex],
				positions[precedingPosition],
				target,
				out precedingIntermediatePosition);

			int followingPosition = FindNextPosition(positions, positionIndex, -1, true);
			EarthPosition followingIntermediatePosition;
			double followingDistance = FindDistanceFromLineSegment(
				positions[positionIndex],
				positions[followingPosition],
				target,
				out followingIntermediatePosition);

			if(Double.IsNaN(precedingDistance) && Double.IsNaN(followingDistance))
			{
				intermediatePosition = EarthPosition.Unknown;
				return minDistance;
			}
			else if(Double.IsNaN(followingDistance) && precedingDistance < minDistance * 0.8
				|| !Double.IsNaN(followingDistance) && !Double.IsNaN(precedingDistance) && precedingDistance < followingDistance && precedingDistance < minDistance * 0.8)
			{
				intermediatePosition = precedingIntermediatePosition;
				return precedingDistance;
			}
			else if(Double.IsNaN(precedingDistance) && followingDistance < minDistance * 0.8
				|| !Double.IsNaN(followingDistance) && !Double.IsNaN(precedingDistance) && followingDistance < precedingDistance && followingDistance < minDistance * 0.8)
			{
				positionIndex = followingPosition;
				intermediatePosition = followingIntermediatePosition;
				return followingDistance;
			}
			else
			{
				intermediatePosition = EarthPosition.Unknown;
				return minDistance;
			}
		}

		/// <summary>
		/// Measures the absolute cross-track distance from target to the great circle through start
		/// and finish. The foot point is placed by moving from start along the initial heading by
		/// the along-track distance. A NaN distance gives Unknown.
		/// </summary>
		static double FindDistanceFromLineSegment(EarthPosition start, EarthPosition finish, EarthPosition target, out EarthPosition intermediatePosition)
		{
			GreatCircle gcp = new GreatCircle(start, finish);
			double alongTrackDistance;
			double distance = Math.Abs(gcp.CalculateCrossTrackError(target, out alongTrackDistance));
			if(Double.IsNaN(distance))
				intermediatePosition = EarthPosition.Unknown;
			else
				intermediatePosition = GreatCircle.CalculatePosition(
					start,
					GreatCircle.CalculateHeading(start, finish),
					alongTrackDistance);
			return distance;
		}

		/// <summary>
		/// Steps by direction with wraparound: for length 5, start 4 with direction 1 gives 0, and
		/// start 0 with direction -1 gives 4. With enforceDifferentPosition, vertices equal to the
		/// start vertex are skipped, and InvalidOperationException is thrown after a full loop when
		/// all of them are equal.
		/// </summary>
		static int FindNextPosition(EarthPosition[] positions, int start, int direction, bool enforceDifferentPosition)
		{
			int endPosition = start;
			while(true)
			{
				endPosition += direction;
				if(endPosition == positions.Length)
					endPosition = 0;
				else if(endPosition == -1)
					endPosition = positions.Length - 1;

				if(!enforceDifferentPosition || positions[endPosition] != positions[start])
					return endPosition;
				else if(endPosition == start)
					throw new InvalidOperationException();
			}
		}

		/// <summary>
		/// Pairs vertical positions in order of appearance, first with second and third with
		/// fourth. Each pair becomes one VerticalGeometry tagged with the index of its first
		/// position. Returns empty on an odd or zero count, or if any pair's gap text is 15
		/// characters or longer.
		/// </summary>
		public static VerticalGeometryMatch[] GetVerticalGeometriesFromText(string text)
		{
			// Get all vertical positions found within the text
			List<VerticalGeometryMatch> result = new List<VerticalGeometryMatch>();
			List<VerticalPositionMatch> positionMatches = new List<VerticalPositionMatch>();
			MatchCollection matches = ScrapingUtilities.FindVerticalPositionMatches(text);
			foreach(Match m in matches)
			{
				VerticalPosition p = VerticalPosition.Parse(m.Value);
				if(p != VerticalPosition.Invalid)
					positionMatches.Add(new VerticalPositionMatch(p, m.Index, m.Value.Length));
			}

			// Remove trailing SFC
			if(positionMatches.Count == 3 && positionMatches[1].VerticalPosition == VerticalPosition.Surface && positionMatches[2].VerticalPosition == VerticalPosition.Surface)
				positionMatches.RemoveAt(2);

			// Ensure correct mathematical behaviour
			if(positionMatches.Count == 0 || positionMatches.Count % 2 == 1)
				return result.ToArray();

			for(int i = 0; i < positionMatches.Count; i += 2)
			{
				// Check the intermediate text for strange side-effects that would taint the result
				string intermediateText = text.Substring(positionMatches[i].Index + positionMatches[i].Length, positionMatches[i + 1].Index - (positionMatches[i].Index + positionMatches[i].Length));
				// Runs of dashes are collapsed before measuring, so "SFC ----- FL100" leaves a gap
				// of " - ".
				while(intermediateText.IndexOf("--") != -1)
					intermediateText = intermediateText.Replace("--", "-");
				if(intermediateText.Length < 15)
				{
					// Ensure we build this in the correct order
					VerticalGeometry verticalGeometry;
					// Both limits are compared through GetAltitude(0), and the lower one becomes
					// the first argument whatever the text order. FL100 followed by SFC yields SFC
					// to FL100.
					if(positionMatches[i].VerticalPosition.GetAltitude(0) > positionMatches[i + 1].VerticalPosition.GetAltitude(0))
						verticalGeometry = new VerticalGeometry(positionMatches[i + 1].VerticalPosition, positionMatches[i].VerticalPosition);
					else
						verticalGeometry = new VerticalGeometry(positionMatches[i].VerticalPosition, positionMatches[i + 1].VerticalPosition);
					result.Add(new VerticalGeometryMatch(verticalGeometry, positionMatches[i].Index));
				}
				else
				{
					return new VerticalGeometryMatch[0];
				}
			}
			return result.ToArray();
		}
	}

	/// <summary>
	/// A parsed vertical position with its character offset and matched length in the scanned text.
	/// </summary>
	struct VerticalPositionMatch
	{
		public VerticalPosition VerticalPosition;
		public int Index;
		public int Length;

		public VerticalPositionMatch(VerticalPosition verticalPosition, int index, int length)
		{
			VerticalPosition = verticalPosition;
			Index = index;
			Length = length;
		}
	}

	/// <summary>
	/// A lower and upper limit with the text index of its first position, used to check placement
	/// against polygon groups.
	/// </summary>
	struct VerticalGeometryMatch
	{
		public VerticalGeometry VerticalGeometry;
		public int Index;

		public VerticalGeometryMatch(VerticalGeometry verticalGeometry, int index)
		{
			VerticalGeometry = verticalGeometry;
			Index = index;
		}
	}

	/// <summary>
	/// One area geometry with its vertical limits, produced in the order the polygons appear in the
	/// text.
	/// </summary>
	struct GeometryVerticalPair
	{
		public AreaGeometry Geometry;
		public VerticalGeometry VerticalGeometry;

		public GeometryVerticalPair(AreaGeometry geometry, VerticalGeometry verticalGeometry)
		{
			Geometry = geometry;
			VerticalGeometry = verticalGeometry;
		}
	}
}
