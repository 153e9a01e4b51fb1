/*
 * Draws chart symbols and outlines for sporting-activity airspace: aerobatics, parachute drop
 * zones, paragliding or hang gliding, and winch launching. Each public Render method gets the
 * outline pen from ChartRenderer and sizes its symbol in pixels from millimetre bounds, the
 * waypoint scale and the projection's pixels per nautical mile. For circles, it turns the radius
 * into pixels by projecting a point that far away on bearing 90. The parachute, gliding and winch
 * methods call GetAirfieldAtPosition, which searches later in the render list for an aerodrome at
 * the same spot, and use its projected extent to move the symbol or to leave a gap in the circle.
 * Symbol shapes come from builders that list points as a fraction of a radius and an angle offset
 * around a centre, so one table both scales and rotates; the hang glider and glider builders
 * refill per-thread arrays instead of allocating.
 */
using Garvelix.Aviation;
using Garvelix.PelroZo.Drawing;
using Garvelix.Mapping;
using System;
using System.Drawing;

namespace Garvelix.PelroZo.Mapping
{
    static class SportingAreaRendering
    {

        /// <summary>
        /// Draws the aerobatics circle as two tapering swooshes, two curved line strips, a small
        /// arc and a filled plane at the circle edge, with no plain outline. The geometry must be a
        /// circle.
        /// </summary>
        public static void RenderAerobatics(RenderEntityEventArgs e, AirspaceEntity airspace, ChartRenderer renderer,
            AirspaceRenderFlags renderFlags, float thinPenSize)
        {
            // A direct cast, so a non-circle geometry throws InvalidCastException here before
            // anything is drawn.
            var circle = (CircleGeometry)airspace.Geometry;

            var origin = e.Projection.WorldToLocalPlatform(circle.Centre);
            // Pixel radius is the projected distance from the centre to a point circle.Radius away
            // on bearing 90, so it follows the projection at the circle's own location.
            var radius = PolygonUtilities.CalculateDistance(origin, e.Projection.WorldToLocalPlatform(GreatCircle.CalculatePosition(circle.Centre, 90, circle.Radius)));

            var pen = renderer.CreateAirspaceOutlinePen(airspace, thinPenSize, renderFlags);
            // With no pen the method returns before drawing and before the hit-test result at the
            // end is added, so the entity then has no tap area.
            if (pen == null)
                return;
            // Replaces the outline thickness with a value from CommonRenderer.GetPercentage,
            // passing the projection scale, the bounds 100000 and 250000, a 1.25 mm thickness and
            // the pen's own thickness. Every stroke and swoosh below uses this value.
            pen.Thickness = CommonRenderer.GetPercentage((float)e.Projection.Scale, 100000, 250000, ScaledRendering.MM(1.25f), pen.Thickness);

            var brush = e.Context.ConfigureSharedBrush(pen.Color);

            // First swoosh: centred on 0.98 of the radius, from angle 180 across 160 degrees,
            // thinning from the pen thickness down to 0.1 mm. It is filled with the brush and has
            // no outline.
            var polyPoints = CreateSwooshPolygon(origin, radius * 0.98f, 180, 160,
                                                 pen.Thickness, ScaledRendering.MMPrecise(0.1f));
            e.Context.DrawPolygon(polyPoints, brush, null);

            // Second swoosh runs from angle 70 to 110 on the full radius and widens from 0.1 mm to
            // the pen thickness, the opposite taper to the first.
            polyPoints = CreateSwooshPolygon(origin, radius, 70, 40,
                                             ScaledRendering.MMPrecise(0.1f), pen.Thickness);
            e.Context.DrawPolygon(polyPoints, brush, null);

            // A dashed or dotted outline pen would break up the small strokes, so it is swapped
            // for a shared pen built only from the colour and thickness, with no dash style
            // passed.
            if (pen.DashStyle != PelroZoDashStyle.Solid)
                pen = e.Context.ConfigureSharedPen(pen.Color, pen.Thickness);

            // The small arc is centred 0.75 of the radius out at angle 132, has 0.15 of the radius
            // as its radius, and starts at 180 degrees with a 210-degree sweep.
            var center = PolygonUtilities.GetCirclePoint(origin, radius * 0.75f, 132);
            var arcRadius = radius * 0.15f;
            e.Context.DrawArcOfCircle(center, arcRadius, null, pen, 180, 210);

            // Strip 1 starts at 0.98r near angle 180, where the first swoosh begins, and curls
            // inward to 0.72r at 120.5. Strip 2 ends at 1.00r at angle 110, where the second
            // swoosh ends. Both are stroked with DrawLines and are not filled.
            e.Context.DrawLines(pen, CreateAerobaticsPolygon1(origin, radius, 0));
            e.Context.DrawLines(pen, CreateAerobaticsPolygon2(origin, radius, 0));

            // The plane is anchored on the circle edge at angle 70, the start of the second
            // swoosh.
            center = PolygonUtilities.GetCirclePoint(origin, radius, 70);

            // The plane size is capped at 11 mm and also at 0.6 of the pixel radius. For example,
            // a 50 px radius gives min(30, MM(11)), so small circles get a proportionally small
            // plane.
            var planeWidth = Math.Min(radius * 0.6f, ScaledRendering.MM(11));
            var heading = -35f;

            // Shifts the anchor half a plane width along the -35 degree heading so the plane sits
            // beside the edge point rather than centred on it.
            center = PolygonUtilities.GetCirclePoint(center, planeWidth * 0.5f, heading);
            // The half width is passed as the symbol radius. Alpha is forced to 255, so the plane
            // is opaque even if the pen colour is translucent.
            DrawAerobaticPlaneSymbol(e.Context, center, planeWidth / 2, heading, ColorUtility.FromArgb(255, pen.Color));

            // Reserves a planeWidth square around the plane so labels are kept off it.
            e.LabelContext.AddAvoidRectangle(Rectangle.Round(new RectangleF(center.X - planeWidth / 2, center.Y - planeWidth / 2, planeWidth, planeWidth)));

            // perform hit test rendering at minimum zoom to force tooltip rendering
            if (e.Projection.Scale >= 25000)
                e.AddResult(EntityRenderResult.CreateHitTestAreaGeometry(e.Entity, circle));
        }

        /// <summary>
        /// Fills the plane outline built by CreateAerobaticPlanePolygon and then strokes two short
        /// lines, one on each side. All sizes are fractions of radius and are rotated by angle.
        /// </summary>
        public static void DrawAerobaticPlaneSymbol(DrawingContext context, PointF middle, float radius, float angle, Color color)
        {
            var polygonPoints = CreateAerobaticPlanePolygon(middle, radius, angle);

            var brush = context.ConfigureSharedBrush(color);
            context.DrawPolygon(polygonPoints, brush, null);

            var pen = context.ConfigureSharedPen(color, radius * 0.1f);
            // Each side line joins two points at different fractions of the radius and angles
            // (-92.2 to -126.7 and +93.5 to +131.6). The pen width is 0.1 of the radius, so the
            // strokes scale with the symbol.
            context.DrawLine(pen, PolygonUtilities.GetCirclePoint(middle, radius * 0.72f, angle - 92.2),
                                  PolygonUtilities.GetCirclePoint(middle, radius * 0.91f, angle - 126.7));

            context.DrawLine(pen, PolygonUtilities.GetCirclePoint(middle, radius * 0.67f, angle + 93.5),
                                  PolygonUtilities.GetCirclePoint(middle, radius * 0.88f, angle + 131.6));
        }

        /// <summary>
        /// Builds 41 points that are mirror images about the heading: entry k and entry 40-k share
        /// a radius fraction and have opposite angle offsets, and the middle point sits at 180. Any
        /// edit must keep the pairs matched or the plane becomes lopsided.
        /// </summary>
        static PointF[] CreateAerobaticPlanePolygon(PointF middle, float radius, float angle)
        {
            return new PointF[]
                       {
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.87f, angle + 0.8),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.78f, angle + 3.0),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.76f, angle + 5.5),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.73f, angle + 8.6),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.68f, angle + 10.9),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.61f, angle + 12.9),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.47f, angle + 17.2),
                           PolygonUtilities.GetCirclePoint(middle, radius * 1.06f, angle + 71),
                           PolygonUtilities.GetCirclePoint(middle, radius * 1.01f, angle + 75.6),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.96f, angle + 78.1),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.90f, angle + 81.0),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.82f, angle + 83.5),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.11f, angle + 116.6),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.66f, angle + 176.8),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.78f, angle + 158.0),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.81f, angle + 156.2),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.86f, angle + 155.5),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.90f, angle + 155.3),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.94f, angle + 156.0),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.89f, angle + 177.7),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.9f, angle + 180),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.89f, angle + -177.7),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.94f, angle + -156.0),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.90f, angle + -155.3),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.86f, angle + -155.5),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.81f, angle + -156.2),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.78f, angle + -158),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.66f, angle + -176.8),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.11f, angle + -116.6),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.82f, angle + -83.5),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.9f, angle + -81),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.96f, angle + -78.1),
                           PolygonUtilities.GetCirclePoint(middle, radius * 1.01f, angle + -75.6),
                           PolygonUtilities.GetCirclePoint(middle, radius * 1.06f, angle + -71),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.47f, angle + -17.2),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.61f, angle + -12.9),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.68f, angle + -10.9),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.73f, angle + -8.6),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.76f, angle + -5.5),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.78f, angle + -3.0),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.87f, angle + -0.8),
                       };
        }

        /// <summary>
        /// Returns a new 16-point array for an open curve that hugs the rim at 0.97 to 0.98 of the
        /// radius from about 180 down to 140 degrees, then pulls in to 0.72 at 120.5. Callers pass
        /// angle 0.
        /// </summary>
        static PointF[] CreateAerobaticsPolygon1(PointF middle, float radius, float angle)
        {
            return new PointF[]
                       {
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.98f, angle + 179.9),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.97f, angle + 174.4),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.97f, angle + 169.1),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.97f, angle + 164),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.97f, angle + 159.4),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.97f, angle + 153.8),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.97f, angle + 149.3),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.97f, angle + 145.5),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.97f, angle + 140.8),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.96f, angle + 137.2),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.94f, angle + 133.6),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.91f, angle + 129.1),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.85f, angle + 125.7),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.81f, angle + 123.5),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.77f, angle + 121.6),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.72f, angle + 120.5),
                       };
        }

        /// <summary>
        /// Returns a new 10-point array that climbs from 0.86 to 1.00 of the radius while the angle
        /// falls from 139.5 to 110, ending on the circle edge.
        /// </summary>
        static PointF[] CreateAerobaticsPolygon2(PointF middle, float radius, float angle)
        {
            return new PointF[]
                       {
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.86f, angle + 139.5),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.875f, angle + 138.0),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.895f, angle + 135.1),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.92f, angle + 131.3),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.94f, angle + 127.2),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.96f, angle + 122.7),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.97f, angle + 118.6),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.98f, angle + 114.2),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.99f, angle + 112.4),
                           PolygonUtilities.GetCirclePoint(middle, radius * 1.00f, angle + 110.0),
                       };
        }

        /// <summary>
        /// Draws a parachute for a drop zone. A circle gets an outline arc with a gap where the
        /// symbol stands; any other geometry gets its full outline with the symbol at the topmost
        /// vertex.
        /// </summary>
        public static void RenderParachuteDropzone(RenderEntityEventArgs e, AirspaceEntity airspace, ChartRenderer renderer,
            AirspaceRenderFlags renderFlags, float thinPenSize, float waypointScale)
        {

            // The hit-test area is added before the pen check, so the zone stays tappable even
            // when no outline pen is produced.
            if (e.Projection.Scale >= 25000)
                e.AddResult(EntityRenderResult.CreateHitTestAreaGeometry(e.Entity, airspace.Geometry));

            var pen = renderer.CreateAirspaceOutlinePen(airspace, thinPenSize, renderFlags);
            if (pen == null)
                return;

            // Alpha 230 makes the filled symbol slightly translucent. Its width is at least 4 mm
            // times the waypoint scale, or one nautical mile in pixels if larger, and at most 9
            // mm.
            var colour = ColorUtility.FromArgb(230, pen.Color);
            
            // If our width is smaller than 4mm lets make it so
            var width = Math.Max(ScaledRendering.MM(4) * waypointScale, (float)e.Projection.RoughPixelsPerNauticalMile);
            // But if it's too big that's also no good.
            width = Math.Min(width, ScaledRendering.MM(9.0f));

            // if we have a circle, we can draw an arc using perimeter visualisation
            if (airspace.Geometry is CircleGeometry circle)
            {
                
                // Passing false disables the perimeter search, so the result is either the
                // aerodrome symbol under the centre or None, which carries the circle centre and
                // size 0.
                var metrics = GetAirfieldAtPosition(e, circle.Centre, waypointScale, false);
                // Pixel radius of the drop zone circle, measured the same way as in
                // RenderAerobatics.
                var border = PolygonUtilities.CalculateDistance(e.Projection.WorldToLocalPlatform(circle.Centre),
                    e.Projection.WorldToLocalPlatform(GreatCircle.CalculatePosition(circle.Centre, 90, circle.Radius)));
                // So that the arc looks good we don't allow more than 60% of the circle to be covered by the symbol
                width = Math.Min(width, border * 0.6f);

                // Point on the aerodrome symbol's edge at angle 0. With FindType None the size is
                // 0, so this is the circle centre itself.
                var airfieldOrigin = PolygonUtilities.GetCirclePoint(metrics.Origin,
                    metrics.Size / 2, 0);
                // From here metrics.Size is the drop zone's diameter and no longer the aerodrome
                // size. The arc below is still centred on metrics.Origin, which is the aerodrome
                // point when a symbol was found.
                metrics.Size = border * 2; // make this circle the radius of the circle we're rendering
                // Point on the drop zone circle at angle 0, the same direction used for
                // airfieldOrigin, so the two can be compared on Y.
                var circlePoint = PolygonUtilities.GetCirclePoint(metrics.Origin,
                    metrics.Size / 2, 0);

                // 1.66 times the width is the full symbol height that DrawParachuteSymbol uses for
                // its bounding rectangle.
                var meanWidth = width * 1.66f;
                // We need 60% of a radius between our airfield origin and the y of this parachude drops tip, so calculate that
                var tipOut = meanWidth * 0.6f;
                // This is the symbol's anchor, where the rigging lines meet; DrawParachuteSymbol
                // extends the canopy toward smaller Y. Taking the smaller Y keeps the anchor no
                // more than tipOut past the circle point.
                var parachuteTop = new PointF(airfieldOrigin.X, Math.Min(airfieldOrigin.Y, circlePoint.Y + tipOut));
                
                DrawParachuteSymbol(e.Context, parachuteTop, width, colour, 0);

                // This is the symbol's own bounding rectangle. Inflating by -20% shrinks every
                // side by 20% of that side's length, so a 30 x 49.8 box becomes 18 x 29.88 around
                // the same centre.
                var avoid = new RectangleF(parachuteTop.X - width / 2, parachuteTop.Y - meanWidth, width, meanWidth);
                // And shrink it to keep labels away
                avoid.Inflate(-avoid.Width * 0.2f, -avoid.Height * 0.2f);
                e.LabelContext.AddAvoidRectangle(Rectangle.Round(avoid));

                // How close are we to the edge?
                var drawWidth = width;
                // When the anchor was clamped to circlePoint.Y + tipOut this is 0. It is positive
                // only when airfieldOrigin.Y lies above that limit.
                var punchHeight = circlePoint.Y + tipOut - parachuteTop.Y;
                // The farther the anchor sits from the clamp limit, the narrower the gap. With
                // tipOut 30 and punchHeight 12, the gap width is multiplied by 1 - 12/30 = 0.6.
                if (punchHeight > 0 && punchHeight < tipOut)
                    drawWidth *= 1 - (punchHeight / tipOut);
                // A fixed 2 mm of clearance is always added, so even a fully scaled-down gap stays
                // open.
                drawWidth += ScaledRendering.MM(2);
    
                // convert this area into a sweep angle
                // width is the distance to sweep around the circle which has total circumference pi * D
                // 360 degrees is a full circle
                var sweepAngle = (drawWidth / ((float)Math.PI * metrics.Size)) * 360;
                
                // The gap angle is the gap width over the circumference (pi times the diameter)
                // times 360: 40 px on a 400 px diameter gives about 11.5 degrees. Gaps under 1
                // degree or over 90 degrees leave the circle undrawn, though the symbol is already
                // drawn.
                if (sweepAngle < 1 || sweepAngle > 90)
                    return;
                // Starting at half the gap and sweeping 360 minus the gap leaves the missing
                // section centred on angle 0.
                e.Context.DrawArcOfCircle(metrics.Origin, metrics.Size / 2, null,
                    pen, sweepAngle / 2, 360 - sweepAngle);
                
                return;
            }

            // draw the airspace itself
            var localPoints = MapDrawingUtilities.DrawTwoDimensionalGeometry(e.Context, e.RenderingEnvironment, e.Projection,
                airspace.Geometry, null, pen);

            // Seeds the search with float.MaxValue so any vertex replaces it. The strict
            // comparison keeps the first vertex when several share the smallest Y. With no points
            // the symbol is drawn at the seed position.
            var topMost = new PointF(float.MaxValue, float.MaxValue);
            foreach (var point in localPoints)
            {
                if (point.Y < topMost.Y)
                    topMost = point;
            }

            DrawParachuteSymbol(e.Context, topMost, width, colour, 0);
        }

        /// <summary>
        /// Fills a canopy path and draws three rigging lines to origin, which is the bottom point
        /// of a box that is width wide and 1.66 times the width tall, centred on origin.X.
        /// </summary>
        public static void DrawParachuteSymbol(DrawingContext context, PointF origin, float width, Color color, float angle)
        {
            // A parachute has a top width of 33%, side height 33% then finishes with two elbows 33% of height
            // Which although not on spec looks more parachute like in the rendered icon

            var rectangle = new RectangleF(origin.X - width / 2, origin.Y - width * 1.66f, width, width * 1.66f);
            
            // left and right inner sides are approx 40% down
            var innerLeft = new PointF(rectangle.X, rectangle.Y + rectangle.Height * 0.4f);
            // The canopy's inner scallops meet at this point, 30% down the box, above the side
            // points at 40%.
            var centre = new PointF(origin.X, rectangle.Y + rectangle.Height * 0.3f);
            var innerRight = new PointF(rectangle.Right, rectangle.Y + rectangle.Height * 0.4f);
            
            // The path comes from the context's shared path and is filled straight away. Arc then
            // two Beziers make one outline, so their order must stay arc, right side, centre, left
            // side.
            var path = context.GetSharedPath();
            // The dome's ellipse is as wide as the box and 1.33 times the width tall, from the top
            // of the box.
            var topRect = new RectangleF(rectangle.X, rectangle.Y,
                                         rectangle.Width, rectangle.Width * 1.33f);
            // A 180-degree arc from 180 ends on the ellipse's horizontal axis, 0.665 times the
            // width below the top. This matches within 0.001 times the width the 0.4 x 1.66 =
            // 0.664 height of innerLeft and innerRight, so the Beziers continue from the arc's
            // ends.
            path.AddArc(topRect, 180, 180);

            // inner shapes
            path.AddBezier(innerRight, 
                PolygonUtilities.GetCirclePoint(centre, width * 0.4f, 90), 
                PolygonUtilities.GetCirclePoint(centre, width * 0.2f, 60), 
                centre);

            // Mirrors the right-hand Bezier: its control points use -60 and -90 degrees instead of
            // 60 and 90, at the same distances of 0.2 and 0.4 of the width.
            path.AddBezier(centre, 
                PolygonUtilities.GetCirclePoint(centre, width * 0.2f, -60), 
                PolygonUtilities.GetCirclePoint(centre, width * 0.4f, -90), 
                innerLeft);
            
            context.DrawPath(path, context.ConfigureSharedBrush(color), null);

            // Thin lines at the global thin pen size, independent of the symbol width.
            var pen = context.ConfigureSharedPen(color, (float)ScaledRendering.ThinPenSize);

            // Each line ends 0.05 of the width above its canopy point. The side lines are pulled
            // in by half the pen thickness so their strokes stay within the canopy's width.
            context.DrawLine(pen, origin, new PointF(innerLeft.X + pen.Thickness / 2, innerLeft.Y - width * 0.05f));
            context.DrawLine(pen, origin, new PointF(centre.X, centre.Y - width * 0.05f));
            context.DrawLine(pen, origin, new PointF(innerRight.X - pen.Thickness / 2, innerRight.Y - width * 0.05f));
        }

        /// <summary>
        /// Places a paraglider or hang glider symbol at the site's centre, or below a coincident
        /// aerodrome. It then draws the site as a full circle, a circle with a gap, or a polygon
        /// outline, and draws no outline for small circles.
        /// </summary>
        public static void RenderParaGlidingOrHangGliding(RenderEntityEventArgs e, AirspaceEntity airspace, ChartRenderer renderer,
            AirspaceRenderFlags renderFlags, float thinPenSize, float waypointScale)
        {

            // Adds the tap area before anything else, so it survives the null-pen return below.
            if (e.Projection.Scale >= 25000)
                e.AddResult(EntityRenderResult.CreateHitTestAreaGeometry(e.Entity, airspace.Geometry));
            
            // Width runs from 3 mm times the waypoint scale, or one nautical mile in pixels if
            // larger, up to a cap of 6 mm.
            var width = Math.Max(ScaledRendering.MM(3) * waypointScale, (float)e.Projection.RoughPixelsPerNauticalMile);
            // But if it's too big that's also no good.
            width = Math.Min(width, ScaledRendering.MM(6.0f));

            // A null result selects the polygon branches below.
            var circle = airspace.Geometry as CircleGeometry;

            // Direct cast: geometry that is not a MultiplePointsGeometry throws here.
            var polygon = MapDrawingUtilities.ProjectPositions(e.RenderingEnvironment, e.Projection, (MultiplePointsGeometry)airspace.Geometry);
            // Circles use their projected centre; other shapes use the centroid of their projected
            // vertices.
            var middle = circle != null ? e.Projection.WorldToLocalPlatform(circle.Centre) : PolygonUtilities.ComputeCentroid(polygon);
            // For non-circles the radius is 0, which only matters in the clamp on symbolPoint.Y
            // below.
            var radius = circle != null
                ? PolygonUtilities.CalculateDistance(middle, e.Projection.WorldToLocalPlatform(GreatCircle.CalculatePosition(circle.Centre, 90, circle.Radius)))
                : 0;

            // The local centre is converted back to a world position because GetAirfieldAtPosition
            // takes a world position. Perimeter matching is allowed here.
            var metrics = GetAirfieldAtPosition(e, e.Projection.LocalToWorldPlatform(middle), waypointScale, true);

            // Try to draw symbol above airfield
            var symbolPoint = middle;
            // With an aerodrome found, X stays on the site centre and only Y moves. The symbol is
            // pushed past half the aerodrome size, plus its own width, plus 1 mm. Example:
            // Origin.Y 200, Size 24, width 20, MM(1) = 4 gives 236.
            if (metrics.FindType == AirfieldFindType.Perimeter || metrics.FindType == AirfieldFindType.Symbol)
            {
                symbolPoint.Y = metrics.Origin.Y + metrics.Size / 2 + width + ScaledRendering.MM(1f);
                // It is also never closer than half the circle radius to the aerodrome origin:
                // with radius 100 the 236 above becomes 250.
                symbolPoint.Y = Math.Max(symbolPoint.Y, metrics.Origin.Y + radius / 2f);
            }
            else
                e.LabelContext.AddAvoidRectangle(Rectangle.Round(new RectangleF(symbolPoint.X - width, symbolPoint.Y - width, width * 2, width * 2)));

            // A null pen ends the method after the hit-test area was added, so neither the symbol
            // nor the outline is drawn.
            var pen = renderer.CreateAirspaceOutlinePen(airspace, thinPenSize, renderFlags);
            if (pen == null)
                return;

            var colour = ColorUtility.FromArgb(230, pen.Color);

            // Both symbols take width as their radius, so their drawn extent is roughly twice the
            // width.
            if (airspace.IsHangGliding())
                DrawHangGliderSymbol(e.Context, symbolPoint, width, colour);
            else
                DrawParaGliderSymbol(e.Context, symbolPoint, width, colour);

            
            // If we're a circle, render using the Perimeter style
            if (circle != null)
            {
                // Circles smaller than twice the symbol width get no outline at all, because the
                // else branch only handles non-circles.
                if (radius >= width * 2)
                {
                    // Despite its name, this is the Y of the circle's bottom edge, the centre Y
                    // plus the pixel radius.
                    var bottomOfSymbol = middle.Y + radius;
                    // A gap is cut only when the symbol falls within one width of that edge. With
                    // centre Y 200 and radius 100 this is Y from 280 up to, but not including,
                    // 320.
                    if (symbolPoint.Y >= bottomOfSymbol - width && symbolPoint.Y < bottomOfSymbol + width)
                    {
                        // Gap angle: (2 x width + 2 mm) over the circumference 2 pi r, times 360.
                        // Width 20, MM(2) = 8 and r = 100 gives 48 / 628.3 x 360, about 27.5
                        // degrees; outside 1 to 90 degrees no outline is drawn.
                        var sweepAngle = ((width * 2 + ScaledRendering.MM(2)) / ((float)Math.PI * 2 * radius)) * 360;
                        if (sweepAngle < 1 || sweepAngle > 90)
                            return;
                        // Starting at 180 plus half the gap leaves the missing section centred on
                        // 180 degrees in DrawArcOfCircle's angles.
                        e.Context.DrawArcOfCircle(middle, radius, null,
                            pen, 180 + sweepAngle / 2, 360 - sweepAngle);
                    }
                    else
                    {
                        // A symbol away from the rim leaves the circle complete.
                        e.Context.DrawEllipse(new RectangleF(middle.X - radius, middle.Y - radius, radius * 2, radius * 2), null, pen);
                    }

                    return;
                }
            }
            // Otherwise, just display the envelope of the airspace
            else
                MapDrawingUtilities.DrawTwoDimensionalGeometry(e.Context, e.RenderingEnvironment, e.Projection, airspace.Geometry, null, pen);

        }

        /// <summary>
        /// Fills two polygons and a dot, all scaled by radius around middle, with the shared brush
        /// and no outline.
        /// </summary>
        public static void DrawParaGliderSymbol(DrawingContext context, PointF middle, float radius, Color color)
        {
            var brush = context.ConfigureSharedBrush(color);

            var polygon = CreateParaGliderPolygon1(middle, radius, 0);
            context.DrawPolygon(polygon, brush, null);

            polygon = CreateParaGliderPolygon2(middle, radius, 0);
            context.DrawPolygon(polygon, brush, null);

            // The dot's box is point_radius wide, so its diameter is 0.2 of the radius, centred
            // 0.13 of the radius out at 131.3 degrees.
            var point = PolygonUtilities.GetCirclePoint(middle, radius * 0.13f, 131.3);
            var point_radius = radius * 0.2f;
            context.DrawEllipse(new RectangleF(point.X - point_radius / 2, point.Y - point_radius / 2, point_radius, point_radius), brush, null);
        }

        /// <summary>
        /// Returns a new 46-point array with each point given as a fraction of radius and an angle
        /// offset from middle. Points reach 1.04 of the radius, so the shape slightly overhangs
        /// radius.
        /// </summary>
        static PointF[] CreateParaGliderPolygon1(PointF middle, float radius, float angle)
        {
            return new PointF[]
                       {
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.98f, angle - 51.3),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.98f, angle - 39.9),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.98f, angle - 30.5),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.97f, angle - 22),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.96f, angle - 14.4),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.96f, angle - 7.3),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.95f, angle + 1.6),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.95f, angle + 10.8),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.96f, angle + 20.2),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.97f, angle + 30.2),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.99f, angle + 39.7),
                           PolygonUtilities.GetCirclePoint(middle, radius * 1.00f, angle + 47.6),
                           PolygonUtilities.GetCirclePoint(middle, radius * 1.01f, angle + 56.6),
                           PolygonUtilities.GetCirclePoint(middle, radius * 1.03f, angle + 65),
                           PolygonUtilities.GetCirclePoint(middle, radius * 1.04f, angle + 72.3),
                           PolygonUtilities.GetCirclePoint(middle, radius * 1.02f, angle + 74.5),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.97f, angle + 73.7),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.88f, angle + 65.9),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.76f, angle + 53.9),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.69f, angle + 45.3),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.49f, angle + 86.0),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.45f, angle + 83.4),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.67f, angle + 42.2),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.55f, angle + 27.0),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.46f, angle + 8.3),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.40f, angle + -8.0),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.36f, angle + -22.9),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.34f, angle + -41.6),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.35f, angle + -64.1),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.42f, angle + -88.0),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.31f, angle + -137.6),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.36f, angle + -135.3),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.45f, angle + -94.0),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.53f, angle + -101.6),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.59f, angle + -105.4),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.67f, angle + -107.5),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.75f, angle + -107.3),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.81f, angle + -105.8),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.88f, angle + -102.6),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.93f, angle + -99.2),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.97f, angle + -93.9),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.99f, angle + -88.2),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.99f, angle + -81.8),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.99f, angle + -74.5),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.99f, angle + -66.6),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.99f, angle + -58.9),
                       };
        }

        /// <summary>
        /// Second part of the paraglider, a new 29-point array whose last point closes back near
        /// the first. It reaches 1.13 of the radius around 143 to 147 degrees.
        /// </summary>
        static PointF[] CreateParaGliderPolygon2(PointF middle, float radius, float angle)
        {
            return new PointF[]
                       {
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.28f, angle + 148.6),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.29f, angle + 140.6),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.45f, angle + 119.9),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.39f, angle + 87.4),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.44f, angle + 83.7),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.49f, angle + 88.3),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.57f, angle + 119.9),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.56f, angle + 125.8),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.45f, angle + 138.4),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.61f, angle + 142.6),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.72f, angle + 126.3),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.78f, angle + 124.7),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.85f, angle + 126.5),
                           PolygonUtilities.GetCirclePoint(middle, radius * 1.13f, angle + 142.8),
                           PolygonUtilities.GetCirclePoint(middle, radius * 1.13f, angle + 146.6),
                           PolygonUtilities.GetCirclePoint(middle, radius * 1.03f, angle + 148.4),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.83f, angle + 139.1),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.77f, angle + 156.0),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.76f, angle + 158.9),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.73f, angle + 162.2),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.67f, angle + 164.3),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.44f, angle + 168.5),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.54f, angle + -178.5),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.56f, angle + -172.5),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.42f, angle + -138.9),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.37f, angle + -135.0),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.32f, angle + -140.9),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.42f, angle + -173.7),
                           PolygonUtilities.GetCirclePoint(middle, radius * 0.28f, angle + 158.0),
                       };
        }

        /// <summary>
        /// Fills one hang glider polygon and adds a small filled dot, both scaled by radius.
        /// </summary>
        public static void DrawHangGliderSymbol(DrawingContext context, PointF middle, float radius, Color color)
        {
            var brush = context.ConfigureSharedBrush(color);
            
            // Single polygon
            var poly = CreateHangGliderPolygon(middle, radius, 0);
            context.DrawPolygon(poly, brush, null);

            // As a final touch, draw the mass indicator below the centroid
            var point = PolygonUtilities.GetCirclePoint(middle, radius * 0.23f, 94.8);
            // Used as the box width, so the dot's diameter is 0.15 of the radius, centred 0.23 of
            // the radius out at 94.8 degrees.
            var point_radius = radius * 0.15f;
            context.DrawEllipse(new RectangleF(point.X - point_radius / 2, point.Y - point_radius / 2, point_radius, point_radius), brush, null);
        }

        /// <summary>
        /// Per-thread reusable point buffer. ThreadStatic gives each thread its own copy, and a
        /// field initializer would run only for the first thread, so it starts null and is created
        /// on first use.
        /// </summary>
        [ThreadStatic]
        static PointF[] hanggliderPolygon;

        /// <summary>
        /// Fills and returns the shared buffer rather than a new array. The result is only valid
        /// until the next call on the same thread, so callers must use it immediately, as
        /// DrawHangGliderSymbol does.
        /// </summary>
        static PointF[] CreateHangGliderPolygon(PointF middle, float radius, float angle)
        {

            // The buffer holds exactly 30 points; each is assigned below.
            if (hanggliderPolygon == null)
                hanggliderPolygon = new PointF[30];
            var result = hanggliderPolygon;

            // Exactly 30 assignments fill indices 0 to 29. Adding a point without enlarging the
            // array throws IndexOutOfRangeException, and removing one leaves a stale point from an
            // earlier call in the polygon.
            int i = 0;
            result[i++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.51f), angle + -5.3);
            result[i++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.66f), angle + 41.5);
            result[i++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.98f), angle + 61.3);
            result[i++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.98f), angle + 63.7);
            result[i++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.15f), angle + -14.6);
            result[i++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.13f), angle + 173.0);
            result[i++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.16f), angle + 130.4);
            result[i++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.22f), angle + 126.2);
            result[i++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.40f), angle + 131.5);
            result[i++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.59f), angle + 117.7);
            result[i++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.61f), angle + 125.8);
            result[i++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.44f), angle + 144.3);
            result[i++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.34f), angle + 146.0);
            result[i++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.46f), angle + -147.3);
            result[i++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.89f), angle + -141.0);
            result[i++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.92f), angle + -137.2);
            result[i++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.89f), angle + -132.8);
            result[i++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.28f), angle + -130.9);
            result[i++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.16f), angle + -153.4);
            result[i++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.17f), angle + -45.7);
            result[i++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.51f), angle + -88.9);
            result[i++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.57f), angle + -81.7);
            result[i++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.65f), angle + -78.3);
            result[i++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.75f), angle + -77.1);
            result[i++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.86f), angle + -77.8);
            result[i++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.89f), angle + -71.8);
            result[i++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.95f), angle + -67.4);
            result[i++] = PolygonUtilities.GetCirclePoint(middle, (radius * 1.02f), angle + -65.0);
            result[i++] = PolygonUtilities.GetCirclePoint(middle, (radius * 1.08f), angle + -64.1);
            result[i++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.68f), angle + -42.2);
            return result;
        }

        /// <summary>
        /// Draws a winch cable as a Bezier from the site centre, or from a coincident aerodrome, to
        /// a glider symbol placed below it, and registers a rectangle around both for tapping.
        /// </summary>
        public static void RenderWinchLaunching(RenderEntityEventArgs e, AirspaceEntity airspace, ChartRenderer renderer,
            AirspaceRenderFlags renderFlags, float thinPenSize, float waypointScale, DataManager dataManager)
        {
            // Unlike the parachute and gliding methods, the null-pen return comes before the
            // hit-test area, so no tap area is added in that case.
            var pen = renderer.CreateAirspaceOutlinePen(airspace, thinPenSize, renderFlags);
            if (pen == null)
                return;

            // Width is at least 3 mm times the waypoint scale, or one nautical mile in pixels if
            // larger, capped at 10 mm.
            var colour = ColorUtility.FromArgb(230, pen.Color);

            var width = Math.Max(ScaledRendering.MM(3) * waypointScale, (float)e.Projection.RoughPixelsPerNauticalMile);
            // But if it's too big that's also no good.
            width = Math.Min(width, ScaledRendering.MM(10.0f));

            // Direct cast: only circle geometry is accepted.
            var circle = (CircleGeometry)airspace.Geometry;

            var centre = e.Projection.WorldToLocalPlatform(circle.Centre);

            // The glider sits 0.7 of the width further along Y than the cable's start.
            var middleWithOffset = new PointF(centre.X, centre.Y + width * 0.7f);

            var metrics = GetAirfieldAtPosition(e, circle.Centre, waypointScale, true);
            // With an aerodrome found, the cable starts at its origin (symbol point or perimeter
            // centroid).
            if (metrics.FindType != AirfieldFindType.None)
            {
                centre = metrics.Origin;
                middleWithOffset.X = centre.X;
                // The glider stays at least 0.7 of the width past the aerodrome's lowest point.
                // Centre Y 200 and width 30 give 221; a lowest point of 240 moves it to 261.
                middleWithOffset.Y = Math.Max(middleWithOffset.Y, metrics.LowestPoint.Y + width * 0.7f);
            }

            // A width-sized square centred on the glider is kept free of labels.
            e.LabelContext.AddAvoidRectangle(Rectangle.Round(
                new RectangleF(middleWithOffset.X - width / 2, middleWithOffset.Y - width / 2, width * 1, width * 1)));

            // Both control points lie one width toward +X, so the cable bows to that side on its
            // way to the glider.
            e.Context.DrawBezier(centre, new PointF(centre.X + width, centre.Y - width * 0.4f), new PointF(middleWithOffset.X + width, middleWithOffset.Y + width * 0.0f), middleWithOffset, pen);

            DrawGliderSymbol(e.Context, middleWithOffset, width, colour);

            // Tell the system that there is something to tap on. Add a Rectangle covering line and glider
            if (e.Projection.Scale >= 25000)
            {
                // The tap rectangle is twice the width wide around the cable start and runs from
                // that start to one width past the glider.
                var avoide = new RectangleF(centre.X - width, centre.Y,
                    width * 2, middleWithOffset.Y - centre.Y + width);
                // Extends the top up to AirfieldPoint.Y minus AirfieldSize. With no aerodrome that
                // point is the start itself with size 0, so the overlap is 0. With an aerodrome
                // symbol of size 24 the rectangle grows 24 px upward.
                var overlap = avoide.Y - (metrics.AirfieldPoint.Y - metrics.AirfieldSize);
                if (overlap > 0)
                {
                    avoide.Y -= overlap;
                    avoide.Height += overlap;
                }
                e.AddResult(EntityRenderResult.CreateHitTestRectangle(e.Entity, avoide));
            }
        }

        /// <summary>
        /// The shape is scaled to 1.25 times radius and rotated by 45 degrees before filling.
        /// </summary>
        public static void DrawGliderSymbol(DrawingContext context, PointF point, float radius, Color color)
        {
            var polyPoints = CreateGliderPolygon(point, radius * 1.25f, 45);
            var brush = context.ConfigureSharedBrush(color);
            context.DrawPolygon(polyPoints, brush, null);
        }

        /// <summary>
        /// Per-thread reusable buffer for the glider outline, created lazily for the same reason as
        /// hanggliderPolygon.
        /// </summary>
        [ThreadStatic]
        static PointF[] gliderPolygon;

        /// <summary>
        /// Fills and returns the shared 28-point buffer, so its contents are replaced on the next
        /// call on the same thread. Index k and index 27-k have the same radius fraction and
        /// opposite angle offsets, so the glider is symmetric about angle.
        /// </summary>
        static PointF[] CreateGliderPolygon(PointF middle, float radius, float angle)
        {

            if (gliderPolygon == null)
                gliderPolygon = new PointF[28];
            var result = gliderPolygon;
            result[0] = PolygonUtilities.GetCirclePoint(middle, radius * 0.33f, angle + 0.6);
            result[1] = PolygonUtilities.GetCirclePoint(middle, radius * 0.25f, angle + 4.2);
            result[2] = PolygonUtilities.GetCirclePoint(middle, radius * 0.29f, angle + 32.9);
            result[3] = PolygonUtilities.GetCirclePoint(middle, radius * 0.28f, angle + 35.1);
            result[4] = PolygonUtilities.GetCirclePoint(middle, radius * 0.21f, angle + 6.0);

            result[5] = PolygonUtilities.GetCirclePoint(middle, radius * 0.05f, angle + 59.7);
            result[6] = PolygonUtilities.GetCirclePoint(middle, radius * 0.16f, angle + 82.2);
            result[7] = PolygonUtilities.GetCirclePoint(middle, radius * 0.52f, angle + 88.0);
            result[8] = PolygonUtilities.GetCirclePoint(middle, radius * 0.77f, angle + 88.1);
            result[9] = PolygonUtilities.GetCirclePoint(middle, radius * 0.78f, angle + 91.4);
            result[10] = PolygonUtilities.GetCirclePoint(middle, radius * 0.53f, angle + 96.7);

            result[11] = PolygonUtilities.GetCirclePoint(middle, radius * 0.11f, angle + 145.3);
            result[12] = PolygonUtilities.GetCirclePoint(middle, radius * 0.16f, angle + 163.2);
            result[13] = PolygonUtilities.GetCirclePoint(middle, radius * 0.24f, angle + 179.1);
            result[14] = PolygonUtilities.GetCirclePoint(middle, radius * 0.24f, angle + -179.1);
            result[15] = PolygonUtilities.GetCirclePoint(middle, radius * 0.16f, angle + -163.2);
            result[16] = PolygonUtilities.GetCirclePoint(middle, radius * 0.11f, angle + -145.3);

            result[17] = PolygonUtilities.GetCirclePoint(middle, radius * 0.53f, angle + -96.7);
            result[18] = PolygonUtilities.GetCirclePoint(middle, radius * 0.78f, angle + -91.4);
            result[19] = PolygonUtilities.GetCirclePoint(middle, radius * 0.77f, angle + -88.1);
            result[20] = PolygonUtilities.GetCirclePoint(middle, radius * 0.52f, angle + -88.0);
            result[21] = PolygonUtilities.GetCirclePoint(middle, radius * 0.16f, angle + -82.2);
            result[22] = PolygonUtilities.GetCirclePoint(middle, radius * 0.05f, angle + -59.7);

            result[23] = PolygonUtilities.GetCirclePoint(middle, radius * 0.21f, angle + -6.0);
            result[24] = PolygonUtilities.GetCirclePoint(middle, radius * 0.28f, angle + -35.1);
            result[25] = PolygonUtilities.GetCirclePoint(middle, radius * 0.29f, angle + -32.9);
            result[26] = PolygonUtilities.GetCirclePoint(middle, radius * 0.25f, angle + -4.2);
            result[27] = PolygonUtilities.GetCirclePoint(middle, radius * 0.33f, angle + -0.6);
            return result;
        }

        /// <summary>
        /// Outcome of GetAirfieldAtPosition: no aerodrome, an aerodrome matched by a main perimeter
        /// containing the position, or an aerodrome whose symbol covers the position.
        /// </summary>
        enum AirfieldFindType
        {
            None,
            Perimeter,
            Symbol
        }

        /// <summary>
        /// Pixel placement of a matched aerodrome. Origin and Size describe the area to avoid,
        /// LowestPoint has the largest Y of that area, and AirfieldPoint and AirfieldSize keep the
        /// aerodrome's own symbol point and size.
        /// </summary>
        struct AirfieldDrawingMetrics
        {
            public AirfieldFindType FindType;
            public PointF Origin;
            public PointF LowestPoint;
            public float Size;
            
            public PointF AirfieldPoint;
            public float AirfieldSize;

            /// <summary>
            /// The symbol-only fields default to the origin and size, so they differ only when the
            /// perimeter case overrides them with an object initializer.
            /// </summary>
            public AirfieldDrawingMetrics(AirfieldFindType findType, PointF origin, PointF lowestPoint, float size)
            {
                FindType = findType;
                Origin = origin;
                LowestPoint = lowestPoint;
                Size = size;
        
                AirfieldPoint = origin;
                AirfieldSize = size;
            }
        }
        
        
        /// <summary>
        /// Returns the first Aerodrome after the current entity in the render list that lies at the
        /// position, or None with the position's local point and size 0. Only aerodromes later in
        /// the list are considered.
        /// </summary>
        static AirfieldDrawingMetrics GetAirfieldAtPosition(RenderEntityEventArgs e, EarthPosition position, float waypointScale, bool allowShiftingOrigin)
        {
            var positionLocal = e.Projection.WorldToLocalPlatform(position);
            // The scan starts after EntityIndex, so aerodromes already rendered earlier in the
            // list are never matched.
            for (int j = e.EntityIndex + 1; j < e.RenderList.Count; j++)
            {
                var ae2 = e.RenderList[j] as Aerodrome;
                if (ae2 == null) continue;

                // A cheap filter: aerodromes more than 0.1 degrees away in latitude or in
                // longitude are skipped before any projection work.
                if (Math.Abs(ae2.Position.LatitudeInDegrees - position.LatitudeInDegrees) > 0.1)
                    continue;
                if (Math.Abs(ae2.Position.LongitudeInDegrees - position.LongitudeInDegrees) > 0.1)
                    continue;
                
                var local = e.Projection.WorldToLocalPlatform(ae2.Position);
                // Symbol size in pixels for this scale, multiplied by the same waypoint scale the
                // callers apply to their own symbols.
                var size = AirfieldSymbolRendering.GetAirfieldSizePixels(ae2, e.Projection.Scale) * waypointScale;

                // find perimeters where possible
                var perimiter = e.Projection.Scale <= 250000 && allowShiftingOrigin ? FindPerimeter(ae2) : null;
                // Perimeters are used only at scales up to 250000 and when the caller allows
                // shifting the origin; otherwise the symbol test below applies.
                if (perimiter != null)
                {
                    
                    // Perimeter containment is tested on world geometry, so it does not depend on
                    // the symbol's pixel size.
                    if (perimiter.Geometry.ContainsPosition(position))
                    {
                        var points = MapDrawingUtilities.ProjectPositions(e.RenderingEnvironment, e.Projection, perimiter.Geometry);

                        var middle = PolygonUtilities.ComputeCentroid(points);
                        var maxRadius = 0f;
                        var lowestPoint = new PointF(middle.X, float.MinValue);
                        // The size is the diameter of a circle around the centroid that reaches
                        // the farthest vertex, and LowestPoint takes the largest vertex Y at the
                        // centroid's X.
                        foreach (var point in points)
                        {
                            var distance = PolygonUtilities.CalculateDistance(middle, point);
                            maxRadius = Math.Max(maxRadius, distance);
                            if (point.Y > lowestPoint.Y)
                                lowestPoint.Y = point.Y;
                        }

                        var diameter = maxRadius * 2;

                        return new AirfieldDrawingMetrics(AirfieldFindType.Perimeter, middle, lowestPoint,
                            diameter) {
                            AirfieldPoint = local,
                            AirfieldSize = size
                        };
                    }

                    // An aerodrome with a perimeter that does not contain the position is skipped,
                    // even if its symbol would cover the position.
                    continue;
                }

                // Otherwise use the symbol
                if (PolygonUtilities.CalculateDistance(positionLocal, local) <= (size / 2))
                    return new AirfieldDrawingMetrics(AirfieldFindType.Symbol, local, new PointF(local.X, local.Y + (size / 2)), size);
            }

            // The size of 0 makes the callers' placement arithmetic reduce to the position itself.
            return new AirfieldDrawingMetrics(AirfieldFindType.None, positionLocal, positionLocal, 0);
        }

        /// <summary>
        /// Returns the first mapped entity of the aerodrome that is a main-perimeter
        /// AirfieldDetail2D, or null if none exists.
        /// </summary>
        static AirfieldDetail2D FindPerimeter(Aerodrome airfield)
        {
            foreach (var airfieldEntity in airfield.MappedEntities)
            {
                if (airfieldEntity is AirfieldDetail2D ad2 &&
                    ad2.Type == AirfieldDetail2DType.MainPerimeter)
                {
                    return ad2;
                }
            }

            return null;
        }

        /// <summary>
        /// Builds a closed band along an arc whose thickness changes linearly from start to finish.
        /// Points are placed about every millimetre of arc length, with at least three steps.
        /// </summary>
        static PointF[] CreateSwooshPolygon(PointF middle, float radius, float startAngle, float sweepAngle, float startThickness, float finishThickness)
        {
            // Require at least three points, one every mm
            int steps = Math.Max((int)((2 * (float)Math.PI * radius * (sweepAngle / 360f)) / ScaledRendering.MM(1f)), 3);

            // two points per step
            PointF[] points = new PointF[steps * 2];

            // Each step writes one outer point from the front and one inner point from the back,
            // so the array runs along the outer edge and returns along the inner edge as one
            // outline.
            for (int i = 0; i < steps; ++i)
            {
                // Steps of at least 3 keep steps - 1 above zero; the proportion runs from exactly
                // 0 to 1.
                var proportion = (float)i / (steps - 1);
                var angle = startAngle + (proportion * sweepAngle);
                // Linear taper: from 6 to 0.4 at proportion 0.5 gives 6 + (0.4 - 6) x 0.5 = 3.2.
                var width = startThickness + (finishThickness - startThickness) * proportion;

                points[i] = PolygonUtilities.GetCirclePoint(middle, radius + width / 2, angle);

                points[points.Length - 1 - i] = PolygonUtilities.GetCirclePoint(middle, radius - width / 2, angle);
            }

            return points;
        }

    }

}
