using System;
using System.Collections.Generic;

namespace Garvelix.Mapping
{
    /// <summary>
    /// A course from a start to a finish position over the Earth. Distances are in nautical miles
    /// and tracks in degrees true.
    /// </summary>
    public abstract class CourseBase
    {
        EarthPosition start;
        EarthPosition finish;

        protected CourseBase(EarthPosition start, EarthPosition finish)
        {
            this.start = start;
            this.finish = finish;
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
        /// The length of the course in nautical miles.
        /// </summary>
        public abstract double Distance { get; }

        /// <summary>
        /// The initial track of the course in degrees true.
        /// </summary>
        public abstract double Track { get; }

        /// <summary>
        /// The part of the Earth the course passes over.
        /// </summary>
        public SphereRegion ClippingRegion
        {
            get { return new SphereRegion(GetPositions(Math.Max(Distance / 32d, 0.1))); }
        }

        /// <summary>
        /// Returns a course of the same kind between two other positions.
        /// </summary>
        public abstract CourseBase CreateNew(EarthPosition start, EarthPosition finish);

        /// <summary>
        /// The position at a fraction (0 = start, 1 = finish) of the way along the course.
        /// </summary>
        public abstract EarthPosition GetPositionAtFraction(double fraction);

        /// <summary>
        /// Returns how far (nm) the position lies off the course, positive to the right, and the
        /// signed distance along the course to the abeam point.
        /// </summary>
        public abstract double CalculateCrossTrackError(EarthPosition position, out double alongTrackDistance);

        public double CalculateCrossTrackError(EarthPosition position)
        {
            double alongTrackDistance;
            return CalculateCrossTrackError(position, out alongTrackDistance);
        }

        /// <summary>
        /// The position the given distance (nm) along the course from the start.
        /// </summary>
        public EarthPosition GetPositionAtDistance(double distance)
        {
            double length = Distance;
            if (length <= 0)
                return start;
            return GetPositionAtFraction(distance / length);
        }

        /// <summary>
        /// Positions along the course every interval (nm), starting with the start and ending with
        /// the finish.
        /// </summary>
        public IEnumerable<EarthPosition> EnumeratePositions(double interval)
        {
            double length = Distance;
            yield return start;
            if (interval > 0 && length > 0)
            {
                for (double distance = interval; distance < length; distance += interval)
                {
                    yield return GetPositionAtFraction(distance / length);
                }
            }
            if (length > 0 || finish != start)
                yield return finish;
        }

        public EarthPosition[] GetPositions(double interval)
        {
            double[] distances;
            return GetPositions(interval, out distances);
        }

        /// <summary>
        /// As GetPositions, also giving the distance (nm) of each position from the start.
        /// </summary>
        public EarthPosition[] GetPositions(double interval, out double[] distances)
        {
            double length = Distance;
            List<EarthPosition> positions = new List<EarthPosition>();
            List<double> distanceList = new List<double>();
            positions.Add(start);
            distanceList.Add(0);
            if (interval > 0 && length > 0)
            {
                for (double distance = interval; distance < length; distance += interval)
                {
                    positions.Add(GetPositionAtFraction(distance / length));
                    distanceList.Add(distance);
                }
            }
            if (length > 0 || finish != start)
            {
                positions.Add(finish);
                distanceList.Add(length);
            }
            distances = distanceList.ToArray();
            return positions.ToArray();
        }
    }
}
