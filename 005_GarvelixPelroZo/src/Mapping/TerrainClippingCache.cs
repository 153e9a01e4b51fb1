using System;
using System.Collections.Generic;
using Garvelix.Aviation;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Mapping {
	/// <summary>
	/// Holds cache of clipped coordinates produced when rendering parts of the terrain
	/// that are outside the map area, so as to prevent screen filling when rotated.
	/// </summary>
	internal class TerrainClippingCache {
		/// <summary>
		/// Grown 50 nautical miles beyond the projection's clipping region when rebuilt, so small
		/// pans inside it keep reusing the cached results.
		/// </summary>
		SphereRegion clippingRegion;
		/// <summary>
		/// Keyed on the raw geometry instance; a null value records that clipping left fewer than 3
		/// points, so that polygon is not clipped again until the cache is cleared.
		/// </summary>
		Dictionary<PolygonGeometry, PolygonGeometry> clippedPositions;
		double lastScale = double.NaN;

		public TerrainClippingCache() {
			clippedPositions = new Dictionary<PolygonGeometry, PolygonGeometry>();
		}

		/// <summary>
		/// Returns null for dateline-crossing geometry, the raw geometry when clipping cannot be
		/// done safely, or a cached clipped copy that may be null if nothing drawable remains.
		/// </summary>
		public PolygonGeometry GetClippedPositions(PolygonGeometry rawGeometry, PortableProjection projection, MapRenderingEnvironment renderingEnvironment) {
			if (rawGeometry.CrossesDateline) return null;
			if (projection.ClippingRegion.CrossesDateline) return rawGeometry;

			// If the new clipping bounds are larger than our current ones, or if the scale has changed, regenerate all cached values
			if (clippingRegion.IsEmpty || !clippingRegion.Contains(projection.ClippingRegion) || double.IsNaN(lastScale) || projection.Scale != lastScale) {
				clippedPositions.Clear();
				clippingRegion = projection.ClippingRegion.InflateNauticalMiles(50);
				lastScale = projection.Scale;
			}

			PolygonGeometry result;
			if (!clippedPositions.TryGetValue(rawGeometry, out result)) {
				EarthPosition[] rawPositions = MultiplePointsGeometry.GetPointsAdjustedForDateline(rawGeometry.GetPointsUnfiltered(), rawGeometry.CrossesDateline);

				// Works on a local copy so that narrowing to one side of the dateline never
				// changes the cached region used for later calls.
				SphereRegion clipping = clippingRegion;
				if (clipping.CrossesDateline) {
					// We need to clip to either side of the dateline separately
					// The result generated for one side MUST NOT cross the dateline, otherwise
					// you end up with horribly wrong results, so if we can't do it, just have to give up.

					if (rawPositions[0].LongitudeInDegrees < 0f) {
						// As left edge is always clipped by right edge and vice versa, we need to use max bearing DIFFERENCE, not just "maximum bearing"
						double start = BearingUtilities.Normalize180(clipping.LongitudeStart) + clipping.LongitudeSpan - 180;
						// The western half runs from -180 east to where the region ends. The span
						// is the longitude span plus the start in the -180..180 range, minus 180.
						clipping = SphereRegion.FromSpan(-180, start, clipping.FurthestSouth, clipping.FurthestNorth);
					} else {
						// The eastern half runs from the region's start longitude up to 180, so
						// its span is 180 minus that start.
						clipping = SphereRegion.FromSpan(clipping.LongitudeStart, 180 - clipping.LongitudeStart, clipping.FurthestSouth, clipping.FurthestNorth);
					}

					if (clipping.CrossesDateline) {
						// Still crosses dateline??? We failed... we'll just have to give up.
						return rawGeometry;
					}
				}

				// ClipEarthPolygon throws for bounds that cross the dateline, which is why the
				// check just above must come first.
				EarthPosition[] newPositions = ClipEarthPolygon(clipping, rawPositions, rawPositions.Length, renderingEnvironment.PositionArrayCache);
				// Fewer than 3 points cannot form a polygon, so result stays null and that null is
				// cached.
				if (newPositions.Length >= 3) result = new PolygonGeometry(newPositions, clipping);

				clippedPositions[rawGeometry] = result;
			}

			return result;
		}

		enum RectangleEdge {
			Left,
			Right,
			Top,
			Bottom
		}

		/// <summary>
		/// Clips against the four edges in turn, each pass feeding the next while the two rented
		/// buffers swap roles. The result is a fresh array sized to the final point count; if
		/// memory runs out, the input array is returned unchanged.
		/// </summary>
		public static EarthPosition[] ClipEarthPolygon(SphereRegion bounds, EarthPosition[] inPolygon, int pointCount, ArrayCache<EarthPosition> positionCache) {
			if (bounds.CrossesDateline) throw new InvalidOperationException();
			try {
				// Each pass can add points, so 8 spare slots are rented. AddPoint grows a buffer
				// through the cache if that is still not enough.
				EarthPosition[] intermediate1 = positionCache.Rent(inPolygon.Length + 8);
				EarthPosition[] intermediate2 = positionCache.Rent(inPolygon.Length + 8);
				// Clip one axis and store the result in PointArray1
				SutherlandHodgmanOneAxis(bounds, RectangleEdge.Left, inPolygon, pointCount, ref intermediate1, out pointCount, true, positionCache);
				// Now Clip the result from PointArray1 and store it in PointArray2
				SutherlandHodgmanOneAxis(bounds, RectangleEdge.Right, intermediate1, pointCount, ref intermediate2, out pointCount, true, positionCache);
				// Now Clip the result from PointArray2 and store it in PointArray1
				SutherlandHodgmanOneAxis(bounds, RectangleEdge.Top, intermediate2, pointCount, ref intermediate1, out pointCount, true, positionCache);
				// Now Clip the result from PointArray1 and store it in PointArray2
				SutherlandHodgmanOneAxis(bounds, RectangleEdge.Bottom, intermediate1, pointCount, ref intermediate2, out pointCount, true, positionCache);
				// Finally, store all the points in PointArray2 up to pointCount into PositionArray
				EarthPosition[] outPolygon = new EarthPosition[pointCount];
				Array.Copy(intermediate2, outPolygon, pointCount);

				positionCache.Return(intermediate1);
				positionCache.Return(intermediate2);

				return outPolygon;
			} catch (OutOfMemoryException) {
				// If memory runs out, the unclipped input is returned and any rented buffers are
				// not handed back to the cache.
				return inPolygon;
			}
		}


		//This subroutine is a single iteration of the Sutherland-Hodgman main loop
		//It takes in an array of points and its bounds, clips the points to within
		//  those bounds, and stores the new points in another array. The new point count
		//  is stored in outputCount.
		private static void SutherlandHodgmanOneAxis(SphereRegion bounds, RectangleEdge edge, EarthPosition[] inputArray, int inputCount, ref EarthPosition[] outputArray, out int outputCount, bool closed, ArrayCache<EarthPosition> positionCache) {
			outputCount = 0;
			if (inputCount == 0) {
				return;
			}

			EarthPosition S = inputArray[inputCount - 1];
			bool prev = closed ? IsInside(bounds, edge, S) : false;

			for (int i = 0; i < inputCount; i++) {
				EarthPosition E = inputArray[i];
				bool current = IsInside(bounds, edge, E);
				if (current) {
					if (!prev) {
						// For an open path, the first point has no incoming segment, so no
						// intercept is added in front of it.
						if (closed || i != 0) {
							AddPoint(ref outputArray, ref outputCount, LineIntercept(bounds, edge, S, E), positionCache);
						}
					}
					AddPoint(ref outputArray, ref outputCount, E, positionCache);
				} else if (prev) {
					AddPoint(ref outputArray, ref outputCount, LineIntercept(bounds, edge, S, E), positionCache);
				}

				S = E;
				prev = current;
			}
		}

		/// <summary>
		/// Grows the array by 8 slots at a time. The old buffer goes back to the cache and the
		/// caller's reference is replaced.
		/// </summary>
		private static void AddPoint(ref EarthPosition[] array, ref int pointCount, EarthPosition point, ArrayCache<EarthPosition> positionCache) {
			if (pointCount == array.Length) {
				EarthPosition[] newArray = positionCache.Rent(array.Length + 8);
				Array.Copy(array, 0, newArray, 0, array.Length);
				positionCache.Return(array);
				array = newArray;
			}
			array[pointCount] = point;
			pointCount++;
		}

		private static bool IsInside(SphereRegion bounds, RectangleEdge edge, EarthPosition p) {
			//If the point is inside the bounds, return true, else false
			switch (edge) {
				case RectangleEdge.Left:
					// Left and bottom edges count as inside when the point is exactly on them,
					// while right and top edges do not. A point on a shared corner therefore
					// belongs to only one side.
					return !(p.LongitudeInDegrees < bounds.LongitudeStart);
				case RectangleEdge.Right:
					return !(p.LongitudeInDegrees >= bounds.LongitudeStart + bounds.LongitudeSpan);
				case RectangleEdge.Top:
					return !(p.LatitudeInDegrees >= bounds.FurthestNorth);
				case RectangleEdge.Bottom:
					return !(p.LatitudeInDegrees < bounds.FurthestSouth);
				default:
					throw new ArgumentException("edge");
			}
		}


		//This function is the math routine for calculating the point of intersection
		//  of a specfic bounds edge and another 2-point segment.
		//A and B are the vertices of the line segment to check
		//Returns the position of the intercept
		private static EarthPosition LineIntercept(SphereRegion bounds, RectangleEdge edge, EarthPosition a, EarthPosition b) {
			// Identical endpoints would divide by zero, so the point itself is returned.
			if (a == b)
				return a;

			switch (edge) {
				case RectangleEdge.Bottom:
					// A segment parallel to the edge cannot cross it. The callers only ask for an
					// intercept when the two endpoints lie on different sides, so this should not
					// happen.
					if (b.LatitudeInDegrees == a.LatitudeInDegrees)
						throw new ArgumentException("no intercept found");
					return new EarthPosition(
						a.LongitudeInDegrees + (b.LongitudeInDegrees - a.LongitudeInDegrees) * (bounds.FurthestSouth - a.LatitudeInDegrees) / (b.LatitudeInDegrees - a.LatitudeInDegrees),
						bounds.FurthestSouth
					);
				case RectangleEdge.Left:
					if (b.LongitudeInDegrees == a.LongitudeInDegrees)
						throw new ArgumentException("no intercept found");
					return new EarthPosition(
						bounds.LongitudeStart,
						a.LatitudeInDegrees + (b.LatitudeInDegrees - a.LatitudeInDegrees) * (bounds.LongitudeStart - a.LongitudeInDegrees) / (b.LongitudeInDegrees - a.LongitudeInDegrees)
					);
				case RectangleEdge.Right: {
					if (b.LongitudeInDegrees == a.LongitudeInDegrees)
						throw new ArgumentException("no intercept found");
					double lonInter = bounds.LongitudeStart + bounds.LongitudeSpan;
					return new EarthPosition(
						lonInter,
						a.LatitudeInDegrees + (b.LatitudeInDegrees - a.LatitudeInDegrees) * (lonInter - a.LongitudeInDegrees) / (b.LongitudeInDegrees - a.LongitudeInDegrees)
					);
				}
				case RectangleEdge.Top:
					if (b.LatitudeInDegrees == a.LatitudeInDegrees)
						throw new ArgumentException("no intercept found");
					return new EarthPosition(
						a.LongitudeInDegrees + (b.LongitudeInDegrees - a.LongitudeInDegrees) * (bounds.FurthestNorth - a.LatitudeInDegrees) / (b.LatitudeInDegrees - a.LatitudeInDegrees),
						bounds.FurthestNorth
					);
				default:
					throw new ArgumentException("no intercept found");
			}
		}
	}
}
