/*
 * Draws the selected approach's glidepath and runway surface on the virtual radar's
 * distance-against-elevation plot when the aircraft is lined up with a precision runway. Approach,
 * approach-option and instrument-option change events all lead to a redraw request. DrawForeground
 * checks the preconditions and settles a threshold elevation. DrawOrthographicPlot turns
 * great-circle distances into plot points, and DrawVirtualRadarExtendedRunway styles and labels
 * each line.
 */
using System;
using System.Drawing;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Navigation.Instruments;
using Garvelix.PelroZo.Properties;

namespace Garvelix.PelroZo.Navigation
{
    internal class ApproachServicesVROverlay : VirtualRadarOverlay
    {
        #region Fields

        private ApproachServices approachServices;
        private InstrumentOptions instrumentOptions;

        #endregion

        #region Constructors

        /// <summary>
        /// Hooks four change events to one redraw handler, and Dispose must remove exactly these
        /// four. Otherwise the services would keep calling into a disposed overlay.
        /// </summary>
        public ApproachServicesVROverlay(ApproachServices approachServices, InstrumentOptions instrumentOptions)
        {
            this.approachServices = approachServices;
            this.instrumentOptions = instrumentOptions;
            approachServices.ImplicitAirfieldChanged += OnDrawingDependentItemChanged;
            approachServices.SelectedApproachChanged += OnDrawingDependentItemChanged;
            approachServices.Options.OptionsChanged += OnDrawingDependentItemChanged;
            instrumentOptions.OptionsChanged += OnDrawingDependentItemChanged;
        }

        #endregion

        #region Public Methods

        public override void Dispose()
        {
            approachServices.ImplicitAirfieldChanged -= OnDrawingDependentItemChanged;
            approachServices.SelectedApproachChanged -= OnDrawingDependentItemChanged;
            approachServices.Options.OptionsChanged -= OnDrawingDependentItemChanged;
            instrumentOptions.OptionsChanged -= OnDrawingDependentItemChanged;
            base.Dispose();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Only marks the overlay for redrawing, because all geometry is recomputed from scratch in
        /// DrawForeground.
        /// </summary>
        private void OnDrawingDependentItemChanged(object sender, EventArgs e)
        {
            SetNeedsDisplay();
        }

        #endregion

        #region Overrides

        protected internal override void DrawForeground(DrawingContext context, FontCache fonts, RectangleF clippingRectangle, Boolean printing)
        {
            // Draws only when radar results exist, an approach is selected, its runway is flagged
            // precise and vertical ILS is enabled. The selected approach is treated as a runway at
            // an airfield throughout.
            if (VirtualRadar.Results != null && approachServices.SelectedApproach != null && ((Aviation.RunwayAtAirfield)approachServices.SelectedApproach).Runway.IsPrecise && instrumentOptions.EnableVerticalIls)
            {
                Aviation.RunwayEnd runwayEnd = ((Aviation.RunwayAtAirfield)approachServices.SelectedApproach).RunwayEnd;
                // Uses the runway end's threshold elevation, falling back to the airfield
                // elevation when that is NaN. If both are NaN, nothing is drawn, because every
                // plot point needs a base height.
                float thresholdElevation = !float.IsNaN(runwayEnd.ThresholdElevation) ? runwayEnd.ThresholdElevation : ((Aviation.RunwayAtAirfield)approachServices.SelectedApproach).Airfield.Elevation;
                if (!Single.IsNaN(thresholdElevation))
                {
                    DrawOrthographicPlot(context, ((Aviation.RunwayAtAirfield)approachServices.SelectedApproach).RunwayEnd, approachServices.Options, thresholdElevation);
                }
            }
        }

        #endregion

        #region Vertical Helper Shiznit

        private void DrawOrthographicPlot(DrawingContext context, Aviation.RunwayEnd runwayEnd, ExtendedCentrelineOptions options, float thresholdElevation)
        {
            Double glideslope = options.Glideslope;
            InFlightParameters parameters = (InFlightParameters)VirtualRadar.Results.Parameters; //In order to get results on a projection we must be in flight.
            // Reciprocal of the runway's true bearing, the direction from the threshold out along
            // the approach. For example, a runway bearing 270 gives 90.
            Double bearingToAirfieldFrontReversed = runwayEnd.GetTrueBearing() - 180;
            Double bearingToAircraft = GreatCircle.CalculateHeading(runwayEnd.ThresholdPosition, parameters.Position);
            // The aircraft must lie within 30 degrees of that outbound direction and track within
            // 10 degrees of the bearing back to the threshold. On a 270 runway, an aircraft due
            // east tracking about 270 passes, and one tracking 90 does not.
            if (BearingUtilities.AreAnglesClose(bearingToAirfieldFrontReversed, bearingToAircraft, 30) && BearingUtilities.AreAnglesClose(parameters.Track, bearingToAircraft - 180, 10))
            {
                Double downTrackDistance = GreatCircle.CalculateDistance(parameters.Position, runwayEnd.ThresholdPosition);
                // Gives the glidepath height above the threshold at the aircraft's distance. At 3
                // degrees and 5 nm: tan 3° ≈ 0.0524, × 5 × 6076.1 ≈ 1592 ft.
                Single slope = (Single)(Math.Tan(glideslope * DEGREES_TO_RADIANS) * downTrackDistance * FEET_PER_NM); //downtrack distance in nm, to feet in scope for height elevation above threshold.

                // point1 is the threshold, at the aircraft's distance plus the start buffer, and
                // point2 is the glidepath height at the buffer alone. The line between them is the
                // descending glidepath.
                PointF point1 = VirtualRadar.WorldToLocalCore(downTrackDistance + parameters.StartBufferDistance, thresholdElevation);
                PointF point2 = VirtualRadar.WorldToLocalCore(parameters.StartBufferDistance, thresholdElevation + slope);

                DrawVirtualRadarExtendedRunway(context, point1, point2, String.Format(LanguageStrings.LabelRunwayX, runwayEnd.Identifier) + ", " + glideslope.ToString("f1") + "°");

                //underneath the runway, draw the actual runway surface.
                EarthPosition hypotheticalRunwayEnd = GreatCircle.CalculatePosition(runwayEnd.ThresholdPosition, runwayEnd.GetTrueBearing(), runwayEnd.Runway.Length / 1852);
                Double downTrackDistance2 = GreatCircle.CalculateDistance(parameters.Position, hypotheticalRunwayEnd);
                PointF point3 = VirtualRadar.WorldToLocalCore(downTrackDistance2 + parameters.StartBufferDistance, thresholdElevation);


                DrawVirtualRadarExtendedRunway(context, point1, point3, null);
            }
        }

        private static void DrawVirtualRadarExtendedRunway(DrawingContext context, PointF p1, PointF p2, String text)
        {
            // Width is one scaled millimetre, truncated to a whole number. A wide black line with
            // a white outline goes down first, then a white dash at a fifth of that width.
            Single width = (Int32)ScaledRendering.MM(1);
            context.DrawLine(new SkyDemonPen(ColorUtility.Black, width) { OutlineColor = ColorUtility.White }, p1, p2);

            SkyDemonPen pen = new SkyDemonPen(ColorUtility.White, width * 0.2f) { DashStyle = SkyDemonDashStyle.Dash };
            context.DrawLine(pen, p1, p2);

            if (text != null)
            {
                // The label starts at the segment midpoint, half the length along p1's angle. It
                // is then pushed perpendicular by half the line width plus half the text height so
                // that it clears the line.
                Single angle = PolygonUtilities.GetAngleBetween(p1, p2);
                PointF mid = PolygonUtilities.GetCirclePoint(p1, PolygonUtilities.CalculateDistance(p1, p2) / 2, angle);
                using (Font readingFont = FontSizing.CreateReadingFont(SdFontSize.Medium))
                {
                    using (Font testFont = FontSizing.CreateFontVariant(readingFont, true, false, 1))
                    {
                        Size textSize = context.MeasureText(text, testFont);
                        mid = PolygonUtilities.GetCirclePoint(mid, width / 2 + textSize.Height / 2, angle + 90);
                        IndependentText.DrawRotatedLabel(context, testFont, text, mid, angle + 90, TextVAlign.Middle, ColorUtility.Black);
                    }
                }
            }
        }

        #endregion

        #region Constants.

        private const Double FEET_PER_NM = 6076.11549;
        private const Double DEGREES_TO_RADIANS = 0.01745329238474369;

        #endregion

    }

    /// <summary>
    /// Holds a runway at an airfield and a point array exactly as given, exposed read-only.
    /// </summary>
    internal class RunwayEndEventArgs : EventArgs
    {
        #region Fields

        private Aviation.RunwayAtAirfield runway;
        private PointF[] polygon;

        #endregion

        #region Constructors

        public RunwayEndEventArgs(Aviation.RunwayAtAirfield runway, PointF[] polygon)
        {
            this.runway = runway;
            this.polygon = polygon;
        }

        #endregion

        #region Public Properties

        public Aviation.RunwayAtAirfield RunwayEnd
        {
            get { return runway; }
        }

        public PointF[] Polygon
        {
            get { return polygon; }
        }

        #endregion
    }
}
