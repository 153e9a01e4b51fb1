/*
 * Clips a line segment to a latitude/longitude rectangle using Cohen-Sutherland outcodes, with
 * longitude as x and latitude as y. The constructor copies the region's edges into four fields
 * once. Clip codes both endpoints, then repeatedly moves an outside endpoint onto the edge its
 * code names. It stops when both endpoints are inside (accept) or both lie beyond the same edge
 * (reject). The endpoints are changed in place through ref.
 */
namespace Garvelix.Mapping
{
    using System;

    internal class CohenSutherlandDouble
    {
        /// <summary>
        /// One bit per side, so a point can be outside two sides at once, e.g. LEFT|TOP = 9.
        /// </summary>
        private const int INSIDE = 0;
        private const int LEFT = 1;
        private const int RIGHT = 2;
        private const int BOTTOM = 4;
        private const int TOP = 8;
        private double xmin;
        private double xmax;
        private double ymin;
        private double ymax;

        public CohenSutherlandDouble(SphereRegion bounds)
        {
            // The codes below treat longitude as one straight interval from xmin to xmax, so a
            // region across the dateline is refused.
            if (bounds.CrossesDateline)
                throw new InvalidOperationException();

            xmin = bounds.LongitudeStart;
            // Example: start 10, span 5 gives xmax 15.
            xmax = bounds.LongitudeStart + bounds.LongitudeSpan;
            ymin = bounds.FurthestSouth;
            ymax = bounds.FurthestNorth;
        }

        int ComputeOutCode(double x, double y)
        {
            // Widens the box by 0.0001 degree on each side, so a point rounded to just outside an
            // edge after clipping still codes as inside.
            const double TolerancePixel = 0.0001;
            int code = 0;
            // The else keeps LEFT and RIGHT exclusive; BOTTOM and TOP likewise.
            if (x < xmin - TolerancePixel)
                code |= LEFT;
            else if (x > xmax + TolerancePixel)
                code |= RIGHT;

            if (y < ymin - TolerancePixel)
                code |= BOTTOM;
            else if (y > ymax + TolerancePixel)
                code |= TOP;

            return code;
        }

        /// <summary>
        /// Returns true when part of the segment lies in the box, with p0 and p1 moved to that
        /// part; endpoints may already be moved when it returns false.
        /// </summary>
        public bool Clip(ref EarthPosition p0, ref EarthPosition p1)
        {
            int c0 = ComputeOutCode(p0.LongitudeInDegrees, p0.LatitudeInDegrees);
            int c1 = ComputeOutCode(p1.LongitudeInDegrees, p1.LatitudeInDegrees);

            bool accept = false;
            bool done = false;

            while (!done)
            {
                if ((c0 | c1) == 0)
                {
                    accept = true;
                    done = true;
                }
                else if ((c0 & c1) != 0)
                {
                    // A shared bit puts both ends beyond one edge, e.g. LEFT and LEFT|TOP give 1 &
                    // 9 = 1, so nothing can cross the box.
                    done = true;
                }
                else
                {
                    int c;
                    // Clip p0 first whenever it is outside.
                    if (c0 != 0)
                        c = c0;
                    else
                        c = c1;

                    double x;
                    double y;
                    // Example: p0 (0,0), p1 (10,20), ymax 10 gives x = 0 + 10 * 10 / 20 = 5, y =
                    // 10.
                    if ((c & TOP) != 0)
                    {
                        x =
                            p0.LongitudeInDegrees +
                            (p1.LongitudeInDegrees - p0.LongitudeInDegrees) *
                            (ymax - p0.LatitudeInDegrees) / (p1.LatitudeInDegrees - p0.LatitudeInDegrees);
                        y = ymax;
                    }
                    else if ((c & BOTTOM) != 0)
                    {
                        x =
                            p0.LongitudeInDegrees +
                            (p1.LongitudeInDegrees - p0.LongitudeInDegrees) *
                            (ymin -
                             p0.LatitudeInDegrees) / (p1.LatitudeInDegrees - p0.LatitudeInDegrees);
                        y = ymin;
                    }
                    else if ((c & RIGHT) != 0)
                    {
                        y =
                            p0.LatitudeInDegrees +
                            (p1.LatitudeInDegrees - p0.LatitudeInDegrees) *
                            (xmax -
                             p0.LongitudeInDegrees) / (p1.LongitudeInDegrees - p0.LongitudeInDegrees);
                        x = xmax;
                    }
                    else if ((c & LEFT) != 0)
                    {
                        y =
                            p0.LatitudeInDegrees +
                            (p1.LatitudeInDegrees - p0.LatitudeInDegrees) *
                            (xmin -
                             p0.LongitudeInDegrees) / (p1.LongitudeInDegrees - p0.LongitudeInDegrees);
                        x = xmin;
                    }
                    else
                    {
                        return false;
                    }


                    if (c == c0)
                    {
                        // Stored back as float, so the tolerance is what keeps this edge point
                        // coded inside.
                        p0.LongitudeInDegrees = (float)x;
                        p0.LatitudeInDegrees = (float)y;
                        c0 = ComputeOutCode(p0.LongitudeInDegrees, p0.LatitudeInDegrees);
                    }
                    else
                    {
                        p1.LongitudeInDegrees = (float)x;
                        p1.LatitudeInDegrees = (float)y;
                        c1 = ComputeOutCode(p1.LongitudeInDegrees, p1.LatitudeInDegrees);

                    }
                }
            }

            return accept;
        }





    }
}
