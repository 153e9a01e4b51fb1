/*
 * Draws a partial compass wheel that turns with the current track beneath a fixed marker, with a
 * bug for the bearing to the course guard's target and a numeric readout below it. The constructor
 * subscribes the same handler to position, track, course, target and option changes, and each of
 * them runs CalculateFields. CalculateFields recomputes the track and the bug, converting them to
 * magnetic when that display type is chosen, and requests a redraw only when AreNumbersDifferent
 * reports a change. Dispose removes the same handlers. DrawBackground paints the dark disc and
 * DrawForeground draws the ticks, labels, bug, marker and readouts; both use GetWheelMetrics, so
 * they share the same geometry.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Navigation.Instruments
{
  class WheelTrackInstrument : InstrumentBase
  {
    private CourseGuard courseGuard;
    private NavigationData navigationData;
    private MagneticDeclination magneticDeclination;
    private InstrumentOptions instrumentOptions;

    private Bitmap backgroundBitmap = null;

    /// <summary>
    /// NaN means no usable track, and DrawForeground then shows the no-data flag. A NaN bug means
    /// no bearing to the target is available, so no bug is drawn.
    /// </summary>
    private float heading = float.NaN;
    private float bug = float.NaN;

    public WheelTrackInstrument(CourseGuard courseGuard, NavigationData navigationData,
      MagneticDeclination magneticDeclination, InstrumentOptions instrumentOptions)
    {
      this.courseGuard = courseGuard;
      this.navigationData = navigationData;
      this.magneticDeclination = magneticDeclination;
      this.instrumentOptions = instrumentOptions;

      // Capture events that mean the required information may have changed
      navigationData.GetPositionMonitor(0.25).ValueChanged += new EventHandler(OnDependentItemChanged);
      navigationData.GetTrackMonitor(1f).ValueChanged += new EventHandler(OnDependentItemChanged);
      courseGuard.CourseChanged += new EventHandler(OnDependentItemChanged);
      courseGuard.TargetPositionChanged += new EventHandler(OnDependentItemChanged);
      instrumentOptions.OptionsChanged += new EventHandler(OnDependentItemChanged);

      CalculateFields();
    }

    public override void Dispose()
    {
      navigationData.GetPositionMonitor(0.25).ValueChanged -= new EventHandler(OnDependentItemChanged);
      navigationData.GetTrackMonitor(1f).ValueChanged -= new EventHandler(OnDependentItemChanged);
      courseGuard.CourseChanged -= new EventHandler(OnDependentItemChanged);
      courseGuard.TargetPositionChanged -= new EventHandler(OnDependentItemChanged);
      instrumentOptions.OptionsChanged -= new EventHandler(OnDependentItemChanged);

      if (backgroundBitmap != null)
      {
        backgroundBitmap.Dispose();
        backgroundBitmap = null;
      }

      base.Dispose();
    }

    /// <summary>
    /// The marker is 6% of the width tall and 70% of that wide, centred at the top. The wheel is a
    /// square as wide as the bounds, pushed down by 40% of the marker height so the marker overlaps
    /// its rim. For example, a width of 200 gives a marker 12 tall and 8.4 wide, and the wheel
    /// starts 4 pixels down, since (int)4.8 is 4.
    /// </summary>
    private void GetWheelMetrics(Rectangle bounds, out RectangleF wheelBounds, out RectangleF markerBounds)
    {
      float markerSize = bounds.Width * 0.06f;

      float markerWidth = markerSize * 0.7f;
      markerBounds = new RectangleF(bounds.X + bounds.Width / 2 - markerWidth / 2, bounds.Y, markerWidth, markerSize);
      wheelBounds = new RectangleF(bounds.X, bounds.Y + (int)(markerSize * 0.4), bounds.Width, bounds.Width);
    }

    protected override void DrawBackground(DrawingContext context, Rectangle bounds)
    {
      RectangleF wheelBounds, markerBounds;

      GetWheelMetrics(bounds, out wheelBounds, out markerBounds);

      // An alpha of 229 gives a nearly opaque black disc.
      using (SkyDemonSolidBrush brush = new SkyDemonSolidBrush(Color.FromArgb(229, 0, 0, 0)))
        context.DrawEllipse(wheelBounds, brush, null);
    }

    protected override void DrawForeground(DrawingContext context, Rectangle bounds)
    {
      RectangleF wheelBounds, markerBounds;
      GetWheelMetrics(bounds, out wheelBounds, out markerBounds);

      if (float.IsNaN(heading))
      {
        // The flag covers the area from the top of the wheel to the bottom of the bounds.
        RectangleF dataBounds = new RectangleF(wheelBounds.X, wheelBounds.Y, wheelBounds.Width, bounds.Bottom - wheelBounds.Y);
        InstrumentDrawingUtilities.DrawNoDataFlag(context.Graphics, dataBounds);
        return;
      }

      // diameter holds half the wheel width and is used as the radius for every point below.
      float diameter = wheelBounds.Width / 2;
      PointF circleCenter = new PointF(wheelBounds.X + wheelBounds.Width / 2, wheelBounds.Y + wheelBounds.Height / 2);

      // The pen scales with the wheel but never gets thinner than the standard thin pen.
      float penSize = Math.Max(diameter * 0.01f, ScaledRendering.ThinPenSize);

      // Only ticks within about 40 degrees either side of the track are drawn, snapped to
      // multiples of 5. For a track of 123, 83 / 5 * 5 = 80 and 163 / 5 * 5 = 160. For a track of
      // 12, -28 becomes -25, because integer division truncates towards zero; the wrap below
      // corrects such negative angles.
      int lower = (Convert.ToInt32(heading - 40) / 5) * 5;
      int upper = (Convert.ToInt32(heading + 40) / 5) * 5;

      SkyDemonPen whitePen = new SkyDemonPen(ColorUtility.White, penSize);
      using (GraphicsPath path = new GraphicsPath())
      {
        using (Font baseFont = IndependentText.CreateFontToFitHeight(FontSizing.ReadingFontFamily, diameter * 0.08f, "12"))
        {
          using (Font specialFont = FontSizing.CreateFontVariant(baseFont, true, false, 1.1f))
          {
            for (int i = lower; i <= upper; i += 5)
            {
              // Each tick is placed relative to the track, so the scale turns as the track
              // changes.
              float angleDiff = i - heading;

              // Ticks are drawn every 5 degrees. Ticks at multiples of 10 are longer (2.5% of the
              // radius against 1.5%) and get a label.
              float relativeLength = (i % 10 == 0 ? 0.025f : 0.015f);
              PointF p1 = PolygonUtilities.GetCirclePoint(circleCenter, diameter, angleDiff);
              PointF p2 = PolygonUtilities.GetCirclePoint(circleCenter, diameter * (1 - relativeLength), angleDiff);
              path.AddLineSegment(p1, p2);

              if (i % 10 == 0)
              {
                // Labels are wrapped into the range 0 to 359, so -20 becomes 340 and 370 becomes
                // 10.
                int angle = i % 360;
                while (angle < 0)
                  angle += 360;
                string text = InstrumentDrawingUtilities.GetDegreesText(angle);
                // Multiples of 90 are drawn in a 1.1-times larger font and in yellow.
                Font font = (i % 90 == 0 ? specialFont : baseFont);
                Color color = i % 90 == 0 ? ColorUtility.Yellow : ColorUtility.White;
                Size textSize = IndependentText.MeasureTextSingleLine(context, text, font);
                // Labels sit just inside 97% of the radius. They are pulled in by half the text
                // height scaled by |cos(track)| or by half the text width scaled by |sin(track)|,
                // whichever is larger. For a track of 0, the pull is half the text height.
                float offset = diameter * 0.97f - Math.Max((float)(Math.Abs(Math.Cos(heading * Math.PI / 180)) * textSize.Height * 0.5),
                  (float)(Math.Abs(Math.Sin(heading * Math.PI / 180)) * textSize.Width * 0.5));
                PointF p3 = PolygonUtilities.GetCirclePoint(circleCenter, offset, angleDiff);
                IndependentText.DrawTextSingleLine(context, text, font, Point.Round(new PointF(p3.X - textSize.Width / 2, p3.Y - textSize.Height / 2)), color);
              }
            }
          }
        }

        // All tick segments are gathered into one path and stroked in a single call.
        context.DrawPath(path, null, whitePen);
      }

      // The bug sits at 1.07 times the radius, outside the tick ring, at its angle relative to the
      // track.
      float bugHeight = diameter * 1.07f;

      if (!float.IsNaN(bug))
      {
        InstrumentDrawingUtilities.DrawCompassRoseBug(context, circleCenter, bugHeight, bugHeight, bugHeight * 0.05f, bug - heading, penSize * 1.3f);
      }

      DrawCompassRoseMarker(context, markerBounds);

      using (Font headingFont = instrumentOptions.CreateDataFont())
      {
        // Draw the numeric reading below the wheel
        bool bugAligned = !float.IsNaN(bug) && BearingUtilities.AreAnglesClose(heading, bug, 1);

        string headingText = FormattingOptions.Default.FormatAngle(heading, false);
        Size textSize = Size.Ceiling(IndependentText.MeasureTextSingleLine(context, headingText, headingFont));

        // The readout box is the text widened by 1.5 times the standard padding and centred under
        // the wheel at the bottom of the bounds. It is then grown by 1 mm and raised by 0.5 mm
        // around the text.
        textSize.Width += (int)(UIElementSize.StandardPadding * 1.5);
        textSize.Height -= (int)ScaledRendering.MM(0.5f);
        Rectangle headingDrawingBounds = new Rectangle((int)circleCenter.X - textSize.Width / 2, bounds.Bottom - textSize.Height, textSize.Width, textSize.Height);
        Color headingTextColor = bugAligned ? ColorUtility.Lime : ColorUtility.White;

        headingDrawingBounds.Height += (int)ScaledRendering.MM(1.0f);
        headingDrawingBounds.Y -= (int)ScaledRendering.MM(0.5f);
        context.DrawText(headingText, headingFont, headingDrawingBounds, TextHAlign.Center, TextVAlign.Middle, false, headingTextColor);

        // While the bug is set but not aligned, the bug bearing is written in a font 0.8 times the
        // size, in magenta, beside the readout. It goes on the left or the right as IsToTheLeftOf
        // decides, with a gap of 1% of the radius.
        if (!float.IsNaN(bug) && !BearingUtilities.AreAnglesClose(heading, bug, 1))
        {
          int spacing = (int)(diameter * 0.01f);
          using (Font bugFont = FontSizing.CreateFontVariant(headingFont, false, false, 0.8f))
          {
            headingText = FormattingOptions.Default.FormatAngle(bug, false);
            textSize = IndependentText.MeasureTextSingleLine(context, headingText, bugFont);

            Point textPosition = new Point(
              BearingUtilities.IsToTheLeftOf(heading, bug)
              ? headingDrawingBounds.Left - textSize.Width - spacing
              : headingDrawingBounds.Right + spacing,
              bounds.Bottom - textSize.Height);

            IndependentText.DrawTextSingleLine(context, headingText, bugFont, textPosition,
              SkyDemonColorTable.InstrumentMagentaLineColor, textSize);
          }
        }
        else
        {
          DrawGrippers(context, wheelBounds);
        }
      }
    }

    /// <summary>
    /// Draws the fixed pointer as a down arrow inside the marker bounds from GetWheelMetrics.
    /// </summary>
    public static void DrawCompassRoseMarker(DrawingContext context, RectangleF bounds)
    {
      InstrumentDrawingUtilities.DrawDownArrow(context.Graphics, bounds);
    }

    private void DrawGrippers(DrawingContext context, RectangleF bounds)
    {
    }

    private void AddGripperToPath(GraphicsPath path, PointF p, float gripperSize)
    {
    }

    /// <summary>
    /// Builds a tab outline that is open at the bottom, with its top corners cut off by 1 mm. It
    /// fills the shape black and strokes it with DrawLines, so the bottom edge gets no white line.
    /// </summary>
    private void DrawReadingBackground(DrawingContext graphics, RectangleF originalBounds)
    {
      RectangleF drawingBounds = originalBounds;

      float moodSwingRoom = ScaledRendering.MM(1.0f);

      PointF[] path = new PointF[] {
        new PointF(drawingBounds.X, drawingBounds.Bottom),
        new PointF(drawingBounds.X, drawingBounds.Y + moodSwingRoom),
        new PointF(drawingBounds.X + moodSwingRoom, drawingBounds.Y),
        new PointF(drawingBounds.Right - moodSwingRoom, drawingBounds.Y),
        new PointF(drawingBounds.Right, drawingBounds.Y + moodSwingRoom),
        new PointF(drawingBounds.Right, drawingBounds.Bottom)
      };

      graphics.DrawPolygon(path,
        new SkyDemonSolidBrush(ColorUtility.Black), (SkyDemonPen)null);
      graphics.DrawLines(new SkyDemonPen(ColorUtility.White), path);
    }

    private void OnDependentItemChanged(object sender, EventArgs e)
    {
      CalculateFields();
    }

    /// <summary>
    /// Declination is computed only in magnetic mode with a known position, otherwise it is NaN.
    /// Subtracting NaN therefore makes the track NaN when magnetic mode has no position, and the
    /// no-data flag is shown. The declination warning is discarded.
    /// </summary>
    private void CalculateFields()
    {
      MagneticDeclinationWarning dummyWarning;
      float declination = (instrumentOptions.TrackDisplayType == TrackDisplayType.DegreesMagnetic && navigationData.Position != EarthPosition.Unknown)
        ? magneticDeclination.CalculateDeclination(DateTime.Now,
          (float)navigationData.Position.LatitudeInDegrees, (float)navigationData.Position.LongitudeInDegrees, 0, out dummyWarning)
        : float.NaN;

      float newBugValue = float.NaN;
      // A bearing to the target needs both the target and the current position. Rhumb-line courses
      // use a rhumb-line heading, and all other cases use a great-circle heading.
      if (courseGuard.TargetPosition != EarthPosition.Unknown && navigationData.Position != EarthPosition.Unknown)
      {
        // Calculate bearing pointer to target waypoint if set 
        if (courseGuard.Course != null && courseGuard.Course.CourseType == CourseType.RhumbLine)
          newBugValue = (float)RhumbLine.CalculateHeading(navigationData.Position, courseGuard.TargetPosition);
        else
          newBugValue = (float)GreatCircle.CalculateHeading(navigationData.Position, courseGuard.TargetPosition);

        if (instrumentOptions.TrackDisplayType == TrackDisplayType.DegreesMagnetic)
          newBugValue -= declination;
      }

      float newHeadingValue = navigationData.Track;
      if (instrumentOptions.TrackDisplayType == TrackDisplayType.DegreesMagnetic)
        newHeadingValue -= declination;

      // Only repaint if a value has changed
      if (AreNumbersDifferent(newBugValue, bug, 0.9) ||
        AreNumbersDifferent(newHeadingValue, heading, 0.9))
      {
        bug = newBugValue;
        heading = newHeadingValue;

        RequestRedraw();
      }
    }

    /// <summary>
    /// The ellipse size is 21 times the height of "00" in the heading font, and the visible height
    /// is 15% of that, truncated. For example, a height of 12 gives 252 and 37.
    /// </summary>
    public void GetRequiredSize(Graphics graphics, out float ellipseSize, out float visibleHeight)
    {
      using (Font headingReadingFont = instrumentOptions.CreateHeadingFont())
      {
        ellipseSize = graphics.MeasureString("00", headingReadingFont).Height * 21;
        visibleHeight = (int)(ellipseSize * 0.15);
      }
    }
  }
}
