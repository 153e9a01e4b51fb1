/*
 * Works out what a planned flight route passes through: the terrain under each leg, the airspace
 * volumes it enters and the spot features (spot elevations, obstructions) it passes near.
 * CalculateSync first samples terrain per leg to seed one minimum safe altitude (msa) per leg,
 * then tests airspace, then tests spot entities, which can raise those msa values and the sampled
 * maximum elevations in place. Airspace testing samples legs into short segments, collects polygon
 * crossings, cleans them into alternating entry and exit points and samples the altitude profile
 * between them. Every stage checks the parameters' cancellation token and returns null once it is
 * cancelled.
 */
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using System;
using System.Collections.Generic;

namespace Garvelix.Aviation;

public class PenetrationCalculation
{
	/// <summary>
	/// One crossing of a route segment with a polygon edge, collected by FindPolygonIntercepts and
	/// cleaned up in CreatePenetrationDataFromDistances.
	/// </summary>
	private struct PolygonIntercept
	{
		/// <summary>
		/// Distance along the whole journey: the lengths of all earlier legs plus the distance from
		/// this leg's start to the crossing.
		/// </summary>
		public double Distance;

		public EarthPosition Position;

		/// <summary>
		/// Headings of the route just before and just after the crossing, used to probe 0.001
		/// either side to tell a real crossing from a touch.
		/// </summary>
		public double TrackBeforeIntercept;

		public double TrackAfterIntercept;

		/// <summary>
		/// Index of the leg the crossing lies on; it breaks ties between equal distances when
		/// sorting.
		/// </summary>
		public int RouteIndex;

		/// <summary>
		/// True when the crossing lies within 0.0001 of either end of the polygon edge it was found
		/// on.
		/// </summary>
		public bool IsPolygonVertex;

		/// <summary>
		/// Despite the name, set when the crossing falls exactly on a sampled route point (a
		/// segment end) rather than inside a segment.
		/// </summary>
		public bool IsPolygonEdge;
	}

	/// <summary>
	/// Half-width of the corridor polygon used for spot tests and radius of the begin and end cap
	/// polygons; CreateRouteEndSegmentPolygon also divides a turn angle in degrees by it to count
	/// fan points.
	/// </summary>
	public const double ABEAMDISTANCE = 10.0;

	private PenetrationCalculationParameters parameters;

	private TerrainElevationProvider terrainElevation;

	private WarningThresholdOptions thresholdOptions;

	/// <summary>
	/// Stays null when the first constructor is used, so only instances built from a supply can
	/// call CalculateAsync.
	/// </summary>
	private IPenetrationDataSupply supply;

	public PenetrationCalculationParameters Parameters => parameters;

	public PenetrationCalculation(PenetrationCalculationParameters parameters, TerrainElevationProvider terrainElevation, WarningThresholdOptions thresholdOptions)
	{
		this.parameters = parameters;
		this.terrainElevation = terrainElevation;
		this.thresholdOptions = thresholdOptions;
	}

	/// <summary>
	/// A calculation whose terrain and thresholds come from the supply, which also receives the
	/// results of CalculateAsync.
	/// </summary>
	public PenetrationCalculation(IPenetrationDataSupply supply, PenetrationCalculationParameters parameters)
		: this(parameters, supply.TerrainElevation, supply.ThresholdOptions)
	{
		this.supply = supply;
	}

	/// <summary>
	/// Runs the calculation on the calling thread (callers start it on a worker thread) and hands
	/// the results to the supply's SignalCalculationComplete through its Invoke.
	/// </summary>
	public void CalculateAsync()
	{
		// The results are captured in the delegate, so the supply receives exactly this run's
		// results, which are null if the calculation was cancelled.
		PenetrationCalculationResults results = CalculateSync();
		supply.Invoke(delegate { supply.SignalCalculationComplete(results); });
	}

	/// <summary>
	/// Samples the leg every 2.0. Elevation holds the terrain directly under each sample, while
	/// MaximumElevation also includes a perpendicular line of half-width horizontalClearance,
	/// sampled every 2.0. NaN terrain counts as 0 on the track and is ignored off it. Precise reads
	/// Srtm3 where it is installed rather than only the coarse Srtm30 data.
	/// </summary>
	public static EnrouteElevationEntry[] GetMaximumTerrainElevation(TerrainElevationProvider terrainElevation, CourseBase route, int routeIndex, double horizontalClearance, bool precise = false)
	{
		// distances runs parallel to the returned positions and gives each sample's Distance.
		EarthPosition[] routePositions = route.GetPositions(2.0, out var distances);
		EnrouteElevationEntry[] entries = new EnrouteElevationEntry[routePositions.Length];
		for (int i = 0; i < routePositions.Length; i++)
		{
			float elevation = precise ? terrainElevation.GetPreciseElevationFeet(routePositions[i]) : terrainElevation.GetMaximumElevationFeet(routePositions[i]);
			if (float.IsNaN(elevation))
			{
				elevation = 0f;
			}
			float maximumElevation = elevation;
			// A clearance of zero skips the cross line, leaving MaximumElevation equal to
			// Elevation.
			if (horizontalClearance != 0.0)
			{
				// The cross line uses the leg's single Track value at every sample, ending
				// horizontalClearance to the left and to the right of the sample point.
				RhumbLine rhumbLine = new RhumbLine(GreatCircle.CalculatePosition(routePositions[i], route.Track - 90.0, horizontalClearance), GreatCircle.CalculatePosition(routePositions[i], route.Track + 90.0, horizontalClearance));
				EarthPosition[] positions = rhumbLine.GetPositions(2.0);
				foreach (EarthPosition position in positions)
				{
					float positionElevation = precise ? terrainElevation.GetPreciseElevationFeet(position) : terrainElevation.GetMaximumElevationFeet(position);
					if (!float.IsNaN(positionElevation))
					{
						maximumElevation = Math.Max(maximumElevation, positionElevation);
					}
				}
			}
			entries[i] = new EnrouteElevationEntry
			{
				RouteIndex = routeIndex,
				Distance = (float)distances[i],
				Elevation = elevation,
				MaximumElevation = maximumElevation
			};
		}
		return entries;
	}

	/// <summary>
	/// As CalculateSync, giving null once the token is cancelled: the token cancels the
	/// parameters' own token, which the calculation checks as it goes.
	/// </summary>
	public PenetrationCalculationResults CalculateSync(System.Threading.CancellationToken cancellationToken)
	{
		// Disposing the registration after the run stops a later cancellation of the outer token
		// from reaching the parameters' token.
		using (cancellationToken.Register(parameters.CancellationToken.Cancel))
			return CalculateSync();
	}

	public PenetrationCalculationResults CalculateSync()
	{
		// Legs are only worked out when there is at least one leg and the first has positive
		// length; otherwise the empty-results branch below is taken.
		if (parameters.Routes.Length != 0 && parameters.Routes[0].Distance > 0.0)
		{
			// msa starts at 0 for every leg, so a leg's value never drops below 0 even over NaN or
			// low terrain.
			float[] msa = new float[parameters.Routes.Length];
			EnrouteElevationEntry[][] enrouteElevations = new EnrouteElevationEntry[parameters.Routes.Length][];
			for (int i = 0; i < parameters.Routes.Length; i++)
			{
				CourseBase route = parameters.Routes[i];
				// With ExpandTerrainElevations off, clearance 0 is passed and only terrain
				// directly on the track counts.
				enrouteElevations[i] = GetMaximumTerrainElevation(terrainElevation, route, i, parameters.ExpandTerrainElevations ? thresholdOptions.HorizontalTerrainClearance : 0.0);
				for (int j = 0; j < enrouteElevations[i].Length; j++)
				{
					EnrouteElevationEntry enrouteElevationEntry = enrouteElevations[i][j];
					// Each leg's msa is its highest sampled MaximumElevation plus the vertical
					// terrain clearance; for example a 1200 ft peak with 1000 ft clearance gives
					// 2200.
					msa[i] = Math.Max(msa[i], enrouteElevationEntry.MaximumElevation + (float)thresholdOptions.VerticalTerrainClearance);
				}
				if (parameters.CancellationToken != null && parameters.CancellationToken.Cancelled)
				{
					return null;
				}
			}
			// Airspace runs before spot entities, and the spot test comes last because it raises
			// msa and enrouteElevations in place before they are packed into the results.
			IList<PassedGeometryEntity<AirspaceEntity>> geometryResults = TestAirspace2<AirspaceEntity>();
			if (geometryResults == null)
			{
				return null;
			}
			IList<PassedPositionedEntity> spotResults = TestSpotEntities(msa, enrouteElevations);
			if (spotResults == null)
			{
				return null;
			}
			return new PenetrationCalculationResults
			{
				Parameters = parameters,
				GeometryEntityResults = geometryResults,
				SpotEntityResults = spotResults,
				Msa = msa,
				EnrouteElevations = enrouteElevations
			};
		}
		// With a debugger attached an empty or zero-length route throws; otherwise it yields
		// results with empty arrays and lists.
		if (System.Diagnostics.Debugger.IsAttached)
		{
			throw new NotSupportedException();
		}
		float[] emptyMsa = new float[0];
		EnrouteElevationEntry[][] emptyElevations = new EnrouteElevationEntry[0][];
		IList<PassedGeometryEntity<AirspaceEntity>> emptyGeometryResults = new List<PassedGeometryEntity<AirspaceEntity>>();
		IList<PassedPositionedEntity> emptySpotResults = new List<PassedPositionedEntity>();
		return new PenetrationCalculationResults
		{
			Parameters = parameters,
			GeometryEntityResults = emptyGeometryResults,
			SpotEntityResults = emptySpotResults,
			Msa = emptyMsa,
			EnrouteElevations = emptyElevations
		};
	}

	/// <summary>
	/// Yields each airspace entity at most once, lazily: a cheap test against the region around the
	/// whole journey, then a test against each leg's own clipping region, stopping at the first leg
	/// that overlaps.
	/// </summary>
	private static IEnumerable<AirspaceEntity> FilterAirspaceIntersectingJourney(IEnumerable<AirspaceEntity> inputAirspace, CourseBase[] legs)
	{
		SphereRegion journeyClippingRegion = PenetrationCalculationParameters.CreateJourneyClippingRegion(legs);
		foreach (AirspaceEntity candidate in inputAirspace)
		{
			if (!journeyClippingRegion.IntersectsWith(candidate.Geometry.ClippingRegion))
			{
				continue;
			}

			foreach (CourseBase leg in legs)
			{
				if (leg.ClippingRegion.IntersectsWith(candidate.Geometry.ClippingRegion))
				{
					yield return candidate;
					break;
				}
			}
		}
	}

	public IList<PassedGeometryEntity<T>> TestAirspace2<T>() where T : AirspaceEntity
	{
		// Results are appended in the order the filtered airspace is enumerated, possibly several
		// per entity when the route enters it more than once.
		List<PassedGeometryEntity<T>> results = new List<PassedGeometryEntity<T>>(256);
		EarthPosition[][] routePoints = new EarthPosition[parameters.Routes.Length][];
		for (int i = 0; i < parameters.Routes.Length; i++)
		{
			// Legs are cut into points 0.067 apart so each curved leg becomes a chain of short
			// straight segments for line intersection tests.
			routePoints[i] = parameters.Routes[i].GetPositions(0.067);
		}
		List<PolygonIntercept> intercepts = new List<PolygonIntercept>();
		foreach (AirspaceEntity candidate in FilterAirspaceIntersectingJourney(parameters.InputAirspace, parameters.Routes))
		{
			T entity = (T)candidate;
			// Inside-at-start is judged 0.001 along the first leg rather than at its start point,
			// so a start lying exactly on the boundary counts by the side the route heads into.
			EarthPosition startPosition = parameters.Routes[0].GetPositionAtDistance(0.001);
			bool startsInside = entity.Geometry.ContainsPosition(startPosition);
			intercepts.Clear();
			// Polygons with holes contribute crossings from every ring they return into the same
			// list; other geometries are read as a single point list.
			HolyPolygonGeometry holyPolygonGeometry = entity.Geometry as HolyPolygonGeometry;
			// For airspace across the dateline the route points and polygon are both moved into a
			// 0 to 360 longitude frame so their segments can be compared.
			EarthPosition[][] adjustedRoutePoints = GetRoutePointsAdjustedForDateline(routePoints, entity.Geometry.CrossesDateline);
			if (holyPolygonGeometry != null)
			{
				EarthPosition[][] polygons = holyPolygonGeometry.GetPolygons();
				foreach (EarthPosition[] polygon in polygons)
				{
					EarthPosition[] adjustedPolygon = MultiplePointsGeometry.GetPointsAdjustedForDateline(polygon, entity.Geometry.CrossesDateline);
					FindPolygonIntercepts(intercepts, entity.Geometry.ClippingRegion, adjustedPolygon, entity.Geometry.CrossesDateline, adjustedRoutePoints);
				}
			}
			else
			{
				EarthPosition[] adjustedPoints = MultiplePointsGeometry.GetPointsAdjustedForDateline(((MultiplePointsGeometry)entity.Geometry).GetPointsUnfiltered(), entity.Geometry.CrossesDateline);
				FindPolygonIntercepts(intercepts, entity.Geometry.ClippingRegion, adjustedPoints, entity.Geometry.CrossesDateline, adjustedRoutePoints);
			}
			// If the route starts on the boundary but heads inside, the first recorded crossing
			// (within 0.01 of the start) is dropped, since startsInside already opens the passage
			// there.
			if (startsInside && !entity.Geometry.ContainsPosition(parameters.Routes[0].Start) && intercepts.Count != 0 && GreatCircle.CalculateDistance(intercepts[0].Position, parameters.Routes[0].Start) < 0.01)
			{
				intercepts.RemoveAt(0);
			}
			// A lone crossing within 0.001 of the start with the route heading outward is a touch
			// at the start: the entity is treated as not entered at all.
			if (intercepts.Count == 1 && intercepts[0].Distance < 0.001)
			{
				double initialTrack = GreatCircle.CalculateHeading(parameters.Routes[0].Start, parameters.Routes[0].Finish);
				EarthPosition testPosition = GreatCircle.CalculatePosition(parameters.Routes[0].Start, initialTrack, 0.001);
				if (!entity.Geometry.ContainsPosition(testPosition))
				{
					intercepts.Clear();
					startsInside = false;
				}
			}
			// An entity is reported only if the route starts inside it or crosses its boundary
			// somewhere.
			if (intercepts.Count != 0 || startsInside)
			{
				CreatePenetrationDataFromDistances(results, entity, intercepts, startsInside, parameters.TotalDistance);
			}
			if (parameters.CancellationToken != null && parameters.CancellationToken.Cancelled)
			{
				return null;
			}
		}
		return results;
	}

	private EarthPosition[][] GetRoutePointsAdjustedForDateline(EarthPosition[][] routePoints, bool crossesDateline)
	{
		// Only negative longitudes are shifted by 360; the copies keep the shared routePoints
		// unchanged for other entities.
		if (crossesDateline)
		{
			EarthPosition[][] adjusted = new EarthPosition[routePoints.Length][];
			for (int i = 0; i < adjusted.Length; i++)
			{
				adjusted[i] = new EarthPosition[routePoints[i].Length];
				Array.Copy(routePoints[i], 0, adjusted[i], 0, routePoints[i].Length);
				for (int j = 0; j < routePoints[i].Length; j++)
				{
					if (adjusted[i][j].LongitudeInDegrees < 0f)
					{
						adjusted[i][j].LongitudeInDegrees += 360f;
					}
				}
			}
			return adjusted;
		}
		return routePoints;
	}

	private void FindPolygonIntercepts(List<PolygonIntercept> intercepts, SphereRegion polygonRegion, EarthPosition[] polygon, bool polygonCrossesDateline, EarthPosition[][] routePointsLookup)
	{
		if (polygon == null)
		{
			throw new ArgumentNullException("polygon");
		}
		if (routePointsLookup == null)
		{
			throw new ArgumentNullException("routePointsLookup");
		}
		// An empty polygon region is rejected with the same exception type as a null argument.
		if (polygonRegion.IsEmpty)
		{
			throw new ArgumentNullException("polygonRegion");
		}
		if (intercepts == null)
		{
			throw new ArgumentNullException("intercepts");
		}
		if (parameters.Routes == null)
		{
			throw new ArgumentNullException("parameters.Routes");
		}
		// distanceSoFar holds the summed lengths of earlier legs so each crossing gets a
		// whole-journey distance.
		double distanceSoFar = 0.0;
		for (int i = 0; i < parameters.Routes.Length; i++)
		{
			CourseBase route = parameters.Routes[i];
			if (route == null)
			{
				throw new ArgumentNullException("route");
			}
			// Legs whose region misses the polygon still add their length before being skipped,
			// keeping later distances right.
			if (!route.ClippingRegion.IntersectsWith(polygonRegion))
			{
				distanceSoFar += route.Distance;
				continue;
			}
			EarthPosition[] points = routePointsLookup[i];
			for (int j = 0; j < points.Length - 1; j++)
			{
				EarthPosition segmentStart = points[j];
				EarthPosition segmentFinish = points[j + 1];
				SphereRegion segmentRegion = new SphereRegion(segmentStart);
				segmentRegion.AddRangePoint(segmentFinish);
				// Bounding-box culling is skipped for dateline polygons because the regions and
				// the shifted points are in different longitude frames.
				if (!polygonCrossesDateline && !segmentRegion.IntersectsWith(polygonRegion))
				{
					continue;
				}
				// previousVertex starts at the last vertex so the closing edge from last to first
				// vertex is tested too.
				int vertex = 0;
				int previousVertex = polygon.Length - 1;
				while (vertex < polygon.Length)
				{
					EarthPosition vertexPosition = polygon[vertex];
					EarthPosition previousVertexPosition = polygon[previousVertex];
					// These four checks skip any polygon edge whose two ends both lie north,
					// south, east or west of the segment's box, since it cannot meet the segment.
					if (!polygonCrossesDateline && segmentRegion.FurthestNorth < (double)vertexPosition.LatitudeInDegrees && segmentRegion.FurthestNorth < (double)previousVertexPosition.LatitudeInDegrees)
					{
						previousVertex = vertex++;
						continue;
					}
					if (!polygonCrossesDateline && segmentRegion.FurthestSouth > (double)vertexPosition.LatitudeInDegrees && segmentRegion.FurthestSouth > (double)previousVertexPosition.LatitudeInDegrees)
					{
						previousVertex = vertex++;
						continue;
					}
					if (!polygonCrossesDateline && segmentRegion.LongitudeStart + segmentRegion.LongitudeSpan < (double)vertexPosition.LongitudeInDegrees && segmentRegion.LongitudeStart + segmentRegion.LongitudeSpan < (double)previousVertexPosition.LongitudeInDegrees)
					{
						previousVertex = vertex++;
						continue;
					}
					if (!polygonCrossesDateline && segmentRegion.LongitudeStart > (double)vertexPosition.LongitudeInDegrees && segmentRegion.LongitudeStart > (double)previousVertexPosition.LongitudeInDegrees)
					{
						previousVertex = vertex++;
						continue;
					}
					if (GeometryUtilities.DoLinesIntersect(vertexPosition, previousVertexPosition, segmentStart, segmentFinish, out var intersectionPoint))
					{
						// Rhumb-line legs measure the offset along a rhumb line, others along a
						// great circle; for legs of 30 and 40, a hit 12 into the second leg gives
						// 42.
						double interceptDistance = ((!(route is RhumbLine)) ? (distanceSoFar + GreatCircle.CalculateDistance(route.Start, intersectionPoint)) : (distanceSoFar + RhumbLine.CalculateDistance(route.Start, intersectionPoint)));
						if (double.IsNaN(interceptDistance))
						{
							// A NaN distance stops the run with an exception holding the positions
							// involved, rather than storing a crossing that would break sorting.
							throw new Exception("Debugging PolygonIntercept Distance NaN: " + distanceSoFar + ", " + route.Start.ToString() + ", " + intersectionPoint.ToString() + ", " + vertexPosition.ToString() + ", " + previousVertexPosition.ToString() + ", " + segmentStart.ToString() + ", route finish: " + segmentFinish.LatitudeInDegrees + "lat/" + segmentFinish.LongitudeInDegrees + "lon");
						}
						double heading = GreatCircle.CalculateHeading(segmentStart, segmentFinish);
						double trackBefore = heading;
						double trackAfter = heading;
						// A crossing exactly on a segment end takes its before or after heading
						// from the neighbouring segment, reaching into the previous leg's
						// second-to-last point or the next leg's second point at leg joins.
						if (intersectionPoint == segmentStart)
						{
							if (j > 0)
							{
								trackBefore = GreatCircle.CalculateHeading(points[j - 1], intersectionPoint);
							}
							else if (i > 0)
							{
								trackBefore = GreatCircle.CalculateHeading(routePointsLookup[i - 1][routePointsLookup[i - 1].Length - 2], intersectionPoint);
							}
						}
						else if (intersectionPoint == segmentFinish)
						{
							if (j < points.Length - 2)
							{
								trackAfter = GreatCircle.CalculateHeading(intersectionPoint, points[j + 2]);
							}
							else if (i < parameters.Routes.Length - 1)
							{
								trackAfter = GreatCircle.CalculateHeading(intersectionPoint, routePointsLookup[i + 1][1]);
							}
						}
						// Hits computed in the shifted frame can have longitudes past 180; they
						// are wrapped back before being stored.
						if (polygonCrossesDateline && !EarthPosition.IsValid(intersectionPoint))
						{
							intersectionPoint = EarthPosition.FromRadians(EarthPosition.WrapLongitudeRadians(intersectionPoint.LongitudeInRadians), intersectionPoint.LatitudeInRadians);
						}
						intercepts.Add(new PolygonIntercept
						{
							Distance = interceptDistance,
							Position = intersectionPoint,
							TrackBeforeIntercept = trackBefore,
							TrackAfterIntercept = trackAfter,
							RouteIndex = i,
							IsPolygonVertex = GreatCircle.CalculateDistance(intersectionPoint, vertexPosition) < 0.0001 || GreatCircle.CalculateDistance(intersectionPoint, previousVertexPosition) < 0.0001,
							IsPolygonEdge = (intersectionPoint == segmentStart || intersectionPoint == segmentFinish)
						});
					}
					previousVertex = vertex++;
				}
			}
			distanceSoFar += route.Distance;
		}
	}

	/// <summary>
	/// Orders crossings by journey distance, then by leg index when distances tie, so the toggling
	/// pass below meets them in route order.
	/// </summary>
	private static int SortPolygonIntercepts(PolygonIntercept p1, PolygonIntercept p2)
	{
		int result = p1.Distance.CompareTo(p2.Distance);
		if (result != 0)
		{
			return result;
		}
		return p1.RouteIndex.CompareTo(p2.RouteIndex);
	}

	private void CreatePenetrationDataFromDistances<T>(List<PassedGeometryEntity<T>> penetratedAirspace, T ge, List<PolygonIntercept> intercepts, bool startsInside, double finishDistance) where T : AirspaceEntity
	{
		// The cleanup passes below turn raw crossings into a list where each entry flips inside
		// and outside; each pass walks backwards so RemoveAt does not disturb indices still to be
		// visited.
		intercepts.Sort(SortPolygonIntercepts);
		for (int i = intercepts.Count - 1; i > 0; i--)
		{
			// Two vertex hits within 0.0001 are the same crossing found on both edges at that
			// vertex; one is kept.
			if (intercepts[i].IsPolygonVertex && intercepts[i - 1].IsPolygonVertex && Math.Abs(intercepts[i].Distance - intercepts[i - 1].Distance) < 0.0001)
			{
				intercepts.RemoveAt(i);
			}
		}
		for (int i = intercepts.Count - 1; i >= 0; i--)
		{
			if (intercepts[i].IsPolygonVertex || intercepts[i].IsPolygonEdge)
			{
				// Probing 0.001 back along the incoming heading and 0.001 along the outgoing
				// heading shows whether the route really changes sides; if both probes agree it
				// only grazed the boundary and the hit is removed.
				bool insideBefore = ge.Geometry.ContainsPosition(GreatCircle.CalculatePosition(intercepts[i].Position, intercepts[i].TrackBeforeIntercept - 180.0, 0.001));
				bool insideAfter = ge.Geometry.ContainsPosition(GreatCircle.CalculatePosition(intercepts[i].Position, intercepts[i].TrackAfterIntercept, 0.001));
				bool sameSide = insideBefore && insideAfter || (!insideBefore && !insideAfter);
				if (sameSide)
				{
					intercepts.RemoveAt(i);
				}
				else if (intercepts[i].Distance == 0.0)
				{
					intercepts.RemoveAt(i);
				}
			}
		}
		for (int i = intercepts.Count - 1; i > 0; i--)
		{
			// Any remaining crossings within 0.0001 of each other collapse to the first, so one
			// boundary is not counted twice.
			if (Math.Abs(intercepts[i].Distance - intercepts[i - 1].Distance) < 0.0001)
			{
				intercepts.RemoveAt(i);
			}
		}
		for (int i = intercepts.Count - 1; i >= 1; i--)
		{
			// Of two neighbouring sample-point hits where the later is a real side change, an
			// earlier one that is only a touch is removed, and i is stepped back past it.
			if (intercepts[i].IsPolygonEdge && intercepts[i - 1].IsPolygonEdge)
			{
				bool insideBefore = ge.Geometry.ContainsPosition(GreatCircle.CalculatePosition(intercepts[i].Position, intercepts[i].TrackBeforeIntercept - 180.0, 0.001));
				bool insideAfter = ge.Geometry.ContainsPosition(GreatCircle.CalculatePosition(intercepts[i].Position, intercepts[i].TrackAfterIntercept, 0.001));
				bool sameSide = insideBefore && insideAfter || (!insideBefore && !insideAfter);
				if (!sameSide)
				{
					insideBefore = ge.Geometry.ContainsPosition(GreatCircle.CalculatePosition(intercepts[i - 1].Position, intercepts[i - 1].TrackBeforeIntercept - 180.0, 0.001));
					insideAfter = ge.Geometry.ContainsPosition(GreatCircle.CalculatePosition(intercepts[i - 1].Position, intercepts[i - 1].TrackAfterIntercept, 0.001));
					bool previousSameSide = insideBefore && insideAfter || (!insideBefore && !insideAfter);
					if (previousSameSide)
					{
						intercepts.RemoveAt(i - 1);
						i--;
					}
				}
			}
		}
		PassedGeometryEntity<T> passedGeometryEntity = null;
		// Each remaining crossing toggles inside: with startsInside false and crossings at 5, 12
		// and 20, passages run 5 to 12 and 20 to the route end.
		bool inside = startsInside;
		if (inside)
		{
			passedGeometryEntity = new PassedGeometryEntity<T>(ge, 0.0, EarthPosition.Unknown);
		}
		foreach (PolygonIntercept intercept in intercepts)
		{
			if (inside)
			{
				passedGeometryEntity.EndsDistance = intercept.Distance;
				PopulatePenetrationDataWithPenetration(passedGeometryEntity, ge.VerticalGeometry);
				penetratedAirspace.Add(passedGeometryEntity);
				passedGeometryEntity = null;
			}
			else
			{
				passedGeometryEntity = new PassedGeometryEntity<T>(ge, intercept.Distance, intercept.Position);
			}
			inside = !inside;
		}
		// A passage still open after the last crossing runs to finishDistance and is flagged as
		// ending after the route finishes.
		if (passedGeometryEntity != null)
		{
			passedGeometryEntity.EndsDistance = finishDistance;
			passedGeometryEntity.EndsAfterRouteFinishes = true;
			PopulatePenetrationDataWithPenetration(passedGeometryEntity, ge.VerticalGeometry);
			penetratedAirspace.Add(passedGeometryEntity);
		}
	}

	private void PopulatePenetrationDataWithPenetration<T>(PassedGeometryEntity<T> pe, VerticalGeometry verticalGeometry) where T : GeometryEntity
	{
		List<PassedEntityPenetration> list = new List<PassedEntityPenetration>();
		PassedEntityPenetration passedEntityPenetration = null;
		// The passage is sampled every 0.1 of distance; for example begins 5.0 and ends 5.35
		// samples about 5.0, 5.1, 5.2 and 5.3, and the last run is closed at 5.35 below.
		for (double distance = pe.BeginsDistance; distance <= pe.EndsDistance; distance += 0.1)
		{
			float altitude = parameters.GetAltitude(distance);
			double elevation = 0.0;
			EarthPosition position = EarthPosition.Unknown;
			// Terrain is only read when the vertical limits depend on it; NaN terrain is taken as
			// 0.
			if (verticalGeometry.RequiresTerrainElevation)
			{
				position = parameters.GetPosition(distance);
				elevation = terrainElevation.GetMaximumElevationFeet(position);
				if (double.IsNaN(elevation))
				{
					elevation = 0.0;
				}
			}
			float bottomAltitude = verticalGeometry.GetBottomAltitude((float)elevation);
			float topAltitude = verticalGeometry.GetTopAltitude((float)elevation);
			// A sample is inside when the profile altitude lies within the bottom and top limits,
			// both ends included; each unbroken run of inside samples becomes one penetration.
			bool inside = altitude >= bottomAltitude && altitude <= topAltitude;
			if (inside)
			{
				if (passedEntityPenetration == null)
				{
					EarthPosition begin = pe.BeginsPosition;
					// A run starting at the passage's first sample uses the passage's begin
					// position, which is Unknown when the route started inside; later starts use
					// the sampled position.
					begin = ((distance != pe.BeginsDistance) ? ((position != EarthPosition.Unknown) ? position : parameters.GetPosition(distance)) : pe.BeginsPosition);
					passedEntityPenetration = new PassedEntityPenetration(begin, distance, bottomAltitude, topAltitude);
				}
				continue;
			}
			if (passedEntityPenetration != null)
			{
				// A run ends at the first sample found outside, not at the last inside sample.
				passedEntityPenetration.Finish(distance);
				list.Add(passedEntityPenetration);
				passedEntityPenetration = null;
			}
		}
		if (passedEntityPenetration != null)
		{
			passedEntityPenetration.Finish(pe.EndsDistance);
			list.Add(passedEntityPenetration);
		}
		pe.Penetrations = list.ToArray();
	}

	/// <summary>
	/// Builds a corridor polygon corridorWidth either side of the course: out along the left side,
	/// across or around the finish, back along the right side, and around or across the start.
	/// </summary>
	public static PolygonGeometry CreateRoutePolygon(CourseBase course, double corridorWidth, bool includeEndSemicircles)
	{
		EarthPosition start = course.Start;
		EarthPosition finish = course.Finish;
		double track = course.Track;
		// For a great circle finishTrack is the heading at the finish, the reverse great circle's
		// start track plus 180; other courses keep one track.
		double finishTrack = ((course is GreatCircle) ? (new GreatCircle(course.Finish, course.Start).Track + 180.0) : track);
		List<EarthPosition> points = new List<EarthPosition>(40);
		if (includeEndSemicircles)
		{
			// Bearings track+105 to track+255 in steps of 15 give 11 points on the arc behind the
			// start.
			for (double bearing = track + 105.0; bearing < track + 270.0; bearing += 15.0)
			{
				points.Add(GreatCircle.CalculatePosition(start, bearing, corridorWidth));
			}
		}
		EarthPosition[] positions = course.GetPositions(0.02);
		for (int i = 0; i < positions.Length; i++)
		{
			// Great-circle samples offset perpendicular to their local heading towards the finish;
			// the last sample uses finishTrack.
			double heading = ((i == positions.Length - 1) ? finishTrack : ((!(course is GreatCircle)) ? track : GreatCircle.CalculateHeading(positions[i], finish)));
			points.Add(GreatCircle.CalculatePosition(positions[i], heading - 90.0, corridorWidth));
		}
		if (!includeEndSemicircles)
		{
			// Without end arcs, the last left-side point is pushed 0.01 ahead along finishTrack,
			// and the closing point below 0.01 back, so the corridor slightly overlaps its
			// endpoints.
			points[points.Count - 1] = GreatCircle.CalculatePosition(points[points.Count - 1], finishTrack, 0.01);
		}
		if (includeEndSemicircles)
		{
			// Bearings finishTrack-75 to finishTrack+75 give 11 points on the arc ahead of the
			// finish.
			for (double bearing = finishTrack - 75.0; bearing < finishTrack + 90.0; bearing += 15.0)
			{
				points.Add(GreatCircle.CalculatePosition(finish, bearing, corridorWidth));
			}
		}
		for (int i = positions.Length - 1; i >= 0; i--)
		{
			// Walking back, heading-90 on the reversed heading places these points on the opposite
			// side from the first pass.
			double heading = ((i == 0) ? (track + 180.0) : ((!(course is GreatCircle)) ? (track + 180.0) : GreatCircle.CalculateHeading(positions[i], start)));
			points.Add(GreatCircle.CalculatePosition(positions[i], heading - 90.0, corridorWidth));
		}
		if (!includeEndSemicircles)
		{
			points[points.Count - 1] = GreatCircle.CalculatePosition(points[points.Count - 1], track - 180.0, 0.01);
		}
		return new PolygonGeometry(points.ToArray());
	}

	/// <summary>
	/// A four-point diamond behind the leg start: the start, points ABEAMDISTANCE abeam either
	/// side, and one ABEAMDISTANCE straight back.
	/// </summary>
	private PolygonGeometry CreateRouteBeginSegmentPolygon(CourseBase course)
	{
		double reverseTrack = course.Track - 180.0;
		EarthPosition start = course.Start;
		EarthPosition[] polygon = new EarthPosition[4]
		{
			start,
			GreatCircle.CalculatePosition(start, reverseTrack - 90.0, ABEAMDISTANCE),
			GreatCircle.CalculatePosition(start, reverseTrack, ABEAMDISTANCE),
			GreatCircle.CalculatePosition(start, reverseTrack + 90.0, ABEAMDISTANCE)
		};
		return new PolygonGeometry(polygon);
	}

	private PolygonGeometry CreateRouteEndSegmentPolygon(CourseBase[] routes, int routeIndex)
	{
		// Legs below index Routes.Length - 2 get a fan polygon at their turn, the leg at Length -
		// 2 gets a diamond ahead of its finish, and any other leg gets null.
		if (routeIndex < routes.Length - 2)
		{
			double track = routes[routeIndex].Track;
			double nextTrack = routes[routeIndex + 1].Track;
			double difference = BearingUtilities.GetDifference(track, nextTrack);
			// Turns sharper than 175 degrees get no polygon and fall through to null.
			if (Math.Abs(difference) <= 175.0)
			{
				EarthPosition finish = routes[routeIndex].Finish;
				// One fan point per whole 10 degrees of turn; a 45-degree turn gives 4 fan points
				// and 7 points in total.
				int steps = (int)(Math.Abs(difference) / ABEAMDISTANCE);
				EarthPosition[] points = new EarthPosition[3 + steps];
				points[0] = finish;
				if (BearingUtilities.IsToTheLeftOf(track, nextTrack))
				{
					points[1] = GreatCircle.CalculatePosition(finish, nextTrack + 90.0, ABEAMDISTANCE);
					for (int i = 0; i < steps; i++)
					{
						// Fan bearings start 5 degrees past the first abeam bearing and step by
						// 10, all at ABEAMDISTANCE from the finish.
						double bearing = nextTrack + 90.0 + 5.0 + (double)(i * 10);
						points[i + 2] = GreatCircle.CalculatePosition(finish, bearing, ABEAMDISTANCE);
					}
					points[^1] = GreatCircle.CalculatePosition(finish, track + 90.0, ABEAMDISTANCE);
				}
				else
				{
					points[1] = GreatCircle.CalculatePosition(finish, track - 90.0, ABEAMDISTANCE);
					for (int j = 0; j < steps; j++)
					{
						double bearing = track - 90.0 + 5.0 + (double)(j * 10);
						points[j + 2] = GreatCircle.CalculatePosition(finish, bearing, ABEAMDISTANCE);
					}
					points[^1] = GreatCircle.CalculatePosition(finish, nextTrack - 90.0, ABEAMDISTANCE);
				}
				return new PolygonGeometry(points);
			}
		}
		else if (routeIndex == routes.Length - 2)
		{
			double lastTrack = routes[routeIndex].Track;
			EarthPosition lastFinish = routes[routeIndex].Finish;
			EarthPosition[] polygon = new EarthPosition[4]
			{
				lastFinish,
				GreatCircle.CalculatePosition(lastFinish, lastTrack - 90.0, ABEAMDISTANCE),
				GreatCircle.CalculatePosition(lastFinish, lastTrack, ABEAMDISTANCE),
				GreatCircle.CalculatePosition(lastFinish, lastTrack + 90.0, ABEAMDISTANCE)
			};
			return new PolygonGeometry(polygon);
		}
		return null;
	}

	public static IEnumerable<SpotEntity> FilterSpotEntitiesNearJourney(IEnumerable<SpotEntity> inputSpotEntities, CourseBase[] legs)
	{
		// The journey region is inflated by 11 nautical miles so entities just beyond the legs'
		// bounding region still reach the 10-wide corridor tests.
		SphereRegion region = PenetrationCalculationParameters.CreateJourneyClippingRegion(legs).InflateNauticalMiles(11.0);
		foreach (SpotEntity candidate in inputSpotEntities)
		{
			if (region.Contains(candidate.Position))
			{
				yield return candidate;
			}
		}
	}

	public List<PassedPositionedEntity> TestSpotEntities(float[] msa, EnrouteElevationEntry[][] enrouteElevations)
	{
		List<PassedPositionedEntity> results = new List<PassedPositionedEntity>(512);
		PolygonGeometry[] routePolygons = new PolygonGeometry[parameters.Routes.Length];
		PolygonGeometry[] beginPolygons = new PolygonGeometry[parameters.Routes.Length];
		PolygonGeometry[] endPolygons = new PolygonGeometry[parameters.Routes.Length];
		// Polygons are built once per leg and shared by every spot entity; only the leg at index 1
		// gets a begin polygon.
		for (int i = 0; i < parameters.Routes.Length; i++)
		{
			CourseBase course = parameters.Routes[i];
			routePolygons[i] = CreateRoutePolygon(course, ABEAMDISTANCE, includeEndSemicircles: false);
			endPolygons[i] = CreateRouteEndSegmentPolygon(parameters.Routes, i);
			beginPolygons[i] = ((i == 1) ? CreateRouteBeginSegmentPolygon(course) : null);
		}
		foreach (SpotEntity entity in FilterSpotEntitiesNearJourney(parameters.InputSpotEntities, parameters.Routes))
		{
			double distanceSoFar = 0.0;
			for (int j = 0; j < parameters.Routes.Length; j++)
			{
				CourseBase route = parameters.Routes[j];
				PolygonGeometry routePolygon = routePolygons[j];
				PolygonGeometry endPolygon = endPolygons[j];
				PolygonGeometry beginPolygon = beginPolygons[j];
				// Cheap bounding-region checks on all three polygons run before any exact
				// containment test.
				if (!routePolygon.ClippingRegion.Contains(entity.Position) && (endPolygon == null || !endPolygon.ClippingRegion.Contains(entity.Position)) && (beginPolygon == null || !beginPolygon.ClippingRegion.Contains(entity.Position)))
				{
					distanceSoFar += route.Distance;
					continue;
				}
				// msa[j] is passed by reference so the leg test can raise this leg's value; the
				// loop does not stop, so an entity can be recorded on several legs.
				bool passedOnLeg = TestPassingSpotEntityOnLeg(results, distanceSoFar, route, routePolygon, entity, ref msa[j], (enrouteElevations != null) ? enrouteElevations[j] : null);
				// An entity not passed on the leg counts near the finish or start only if it is
				// inside the cap polygon and within the horizontal terrain clearance of that
				// endpoint.
				bool nearEnd = !passedOnLeg && endPolygon != null && endPolygon.ContainsPosition(entity.Position) && GreatCircle.CalculateDistance(route.Finish, entity.Position) <= thresholdOptions.HorizontalTerrainClearance;
				bool nearBegin = !passedOnLeg && beginPolygon != null && beginPolygon.ContainsPosition(entity.Position) && GreatCircle.CalculateDistance(route.Start, entity.Position) <= thresholdOptions.HorizontalTerrainClearance;
				if (nearEnd || nearBegin)
				{
					// Near the finish the distance is the leg end, with the leg length rounded to
					// 3 decimals; near the start it is the leg start.
					double distanceAlongRoute = distanceSoFar + (nearEnd ? Math.Round(route.Distance, 3) : 0.0);
					double offset = GreatCircle.CalculateDistance(nearEnd ? route.Finish : route.Start, entity.Position);
					PassingSide side;
					if (nearBegin)
					{
						side = PassingSide.Left;
					}
					else if (j == parameters.Routes.Length - 2)
					{
						// On the leg at Length - 2 the offset is recomputed as a signed
						// cross-track error against that leg, and its along-track distance
						// replaces the endpoint distance.
						offset = GreatCircle.CalculateCrossTrackError(parameters.Routes[j].Start, parameters.Routes[j].Finish, entity.Position, out distanceAlongRoute);
						side = ((!(offset < 0.0)) ? PassingSide.Right : PassingSide.Left);
						distanceAlongRoute += distanceSoFar;
					}
					else
					{
						// At other turns the side comes from the turn direction, not from the
						// entity's own position.
						side = (BearingUtilities.IsToTheLeftOf(parameters.Routes[j].Track, parameters.Routes[j + 1].Track) ? PassingSide.Right : PassingSide.Left);
					}
					// Unlike the on-leg test, a spot elevation found near an endpoint raises msa
					// only and does not change the sampled maximum elevations.
					if (entity is SpotElevation spotElevation && Math.Abs(offset) < thresholdOptions.HorizontalTerrainClearance && parameters.ExpandTerrainElevations && enrouteElevations != null)
					{
						msa[j] = Math.Max(msa[j], (float)spotElevation.ElevationFeet + (float)thresholdOptions.VerticalTerrainClearance);
					}
					bool isBusted = false;
					if (entity is Obstruction obstruction)
					{
						float altitude = parameters.GetAltitude(distanceAlongRoute);
						bool withinClearance = Math.Abs(offset) < thresholdOptions.HorizontalObstacleClearance;
						if (withinClearance)
						{
							msa[j] = Math.Max(msa[j], (float)obstruction.Altitude + (float)thresholdOptions.VerticalObstacleClearance);
							// An obstruction near the finish of a leg below index Length - 2 also
							// raises the next leg's msa, since it lies at their joint.
							if (nearEnd && j < parameters.Routes.Length - 2)
							{
								msa[j + 1] = Math.Max(msa[j + 1], (float)obstruction.Altitude + (float)thresholdOptions.VerticalObstacleClearance);
							}
						}
						isBusted = withinClearance && altitude < obstruction.Altitude + thresholdOptions.VerticalObstacleClearance;
					}
					results.Add(new PassedPositionedEntity(entity, distanceAlongRoute, offset, side, route.Finish, isBusted));
				}
				distanceSoFar += route.Distance;
			}
			if (parameters.CancellationToken != null && parameters.CancellationToken.Cancelled)
			{
				return null;
			}
		}
		// Results are sorted by distance along the route, so entries from different legs and
		// entities interleave in route order.
		results.Sort((PassedPositionedEntity s1, PassedPositionedEntity s2) => s1.DistanceAlongRoute.CompareTo(s2.DistanceAlongRoute));
		return results;
	}

	private bool TestPassingSpotEntityOnLeg(List<PassedPositionedEntity> results, double baseDistanceAlongSector, CourseBase route, PolygonGeometry routeGeometry, SpotEntity entity, ref float courseMsa, EnrouteElevationEntry[] enrouteElevations)
	{
		if (entity == null)
		{
			throw new ArgumentNullException("entity");
		}
		if (route == null)
		{
			throw new ArgumentNullException("route");
		}
		// An entity within 0.5 of either leg end counts even outside the corridor polygon.
		bool nearStart = GreatCircle.CalculateDistance(entity.Position, route.Start) < 0.5;
		bool nearFinish = GreatCircle.CalculateDistance(entity.Position, route.Finish) < 0.5;
		if (!routeGeometry.ContainsPosition(entity.Position) && !nearStart && !nearFinish)
		{
			return false;
		}
		double crossTrackError = route.CalculateCrossTrackError(entity.Position, out var distanceAlongTrack);
		// When the cross-track error is NaN, an entity near the start or finish is placed on that
		// endpoint with zero offset; otherwise it is not passed on this leg.
		if (double.IsNaN(crossTrackError))
		{
			if (nearStart)
			{
				distanceAlongTrack = 0.0;
				crossTrackError = 0.0;
			}
			else
			{
				if (!nearFinish)
				{
					return false;
				}
				distanceAlongTrack = route.Distance;
				crossTrackError = 0.0;
			}
		}
		double distanceAlongRoute = baseDistanceAlongSector + distanceAlongTrack;
		// positionAtFraction is the point on the leg abeam the entity, stored with the result.
		EarthPosition positionAtFraction = route.GetPositionAtFraction(distanceAlongTrack / route.Distance);
		if (entity is SpotElevation spotElevation && Math.Abs(crossTrackError) < thresholdOptions.HorizontalTerrainClearance && parameters.ExpandTerrainElevations && enrouteElevations != null)
		{
			courseMsa = Math.Max(courseMsa, (float)spotElevation.ElevationFeet + (float)thresholdOptions.VerticalTerrainClearance);
			// Spot elevations within the terrain clearance raise both the leg's msa and the
			// nearest sampled maximum elevation when terrain expansion is on.
			InjectSpotElevationIntoMaximumElevationFigures(enrouteElevations, distanceAlongTrack, spotElevation.ElevationFeet);
		}
		bool isBusted = false;
		if (entity is Obstruction obstruction)
		{
			float altitude = parameters.GetAltitude(distanceAlongRoute);
			bool withinClearance = Math.Abs(crossTrackError) < thresholdOptions.HorizontalObstacleClearance;
			if (withinClearance)
			{
				courseMsa = Math.Max(courseMsa, (float)obstruction.Altitude + (float)thresholdOptions.VerticalObstacleClearance);
			}
			// Busted means within horizontal clearance and below obstruction altitude plus
			// vertical clearance: a 1500 ft obstruction with 500 ft clearance busts an 1800 ft
			// profile altitude.
			isBusted = withinClearance && altitude < obstruction.Altitude + thresholdOptions.VerticalObstacleClearance;
		}
		// The offset is stored as a magnitude; a positive cross-track error means Right, zero or
		// negative means Left.
		results.Add(new PassedPositionedEntity(entity, distanceAlongRoute, Math.Abs(crossTrackError), (!(crossTrackError > 0.0)) ? PassingSide.Left : PassingSide.Right, positionAtFraction, isBusted));
		return true;
	}

	/// <summary>
	/// Finds the sample whose Distance is closest to distanceAlongTrack, taking the first on ties,
	/// and raises only its MaximumElevation, leaving Elevation unchanged.
	/// </summary>
	private void InjectSpotElevationIntoMaximumElevationFigures(EnrouteElevationEntry[] enrouteElevationEntry, double distanceAlongTrack, int elevation)
	{
		int nearestIndex = -1;
		double nearestDifference = double.MaxValue;
		for (int i = 0; i < enrouteElevationEntry.Length; i++)
		{
			double difference = Math.Abs(enrouteElevationEntry[i].Distance - distanceAlongTrack);
			if (difference < nearestDifference)
			{
				nearestDifference = difference;
				nearestIndex = i;
			}
		}
		enrouteElevationEntry[nearestIndex].MaximumElevation = Math.Max(enrouteElevationEntry[nearestIndex].MaximumElevation, elevation);
	}
}
