/*
 * Bridges map geometry and ClipperLib's integer geometry. Earth positions are projected to local
 * pixel points, scaled by PRECISIONMULTIPLIER and rounded to IntPoint, then offset (buffered) or
 * clipped (difference, union, intersection). The resulting contours are divided back down and
 * unprojected into polygon, holed-polygon or polyline geometry. GeometryToIntPoints is the common
 * entry for area input and also fixes ring orientation, outer rings one way and holes the other.
 * GeometryToIntPoints and PositionsToIntPoints bracket their projection calls with
 * EnterCoordinateGroup and LeaveCoordinateGroup. In clipped or buffered area results, a top-level
 * PolyTree node with no children becomes a plain polygon; otherwise
 * CreateHolyPolygonGeometryFromPolynode joins it with its direct children.
 */
using ClipperLib;
using Garvelix.Mapping;
using Garvelix.PelroZo.Mapping;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Garvelix.PelroZo.Drawing {
    /// <summary>
    /// Converts Vector Mapping geometry operations to ClipperLib geometry operations.
    /// </summary>
    static class ClipperBridge {
        /// <summary>
        /// Scale between local pixel units and Clipper integer units, giving one-tenth-pixel
        /// resolution: (12.34, 5.67) becomes IntPoint(123, 57) and converts back to (12.3, 5.7).
        /// Buffer amounts are multiplied by it too, so callers give offsets in pixels.
        /// </summary>
        public const float PRECISIONMULTIPLIER = 10;

        /// <summary>
        /// Offsets one path by amount pixels, with join and end style chosen by the caller; the
        /// path must already be in Clipper units, for example from PointsToIntPoints, and the
        /// result can hold several paths.
        /// </summary>
        public static List<List<IntPoint>> BufferPolyline(List<IntPoint> polyline, float amount, JoinType joinType, EndType endType) {
            // Miter limit 2 and arc tolerance 10 Clipper units, which at a multiplier of 10 lets
            // rounded joins deviate up to one pixel from a true arc.
            var clipperOffset = new ClipperOffset(2.0, 10);
            clipperOffset.AddPaths(new List<List<IntPoint>>() { polyline }, joinType, endType);
            var test = new List<List<IntPoint>>();
            clipperOffset.Execute(ref test, amount * PRECISIONMULTIPLIER);
            return test;
        }

        /// <summary>
        /// Like BufferPolyline but for closed rings with round joins; the result is a flat list of
        /// paths, so outer rings and holes are not grouped as they are in BufferGeometries.
        /// </summary>
        public static List<List<IntPoint>> BufferPolygons(List<List<IntPoint>> polygons, float amount) {
            var clipperOffset = new ClipperOffset(2.0, 10);
            clipperOffset.AddPaths(polygons, JoinType.jtRound, EndType.etClosedPolygon);
            var result = new List<List<IntPoint>>();
            clipperOffset.Execute(ref result, amount * PRECISIONMULTIPLIER);
            return result;
        }

        /// <summary>
        /// Performs a buffering operation on a series of closed polygons
        /// </summary>
        /// <param name="geometries">Areageometries to process.</param>
        /// <param name="amountPixels">The desired buffer amount in pixels.</param>
        /// <param name="projection">The current projection</param>
        /// <param name="joinType">Defines how vertices are tranformed.</param>
        /// <param name="rough">Set to true if you want to reduce the amount of points required to define a polygon.  This can produce a jagged for high zoom levels.</param>
        public static IEnumerable<AreaGeometry> BufferGeometries(List<AreaGeometry> geometries, float amountPixels, PortableProjection projection, JoinType joinType = JoinType.jtRound, bool rough = false) {
            // The method is an iterator, so projection and offsetting run only when the result is
            // first enumerated. All rings of all geometries are offset together, so overlapping
            // buffers come out as one merged contour.
            var intpoints = new List<List<IntPoint>>();
            foreach (var g in geometries) {
                intpoints.AddRange(GeometryToIntPoints(g, projection, rough));
            }
            var clipperoffset = new ClipperOffset(2, 10);
            clipperoffset.AddPaths(intpoints, joinType, EndType.etClosedPolygon);
            var tree = new PolyTree();
            // Offset is amountPixels times 10 Clipper units, e.g. 3 pixels offsets by 30;
            // executing into a PolyTree keeps the outer and hole nesting the loop below relies on.
            clipperoffset.Execute(ref tree, amountPixels * PRECISIONMULTIPLIER);

            // Only top-level nodes are visited; each is an outer contour and its direct children
            // are its holes.
            foreach (var node in tree.Childs) {
                if (node.ChildCount == 0) {
                    var positions = ClipperBridge.IntPointsToPositions(node.Contour, projection);
                    yield return new PolygonGeometry(positions);
                } else {
                    yield return CreateHolyPolygonGeometryFromPolynode(node, projection);
                }
            }
        }

        /// <summary>
        /// Appends the rings of one area geometry to list, using points already projected through
        /// the rendering cache instead of projecting here. Orientation is the opposite of
        /// GeometryToIntPoints: the outer ring ends with Clipper.Orientation false and holes with
        /// true.
        /// </summary>
        public static void AddPolygonsToPolygonList(List<List<IntPoint>> list, MapRenderingEnvironment projectedDataCache, PortableProjection projection, AreaGeometry geometry) {
            var points = MapDrawingUtilities.ProjectPositions(projectedDataCache, projection, geometry);
            var hpolygon = geometry as HolyPolygonGeometry;
            if (hpolygon != null) {
                // Ring idx runs from its start index to the next one, the last ring to the end of
                // Points: StartIndices {0, 5, 9} with 12 points gives rings of 5, 4 and 3 points.
                for (int idx = 0; idx < hpolygon.StartIndices.Length; idx++) {
                    int start = hpolygon.StartIndices[idx];
                    int length;
                    if (idx < hpolygon.StartIndices.Length - 1) {
                        length = hpolygon.StartIndices[idx + 1] - start;
                    } else {
                        length = hpolygon.Points.Length - start;
                    }
                    var intpoints = PointsToIntPoints(points.Slice(hpolygon.StartIndices[idx], length));
                    // Ring 0 is the outer boundary; reversing sets its direction however the
                    // source stored it.
                    if (idx == 0 && Clipper.Orientation(intpoints) == true) {
                        intpoints.Reverse();
                    } else if (idx != 0 && Clipper.Orientation(intpoints) == false) {
                        intpoints.Reverse();
                    }
                    list.Add(intpoints);
                }
            } else {
                var intpoints = PointsToIntPoints(points);
                if (Clipper.Orientation(intpoints) == true) {
                    intpoints.Reverse();
                }
                list.Add(intpoints);
            }
        }

        /// <summary>
        /// Projects a sequence of positions inside a coordinate group entered at the first position
        /// with the dateline flag false; an empty array throws on positions[0].
        /// </summary>
        public static List<IntPoint> PositionsToIntPoints(EarthPosition[] positions, PortableProjection projection) {
            var points = new System.Drawing.PointF[positions.Length];
            projection.EnterCoordinateGroup(positions[0], false);
            for (int i = 0; i < points.Length; i++) {
                points[i] = projection.WorldToLocalPlatform(positions[i]);
            }
            projection.LeaveCoordinateGroup();
            return PointsToIntPoints(points);
        }

        /// <summary>
        /// Converts intpoints to EarthPositions.
        /// </summary>
        /// <param name="intpoints">List to convert</param>
        /// <param name="projection">The projection used to calculate the EarthPositions.</param>
        /// <returns>An array of earthpositions.</returns>
        public static EarthPosition[] IntPointsToPositions(List<IntPoint> intpoints, PortableProjection projection) {
            // Reverses the forward path: each IntPoint is divided by the multiplier, then
            // unprojected with LocalToWorldPlatform.
            var points = IntPointsToPoints(intpoints);
            var positions = new EarthPosition[points.Length];
            for (int i = 0; i < points.Length; i++) {
                positions[i] = projection.LocalToWorldPlatform(points[i]);
            }
            return positions;
        }

        /// <summary>
        /// Converts an array of PointF to intpoints
        /// </summary>
        /// <param name="points">Array of PointF's to convert</param>
        /// <returns>A list of intpoints</returns>
        public static List<IntPoint> PointsToIntPoints(System.ReadOnlySpan<PointF> points) {
            var intpoints = new List<IntPoint>(points.Length);
            for (int i = 0; i < points.Length; i++) {
                // Each coordinate is scaled, rounded to the nearest whole unit and stored as long:
                // 3.26 pixels gives 33, while 3.25 gives 32.5, which Math.Round's default to-even
                // rule turns into 32.
                intpoints.Add(new IntPoint((long)(int)Math.Round(points[i].X * PRECISIONMULTIPLIER), (long)(int)Math.Round(points[i].Y * PRECISIONMULTIPLIER)));
            }
            return intpoints;
        }

        /// <summary>
        /// Converts point array to intpoints
        /// </summary>
        /// <param name="points">The points to convert</param>
        /// <returns>A representation of the points in ints</returns>
        public static List<IntPoint> PointsToIntPoints(Point[] points) {
            // Whole-pixel Point input always lands on a multiple of 10 units, e.g. (4, 7) becomes
            // (40, 70).
            var intpoints = new List<IntPoint>(points.Length);
            for (int i = 0; i < points.Length; i++) {
                intpoints.Add(new IntPoint((long)(int)Math.Round(points[i].X * PRECISIONMULTIPLIER), (long)(int)Math.Round(points[i].Y * PRECISIONMULTIPLIER)));
            }
            return intpoints;
        }

        /// <summary>
        /// Takes a list of intpoints and converts them into a collection of PointF's
        /// </summary>
        /// <param name="intPoints">The collection of IntPoints to be converted to a collection of points.</param>
        /// <returns>A collection of PointF's</returns>
        public static PointF[] IntPointsToPoints(List<IntPoint> intPoints) {
            var points = new PointF[intPoints.Count];
            for (int i = 0; i < points.Length; i++) {
                // Division is done in float, so 57 units returns 5.7 pixels; precision lost by the
                // earlier rounding is not recovered.
                points[i] = new PointF((float)intPoints[i].X / ClipperBridge.PRECISIONMULTIPLIER, (float)intPoints[i].Y / ClipperBridge.PRECISIONMULTIPLIER);
            }
            return points;
        }

        /// <summary>
        /// Takes two polygon sets and returns a polygon set with subractGeometries taken out of it.
        /// </summary>
        /// <param name="baseGeometries">The base set of geometries.</param>
        /// <param name="subtractGeometries">The set of geometries you want to remove from base.</param>
        /// <param name="projection">A valid projection.</param>
        /// <returns>A collection of AreaGeometries.</returns>
        public static IEnumerable<AreaGeometry> Subtract(IEnumerable<AreaGeometry> baseGeometries, IEnumerable<AreaGeometry> subtractGeometries, PortableProjection projection) {
            // The base set is the subject and subtractGeometries is the clip side; for a
            // difference this order decides what is removed from what.
            return ClipperOperation(baseGeometries, subtractGeometries, ClipType.ctDifference, projection);
        }

        /// <summary>
        /// Returns a combined list of polygons.
        /// </summary>
        /// <param name="baseGeometries">First collection of polygons.</param>
        /// <param name="subtractGeometries">Second collection of polygons.</param>
        /// <param name="projection">The projection.</param>
        /// <returns>A new collection of a union between two collections of Area</returns>
        public static IEnumerable<AreaGeometry> Union(IEnumerable<AreaGeometry> baseGeometries, IEnumerable<AreaGeometry> subtractGeometries, PortableProjection projection) {
            // For a union both parameters play the same part; subtractGeometries is simply passed
            // as the clip side.
            return ClipperOperation(baseGeometries, subtractGeometries, ClipType.ctUnion, projection);
        }

        /// <summary>
        /// Converts both sets with GeometryToIntPoints, runs one boolean operation with even-odd
        /// filling, and maps top-level PolyTree nodes back to geometries. Being an iterator,
        /// nothing runs and no exception is thrown until enumeration starts.
        /// </summary>
        private static IEnumerable<AreaGeometry> ClipperOperation(IEnumerable<AreaGeometry> subjectGeometries, IEnumerable<AreaGeometry> clipGeometries, ClipType clipType, PortableProjection projection) {
            var subjectList = new List<List<IntPoint>>();
            foreach (var g in subjectGeometries) {
                subjectList.AddRange(GeometryToIntPoints(g, projection));
            }
            var clipList = new List<List<IntPoint>>();
            foreach (var g in clipGeometries) {
                clipList.AddRange(GeometryToIntPoints(g, projection));
            }
            var clipper = new Clipper(0);
            clipper.AddPaths(subjectList, PolyType.ptSubject, true);
            clipper.AddPaths(clipList, PolyType.ptClip, true);
            var resultTree = new ClipperLib.PolyTree();

            // A false result from Execute becomes an InvalidOperationException, raised during
            // enumeration.
            if (!clipper.Execute(clipType, resultTree, PolyFillType.pftEvenOdd)) {
                throw new InvalidOperationException();
            }
            foreach (var node in resultTree.Childs) {
                if (node.ChildCount == 0) {
                    var positions = ClipperBridge.IntPointsToPositions(node.Contour, projection);
                    yield return new PolygonGeometry(positions);
                } else {
                    yield return CreateHolyPolygonGeometryFromPolynode(node, projection);
                }
            }
        }

        /// <summary>
        /// Intersect a geometry with a series of other geometries.
        /// </summary>
        /// <param name="geometry">Any PolygonalAreaGeometry to be chopped up</param>
        /// <param name="clipGeometries">The collection of AreaGeometries used to clip the target geometry.</param>
        /// <param name="projection">A valid projection.</param>
        /// <param name="clipper">The clipper instance to use.  If omitted a new clipper is created.  Use this param when performing many operations in bulk.</param>
        /// <returns>An IEnumerable collection of geoemtries.</returns>
        public static IEnumerable<AreaGeometry> ClipTwoDimensionalGeometry(AreaGeometry geometry, IEnumerable<AreaGeometry> clipGeometries, PortableProjection projection, Clipper clipper = null) {
            // Clip rings are converted before the subject; as the operation is an intersection,
            // output exists only where the subject overlaps them.
            var intpointClip = new List<List<IntPoint>>();
            foreach (var g in clipGeometries) {
                intpointClip.AddRange(GeometryToIntPoints(g, projection));
            }
            var intpoints = GeometryToIntPoints(geometry, projection);
            // A passed-in clipper is cleared of paths from earlier use; because this is an
            // iterator, the clearing and the whole operation happen on first enumeration, not at
            // the call.
            if (clipper == null) {
                clipper = new Clipper(0);
            } else {
                clipper.Clear();
            }

            clipper.AddPaths(intpointClip, PolyType.ptClip, true);
            clipper.AddPaths(intpoints, PolyType.ptSubject, true);
            var resultTree = new ClipperLib.PolyTree();

            if (!clipper.Execute(ClipType.ctIntersection, resultTree, PolyFillType.pftEvenOdd)) {
                throw new InvalidOperationException();
            }

            foreach (var node in resultTree.Childs) {
                if (node.ChildCount == 0) {
                    var positions = ClipperBridge.IntPointsToPositions(node.Contour, projection);
                    yield return new PolygonGeometry(positions);
                } else {
                    yield return CreateHolyPolygonGeometryFromPolynode(node, projection);
                }
            }
        }

        /// <summary>
        /// Flattens an outer contour and its direct child holes into one position array plus start
        /// indices: an outer ring of 6 points and holes of 4 and 5 give StartIndices {0, 6, 10}
        /// over 15 positions.
        /// </summary>
        public static HolyPolygonGeometry CreateHolyPolygonGeometryFromPolynode(PolyNode node, PortableProjection projection) {
            var positions = new List<EarthPosition>();
            var startIdxs = new List<int>();
            EarthPosition[] pos;
            pos = ClipperBridge.IntPointsToPositions(node.Contour, projection);
            startIdxs.Add(0);
            positions.AddRange(pos);
            foreach (var childNode in node.Childs) {
                pos = ClipperBridge.IntPointsToPositions(childNode.Contour, projection);
                startIdxs.Add(positions.Count);
                positions.AddRange(pos);
            }
            return new HolyPolygonGeometry(positions.ToArray(), startIdxs.ToArray());
        }

        /// <summary>
        /// Clips an open line to the clip areas: the line is added as an open subject path, and
        /// each inside part comes back as its own polyline, so a line crossing one area twice can
        /// yield two pieces.
        /// </summary>
        public static IEnumerable<PolylineGeometry> ClipPolyline(PolylineGeometry polyline, IEnumerable<AreaGeometry> clipGeometries, PortableProjection projection) {
            var intpointClip = new List<List<IntPoint>>();
            foreach (var g in clipGeometries) {
                intpointClip.AddRange(GeometryToIntPoints(g, projection));
            }
            var intpoints = PositionsToIntPoints(polyline.GetPointsUnfiltered(), projection);
            var clipper = new Clipper(0);
            clipper.AddPaths(intpointClip, PolyType.ptClip, true);
            clipper.AddPath(intpoints, PolyType.ptSubject, false);
            var resultTree = new ClipperLib.PolyTree();

            if (!clipper.Execute(ClipType.ctIntersection, resultTree, PolyFillType.pftEvenOdd)) {
                throw new InvalidOperationException();
            }

            // Open results are read with OpenPathsFromPolyTree rather than from the tree's closed
            // contours.
            var paths = Clipper.OpenPathsFromPolyTree(resultTree);
            foreach (var path in paths) {
                var positions = ClipperBridge.IntPointsToPositions(path, projection);
                yield return new PolylineGeometry(positions);
            }
        }

        /// <summary>
        /// Converts one area geometry to Clipper rings inside a coordinate group opened at its
        /// first position with its dateline flag, leaving the group before returning. Outer rings
        /// are made to satisfy Clipper.Orientation true and holes false; rough is passed through to
        /// PositionsToIntPointsCore.
        /// </summary>
        public static List<List<IntPoint>> GeometryToIntPoints(AreaGeometry geometry, PortableProjection projection, bool rough = false) {
            var endResults = new List<List<IntPoint>>();
            var positions = geometry.GetPointsUnfiltered();
            projection.EnterCoordinateGroup(positions[0], geometry.CrossesDateline);
            var hpolygon = geometry as HolyPolygonGeometry;
            if (hpolygon != null) {
                for (int idx = 0; idx < hpolygon.StartIndices.Length; idx++) {
                    int start = hpolygon.StartIndices[idx];
                    int length;
                    if (idx < hpolygon.StartIndices.Length - 1) {
                        length = hpolygon.StartIndices[idx + 1] - start;
                    } else {
                        length = hpolygon.Points.Length - start;
                    }

                    // Each ring is copied into its own array because PositionsToIntPointsCore
                    // projects a whole array.
                    EarthPosition[] section = new EarthPosition[length];
                    Array.Copy(positions, hpolygon.StartIndices[idx], section, 0, length);

                    var intpoints = PositionsToIntPointsCore(section, projection, rough);

                    if (idx == 0 && Clipper.Orientation(intpoints) == false) {
                        intpoints.Reverse();
                    } else if (idx != 0 && Clipper.Orientation(intpoints) == true) {
                        intpoints.Reverse();
                    }
                    endResults.Add(intpoints);
                }
            } else {
                var outerpoints = PositionsToIntPointsCore(positions, projection, rough);
                if (Clipper.Orientation(outerpoints) == false) {
                    outerpoints.Reverse();
                }
                endResults.Add(outerpoints);
            }
            projection.LeaveCoordinateGroup();
            return endResults;
        }

        /// <summary>
        /// Projects with whatever coordinate group the caller has entered. The exact path keeps
        /// every point; rough keeps a point only when its position rounded to whole pixels differs
        /// from the last kept one.
        /// </summary>
        private static List<IntPoint> PositionsToIntPointsCore(EarthPosition[] positions, PortableProjection projection, bool rough = false) {
            
            if (rough) {
                var intpoints = new List<IntPoint>(positions.Length);
                // Point.Empty is (0, 0), so a first point that rounds to the origin is skipped as
                // well.
                var roundedPoint = Point.Empty;
                for (int i = 0; i < positions.Length; i++) {
                    var point = projection.WorldToLocalPlatform(positions[i]);
                    // Projected (3.2, 4.4), (3.4, 4.1), (4.6, 4.4) round to (3, 4), (3, 4), (5,
                    // 4), so the middle point is dropped; kept points are stored at full
                    // tenth-pixel precision, e.g. (32, 44).
                    if (Point.Round(point) != roundedPoint) {
                        intpoints.Add(new IntPoint((long)(int)Math.Round(point.X * PRECISIONMULTIPLIER), (long)(int)Math.Round(point.Y * PRECISIONMULTIPLIER)));
                        roundedPoint = Point.Round(point);
                    }
                }
                return intpoints;
            } else {
                var projectedPoints = new PointF[positions.Length];
                for (int i = 0; i < projectedPoints.Length; i++) {
                    projectedPoints[i] = projection.WorldToLocalPlatform(positions[i]);
                }
                return PointsToIntPoints(projectedPoints);
            }
        }
    }
}
