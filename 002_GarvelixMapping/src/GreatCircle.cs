using System;

namespace Garvelix.Mapping
{
    /// <summary>
    /// The shortest course between two positions over the sphere. Distances are in nautical
    /// miles and bearings in degrees true.
    /// </summary>
    public class GreatCircle : CourseBase
    {
        /// <summary>
        /// The radius of the Earth in nautical miles, from the same 21639 nm circumference as
        /// SphereRegion.
        /// </summary>
        public const double EARTHRADIUSNM = 21639d / (2 * Math.PI);

        public GreatCircle(EarthPosition start, EarthPosition finish)
            : base(start, finish)
        {
        }

        public override double Distance
        {
            get { return CalculateDistance(Start, Finish); }
        }

        public override double Track
        {
            get { return CalculateHeading(Start, Finish); }
        }

        public override CourseBase CreateNew(EarthPosition start, EarthPosition finish)
        {
            return new GreatCircle(start, finish);
        }

        public override EarthPosition GetPositionAtFraction(double fraction)
        {
            return InterpolateCourse(Start, Finish, fraction);
        }

        public override double CalculateCrossTrackError(EarthPosition position, out double alongTrackDistance)
        {
            return CalculateCrossTrackError(Start, Finish, position, out alongTrackDistance);
        }

        /// <summary>
        /// The angle (radians) subtended at the centre of the Earth by two positions (haversine).
        /// </summary>
        static double CalculateAngle(EarthPosition position1, EarthPosition position2)
        {
            double lat1 = position1.LatitudeInRadians, lat2 = position2.LatitudeInRadians;
            double dLat = lat2 - lat1;
            double dLon = position2.LongitudeInRadians - position1.LongitudeInRadians;
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                Math.Cos(lat1) * Math.Cos(lat2) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(Math.Max(0, 1 - a)));
        }

        /// <summary>
        /// The great-circle distance between two positions in nautical miles.
        /// </summary>
        public static double CalculateDistance(EarthPosition position1, EarthPosition position2)
        {
            return CalculateAngle(position1, position2) * EARTHRADIUSNM;
        }

        /// <summary>
        /// The initial track (degrees true) from position1 towards position2.
        /// </summary>
        public static double CalculateHeading(EarthPosition position1, EarthPosition position2)
        {
            double lat1 = position1.LatitudeInRadians, lat2 = position2.LatitudeInRadians;
            double dLon = position2.LongitudeInRadians - position1.LongitudeInRadians;
            double y = Math.Sin(dLon) * Math.Cos(lat2);
            double x = Math.Cos(lat1) * Math.Sin(lat2) - Math.Sin(lat1) * Math.Cos(lat2) * Math.Cos(dLon);
            return BearingUtilities.Normalize(Math.Atan2(y, x) * 180d / Math.PI);
        }

        /// <summary>
        /// The position reached by setting off from a position on a bearing (degrees true) for a
        /// distance in nautical miles.
        /// </summary>
        public static EarthPosition CalculatePosition(EarthPosition position, double bearing, double distance)
        {
            double angle = distance / EARTHRADIUSNM;
            double course = bearing * Math.PI / 180d;
            double lat1 = position.LatitudeInRadians;
            double lat2 = Math.Asin(Math.Sin(lat1) * Math.Cos(angle) + Math.Cos(lat1) * Math.Sin(angle) * Math.Cos(course));
            double lon2 = position.LongitudeInRadians + Math.Atan2(Math.Sin(course) * Math.Sin(angle) * Math.Cos(lat1),
                Math.Cos(angle) - Math.Sin(lat1) * Math.Sin(lat2));
            return EarthPosition.FromRadians(EarthPosition.WrapLongitudeRadians(lon2), lat2);
        }

        /// <summary>
        /// The position a fraction (0 = start, 1 = finish) of the way along the great circle.
        /// </summary>
        public static EarthPosition InterpolateCourse(EarthPosition start, EarthPosition finish, double fraction)
        {
            double angle = CalculateAngle(start, finish);
            if (angle == 0)
                return start;
            double a = Math.Sin((1 - fraction) * angle) / Math.Sin(angle);
            double b = Math.Sin(fraction * angle) / Math.Sin(angle);
            double lat1 = start.LatitudeInRadians, lon1 = start.LongitudeInRadians;
            double lat2 = finish.LatitudeInRadians, lon2 = finish.LongitudeInRadians;
            double x = a * Math.Cos(lat1) * Math.Cos(lon1) + b * Math.Cos(lat2) * Math.Cos(lon2);
            double y = a * Math.Cos(lat1) * Math.Sin(lon1) + b * Math.Cos(lat2) * Math.Sin(lon2);
            double z = a * Math.Sin(lat1) + b * Math.Sin(lat2);
            return EarthPosition.FromRadians(Math.Atan2(y, x), Math.Atan2(z, Math.Sqrt(x * x + y * y)));
        }

        public static double CalculateCrossTrackError(EarthPosition start, EarthPosition finish, EarthPosition position)
        {
            double alongTrackDistance;
            return CalculateCrossTrackError(start, finish, position, out alongTrackDistance);
        }

        /// <summary>
        /// How far (nm) the position lies off the great circle through start and finish, positive
        /// to the right of the track; alongTrackDistance is the signed distance (nm) from the
        /// start to the abeam point, negative behind the start.
        /// </summary>
        public static double CalculateCrossTrackError(EarthPosition start, EarthPosition finish, EarthPosition position, out double alongTrackDistance)
        {
            double angle13 = CalculateAngle(start, position);
            double course13 = CalculateHeading(start, position) * Math.PI / 180d;
            double course12 = CalculateHeading(start, finish) * Math.PI / 180d;
            double crossTrack = Math.Asin(Math.Sin(angle13) * Math.Sin(course13 - course12));
            double along = Math.Acos(Math.Max(-1, Math.Min(1, Math.Cos(angle13) / Math.Cos(crossTrack))));
            if (Math.Cos(course13 - course12) < 0)
                along = -along;
            alongTrackDistance = along * EARTHRADIUSNM;
            return crossTrack * EARTHRADIUSNM;
        }

        /// <summary>
        /// As CalculateCrossTrackError, giving the signed along-track distance as well.
        /// </summary>
        public static double CalculateCrossTrackErrorWithDistance(EarthPosition start, EarthPosition finish, EarthPosition position, out double alongTrackDistance)
        {
            return CalculateCrossTrackError(start, finish, position, out alongTrackDistance);
        }

        /// <summary>
        /// Where the great circles leaving position1 on bearing1 and position2 on bearing2 first
        /// meet, or EarthPosition.Unknown when they do not meet ahead of both.
        /// </summary>
        public static EarthPosition CalculateIntersection(EarthPosition position1, double bearing1, EarthPosition position2, double bearing2)
        {
            double lat1 = position1.LatitudeInRadians, lon1 = position1.LongitudeInRadians;
            double lat2 = position2.LatitudeInRadians, lon2 = position2.LongitudeInRadians;
            double course13 = bearing1 * Math.PI / 180d, course23 = bearing2 * Math.PI / 180d;

            double angle12 = CalculateAngle(position1, position2);
            if (angle12 == 0)
                return position1;

            double courseA = Math.Acos(Math.Max(-1, Math.Min(1, (Math.Sin(lat2) - Math.Sin(lat1) * Math.Cos(angle12)) / (Math.Sin(angle12) * Math.Cos(lat1)))));
            double courseB = Math.Acos(Math.Max(-1, Math.Min(1, (Math.Sin(lat1) - Math.Sin(lat2) * Math.Cos(angle12)) / (Math.Sin(angle12) * Math.Cos(lat2)))));
            double course12, course21;
            if (Math.Sin(lon2 - lon1) > 0)
            {
                course12 = courseA;
                course21 = 2 * Math.PI - courseB;
            }
            else
            {
                course12 = 2 * Math.PI - courseA;
                course21 = courseB;
            }

            double alpha1 = Math.IEEERemainder(course13 - course12, 2 * Math.PI);
            double alpha2 = Math.IEEERemainder(course21 - course23, 2 * Math.PI);
            if (Math.Sin(alpha1) == 0 && Math.Sin(alpha2) == 0)
                return EarthPosition.Unknown;
            if (Math.Sin(alpha1) * Math.Sin(alpha2) < 0)
                return EarthPosition.Unknown;

            double alpha3 = Math.Acos(-Math.Cos(alpha1) * Math.Cos(alpha2) + Math.Sin(alpha1) * Math.Sin(alpha2) * Math.Cos(angle12));
            double angle13 = Math.Atan2(Math.Sin(angle12) * Math.Sin(alpha1) * Math.Sin(alpha2), Math.Cos(alpha2) + Math.Cos(alpha1) * Math.Cos(alpha3));
            return CalculatePosition(position1, bearing1, angle13 * EARTHRADIUSNM);
        }
    }
}
