using System;

namespace Garvelix.Mapping
{
    /// <summary>
    /// Specifies the interface for a geometrical element that can be drawn by a render object onto the
    /// mapping control.
    /// </summary>
    public abstract class TwoDimensionalGeometry : Geometry
    {
        /// <summary>
        /// Stores the width across the part of the Earth that this geometry spans.
        /// </summary>
        float largestDimensionNm;

        /// <summary>
        /// The clipping region of this geometry that the control examines to see if this geometry can possibly be visibile.
        /// </summary>
        SphereRegion clippingRegion;

        /// <summary>
        /// The cached points of this geometry.
        /// </summary>
        EarthPosition[] points;

        /// <summary>
        /// Set by GetPointsUnfiltered from the longitude range of the points; stays false until the
        /// points are first calculated.
        /// </summary>
        bool pointsCrossDateline;

        /// <summary>
        /// Calculates the points of this geometry.
        /// </summary>
        /// <returns>An array of EarthPositions that represent the
        /// points of this shape when connected with straight lines.</returns>
        protected abstract EarthPosition[] CalculatePoints();

        /// <summary>
        /// Initializes a new instance of the TwoDimensionalGeometry class.
        /// </summary>
        protected TwoDimensionalGeometry()
        {
        }

        /// <summary>
        /// Ensures that the points are in clockwise order.
        /// </summary>
        public virtual void EnsureClockwise()
        {
        }

        /// <summary>
        /// Every derived class must call this at least once before ClippingRegion or IsInside is
        /// used, since both throw while the region is empty.
        /// </summary>
        protected void AddRangePoint(EarthPosition position)
        {
            // Update the clipping region to include this new point
            if (clippingRegion.IsEmpty)
            {
                // The first point seeds a new region; later points widen it.
                this.clippingRegion = new SphereRegion(position);
            }
            else
            {
                clippingRegion.AddRangePoint(position);
            }

            // Determine how big this thing is
            this.largestDimensionNm = (float)clippingRegion.CalculateApproximateLargestDimensionNm();
        }

        /// <summary>
        /// Gets the width of the part of the Earth that this geometry is inside of.
        /// </summary>
        public float LargestDimensionNm
        {
            get
            {
                return largestDimensionNm;
            }
        }

        /// <summary>
        /// Gets or sets the clipping region for this geometry. This is the region of the Earth's surface that
        /// this geometry "touches." 
        /// </summary>
        /// <returns>A SphereRegion that encloses the parts of the Earth that this geometry is on.</returns>
        public override SphereRegion ClippingRegion
        {
            get
            {
                if (clippingRegion.IsEmpty)
                {
                    throw new InvalidOperationException();
                }

                return clippingRegion;
            }
            protected set
            {
                this.clippingRegion = value;
                // Keeps the size estimate in step with a region assigned directly rather than
                // grown point by point.
                this.largestDimensionNm = (float)clippingRegion.CalculateApproximateLargestDimensionNm();
            }
        }

        public bool CrossesDateline
        {
            get
            {
                // Forces the points to be calculated so the flag reflects the current points.
                GetPointsUnfiltered();
                return pointsCrossDateline;
            }
        }

        /// <summary>
        /// Returns a value that indicates whether the specified clipping region is inside of this drawable.
        /// </summary>
        /// <param name="clippingRegion">The clipping region to test.</param>
        /// <returns>True if the drawable is contained within the clipping region, false otherwise.</returns>
        public override bool IsInside(SphereRegion clippingRegion)
        {
            // Make sure a clipping region has been set.
            if (this.clippingRegion.IsEmpty)
            {
                throw new InvalidOperationException();
            }

            return this.clippingRegion.IntersectsWith(clippingRegion);
        }

        /// <summary>
        /// Calculates and caches the points of this geometry.
        /// </summary>
        public override EarthPosition[] GetPointsUnfiltered()
        {
            // Quit if this has already been called.
            if (this.points != null)
            {
                return points;
            }

            // Get the points from the derived class.
            this.points = CalculatePoints();
            // A derived class that returns null is reported with its own type name in the
            // exception message.
            if(points == null)
            {
                throw new InvalidOperationException(GetType().FullName);
            }

            // Get the range of longitude values.
            double min = double.MaxValue;
            // Start values guarantee the first point replaces both bounds; with no points the
            // bounds stay inverted.
            double max = double.MinValue;
            foreach (EarthPosition point in points)
            {
                // Make sure everything is a valid position.
                if (!EarthPosition.IsValid(point))
                {
                    throw new InvalidOperationException("Geometry returned an invalid position.");
                }
                min = Math.Min(min, point.LongitudeInDegrees);
                max = Math.Max(max, point.LongitudeInDegrees);
            }

            // Only the lowest and highest longitudes are passed, not the order of the points.
            this.pointsCrossDateline = GeometryUtilities.CrossesDateline(min, max);
            if (this.pointsCrossDateline)
            {
                // Widening the region to both -180 and 180 makes it span the whole longitude range
                // at that latitude, so a crossing shape is never clipped out on either side.
                AddRangePoint(new EarthPosition(-180, ClippingRegion.FurthestNorth));
                AddRangePoint(new EarthPosition(180, ClippingRegion.FurthestNorth));
            }

            return points;
        }

        public EarthPosition[] GetPoints()
        {
            EarthPosition[] points = GetPointsUnfiltered();
            if (pointsCrossDateline)
            {
                // Callers get null for shapes crossing the dateline and must use
                // GetPointsUnfiltered or the adjusted points instead.
                return null;
            }
            return points;
        }

        /// <summary>
        /// Invalidates the cached points.
        /// </summary>
        protected void InvalidatePoints()
        {
            // The crossing flag and any widening already made to the clipping region are kept
            // until the next calculation.
            this.points = null;
        }

        /// <summary>
        /// Returns a value that indicates whether the specified position is contained within this geometry.
        /// </summary>
        /// <param name="position">The position to test.</param>
        /// <returns>True if the position is contained within the geometry, false otherwise.</returns>
        public virtual bool ContainsPosition(EarthPosition position)
        {
            // If this isn't even in my clipping region, we're done.
            if (!ClippingRegion.Contains(position))
            {
                return false;
            }

            // Get my points.
            EarthPosition[] positions = GetPointsAdjustedForDateline(GetPointsUnfiltered(), CrossesDateline);

            // The test point is shifted into the same 0..360 range as the adjusted polygon, so
            // -170 becomes 190 and compares against vertices at 170 and 190.
            if (CrossesDateline && position.LongitudeInDegrees < 0)
            {
                // The position parameter is a local copy here only if EarthPosition is a value
                // type; the shifted value is used just for the polygon test.
                position.LongitudeInDegrees += 360;
            }

            // Ask if we're inside
            return GeometryUtilities.PointInPolygon(positions, position);
        }

        public static EarthPosition[] GetPointsAdjustedForDateline(EarthPosition[] positions, bool crossesDateline)
        {
            if (crossesDateline)
            {
                // Adjust negative values.
                EarthPosition[] adjustedPositions = new EarthPosition[positions.Length];
                // Copying first leaves the cached points unchanged when the longitudes are
                // shifted.
                Array.Copy(positions, 0, adjustedPositions, 0, positions.Length);
                for (int i = 0; i < adjustedPositions.Length; i++)
                {
                    // Only negative longitudes move, e.g. -175 becomes 185, so points on both
                    // sides of 180 form one continuous range.
                    if (adjustedPositions[i].LongitudeInDegrees < 0)
                    {
                        adjustedPositions[i].LongitudeInDegrees += 360;
                    }
                }

                return adjustedPositions;
            }
            else
            {
                // The original array is returned, not a copy, when no adjustment is needed.
                return positions;
            }
        }
    }
}
