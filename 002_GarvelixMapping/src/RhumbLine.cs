using System;

namespace Garvelix.Mapping
{
    /// <summary>
    /// A course of constant true track (loxodrome) between two positions. Distances are in
    /// nautical miles and bearings in degrees true.
    /// </summary>
    public class RhumbLine : CourseBase
    {
        public RhumbLine(EarthPosition start, EarthPosition finish)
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
            return new RhumbLine(start, finish);
        }

        public override EarthPosition GetPositionAtFraction(double fraction)
        {
            return InterpolateCourse(Start, Finish, fraction);
        }

        /// <summary>
        /// Measured against the great circle through the two ends, which the rhumb line follows
        /// closely over the legs the program plans.
        /// </summary>
        public override double CalculateCrossTrackError(EarthPosition position, out double alongTrackDistance)
        {
            return GreatCircle.CalculateCrossTrackError(Start, Finish, position, out alongTrackDistance);
        }

        /// <summary>
        /// The stretched latitude difference of the Mercator projection between two latitudes in
        /// radians.
        /// </summary>
        static double ProjectedLatitudeDifference(double lat1, double lat2)
        {
            return Math.Log(Math.Tan(Math.PI / 4 + lat2 / 2) / Math.Tan(Math.PI / 4 + lat1 / 2));
        }

        /// <summary>
        /// The longitude difference (radians) from lon1 to lon2 the short way round.
        /// </summary>
        static double LongitudeDifference(double lon1, double lon2)
        {
            return EarthPosition.WrapLongitudeRadians(lon2 - lon1);
        }

        /// <summary>
        /// The constant track (degrees true) from position1 to position2.
        /// </summary>
        public static double CalculateHeading(EarthPosition position1, EarthPosition position2)
        {
            double dLon = LongitudeDifference(position1.LongitudeInRadians, position2.LongitudeInRadians);
            double dPhi = ProjectedLatitudeDifference(position1.LatitudeInRadians, position2.LatitudeInRadians);
            return BearingUtilities.Normalize(Math.Atan2(dLon, dPhi) * 180d / Math.PI);
        }

        /// <summary>
        /// The length (nm) of the rhumb line from position1 to position2.
        /// </summary>
        public static double CalculateDistance(EarthPosition position1, EarthPosition position2)
        {
            double lat1 = position1.LatitudeInRadians, lat2 = position2.LatitudeInRadians;
            double dLat = lat2 - lat1;
            double dLon = LongitudeDifference(position1.LongitudeInRadians, position2.LongitudeInRadians);
            double dPhi = ProjectedLatitudeDifference(lat1, lat2);
            // On an east-west line the ratio is 0/0, so the cosine of the latitude is used.
            double q = Math.Abs(dPhi) > 1e-12 ? dLat / dPhi : Math.Cos(lat1);
            return Math.Sqrt(dLat * dLat + q * q * dLon * dLon) * GreatCircle.EARTHRADIUSNM;
        }

        /// <summary>
        /// The position reached from a position on a constant track (degrees true) after a
        /// distance in nautical miles.
        /// </summary>
        public static EarthPosition CalculatePosition(EarthPosition position, double bearing, double distance)
        {
            double angle = distance / GreatCircle.EARTHRADIUSNM;
            double course = bearing * Math.PI / 180d;
            double lat1 = position.LatitudeInRadians;
            double dLat = angle * Math.Cos(course);
            double lat2 = lat1 + dLat;
            // Going over a pole folds the latitude back.
            if (Math.Abs(lat2) > Math.PI / 2)
                lat2 = lat2 > 0 ? Math.PI - lat2 : -Math.PI - lat2;
            double dPhi = ProjectedLatitudeDifference(lat1, lat2);
            double q = Math.Abs(dPhi) > 1e-12 ? dLat / dPhi : Math.Cos(lat1);
            double dLon = angle * Math.Sin(course) / q;
            return EarthPosition.FromRadians(EarthPosition.WrapLongitudeRadians(position.LongitudeInRadians + dLon), lat2);
        }

        /// <summary>
        /// The position a fraction (0 = start, 1 = finish) of the way along the rhumb line.
        /// </summary>
        public static EarthPosition InterpolateCourse(EarthPosition start, EarthPosition finish, double fraction)
        {
            return CalculatePosition(start, CalculateHeading(start, finish), CalculateDistance(start, finish) * fraction);
        }
    }
}
