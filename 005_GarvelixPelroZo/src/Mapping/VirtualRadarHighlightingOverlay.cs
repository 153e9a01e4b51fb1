/*
 * Shows the same timed, dashed highlight as MapHighlightingOverlay, but on the virtual radar view.
 * It can also scroll that view horizontally so that the highlight can be seen. Requested
 * geometries are matched against the radar's airspace results to get radar-space polygons, which
 * are buffered with Clipper and then stroked with the pens and opacity from
 * MapHighlightingOverlay. A 100 ms timer only requests redraws. DrawForeground ends the animation
 * once the duration has passed. Geometries that match no radar result produce no polygons, so they
 * are neither drawn nor used when deciding where to scroll.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Garvelix.PelroZo.Drawing;
using Garvelix.Aviation;
using Garvelix.Mapping;
using ClipperLib;

namespace Garvelix.PelroZo.Mapping
{
    class VirtualRadarHighlightingOverlay : VirtualRadarOverlay
    {
        private MapHighlightingService service;
        private TimeSpan duration;
        private IndependentTimer animationTimer;
        private DateTime animationStartTime;
        private IEnumerable<Geometry> geometries;
        private bool bufferPolygons;


        public VirtualRadarHighlightingOverlay(MapHighlightingService service, TimeSpan duration)
        {
            this.service = service;
            this.duration = duration;

            animationTimer = new IndependentTimer(TimeSpan.FromMilliseconds(100));
            // Each tick only asks for a repaint; the animation state is worked out afresh in
            // DrawForeground.
            animationTimer.Tick += (sender, e) => SetNeedsDisplay();

            this.service.HighlightRequested += OnHighlightRequested;
        }

        public override void Dispose()
        {
            service.HighlightRequested -= OnHighlightRequested;
            animationTimer.Dispose();
        }

        private void OnHighlightRequested(object sender, HighlightRequestedEventArgs e)
        {
            if (e.HighlightGeometries != null)
            {
                this.geometries = e.HighlightGeometries;
                this.bufferPolygons = e.BufferPolygons;
                animationStartTime = DateTime.UtcNow;
                // Restarting the timer makes a new request replace the previous highlight and
                // reset its animation clock.
                animationTimer.Stop();
                animationTimer.Start();

                SetNeedsDisplay();

                // Scrolling happens only when the request asks for it, after the repaint has
                // already been requested.
                if (e.ZoomAndScrollMap)
                    EnsureAtLeastOneGeometryShowing(geometries);
            }
        }

        /// <summary>
        /// This will animate the display so that the polygons(s) are either...
        /// 1. Horizontally centred
        /// 2. Left where they are if any of them already overlaps the visible area
        /// 3. Otherwise centred on the first polygon outside the visible area
        /// </summary>
        private void EnsureAtLeastOneGeometryShowing(IEnumerable<Geometry> geometries)
        {
            // RectangleF.Empty marks "no bounds yet"; the first polygon's bounds replace it and
            // later ones are unioned in.
            var box = RectangleF.Empty;
            foreach (var geometry in geometries)
            {
                foreach (var polygon in GetPolygonsFromGeometry(geometry))
                {
                    var bounds = PolygonUtilities.GetPolygonBounds(polygon);
                    box = box == RectangleF.Empty ? bounds : RectangleF.Union(box, bounds);
                }
            }

            // First, we want to check if we can centre the box on screen:
            if (box != RectangleF.Empty && box.Width <= VirtualRadar.HorizontalPixels)
            {
                // Offset that puts the box centre in the middle of the screen: a box at X 800 and
                // 200 wide on a 600-pixel view gives 800 + 100 - 300 = 600. It is used only if it
                // lies between 0 and GetMaxXOffset.
                var currentOffset = box.X + (box.Width / 2) - (VirtualRadar.HorizontalPixels / 2);
                if (currentOffset >= 0 && currentOffset <= VirtualRadar.GetMaxXOffset())
                {
                    VirtualRadar.AnimateTo(currentOffset, 1000);
                    return;
                }
            }

            // Check if the polygons are overlapping the bounds - if so, do nothing:
            var offsetBounds = new Rectangle(VirtualRadar.Bounds.X + (int)VirtualRadar.XOffset, VirtualRadar.Bounds.Y, (int)VirtualRadar.HorizontalPixels, VirtualRadar.Bounds.Height);
            // Only horizontal overlap with the visible window counts; this window is the radar
            // bounds shifted by XOffset and HorizontalPixels wide. If any polygon touches it, the
            // view is left where it is.
            foreach (var geometry in geometries)
            {
                foreach (var polygon in GetPolygonsFromGeometry(geometry))
                {
                    var bounds = PolygonUtilities.GetPolygonBounds(polygon);
                    if (bounds.Right >= offsetBounds.Left && bounds.Left <= offsetBounds.Right)
                        return;
                }
            }

            // If not, centre the first polygon lying outside the visible bounds
            foreach (var geometry in geometries)
            {
                foreach (var polygon in GetPolygonsFromGeometry(geometry))
                {
                    var bounds = PolygonUtilities.GetPolygonBounds(polygon);
                    // Centres on the first polygon outside the window; unlike the first case, this
                    // offset is not checked against 0 or GetMaxXOffset.
                    if (!(bounds.Right >= offsetBounds.Left && bounds.Left <= offsetBounds.Right))
                    {
                        var currentOffset = bounds.X + (bounds.Width / 2) - (VirtualRadar.HorizontalPixels / 2);

                        VirtualRadar.AnimateTo(currentOffset, 1000);
                        return;
                    }
                }
            }
        }

        internal protected override void DrawForeground(DrawingContext context, FontCache fonts, RectangleF clippingRectangle, bool printing)
        {
            if (geometries == null)
                return;

            var elapsedTime = DateTime.UtcNow - animationStartTime;
            var animationPercentage = elapsedTime.TotalMilliseconds / duration.TotalMilliseconds;
            if (animationPercentage >= 1)
            {
                animationTimer.Stop();
                geometries = null;
                return;
            }

            // Polygons are rebuilt and buffered again on every repaint, so they follow any change
            // in the radar results.
            var polygons = GetPolygonsFromGeometries(geometries);

            // Create the two pens to draw the animated line:
            SkyDemonPen backgroundPen, foregroundPen;
            // Passing 99 as pixels per nautical mile makes the line width 1 mm unless 1 mm is
            // wider than 99 pixels.
            MapHighlightingOverlay.CreateHighlightingPens(99, MapHighlightingOverlay.CalculateOpacity(animationPercentage), DateTime.UtcNow - animationStartTime, out backgroundPen, out foregroundPen);

            // ...and stamp it on all required polygons
            foreach (var polygon in polygons)
            {
                context.DrawPolygon(polygon, (SkyDemonBrush)null, backgroundPen);
                context.DrawPolygon(polygon, (SkyDemonBrush)null, foregroundPen);
            }
        }

        /// <summary>
        /// Converts every polygon from every geometry to Clipper integer points and buffers them
        /// all in one call. The distance is POLYGONBUFFERDISTANCE millimetres, or zero when
        /// buffering is off, before converting back to float points for drawing.
        /// </summary>
        private List<PointF[]> GetPolygonsFromGeometries(IEnumerable<Geometry> geometries)
        {
            var intPolys = new List<List<IntPoint>>();
            foreach (var geometry in geometries)
            {
                foreach (var polygon in GetPolygonsFromGeometry(geometry))
                {
                    var intPoints = ClipperBridge.PointsToIntPoints(polygon);
                    intPolys.Add(intPoints);
                }
            }

            intPolys = ClipperBridge.BufferPolygons(intPolys, bufferPolygons ? ScaledRendering.MM(MapHighlightingOverlay.POLYGONBUFFERDISTANCE) : 0);

            var polys = new List<PointF[]>();
            foreach (var intpoly in intPolys)
            {
                var polygon = ClipperBridge.IntPointsToPoints(intpoly);
                polys.Add(polygon);
            }

            return polys;
        }

        /// <summary>
        /// Lazily yields one radar-space polygon per radar result whose airspace geometry equals
        /// the requested geometry under ==. It yields nothing while the radar or its results are
        /// null. Each caller's loop scans the results again.
        /// </summary>
        private IEnumerable<PointF[]> GetPolygonsFromGeometry(Geometry geometry)
        {
            if (VirtualRadar != null && VirtualRadar.Results != null)
            {
                foreach (var result in VirtualRadar.Results.GeometryEntityResults)
                {
                    if (result.Airspace.Geometry == geometry)
                        yield return VirtualRadarAirspaceLayer.GetPassedAirspaceGeometry(VirtualRadar, result);
                }
            }

        }

    }

}
