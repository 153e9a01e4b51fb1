/*
 * Draws a horizontally scrolling time scale tied to a WeatherTimeService, whose
 * EffectiveInspectionTime always sits at the centre of the strip, with each hour spanning
 * pixelsPerHour pixels. Pan gestures turn finger positions into times through LocalToDateTime and
 * push new inspection times to the service. While dragging, the time snaps to Now or is held at no
 * earlier than four hours ago. On release, a fling animates to a rounded quarter hour; otherwise
 * the resting time is rounded. The service's events, a one-minute timer and ForeColor changes
 * request redraws. Each draw records pickerBounds, which the time/pixel mapping and the touch
 * handlers read afterwards.
 */
using System;
using System.Drawing;
using System.Linq;
using Android.Content;
using Garvelix.Aviation;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Navigation.Instruments;
using Garvelix.PelroZo.UI;
using Font = System.Drawing.Font;

namespace Garvelix.PelroZo.Briefing
{
    class WeatherTimePicker : GestureAwareView
    {
        MercatorProjection projection;
        WeatherTimeService timeService;
        /// <summary>
        /// Horizontal scale of the strip: one hour of time equals 15 mm of screen, set in the
        /// constructor and never changed.
        /// </summary>
        float pixelsPerHour;
        IndependentTimer updateTimer;
        bool showHint;
        /// <summary>
        /// Time that lay under the finger when the current pan began; DateTime.MinValue until the
        /// first pan starts.
        /// </summary>
        DateTime dragStartTime;
        /// <summary>
        /// False when a pan starts at Now, so the drag must first leave Now by more than 15 minutes
        /// before it can snap back.
        /// </summary>
        bool eligibleToSnap;
        /// <summary>
        /// Area of the time scale, excluding the play button; its horizontal centre is where
        /// EffectiveInspectionTime is drawn.
        /// </summary>
        Rectangle pickerBounds;
        /// <summary>
        /// Tap target for jumping to the current time; non-empty only while the current time lies
        /// off screen and an arrow is drawn.
        /// </summary>
        Rectangle nowButtonBounds;
        Rectangle playButtonBounds;

        public event EventHandler Clicked;
        public event EventHandler UserManipulationStopped;

        public WeatherTimePicker(MercatorProjection projection,
            WeatherTimeService timeService,
            bool showHint)
            : base(UserInterfaceHelpers.CurrentActivity)
        {
            this.projection = projection;
            this.timeService = timeService;
            this.showHint = showHint;
            this.pixelsPerHour = ScaledRendering.MM(15);

            // Ticks once a minute so the current-time marker, computed from DateTime.UtcNow at
            // each draw, keeps moving.
            this.updateTimer = new IndependentTimer(TimeSpan.FromMinutes(1));
            this.updateTimer.Tick += OnUpdateTimerTick;
            this.updateTimer.Start();

            // These handlers are removed again in Dispose.
            this.timeService.TimeUpdated += OnTimeUpdated;
            this.timeService.AfterAnimation += OnAfterAnimation;

            SetBackgroundColor(Android.Graphics.Color.White);
        }

        static int GetHeight(bool showHint)
        {
            return (int)ScaledRendering.MM(15);
        }

        static Font CreateHintFont()
        {
            return FontSizing.CreateReadingFont(SdFontSize.Small);
        }

        protected virtual void OnUserManipulationStopped(EventArgs e)
        {
            if (UserManipulationStopped != null)
            {
                UserManipulationStopped(this, e);
            }
        }

        protected virtual void OnClicked(EventArgs e)
        {
            if (Clicked != null)
            {
                Clicked(this, e);
            }
        }

        public WeatherTimeService TimeService
        {
            get { return timeService; }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.updateTimer.Dispose();
                // Unsubscribes so the service's events no longer reference this view once it is
                // disposed.
                this.timeService.TimeUpdated -= OnTimeUpdated;
                this.timeService.AfterAnimation -= OnAfterAnimation;
            }

            base.Dispose(disposing);
        }

        Color foreColor = ColorUtility.Black;
        public Color ForeColor
        {
            get { return foreColor; }
            set
            {
                if (value != foreColor)
                {
                    foreColor = value;
                    RequestRedraw();
                }
            }
        }

        void OnUpdateTimerTick(object sender, EventArgs e)
        {
            // Redraws only when the service is not on Now.
            if (!timeService.Now)
            {
                RequestRedraw();
            }
        }

        public override void TouchTap(PointF point)
        {
            // While an animation runs, a tap only stops it and does nothing else.
            if (timeService.IsAnimating)
            {
                timeService.StopAnimation(false);
                return;
            }
            else if (!nowButtonBounds.IsEmpty && nowButtonBounds.Contains(Point.Round(point)))
            {
                // Reached only when the arrow for an off-screen current time was drawn and tapped;
                // animates back to the present.
                timeService.AnimateTo(DateTime.UtcNow, projection);
            }
            else if (playButtonBounds.Contains(Point.Round(point)))
            {
                // When showHint is false, playButtonBounds stays Rectangle.Empty, whose Contains
                // is false for every point, so no click is raised.
                OnClicked(EventArgs.Empty);
            }
        }

        public override void TouchPanStarted(PointF startPoint)
        {
            if (timeService.IsAnimating)
            {
                timeService.StopAnimation(false);
            }

            // Flags the drag to the service until TouchPanStopped clears it.
            timeService.UserManipulating = true;
            this.dragStartTime = LocalToDateTime(startPoint.X);
            this.eligibleToSnap = !timeService.Now;
        }

        public override void TouchPanMoved(PointF untransformedCurrentPoint, PointF currentPoint, PointF delta, int numberOfTouches)
        {
            // dragStartTime is never reset after a pan, so this guard skips moves only before the
            // first pan has started.
            if (this.dragStartTime == DateTime.MinValue)
            {
                return;
            }

            // Subtracting EffectiveInspectionTime leaves just the finger's offset from the centre,
            // converted to hours, whatever the current inspection time is.
            var travel = LocalToDateTime(currentPoint.X) - timeService.EffectiveInspectionTime;
            // Keeps the grabbed time under the finger: starting at x0 and moving to x gives target
            // = start inspection time + (x0 − x) / pixelsPerHour hours. Dragging right by 2 ×
            // pixelsPerHour pixels moves the inspection time 2 hours earlier.
            var target = this.dragStartTime - travel;
            var difference = DateTime.UtcNow - target;

            if (!eligibleToSnap && Math.Abs(difference.TotalMinutes) > 15)
            {
                eligibleToSnap = true;
            }

            // Snaps to Now when the target is within 2 mm of the present on screen; with 15 mm per
            // hour that is within 2/15 hour, i.e. 8 minutes.
            if (eligibleToSnap && (Math.Abs(difference.TotalHours) * pixelsPerHour) < ScaledRendering.MM(2))
            {
                timeService.SetNow();
            }
            else
            {
                // Times more than four hours in the past are held at that limit; no later limit is
                // applied.
                if (target < DateTime.UtcNow.AddHours(-4))
                {
                    target = DateTime.UtcNow.AddHours(-4);
                }

                timeService.SetInspectionTime(target);
            }
        }

        public override void TouchPanStopped(PointF finalPoint, PointF delta, PointF velocity, int numberOfTouches)
        {
            if (this.dragStartTime == DateTime.MinValue)
            {
                return;
            }

            timeService.UserManipulating = false;

            // Damps the fling so a release covers 35% of the reported velocity in pixels.
            velocity.X *= 0.35f;
            velocity.Y *= 0.35f;

            // Above 50 after damping the release counts as a fling; otherwise the current time is
            // only rounded.
            if (Math.Abs(velocity.X) > 50)
            {
                // Moving the finger left gives a negative velocity and so a later time. For
                // example, a damped velocity of −140 selects the time 140 pixels to the right of
                // the release point.
                var roughTarget = LocalToDateTime(finalPoint.X - velocity.X);
                var target = RoundTime(roughTarget);

                if (target < DateTime.UtcNow.AddHours(-4))
                {
                    target = DateTime.UtcNow.AddHours(-4);
                }

                timeService.AnimateTo(target, projection);
            }
            else if (!timeService.Now)
            {
                // At Now nothing is rounded, so the service stays on Now.
                timeService.SetInspectionTime(RoundTime(timeService.EffectiveInspectionTime));
            }

            // Raised after every pan that passed the guard, whether it flung, rounded or stayed at
            // Now.
            OnUserManipulationStopped(EventArgs.Empty);
        }

        DateTime RoundTime(DateTime value)
        {
            var timeOfDay = value.TimeOfDay;
            var hours = timeOfDay.TotalHours;

            // Rounds to the nearest quarter hour using Math.Round's default to-even rule at
            // midpoints. For example, 10:07:30 gives 40.5 and rounds to 40, so 10:00; 10:22:30
            // gives 41.5 and rounds to 42, so 10:30.
            hours = (int)Math.Round(hours * 4) / 4.0;
            // Rounding can reach 24 hours, carrying into the next day: 23:53 becomes 00:00 of the
            // following date.
            value = value.Date + TimeSpan.FromHours(hours);

            return value;
        }

        void OnTimeUpdated(object sender, EventArgs e)
        {
            RequestRedraw();
        }

        void OnAfterAnimation(object sender, EventArgs e)
        {
            RequestRedraw();
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
            var width = MeasureSpec.GetSize(widthMeasureSpec);
            // Takes the full width offered and a fixed height of 15 mm.
            SetMeasuredDimension(width, GetHeight(showHint));
        }

        public override void Draw(Android.Graphics.Canvas canvas)
        {
            base.Draw(canvas);

            using (var dc = new DrawingContext(canvas))
            {
                Draw(dc);
            }
        }

        void Draw(DrawingContext dc)
        {
            var bounds = this.ClientBounds;
            // Too short to draw a usable scale.
            if (bounds.Height < 4)
            {
                return;
            }

            if (showHint)
            {
                // Square play/pause button of hit-test size, padded from the left edge and centred
                // vertically.
                this.playButtonBounds = new Rectangle(
                    bounds.X + UIElementSize.StandardPadding * 2,
                    bounds.Y + (bounds.Height / 2 - ScaledRendering.HitTestSize / 2),
                    ScaledRendering.HitTestSize,
                    ScaledRendering.HitTestSize);

                dc.DrawImage(
                    timeService.IsAnimating ? PelroZoGraphicResources.PauseButton : PelroZoGraphicResources.PlayButton,
                    playButtonBounds);

                // Moves the scale to the right of the button, leaving two paddings on each side of
                // it.
                bounds.X += UIElementSize.StandardPadding * 4 + ScaledRendering.HitTestSize;
                bounds.Width -= UIElementSize.StandardPadding * 4 + ScaledRendering.HitTestSize;
            }

            // Stored before any mapping call, because DateTimeToLocal, LocalToDateTime and
            // GetTickHeight all read pickerBounds.
            this.pickerBounds = bounds;

            // Hour labels are sized to 28% of the strip height and quarter-hour labels to 15%.
            using (var bigFont = IndependentText.CreateFontToFitHeight(dc, FontSizing.ReadingFontFamily, bounds.Height * 0.28f, "XX"))
            using (var smallFont = IndependentText.CreateFontToFitHeight(dc, FontSizing.ReadingFontFamily, bounds.Height * 0.15f, "XX"))
            {
                var tickHeight = (int)(bounds.Height * 0.25);

                // Returns the band below the labels, which the current-time marker and centre
                // arrow below then use.
                bounds = DrawScale(dc, bounds, timeService.EffectiveInspectionTime, bigFont, smallFont);

                var width = (int)ScaledRendering.MM(1);
                var nowX = (int)DateTimeToLocal(DateTime.UtcNow);

                // Cleared on each draw so a tap hits the jump target only while an arrow is
                // visible.
                nowButtonBounds = Rectangle.Empty;

                var filledBrush = new SkyDemonSolidBrush(SkyDemonColorTable.InstrumentMagentaLineColor);
                var outlinePen = new SkyDemonPen(ColorUtility.Black);

                // The current time lies left of the visible scale: a left-pointing triangle is
                // drawn at the edge. Its tip is at the edge, its base is 40% of the band height
                // inward, and its base is 0.48 of the band height tall.
                if (nowX < bounds.X)
                {
                    var size = bounds.Height * 0.4f;
                    nowButtonBounds = new Rectangle(
                        bounds.X, bounds.Y, ScaledRendering.HitTestSize, bounds.Height);

                    var middle = bounds.Y + bounds.Height / 2;
                    dc.DrawPolygon(new []
                    {
                        new PointF(bounds.X, middle),
                        new PointF(bounds.X + size, middle - (size * 0.6f)),
                        new PointF(bounds.X + size, middle + (size * 0.6f))
                    },
                        filledBrush,
                        outlinePen);
                }
                else if (nowX > bounds.Right)
                {
                    var size = bounds.Height * 0.4f;
                    nowButtonBounds = new Rectangle(
                        bounds.Right - ScaledRendering.HitTestSize, bounds.Y, ScaledRendering.HitTestSize, bounds.Height);

                    var middle = bounds.Y + bounds.Height / 2;
                    dc.DrawPolygon(new[]
                    {
                        new PointF(bounds.Right, middle),
                        new PointF(bounds.Right - size, middle + (size * 0.6f)),
                        new PointF(bounds.Right - size, middle - (size * 0.6f))
                    },
                        filledBrush,
                        outlinePen);
                }
                else
                {
                    // Marker length falls off with distance from the centre, like the scale ticks.
                    var eachTickHeight = (int)GetTickHeight(bounds.Height, nowX);

                    dc.DrawLine(
                        new SkyDemonPen(SkyDemonColorTable.InstrumentMagentaLineColor, width) { RoundEnds = true },
                        new PointF(nowX, bounds.Y + bounds.Height / 2 - eachTickHeight / 2),
                        new PointF(nowX, bounds.Y + bounds.Height / 2 + eachTickHeight / 2));
                }

                var center = bounds.X + bounds.Width / 2;
                var downTicksSize = tickHeight * 0.7f;
                var downTicksRect = new RectangleF(center - downTicksSize / 2, bounds.Y, downTicksSize, tickHeight);
                // Marks the centre, where EffectiveInspectionTime is drawn; the arrow is 0.7 ×
                // 0.25 of the strip height wide and 0.25 tall.
                InstrumentDrawingUtilities.DrawUpArrow((Graphics)dc, downTicksRect);
            }
        }

        float GetTickHeight(float scaleHeight, float x)
        {
            // Distance from the centre as a fraction of half the width, capped at 1 for points at
            // or beyond the edge.
            var rawDiff = Math.Min(Math.Abs(
                (pickerBounds.X + pickerBounds.Width / 2) - x) / (pickerBounds.Width / 2f), 1);

            // The cosine of that fraction in radians gives 1 at the centre, about 0.88 halfway out
            // and about 0.54 at the edge or beyond.
            var ratio = (float)Math.Cos(rawDiff);

            return scaleHeight * ratio;
        }

        Rectangle DrawScale(DrawingContext dc, Rectangle bounds, DateTime time, Font hourFont, Font minuteFont)
        {
            // Number of whole hours that fit the width. For example, 600 px at 90 px per hour
            // gives 7, so ticks span ±7 hours around middleTime, more than the half-width on
            // either side.
            var steps = (int)Math.Ceiling(bounds.Width / pixelsPerHour);

            dc.Save();
            // Clipping to pickerBounds keeps labels off the play button; Restore at the end undoes
            // it.
            dc.ClipToRect(this.pickerBounds);

            var now = time.TimeOfDay;
            // Rounds the inspection time up to the next whole hour so ticks fall on exact quarter
            // hours.
            now = TimeSpan.FromHours(Math.Ceiling(now.TotalHours));
            DateTime middleTime = time.Date + now;

            bool drewDate = false;

            var markerPen = new SkyDemonPen(this.ForeColor, ScaledRendering.MM(1)) { RoundEnds = true };
            var linePen = new SkyDemonPen(ColorUtility.FromArgb(128, this.ForeColor), ScaledRendering.MM(.25f));

            using (var hourLinePath = new Android.Graphics.Path())
            using (var minuteLinePath = new Android.Graphics.Path())
            {
                var timeExtents = dc.MeasureText("XX", hourFont);
                var timeLowerY = (int)(timeExtents.Height * 0.9);
                // Reserves space above the ticks for the hour labels, which are drawn just above
                // each tick.
                bounds.Y += timeLowerY;
                bounds.Height -= timeLowerY;
                bounds.Height -= UIElementSize.StandardPadding;

                using (var bigFont = FontSizing.CreateReadingFont(SdFontSize.ExtraHuge))
                {
                    for (int index = -steps * 60; index <= steps * 60; index += 15)
                    {
                        // Ticks are positioned in UTC, then converted for display. The
                        // hour/quarter choice, labels and midnight detection all use the converted
                        // time.
                        var time2 = DateTime.SpecifyKind(middleTime.AddMinutes(index), DateTimeKind.Utc);
                        var nowX = (int)DateTimeToLocal(time2);
                        time2 = FormattingOptions.Default.ConvertDateTime(time2);

                        var tickHeight = GetTickHeight(bounds.Height, nowX);

                        var rect = new Rectangle(
                            bounds.X,
                            bounds.Y + bounds.Height / 2 - (int)tickHeight / 2,
                            bounds.Width,
                            (int)tickHeight);

                        var textRect = rect;

                        // Includes ticks up to 5 mm outside the scale so labels cut by the edges
                        // still appear partly, trimmed by the clip.
                        if (nowX >= bounds.X - ScaledRendering.MM(5) &&
                            nowX <= bounds.Right + ScaledRendering.MM(5))
                        {
                            // Hour lines and quarter lines go into separate paths. They are
                            // stroked once after the loop with a 1 mm solid pen and a 0.25 mm
                            // half-transparent pen respectively, so the lines are painted over the
                            // labels.
                            if (time2.Minute == 0)
                            {
                                hourLinePath.AddLineSegment(new PointF(nowX, rect.Y), new PointF(nowX, rect.Bottom));
                            }
                            else
                            {
                                minuteLinePath.AddLineSegment(new PointF(nowX, textRect.Y), new PointF(nowX, textRect.Bottom));
                            }

                            var color = time2.Minute == 0 ? ColorUtility.Black : ColorUtility.Gray;
                            var text = time2.Minute == 0 ? time2.Hour.ToString("00", System.Globalization.CultureInfo.InvariantCulture) : time2.Minute.ToString("00", System.Globalization.CultureInfo.InvariantCulture);

                            var thisFont = time2.Minute == 0 ? hourFont : minuteFont;

                            var textExtents = dc.MeasureText(text, thisFont);

                            var extentsRect = new Rectangle(
                                (int)nowX - textExtents.Width / 2,
                                rect.Y - textExtents.Height,
                                textExtents.Width,
                                textExtents.Height);

                            dc.DrawText(text, thisFont, extentsRect, TextHAlign.Center, TextVAlign.Middle, false, color, ColorUtility.Transparent);
                        }

                        // Midnight ticks get the previous day's name to their left and the next
                        // day's to their right. These are drawn even when the tick is outside the
                        // visible range.
                        if (time2.Hour == 0 && time2.Minute == 0)
                        {
                            var insidePaddng = (int)(pixelsPerHour * 0.2);
                            var dayColor = ColorUtility.FromArgb(100, ColorUtility.DarkBlue);
                            var yesterdayText = time2.AddMinutes(-1).ToString("dddd");
                            var ydTextExtents = dc.MeasureText(yesterdayText, bigFont);

                            var extentsRect2 = new Rectangle(
                                (int)nowX - ydTextExtents.Width - insidePaddng / 2,
                                bounds.Y + bounds.Height / 2 - ydTextExtents.Height / 2,
                                ydTextExtents.Width,
                                ydTextExtents.Height);

                            dc.DrawText(yesterdayText, bigFont, extentsRect2, TextHAlign.Center, TextVAlign.Middle, false, dayColor, ColorUtility.Transparent);
                            // Records whether any day name falls inside the band; if none does, a
                            // centred fallback is drawn.
                            drewDate = drewDate || bounds.IntersectsWith(extentsRect2);

                            var tmrwText = time2.AddMinutes(1).ToString("dddd");
                            ydTextExtents = dc.MeasureText(tmrwText, bigFont);

                            var extentsRect3 = new Rectangle(
                                (int)nowX + insidePaddng / 2,
                                bounds.Y + bounds.Height / 2 - ydTextExtents.Height / 2,
                                ydTextExtents.Width,
                                ydTextExtents.Height);

                            dc.DrawText(tmrwText, bigFont, extentsRect3, TextHAlign.Center, TextVAlign.Middle, false, dayColor, ColorUtility.Transparent);
                            drewDate = drewDate || bounds.IntersectsWith(extentsRect3);
                        }
                    }

                    if (!drewDate)
                    {

                        var dayColor = ColorUtility.FromArgb(100, ColorUtility.DarkBlue);
                        // Shows the inspection time's converted weekday and day of month as "dddd
                        // d".
                        var otherText = FormattingOptions.Default.ConvertDateTime(DateTime.SpecifyKind(time, DateTimeKind.Utc)).ToString("dddd d");
                        dc.DrawText(otherText, bigFont, bounds, TextHAlign.Center, TextVAlign.Middle, false, dayColor, ColorUtility.Transparent);
                    }
                }

                dc.DrawPath(hourLinePath, null, markerPen);
                dc.DrawPath(minuteLinePath, null, linePen);

                dc.Restore();
                return bounds;
            }
        }

        float DateTimeToLocal(DateTime time)
        {
            var travel = time - timeService.EffectiveInspectionTime;
            // Maps a time to a pixel: the centre of pickerBounds plus the hours from
            // EffectiveInspectionTime times pixelsPerHour. For example, 30 minutes later, with the
            // centre at 300 and 90 px per hour, gives 345.
            return (pickerBounds.X + pickerBounds.Width / 2) +
                (float)(travel.TotalHours * pixelsPerHour);
        }

        DateTime LocalToDateTime(float x)
        {
            // Exact inverse of DateTimeToLocal: 345 maps back to 300 and then to +0.5 hours.
            x -= (pickerBounds.X + pickerBounds.Width / 2);
            x /= pixelsPerHour;
            TimeSpan travel = TimeSpan.FromHours(x);
            return timeService.EffectiveInspectionTime + travel;
        }

        /// <summary>
        /// The view's own area in local coordinates, starting at 0,0.
        /// </summary>
        Rectangle ClientBounds { get { return new Rectangle(0, 0, Width, Height); } }
    }
}
