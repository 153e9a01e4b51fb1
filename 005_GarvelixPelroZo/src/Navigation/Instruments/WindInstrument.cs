/*
 * Shows the wind at the aircraft's position and altitude from the atmospheric model. It can show
 * either the direction and speed with a wind symbol, or the headwind/tailwind and crosswind
 * components relative to the track. SetText rebuilds the texts when altitude, position, forecast
 * data or the display mode change, and when the track changes, but the track only counts in
 * component mode. A click switches between the two modes. The drawing overrides reuse the base
 * layout: the heading area shows component arrows, and the reading area shows two numbers or a
 * wind symbol turned against the map projection's rotation.
 */
using System;
using System.Drawing;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;

namespace Garvelix.PelroZo.Navigation.Instruments
{
  class WindInstrument : SimpleInstrumentBase
  {
    private NavigationData navigationData;
    private AtmosphericModelManager atmosphericModel;
    private InstrumentOptions options;
    private MercatorProjection mapProjection = null;

    private WindInstrumentDisplayMode displayMode;
    /// <summary>
    /// SetText caches the wind here, and the drawing overrides read it. Invalid means no wind is
    /// known.
    /// </summary>
    private Velocity windValue = Velocity.Invalid;

    /// <summary>
    /// WindText also acts as a marker: while HeadingText equals it, DrawHeading draws plain text
    /// instead of arrows.
    /// </summary>
    private const string WindText = "WIND";
    private const string HeadText = "HDWND";
    private const string TailText = "TLWND";

    public WindInstrument(NavigationData navigationData, AtmosphericModelManager atmosphericModel, InstrumentOptions options)
      : base(options, WindText, "250/17")
    {
      this.navigationData = navigationData;
      this.atmosphericModel = atmosphericModel;
      this.options = options;

      navigationData.GetAltitudeMonitor(100).ValueChanged += new EventHandler(OnDependentItemChanged);
      navigationData.GetPositionMonitor(2).ValueChanged += new EventHandler(OnDependentItemChanged);
      // Track changes go to a separate handler, because they only affect component mode.
      navigationData.GetTrackMonitor(5).ValueChanged += new EventHandler(OnHeadingChanged);
      atmosphericModel.ForecastDataChanged += new EventHandler<ForecastDataEventArgs>(OnForecastDataChanged);

      SetText();
    }

    private void OnForecastDataChanged(object sender, ForecastDataEventArgs e)
    {
      OnDependentItemChanged(sender, e);
    }

    public MercatorProjection MapProjection
    {
      get
      {
        return mapProjection;
      }
      
      // Moves the RotationChanged subscription from the old projection to the new one; null is
      // allowed on either side.
      set
      {
        if (value != mapProjection)
        {
          if (mapProjection != null)
            mapProjection.RotationChanged -= OnMapRotationChanged;
          
          mapProjection = value;

          if (mapProjection != null)
            mapProjection.RotationChanged += OnMapRotationChanged;
        }
      }
    }

    /// <summary>
    /// Rotation only turns the wind symbol, so the texts stay the same and only a redraw is needed.
    /// </summary>
    private void OnMapRotationChanged(object sender, EventArgs e)
    {
      RequestRedraw();
    }

    private void OnHeadingChanged(object sender, EventArgs e)
    {
      if (DisplayMode == WindInstrumentDisplayMode.ComponentValue)
        SetText();
    }

    public override void Dispose()
    {
      navigationData.GetAltitudeMonitor(100).ValueChanged -= new EventHandler(OnDependentItemChanged);
      navigationData.GetPositionMonitor(2).ValueChanged -= new EventHandler(OnDependentItemChanged);
      navigationData.GetTrackMonitor(5).ValueChanged -= new EventHandler(OnHeadingChanged);
      atmosphericModel.ForecastDataChanged -= new EventHandler<ForecastDataEventArgs>(OnForecastDataChanged);
      base.Dispose();
    }

    public WindInstrumentDisplayMode DisplayMode
    {
      get
      {
        return displayMode;
      }

      set
      {
        if (value != displayMode)
        {
          displayMode = value;
          SetText();
        }
      }
    }

    private void OnDependentItemChanged(object sender, EventArgs e)
    {
      SetText();
    }

    protected override void DrawHeading(DrawingContext context, Font headingFont, Rectangle bounds)
    {
      // The components are speed times the cosine and sine of the track-to-wind angle, with
      // 0.0174532924 converting degrees to radians. For 20 knots at 60 degrees, this gives about
      // 10 head and 17.3 cross.
      if (DisplayMode == WindInstrumentDisplayMode.ComponentValue && HeadingText != WindText)
      {
        if (!float.IsNaN(navigationData.Track))
        {
          double angleDifference = BearingUtilities.GetDifference(navigationData.Track, windValue.Direction);
          double headArrow = windValue.Speed * Math.Cos(angleDifference * 0.0174532924f);
          double sideArrow = windValue.Speed * Math.Sin(angleDifference * 0.0174532924f);
          
          float distance = bounds.Height * 0.3f;
          float arrowSize = bounds.Height * 0.15f;

          // The head arrow is vertical at the left quarter, passing top then bottom when the head
          // component is positive and reversed otherwise. Components under 1 get no arrow.
          if (Math.Abs(headArrow) >= 1)
          {
            PointF top = new PointF(bounds.X + bounds.Width * 0.25f, bounds.Y + bounds.Height / 2 - distance);
            PointF bottom = new PointF(bounds.X + bounds.Width * 0.25f, bounds.Y + bounds.Height / 2 + distance);
            context.DrawArrow(ColorUtility.Yellow, headArrow > 0 ? top : bottom, (headArrow > 0 ? bottom : top), arrowSize);
          }

          if (Math.Abs(sideArrow) >= 1)
          {
            // The cross arrow is horizontal at the right quarter, passing left then right when the
            // component is negative and reversed otherwise.
            PointF left = new PointF(bounds.X + bounds.Width * 0.75f - distance, bounds.Y + bounds.Height / 2);
            PointF right = new PointF(bounds.X + bounds.Width * 0.75f + distance, bounds.Y + bounds.Height / 2);
            context.DrawArrow(ColorUtility.Yellow, sideArrow < 0 ? left : right, (sideArrow < 0 ? right : left), arrowSize);
          }
        }
      }
      else
      {
        base.DrawHeading(context, headingFont, bounds);
      }
    }

    protected override void DrawReading(DrawingContext context, Font dataFont, Rectangle bounds)
    {
      // In component mode the reading holds two numbers separated by a space, such as "12 8". They
      // are drawn in the left and right halves of the area.
      if (DisplayMode == WindInstrumentDisplayMode.ComponentValue && 
        ReadingText.IndexOf(' ') != -1)
      {
        string part1 = ReadingText.Substring(0, ReadingText.IndexOf(' '));
        string part2 = ReadingText.Substring(ReadingText.IndexOf(' ') + 1);
        context.DrawText(part1, dataFont, new Rectangle(bounds.X, bounds.Y, bounds.Width / 2, bounds.Height), TextHAlign.Center, TextVAlign.Middle, false, ColorUtility.White, ColorUtility.Transparent);
        context.DrawText(part2, dataFont, new Rectangle(bounds.Right - bounds.Width / 2, bounds.Y, bounds.Width / 2, bounds.Height), TextHAlign.Center, TextVAlign.Middle, false, ColorUtility.White, ColorUtility.Transparent);
        return;
      }

      if (ReadingText.Length == 0)
      { 
        base.DrawReading(context, dataFont, bounds);
        return;
      }

      // The direction is reduced by the map rotation so the symbol lines up with a rotated map.
      // The symbol's radius is 45% of the area height.
      Velocity realValue = windValue;
      if (MapProjection != null)
        realValue.Direction -= MapProjection.Rotation;

      WeatherDrawing.DrawWind(
        context,
        new PointF(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2),
        (int)(bounds.Height * 0.45),
        realValue,
        ColorUtility.White, ColorUtility.Transparent);
    }

    protected internal override void NotifyClick(Point point)
    {
      if (DisplayMode == WindInstrumentDisplayMode.WindValue)
        DisplayMode = WindInstrumentDisplayMode.ComponentValue;
      else
        DisplayMode = WindInstrumentDisplayMode.WindValue;
    }

    private void SetText()
    {
      // If the position, altitude or track is missing, the heading resets to WIND and the reading
      // is emptied, which makes the base class show the no-data flag.
      if (navigationData.Position == EarthPosition.Unknown || float.IsNaN(navigationData.Altitude) || float.IsNaN(navigationData.Track))
      {
        HeadingText = WindText;
        ReadingText = string.Empty;
        return;
      }

      // The altitude is truncated to whole units before the model is queried, at the current UTC
      // time.
      windValue = atmosphericModel.GetWind(DateTime.UtcNow,
        navigationData.Position, VerticalPosition.Altitude((int)navigationData.Altitude));

      if (windValue == Velocity.Invalid)
      {
        HeadingText = WindText;
        ReadingText = string.Empty;
        return;
      }

      // The wind mode heading reads direction/speed, such as "250/17", with the speed converted
      // and rounded by "n0". The reading "wind" only has to be non-empty so that DrawReading draws
      // the symbol.
      if (DisplayMode == WindInstrumentDisplayMode.WindValue)
      {
        string speed = FormattingOptions.Default.ConvertSpeed(windValue.Speed).ToString("n0");
        HeadingText = FormattingOptions.Default.FormatAngle(windValue.Direction, false) + "/" + speed;
        ReadingText = "wind";
      }
      else
      {
        double angleDifference = BearingUtilities.GetDifference(navigationData.Track, windValue.Direction);
        double headArrow = windValue.Speed * Math.Cos(angleDifference * 0.0174532924f);
        double sideArrow = windValue.Speed * Math.Sin(angleDifference * 0.0174532924f);

        // When both components are inside ±2, the reading shows NIL under the plain WIND heading.
        if (headArrow < 2 && headArrow > -2 && sideArrow < 2 && sideArrow > -2)
        {
          HeadingText = WindText;
          ReadingText = "NIL";
        }
        else
        {
          // Both numbers are absolute values, so the arrows alone show direction. A heading of
          // "values" differs from WindText, which switches DrawHeading to arrows.
          string values = FormattingOptions.Default.ConvertSpeed(Math.Abs(headArrow)).ToString("n0") + " "
            + FormattingOptions.Default.ConvertSpeed(Math.Abs(sideArrow)).ToString("n0");
          HeadingText = "values";
          ReadingText = values;
        }
      }
    }
  }
}
