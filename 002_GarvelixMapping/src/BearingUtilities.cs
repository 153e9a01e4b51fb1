using System;

namespace Garvelix.Mapping
{
    /// <summary>
    /// Arithmetic on bearings and longitudes in degrees, where 360 wraps round to 0.
    /// </summary>
    public static class BearingUtilities
    {
        static readonly string[] compassPoints = { "N", "NE", "E", "SE", "S", "SW", "W", "NW" };

        /// <summary>
        /// Brings an angle into the range 0 (inclusive) to 360 (exclusive).
        /// </summary>
        public static double Normalize(double angle)
        {
            angle %= 360d;
            if (angle < 0)
                angle += 360d;
            // -1e-15 % 360 + 360 rounds to 360.
            return angle >= 360d ? 0d : angle;
        }

        /// <summary>
        /// Brings an angle into the range -180 (inclusive) to 180 (exclusive).
        /// </summary>
        public static double Normalize180(double angle)
        {
            return Normalize(angle + 180d) - 180d;
        }

        /// <summary>
        /// The signed turn from angle1 to angle2, from -180 to 180: negative when angle2 lies to
        /// the left (anticlockwise) of angle1.
        /// </summary>
        public static double GetDifference(double angle1, double angle2)
        {
            return Normalize180(angle2 - angle1);
        }

        /// <summary>
        /// Returns true when angle2 lies to the left (anticlockwise) of angle1.
        /// </summary>
        public static bool IsToTheLeftOf(double angle1, double angle2)
        {
            return GetDifference(angle1, angle2) < 0;
        }

        public static bool AreAnglesClose(double angle1, double angle2, double tolerance)
        {
            return Math.Abs(GetDifference(angle1, angle2)) <= tolerance;
        }

        /// <summary>
        /// The nearest of the eight compass points, e.g. 100 gives "E".
        /// </summary>
        public static string GetCompassPoint(double bearing)
        {
            int index = (int)Math.Round(Normalize(bearing) / 45d) % 8;
            return compassPoints[index];
        }

        /// <summary>
        /// Sorts a bearing relative to the heading into the four quarters centred on ahead, right,
        /// behind and left.
        /// </summary>
        public static DirectionCategory CategoriseDirection(double relativeBearing)
        {
            double difference = Normalize180(relativeBearing);
            if (Math.Abs(difference) <= 45d)
                return DirectionCategory.Ahead;
            if (Math.Abs(difference) >= 135d)
                return DirectionCategory.Behind;
            return difference < 0 ? DirectionCategory.Left : DirectionCategory.Right;
        }

        /// <summary>
        /// Returns true if the angle lies on the arc that runs clockwise for span degrees from start.
        /// </summary>
        public static bool ArcContainsAngle(double start, double span, double angle)
        {
            if (span >= 360d)
                return true;
            return Normalize(angle - start) <= span;
        }

        /// <summary>
        /// Returns true if the second arc lies wholly on the first.
        /// </summary>
        public static bool ArcContainsArc(double start1, double span1, double start2, double span2)
        {
            if (span1 >= 360d)
                return true;
            if (span2 > span1)
                return false;
            return Normalize(start2 - start1) + span2 <= span1;
        }

        /// <summary>
        /// Returns true if the two arcs share at least one angle.
        /// </summary>
        public static bool ArcIntersectsArc(double start1, double span1, double start2, double span2)
        {
            return ArcContainsAngle(start1, span1, start2) || ArcContainsAngle(start2, span2, start1);
        }
    }
}
