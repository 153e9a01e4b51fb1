using System;

namespace Garvelix.Mapping
{
    /// <summary>
    /// Represents a set of geographical points with a given radius in nautical miles.
    /// </summary>
    public class MultiPointGeometry : MultiplePointsGeometry
    {
        /// <summary>
        /// The points that represent this object.
        /// </summary>
        private EarthPosition[] points;
        /// <summary>
        /// The radius of the points.
        /// </summary>
        private double radius;

        /// <summary>
        /// Initializes a new instance of the MultiPointGeometry class using the specified array of points and radius in nm.
        /// </summary>
        /// <param name="points">The center points to place geometry at.</param>
        /// <param name="radius">The radius to grow the geometry in nm.</param>
        public MultiPointGeometry(EarthPosition[] points, double radius)
        {
            // The array is kept by reference, not copied, so later changes by the caller show
            // through Positions and the cached points.
            if (points == null)
            {
                throw new ArgumentNullException("points");
            }

            // Store the points provided.
            this.points = points;

            // Store the radius provided.
            this.radius = radius;
            // An empty array leaves the clipping region empty, so ClippingRegion and IsInside
            // throw for this geometry.
            foreach (EarthPosition point in points)
            {
                // Make sure the clipping region encompasses all of these points.
                AddRangePoint(point);
            }
        }

        /// <summary>
        /// Returns a value that indicates whether the specified position is contained within this geometry.
        /// </summary>
        /// <param name="position">The position to test.</param>
        /// <returns>True if the position is contained within the geometry, false otherwise.</returns>
        public override bool ContainsPosition(EarthPosition position)
        {
            // A point cannot contain any other point
            return false;
        }

        /// <summary>
        /// Gets the positions of the points in this object.
        /// </summary>
        public EarthPosition[] Positions
        {
            // Returns the stored array itself, so callers can change the points in place.
            get
            {
                return points;
            }
        }

        /// <summary>
        /// Gets the radius of the points of this object.
        /// </summary>
        public double Radius
        {
            get
            {
                return radius;
            }
        }

        /// <summary>
        /// Calculates the points of this geometry.
        /// </summary>
        /// <returns>An array of EarthPositions that represent the points of this shape when connected with straight lines.</returns>
        protected override EarthPosition[] CalculatePoints()
        {
            // The same array serves as the drawn points; the radius is not applied here.
            return points;
        }

        /// <summary>
        /// Returns the first position of this geometry.
        /// </summary>
        public override EarthPosition GetPosition()
        {
            // Throws IndexOutOfRangeException when the geometry was built with no points.
            return points[0];
        }
    }
}
