/*
 * Draws the radial that the CourseGuard is tracking, as a line through its waypoint on a map
 * layer, with tick marks when zoomed in and a radial label near each end. The constructor
 * subscribes to tracking-waypoint and formatting changes, so either change calls Invalidate and
 * the map redraws, and Dispose removes the same handlers. Draw acts only when a waypoint is set
 * and the radial is a number. DrawObsLine then builds two 50 NM segments out from the waypoint,
 * one along the radial and one along its reciprocal, and passes each to DrawLabelAtEndOfLine.
 */
using System;
using System.Drawing;
using Android.Graphics;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using PointF = System.Drawing.PointF;

namespace Garvelix.PelroZo.Navigation
{
    internal class AdvancedToolsOverlay : MapOverlay
    {
        private NavigationServices navigationServices;

        public AdvancedToolsOverlay(NavigationServices navigationServices)
        {
            this.navigationServices = navigationServices;
            Layer = 22;

            // Each of these subscriptions must be matched by a removal in Dispose, or the event
            // sources keep a reference to this overlay and go on invalidating it.
            navigationServices.CourseGuard.TrackingWaypointChanged += OnDrawingDependentItemChanged;
            FormattingOptions.Default.OptionsChanged += OnDrawingDependentItemChanged;
        }

        public override void Dispose()
        {
            navigationServices.CourseGuard.TrackingWaypointChanged -= OnDrawingDependentItemChanged;
            FormattingOptions.Default.OptionsChanged -= OnDrawingDependentItemChanged;
            base.Dispose();
        }

        protected internal override void Draw(OverlayRenderEventArgs e, DrawingContext context, FontCache mapFonts, bool printing)
        {
            // TrackingRadial is NaN when no radial has been chosen, and no line can then be
            // placed.
            if (navigationServices.CourseGuard.TrackingWaypoint != null && !double.IsNaN(navigationServices.CourseGuard.TrackingRadial))
            {
                DrawObsLine(context, e.Projection, navigationServices.CourseGuard.TrackingWaypoint, navigationServices.CourseGuard.TrackingRadial);
            }
        }

        private void DrawObsLine(DrawingContext context, PortableProjection projection, Waypoint trackingWaypoint, double trackingRadial)
        {
            const double radialDriftDownRangeNM = 50;
            // A negative distance puts this point 50 NM behind the waypoint on the reciprocal
            // side, while the next call puts its partner 50 NM ahead.
            EarthPosition radialDriftDownStartPos = GreatCircle.CalculatePosition(trackingWaypoint.Position,
                                                                                  trackingRadial,
                                                                                  -radialDriftDownRangeNM);
            EarthPosition radialDriftDownEndPos = GreatCircle.CalculatePosition(trackingWaypoint.Position,
                                                                                  trackingRadial,
                                                                                  radialDriftDownRangeNM);

            // Both segments start at the waypoint, so index 0 is always the waypoint and index 1
            // is the far end where the label is drawn.
            var line1 = new PointF[]
            {
                    projection.WorldToLocalPlatform(trackingWaypoint.Position),
                    projection.WorldToLocalPlatform(radialDriftDownEndPos),
            };
            context.DrawLines(new SkyDemonPen(SkyDemonColorTable.InstrumentTrackingColor, ScaledRendering.MM(0.75f))
                              { OutlineColor = ColorUtility.Black }, line1);

            var line2 = new PointF[]
            {
                    projection.WorldToLocalPlatform(trackingWaypoint.Position),
                    projection.WorldToLocalPlatform(radialDriftDownStartPos),
            };
            // The reciprocal segment uses the tracking colour blended 90% toward white, so it
            // reads as the paler "from" side.
            context.DrawLines(new SkyDemonPen(ColorUtility.InterpolateColors(SkyDemonColorTable.InstrumentTrackingColor, ColorUtility.White, 0.9f), ScaledRendering.MM(0.75f))
                              { OutlineColor = ColorUtility.Black }, line2);

            // Add division lines across instrument track just as a reference along distance around the waypoint it's heading toward.
            // Only display them when the map is well-zoomed-in, otherwise it's both not very useful and quite messy.
            if (projection.Scale <= 500000)
            {
                // This screen angle of the outbound segment is reused below so that every tick is
                // drawn perpendicular to the track.
                float referenceLinesAngle = PolygonUtilities.GetAngleBetween(line1[0], line1[1]);
                float referenceLinesPenWidth = Math.Max(ScaledRendering.MM(0.25f), 1); // must also be at least a single pixel wide to be visible

                using (var font = FontSizing.CreateReadingFont(SdFontSize.Medium))
                {
                    // Runs from -50 to 50 in steps of 10, giving 11 ticks including one at the
                    // waypoint itself. Each value goes through ConvertDistanceBack before it is
                    // used as a great-circle distance.
                    for (int dist = -(int)radialDriftDownRangeNM; dist <= radialDriftDownRangeNM; dist += 10)
                    {
                        double radialDistance = FormattingOptions.Default.ConvertDistanceBack(dist);
                        EarthPosition driftDownPos = GreatCircle.CalculatePosition(trackingWaypoint.Position,
                                                                                   trackingRadial,
                                                                                   radialDistance);
                        PointF driftDownPoint = projection.WorldToLocalPlatform(driftDownPos);
                        // The two tips lie 1 mm on either side of the track point, at the angle
                        // ±90°. Each tick is therefore a 2 mm bar across the line, drawn as a
                        // three-point polyline through its centre.
                        PointF referenceLineFirstTip = PolygonUtilities.GetCirclePoint(driftDownPoint, ScaledRendering.MM(1), referenceLinesAngle - 90);
                        PointF referenceLineSecondTip = PolygonUtilities.GetCirclePoint(driftDownPoint, ScaledRendering.MM(1), referenceLinesAngle + 90);

                        context.DrawLines(new SkyDemonPen(ColorUtility.Black, referenceLinesPenWidth), new PointF[]
                        {
                            referenceLineFirstTip, driftDownPoint, referenceLineSecondTip,
                        });
                    }
                }
            }

            // If the entity is a radio aid, we need to correct the track radial to account for its magnetic variation
            if (trackingWaypoint is RadioAid radioAid)
                trackingRadial = radioAid.UnadjustRadialForMagneticDeclination(trackingRadial);
            // Add a note of radial at endpoints
            DrawLabelAtEndOfLine(context, projection, line1, FormattingOptions.Default.FormatAngle(trackingRadial));
            // The reciprocal label is the radial minus 180, so a radial of 270 is labelled 90 on
            // the pale segment.
            DrawLabelAtEndOfLine(context, projection, line2, FormattingOptions.Default.FormatAngle(trackingRadial - 180));
        }

        /// <summary>
        /// Places a rounded, rotated text label so that it finishes at the far end of the segment.
        /// The label is skipped if the segment starts off-screen, if clipping removes its end, or
        /// if the label would need more than half of the visible length.
        /// </summary>
        private void DrawLabelAtEndOfLine(DrawingContext context, PortableProjection projection, PointF[] line, string text)
        {
            // The start point is tested against the full client bounds. The frame is then narrowed
            // by the insets of the map's usable area, and only that narrower frame is used for
            // clipping the far end.
            var frame = projection.GetClientBoundsInPlatformCoordinates();
            // clip if first end is out
            if (frame.Contains(line[0]) == false)
                return;

            float left = Map.UsableArea.X;
            // The right and bottom insets are the gaps between the usable area's far edges and the
            // map bounds.
            float right = Map.Bounds.Width - Map.UsableArea.Right;
            float top = Map.UsableArea.Y;
            float bottom = Map.Bounds.Height - Map.UsableArea.Bottom;
            frame.X += left;
            frame.Width -= (left + right);
            frame.Y += top;
            frame.Height -= (top + bottom);

            // clip if second end is out
            if (frame.Contains(line[1]) == false)
            {
                line = PolygonUtilities.ClipPolylineToRectangle(line, frame);
                // A clipped result with any count other than two points cannot be treated as a
                // simple segment, so no label is drawn.
                if (line.Length != 2) // if clipping removed the second point
                    return;
            }

            using (var font = FontSizing.CreateReadingFont(SdFontSize.Small))
            {
                Size labelSize = context.MeasureText(text, font);
                labelSize.Width += UIElementSize.StandardPadding * 2; // Add a bit of horizontal padding

                float lineLength = PolygonUtilities.MeasureLine(line);
                // If the label takes more than half the line length, let's just not display it since it'd look a bit weird
                if (labelSize.Width > lineLength / 2)
                    return;

                float trackAngle = PolygonUtilities.GetAngleBetween(line[0], line[1]);
                // We are using line[0] as the preparation for the calculation of its end position
                PointF labelPos = PolygonUtilities.GetCirclePoint(line[0], lineLength - labelSize.Width / 2, trackAngle);
                // Rotating by trackAngle - 90 lines the long side of the box up with the track.
                // The text below uses the same centre and angle, with keepUpright so it never
                // renders upside down.
                using (Path path = DrawingExtensions.CreateRoundedRectangle(labelPos, trackAngle - 90, labelSize.Width, labelSize.Height, UIElementSize.StandardPadding))
                {
                    context.DrawPath(path, new SkyDemonSolidBrush(ColorUtility.White), new SkyDemonPen(ColorUtility.Black));
                    context.DrawRotatedLabel(font, text, labelPos, trackAngle - 90,
                                             TextVAlign.Middle, ColorUtility.Black, keepUpright: true);
                    return;
                }
            }
        }

        /// <summary>
        /// Shared handler for both subscribed events, and it only marks the overlay for redraw.
        /// </summary>
        private void OnDrawingDependentItemChanged(object sender, EventArgs e)
        {
            Invalidate();
        }

    }
}
