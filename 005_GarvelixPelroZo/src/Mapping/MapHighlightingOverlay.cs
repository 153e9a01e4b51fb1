/*
 * Draws a short-lived, animated outline around geometries sent through MapHighlightingService. A
 * request stores the geometries and restarts a 100 ms timer whose ticks only invalidate the
 * overlay; Draw then measures how far through the duration the animation is and clears everything
 * once it ends. While it runs, area geometries are buffered with Clipper, polylines are widened
 * into outline polygons, and positions get a circle with a cross. Each shape is stroked twice,
 * first with a solid background pen and then with a thinner dashed foreground pen. The dashes
 * march and the opacity fades over time. VirtualRadarHighlightingOverlay reuses the static pen and
 * opacity helpers.
 */
using System;
using System.Drawing;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using ClipperLib;
using System.Collections.Generic;
using System.Diagnostics;

namespace Garvelix.PelroZo.Mapping
{
    class MapHighlightingOverlay : MapOverlay
    {
        private MapHighlightingService service;
        private TimeSpan duration;
        private IndependentTimer animationTimer;
        private DateTime animationStartTime;
        private IEnumerable<Geometry> geometries;

        /// <summary>
        /// Buffer distance in millimetres, converted to pixels through ScaledRendering.MM;
        /// VirtualRadarHighlightingOverlay uses it as well.
        /// </summary>
        public static readonly float POLYGONBUFFERDISTANCE = 1.2f;

        private bool bufferPolygons;



        public MapHighlightingOverlay(MapHighlightingService service, TimeSpan duration)
        {
            this.service = service;
            this.duration = duration;
            this.Layer = 25;

            // Ticks exist only to force redraws so the dash offset and fade move on; Draw stops
            // the timer itself once the duration has passed.
            animationTimer = new IndependentTimer(TimeSpan.FromMilliseconds(100));
            animationTimer.Tick += (sender, e) => Invalidate();

            this.service.HighlightRequested += OnHighlightRequested;
        }

        public override void Dispose()
        {
            // Unsubscribing stops the service from calling back into an overlay whose timer has
            // already been disposed.
            service.HighlightRequested -= OnHighlightRequested;
            animationTimer.Dispose();
        }

        private void OnHighlightRequested(object sender, HighlightRequestedEventArgs e)
        {
            // Requests without geometries are ignored, so any highlight already running carries on
            // unchanged.
            if (e.HighlightGeometries != null)
            {
                this.geometries = e.HighlightGeometries;
                this.bufferPolygons = e.BufferPolygons;
                animationStartTime = DateTime.UtcNow;
                // Stopping before starting restarts the timer, so a new request replaces the
                // previous highlight and its animation starts again from now.
                animationTimer.Stop();
                animationTimer.Start();

                Invalidate();
            }
        }

        public static void CreateHighlightingPens(
            float pixelsPerNauticalMile, 
            int opacity, 
            TimeSpan elapsedTime, 
            out SkyDemonPen backgroundPen,
            out SkyDemonPen foregroundPen)
        {
            // Width is the smaller of one nautical mile in pixels and 1 mm, so zoomed far out the
            // line thins; at 0.5 pixels per mile it is 0.5 pixels wide.
            float lineWidth = Math.Min(pixelsPerNauticalMile, ScaledRendering.MM(1));
            // The offset grows by 2 per second, which makes the dashes appear to crawl along the
            // outline; after 1.5 s it is 3.
            float dashOffset = (float)elapsedTime.TotalSeconds * 2;

            var backColour = ColorUtility.FromArgb(opacity, SkyDemonColorTable.NotamCoordinateHighlightBackgroundColor);
            var foreColour = ColorUtility.FromArgb(opacity, SkyDemonColorTable.NotamCoordinateHighlightForegroundColor);

            backgroundPen = new SkyDemonPen(backColour, lineWidth) { DashStyle = SkyDemonDashStyle.Solid };
            // The foreground pen is 60% of the background width and dashed, so the background
            // colour shows through the gaps and at both edges.
            foregroundPen = new SkyDemonPen(foreColour, lineWidth * 0.6f) { DashStyle = SkyDemonDashStyle.Dash3_3, DashOffset = dashOffset };
        }

        /// <summary>
        /// Opacity stays at 255 for the first 75% of the animation, then falls linearly towards 0;
        /// at 0.875 the remapped value is 0.5, giving (int)127.5 = 127.
        /// </summary>
        public static int CalculateOpacity(double animationPercentage)
        {
            var opacity = 255;
            if (animationPercentage > 0.75)
            {
                animationPercentage = (animationPercentage - 0.75) * 4;
                opacity = (int)(255* (1 - animationPercentage));
            }
            return opacity;
        }

        protected internal override void Draw(OverlayRenderEventArgs e, DrawingContext context, FontCache mapFonts, bool printing)
        {
            if (geometries == null)
                return;

            var elapsedTime = DateTime.UtcNow - animationStartTime;
            // Fraction of the configured duration already elapsed, e.g. 1500 ms of a 3000 ms
            // duration gives 0.5.
            var animationPercentage = elapsedTime.TotalMilliseconds / duration.TotalMilliseconds;
            if (animationPercentage >= 1)
            {
                // Once the duration is reached, the timer stops and the geometries are dropped, so
                // this frame and every later one draw nothing until the next request.
                animationTimer.Stop();
                geometries = null;
                return;
            }

            // Collate the geometries into a list of area geometries ready for buffering
            var areaGeometries = new List<AreaGeometry>();
            // Only area geometries are collected here; polylines and positions are handled in the
            // second pass below, and other geometry types are not drawn.
            foreach (var geometry in geometries)
                if (geometry is AreaGeometry areaGeometry)
                    areaGeometries.Add(areaGeometry);

            // Buffer the area geometries; positions and polylines are handled separately below.
            if (areaGeometries.Count > 0)
            {
                // Buffers by POLYGONBUFFERDISTANCE millimetres, or by zero when buffering was
                // turned off, using the current projection with rounded joins; the buffered
                // results replace the originals.
                var bufferedGeometries = ClipperBridge.BufferGeometries(areaGeometries, bufferPolygons ? ScaledRendering.MM(MapHighlightingOverlay.POLYGONBUFFERDISTANCE) : 0, e.Projection, JoinType.jtRound, false);
                areaGeometries = new List<AreaGeometry>(bufferedGeometries);
            }

            // Create the two pens to draw the animated line:
            SkyDemonPen backgroundPen, foregroundPen;
            // Elapsed time is read again here, so the dash offset can be a little later than the
            // time used for the opacity.
            CreateHighlightingPens(
                (float)e.Projection.RoughPixelsPerNauticalMile,
                CalculateOpacity(animationPercentage),
                DateTime.UtcNow - animationStartTime, 
                out backgroundPen, 
                out foregroundPen);

            // Draw the area geometries first
            foreach (var areaGeometry in areaGeometries)
            {
                // Background is drawn before foreground on each shape so the dashed line sits on
                // top.
                MapDrawingUtilities.DrawTwoDimensionalGeometry(context, null, e.Projection, areaGeometry, null, backgroundPen);
                MapDrawingUtilities.DrawTwoDimensionalGeometry(context, null, e.Projection, areaGeometry, null, foregroundPen);
            }

            // Process the rest - positions drawn as ellipses, polylines are buffered
            foreach (var geometry in geometries)
                if (geometry is PolylineGeometry polylineGeometry)
                {
                    // Each polyline is projected to screen points and then buffered 2.5 mm each
                    // way with square open ends, turning it into outline polygons.
                    var projectedPositions = MapDrawingUtilities.ProjectPositions(e.RenderingEnvironment, e.Projection, polylineGeometry);

                    var bufferedPolylines = ClipperBridge.BufferPolyline(ClipperBridge.PointsToIntPoints(projectedPositions), ScaledRendering.MM(2.5f), JoinType.jtRound, EndType.etOpenSquare);
                    foreach (var bufferedPolyline in bufferedPolylines)
                    {
                        var projectedBufferedPositions = ClipperBridge.IntPointsToPoints(bufferedPolyline);

                        context.DrawPolygon(projectedBufferedPositions, (SkyDemonBrush)null, backgroundPen);
                        context.DrawPolygon(projectedBufferedPositions, (SkyDemonBrush)null, foregroundPen);
                    }
                }
                else if (geometry is PositionGeometry positionGeometry)
                {
                    // A position gets a 6 mm radius circle, plus a cross whose arms reach 0.4 of
                    // that radius, i.e. 2.4 mm.
                    var position = e.Projection.WorldToLocalPlatform(positionGeometry.Position);
                    var radius = ScaledRendering.MM(6);
                    var rect = new RectangleF(position.X - radius, position.Y - radius, radius * 2, radius * 2);

                    context.DrawEllipse(rect, null, backgroundPen);
                    context.DrawEllipse(rect, null, foregroundPen);

                    radius *= 0.4f;
                    // The cross pen takes only the foreground colour, so it is not dashed and
                    // fades with the rest of the highlight.
                    var crossPen = new SkyDemonPen(foregroundPen.Color);
                    context.DrawLine(crossPen, new PointF(position.X - radius, position.Y), new PointF(position.X + radius, position.Y));
                    context.DrawLine(crossPen, new PointF(position.X, position.Y - radius), new PointF(position.X, position.Y + radius));
                }
        }

    }
}
