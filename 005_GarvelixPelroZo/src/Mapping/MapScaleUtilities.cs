/*
 * Holds the scale arithmetic shared by the map overlays: snapping to and stepping along a fixed
 * ladder of zoom scales, turning a scale into short or "1:n" text, and sizing and drawing the
 * scale bar. GetScalePixelWidth measures the map distance across the available width, rounds it
 * down to a tidy value and returns the pixel length for that value, which DrawScale then draws.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Mapping {
    internal static class MapScaleUtilities {
        /// <summary>
        /// Snaps only when close to a fixed zoom: 26,000 lies between 25,000 and 50,000, whose
        /// thresholds are 27,500 and about 45,455, so it returns 25,000 while 30,000 comes back
        /// unchanged. Scales outside the ladder are also returned unchanged.
        /// </summary>
        public static double SnapScale(double scale) {
            double[] values = FixedZoomSizes;
            foreach (double d in values) if (d == scale) return scale;
            for (int i = 0; i < values.Length - 1; i++) {
                if (values[i] < scale && values[i + 1] > scale) {
                    double s1 = values[i], s2 = values[i + 1];
                    double start1, start2;
                    // From 250,000 to 1,000,000 both thresholds are the midpoint, so any scale
                    // there snaps to the nearer neighbour, except the exact midpoint, which falls
                    // through unchanged.
                    if (scale < 250000 || scale > 1000000) {
                        start1 = Math.Min(s1 * 1.1, (s2 - s1) * 0.25 + s1);
                        start2 = Math.Max(s2 / 1.1, (s2 - s1) * 0.75 + s1);
                    }
                    else { start1 = (s1 + s2) / 2; start2 = (s1 + s2) / 2; }

                    if (scale < start1) return s1;
                    else if (scale > start2) return s2;
                    break;
                }
            }
            return scale;
        }

        /// <summary>
        /// Returns the largest fixed scale strictly below the current one, or NaN at or below
        /// 2,500.
        /// </summary>
        public static float GetNextZoomInScale(float currentScale) {
            double[] values = FixedZoomSizes;
            for (int i = values.Length - 1; i >= 0; i--)
                if (values[i] < currentScale) return (float)values[i];
            return float.NaN;
        }
        /// <summary>
        /// Returns the smallest fixed scale strictly above the current one, or NaN at or above
        /// 10,000,000.
        /// </summary>
        public static float GetNextZoomOutScale(float currentScale) {
            double[] values = FixedZoomSizes;
            for (int i = 0; i < values.Length; i++) 
                if (values[i] > currentScale) return (float)values[i];
                return float.NaN;
        }

        /// <summary>
        /// A new ascending array is built on every read; the snapping and stepping loops depend on
        /// that ascending order.
        /// </summary>
        public static double[] FixedZoomSizes {
            get { return new double[] { 2500, 5000, 10000, 25000, 50000, 100000, 250000, 350000, 500000, 750000, 1000000, 2000000, 3000000, 5000000, 10000000 }; }
        }

        /// <summary>
        /// Examples: 1,500,000 gives "1.5m"; 995,000 and 1,050,000 give "1m", because fractions
        /// under 0.1 or over 0.9 are dropped; 37,000 gives "35k" (thousands rounded to a multiple
        /// of 5); 12,000 gives "12k"; 2,500 gives "2.5k"; 800 gives "800".
        /// </summary>
        public static string GetShortZoomLevel(double scale) {
            string formatted;
            if (scale >= 995000) {
                scale /= 1000000;
                if (scale % 1 >= 0.1 && scale % 1 <= 0.9) formatted = scale.ToString("f1") + "m";
                else formatted = scale.ToString("f0") + "m";
                return formatted;
            }
            else if (scale >= 25000) {
                scale /= 1000;
                scale = Math.Round(scale / 5) * 5;
                formatted = scale.ToString("f0") + "k";
            }
            else if (scale >= 5000) {
                scale /= 1000;
                formatted = scale.ToString("f0") + "k";
            }
            else if (scale >= 1000) {
                scale /= 1000;
                formatted = scale.ToString("f1") + "k";
            } else {
                formatted = scale.ToString("f0");
            }
            return formatted;
        }

        /// <summary>
        /// Convert.ToInt32 rounds first, then the value is cut down to a multiple of 5,000, 1,000
        /// or 100, never below that step: 37,400 gives "1:35,000" and 50 gives "1:100".
        /// </summary>
        public static string GetFriendlyZoomLevel(double scale2) {
            int scale;

            if (scale2 >= 25000) scale = Math.Max(Convert.ToInt32(scale2) / 5000 * 5000, 5000);
            else if (scale2 >= 5000) scale = Math.Max(Convert.ToInt32(scale2) / 1000 * 1000, 1000);
            else scale = Math.Max(Convert.ToInt32(scale2) / 100 * 100, 100);
            return "1:" + scale.ToString("n0");
        }

        public static void DrawRectangleBehindText(DrawingContext context, RectangleF bounds) {
            // The corner radius is 40% of the height, and the fill is white at alpha 92 of 255.
            using (var path = DrawingExtensions.CreateRoundedRectangle(bounds, bounds.Height * 0.4f)) {
                context.DrawPath(path, new SkyDemonSolidBrush(ColorUtility.FromArgb(92, ColorUtility.White)), null);
            }
        }

        public static void DrawScale(DrawingContext context, RectangleF bounds, Font font, double mapScale, int pixelWidth, string formattedDistance, bool shadeTextBackground) {
            SizeF textsize;
            float margin = ScaledRendering.MM(1.2f);
            textsize = context.MeasureText(formattedDistance, font);
            textsize.Width += ScaledRendering.MM(1f);
            // The label sits at the bottom-left of bounds, 1.2 mm in from the edges, and is 1 mm
            // wider than the measured text.
            RectangleF distanceTextBounds = new RectangleF(
                bounds.X + margin, bounds.Bottom - margin - textsize.Height, textsize.Width, textsize.Height);
            if (shadeTextBackground)
                context.DrawRectangle(distanceTextBounds,
                    new SkyDemonSolidBrush(ColorUtility.FromArgb(150, ColorUtility.White)), null);
            context.DrawText(formattedDistance, font, Rectangle.Round(distanceTextBounds), TextHAlign.Center, TextVAlign.Middle, false, ColorUtility.Black, ColorUtility.White);
            SkyDemonPen highlightPen = new SkyDemonPen(ColorUtility.White, 4);
            highlightPen.RoundEnds = true;
            SkyDemonPen outlinePen = new SkyDemonPen(ColorUtility.Black, 2);
            outlinePen.RoundEnds = true;
            float height = ScaledRendering.MM(3f);
            bounds.X += 0.5f; bounds.Y -= 0.5f;
            // The bar is an upward-open bracket: two 3 mm ticks joined by a base pixelWidth long.
            // It is inset by half the wide pen's thickness so the rounded ends stay within that
            // span.
            PointF[] points = new PointF[] {
					new PointF(bounds.X + highlightPen.Thickness/2, bounds.Bottom - height),
					new PointF(bounds.X + highlightPen.Thickness/2, bounds.Bottom - highlightPen.Thickness/2),
					new PointF(bounds.X + pixelWidth - highlightPen.Thickness/2, bounds.Bottom - highlightPen.Thickness/2),
					new PointF(bounds.X + pixelWidth - highlightPen.Thickness/2, bounds.Bottom - height)};
            // The 4-wide white stroke is drawn first and the 2-wide black stroke over it, leaving
            // a white edge around a black bar.
            context.DrawLines(highlightPen, points);
            context.DrawLines(outlinePen, points);
        }

        public static int GetScalePixelWidth(PortableProjection projection, int availableWidth, out double unitsWidth, out string formattedDistance) {
            var clientBounds = projection.GetClientBoundsInPlatformCoordinates();
            int maxPixelWidth = availableWidth - 4;
            var position1 = projection.LocalToWorldPlatform(new PointF(clientBounds.X, clientBounds.Bottom));
            var position2 = projection.LocalToWorldPlatform(new PointF(clientBounds.X + maxPixelWidth, clientBounds.Bottom));
            unitsWidth = FormattingOptions.Default.ConvertDistance(GreatCircle.CalculateDistance(position1, position2));
            // Below one display unit the label switches to metres, with 1852 treating the
            // great-circle result as nautical miles: 0.3 gives 555.6, which rounds to 550 m.
            if (unitsWidth < 1) {
                unitsWidth = GreatCircle.CalculateDistance(position1, position2) * 1852d;
                unitsWidth = GetMaximumDistanceNumber(unitsWidth);
                // The end point is rebuilt due east of the start at the rounded distance, so the
                // returned width matches the label rather than the full available width.
                position2 = GreatCircle.CalculatePosition(position1, 90, unitsWidth / 1852d);
                formattedDistance = unitsWidth.ToString("n0") + " m";
            } else {
                unitsWidth = GetMaximumDistanceNumber(unitsWidth);
                position2 = GreatCircle.CalculatePosition(position1, 90, FormattingOptions.Default.ConvertDistanceBack(unitsWidth));
                formattedDistance = FormattingOptions.Default.FormatDistance(
                    FormattingOptions.Default.ConvertDistanceBack(unitsWidth));
            }

            formattedDistance = MapScaleUtilities.GetShortZoomLevel(projection.Scale) + ", " + formattedDistance;
            maxPixelWidth = (int)PolygonUtilities.CalculateDistance(projection.WorldToLocalPlatform(position1), projection.WorldToLocalPlatform(position2));

            return maxPixelWidth;
        }

        /// <summary>
        /// Rounds down to a tidy figure: 1,234 becomes 1,200, 456 becomes 450, 47 becomes 45, 3.7
        /// becomes 3 and 0.47 becomes 0.4; values under 0.1 are kept as they are.
        /// </summary>
        private static double GetMaximumDistanceNumber(double distance) {
            if (distance >= 1000) return Math.Floor(distance / 100) * 100;
            else if (distance >= 100) return Math.Floor(distance / 10) * 10;
            else if (distance >= 5) return Math.Floor(distance / 5) * 5;
            else if (distance >= 1) return Math.Floor(distance);
            else if (distance >= 0.1) return Math.Floor(distance * 10) / 10;
            else return distance;
        }
    }
}
