using System;

namespace Garvelix.Mapping
{
    /// <summary>
    /// The base of every shape placed on the Earth: one position, a set of points, or an outline.
    /// </summary>
    public abstract class Geometry
    {
        /// <summary>
        /// The region of the Earth's surface that this geometry touches.
        /// </summary>
        public abstract SphereRegion ClippingRegion { get; protected set; }

        /// <summary>
        /// The points of this geometry as calculated, without adjustment for the date line.
        /// </summary>
        public abstract EarthPosition[] GetPointsUnfiltered();

        /// <summary>
        /// Returns true if this geometry touches the specified region.
        /// </summary>
        public abstract bool IsInside(SphereRegion clippingRegion);

        /// <summary>
        /// A single position that stands for this geometry, the centre of its region unless a
        /// derived class knows better.
        /// </summary>
        public virtual EarthPosition GetPosition()
        {
            return ClippingRegion.Centre;
        }
    }

    /// <summary>
    /// A geometry made of a list of points joined by straight lines.
    /// </summary>
    public abstract class MultiplePointsGeometry : TwoDimensionalGeometry
    {
        protected MultiplePointsGeometry()
        {
        }

        /// <summary>
        /// Grows the clipping region over all the points, or takes the region given.
        /// </summary>
        protected void SetRange(EarthPosition[] points, SphereRegion clippingRegion)
        {
            if (!clippingRegion.IsEmpty)
            {
                ClippingRegion = clippingRegion;
                return;
            }
            foreach (EarthPosition point in points)
            {
                AddRangePoint(point);
            }
        }
    }

    /// <summary>
    /// A geometry that encloses an area, so that positions can be inside it.
    /// </summary>
    public abstract class AreaGeometry : MultiplePointsGeometry
    {
        protected AreaGeometry()
        {
        }

        /// <summary>
        /// Returns this area with its outline in clockwise order.
        /// </summary>
        public virtual AreaGeometry MakeClockwise()
        {
            return this;
        }
    }

    /// <summary>
    /// An open line through a list of points.
    /// </summary>
    public class PolylineGeometry : MultiplePointsGeometry
    {
        EarthPosition[] points;

        public PolylineGeometry(params EarthPosition[] points)
            : this(points, SphereRegion.Empty)
        {
        }

        public PolylineGeometry(EarthPosition[] points, SphereRegion clippingRegion)
        {
            if (points == null)
                throw new ArgumentNullException("points");
            this.points = points;
            SetRange(points, clippingRegion);
        }

        public EarthPosition[] Points
        {
            get { return points; }
        }

        protected override EarthPosition[] CalculatePoints()
        {
            return points;
        }

        /// <summary>
        /// A line encloses nothing.
        /// </summary>
        public override bool ContainsPosition(EarthPosition position)
        {
            return false;
        }

        public override EarthPosition GetPosition()
        {
            return points[0];
        }
    }

    /// <summary>
    /// A closed outline through a list of points; the last point joins back to the first.
    /// </summary>
    public class PolygonGeometry : AreaGeometry
    {
        EarthPosition[] points;

        public PolygonGeometry(params EarthPosition[] points)
            : this(points, SphereRegion.Empty)
        {
        }

        public PolygonGeometry(EarthPosition[] points, SphereRegion clippingRegion)
        {
            if (points == null)
                throw new ArgumentNullException("points");
            this.points = points;
            SetRange(points, clippingRegion);
        }

        public EarthPosition[] Points
        {
            get { return points; }
        }

        protected override EarthPosition[] CalculatePoints()
        {
            return points;
        }

        public override AreaGeometry MakeClockwise()
        {
            if (GeometryUtilities.GetPolygonDirection(points) == PolygonDirection.Clockwise)
                return this;
            EarthPosition[] reversed = (EarthPosition[])points.Clone();
            Array.Reverse(reversed);
            return new PolygonGeometry(reversed, ClippingRegion);
        }
    }

    /// <summary>
    /// A polygon with holes: Points holds every ring one after the other, and StartIndices the
    /// index in Points where each ring starts, the outer ring first.
    /// </summary>
    public class HolyPolygonGeometry : AreaGeometry
    {
        EarthPosition[] points;
        int[] startIndices;

        public HolyPolygonGeometry(EarthPosition[] points, int[] startIndices)
            : this(points, startIndices, SphereRegion.Empty)
        {
        }

        public HolyPolygonGeometry(EarthPosition[] points, int[] startIndices, SphereRegion clippingRegion)
        {
            if (points == null)
                throw new ArgumentNullException("points");
            if (startIndices == null)
                throw new ArgumentNullException("startIndices");
            this.points = points;
            this.startIndices = startIndices;
            SetRange(points, clippingRegion);
        }

        public EarthPosition[] Points
        {
            get { return points; }
        }

        public int[] StartIndices
        {
            get { return startIndices; }
        }

        protected override EarthPosition[] CalculatePoints()
        {
            return points;
        }

        /// <summary>
        /// The rings, outer ring first, then the holes.
        /// </summary>
        public EarthPosition[][] GetPolygons()
        {
            int[] starts = startIndices.Length > 0 && startIndices[0] == 0 ? startIndices : Prepend(0, startIndices);
            EarthPosition[][] polygons = new EarthPosition[starts.Length][];
            for (int i = 0; i < starts.Length; i++)
            {
                int end = i + 1 < starts.Length ? starts[i + 1] : points.Length;
                polygons[i] = new EarthPosition[end - starts[i]];
                Array.Copy(points, starts[i], polygons[i], 0, end - starts[i]);
            }
            return polygons;
        }

        static int[] Prepend(int value, int[] array)
        {
            int[] result = new int[array.Length + 1];
            result[0] = value;
            Array.Copy(array, 0, result, 1, array.Length);
            return result;
        }

        /// <summary>
        /// Inside the outer ring and not inside any hole.
        /// </summary>
        public override bool ContainsPosition(EarthPosition position)
        {
            if (!ClippingRegion.Contains(position))
                return false;
            bool crossesDateline = CrossesDateline;
            if (crossesDateline && position.LongitudeInDegrees < 0)
                position.LongitudeInDegrees += 360;
            EarthPosition[][] polygons = GetPolygons();
            if (!GeometryUtilities.PointInPolygon(GetPointsAdjustedForDateline(polygons[0], crossesDateline), position))
                return false;
            for (int i = 1; i < polygons.Length; i++)
            {
                if (GeometryUtilities.PointInPolygon(GetPointsAdjustedForDateline(polygons[i], crossesDateline), position))
                    return false;
            }
            return true;
        }
    }

    /// <summary>
    /// A circle of a radius in nautical miles about a centre, drawn as a ring of points.
    /// </summary>
    public class CircleGeometry : AreaGeometry
    {
        EarthPosition centre;
        double radius;
        double milesPerPoint;

        public CircleGeometry(EarthPosition centre, double radius)
            : this(centre, radius, SphereRegion.Empty)
        {
        }

        public CircleGeometry(EarthPosition centre, double radius, SphereRegion clippingRegion)
        {
            this.centre = centre;
            this.radius = radius;
            if (!clippingRegion.IsEmpty)
                ClippingRegion = clippingRegion;
            else
                ClippingRegion = new SphereRegion(centre, radius);
        }

        public EarthPosition Centre
        {
            get { return centre; }
        }

        /// <summary>
        /// The radius in nautical miles.
        /// </summary>
        public double Radius
        {
            get { return radius; }
        }

        /// <summary>
        /// Sets the spacing (nm) of the points round the circle; 0 leaves the count to
        /// GeometryUtilities.GetCirclePointCount.
        /// </summary>
        public double MilesPerPoint
        {
            set
            {
                milesPerPoint = value;
                InvalidatePoints();
            }
        }

        protected override EarthPosition[] CalculatePoints()
        {
            int count = milesPerPoint > 0
                ? Math.Max(8, (int)Math.Ceiling(2 * Math.PI * radius / milesPerPoint))
                : GeometryUtilities.GetCirclePointCount(radius);
            EarthPosition[] points = new EarthPosition[count];
            for (int i = 0; i < count; i++)
            {
                points[i] = GreatCircle.CalculatePosition(centre, i * 360d / count, radius);
            }
            return points;
        }

        /// <summary>
        /// Inside when no further from the centre than the radius.
        /// </summary>
        public override bool ContainsPosition(EarthPosition position)
        {
            return GreatCircle.CalculateDistance(centre, position) <= radius;
        }

        public override EarthPosition GetPosition()
        {
            return centre;
        }
    }

    /// <summary>
    /// One step of a ComplexGeometry outline: a straight line to Point.
    /// </summary>
    public class ComplexGeometryStep
    {
        EarthPosition point;

        public ComplexGeometryStep(EarthPosition point)
        {
            this.point = point;
        }

        public EarthPosition Point
        {
            get { return point; }
        }

        /// <summary>
        /// Where the outline is once this step is drawn.
        /// </summary>
        public virtual EarthPosition FinishPosition
        {
            get { return point; }
        }
    }

    /// <summary>
    /// An arc about the centre Point, of Radius nm, from where the outline is to ToPoint.
    /// </summary>
    public class ComplexGeometryArcStep : ComplexGeometryStep
    {
        double radius;
        EarthPosition toPoint;
        bool clockwise;

        public ComplexGeometryArcStep(EarthPosition point, double radius, EarthPosition toPoint, bool clockwise)
            : base(point)
        {
            this.radius = radius;
            this.toPoint = toPoint;
            this.clockwise = clockwise;
        }

        public double Radius
        {
            get { return radius; }
        }

        public EarthPosition ToPoint
        {
            get { return toPoint; }
        }

        public bool Clockwise
        {
            get { return clockwise; }
        }

        public override EarthPosition FinishPosition
        {
            get { return toPoint; }
        }
    }

    /// <summary>
    /// Starts a new ring (a hole) at Point.
    /// </summary>
    public class ComplexGeometryHoleStartStep : ComplexGeometryStep
    {
        public ComplexGeometryHoleStartStep(EarthPosition point)
            : base(point)
        {
        }
    }

    /// <summary>
    /// An outline of straight lines and arcs.
    /// </summary>
    public class ComplexGeometry : AreaGeometry
    {
        ComplexGeometryStep[] steps;

        public ComplexGeometry(ComplexGeometryStep[] steps)
            : this(steps, SphereRegion.Empty)
        {
        }

        public ComplexGeometry(ComplexGeometryStep[] steps, SphereRegion clippingRegion)
        {
            if (steps == null)
                throw new ArgumentNullException("steps");
            this.steps = steps;
            SetRange(CalculatePoints(), clippingRegion);
        }

        public ComplexGeometryStep[] Steps
        {
            get { return steps; }
        }

        protected override EarthPosition[] CalculatePoints()
        {
            System.Collections.Generic.List<EarthPosition> points = new System.Collections.Generic.List<EarthPosition>();
            foreach (ComplexGeometryStep step in steps)
            {
                ComplexGeometryArcStep arc = step as ComplexGeometryArcStep;
                if (arc != null)
                {
                    // An arc starts where the outline is; as the first step it starts on the
                    // circle where it finishes.
                    EarthPosition from = points.Count > 0 ? points[points.Count - 1] : arc.ToPoint;
                    points.AddRange(GetArcPoints(arc.Clockwise, from, arc.Point, arc.ToPoint, arc.Radius));
                }
                else
                {
                    points.Add(step.Point);
                }
            }
            return points.ToArray();
        }

        /// <summary>
        /// Points round the circle of the radius (nm) about centre, from the bearing of start to
        /// the bearing of finish, turning clockwise or anticlockwise; both ends are included.
        /// </summary>
        public static EarthPosition[] GetArcPoints(bool clockwise, EarthPosition start, EarthPosition centre, EarthPosition finish, double radius)
        {
            double startBearing = GreatCircle.CalculateHeading(centre, start);
            double finishBearing = GreatCircle.CalculateHeading(centre, finish);
            double sweep = clockwise
                ? BearingUtilities.Normalize(finishBearing - startBearing)
                : -BearingUtilities.Normalize(startBearing - finishBearing);
            if (sweep == 0)
                sweep = clockwise ? 360 : -360;

            // The spacing of a full circle from GetCirclePointCount, at least two points.
            double step = 360d / GeometryUtilities.GetCirclePointCount(radius);
            int count = Math.Max(2, (int)Math.Ceiling(Math.Abs(sweep) / step) + 1);
            EarthPosition[] points = new EarthPosition[count];
            for (int i = 0; i < count; i++)
            {
                points[i] = GreatCircle.CalculatePosition(centre, startBearing + sweep * i / (count - 1), radius);
            }
            return points;
        }
    }

    /// <summary>
    /// A single position.
    /// </summary>
    public class PositionGeometry : Geometry
    {
        EarthPosition position;

        public PositionGeometry(EarthPosition position)
        {
            this.position = position;
        }

        public EarthPosition Position
        {
            get { return position; }
        }

        public override SphereRegion ClippingRegion
        {
            get { return new SphereRegion(position); }
            protected set { }
        }

        public override EarthPosition[] GetPointsUnfiltered()
        {
            return new EarthPosition[] { position };
        }

        public override bool IsInside(SphereRegion clippingRegion)
        {
            return clippingRegion.Contains(position);
        }

        public override EarthPosition GetPosition()
        {
            return position;
        }

        /// <summary>
        /// One PositionGeometry for each position.
        /// </summary>
        public static Geometry[] CreateForPositions(EarthPosition[] positions)
        {
            Geometry[] geometries = new Geometry[positions.Length];
            for (int i = 0; i < positions.Length; i++)
            {
                geometries[i] = new PositionGeometry(positions[i]);
            }
            return geometries;
        }
    }
}
