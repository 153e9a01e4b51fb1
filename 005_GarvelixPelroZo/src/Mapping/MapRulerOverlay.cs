/*
 * Draws a measuring ruler between the two earth positions held by a PointToPointInspector, and
 * lets the user place it with taps and reshape it by dragging either end. Placement goes through a
 * pending state: StartPendingRuler() sets pendingStart, a tap stores pendingPosition, and the next
 * tap turns both points into positions passed to inspector.Inspect. Inspection changes,
 * speed-monitor changes and formatting-option changes all lead to Invalidate, so Draw reads the
 * inspector's positions again on each redraw. Draw caches the ruler outline in screen coordinates
 * in rulerPolygon, which WouldLikeGesture and TouchTap use for hit testing. Dispose detaches the
 * handlers the constructor attaches.
 */
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Windows.Forms;

namespace Garvelix.PelroZo.Mapping
{
    internal class MapRulerOverlay : MapOverlay
    {
        /// <summary>
        /// Holds both ruler ends; Position1 or Position2 being EarthPosition.Unknown means no ruler
        /// is drawn.
        /// </summary>
        PointToPointInspector inspector;
        Trip trip;
        DataManager dataManager;
        NavigationData navigationData;
        AtmosphericModelManager atmosphericModel;
        /// <summary>
        /// First end stored by a tap while waiting for the second one; Unknown when no second tap
        /// is awaited.
        /// </summary>
        EarthPosition pendingPosition = EarthPosition.Unknown;
        /// <summary>
        /// Set while waiting for the first tap of a new ruler; cleared by that tap or by
        /// CancelPendingRuler.
        /// </summary>
        bool pendingStart;
        bool allowTapToCancel = true;
        /// <summary>
        /// Screen outline of the ruler from the last Draw, or null when no ruler was drawn;
        /// vertices 0–1 and 5–6 are its two long edges.
        /// </summary>
        PointF[] rulerPolygon;
        /// <summary>
        /// 1 or 2 for the end being dragged, -1 when a pan started away from both ends; the initial
        /// 0 matches neither end in TouchPanMoved.
        /// </summary>
        int draggingRulerEnd;

        /// <summary>
        /// navigationData may be null, in which case no speed monitor is watched; trip and
        /// atmosphericModel may also be null, which limits what GetRulerStats can show.
        /// </summary>
        public MapRulerOverlay(PointToPointInspector inspector, Trip trip, DataManager dataManager, NavigationData navigationData, AtmosphericModelManager atmosphericModel)
        {
            this.inspector = inspector;
            this.trip = trip;
            this.dataManager = dataManager;
            this.navigationData = navigationData;
            this.atmosphericModel = atmosphericModel;

            Layer = 38;

            inspector.InspectionChanged += OnInspectionChanged;

            // Dispose repeats this same call with the same argument to detach the handler.
            if (navigationData != null)
                navigationData.GetSpeedMonitor(2f).ValueChanged += OnDependentItemChanged;
            FormattingOptions.Default.OptionsChanged += OnDependentItemChanged;
        }
        /// <summary>
        /// Detaches the same handlers, under the same null condition, that the constructor
        /// attached, then lets the base overlay dispose.
        /// </summary>
        public override void Dispose()
        {
            inspector.InspectionChanged -= OnInspectionChanged;

            if (navigationData != null)
                navigationData.GetSpeedMonitor(2f).ValueChanged -= OnDependentItemChanged;
            FormattingOptions.Default.OptionsChanged -= OnDependentItemChanged;

            base.Dispose();
        }
        /// <summary>
        /// When true, any tap while a ruler is shown is claimed and clears it; when false, only
        /// taps inside rulerPolygon are claimed.
        /// </summary>
        public bool AllowTapAnywhereToCancel
        {
            get { return allowTapToCancel; }
            set { allowTapToCancel = value; }
        }
        /// <summary>
        /// The ruler's labels depend on live speed and on formatting options, so a redraw is only
        /// needed while a ruler end exists.
        /// </summary>
        private void OnDependentItemChanged(object sender, EventArgs e)
        {
            if (inspector.Position1 != EarthPosition.Unknown)
                Invalidate();
        }

        /// <summary>
        /// Draws any pending-placement prompt first, then the ruler body, end dots, per-edge stats,
        /// place names, scale ticks and the central distance label, in that order so later items
        /// paint over earlier ones.
        /// </summary>
        protected internal override void Draw(OverlayRenderEventArgs e, DrawingContext context, FontCache mapFonts, bool printing)
        {
            if (pendingPosition != EarthPosition.Unknown)
            {
                string message = LanguageStrings.NoticePendingRuler2;
                SpeechBubbles.DrawSpeechBubble(context, message, mapFonts.MediumFont, e.Projection.WorldToLocalPlatform(pendingPosition), (int)ScaledRendering.MM(40));
            }
            else if (pendingStart)
            {
                string message = LanguageStrings.NoticePendingRuler1;
                RectangleF clientBounds = e.Projection.GetClientBoundsInPlatformCoordinates();
                SizeF size = context.MeasureText(message, mapFonts.MediumFont, new Size((int)clientBounds.Width, int.MaxValue));
                // The prompt box is the text width plus padding on both sides, capped at the
                // client width; for example, 300 wide text with padding 8 gives 316, centred at
                // the top edge.
                size.Width = Math.Min(size.Width + UIElementSize.StandardPadding * 2, (int)clientBounds.Width);
                size.Height += UIElementSize.StandardPadding;
                Rectangle rect = new RectangleF(clientBounds.X + clientBounds.Width / 2 - size.Width / 2, clientBounds.Y, size.Width, size.Height).Round();
                e.Context.DrawRectangle(rect, new PelroZoSolidBrush(ColorUtility.FromArgb(128, 0, 0, 0)), null);
                e.Context.DrawText(message, mapFonts.MediumFont, rect, TextHAlign.Center, TextVAlign.Middle, true, ColorUtility.White, ColorUtility.Black);
            }

            // Clearing rulerPolygon here stops tap hit testing from using the outline of a ruler
            // that is no longer shown.
            if (inspector.Position1 == EarthPosition.Unknown || inspector.Position2 == EarthPosition.Unknown)
            {
                rulerPolygon = null;
                return;
            }

            PointF p1 = e.Projection.WorldToLocalPlatform(inspector.Position1);
            PointF p2 = e.Projection.WorldToLocalPlatform(inspector.Position2);

            float angle = PolygonUtilities.GetAngleBetween(p1, p2);
            float dot;
            // dot comes back as the inset, which is half the ruler thickness, and is used as the
            // diameter of both end circles.
            rulerPolygon = GetRulerPolygon(p1, p2, out dot);
            context.DrawPolygon(rulerPolygon, new PelroZoSolidBrush(ColorUtility.FromArgb(150, 0, 0, 0)), null);

            // Each end of the centre line is moved dot/2 toward the other end, so the line runs
            // between the rims of the two end circles rather than their centres.
            context.DrawLine(
                new PelroZoPen(ColorUtility.White, ScaledRendering.MM(0.3f), ColorUtility.Black),
                PolygonUtilities.GetCirclePoint(p1, dot / 2, angle),
                PolygonUtilities.GetCirclePoint(p2, dot / 2, angle + 180));

            PelroZoPen dotPen = new PelroZoPen(ColorUtility.White, ScaledRendering.MM(0.3f)) { OutlineColor = ColorUtility.Black };
            e.Context.DrawEllipse(new RectangleF(p1.X - dot / 2, p1.Y - dot / 2, dot, dot), null, dotPen);
            e.Context.DrawEllipse(new RectangleF(p2.X - dot / 2, p2.Y - dot / 2, dot, dot), null, dotPen);

            // Great-circle distance drives the central label and the place-name condition, while
            // the stats along the edges use rhumb-line values from GetRulerStats.
            double distance = GreatCircle.CalculateDistance(inspector.Position1, inspector.Position2);

            // One stats box per long edge; the second call swaps the positions so it shows the
            // reverse direction.
            DrawRulerStats(context, rulerPolygon[0], rulerPolygon[1], inspector.Position1, inspector.Position2);
            DrawRulerStats(context, rulerPolygon[5], rulerPolygon[6], inspector.Position2, inspector.Position1);

            // Place names are skipped for rulers shorter than 1 distance unit and when there is no
            // trip.
            if (distance >= 1 && trip != null)
            {
                DrawRulerPlaceName(context, p1, p2, inspector.Position1, ColorUtility.InterpolateColors(ColorUtility.Red, ColorUtility.White, 0.5f));
                DrawRulerPlaceName(context, p2, p1, inspector.Position2, ColorUtility.InterpolateColors(ColorUtility.Green, ColorUtility.White, 0.5f));
            }

            // Ticks are drawn only at a projection scale of 1000000 or less.
            if (e.Projection.Scale <= 1000000)
            {
                using (GraphicsPath smallPath = new GraphicsPath())
                using (GraphicsPath largePath = new GraphicsPath())
                {
                    // Both edges add their ticks to the same two paths, so all small ticks and all
                    // large ticks are each stroked in a single call.
                    DrawRulerTicksCore(smallPath, largePath, inspector.Position1, inspector.Position2, rulerPolygon[0], rulerPolygon[1]);
                    DrawRulerTicksCore(smallPath, largePath, inspector.Position1, inspector.Position2, rulerPolygon[5], rulerPolygon[6]);

                    PelroZoPen smallPen = new PelroZoPen(ColorUtility.White, ScaledRendering.MM(0.2f));
                    context.DrawPath(smallPath, null, smallPen);

                    PelroZoPen largePen = new PelroZoPen(ColorUtility.Yellow, ScaledRendering.MM(0.5f));
                    context.DrawPath(largePath, null, largePen);
                }
            }

            string label = FormattingOptions.Default.FormatDistance(distance);
            // Short rulers show a metre figure first; for example 0.5 gives "926 m", and 2 gives
            // "3704 m, " followed by the formatted distance.
            if (distance < 5)
                label = (distance * 1852).ToString("f0", CultureInfo.InvariantCulture) + " m" + (distance >= 1 ? ", " + label : string.Empty);

            using (Font font = FontSizing.CreateReadingFont(SdFontSize.Large))
            {
                SizeF labelSize = context.MeasureText(label, font);

                // Add background for label.
                labelSize.Width += UIElementSize.StandardPadding * 2;
                // The label box is centred on the screen midpoint and rotated to the ruler angle;
                // its corners are built from two points offset half the text height to either side
                // of the line.
                PointF labelMiddle = new PointF((p1.X + p2.X) / 2, (p1.Y + p2.Y) / 2);

                PointF labelMiddle1 = PolygonUtilities.GetCirclePoint(labelMiddle, labelSize.Height / 2, angle - 90);
                PointF labelMiddle2 = PolygonUtilities.GetCirclePoint(labelMiddle, labelSize.Height / 2, angle + 90);

                PointF[] labelPolygon = new PointF[]
                {
                    PolygonUtilities.GetCirclePoint(labelMiddle1, labelSize.Width / 2, angle - 180),
                    PolygonUtilities.GetCirclePoint(labelMiddle1, labelSize.Width / 2, angle),
                    PolygonUtilities.GetCirclePoint(labelMiddle2, labelSize.Width / 2, angle),
                    PolygonUtilities.GetCirclePoint(labelMiddle2, labelSize.Width / 2, angle - 180)
                };

                context.DrawPolygon(labelPolygon, new PelroZoSolidBrush(ColorUtility.FromArgb(200, ColorUtility.Black)), null);

                DrawRotatedLabel(context, font, label, labelMiddle, angle, TextVAlign.Middle, PelroZoColorTable.InstrumentMagentaLineColor, ColorUtility.Black);
            }
        }
        /// <summary>
        /// Draws the text rotated 90 degrees back from the given line angle, with a copy in
        /// shadowColor one pixel down and right first, unless shadowColor is fully transparent.
        /// </summary>
        private static void DrawRotatedLabel(DrawingContext context, Font font, string text, PointF point, float angle, TextVAlign vAlign, Color color, Color shadowColor)
        {
            angle -= 90;
            if (shadowColor.A != 0)
            {
                point.X++;
                point.Y++;
                IndependentText.DrawRotatedLabel(context, font, text, point, angle, vAlign, shadowColor, true);
                point.X--;
                point.Y--;
            }
            IndependentText.DrawRotatedLabel(context, font, text, point, angle, vAlign, color, true);
        }
        /// <summary>
        /// Places the name of a position 3 mm beyond p1 on the side facing away from p2, on a
        /// background tinted with the given colour.
        /// </summary>
        private void DrawRulerPlaceName(DrawingContext context, PointF p1, PointF p2, EarthPosition position, Color color)
        {
            float angle = PolygonUtilities.GetAngleBetween(p1, p2);

            // Starting point for both the background and the text, pushed outward along the
            // ruler's line.
            PointF start = PolygonUtilities.GetCirclePoint(p1, ScaledRendering.MM(3), angle - 180);

            string positionName = dataManager.WaypointManager.GetPositionName(position);
            using (Font font = FontSizing.CreateReadingFont(SdFontSize.Medium))
            {
                // Add background for label.
                SizeF labelSize = IndependentText.MeasureText(context, positionName, font);
                labelSize.Width += ScaledRendering.MM(2);
                PointF p3 = PolygonUtilities.GetCirclePoint(start, labelSize.Height, angle - 180);
                PointF[] backgroundPolygon = new PointF[]
                {
                    PolygonUtilities.GetCirclePoint(start, labelSize.Width / 2, angle + 90),
                    PolygonUtilities.GetCirclePoint(p3, labelSize.Width / 2, angle + 90),
                    PolygonUtilities.GetCirclePoint(p3, labelSize.Width / 2, angle - 90),
                    PolygonUtilities.GetCirclePoint(start, labelSize.Width / 2, angle - 90)
                };
                context.DrawPolygon(backgroundPolygon, new PelroZoSolidBrush(ColorUtility.FromArgb(200, color)), null);
                IndependentText.DrawRotatedLabel(context, font, positionName, start, angle - 180, TextVAlign.Bottom, ColorUtility.Black);
            }
        }
        /// <summary>
        /// Adds tick marks along one ruler edge, spacing them linearly by the fraction of the
        /// great-circle distance each tick represents.
        /// </summary>
        private void DrawRulerTicksCore(GraphicsPath smallPath, GraphicsPath largePath, EarthPosition position1, EarthPosition position2, PointF p1, PointF p2)
        {
            float angle = PolygonUtilities.GetAngleBetween(p1, p2);

            double distance = GreatCircle.CalculateDistance(position1, position2);
            // Below 1 distance unit the ticks count metres in steps of 100; otherwise they count
            // units converted by the formatting options, in steps of 1.
            double tickDistance = distance >= 1 ? FormattingOptions.Default.ConvertDistance(distance) : distance * 1852;
            int tickStep = distance >= 1 ? 1 : 100;

            float rulerWidth = PolygonUtilities.CalculateDistance(p1, p2);
            float smallLineLength = ScaledRendering.MM(1.5f);
            float largeLineLength = ScaledRendering.MM(3.5f);

            // Shifts the starting point one unit perpendicular to the edge so the ticks start just
            // off the drawn edge.
            p1 = PolygonUtilities.GetCirclePoint(p1, 1, angle + 90);

            // Example: 0.5 gives tickDistance 926, so ticks fall at 100 to 900 and none is large;
            // 25 units gives ticks 1 to 24 with large ones at 10 and 20.
            for (int i = tickStep; i < tickDistance; i += tickStep)
            {
                bool isLargeTick = distance < 1 ? i % 1000 == 0 : i % 10 == 0;

                // Each tick sits at its share of the edge's screen length, so tick i of
                // tickDistance lands i/tickDistance along the edge.
                float x = i / (float)tickDistance * rulerWidth;
                PointF p = PolygonUtilities.GetCirclePoint(p1, x, angle);
                PointF line = PolygonUtilities.GetCirclePoint(p,
                    isLargeTick ? largeLineLength : smallLineLength,
                    angle + 90);
                (isLargeTick ? largePath : smallPath).AddLineSegment(p, line);
            }
        }
        /// <summary>
        /// Stacks two boxes outward from the midpoint of one ruler edge: first the text from
        /// GetRulerStats, then a box holding an arrow that points along the edge from p1 toward p2.
        /// </summary>
        private void DrawRulerStats(DrawingContext context, PointF p1, PointF p2, EarthPosition position1, EarthPosition position2)
        {
            float angle = PolygonUtilities.GetAngleBetween(p1, p2);
            // Midpoint of the edge, reached by moving half the edge length from p1 along the edge
            // angle.
            PointF start = PolygonUtilities.GetCirclePoint(p1, PolygonUtilities.CalculateDistance(p1, p2) / 2, angle);

            string info = GetRulerStats(position1, position2);

            using (Font font = FontSizing.CreateReadingFont(SdFontSize.Medium))
            {
                // Add background for label.
                SizeF labelSize = IndependentText.MeasureText(context, info, font);
                labelSize.Width += ScaledRendering.MM(2);
                PointF p3 = PolygonUtilities.GetCirclePoint(start, labelSize.Height, angle - 90);
                PointF[] backgroundPolygon = new PointF[]
                {
                    PolygonUtilities.GetCirclePoint(start, labelSize.Width / 2, angle - 180),
                    PolygonUtilities.GetCirclePoint(p3, labelSize.Width / 2, angle - 180),
                    PolygonUtilities.GetCirclePoint(p3, labelSize.Width / 2, angle),
                    PolygonUtilities.GetCirclePoint(start, labelSize.Width / 2, angle)
                };
                context.DrawPolygon(backgroundPolygon, new PelroZoSolidBrush(ColorUtility.FromArgb(200, 0, 0, 0)), null);
                PointF textPoint = PolygonUtilities.GetCirclePoint(start, labelSize.Height / 2, angle - 90);
                IndependentText.DrawRotatedLabel(context, font, info, textPoint, angle - 90, TextVAlign.Middle, ColorUtility.White, true);
                // Moves start to the outer side of the text box so the arrow box is stacked beyond
                // it.
                start = PolygonUtilities.GetCirclePoint(start, labelSize.Height, angle - 90);
            }

            float arrowWidth = ScaledRendering.MM(10);
            float arrowLineWidth = ScaledRendering.MM(0.66f);
            float background = arrowWidth + UIElementSize.StandardPadding * 2;
            // The arrow box depth is three arrow line widths plus padding on each side; its width
            // is the arrow length plus padding on each side.
            float background2 = arrowLineWidth * 3 + UIElementSize.StandardPadding * 2;

            PointF backgroundPolygon2Center = PolygonUtilities.GetCirclePoint(start, background2, angle - 90);
            PointF[] backgroundPolygon2 = new PointF[]
            {
                    PolygonUtilities.GetCirclePoint(start, background / 2, angle - 180),
                    PolygonUtilities.GetCirclePoint(backgroundPolygon2Center, background / 2, angle - 180),
                    PolygonUtilities.GetCirclePoint(backgroundPolygon2Center, background / 2, angle),
                    PolygonUtilities.GetCirclePoint(start, background / 2, angle)
            };
            context.DrawPolygon(backgroundPolygon2, new PelroZoSolidBrush(ColorUtility.FromArgb(200, 0, 0, 0)), null);
            PointF arrowStart = PolygonUtilities.GetCirclePoint(start, background2 / 2, angle - 90);
            context.DrawArrow(
                ColorUtility.White,
                PolygonUtilities.GetCirclePoint(arrowStart, arrowWidth / 2, angle - 180),
                PolygonUtilities.GetCirclePoint(arrowStart, arrowWidth / 2, angle), arrowLineWidth);
        }
        /// <summary>
        /// Builds the edge text: rhumb-line true and magnetic headings, then, when navigation data,
        /// the atmospheric model and a trip are all present, estimated time, fuel and ground speed.
        /// </summary>
        private string GetRulerStats(EarthPosition position1, EarthPosition position2)
        {
            double distance = RhumbLine.CalculateDistance(position1, position2);
            double heading = RhumbLine.CalculateHeading(position1, position2);
			MagneticDeclinationWarning warning;
			// Declination is computed at position1 for the current time at zero altitude; the
			// warning output is not used.
			float declination = (float)dataManager.MagneticDeclination.CalculateDeclination(DateTime.Now, (float)position1.LatitudeInDegrees, (float)position1.LongitudeInDegrees, 0, out warning);
            // Magnetic heading is true heading minus declination, for example 90 true with
            // declination 5 gives 85M.
            double magneticHeading = heading - declination;
            string info = FormattingOptions.Default.FormatAngle(heading) + "T, " + FormattingOptions.Default.FormatAngle(magneticHeading) + "M";

            // Without any one of these three sources only the two headings are returned.
            if (navigationData == null || atmosphericModel == null || trip == null)
                return info;

            float speed;
            float altitude;
            // Live branch: used when the current speed is at least 1 and altitude and track are
            // known; the live ground speed is the starting estimate.
            if (!float.IsNaN(navigationData.Speed) && navigationData.Speed >= 1 && !float.IsNaN(navigationData.Altitude) && !float.IsNaN(navigationData.Track))
            {
                speed = navigationData.Speed;
                altitude = navigationData.Altitude;

                Velocity wind = atmosphericModel.GetWind(DateTime.UtcNow, position1, VerticalPosition.Altitude((int)altitude));
                if (wind != Velocity.Invalid)
                {
                    // The wind, current track and ground speed give the airspeed, which is then
                    // flown on the ruler heading to get a wind-corrected ground speed.
                    double al = Velocity.FindAirspeed(wind, navigationData.Track, navigationData.Speed);
                    speed = (float)Velocity.FindHeadingAndGroundspeed(wind, heading, al).Speed;
                }
            }
            else
            {
                // Planned branch: altitude comes from the selected journey's level and true
                // airspeed from the aircraft's default cruise profile at that altitude, corrected
                // for wind when a wind value exists.
                altitude = trip.SelectedJourney.Level.GetAltitude(0);
                double airspeed = trip.Aircraft.GetDefaultCruiseProfile().GetTrueAirspeed(altitude);

                Velocity wind = atmosphericModel.GetWind(DateTime.UtcNow, position1, VerticalPosition.Altitude((int)altitude));
                if (wind != Velocity.Invalid)
                    speed = (float)Velocity.FindHeadingAndGroundspeed(wind, heading, airspeed).Speed;
                else
                    speed = (float)airspeed;
            }
            // Guards the division below against NaN, zero and very small or negative speeds.
            if (float.IsNaN(speed) || speed < 0.1f)
                speed = 0.1f;
            // The result is passed to TimeSpan.FromHours, so it is treated as hours; for example
            // distance 60 at speed 120 gives 0.5, shown as 30 minutes.
            double time = distance / speed;
            // Fuel is the cruise profile's burn at the chosen altitude multiplied by that time.
            double fuel = trip.Aircraft.GetDefaultCruiseProfile().GetFuelBurn(altitude) * time;

            TimeSpan ts = TimeSpan.FromHours(time);

            info += ", " + FormattingOptions.Default.FormatTimeSpan(ts);
            info += ", " + trip.Aircraft.FormatFuel(fuel);
            info += " @ " + FormattingOptions.Default.FormatSpeed(speed);

            return info;
        }
        /// <summary>
        /// Builds a ten-vertex outline: two long edges offset size/2 to each side of the line,
        /// joined at each end by a small notch of radius inset/2 around the end point.
        /// </summary>
        private PointF[] GetRulerPolygon(PointF p1, PointF p2, out float inset)
        {
            float dot = ScaledRendering.MM(10);
            float distance = PolygonUtilities.CalculateDistance(p1, p2);
            float angle = PolygonUtilities.GetAngleBetween(p1, p2);

            // The thickness is 10 mm, capped at the on-screen length; for example ends 4 mm apart
            // give size 4 mm and inset 2 mm, so the end dots shrink with short rulers.
            float size = Math.Min(dot, distance);
            inset = size * 0.5f;

            return new PointF[]
            {
                PolygonUtilities.GetCirclePoint(p1, size / 2, angle - 90),
                PolygonUtilities.GetCirclePoint(p2, size / 2, angle - 90),
                PolygonUtilities.GetCirclePoint(p2, inset / 2, angle - 90),
                PolygonUtilities.GetCirclePoint(p2, inset / 2, angle - 180),
                PolygonUtilities.GetCirclePoint(p2, inset / 2, angle + 90),
                PolygonUtilities.GetCirclePoint(p2, size / 2, angle + 90),
                PolygonUtilities.GetCirclePoint(p1, size / 2, angle + 90),
                PolygonUtilities.GetCirclePoint(p1, inset / 2, angle + 90),
                PolygonUtilities.GetCirclePoint(p1, inset / 2, angle),
                PolygonUtilities.GetCirclePoint(p1, inset / 2, angle - 90)
            };
        }
        /// <summary>
        /// Returns 1 or 2 for the ruler end whose enlarged hit box contains the location, or -1 for
        /// neither; end 1 is tested first, so it wins where the two boxes overlap.
        /// </summary>
        private int GetRulerEndPointAt(PointF location)
        {
            if (inspector.Position1 != EarthPosition.Unknown)
            {
                PointF p1 = Projection.WorldToLocalPlatform(inspector.Position1);
                if (ScaledRendering.EnsureHitTestSize(new RectangleF(p1.X, p1.Y, 1, 1)).Contains(location))
                    return 1;

                PointF p2 = Projection.WorldToLocalPlatform(inspector.Position2);
                if (ScaledRendering.EnsureHitTestSize(new RectangleF(p2.X, p2.Y, 1, 1)).Contains(location))
                    return 2;
            }

            return -1;
        }
        /// <summary>
        /// Claims pans that start on a ruler end, and taps when Ctrl is held, while placement is
        /// pending, or while a ruler is shown (subject to AllowTapAnywhereToCancel); the branch
        /// order sets the priority.
        /// </summary>
        public override bool WouldLikeGesture(MapGestureType type, PointF location, object data)
        {
            if (type == MapGestureType.TouchPanStart && inspector.Position1 != EarthPosition.Unknown)
            {
                return GetRulerEndPointAt(location) != -1;
            }
            else if (type == MapGestureType.Tap && (Control.ModifierKeys & Keys.Control) == Keys.Control)
            {
                return true;
            }
            else if (type == MapGestureType.Tap && pendingPosition != EarthPosition.Unknown)
            {
                return true;
            }
            else if (type == MapGestureType.Tap && pendingStart)
            {
                return true;
            }
            else if (type == MapGestureType.Tap && rulerPolygon != null)
            {
                if (AllowTapAnywhereToCancel)
                    return true;
                else
                    return PolygonUtilities.PointInPolygon(rulerPolygon, location);
            }
            return base.WouldLikeGesture(type, location, data);
        }
        /// <summary>
        /// Records which end the pan grabbed; the inspector is told a drag started only when an end
        /// was hit.
        /// </summary>
        public override void TouchPanStarted(PointF startPoint)
        {
            draggingRulerEnd = GetRulerEndPointAt(startPoint);
            if (draggingRulerEnd != -1)
            {
                inspector.NotifyDragStarted();
            }
        }

        /// <summary>
        /// Moves the dragged end to the snapped map position under the finger and keeps the other
        /// end unchanged.
        /// </summary>
        public override void TouchPanMoved(PointF untransformedCurrentPoint, PointF currentPoint, PointF delta, int numberOfTouches)
        {
            EarthPosition position = Projection.LocalToWorldPlatform(currentPoint);

            // Points off the map and rulers without two valid ends are ignored, so the ruler keeps
            // its last valid shape.
            if (!EarthPosition.IsValid(position))
                return;
            if (!EarthPosition.IsValid(inspector.Position1) || !EarthPosition.IsValid(inspector.Position2))
                return;

            position = RouteInteractionOverlay.SnapPosition(Map, EntityRenderResults, Projection, null, position);

            if (draggingRulerEnd == 1)
            {
                inspector.Inspect(position, inspector.Position2);
            }
            else if (draggingRulerEnd == 2)
            {
                inspector.Inspect(inspector.Position1, position);
            }
        }
        /// <summary>
        /// Ends the drag and notifies the inspector only if TouchPanStarted had found an end,
        /// matching its NotifyDragStarted call.
        /// </summary>
        public override void TouchPanStopped(PointF finalPoint, PointF delta, PointF velocity, int numberOfTouches)
        {
            if (draggingRulerEnd != -1)
            {
                draggingRulerEnd = -1;
                inspector.NotifyDragStopped();
            }
        }
        /// <summary>
        /// Rendered entities of the primary map, passed to SnapPosition; null when there is no
        /// primary map.
        /// </summary>
        private List<EntityRenderResult> EntityRenderResults
        {
            get
            {
                if (Map != null && Map.PrimaryMap != null)
                    return Map.PrimaryMap.EntityRenderResults;
                else
                    return null;
            }
        }
        /// <summary>
        /// True while either step of ruler placement is waiting for a tap.
        /// </summary>
        public bool IsPendingInput
        {
            get
            {
                return pendingStart || pendingPosition != EarthPosition.Unknown;
            }
        }
        /// <summary>
        /// Drops both pending steps and redraws to remove the prompt; an existing ruler is not
        /// cleared.
        /// </summary>
        public void CancelPendingRuler()
        {
            this.pendingStart = false;
            this.pendingPosition = EarthPosition.Unknown;
            Invalidate();
        }
        public void StartPendingRuler()
        {
            this.pendingStart = true;
            this.Invalidate();
        }
        /// <summary>
        /// Converts the screen point to a world position and stores it as the pending first end,
        /// optionally snapped; pendingStart is left as it was.
        /// </summary>
        public void StartPendingRuler(PointF point, bool snap)
        {
            pendingPosition = Projection.LocalToWorldPlatform(point);
            if (snap)
                pendingPosition = RouteInteractionOverlay.SnapPosition(Map, EntityRenderResults, Projection, null, pendingPosition);
            Invalidate();
        }
        /// <summary>
        /// A Ctrl-tap always starts a new pending first end; otherwise a tap completes a pending
        /// ruler, sets the first end, clears a shown ruler, or goes to the base overlay, in that
        /// order.
        /// </summary>
        public override void TouchTap(PointF point)
        {
            if ((Control.ModifierKeys & Keys.Control) == Keys.Control)
            {
                StartPendingRuler(point, true);
            }
            else if (pendingPosition != EarthPosition.Unknown)
            {
                // The stored first end is projected back to the screen and is not snapped again;
                // only the new tap point is snapped.
                ShowRulerFromLocalPoints(Projection.WorldToLocalPlatform(pendingPosition), point, false);
                // Pending state is cleared even when ShowRulerFromLocalPoints rejects the points,
                // so the user must start again.
                pendingPosition = EarthPosition.Unknown;
            }
            else if (pendingStart)
            {
                // pendingStart is cleared first because StartPendingRuler(point, snap) does not
                // clear it.
                pendingStart = false;
                StartPendingRuler(point, true);
            }
            else if (rulerPolygon != null)
            {
                inspector.ClearInspection();
            }
            else
            {
                base.TouchTap(point);
            }
        }
        /// <summary>
        /// Orders the two screen points left to right before converting them, so Position1 is
        /// always the leftmost end; for example taps at x=300 then x=100 make the x=100 point
        /// Position1.
        /// </summary>
        private void ShowRulerFromLocalPoints(PointF p1, PointF p2, bool snapPosition1)
        {
            if (p1.X > p2.X)
            {
                PointF temp = p1;
                p1 = p2;
                p2 = temp;
            }
            EarthPosition position1 = Projection.LocalToWorldPlatform(p1);
            EarthPosition position2 = Projection.LocalToWorldPlatform(p2);
            // Nothing is inspected if either point falls off the map.
            if (!EarthPosition.IsValid(position1) || !EarthPosition.IsValid(position2))
                return;

            // Snapping applies after the ordering: position2 is always snapped, position1 only
            // when the flag is set.
            if (snapPosition1)
                position1 = RouteInteractionOverlay.SnapPosition(Map, EntityRenderResults, Projection, null, position1);
            position2 = RouteInteractionOverlay.SnapPosition(Map, EntityRenderResults, Projection, null, position2);

            inspector.Inspect(position1, position2);
        }
        /// <summary>
        /// Any change to the inspected ends, including drag updates, triggers a redraw.
        /// </summary>
        void OnInspectionChanged(object sender, EventArgs e)
        {
            Invalidate();
        }
    }
}
