/*
 * Stores a route's two end positions, caches their great-circle distance at construction, and
 * delegates interpolation of intermediate points to GreatCircle.
 */
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    public class GreatCircleRoute
    {
        private EarthPosition start;
        private EarthPosition finish;
        private double distance;

        public GreatCircleRoute(EarthPosition start, EarthPosition finish)
        {
            this.start = start;
            this.finish = finish;
            // The fields are never reassigned after this, so the cached Distance always matches
            // Start and Finish.
            distance = GreatCircle.CalculateDistance(start, finish);
        }

        public double Distance
        {
            get { return distance; }
        }

        public EarthPosition Start
        {
            get { return start; }
        }

        public EarthPosition Finish
        {
            get { return finish; }
        }

        /// <summary>
        /// The fraction is passed unchanged to GreatCircle.InterpolateCourse, with no range check
        /// here.
        /// </summary>
        public EarthPosition Interpolate(double fraction)
        {
            return GreatCircle.InterpolateCourse(start, finish, fraction);
        }
    }
}
