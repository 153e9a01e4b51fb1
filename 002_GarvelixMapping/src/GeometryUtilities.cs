using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Garvelix.Mapping
{
    /// <summary>
    /// Utilities for finding areas etc.
    /// </summary>
    public static class GeometryUtilities
    {


        /// <summary>
        /// Join 2 circles tangentially, where the area is the smallest the 2 circles.
        /// </summary>
        /// <param name="position1"></param>
        /// <param name="radius1"></param>
        /// <param name="position2"></param>
        /// <param name="radius2"></param>
        /// <returns>The joined area, or null if the 2 cannot be joined.</returns>
        public static AreaGeometry CreateJoinedCircles(EarthPosition position1, double radius1, EarthPosition position2, double radius2)
        {
            double straightLineHeading = GreatCircle.CalculateHeading(position1, position2);
            double straightLineDistance = GreatCircle.CalculateDistance(position1, position2);


            // try both sides of the 2 circles
            for (double heading = straightLineHeading - 90; heading < straightLineHeading + 90; heading += 0.01)
            {
                EarthPosition joinOnCircle1 = GreatCircle.CalculatePosition(position1, heading, radius1);
                // The far point lies four times the centre distance along the perpendicular, so
                // the tangent segment is long enough to pass circle 2.
                EarthPosition joinOnLine = GreatCircle.CalculatePosition(joinOnCircle1, heading + 90, straightLineDistance * 4);

                double along;
                // The line's cross-track distance from circle 2's centre is below radius2 only
                // when the tangent touches or cuts circle 2.
                double xerror = GreatCircle.CalculateCrossTrackError(joinOnCircle1, joinOnLine, position2, out along);
                if (Math.Abs(xerror) < radius2)
                {
                    // so we can join these
                    double bearingToJoin1 = GreatCircle.CalculateHeading(position1, joinOnCircle1);
                    // diff is the found tangent point's angle from the left perpendicular of the
                    // centre line.
                    double diff = BearingUtilities.GetDifference(bearingToJoin1, straightLineHeading - 90);
                    // The same angle is applied from the right perpendicular, so point1 mirrors
                    // the tangent point across the centre line.
                    EarthPosition point1 = GreatCircle.CalculatePosition(position1, straightLineHeading + 90 + diff, radius1);


                    EarthPosition point2 = joinOnCircle1;


                    // find out where we intersect the circle
                    EarthPosition joinOnCircle2 = GreatCircle.CalculateIntersection(joinOnCircle1, heading + 90, position2, heading);

                    double bearingFromCircle2Center = GreatCircle.CalculateHeading(position2, joinOnCircle2);
                    // This repeats the mirroring for circle 2, so point3 sits on the far side of
                    // the centre line.
                    diff = BearingUtilities.GetDifference(bearingFromCircle2Center, straightLineHeading - 90);
                    EarthPosition point3 = GreatCircle.CalculatePosition(position2, straightLineHeading + 90 + diff, radius2);

                    // Step order traces the outline: start at point1, arc to the near tangent
                    // point, run straight to circle 2, arc to its mirrored point, then return to
                    // point1 to close.
                    List<ComplexGeometryStep> steps = new List<ComplexGeometryStep>();
                    steps.Add(new ComplexGeometryStep(point1));
                    steps.Add (new ComplexGeometryArcStep(position1, radius1, point2, true));
                    steps.Add(new ComplexGeometryStep(joinOnCircle2));
                    steps.Add(new ComplexGeometryArcStep(position2, radius2, point3, true));
                    steps.Add(new ComplexGeometryStep(point1));
                    
                    return new ComplexGeometry(steps.ToArray ());
                }
            }
        
            
            // Reached when no heading in the sweep gives a tangent that reaches circle 2.
            return null;
        }


        /// <summary>
        /// Compute very crude average position of a bunch.
        /// </summary>
        /// <param name="positions"></param>
        /// <returns></returns>
        public static EarthPosition ComputeAveragePosition(IEnumerable<EarthPosition> positions)
        {
            // This is a plain arithmetic mean of the degree values. For example, longitudes 179
            // and -179 average to 0.
            int count = 0;

            double latitude = 0;
            double longitude = 0;

            
            foreach(EarthPosition p in positions)
            {
                latitude += p.LatitudeInDegrees;
                longitude += p.LongitudeInDegrees;
                count++;
            }

            // With no positions, count is 0 and both divisions give NaN.
            latitude /= count;
            longitude /= count;

            // The EarthPosition constructor takes longitude first, then latitude.
            return new EarthPosition(longitude, latitude);

        }   

        /// <summary>
        /// Computer centroid.
        /// </summary>
        /// <param name="coordinates"></param>
        /// <returns></returns>
        public static EarthPosition ComputeCentroid(EarthPosition[] coordinates)
        {
            // This is the shoelace centroid computed in degree space. For the square
            // (0,0),(2,0),(2,2),(0,2), area2 is 8, both sums are 24, and 24/(8*3) gives (1,1).
            int n = coordinates.Length;

            // Fewer than three vertices cannot enclose an area.
            if (n < 3)
                throw new InvalidOperationException();

            // This holds twice the signed area, so dividing by 3*area2 is dividing by 6A.
            // Collinear vertices make it 0, and the result is then not finite.
            double area2 = 0;

            double x_0 = 0;
            double y_0 = 0;
            
            for (int i = 0 ; i < n ; ++i)
            {
                // j is the next vertex, and the last vertex wraps to the first, so the closing
                // edge is included.
                int j;
                if (i < n - 1)
                    j = i + 1;
                else
                    j = 0;

                double factor = coordinates[i].LongitudeInDegrees * coordinates[j].LatitudeInDegrees - coordinates[j].LongitudeInDegrees * coordinates[i].LatitudeInDegrees ;
                area2 += factor;
                x_0 += (coordinates[j].LongitudeInDegrees + coordinates[i].LongitudeInDegrees) * factor;
                y_0 += (coordinates[j].LatitudeInDegrees + coordinates[i].LatitudeInDegrees) * factor;
            }

     

            return new EarthPosition(x_0 / (area2 * 3), y_0 / (area2 * 3));

            
        }

        /// <summary>
        /// Tests the outline of an area, as DoesSelfIntersect(EarthPosition[]) does.
        /// </summary>
        public static bool DoesSelfIntersect(AreaGeometry geometry)
        {
            return DoesSelfIntersect(geometry.GetPointsUnfiltered());
        }

        /// <summary>
        /// See if we have crossing lines.
        /// </summary>
        /// <param name="polygon"></param>
        /// <returns></returns>
        public static bool DoesSelfIntersect(EarthPosition[] polygon)
        {
            // This overload discards the crossing point.
            EarthPosition dummy;
            return DoesSelfIntersect(polygon, out dummy);
        }
        /// <summary>
        /// See if we have non-closed circular lines.
        /// </summary>
        /// <param name="polygon"></param>
        /// <param name="intersection"></param>
        /// <returns></returns>
        public static bool DoesSelfIntersect(EarthPosition[] polygon, out EarthPosition intersection)
        {
            // remove any consequetive points
            EarthPosition previous = polygon[0];
            // Repeated consecutive points and a closing point equal to the first are dropped.
            // Otherwise zero-length edges and the repeated closing vertex would be tested against
            // their neighbours. An empty array throws at polygon[0].
            List<EarthPosition> fixedpoints = new List<EarthPosition>(polygon.Length);
            fixedpoints.Add(previous);
            
            for( int i= 1; i < polygon.Length; i++)
            {
                if (polygon[i] != previous)
                {
                    fixedpoints.Add(polygon[i]);
                    previous = polygon[i];
                }
            }
            if (fixedpoints[fixedpoints.Count - 1] == fixedpoints[0])
                fixedpoints.RemoveAt(fixedpoints.Count - 1);

            polygon = fixedpoints.ToArray();


            // j trails i, so the first edge tested is the closing edge from the last vertex to the
            // first.
            int j = polygon.Length - 1;

            for (int i=0; i<polygon.Length; j = i++)
            {
                intersection = DoesIntersectionExist(polygon, polygon[j], polygon[i], j, i);
                if (intersection != EarthPosition.Unknown)
                    return true;
            }       
            intersection = EarthPosition.Unknown;
            return false;
        }
        static EarthPosition DoesIntersectionExist(EarthPosition[] polygon, EarthPosition p1, EarthPosition p2, int indexp1, int indexp2)
        {
            for (int i = 0, j = polygon.Length - 1; i < polygon.Length; j = i++)
            {
                // Edges that share a vertex with the tested edge are skipped, because they always
                // meet at that vertex.
                if ((i != indexp1) && (i != indexp2) && (j != indexp2))
                {
                    EarthPosition intersection;
                    if (DoLinesIntersect(p1, p2, polygon[i], polygon[j], out intersection))
                    {
                        // A crossing exactly at an end of the tested edge is treated as touching,
                        // not crossing.
                        if (intersection != p1 && intersection != p2)
                            return intersection;
                    }
                }                
            }
            return EarthPosition.Unknown;
        }

        /// <summary>
        /// Determine if square is in polygon, out, or neither.
        /// </summary>
        /// <param name="bounds"></param>
        /// <param name="polygon"></param>
        /// <returns>1 inside, -1 outside, 0 neither.</returns>
        /// <remarks>
        /// This might be useful in PolygonGeometry.ClipSubPolygons.
        /// However, a difficulty arises with large areas - since the square might just be within a subpolygon,
        /// but we've jumped out of the test too soon, saying that it's inside or out of the polygon.
        /// This situation is a fairly rare occurance (the test is checked after polygon-clipping so should be
        /// generally avoid being too long).  The problem is that we will still be cliipping the subploygon in that case
        /// 4 times (for TL, TR, BL, BR) - which will be repeated each time we show that area..  hhmmm....
        /// answer might be to cache clipped subpolygons.
        /// </remarks>
        public static int RectangleIsCompletelyInsidePolygon(SphereRegion bounds, EarthPosition[] polygon)
        {
            // The clipper throws for a rectangle that spans the dateline.
            CohenSutherlandDouble clipper = new CohenSutherlandDouble(bounds);


            bool doLinesIntersect = false;
            bool allPositionsWestOfRectangle = false;
            bool allPositionsEastOfRectangle = false;
            bool allPositionsSouthOfRectangle = false;
            bool allPositionsNorthOfRectangle = false;
           
            
            // test lines to see if we are completely in or out.
            // optimze to testing line1 to line2, line2 to line3, etc.
            int j = polygon.Length - 1;
            for (int i = 0; i < polygon.Length; j = i++)
            {
                EarthPosition line1 = polygon[i];
                EarthPosition line2 = polygon[j];


                // A polygon vertex inside the rectangle means the rectangle is partly covered, so
                // the answer is 0.
                if (bounds.Contains(line1))
                    return 0;

                // An edge wholly beyond one side of the rectangle cannot cross it and is not
                // clipped.
                if (line1.LongitudeInDegrees < bounds.LongitudeStart && line2.LongitudeInDegrees < bounds.LongitudeStart)
                {
                    allPositionsWestOfRectangle = true;
                }

                else if (line1.LongitudeInDegrees > bounds.LongitudeStart + bounds.LongitudeSpan && line2.LongitudeInDegrees > bounds.LongitudeStart + bounds.LongitudeSpan)
                {
                    allPositionsEastOfRectangle = true;
                }

                else if (line1.LatitudeInDegrees < bounds.FurthestSouth && line2.LatitudeInDegrees < bounds.FurthestSouth)
                {
                    allPositionsSouthOfRectangle = true;
                }

                else if (line1.LatitudeInDegrees > bounds.FurthestNorth && line2.LatitudeInDegrees > bounds.FurthestNorth)
                {
                    allPositionsNorthOfRectangle = true;
                } 
                else
                {
                    // Any part of the edge that survives clipping lies in the rectangle, so the
                    // border cuts through it.
                    if (clipper.Clip(ref line1, ref line2))
                    {
                        return 0;
                    }
                    else
                        doLinesIntersect = true;
                }
                    
            }

            // if we get here, then the region is all to one side of the polygon

            // we know the poly is full enough so that we need only check one point to see if we are inside the polygon.
            if(PointInPolygon(polygon, new EarthPosition(bounds.LongitudeStart, bounds.FurthestNorth)))
            {
                // No edge reaches the rectangle, so all of it is on one side of the border. One
                // corner, the north-west, decides in or out.
                return 1;
            }
            else 
                return -1;

        }


        /// <summary>
        /// Clips a polyline to the rectangle (gives discontinues polyline).
        /// </summary>
        /// <param name="bounds"></param>
        /// <param name="v"></param>
        /// <returns></returns>
        public static EarthPosition[] ClipPolyline(SphereRegion bounds, EarthPosition[] v)
        {
            // The edge tests use LongitudeStart to LongitudeStart+LongitudeSpan without wrapping,
            // so a dateline-spanning rectangle is refused.
            if (bounds.CrossesDateline)
                throw new InvalidOperationException();
          

            // Eight spare slots leave room for the points that clipping adds. AddPoint grows the
            // arrays if more are needed, which is why they pass by ref.
            EarthPosition[] inputArray = new EarthPosition[v.Length + 8]; // probably too big, but who cares
            EarthPosition[] outputArray = new EarthPosition[v.Length + 8];


            int count;

            // closed is false, so no segment is made from the last point back to the first.
            SutherlandHodgmanOneAxis(bounds, RectangleEdge.Left, v, v.Length, ref inputArray, out count, false);
            // Each pass reads the previous pass's output, swapping between the two buffers. count
            // carries the valid length, because the arrays are longer than their contents.
            SutherlandHodgmanOneAxis(bounds, RectangleEdge.Right, inputArray, count, ref outputArray, out count, false);
            SutherlandHodgmanOneAxis(bounds, RectangleEdge.Top, outputArray, count, ref inputArray, out count, false);
            SutherlandHodgmanOneAxis(bounds, RectangleEdge.Bottom, inputArray, count, ref outputArray, out count, false);

            EarthPosition[] results = new EarthPosition[count];

            Array.Copy(outputArray, results, count);

            return results;
        }

        /// <summary>
        /// Use Sutherland-Hodgman Polygon clipping to clip a polygon to a region,
        /// even if the polygon is huge.
        /// </summary>
        /// <param name="bounds">Bounds to clip polygon to.  Longitude area should be less than 360 degs.</param>
        /// <param name="v">The polygon to clip.</param>
        /// <returns></returns>
        public static EarthPosition[] SutherlandHodgman(SphereRegion bounds, EarthPosition[] v)
        {
            if (bounds.CrossesDateline)
                throw new InvalidOperationException();

            // Only an out-of-memory failure is caught. The caller then gets the input array
            // itself, unclipped.
            try
            {

                EarthPosition[] inputArray = new EarthPosition[v.Length + 8]; // probably too big, but who cares
                EarthPosition[] outputArray = new EarthPosition[v.Length + 8];

                int count;

                // closed is true here, so the edge from the last vertex to the first is clipped
                // too.
                SutherlandHodgmanOneAxis(bounds, RectangleEdge.Left, v, v.Length, ref inputArray, out count, true);
                SutherlandHodgmanOneAxis(bounds, RectangleEdge.Right, inputArray, count, ref outputArray, out count, true);
                SutherlandHodgmanOneAxis(bounds, RectangleEdge.Top, outputArray, count, ref inputArray, out count, true);
                SutherlandHodgmanOneAxis(bounds, RectangleEdge.Bottom, inputArray, count, ref outputArray, out count, true);

                EarthPosition[] results = new EarthPosition[count];

                Array.Copy(outputArray, results, count);

                return results;
            }
            catch (OutOfMemoryException)
            {
                // retrun the uncliped polygon.
                return v;
            }
            
        }

        /// <summary>
        /// This clips against one edge of the rectangle. Only the first outputCount entries of
        /// outputArray are valid on return, and an empty input gives 0.
        /// </summary>
        private static void SutherlandHodgmanOneAxis(SphereRegion bounds, RectangleEdge edge, EarthPosition[] inputArray, int inputCount, ref EarthPosition[] outputArray, out int outputCount, bool closed)
        {
            outputCount = 0;

            if (inputCount == 0)
                return;

            // s starts as the last point, so the first p forms the closing segment with it.
            EarthPosition s = inputArray[inputCount - 1];
            // For an open line, s starts as outside. The j > 0 test below then adds no crossing
            // for the segment that does not exist.
            bool s_inside = closed ? IsInside(bounds, edge, s) : false;

            for (int j = 0; j < inputCount; j++)
            {
                EarthPosition p = inputArray[j];
                bool p_inside = IsInside(bounds, edge, p);

                if (p_inside)
                {
                    if (!s_inside)
                    {
                        if (closed || j > 0)
                        {
                            // Entering the inside half-plane adds the crossing point before p.
                            AddPoint(ref outputArray, ref outputCount, LineIntercept(bounds, edge, s, p));
                        }
                    }

                    AddPoint(ref outputArray, ref outputCount, p);
                }
                else if (s_inside)
                {
                    // Leaving the inside half-plane adds only the crossing point.
                    AddPoint(ref outputArray, ref outputCount, LineIntercept(bounds, edge, s, p));
                }

                s = p;
                s_inside = p_inside;
            }
        }

        /// <summary>
        /// When full, the array grows by 8 slots and the caller's reference is replaced.
        /// </summary>
        static void AddPoint(ref EarthPosition[] array, ref int pointCount, EarthPosition point)
        {

            if (pointCount == array.Length)
            {
                EarthPosition[] newarray = new EarthPosition[array.Length + 8];
                Array.Copy(array, 0, newarray, 0, array.Length);
                array = newarray;
            }
            array[pointCount] = point;
            pointCount += 1;
        }

        static bool IsInside(SphereRegion bounds, RectangleEdge edge, EarthPosition p)
        {
            switch (edge)
            {
                // Left and bottom edges count as inside. A point exactly on the right or top edge
                // counts as outside.
                case RectangleEdge.Left: return !(p.LongitudeInDegrees < bounds.LongitudeStart);
                case RectangleEdge.Right: return !(p.LongitudeInDegrees >= bounds.LongitudeStart + bounds.LongitudeSpan);
                case RectangleEdge.Top: return !(p.LatitudeInDegrees >= bounds.FurthestNorth);
                case RectangleEdge.Bottom: return !(p.LatitudeInDegrees < bounds.FurthestSouth);
            }
            throw new ArgumentException("edge");
        }

        /// <summary>
        /// The crossing is linear interpolation in degree space. For a=(0,0), b=(10,10) and a left
        /// edge at 5, the result is (5,5).
        /// </summary>
        static EarthPosition LineIntercept(SphereRegion bounds, RectangleEdge edge, EarthPosition a, EarthPosition b)
        {
            // special case.  We want to always return the first point if the edge has zero length, as this is no math required now.
            if (a == b)
                return a;

            switch (edge)
            {
                case RectangleEdge.Bottom:
                    {
                        // A segment parallel to the edge would divide by zero, so it throws
                        // instead.
                        if (b.LatitudeInDegrees == a.LatitudeInDegrees) throw new ArgumentException("no intercept found");
                        return new EarthPosition((a.LongitudeInDegrees) + ((b.LongitudeInDegrees - a.LongitudeInDegrees) * (bounds.FurthestSouth - a.LatitudeInDegrees)) / (b.LatitudeInDegrees - a.LatitudeInDegrees), bounds.FurthestSouth);
                    }
                case RectangleEdge.Left:
                    {
                        if (b.LongitudeInDegrees == a.LongitudeInDegrees) throw new ArgumentException("no intercept found");
                        return new EarthPosition(bounds.LongitudeStart, (a.LatitudeInDegrees) + ((b.LatitudeInDegrees - a.LatitudeInDegrees) * (bounds.LongitudeStart - a.LongitudeInDegrees)) / (b.LongitudeInDegrees - a.LongitudeInDegrees));
                    }
                case RectangleEdge.Right:
                    {
                        if (b.LongitudeInDegrees == a.LongitudeInDegrees) throw new ArgumentException("no intercept found");
                        double end = bounds.LongitudeStart + bounds.LongitudeSpan;
                        return new EarthPosition(end, (a.LatitudeInDegrees) + ((b.LatitudeInDegrees - a.LatitudeInDegrees) * (end - a.LongitudeInDegrees)) / (b.LongitudeInDegrees - a.LongitudeInDegrees));
                    }
                case RectangleEdge.Top:
                    {
                        if (b.LatitudeInDegrees == a.LatitudeInDegrees) throw new ArgumentException("no intercept found");
                        return new EarthPosition((a.LongitudeInDegrees) + ((b.LongitudeInDegrees - a.LongitudeInDegrees) * (bounds.FurthestNorth - a.LatitudeInDegrees)) / (b.LatitudeInDegrees - a.LatitudeInDegrees), bounds.FurthestNorth);
                    }
            }
            throw new ArgumentException("no intercept found");
        }

        enum RectangleEdge
        {
            Left, Right, Top, Bottom
        }

        /// <summary>
        /// See if 2 points are close to each other.  Approximated if threshold is less than 6 miles.
        /// </summary>
        /// <param name="position1"></param>
        /// <param name="position2"></param>
        /// <param name="threshold"></param>        
        public static bool ArePositionsClose(EarthPosition position1, EarthPosition position2, double threshold)
        {
            // Below a threshold of 6, positions more than 0.1 degree apart are rejected without
            // the great-circle calculation. The threshold uses the same unit as
            // GreatCircle.CalculateDistance.
            if (threshold < 6)
            {// approximately, which is much faster
                double longitude = Math.Abs( position2.LatitudeInDegrees - position1.LatitudeInDegrees) + Math.Abs(position2.LongitudeInDegrees - position1.LongitudeInDegrees);

                if (longitude > 0.1)
                    return false;
            }
            
            // exactly                
            return GreatCircle.CalculateDistance(position1, position2) < threshold;
        }

        /// <summary>
        /// Reduce point complexity of a line by removing unecessary points.
        /// </summary>
        /// <param name="points">The input points.</param>
        /// <param name="tolerance">The distance from the original path that the path can be.</param>
        /// <param name="fast">Specify false to perform more exact calculations at the cost of speed.</param>
        /// <returns>The output path.</returns>
        public static EarthPosition[] ReduceLineComplexity(EarthPosition[] points, double tolerance, bool fast)
        {
            // Arrays that are null or shorter than 3 come back as the same instance.
            if (points == null || points.Length < 3)
            {
                return points;
            }

            int firstPoint = 0;
            int lastPoint = points.Length - 1;

            // Trailing points equal to the first, as in a closed ring, are trimmed so the two
            // anchor points differ. The trimmed points are not in the result.
            while ((lastPoint > 0) && (points[firstPoint].Equals(points[lastPoint])))
            {
                lastPoint--;
            }

            List<int> pointIndexsToKeep = new List<int>(points.Length);
            pointIndexsToKeep.Add(firstPoint);
            pointIndexsToKeep.Add(lastPoint);

            // The input array is returned unchanged when fewer than three points lie between the
            // anchors.
            if ((lastPoint - firstPoint) < 3)
            {
                return points;
            }

            double maximumDistanceBetweenPoints = double.NaN;
            DouglasPeuckerReduction(points, firstPoint, lastPoint, tolerance, maximumDistanceBetweenPoints, ref pointIndexsToKeep, fast);
            EarthPosition[] returnPoints = new EarthPosition[pointIndexsToKeep.Count];
            // Recursion adds indices in no particular order, so sorting restores the path order.
            pointIndexsToKeep.Sort();
            for (int i = 0; i < pointIndexsToKeep.Count; i++)
            {
                returnPoints[i] = points[pointIndexsToKeep[i]];
            }
            return returnPoints;
        }

        /// <summary>
        /// This is the Douglas-Peucker reduction. It keeps the point farthest from the chord when
        /// that distance exceeds the tolerance, then splits at that point. Recursion depth can
        /// reach the number of points.
        /// </summary>
        static void DouglasPeuckerReduction(EarthPosition[] points, Int32 firstPoint, Int32 lastPoint, Double tolerance, Double maximumDistanceBetweenPoints, ref List<Int32> pointIndexsToKeep, bool fast)
        {
            Double maxDist = 0;
            Int32 indexFarthest = 0;

            for (Int32 index = firstPoint; index < lastPoint; index++)
            {
                // Bit of a fudge.  Let us do fast if we don't want things exect, a the distance is only used as a distance.
                double dist = fast ? PerpendicularDistanceFast(points[firstPoint], points[lastPoint], points[index]) : Math.Abs(GreatCircle.CalculateCrossTrackError(points[firstPoint], points[lastPoint], points[index]));
                if (dist > maxDist)
                {
                    maxDist = dist;
                    indexFarthest = index;
                }
            }

            // indexFarthest stays 0 when no point gave a positive distance.
            if (maxDist > tolerance && indexFarthest != 0)
            {
                //Add the largest point that exceeds the tolerance
                pointIndexsToKeep.Add(indexFarthest);

                DouglasPeuckerReduction(points, firstPoint, indexFarthest, tolerance, maximumDistanceBetweenPoints, ref pointIndexsToKeep, fast);
                DouglasPeuckerReduction(points, indexFarthest, lastPoint, tolerance, maximumDistanceBetweenPoints, ref pointIndexsToKeep, fast);
            }
        }



        /// <summary>
        /// Get perpendicular distance from a point triangle to a line (distance not unique, just relative).
        /// </summary>
        /// <param name="Point1"></param>
        /// <param name="Point2"></param>
        /// <param name="Point"></param>
        /// <returns></returns>
        public static double PerpendicularDistanceFast(EarthPosition Point1, EarthPosition Point2, EarthPosition Point)
        {
            //Area = |(1/2)(x1y2 + x2y3 + x3y1 - x2y1 - x3y2 - x1y3)|
            //Area = |(1/2)(Point1.X*Point2.Y + Point2.X*Point.Y + Point.X*Point1.Y - Point2.X*Point1.Y - Point.X*Point2.Y - Point1.X*Point.Y)|
            Double area = Math.Abs(.5 * (Point1.LongitudeInDegrees * Point2.LatitudeInDegrees + Point2.LongitudeInDegrees * Point.LatitudeInDegrees + Point.LongitudeInDegrees * Point1.LatitudeInDegrees - Point2.LongitudeInDegrees * Point1.LatitudeInDegrees - Point.LongitudeInDegrees * Point2.LatitudeInDegrees - Point1.LongitudeInDegrees * Point.LatitudeInDegrees));

            //Bottom = Math.sqrt(Math.pow(Point1.X-Point2.X,2)+Math.pow(Point1.Y-Point2.Y,2))
            Double bottom = Math.Sqrt(Math.Pow(Point1.LongitudeInDegrees - Point2.LongitudeInDegrees, 2) + Math.Pow(Point1.LatitudeInDegrees - Point2.LatitudeInDegrees, 2));

            //Height = Area / Bottom * 2
            Double height = area / bottom * 2;

            return height;
        }


        /// <summary>
        /// See if point is in polygon, not including the border of the polygon.
        /// </summary>
        /// <param name="points"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        public static bool PointInPolygon(EarthPosition[] points, EarthPosition position)
        {
            // This is a crossing-number test on edges east of the point, working in degree space.
            bool inPolygon = false;

            int j = points.Length - 1;
            for (int i = 0; i < points.Length; j = i++)
            {
                // The half-open latitude test counts a vertex for only one of its two edges. It
                // also excludes horizontal edges, so the division never has a zero divisor.
                if (((points[i].LatitudeInDegrees <= position.LatitudeInDegrees && position.LatitudeInDegrees < points[j].LatitudeInDegrees) || (points[j].LatitudeInDegrees <= position.LatitudeInDegrees && position.LatitudeInDegrees < points[i].LatitudeInDegrees)) &&
                   (position.LongitudeInDegrees < (points[j].LongitudeInDegrees - points[i].LongitudeInDegrees) * (position.LatitudeInDegrees - points[i].LatitudeInDegrees) / (points[j].LatitudeInDegrees - points[i].LatitudeInDegrees) + points[i].LongitudeInDegrees))
                {
                    inPolygon = !inPolygon;
                }
            }

            return inPolygon; 

        }

        /// <summary>
        /// Find first intersection by going along the course.
        /// It would be more efficent to calculate this from the 
        /// atan2 between the start and the polygon points.
        /// </summary>
        /// <param name="course"></param>
        /// <param name="polygon"></param>
        /// <returns></returns>
        public static EarthPosition FindPolygonLineIntersection(EarthPosition[] polygon, CourseBase course)
        {
            // The course becomes a polyline sampled at a 0.1 step, and each polygon edge is tested
            // against every segment.
            EarthPosition[] path = course.GetPositions(0.1);

            EarthPosition intersection = EarthPosition.Unknown;
            double bestDistance = double.MaxValue;

            for (int k = 0, j = polygon.Length - 1; k < polygon.Length; j = k++)
            {
                for (int i = 0; i < path.Length - 1; i++)
                {


                    EarthPosition linei;

                    if (DoLinesIntersect(polygon[k], polygon[j], path[i], path[i + 1], out linei))
                    {

                        // The crossing nearest the course start wins. EarthPosition.Unknown is
                        // returned when there is none.
                        double distance = GreatCircle.CalculateDistance(course.Start, linei);
                        if (distance < bestDistance)
                        {
                            bestDistance = distance;
                            intersection = linei;
                        }
                    }
                }
            }

            return intersection;
        }

        /// <summary>
        /// Search the polyline geometry for two vertexes that separate the longest straight line distance.
        /// </summary>
        /// <param name="geometry"></param>
        /// <param name="position1"></param>
        /// <param name="position2"></param>
        public static void FindLongestStraightLineDistance(MultiplePointsGeometry geometry, out EarthPosition position1, out EarthPosition position2)
        {
            // Both stay Unknown when there are no points.
            position1 = EarthPosition.Unknown;
            position2 = EarthPosition.Unknown;

            EarthPosition[] positions = geometry.GetPoints();
            if (positions == null)
                return;

            double longestDistanceSoFar = 0;
            for (int i=0; i<positions.Length; i++)
            {
                EarthPosition curPosition = positions[i];
                double lastHeading = double.NaN;
                int lastIndex = i;

                // j walks forward around the ring from i+1, wrapping at the end, until it comes
                // back to i.
                for (int j = i == positions.Length - 1 ? 0 : i + 1; j != i;
                    j = j == positions.Length - 1 ? 0 : j + 1)
                {
                    if (double.IsNaN(lastHeading))
                    {
                        lastHeading = GreatCircle.CalculateHeading(curPosition, positions[j]);
                        lastIndex = j;
                    }
                    else
                    {
                        double headingThisSegment = GreatCircle.CalculateHeading(
                            curPosition, positions[j]);

                        double test = Math.Abs(lastHeading - headingThisSegment);

                        // A heading more than 5 degrees off the first one ends the straight run.
                        // lastIndex is the last vertex still in line.
                        if (test >= 5)
                        {
                            double distance = GreatCircle.CalculateDistance(curPosition,
                                positions[lastIndex]);
                            // A shorter run leaves the best pair unchanged. Either way, this start
                            // vertex is finished.
                            if (distance <= longestDistanceSoFar)
                                break;

                            position1 = curPosition;
                            position2 = positions[lastIndex];
                            longestDistanceSoFar = distance;
                            break;
                        }
                        else
                        {
                            lastIndex = j;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// See if 2 regions intersect.
        /// </summary>
        /// <param name="geometry1"></param>
        /// <param name="geometry2"></param>
        public static bool DoGeometriesIntersect(AreaGeometry geometry1, AreaGeometry geometry2)
        {
            // If the clipping regions do not overlap, the geometries cannot meet.
            if (!geometry1.ClippingRegion.IntersectsWith(geometry2.ClippingRegion))
                
                return false;

            EarthPosition[] adjustForDateline1 = MultiplePointsGeometry.GetPointsAdjustedForDateline(geometry1.GetPointsUnfiltered(),
                geometry1.CrossesDateline);
            EarthPosition[] adjustForDateline2 = MultiplePointsGeometry.GetPointsAdjustedForDateline(geometry2.GetPointsUnfiltered(),
                geometry2.CrossesDateline);

            

            // see if any points of geometry2 are inside geometry1
            foreach (EarthPosition p1 in adjustForDateline2)
            {
                if (geometry1.ContainsPosition(p1))
                    return true;
            }

            // see if any points of geometry1 are inside geometry2 
            foreach (EarthPosition p2 in adjustForDateline1)
            {
                if (geometry2.ContainsPosition(p2))
                    return true;
            }

            // see if any lines intersect
            for (int i1 = 0, j1 = adjustForDateline1.Length - 1; i1 < adjustForDateline1.Length; j1 = i1++)
            {
                for (int i2 = 0, j2 = adjustForDateline2.Length - 1; i2 < adjustForDateline2.Length; j2 = i2++)
                {
                    EarthPosition intersection;

                    if (DoLinesIntersect(adjustForDateline1[i1], adjustForDateline1[j1],
                        adjustForDateline2[i2], adjustForDateline2[j2], out intersection))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        

        /// <summary>
        /// Return true if 2 lines intesects.
        /// </summary>
        /// <param name="line1start"></param>
        /// <param name="line1finish"></param>
        /// <param name="line2start"></param>
        /// <param name="line2finish"></param>
        /// <param name="intersection"></param>
        /// <returns></returns>
        public static bool DoLinesIntersect(EarthPosition line1start, EarthPosition line1finish, EarthPosition line2start, EarthPosition line2finish, out EarthPosition intersection)
        {
            // intersection stays Unknown whenever false is returned.
            intersection = EarthPosition.Unknown;

            double xD1, yD1, xD2, yD2, xD3, yD3;
            double ua, ub, div;

            double a = line1start.LongitudeInDegrees;
            double b = line1finish.LongitudeInDegrees;
            double c = line2start.LongitudeInDegrees;
            double d = line2finish.LongitudeInDegrees;

            double e = line1start.LatitudeInDegrees;
            double f = line1finish.LatitudeInDegrees;
            double g = line2start.LatitudeInDegrees;
            double h = line2finish.LatitudeInDegrees;




            // calculate differences
            xD1 = b - a;
            yD1 = f - e;
            xD2 = d - c;
            yD2 = h - g;
            xD3 = a - c;
            yD3 = e - g;

            // if the denominator is zero then the lines are parallel,
            // so no intersection is possible
            div = yD2 * xD1 - xD2 * yD1;
            // Parallel or zero-length segments give div of 0 and never intersect.
            if (div == 0d) return false;

            // find intersection Pt between two lines
            ub = (xD1 * yD3 - yD1 * xD3) / div;
            // ua and ub are positions along each segment. The inclusive range [0,1] means segments
            // that touch at an end count as intersecting.
            if (ub < 0 || ub > 1)
                return false;

            ua = (xD2 * yD3 - yD2 * xD3) / div;
            if (ua < 0 || ua > 1)
                return false;

            // calculate the intersection point
            double pt_x = a + ua * (b - a);
            double pt_y = e + ua * (f - e);


            intersection = new EarthPosition(pt_x, pt_y);

            return true;
        }


        /// <summary>
        /// Get number of arc steps to divide an arc circle into, based on radius of arc.
        /// </summary>
        /// <param name="radiusNm"></param>
        /// <returns></returns>
        public static int GetCirclePointCount(double radiusNm)
        {
            // cap at lower range because of a drawing issue
            if (radiusNm < 5)
                return 36;

            // cap at higher range because of issue with no fill
            if (radiusNm >= 40)
                return 250;

            // The target arc length is 1, or 0.8 below radius 10. Radius 20 gives 125.66, which
            // rounds up to 126 points. Radius 7 gives 43.98/0.8, which rounds up to 55.
            double arcLength = 1.0;
            if (radiusNm < 10)
                arcLength *= 0.8;

            double circumference = 2 * Math.PI * radiusNm;

            
            


            return (int)Math.Ceiling(circumference / arcLength);
        }

        private static bool DetectAndRemoveIntersections(List<EarthPosition> positions, int startVertex)
        {
            EarthPosition pos1 = positions[startVertex];
            EarthPosition pos2 = positions[GetNextIndex(positions, startVertex)];

            EarthPosition intersection;

            // stopCondition is two vertices behind startVertex, wrapping, so the scan ends before
            // it reaches edges adjacent to the start edge.
            int stopCondition = startVertex == 0 ? positions.Count - 1 : startVertex - 1;
            stopCondition = stopCondition == 0 ? positions.Count - 1 : stopCondition - 1;

            for (int i = GetNextIndex(positions, GetNextIndex(positions, startVertex)); i!=-1; i=GetNextIndex (positions, i))
            {
                if (DoLinesIntersect(pos1, pos2, positions[i], positions[GetNextIndex(positions, i)], out intersection))
                {
                    if (startVertex < positions.Count - 1)
                    {
                        if (i > startVertex)
                        {
                            // The vertices between the two crossing edges are removed, and the
                            // crossing point is inserted after startVertex.
                            positions.RemoveRange(startVertex + 1, i - startVertex);
                        }
                        else
                            positions.RemoveRange(startVertex + 1, positions.Count - startVertex - 1);
                    }

                    if (i < startVertex)
                    {
                        positions.RemoveRange(0, i + 1);
                        startVertex -= (i + 1);
                    }


                    positions.Insert(startVertex + 1, intersection);

                    

                    return true;
                }
                else if (i == stopCondition)
                    break;
            }

            return false;
        }

        private static int GetNextIndex(Array array, int i)
        {
            if (i == array.Length - 1)
                return 0;
            return i + 1;
        }

        private static int GetNextIndex(IList list, int i)
        {
            if (i == list.Count - 1)
                return 0;
            return i + 1;
        }

        /// <summary>
        /// See if 2 polygons are identical.
        /// </summary>
        /// <param name="positions"></param>
        /// <param name="positions2"></param>
        /// <returns></returns>
        public static bool ArePolygonsIdentical(EarthPosition[] positions, EarthPosition[] positions2)
        {
            // Order and starting vertex both matter. The same ring rotated is not identical.
            if (positions.Length != positions2.Length)
                return false;
            for (int i = 0; i < positions.Length; i++)
            {
                if (positions[i] != positions2[i])
                    return false;
            }
            return true;
        }

        /// <summary>
        /// See if one polygon is fully in another polygon.
        /// </summary>
        /// <param name="outerPolygon"></param>
        /// <param name="innerPolygon"></param>
        /// <returns></returns>
        public static bool PolygonInPolygon(EarthPosition[] outerPolygon, EarthPosition[] innerPolygon)
        {
            SphereRegion polygon1spRegion = new SphereRegion((IEnumerable<EarthPosition>)outerPolygon);
            SphereRegion polygon2spRegion = new SphereRegion((IEnumerable<EarthPosition>)innerPolygon);

            // A bounding-region check comes first, before the per-vertex tests.
            if (!polygon1spRegion.Contains(polygon2spRegion)) return false;
            for (int i = 0; i < innerPolygon.Length; i++)
            {
                // Every inner vertex must be inside the outer polygon.
                if (!PointInPolygon(outerPolygon, innerPolygon[i])) return false;
            }
            for (int i = 0; i < outerPolygon.Length; i++)
            {
                // No outer vertex may lie inside the inner polygon.
                if (PointInPolygon(innerPolygon, outerPolygon[i])) return false;
            }
            return true;
        }

        /// <summary>
        /// Get area of polygon in sq nm.
        /// </summary>
        /// <param name="polygon"></param>
        /// <returns></returns>
        public static double AreaOfPolygonInMiles(EarthPosition[] polygon)
        {
            // The degree-space area is scaled by the cosine of the first vertex's latitude only,
            // then by the constant.
            double answer = AreaOfPolygon(polygon);

            // hack
            
            answer *= Math.Cos(polygon[0].LatitudeInRadians);


            double area = answer * 4767;
            return area;
        }

        /// <summary>
        /// Get area of normal polygon.
        /// </summary>
        /// <param name="polygon"></param>
        /// <returns></returns>
        public static double AreaOfPolygon(EarthPosition[] polygon)
        {
            
            if (polygon.Length < 3)
                throw new ArgumentException("polygon");

            // This is the shoelace sum, starting with the closing edge from the last vertex to the
            // first.
            double currentAnswer = GetDeterminant(polygon[polygon.Length - 1].LongitudeInDegrees, polygon[polygon.Length - 1].LatitudeInDegrees, polygon[0].LongitudeInDegrees, polygon[0].LatitudeInDegrees);


            for (int i = 1; i < polygon.Length; i++)
            {
                currentAnswer += GetDeterminant(polygon[i - 1].LongitudeInDegrees, polygon[i - 1].LatitudeInDegrees, polygon[i].LongitudeInDegrees, polygon[i].LatitudeInDegrees);
            }

            // The absolute value makes the result independent of winding. The unit is square
            // degrees.
            return Math.Abs(currentAnswer / 2);
        }

        private static double GetDeterminant(double x1, double y1, double x2, double y2)
        {
            return (x1 * y2) - (x2 * y1);
        }

        /// <summary>
        /// Get the winding order of a polygon.
        /// </summary>
        /// <param name="polygon"></param>
        /// <returns></returns>
        public static PolygonDirection GetPolygonDirection(EarthPosition[] polygon)
        {
            // The sum of (x2-x1)(y2+y1) is accumulated in float. For (0,0),(0,1),(1,1),(1,0) it is
            // 2, which is clockwise with north up.
            float sum = 0;
            int i;
            int j = polygon.Length - 1;

            for (i = 0; i < polygon.Length; j= i++)
            {
                float v =
                    (polygon[i].LongitudeInDegrees - polygon[j].LongitudeInDegrees) *
                    (polygon[i].LatitudeInDegrees + polygon[j].LatitudeInDegrees);

                sum += v;
            }

            // A zero sum, such as from collinear points, reports Anticlockwise.
            return sum > 0 ? PolygonDirection.Clockwise : PolygonDirection.Anticlockwise;
        }

        /// <summary>
        /// Make sure no 2 consequetive points in a polyline are greater than a specified distance apart.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="smallestDistance"></param>
        /// <returns></returns>
        public static EarthPosition[] EnsureSmallestLineDistance(EarthPosition[] input, double smallestDistance)
        {
            List<EarthPosition> points = new List<EarthPosition>(input.Length);
            // An empty input throws at input[0].
            EarthPosition prev = input[0];
            points.Add(prev);

            for (int i = 1; i < input.Length; i++)
            {
                double dist = GreatCircle.CalculateDistance(prev, input[i]);
                if (dist > smallestDistance)
                {
                    double heading = GreatCircle.CalculateHeading(prev, input[i]);

                    // Points go at smallestDistance, then smallestDistance further each step, up to the
                    // next vertex. The original vertices are kept.
                    for (double t = smallestDistance; t < dist; t += smallestDistance)
                    {
                        points.Add(GreatCircle.CalculatePosition(prev, heading, t));
                    }
                }

                prev = input[i];
                points.Add(prev);

            }

            return points.ToArray();
        }

    
        /// <summary>
        /// Return true if a line between two longitudes in degrees would cross the dateline.
        /// </summary>
        /// <param name="longitudeDegrees1"></param>
        /// <param name="longitudeDegrees2"></param>
        /// <returns></returns>
        public static bool CrossesDateline(double longitudeDegrees1, double longitudeDegrees2)
        {
            // This is true when one longitude is west of -90 and the other lies more than 180
            // degrees east of it. For example, 170 and -170 cross. The next three checks cover the
            // mirrored and swapped cases.
            if (longitudeDegrees2 < -90 && longitudeDegrees1 > longitudeDegrees2 + 180)
            {
                // large region
                return true;
            }

            if (longitudeDegrees1 < -90 && longitudeDegrees2 > longitudeDegrees1 + 180)
            {
                // large region
                return true;
            }
            if (longitudeDegrees2 > 90 && longitudeDegrees1 < longitudeDegrees2 - 180)
            {
                // large region
                return true;
            }

            if (longitudeDegrees1 > 90 && longitudeDegrees2 < longitudeDegrees1 - 180)
            {
                // large region
                return true;
            }

            return false;

        }

        /// <summary>
        /// Get the number of miles in a line.
        /// </summary>
        /// <param name="points"></param>
        /// <returns></returns>
        public static double MeasureLineLength(EarthPosition[] points)
        {
            double len = 0;
            // Fewer than two points give 0.
            for (int i = 1; i < points.Length; i++)
            {
                len += GreatCircle.CalculateDistance(points[i - 1], points[i]);
            }
            return len;
        }

        /// <summary>
        /// The distance in nautical miles from a position to the nearest edge of a geometry, or 0
        /// when the position lies inside it. An area's outline is closed from its last point back
        /// to its first.
        /// </summary>
        public static double DistanceFromGeometry(TwoDimensionalGeometry geometry, EarthPosition position)
        {
            if (geometry.ContainsPosition(position))
                return 0;

            EarthPosition[] points = geometry.GetPointsUnfiltered();
            int edges = (geometry is AreaGeometry) ? points.Length : points.Length - 1;
            double result = double.MaxValue;
            for (int i = 0; i < edges; i++)
            {
                EarthPosition start = points[i], finish = points[(i + 1) % points.Length];
                double alongTrack;
                double crossTrack = Math.Abs(GreatCircle.CalculateCrossTrackError(start, finish, position, out alongTrack));
                // Abeam the edge the cross-track distance counts; beyond either end, the nearer end.
                double distance = (alongTrack > 0 && alongTrack < GreatCircle.CalculateDistance(start, finish)) ? crossTrack :
                    Math.Min(GreatCircle.CalculateDistance(start, position), GreatCircle.CalculateDistance(finish, position));
                result = Math.Min(result, distance);
            }
            return result;
        }

      
    }
}
