/*
 * Outlines on the map the area the aircraft can reach by gliding, taken from GlideSafe results,
 * and labels it with the target glide height. The outline is cached as screen offsets from the
 * aircraft's projected position. New results or a change in map scale or rotation clear that
 * cache. Position and flying-state changes only invalidate, so each redraw just shifts the cached
 * offsets to the aircraft's current screen position. Projection events are hooked only while the
 * overlay is on a map.
 */
using System;
using System.Drawing;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;

namespace Garvelix.PelroZo.Navigation
{
    internal class GlideSafeOverlay : MapOverlay
    {
        #region Fields

        private GlideSafe glideSafe;
        private NavigationData navigationData;
        private SituationService situationService;

        private GlideSafeResults glideSafeResults;
        private PointF[] glideProjection;

        #endregion

        #region Constructors

        public GlideSafeOverlay(GlideSafe glideSafe, NavigationData navigationData, SituationService situationService)
        {
            this.glideSafe = glideSafe;
            this.navigationData = navigationData;
            this.situationService = situationService;

            glideSafe.ResultsChanged += OnGlideProjectionChanged;
            navigationData.GetPositionMonitor(0.2).ValueChanged += OnDependentItemChanged;
            situationService.IsFlyingChanged += OnDependentItemChanged;

            Layer = 32;
            Visibility = MapOverlayVisibility.VisibleWhenNoTouch;
        }

        #endregion

        #region Public Methods

        public override void Dispose()
        {
            glideSafe.ResultsChanged -= OnGlideProjectionChanged;
            navigationData.GetPositionMonitor(0.2).ValueChanged -= OnDependentItemChanged;
            situationService.IsFlyingChanged -= OnDependentItemChanged;
            base.Dispose();
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Map is reached only after base setup. Scale or rotation changes alter every offset, so
        /// they use the handler that clears the cache.
        /// </summary>
        protected internal override void OnAddedToMap()
        {
            base.OnAddedToMap();
            Map.Projection.ScaleChanged += OnGlideProjectionChanged;
            Map.Projection.RotationChanged += OnGlideProjectionChanged;
        }

        protected internal override void OnRemovedFromMap()
        {
            Map.Projection.ScaleChanged -= OnGlideProjectionChanged;
            Map.Projection.RotationChanged -= OnGlideProjectionChanged;
            base.OnRemovedFromMap();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Snapshots the latest results and clears the cached offsets, so the next draw rebuilds
        /// them against the current projection.
        /// </summary>
        private void OnGlideProjectionChanged(Object sender, EventArgs e)
        {
            glideSafeResults = glideSafe.Results;
            glideProjection = null;
            Invalidate();
        }

        private void OnDependentItemChanged(Object sender, EventArgs e)
        {
            Invalidate();
        }

        #endregion

        #region Overridable drawing functions

        protected internal override void Draw(OverlayRenderEventArgs e, DrawingContext context, FontCache mapFonts, Boolean printing)
        {
            // Nothing is drawn while not flying or at map scales above 3,000,000.
            if (situationService.IsFlying && e.Projection.Scale <= 3000000)
            {
                DrawGlideProjection(context, e.Projection);
            }
        }

        private void DrawGlideProjection(DrawingContext context, PortableProjection projection)
        {
            // Rebuilds only when the cache is empty, results exist and the position is known.
            // Otherwise nothing is drawn while the cache stays empty.
            if (glideProjection == null)
            {
                if (glideSafeResults != null)
                {
                    if (navigationData.Position != EarthPosition.Unknown)
                    {
                        PointF location = projection.WorldToLocalPlatform(navigationData.Position);
                        glideProjection = new PointF[glideSafeResults.Projection.Length];
                        for (Int32 t = 0; t < glideProjection.Length; t++)
                        {
                            // Each entry is a bearing and distance from the aircraft. The point is
                            // stored minus the aircraft's own screen point, so it stays valid for
                            // later positions under the same scale and rotation.
                            PointF point = projection.WorldToLocalPlatform(GreatCircle.CalculatePosition(navigationData.Position, glideSafeResults.Projection[t].EventualBearing, glideSafeResults.Projection[t].Distance));
                            glideProjection[t] = new PointF(point.X - location.X, point.Y - location.Y);
                        }
                    }
                }
            }
            if (glideProjection != null)
            {
                PointF position = projection.WorldToLocalPlatform(navigationData.Position);
                PointF[] points = new PointF[glideProjection.Length];
                for (Int32 t = 0; t < points.Length; t++)
                {
                    points[t] = new PointF(position.X + glideProjection[t].X, position.Y + glideProjection[t].Y);
                }

                Single width = ScaledRendering.MM(1);
                context.DrawPolygon(points, null, new SkyDemonPen(ColorUtility.Black, width));
                // Draws the cyan line dotted over the black outline for a glide to the surface
                // (ThresholdFeet of zero) and solid otherwise.
                SkyDemonDashStyle style = glideSafeResults.ThresholdFeet == 0 ? SkyDemonDashStyle.Dots : SkyDemonDashStyle.Solid;
                context.DrawPolygon(points, null, new SkyDemonPen(ColorUtility.Cyan, width * 0.5f) { DashStyle = style });

                PointF centroid = PolygonUtilities.ComputeCentroid(points);
                // The largest centroid-to-vertex distance defines a circle enclosing the outline,
                // and the label is laid along this circle.
                Single outerRadius = 0; for (Int32 i = 0; i < points.Length; ++i)
                {
                    outerRadius = Math.Max(outerRadius, PolygonUtilities.CalculateDistance(centroid, points[i]));
                }

                String glideHeight = glideSafeResults.ThresholdFeet == 0 ? "Surface" : FormattingOptions.Default.FormatVerticalDistance(glideSafeResults.ThresholdFeet, true) + " AGL";
                String message = "Glide to " + glideHeight;

                using (Font font = FontSizing.CreateReadingFont(SdFontSize.Medium))
                {
                    var size = context.MeasureText(message, font);
                    // The full message must fit within the diameter, or only the height is tried.
                    // The label is dropped if that still doesn't fit or if the glide is to the
                    // surface.
                    if (size.Width > outerRadius * 2)
                    {
                        message = glideHeight;
                        size = context.MeasureText(message, font);
                        if (size.Width > outerRadius * 2 || glideSafeResults.ThresholdFeet == 0)
                        {
                            return;
                        }
                    }

                    // Moves the circle out by half the text height plus padding so the text sits
                    // beyond the outline. Text longer than the whole circumference is skipped.
                    outerRadius = outerRadius + size.Height / 2 + UIElementSize.StandardPadding;
                    Single circumference = (Single)(Math.PI * 2) * outerRadius;
                    if (size.Width > circumference) return;

                    // Text 100 wide on radius 50 gives a circumference of about 314.2 and an arc
                    // of about 114.6 degrees. That means ceil(22.9) = 23 points at one per 5
                    // degrees, never fewer than 3, which keeps the Length - 1 divisor nonzero.
                    Single totalAngle = ((Single)size.Width / circumference) * 360;
                    PointF[] textpoints = new PointF[Math.Max((Int32)Math.Ceiling(totalAngle / 5), 3)];

                    for (Int32 i = 0; i < textpoints.Length; ++i)
                    {
                        // Spreads the points evenly from 180 minus half the arc to 180 plus half,
                        // centring the text on the 180-degree direction from the centroid.
                        var multiple = i / ((Single)textpoints.Length - 1);
                        textpoints[i] = PolygonUtilities.GetCirclePoint(centroid, outerRadius, 180 - (totalAngle / 2) + (totalAngle * multiple));
                    }

                    GeographyRendering.DrawTextAlongLine(context, message, font, textpoints, ColorUtility.Black, false);
                }
            }
        }
        #endregion
    }
}
