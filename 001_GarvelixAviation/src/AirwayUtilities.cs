using System;
using Garvelix.Mapping;
using System.Collections.Generic;


namespace Garvelix.Aviation
{
	/// <summary>
	/// Helper methods to handle geometry calculation
	/// etc for Airways.
	/// </summary>
	internal static class AirwayUtilities
	{
        private const double DegreesToRadians = 0.0174532;

		/// <summary>
		/// Takes all the segments for a given airway group and updates each segment with
		/// metadata that indicates where each junction point should be. The aim is to avoid
		/// gaps on each segment and thus ensure that when rendered they form a contiguous shape.
		/// </summary>
		/// <param name="segments">A <see cref="List{T}"/> of <see cref="AirwayRawSegment"/> for a given airway.</param>
		public static bool CalculateSegmentJunctionPoints(List<AirwayRawSegment> segments)
		{
            // The outward edge is computed first; the list is then reversed and each segment
            // flipped so the same routine computes the inward edge on the right side, then
            // everything is restored. On failure the list may be left reversed and flipped.
            if (!CalculateSegmentJunctionPoints(segments, false))
                return false;
            segments.Reverse();
            for (int index = 0; index < segments.Count; index++)
            {
                EarthPosition start = segments[index].FinishPosition;
                segments[index].FinishPosition = segments[index].StartPosition;
                segments[index].StartPosition = start;
            }
            if (!CalculateSegmentJunctionPoints(segments, true))
                return false;
            segments.Reverse();
            for (int index = 0; index < segments.Count; index++)
            {
                EarthPosition start = segments[index].FinishPosition;
                segments[index].FinishPosition = segments[index].StartPosition;
                segments[index].StartPosition = start;
            }
            return true;
		}
        private static bool CalculateSegmentJunctionPoints(List<AirwayRawSegment> segments, bool inward)
        {
            for (int index = 0; index < segments.Count; index++)
            {
                // Left width for the outward pass, right width for the inward pass after reversal.
                double offset = inward ? segments[index].RightWidth : segments[index].LeftWidth;
                if (index == 0)
                {
                    // First segment.
                    double bearing = GreatCircle.CalculateHeading(segments[index].StartPosition, segments[index].FinishPosition) - 90.0;
                    EarthPosition position = GreatCircle.CalculatePosition(segments[index].StartPosition, bearing, offset);
                    SetSegmentStartPosition(segments[index], inward, position);
                }
                else
                {
                    // Deal with subsequent segments that need their heading change calculated at both ends.
                    double previousHeading = GreatCircle.CalculateHeading(segments[index - 1].StartPosition, segments[index].StartPosition);
                    double heading = GreatCircle.CalculateHeading(segments[index].StartPosition, segments[index].FinishPosition);

                    // Wraparound compensation
                    if (heading < previousHeading - 180)
                        heading += 360;
                    if (previousHeading < heading - 180)
                        previousHeading += 360;

                    // Work out the junction point (i.e. the end of this segment and start of the previous one).
                    double change = heading - previousHeading;
                    double previousOffset = inward ? segments[index - 1].RightWidth : segments[index - 1].LeftWidth;
                    // Turns of 160 degrees or more are rejected: the miter length grows as
                    // 1/cos(change/2), so near-reversals would push the junction point far away.
                    if (change < 160.0 && change > -160.0)
                    {
                        // We only implement this if the junction is not (partly) circular.
                        double cosineComplement = change / 2.0;
                        // The offset is lengthened to reach the corner of the miter, e.g. a 60
                        // degree turn gives width / cos 30, about 1.155 times the width.
                        double segmentAngleOffset = offset / Math.Cos(cosineComplement * DegreesToRadians);
                        double previousSegmentOffset = previousOffset / Math.Cos(cosineComplement * DegreesToRadians);
                        // The junction bearing bisects the turn, perpendicular to the average of
                        // both headings.
                        double bearing = previousHeading - 90.0 + change / 2.0;
                        EarthPosition junctionPosition = GreatCircle.CalculatePosition(segments[index].StartPosition, bearing, segmentAngleOffset);
                        SetSegmentFinishPosition(segments[index - 1], inward, GreatCircle.CalculatePosition(segments[index - 1].FinishPosition, bearing, previousSegmentOffset));
                        SetSegmentStartPosition(segments[index], inward, junctionPosition);
                    }
                    else
                        return false;
                }

                if (index == segments.Count - 1)
                {
                    // Last segment
                    double bearing = GreatCircle.CalculateHeading(segments[index].StartPosition, segments[index].FinishPosition) - 90.0;
                    SetSegmentFinishPosition(segments[index], inward, GreatCircle.CalculatePosition(segments[index].FinishPosition, bearing, offset));
                }
            }
            return true;
        }
        private static void SetSegmentStartPosition(AirwayRawSegment airwaySegment, bool inward, EarthPosition position)
        {
            if (inward)
                airwaySegment.InwardPosition1 = position;
            else
                airwaySegment.OutwardPosition1 = position;
        }
        private static void SetSegmentFinishPosition(AirwayRawSegment airwaySegment, bool inward, EarthPosition position)
        {
            if (inward)
                airwaySegment.InwardPosition2 = position;
            else
                airwaySegment.OutwardPosition2 = position;
        }
    }

}
