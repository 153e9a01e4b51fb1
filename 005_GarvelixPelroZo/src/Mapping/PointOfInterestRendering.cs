/*
 * Draws small pictograms for points of interest and returns the rectangle each one occupies. The
 * event entry point projects the position and picks a symbol height from the chart scale. It then
 * draws through a switch on the type and, when something was drawn and the item has a name, queues
 * a label anchored to that rectangle and adds a hit-test result. Types without a drawer return an
 * empty rectangle, which suppresses both the label and the hit-test.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Mapping
{
    internal static class PointOfInterestRendering
    {
        /// <summary>
        /// A four-point scratch buffer for the lighthouse body, with one per thread, created on
        /// first use and overwritten on every call. Nothing may keep it after DrawPolygon returns.
        /// </summary>
        [ThreadStatic]
        private static PointF[] lighthousePolygon;

        public static void RenderPointOfInterest(RenderEntityEventArgs e, PointOfInterest poi, ChartRenderer chartRenderer)
        {
            // A null symbol from the chart renderer means nothing is drawn and no label or
            // hit-test is added.
            var symbol = chartRenderer.CreateSymbolForEntity(poi);
            if (symbol == null)
                return;
            // The position is rounded to whole pixels, and this point becomes the origin passed to
            // the Point overload below.
            var clientBounds = e.Projection.WorldToLocalPlatform(poi.Position).Round();
            int fontHeight;
            // The base height is 4 mm at scale 250,000 and coarser, and 5 mm at finer scales; each
            // drawer scales it further.
            if (e.Projection.Scale >= 250000)
            {
                fontHeight = (int)ScaledRendering.MM(4);
            }
            else
            {
                fontHeight = (int)ScaledRendering.MM(5);
            }
            var actuallyOccupiedBounds = RenderPointOfInterest(e.Context, clientBounds, fontHeight, poi.Type, symbol);
            // Both the label and the hit-test need a drawn symbol and a non-empty name, so an
            // unnamed item is drawn but gets no hit-test result.
            if (!actuallyOccupiedBounds.IsEmpty && poi.Name.Length != 0)
            {
                var labelStyle = chartRenderer.GetEntityLabelStyle(poi, e.Projection.Scale, e.Printing);
                // An empty label style suppresses only the label, and the hit-test result is still
                // added.
                if (!labelStyle.IsEmpty)
                    e.LabelContext.AddLabel(new MapRequestedLabel(poi.Name, labelStyle, MapLabelAlignmentStrategy.CreatePoint(actuallyOccupiedBounds)));
                e.AddResult(EntityRenderResult.CreateHitTestRectangle(poi, actuallyOccupiedBounds));
            }
           
        }

        /// <summary>
        /// Converts a rectangle to an origin point. Race tracks are centred in the rectangle, while
        /// other types stand on the middle of its bottom edge, matching how each drawer builds its
        /// shape around the origin.
        /// </summary>
        public static Rectangle RenderPointOfInterest(DrawingContext context, Rectangle bounds, PoiType type, SkyDemonWaypointSymbol symbol)
        {
            if (type == PoiType.RaceTrack)
            {
                return RenderPointOfInterest(context, new Point(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2), bounds.Height, type, symbol);
            }
            else
            {
                return RenderPointOfInterest(context, new Point(bounds.X + bounds.Width / 2, bounds.Bottom), bounds.Height, type, symbol);
            }
        }

        /// <summary>
        /// Scales the height by type: 0.85 for lighthouse and monument, 0.75 for race track and
        /// stately home, and full height for castle. A height of 20 gives a lighthouse of 17 and a
        /// race track of 15.
        /// </summary>
        public static Rectangle RenderPointOfInterest(DrawingContext context, Point origin, int height, PoiType type, SkyDemonWaypointSymbol symbol)
        {
            switch (type)
            {
                case PoiType.Lighthouse:
                    return RenderLighthouse(context, origin, (int)(height * 0.85f), symbol);
                case PoiType.Castle:
                    return RenderCastle(context, origin, height, symbol);
                case PoiType.RaceTrack:
                    return RenderRaceTrack(context, origin, (int)(height * 0.75f), symbol);
                case PoiType.StatelyHome:
                    return RenderStatelyHome(context, origin, (int)(height * 0.75f), symbol);
                case PoiType.Monument:
                    return RenderMonument(context, origin, (int)(height * 0.85f), symbol);
                default:
                    return Rectangle.Empty;
            }
        }

        /// <summary>
        /// An oval centred on the origin, tilted 10°, whose length is the height and whose width is
        /// 0.6 × height. It is stroked, not filled, using the brush colour with an outline in the
        /// pen colour, and a null brush draws nothing.
        /// </summary>
        private static Rectangle RenderRaceTrack(DrawingContext context, Point origin, int height, SkyDemonWaypointSymbol symbol)
        {
            var brush = symbol.Brush;
            if (brush == null)
                return Rectangle.Empty;

            var straightWidth = (int)(height * 0.6f);

            using (var path = ((PointF)origin).CreateRoundedRectangle(10, height, straightWidth, straightWidth / 2))
            {
                var pen = context.ConfigureSharedPen(brush.Color, height * 0.15f);
                pen.OutlineColor = symbol.Pen.Color;
                context.DrawPath(path, null, pen);
            }

            // Height 15 gives an untilted 15 × 9 box centred on the origin, with a corner radius
            // of 4 under integer division.
            return new Rectangle(origin.X - height / 2, origin.Y - straightWidth / 2, height, straightWidth);
        }

        private static Rectangle RenderMonument(DrawingContext context, Point origin, int height, SkyDemonWaypointSymbol symbol)
        {
            // Width is 0.78 × height, and the bounds stand with their bottom centre on the origin.
            // The outline is a narrow shaft rising to a point at the top centre over a wider
            // stepped base, mirrored left to right.
            var width = (int)(height * 0.78);
            var bounds = new Rectangle(origin.X - width / 2, origin.Y - height, width, height);
            var poly = new PointF[]
            {
                new PointF(bounds.X, bounds.Bottom),
                new PointF(bounds.X + bounds.Width * 0.14f, bounds.Bottom - bounds.Height * 0.11f),
                new PointF(bounds.X + bounds.Width * 0.14f, bounds.Bottom - bounds.Height * 0.24f),
                new PointF(bounds.X + bounds.Width * 0.18f, bounds.Bottom - bounds.Height * 0.26f),
                new PointF(bounds.X + bounds.Width * 0.34f, bounds.Bottom - bounds.Height * 0.26f),
                new PointF(bounds.X + bounds.Width * 0.34f, bounds.Y + bounds.Height * 0.14f),
                new PointF(bounds.X + bounds.Width / 2, bounds.Y),
                new PointF(bounds.Right - bounds.Width * 0.34f, bounds.Y + bounds.Height * 0.14f),
                new PointF(bounds.Right - bounds.Width * 0.34f, bounds.Bottom - bounds.Height * 0.26f),
                new PointF(bounds.Right - bounds.Width * 0.18f, bounds.Bottom - bounds.Height * 0.26f),
                new PointF(bounds.Right - bounds.Width * 0.14f, bounds.Bottom - bounds.Height * 0.24f),
                new PointF(bounds.Right - bounds.Width * 0.14f, bounds.Bottom - bounds.Height * 0.11f),
                new PointF(bounds.Right, bounds.Bottom),
            };

            context.DrawPolygon(poly, symbol.Brush, symbol.Pen);
            return bounds;
        }

        private static Rectangle RenderStatelyHome(DrawingContext context, Point origin, int height, SkyDemonWaypointSymbol symbol)
        {
            // A square whose roof rises from 23% down to a peak at the top centre, drawn filled.
            // An unfilled door outline on the bottom edge follows, spanning between 34% in from
            // each side.
            var width = height;
            var bounds = new Rectangle(origin.X - width / 2, origin.Y - height, width, height);
            var poly = new PointF[]
            {
                new PointF(bounds.X, bounds.Y + bounds.Height * 0.23f),
                new PointF(bounds.X + bounds.Width * 0.2f, bounds.Y + bounds.Height * 0.23f),
                new PointF(bounds.X + bounds.Width / 2, bounds.Y),
                new PointF(bounds.Right - bounds.Width * 0.2f, bounds.Y + bounds.Height * 0.23f),
                new PointF(bounds.Right, bounds.Y + bounds.Height * 0.23f),
                new PointF(bounds.Right, bounds.Bottom),
                new PointF(bounds.X, bounds.Bottom),
            };

            context.DrawPolygon(poly, symbol.Brush, symbol.Pen);

            poly = new PointF[]
            {
                new PointF(bounds.Right - bounds.Width * 0.34f, bounds.Bottom),
                new PointF(bounds.Right - bounds.Width * 0.34f, bounds.Bottom - bounds.Height * 0.34f),
                new PointF(bounds.Right - bounds.Width * 0.46f, bounds.Bottom - bounds.Height * 0.4f),
                new PointF(bounds.X + bounds.Width * 0.46f, bounds.Bottom - bounds.Height * 0.4f),
                new PointF(bounds.X + bounds.Width * 0.34f, bounds.Bottom - bounds.Height * 0.34f),
                new PointF(bounds.X + bounds.Width * 0.34f, bounds.Bottom),
            };

            context.DrawPolygon(poly, null, symbol.Pen);
            
            return bounds;
        }

        private static Rectangle RenderCastle(DrawingContext context, Point origin, int height, SkyDemonWaypointSymbol symbol)
        {
            // Width is 0.66 × height. The outer outline has three raised blocks along the top,
            // separated by 14%-deep notches, and sides stepped in by 13% between 29% and 85% down;
            // it is drawn filled. An unfilled arched gate outline follows near the bottom.
            var width = (int)(height * 0.66f);
            var bounds = new Rectangle(origin.X - width / 2, origin.Y - height, width, height);
            var poly = new PointF[]
            {
                new PointF(bounds.X, bounds.Bottom),
                new PointF(bounds.X, bounds.Y + bounds.Height * 0.85f),
                new PointF(bounds.X + width * 0.13f, bounds.Y + height * 0.78f),
                new PointF(bounds.X + width * 0.13f, bounds.Y + height * 0.36f),
                new PointF(bounds.X, bounds.Y + bounds.Height * 0.29f),
                new PointF(bounds.X, bounds.Y),
                new PointF(bounds.X + bounds.Width * 0.26f, bounds.Y),
                new PointF(bounds.X + bounds.Width * 0.26f, bounds.Y + height * 0.14f),
                new PointF(bounds.X + width * 0.38f, bounds.Y + height * 0.14f),
                new PointF(bounds.X + width * 0.38f, bounds.Y),
                new PointF(bounds.X + width * 0.62f, bounds.Y),
                new PointF(bounds.X + width * 0.62f, bounds.Y + height * 0.14f),
                new PointF(bounds.X + width * 0.74f, bounds.Y + height * 0.14f),
                new PointF(bounds.X + width * 0.74f, bounds.Y),
                new PointF(bounds.Right, bounds.Y),
                new PointF(bounds.Right, bounds.Y + height * 0.29f),
                new PointF(bounds.Right - width * 0.13f, bounds.Y + height * 0.36f),
                new PointF(bounds.Right - width * 0.13f, bounds.Y + height * 0.78f),
                new PointF(bounds.Right, bounds.Y + bounds.Height * 0.85f),
                new PointF(bounds.Right, bounds.Bottom),
            };

            context.DrawPolygon(poly, symbol.Brush, symbol.Pen);
            
            poly = new PointF[]
            {
                new PointF(bounds.X + width * 0.36f, bounds.Y + height * 0.78f),
                new PointF(bounds.X + width * 0.36f, bounds.Y + height * 0.55f),
                new PointF(bounds.X + width * 0.4f, bounds.Y + height * 0.52f),
                new PointF(bounds.X + width * 0.5f, bounds.Y + height * 0.5f),
                new PointF(bounds.Right - width * 0.4f, bounds.Y + height * 0.52f),
                new PointF(bounds.Right - width * 0.36f, bounds.Y + height * 0.55f),
                new PointF(bounds.Right - width * 0.36f, bounds.Y + height * 0.78f),
            };

            context.DrawPolygon(poly, null, symbol.Pen);

            return bounds;
        }

        /// <summary>
        /// Angles of the five light rays in degrees, in 45° steps from -90 to 90, fanning across
        /// the tower top.
        /// </summary>
        private static readonly int[] lighthouseTickAngles = new[] { -90, -45, 0, 45, 90 };

        /// <summary>
        /// A trapezoid tower: its base is 0.5 × height wide on the origin, and its top is half as
        /// wide, centred one height above the origin. Height 17 gives a base of 8, a top of 4, and
        /// rays from 4 to 6.4 out from the top point.
        /// </summary>
        private static Rectangle RenderLighthouse(DrawingContext context, Point origin, int height, SkyDemonWaypointSymbol symbol)
        {
            Point point = new Point(origin.X, origin.Y - height);
            var width = (int)(height * 0.5f);
            if (lighthousePolygon == null)
                lighthousePolygon = new PointF[4];
            lighthousePolygon[0] = new PointF(origin.X - width / 2, origin.Y);
            lighthousePolygon[1] = PolygonUtilities.GetCirclePoint(point, width * 0.25f, -90);
            lighthousePolygon[2] = PolygonUtilities.GetCirclePoint(point, width * 0.25f, 90);
            lighthousePolygon[3] = new PointF(origin.X + width / 2, origin.Y);
            context.DrawPolygon(lighthousePolygon, symbol.Brush, symbol.Pen);

            // All five ray segments are collected in the shared path so they are stroked together
            // with a thin pen in the brush colour.
            var path = context.GetSharedPath();
            float shortTick = width * 0.5f;
            float longTick = width * 0.8f;
            foreach (var degrees in lighthouseTickAngles)
            {
                path.AddLineSegment(PolygonUtilities.GetCirclePoint(point, shortTick, degrees), PolygonUtilities.GetCirclePoint(point, longTick, degrees));
            }
            
            context.DrawPath(path, null, context.ConfigureSharedPen(symbol.Brush.Color, ScaledRendering.ThinPenSize));
            // The returned box covers the tower only; the side rays reach beyond it horizontally.
            return new Rectangle(origin.X - width / 2, origin.Y - height, width, height);
        }
    }
}
