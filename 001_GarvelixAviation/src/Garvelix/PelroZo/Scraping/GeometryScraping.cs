using System.Collections.Generic;
using System.Text.RegularExpressions;
using Garvelix.Aviation;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Scraping
{
	static class GeometryScraping
	{
		public static Geometry[] GetNotamGeometriesFromText(string text, CoordinateScrapingMatch[] coordinateMatches, IEnumerable<AirspaceEntity> airspaces, bool allowMultiPolygons, out string warnings)
		{
			// Execute scraping actions
			var p = new ScrapingParameters { AllowOpenPolygons = false, WarnAboutOpenPolygons = false };
			// Open polygons are not allowed and their warnings are off, so they simply produce no
			// group.
			var coordinateGroups = ScrapingUtilities.GetCoordinateGroupsFromMatches(text, coordinateMatches, p);

			// Warnings? Forget it
			if (p.HasWarnings || coordinateGroups.Length == 0)
			{
				warnings = p.Warnings;
				return null;
			}

			// Sanity check in case of erroneous scrapings elsewhere
			if (coordinateGroups.Length > 1 && !allowMultiPolygons)
			{
				warnings = "Too many polygons detected.";
				return null;
			}

			// Convert each group to a different geometry
			var geometries = new Geometry[coordinateGroups.Length];
			for (int i = 0; i < geometries.Length; i++) {
				// The first warning from any group stops the loop and no geometries are returned.
				geometries[i] = ConvertCoordinateGroupToGeometry(text, coordinateGroups[i], airspaces, p);
				if (p.HasWarnings) {
					warnings = p.Warnings;
					return null;
				}
			}

			// No warnings
			warnings = null;
			return geometries;
		}
		
		public static GeometryVerticalPair[] GetGeometriesFromText(string text, IEnumerable<AirspaceEntity> airspaces, ScrapingParameters p)
		{
			// Get the coordinate groups for the selection
			CoordinateGroup[] coordinateGroups = ScrapingUtilities.GetCoordinateGroupsFromText(text, p);
			if (coordinateGroups.Length == 0)
				return new GeometryVerticalPair[0];
			
			// Get all vertical limits. At this stage we haven't checked if all vertical limits have geometries, so continue
			VerticalGeometryMatch[] verticalGeometries = GetVerticalGeometriesFromText(text);
			// Shapes and height limits are paired by position in the text, so their counts must
			// match exactly.
			if (verticalGeometries.Length != coordinateGroups.Length)
			{
				p.AddWarning("Vertical limit count differs from polygon count.");
				return new GeometryVerticalPair[0];
			}
				
			// Check if each vertical limit index lies between coordinate groups, i.e. starts after the end of the previous group and before the start of the next
			// This is important because there may be decoy vertical limits elsewhere
			for (int i = 0; i < coordinateGroups.Length; i++)
			{
				// For group i the limit must lie between the end of group i-1, or the start of the
				// text, and the start of group i+1, or the end of the text.
				int a = (i == 0 ? 0 : coordinateGroups[i - 1].Start + coordinateGroups[i - 1].Length);
				int b = (i < coordinateGroups.Length - 1 ? coordinateGroups[i + 1].Start : text.Length);
				
				if (verticalGeometries[i].Index < a || verticalGeometries[i].Index > b)
				{
					p.AddWarning("Vertical limits are separated from polygons.");
					return new GeometryVerticalPair[0];
				}
			}
			
			// Attempt conversion
			var geometries = new AreaGeometry[coordinateGroups.Length];
			for (int i = 0; i < geometries.Length; i++)
			{
				geometries[i] = ConvertCoordinateGroupToGeometry(text, coordinateGroups[i], airspaces, p);
				// Any warning from any group discards every pair, so a partly parsed result is
				// never returned.
				if (geometries[i] == null || p.HasWarnings)
					return new GeometryVerticalPair[0];
			}
			
			// Stitch pairs together
			var pairs = new List<GeometryVerticalPair>();
			for (int i = 0; i < coordinateGroups.Length; i++)
			{
				var geometry = geometries[i];
				pairs.Add(new GeometryVerticalPair(geometry, verticalGeometries[i].VerticalGeometry));
			}
			
			return pairs.ToArray();
		}

		private static int IndexOfAny(string text, string[] any, System.StringComparison comparison)
		{
			// Returns the earliest index of any of the given strings, or -1 when none is found.
			int a = int.MaxValue;
			foreach (var item in any)
			{
				int i = text.IndexOf(item, comparison);
				if (i != -1 && i < a)
					a = i;
			}
				
			if (a != int.MaxValue)
				return a;
			else
				return -1;
		}

		/// <summary>
		/// Rewrites a "BETWEEN A, B ... CIRCLE/CLOCKWISE" frame so the second coordinate moves in
		/// front of the arc keyword, letting the arc loop treat it as the start point. Returns true
		/// when no keyword is in the frame, false when the rewrite cannot be applied; any exception
		/// also yields false.
		/// </summary>
		static bool CheckForUKGeometry(ref string text, ref CoordinateGroup coordinateGroup)
		{
			try
			{
				// Extract start/end of frame of geometry
				string frame = text.Substring(coordinateGroup.Start, coordinateGroup.CoordinateMatches[0].Index - coordinateGroup.Start);
				
				// Search for circle geometry (just a keyword)
				int radiusMatch = IndexOfAny(frame, new string[]{"CIRCLE", "CLOCKWISE", "ANTICLOCKWISE", "ANTI-CLOCKWISE"}, System.StringComparison.OrdinalIgnoreCase);
				if (radiusMatch == -1)
					return true;
				radiusMatch += coordinateGroup.Start;
					
				// We're as sure as we'll ever get that something is wrong (there is some odd 'circle' geometry elsewhere)
				if (radiusMatch < 20 || coordinateGroup.CoordinateMatches.Length < 3)
					return false;
					
				// Modify the underlying text
				var matches = new List<CoordinateScrapingMatch>(coordinateGroup.CoordinateMatches);
				string before = coordinateGroup.GetTextBefore(text, 1).Trim();
				// Only the exact word BETWEEN before the group, ignoring case and surrounding
				// spaces, counts as this format; anything else is rejected.
				if (System.StringComparer.InvariantCultureIgnoreCase.Compare(before, "BETWEEN") != 0)
					return false;
				string middle = text.Substring(coordinateGroup.CoordinateMatches[1].Index, coordinateGroup.CoordinateMatches[1].Length);
				// Splices the second coordinate's text in just before the keyword, overwriting the
				// two characters before it and the same number of characters as its own length;
				// the matched indexes after this point are not shifted, so only the first match's
				// index is updated.
				text =
					text.Substring(0, radiusMatch - middle.Length - 2) + " " +
					middle + " " +
					text.Substring(radiusMatch);
						
				// Modify the matches in the underlying list
				matches.Insert(0, matches[1]);
				matches.RemoveAt(2);
				var leftMatch = matches[0];
				// Points the moved match at its new place in the rewritten text, one character
				// after the inserted leading space.
				leftMatch.Index = radiusMatch - middle.Length - 1;
				matches[0] = leftMatch;
				// A closing coordinate that repeated the old starting point is replaced by the new
				// first position with zero length, keeping the ring closed on the new start.
				if (matches[matches.Count - 1].Position == matches[1].Position)
					matches[matches.Count - 1] = new CoordinateScrapingMatch(matches[0].Position, matches[matches.Count - 1].Index, 0);
				coordinateGroup.CoordinateMatches = matches.ToArray();
					
				// Underlying text now modified (hopefully)
				return true;
			}
			catch {
				return false;
			}
		}

		public static AreaGeometry ConvertCoordinateGroupToGeometry(string text, CoordinateGroup coordinateGroup, IEnumerable<AirspaceEntity> airspaces, ScrapingParameters p)
		{
			// This may become a full blown ComplexGeometry or may be turned into a PolygonGeometry later, depending on whether there are ARCs in the geometry or not.
			var steps = new List<ComplexGeometryStep>();

			// Modify coordinateGroup if it's UK style
			if (!CheckForUKGeometry(ref text, ref coordinateGroup)) {
				p.AddWarning("UK-specific formatting of geometry detected, aborting.");
				return null;
			}
				
			// Fetch first coordinate
			steps.Add(new ComplexGeometryStep(coordinateGroup.CoordinateMatches[0].Position));

			var hasArcs = false;
			
			// Detect arcs or state boundaries
			for (int i = 1; i < coordinateGroup.CoordinateMatches.Length; i++)
			{
				// check between prev and this
				var match = coordinateGroup.CoordinateMatches[i];
				var prevMatchEnd = coordinateGroup.CoordinateMatches[i - 1].Index + coordinateGroup.CoordinateMatches[i - 1].Length;
				var between = text.Substring(prevMatchEnd, coordinateGroup.CoordinateMatches[i].Index - prevMatchEnd);

				if (between.IndexOf("ANTICLOCKWISE", System.StringComparison.OrdinalIgnoreCase) != -1 ||
				    between.IndexOf("CLOCKWISE", System.StringComparison.OrdinalIgnoreCase) != -1 ||
				    between.IndexOf("ARC ", System.StringComparison.OrdinalIgnoreCase) != -1)
				{
					// The radius and centre may be written after the centre coordinate, so the
					// text up to the next coordinate is added to the search.
					if (i < coordinateGroup.CoordinateMatches.Length - 1)
					{
						int start = coordinateGroup.CoordinateMatches[i].Index + coordinateGroup.CoordinateMatches[i].Length;
						between = between + " " + text.Substring(start, coordinateGroup.CoordinateMatches[i + 1].Index - start);
					}
					
					// Arc direction
					bool clockwise = (between.IndexOf("COUNTER", System.StringComparison.OrdinalIgnoreCase) == -1 &&
									  between.IndexOf("ANTI", System.StringComparison.OrdinalIgnoreCase) == -1);
					
					// Arc radius
					double radius = double.NaN;
					// This only exists because, at least in the french case, they put (centre points) after the radius.
					int r = between.IndexOf("RADIUS", System.StringComparison.OrdinalIgnoreCase);
					// The text after RADIUS is scraped first because the centre point may sit
					// after the radius; the whole text is the fallback.
					if (r != -1)
						radius = ScrapingUtilities.ScrapeDistance(between.Substring(r));
					if (double.IsNaN(radius))
						radius = ScrapingUtilities.ScrapeDistance(between);
					
					// We have a malformed arc, probably not heading to a coordinate
					if (double.IsNaN(radius))
					{
						// With no readable radius the coordinate is kept as a plain vertex and no
						// arc is built.
						steps.Add(new ComplexGeometryStep(match.Position));
						continue;
					}

					// Sanity check -- could work towards and away from the coordinate, only way to check is if it's consistent
					var pt = steps[steps.Count - 1].Point;
					var arc = steps[steps.Count - 1] as ComplexGeometryArcStep;
					if (arc != null) pt = arc.ToPoint;
					double actualRadius = GreatCircle.CalculateDistance(pt, match.Position);
					// if it's more than 1nm out
					if (System.Math.Abs(actualRadius - radius) >= 1)
						p.AddWarning("Actual radius of " + Aviation.FormattingOptions.Default.FormatDistance(actualRadius) + " differs too much from that given (" + Aviation.FormattingOptions.Default.FormatDistance(radius) + ").");
					
					// Fetch next coordinate & add arc step
					EarthPosition center = match.Position;
					i++;
					if (i >= coordinateGroup.CoordinateMatches.Length)
					{
						p.AddWarning("Arc started but not finished.");
						return null;
					}
					// Some dodgy publications double up on coordinates!
					EarthPosition finish = coordinateGroup.CoordinateMatches[i].Position;
					// If the end of the arc repeats the previous vertex, it is skipped and the
					// next coordinate is used as the end.
					if (finish == steps[steps.Count - 1].FinishPosition)
					{
						i++;
						if (i >= coordinateGroup.CoordinateMatches.Length)
						{
							p.AddWarning("Arc started but not finished.");
							return null;
						}
						finish = coordinateGroup.CoordinateMatches[i].Position;
					}
					steps.Add(new ComplexGeometryArcStep(center, radius, finish, clockwise));
					hasArcs = true;
				}
				else if (between.IndexOf("STATE BOUNDARY", System.StringComparison.OrdinalIgnoreCase) != -1 ||
						between.IndexOf("BORDER", System.StringComparison.OrdinalIgnoreCase) != -1 ||
						between.IndexOf("STATE BDRY", System.StringComparison.OrdinalIgnoreCase) != -1 ||
				    between.IndexOf("Frontière", System.StringComparison.OrdinalIgnoreCase) != -1 ||
						between.IndexOf("FIR BDRY", System.StringComparison.OrdinalIgnoreCase) != -1 ||
						between.IndexOf("TERRITORY DIVIDING", System.StringComparison.OrdinalIgnoreCase) != -1)
				{
					var start = steps[steps.Count - 1].Point;
					var prevArc = steps[steps.Count - 1] as ComplexGeometryArcStep;
					if (prevArc != null) start = prevArc.ToPoint;
					var lastPoint = start;
					var end = match.Position;
					// A null result means no nearby FIR boundary could be followed; the end point
					// is still added so the polygon stays connected.
					var positions = FollowStateBoundary(airspaces, start, end, p);
					if (positions != null)
					{
						foreach (var pos in positions)
						{
							// Repeated points are dropped so that equal consecutive vertices are
							// never added.
							if (pos != lastPoint)
							{
								steps.Add(new ComplexGeometryStep(pos));
								lastPoint = pos;
							}
						}
					}
					else p.AddWarning("Failed to follow boundary.");
					if (end != lastPoint)
						steps.Add(new ComplexGeometryStep(end));
				}
				// All sorts of things to follow, someone find a better word
				else if (between.IndexOf("FOLLOW", System.StringComparison.OrdinalIgnoreCase) != -1 ||
				         between.IndexOf("ALONG", System.StringComparison.OrdinalIgnoreCase) != -1 ||
				         between.IndexOf("COAST", System.StringComparison.OrdinalIgnoreCase) != -1)
				{
					// "FOLLOWING POINTS" is ordinary wording before a list; any other FOLLOW,
					// ALONG or COAST is reported because the feature cannot be traced.
					if (between.IndexOf("FOLLOWING POINTS", System.StringComparison.OrdinalIgnoreCase) == -1)
						p.AddWarning("Failed to follow unknown feature to " + match.Position.ToPlainString());
					// Usually a false alarm
					steps.Add(new ComplexGeometryStep(match.Position));
				}
				else
					steps.Add(new ComplexGeometryStep(match.Position));
			}

			// Done, hopefully
			AreaGeometry geometry;
			// A group without arcs is reduced to a plain polygon of the step points.
			if (hasArcs) {
				geometry = new ComplexGeometry(steps.ToArray());
			} else {
				var positions = new EarthPosition[steps.Count];
				for (int i = 0; i < positions.Length; i++)
					positions[i] = steps[i].Point;
				geometry = new PolygonGeometry(positions);
			}
				
			// Ignore geometries that cross the date line
			if (geometry.CrossesDateline)
			{
				p.AddWarning("Crossing the dateline is not supported.");
				return null;
			}
			
			// Check for self-intersection
			EarthPosition c;
			// Self-intersection only adds a warning; the geometry is still returned.
			if (GeometryUtilities.DoesSelfIntersect(geometry.GetPointsUnfiltered(), out c))
			{
				p.AddWarning("Resulting geometry is self-intersecting.");
			}

			return geometry;
		}
		
		
		static string AddWarning(string warnings, string warning)
		{
			if (warnings == null || warnings.Length == 0)
				return warning;
			else
				return warnings.Trim() + " " + warning;
		}
		
		static EarthPosition[] FollowStateBoundary(IEnumerable<AirspaceEntity> airspaces, EarthPosition from, EarthPosition to, ScrapingParameters p)
		{
			if (from == to) {
				return new EarthPosition[0];
			}
			
			EarthPosition[] shortestVoyage = null;
			double shortestVoyageDistance = double.MaxValue;
			
			// Only FIRs whose boundary lies within 1 of the start point are tried, and the start
			// and end must both be within 1 of the same boundary.
			foreach (AreaGeometry fir in FindCloseFirGeometries(airspaces, from, 1)) {
				EarthPosition[] voyage;
				if (FollowPolygon(fir.GetPointsUnfiltered(), from, to, 1, p, out voyage)) {
					// Routes are ranked by number of vertices, not by distance along the ground.
					double voyageDistance = voyage.Length;
					if (voyageDistance < shortestVoyageDistance) {
						shortestVoyage = voyage;
						shortestVoyageDistance = voyageDistance;
					}
				}
			}

			return shortestVoyage;
		}

		static bool FollowPolygon(EarthPosition[] polygon, EarthPosition from, EarthPosition to, double threshold, ScrapingParameters p, out EarthPosition[] intermediatePositions)
		{
			if (from == to) {
				intermediatePositions = new EarthPosition[0];
				return true;
			}
			
			// Find which positions they are closest to
			int fromIndex, toIndex;
			EarthPosition fromIntermediate, toIntermediate;
			double fromDistance = GetClosestPosition(polygon, from, out fromIndex, out fromIntermediate);
			double toDistance = GetClosestPosition(polygon, to, out toIndex, out toIntermediate);
			
			if (fromDistance > threshold || toDistance > threshold) {
				intermediatePositions = null;
				return false;
			}

			var list = new List<EarthPosition>();
			if (fromIntermediate != EarthPosition.Unknown) {
				list.Add(fromIntermediate);
			}

			if (fromIndex == toIndex) {
				if (toIntermediate != EarthPosition.Unknown) {
					list.Add(toIntermediate);
				}
				intermediatePositions = list.ToArray();
				return true;
			}

			// Compute clockwise distances in both directions
			double clockwiseDistance = (fromIntermediate != EarthPosition.Unknown ?
				GreatCircle.CalculateDistance(fromIntermediate, polygon[FindNextPosition(polygon, fromIndex, 1, false)]) :
				GreatCircle.CalculateDistance(polygon[fromIndex], polygon[FindNextPosition(polygon, fromIndex, 1, false)]));
				
			for (int i = FindNextPosition(polygon, fromIndex, 1, false); i != toIndex; i = FindNextPosition(polygon, i, 1, false)) {
				clockwiseDistance += GreatCircle.CalculateDistance(polygon[i], polygon[FindNextPosition(polygon, i, 1, false)]);
			}
			
			// The anticlockwise route first goes back from the projected point to the vertex at
			// fromIndex.
			double anticlockwiseDistance = (fromIntermediate != EarthPosition.Unknown ?
			                                GreatCircle.CalculateDistance(fromIntermediate, polygon[fromIndex]) :
			                                0);
				
			for (int i = fromIndex; i != toIndex; i = FindNextPosition(polygon, i, -1, false)) {
				anticlockwiseDistance += GreatCircle.CalculateDistance(polygon[i], polygon[FindNextPosition(polygon, i, -1, false)]);
			}

			// Figure out which is most efficient (because it's ambiguous!)
			// If one is less than half the other then we follow alongside the shorter one
			int direction;
			// A direction is only taken when one route is under half the length of the other. For
			// example 10 against 25 goes clockwise, but 10 against 15 is treated as ambiguous.
			if (clockwiseDistance < anticlockwiseDistance * 0.5)
				direction = +1;
			else if (anticlockwiseDistance < clockwiseDistance * 0.5)
				direction = -1;
			else
				if (p.AllowAmbiguousBorderFollowDirections)
					direction = (clockwiseDistance <= anticlockwiseDistance) ? 1 : -1;
				else {
					intermediatePositions = new EarthPosition[0];
					return false;
				}
			
			// Find the index we need to start from -- if we stop at a corner earlier we could miss something in transit
			int startIndex = fromIndex;
			// Going forward from a projected point, the vertex at fromIndex is already behind, so
			// the walk starts at the next distinct vertex.
			if (fromIntermediate != EarthPosition.Unknown && direction == +1)
				startIndex = FindNextPosition(polygon, startIndex, direction, true);
			
			// Find the index at which we need to stop
			int endIndex = toIndex;
			// Going backward toward a projected end point, the walk stops one vertex after
			// toIndex, because that projection lies on the segment following it.
			if (toIntermediate != EarthPosition.Unknown && direction == -1)
				endIndex = FindNextPosition(polygon, endIndex, -direction, true);

			// Followgo!
			for (int i = startIndex; i != endIndex; i = FindNextPosition(polygon, i, direction, false)) {
				list.Add(polygon[i]);
			}
			list.Add(polygon[endIndex]);
			if (toIntermediate != EarthPosition.Unknown) {
				list.Add(toIntermediate);
			}
			intermediatePositions = list.ToArray();
			return true;
		}

		static IEnumerable<AreaGeometry> FindCloseFirGeometries(IEnumerable<AirspaceEntity> airspaces, EarthPosition from, double THRESHOLD) {
			if (airspaces == null)
				yield break;
			
			// Find FIR with closest points
			foreach (var airspace in airspaces) {
				if (airspace.Type != AirspaceType.Fir)
					continue;
				
				SphereRegion inflatedClippingRegion = airspace.Geometry.ClippingRegion.InflateNauticalMiles(THRESHOLD);
				
				if (inflatedClippingRegion.Contains(from)) {
					EarthPosition[] polygon = airspace.Geometry.GetPointsUnfiltered();
					EarthPosition closestPosition;
					int closestIndex;
					double distance = GetClosestPosition(polygon, from, out closestIndex, out closestPosition);
					
					if (distance < THRESHOLD) {
						yield return airspace.Geometry;
					}
				}
			}
		}
		
		// tells you which point it's closest to
		// if the closest distance is an interpolation travelling along a line to intermediatePoint, then the intermediatePoint is returned too
		static double GetClosestPosition(EarthPosition[] positions, EarthPosition target, out int positionIndex, out EarthPosition intermediatePosition) {
			// Finds the nearest vertex, then checks the segments on either side of it. A
			// projection replaces the vertex only when it is under 0.8 of the vertex distance; for
			// example 4 against a vertex distance of 10 is used, but 9 is not.
			double closestDistance = double.MaxValue;
			positionIndex = -1;
			int nextPositionIndex;
			EarthPosition closestIntermediatePosition;
			double closestIntermediateDistance;
			int prevPositionIndex;
			EarthPosition prevClosestIntermediatePosition;
			double prevClosestIntermediateDistance;
			
			for (int i = 0; i < positions.Length; i++)
			{
				var distance = GreatCircle.CalculateDistance(target, positions[i]);
				if (distance < closestDistance)
				{
					closestDistance = distance;
					positionIndex = i;
				}
			}
			
			// Find next and prev positions to form a part polygon line, then work out orthogonal distance to the representative polygon
			nextPositionIndex = FindNextPosition(positions, positionIndex, 1, true);
			closestIntermediateDistance = FindDistanceFromLineSegment(positions[positionIndex], positions[nextPositionIndex], target, out closestIntermediatePosition);
			prevPositionIndex = FindNextPosition(positions, positionIndex, -1, true);
			prevClosestIntermediateDistance = FindDistanceFromLineSegment(positions[positionIndex], positions[prevPositionIndex], target, out prevClosestIntermediatePosition);
			
			// The distance to the representative polygon is closest, use that instead -- allow a small margin of error
			if (double.IsNaN(closestIntermediateDistance) && double.IsNaN(prevClosestIntermediateDistance))
			{
				intermediatePosition = EarthPosition.Unknown;
				return closestDistance;
			}
			else if (double.IsNaN(prevClosestIntermediateDistance) && closestIntermediateDistance < closestDistance * 0.8 ||
			         !double.IsNaN(prevClosestIntermediateDistance) && !double.IsNaN(closestIntermediateDistance) && closestIntermediateDistance < prevClosestIntermediateDistance && closestIntermediateDistance < closestDistance * 0.8)
			{
				intermediatePosition = closestIntermediatePosition;
				return closestIntermediateDistance;
			}
			else if (double.IsNaN(closestIntermediateDistance) && prevClosestIntermediateDistance < closestDistance * 0.8 ||
			         !double.IsNaN(closestIntermediateDistance) && !double.IsNaN(prevClosestIntermediateDistance) && prevClosestIntermediateDistance < closestIntermediateDistance && prevClosestIntermediateDistance < closestDistance * 0.8)
			{
				positionIndex = prevPositionIndex;
				intermediatePosition = prevClosestIntermediatePosition;
				return prevClosestIntermediateDistance;
			}
			else
			{
				intermediatePosition = EarthPosition.Unknown;
				return closestDistance;
			}
		}

		// finds distance between 'target' and [start, finish] interpolated
		static double FindDistanceFromLineSegment(EarthPosition start, EarthPosition finish, EarthPosition target, out EarthPosition intermediatePosition) {
			double alongTrackDistance;
			var crossTrackError = new GreatCircle(start, finish).CalculateCrossTrackError(target, out alongTrackDistance);
			double abs = System.Math.Abs(crossTrackError);
			
			// A NaN cross-track error means no projection; the caller reads NaN as "no segment
			// point".
			if (double.IsNaN(abs)) {
				intermediatePosition = EarthPosition.Unknown;
			} else {
				intermediatePosition = GreatCircle.CalculatePosition(start, GreatCircle.CalculateHeading(start, finish), alongTrackDistance);
			}
			
			return abs;
		}

		/// <summary>
		/// Steps around the ring with wrap-around. With enforceDifferentPosition set, points equal
		/// to the start are skipped. If every point equals the start, the loop comes back to the
		/// start and throws; a one-point ring throws as well.
		/// </summary>
		static int FindNextPosition(EarthPosition[] positions, int start, int direction, bool enforceDifferentPosition) {
			int current = start;
			do {
				current += direction;
				if (current == positions.Length)
					current = 0;
				else if (current == -1)
					current = positions.Length - 1;
				
				if (!enforceDifferentPosition || positions[current] != positions[start])
					return current;
			}
			while (current != start);
			throw new System.InvalidOperationException();
		}
		
		// Fetch all VerticalGeometries from matches
		public static VerticalGeometryMatch[] GetVerticalGeometriesFromText(string text)
		{
			var geometries = new List<VerticalGeometryMatch>();
			var matches = new List<VerticalPositionMatch>();

			var verticalPositions = ScrapingUtilities.FindVerticalPositionMatches(text);
			foreach (Match match in verticalPositions)
			{
				var verticalPosition = VerticalPosition.Parse(match.Value);
				if (verticalPosition != VerticalPosition.Invalid)
					matches.Add(new VerticalPositionMatch(verticalPosition, match.Index, match.Value.Length));
			}

			// GND to UP is not possible
			if (matches.Count == 3 &&
				matches[1].VerticalPosition == VerticalPosition.Surface &&
				matches[2].VerticalPosition == VerticalPosition.Surface)
				matches.RemoveAt(2);

			// Should be an even number of matches
			if (matches.Count == 0 || matches.Count % 2 == 1)
				return geometries.ToArray();
			
			// Check they're a reasonable distance apart (length under 15 for now)
			for (int i = 0; i < matches.Count; i += 2)
			{
				var between = text.Substring(matches[i].Index + matches[i].Length, matches[i + 1].Index - (matches[i].Index + matches[i].Length));
				// Runs of dashes are collapsed to one dash before measuring, so "FL100 ---- FL200"
				// counts as close together.
				for (; between.IndexOf("--") != -1; between = between.Replace("--", "-"))
					;
				if (between.Length < 15)
				{
					VerticalGeometry geometry;
					// Each pair is put in order by its altitude at 0, so "FL200 - FL100" becomes
					// 100 to 200.
					if (matches[i].VerticalPosition.GetAltitude(0) > matches[i+1].VerticalPosition.GetAltitude(0))
						geometry = new VerticalGeometry(matches[i + 1].VerticalPosition, matches[i].VerticalPosition);
					else
						geometry = new VerticalGeometry(matches[i].VerticalPosition, matches[i + 1].VerticalPosition);
					// The index of the pair's first limit is what GetGeometriesFromText checks
					// against the gaps between groups.
					geometries.Add(new VerticalGeometryMatch(geometry, matches[i].Index));
				}
				else
				{
					// We have a match but its not a vertical match
					return new VerticalGeometryMatch[0];
				}
			}
			
			return geometries.ToArray();
		}
	}

	struct VerticalPositionMatch
	{
		public VerticalPosition VerticalPosition;
		public int Index;
		public int Length;

		public VerticalPositionMatch(VerticalPosition verticalPosition, int index, int length)
		{
			this.VerticalPosition = verticalPosition;
			this.Index = index;
			this.Length = length;
		}
	}

	struct VerticalGeometryMatch
	{
		public VerticalGeometry VerticalGeometry;
		public int Index;

		public VerticalGeometryMatch(VerticalGeometry verticalGeometry, int index)
		{
			this.VerticalGeometry = verticalGeometry;
			this.Index = index;
		}
	}

	internal struct GeometryVerticalPair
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
