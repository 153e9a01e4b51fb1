/*
 * Static drawing helpers shared by instruments: bevelled arrows, the compass rose's heading bug
 * and top marker, compass labels, a no-data cross, and text with a one-pixel halo. Each of the
 * four arrow methods only builds a four-point polygon in a fixed order and hands it to
 * DrawArrowCore, which relies on that order to pick the half to shade light. Helpers that take a
 * DrawingContext draw through it, and the others draw on a Graphics directly. The class has no
 * fields, so calls share no state.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Navigation.Instruments;

namespace Garvelix.PelroZo.Navigation.Instruments
{
    internal static class InstrumentDrawingUtilities
    {
        /// <summary>
        /// Returns a new bitmap that the caller owns, with an antialiased, black-filled circle of
        /// diameter size.Width drawn from the top-left corner.
        /// </summary>
        public static Bitmap CreateInstrumentBackgroundImage(Size size)
        {
            Bitmap bitmap = new Bitmap(size.Width, size.Height);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.SmoothingMode = SmoothingMode.AntiAlias;
                graphics.DrawEllipse(new RectangleF(0, 0, size.Width, size.Width), new PelroZoSolidBrush(ColorUtility.Black), null);
            }

            return bitmap;
        }

        public static void DrawUpArrow(Graphics context, RectangleF bounds)
        {
            // Point order is bottom-left, a notch at three quarters of the height, bottom-right,
            // then the tip. For bounds (0,0,10,20) the points are (0,20), (5,15), (10,20) and
            // (5,0).
            DrawArrowCore(context, new PointF[]
            {
                new PointF(bounds.X, bounds.Bottom),
                new PointF(bounds.X + (bounds.Width / 2), bounds.Y + (bounds.Height * 0.75f)),
                new PointF(bounds.Right, bounds.Bottom),
                new PointF(bounds.X + (bounds.Width / 2), bounds.Y)
            });
        }

        public static void DrawDownArrow(Graphics context, RectangleF bounds)
        {
            // This mirrors the up arrow: the notch sits a quarter of the height down from the top
            // and the tip is at the bottom centre.
            DrawArrowCore(context, new PointF[]
            {
                new PointF(bounds.X, bounds.Y),
                new PointF(bounds.X + (bounds.Width / 2), bounds.Y + (bounds.Height * 0.25f)),
                new PointF(bounds.Right, bounds.Y),
                new PointF(bounds.X + (bounds.Width / 2), bounds.Bottom)
            });
        }

        public static void DrawLeftArrow(Graphics context, RectangleF bounds)
        {
            DrawArrowCore(context, new PointF[]
            {
                new PointF(bounds.Right, bounds.Y),
                new PointF(bounds.X + (bounds.Width * 0.75f), bounds.Y + (bounds.Height / 2)),
                new PointF(bounds.Right, bounds.Bottom),
                new PointF(bounds.X, bounds.Y + (bounds.Height / 2))
            });
        }

        public static void DrawRightArrow(Graphics context, RectangleF bounds)
        {
            DrawArrowCore(context, new PointF[]
            {
                new PointF(bounds.X, bounds.Y),
                new PointF(bounds.X + (bounds.Width * 0.25f), bounds.Y + (bounds.Height / 2)),
                new PointF(bounds.X, bounds.Bottom),
                new PointF(bounds.Right, bounds.Y + (bounds.Height / 2))
            });
        }

        /// <summary>
        /// Expects polygon[0] to be a base corner, [1] the notch, [2] the other base corner and [3]
        /// the tip. The whole shape is filled dark, then triangle 0-1-3 is filled light, which
        /// gives the left half for up and down arrows and the upper half for left and right arrows.
        /// The outline is stroked last so that it sits over both fills.
        /// </summary>
        private static void DrawArrowCore(Graphics context, PointF[] polygon)
        {
            // Dark region on the 'inside'.
            PelroZoBrush brush = new PelroZoSolidBrush(PelroZoColorTable.ArrowDarkColor);
            context.DrawPolygon(polygon, brush, null);

            // Light region adjacent to top and left border;
            brush = new PelroZoSolidBrush(PelroZoColorTable.ArrowLightColor);
            context.DrawPolygon(new PointF[] { polygon[0], polygon[1], polygon[3] }, brush, null);

            // Border on top.
            var pen = new PelroZoPen(PelroZoColorTable.ArrowBorderColor);
            context.DrawPolygon(polygon, null, pen);
        }

        static InstrumentDrawingUtilities()
        {
        }

        public static string GetDegreesText(int degreesDisplay)
        {
            if (degreesDisplay == 0)
            {
                return "N";
            }
            else if (degreesDisplay == 90)
            {
                return "E";
            }
            else if (degreesDisplay == 180)
            {
                return "S";
            }
            else if (degreesDisplay == 270)
            {
                return "W";
            }
            else
            {
                // Any other value shows the first two digits of its three-digit padded form, i.e.
                // tens of degrees: 30 becomes "030" and then "03", and 245 becomes "24".
                return degreesDisplay.ToString("000").Substring(0, 2);
            }
        }

        /// <summary>
        /// Seven points, symmetric about bugPosition and inset from the rim by multiples of
        /// chunkSize. The ends are 3 chunks in at ±5, the points go out to 1.5 chunks at ±6 and
        /// back to 2 chunks at ±2.5, and the middle point is 3 chunks in at bugPosition. With a
        /// radius of 100 and chunkSize 4, the radii are 88, 94, 92 and 88.
        /// </summary>
        private static PointF[] GetCompassRoseBugPolygon(PointF origin, float radiusX, float radiusY, float chunkSize, float bugPosition)
        {
            return new PointF[]
            {
                PolygonUtilities.GetCirclePoint(origin, radiusX - (chunkSize * 3), radiusY - (chunkSize * 3), bugPosition - 5),
                PolygonUtilities.GetCirclePoint(origin, radiusX - (chunkSize * 1.5f), radiusY - (chunkSize * 1.5f), bugPosition - 6),
                PolygonUtilities.GetCirclePoint(origin, radiusX - (chunkSize * 2), radiusY - (chunkSize * 2), bugPosition - 2.5f),
                PolygonUtilities.GetCirclePoint(origin, radiusX - (chunkSize * 3), radiusY - (chunkSize * 3), bugPosition),
                PolygonUtilities.GetCirclePoint(origin, radiusX - (chunkSize * 2), radiusY - (chunkSize * 2), bugPosition + 2.5f),
                PolygonUtilities.GetCirclePoint(origin, radiusX - (chunkSize * 1.5f), radiusY - (chunkSize * 1.5f), bugPosition + 6),
                PolygonUtilities.GetCirclePoint(origin, radiusX - (chunkSize * 3), radiusY - (chunkSize * 3), bugPosition + 5),
            };
        }

        public static void DrawCompassRoseBug(DrawingContext context, PointF origin, float radiusX, float radiusY, float chunkSize, float bugPosition, float tickWidth)
        {
            var polygon = GetCompassRoseBugPolygon(origin, radiusX, radiusY, chunkSize, bugPosition);

            // A black stroke at 1.8 tick widths goes first, then magenta at 1.2 over it, which
            // leaves a black edge of 0.3 tick widths on each side. With tickWidth 2 the strokes
            // are 3.6 and 2.4.
            var pen = new PelroZoPen(ColorUtility.Black, tickWidth * 1.8f);
            context.DrawPolygon(polygon, null, pen);

            pen = new PelroZoPen(PelroZoColorTable.InstrumentMagentaLineColor, tickWidth * 1.2f);
            context.DrawPolygon(polygon, null, pen);
        }

        public static void DrawCompassRoseMarker(DrawingContext context, PointF origin, RectangleF bounds, float chunkSize)
        {
            // Two chunks wide and three tall, centred on origin.X at the top of bounds, with the
            // tip pointing down. For example, chunkSize 5 and origin.X 100 give x from 95 to 105
            // and a height of 15.
            var arrow = new RectangleF(origin.X - chunkSize, bounds.Y, chunkSize * 2, chunkSize * 3);
            DrawDownArrow(context.Graphics, arrow);
        }

        public static void DrawNoDataFlag(Graphics graphics, RectangleF bounds)
        {
            // The cross fills a centred square whose side is half the smaller dimension: bounds of
            // 200 by 100 give dim 50 and a square starting at (X+75, Y+25).
            float dim = Math.Min(bounds.Width, bounds.Height) / 2;
            RectangleF flagBounds = new RectangleF(bounds.X + (bounds.Width / 2) - (dim / 2), bounds.Y + (bounds.Height / 2) - (dim / 2), dim, dim);
            // Pen widths follow screen density: a red stroke of 0.025 inch lies under a white one
            // of 0.01 inch. At 96 DPI these round from 2.4 to 2 and from 0.96 to 1 pixel.
            using (Pen pen = new Pen(Color.Red, (int)Math.Round(ScaledRendering.DotsPerInch * 0.025)))
            {
                graphics.DrawLine(pen, flagBounds.X, flagBounds.Y, flagBounds.Right, flagBounds.Bottom);
                graphics.DrawLine(pen, flagBounds.Right, flagBounds.Y, flagBounds.X, flagBounds.Bottom);
            }

            using (Pen pen = new Pen(Color.White, (int)Math.Round(ScaledRendering.DotsPerInch * 0.01)))
            {
                graphics.DrawLine(pen, flagBounds.X, flagBounds.Y, flagBounds.Right, flagBounds.Bottom);
                graphics.DrawLine(pen, flagBounds.Right, flagBounds.Y, flagBounds.X, flagBounds.Bottom);
            }
        }

        public static void DrawGlowingText(Graphics graphics, string text, Font font, Rectangle bounds,
            TextFormattingInformation textFormat, Color color, Color shadowColor)
        {
            // bounds is a struct copy, so these offsets stay local. Tracing from (0,0), the
            // shadows land at (-1,0), (0,1), (-2,1) and (-1,2), and the text lands at (-1,1). The
            // shadow copies therefore sit one pixel above, right, left and below the final text,
            // which ends up one pixel left of and below the given bounds.
            bounds.Offset(-1, 0);
            IndependentText.DrawText(graphics, text, font, bounds, textFormat, shadowColor);
            bounds.Offset(1, 1);
            IndependentText.DrawText(graphics, text, font, bounds, textFormat, shadowColor);
            bounds.Offset(-2, 0);
            IndependentText.DrawText(graphics, text, font, bounds, textFormat, shadowColor);
            bounds.Offset(1, 1);
            IndependentText.DrawText(graphics, text, font, bounds, textFormat, shadowColor);
            bounds.Offset(0, -1);
            IndependentText.DrawText(graphics, text, font, bounds, textFormat, color);
        }
    }
}
