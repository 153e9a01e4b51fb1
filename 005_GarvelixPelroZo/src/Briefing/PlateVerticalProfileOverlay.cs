/*
 * Outlines a plate's vertical-profile box on the map, projected through the plate's
 * georeferencing. While the aircraft is lined up with the selected runway end, it also draws a
 * yellow line across the box at the aircraft's along-track position. SetVerticalProfile supplies
 * the georeferencing and runway end. Each update from the navigation position monitor re-evaluates
 * the lit state, which switches the outline from red to lime and triggers redraws. Dispose removes
 * the handler added in the constructor, so it must be called to detach the overlay.
 */
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Navigation;
using System;

namespace Garvelix.PelroZo.Briefing
{
    internal class PlateVerticalProfileOverlay : MapOverlay
    {
        Aviation.GeoReferencingInformation georef;
        Aviation.RunwayEnd runwayEnd;
        NavigationData navigationData;
        bool lit;

        public PlateVerticalProfileOverlay(NavigationData navigationData)
        {
            this.navigationData = navigationData;
            navigationData.GetPositionMonitor(0.1).ValueChanged += OnPositionChanged;
            this.Layer = 19;
        }

        public override void Dispose()
        {
            this.navigationData.GetPositionMonitor(0.1).ValueChanged -= OnPositionChanged;
            base.Dispose();
        }

        public void SetVerticalProfile(Aviation.GeoReferencingInformation georef, Aviation.RunwayEnd runwayEnd)
        {
            this.georef = georef;
            this.runwayEnd = runwayEnd;
            Invalidate();
            EvaluateLit();
        }

        public void ClearVerticalProfile()
        {
            // Invalidates only when something was set; with both fields null, Draw returns at
            // once.
            if (this.georef != null || this.runwayEnd != null)
            {
                this.georef = null;
                this.runwayEnd = null;
                Invalidate();
            }
        }

        protected internal override void Draw(OverlayRenderEventArgs e, DrawingContext context, FontCache mapFonts, bool printing)
        {
            if (this.georef == null || this.georef.VerticalProfile == null || this.runwayEnd == null)
            {
                return;
            }

            var po = this.georef.VerticalProfile;

            // The box corners are taken in document coordinates in the order origin, +width,
            // +width+height, +height, then projected, so points[0] to points[1] is the box's top
            // edge.
            var pb1 = this.georef.DocumentToWorld(po.PlateX, po.PlateY);
            var pb2 = this.georef.DocumentToWorld(po.PlateX + po.PlateWidth, po.PlateY);
            var pb3 = this.georef.DocumentToWorld(po.PlateX + po.PlateWidth, po.PlateY + po.PlateHeight);
            var pb4 = this.georef.DocumentToWorld(po.PlateX, po.PlateY + po.PlateHeight);
            var points = MapDrawingUtilities.ProjectPositions(e.Projection, new[] { pb1, pb2, pb3, pb4 });

            float penWidth = ScaledRendering.MM(1);
            var redPen = this.Lit ?
                new SkyDemonPen(ColorUtility.Lime, penWidth) { OutlineColor = ColorUtility.Green }
                : new SkyDemonPen(ColorUtility.Red, penWidth) { OutlineColor = ColorUtility.FromArgb(128, 0, 0) };

            context.DrawPolygon(points, null, redPen);

            if (this.Lit)
            {
                // The distance from the profile's reference position to the aircraft, times
                // po.Scale, is positive when the bearing from the runway end is within 90° of the
                // runway bearing minus 180, and negative otherwise.
                float nmOffset = (float)GreatCircle.CalculateDistance(po.Position, navigationData.Position);
                bool insideRunwayEnd = BearingUtilities.AreAnglesClose(runwayEnd.TrueBearing - 180, GreatCircle.CalculateHeading(runwayEnd.EndPosition, navigationData.Position), 90.0);
                float heightOffset = nmOffset * po.Scale * (insideRunwayEnd ? 1 : -1);

                var width = PolygonUtilities.CalculateDistance(points[0], points[1]);
                var height = PolygonUtilities.CalculateDistance(points[1], points[2]);
                var angle = PolygonUtilities.GetAngleBetween(points[0], points[1]);
                // The line starts StartX widths along the top edge, moves heightOffset widths
                // further the same way, then runs perpendicular for the box height. Example:
                // StartX 0.1, distance 4, Scale 0.05 give heightOffset 0.2, so the line sits at
                // 0.3 of the width.
                var sp1 = PolygonUtilities.GetCirclePoint(PolygonUtilities.GetCirclePoint(points[0], po.StartX * width, angle), heightOffset * width, angle);
                var sp2 = PolygonUtilities.GetCirclePoint(sp1, height, angle + 90);

                var aircraftPen = new SkyDemonPen(ColorUtility.Yellow, penWidth) { OutlineColor = ColorUtility.DarkBlue };
                context.DrawLine(aircraftPen, sp1, sp2);
            }
        }

        private void OnPositionChanged(object sender, EventArgs e)
        {
            EvaluateLit();
            // Redraws on every update while lit so the line follows the aircraft; the Lit setter
            // alone redraws only when the state changes.
            if (this.Lit)
            {
                Invalidate();
            }
        }

        private void EvaluateLit()
        {
            if (this.runwayEnd != null && this.navigationData.Position != EarthPosition.Unknown)
            {
                // Lit needs a runway end and a known position. It is true within 0.25 cross-track
                // of the line through both runway ends, or when the bearing from the runway end is
                // within 5° of the runway bearing minus 180.
                bool throughAnchorLine = Math.Abs(GreatCircle.CalculateCrossTrackError(runwayEnd.EndPosition, runwayEnd.OppositeEnd.EndPosition, navigationData.Position)) <= 0.25;
                bool throughExtendedCenterLine = BearingUtilities.AreAnglesClose(runwayEnd.TrueBearing - 180, GreatCircle.CalculateHeading(runwayEnd.EndPosition, navigationData.Position), 5.0);
                this.Lit = throughAnchorLine || throughExtendedCenterLine;
            }
            else
            {
                this.Lit = false;
            }
        }

        /// <summary>
        /// The setter invalidates only on a real change, so repeated evaluations with the same
        /// result cause no redraw.
        /// </summary>
        private bool Lit
        {
            get { return lit; }
            set
            {
                if (value != lit)
                {
                    lit = value;
                    Invalidate();
                }
            }
        }
    }
}
