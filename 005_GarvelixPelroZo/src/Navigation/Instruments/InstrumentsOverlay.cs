/*
 * Draws a position readout centred along the top of the map and, when the instrument options
 * enable it, a direction indicator centred along the bottom. The indicator is either a wheel or a
 * course correction indicator. The DisplayStyle setter switches between the two: it builds the
 * chosen instrument on first use, routes its redraw requests to Invalidate and disposes the one it
 * replaces. Draw stores the bounds of both instruments, and WouldLikeGesture and TouchTap test
 * taps against those stored bounds, so taps are only matched after a draw. GetFollowBounds reports
 * the map area left above the indicator, using a cached height that style and option changes
 * clear.
 */
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using System;
using System.Drawing;

namespace Garvelix.PelroZo.Navigation.Instruments
{
  /// <summary>
  /// An overlay that draws the various in-flight instruments onto the map control.
  /// </summary>
  class InstrumentsOverlay : MapOverlay
  {

    private ApplicationEnvironment environment;
    private NavigationServices navigationServices;
    private Garvelix.Aviation.DataManager dataManager;
    MapView mapControl;

    /// <summary>
    /// Initializes a new instance of the <see cref="InstrumentsOverlay"/> class.
    /// </summary>
    public InstrumentsOverlay(ApplicationEnvironment environment, MapView mapControl)
    {
      this.environment = environment;
      this.navigationServices = environment.InFlightServices;
      this.dataManager = environment.DataManager;
      this.mapControl = mapControl;

      Visibility = MapOverlayVisibility.VisibleWhenNoTouch;

      Layer = 50;
      position = new PositionInstrument(dataManager.WaypointManager, navigationServices, dataManager.MagneticDeclination, environment.Options.InstrumentOptions, environment.Options.MappingOptions);

      position.BackgroundColor = Color.FromArgb(180, Color.Black);

      position.RedrawRequested += new EventHandler(OnRedrawRequested);
      position.PositionClick += new EventHandler(OnPositionClick);

      // Starts from a value outside the enum so the next assignment always differs and the setter
      // builds the first indicator; if the stored style equalled the field's default, the setter
      // would skip and leave no track instrument.
      displayStyle = (DirectionIndicatorDisplayStyle)(-1);
      DisplayStyle = environment.Options.InstrumentOptions.DirectionIndicatorDisplayStyle;

      environment.Options.InstrumentOptions.OptionsChanged += new EventHandler(OnOptionsChanged);
    }

    /// <summary>
    /// Cached indicator height for GetFollowBounds; 0 means not yet measured, and each style or
    /// option change resets it to force a new measurement.
    /// </summary>
    private int trackHeight = 0;

    private PositionInstrument position;

    private InstrumentBase trackInstrument;
    private WheelTrackInstrument wheel;
    private CourseCorrectionIndicator cci;

    /// <summary>
    /// Moves the redraw subscription from the old instrument to the new one and invalidates once;
    /// disposing the old instrument is left to the DisplayStyle setter.
    /// </summary>
    private InstrumentBase TrackInstrument
    {
      get { return trackInstrument; }
      set 
      {
        if (value != trackInstrument)
        {
          if (trackInstrument != null)
            trackInstrument.RedrawRequested -= OnRedrawRequested;
          trackInstrument = value;

          OnRedrawRequested(this, EventArgs.Empty);

          if (trackInstrument != null)
            trackInstrument.RedrawRequested += OnRedrawRequested;
        }
      }
    }

    private DirectionIndicatorDisplayStyle displayStyle;
    
    private DirectionIndicatorDisplayStyle DisplayStyle
    {
      get { return displayStyle; }
      set 
      {
        if (value != displayStyle)
        {
          displayStyle = value;
          // Kept so the replaced instrument is disposed only after TrackInstrument has unhooked
          // its redraw handler and taken the new one.
          InstrumentBase trackBeforeChange = TrackInstrument;

          if (displayStyle == DirectionIndicatorDisplayStyle.Wheel)
          {
            if (wheel == null)
            {
              wheel = new WheelTrackInstrument(navigationServices.CourseGuard, navigationServices.NavigationData, dataManager.MagneticDeclination, environment.Options.InstrumentOptions);
            }

            TrackInstrument = wheel;
            // Only the current style's instrument is kept, so switching back later builds a fresh
            // one.
            cci = null;

          }
          else if (displayStyle == DirectionIndicatorDisplayStyle.Cci)
          {
            if (cci == null)
            {
              cci = new CourseCorrectionIndicator(navigationServices.CourseGuard, navigationServices.NavigationData, environment.Options.InstrumentOptions);
            }

            TrackInstrument = cci;
            wheel = null;
          }
          else
            throw new NotSupportedException();

          if (trackBeforeChange != null)
            trackBeforeChange.Dispose();

          trackHeight = 0;
        }
      }
    }

    private void OnPositionClick(object sender, EventArgs e)
    {
      // Anchors the menu at the bottom centre of the readout as last drawn; bounds X 300, width
      // 200 and bottom 60 give (400, 60).
      environment.Interface.ShowShortcutMenu(Map, new Point(positionBounds.X + positionBounds.Width / 2, positionBounds.Bottom));
    }

    private void OnOptionsChanged(object sender, EventArgs e)
    {
      DisplayStyle = environment.Options.InstrumentOptions.DirectionIndicatorDisplayStyle;
      trackHeight = 0;
    }

    private void OnRedrawRequested(object sender, EventArgs e)
    {
      Invalidate();
    }

    Rectangle positionBounds = new Rectangle();
    Rectangle trackBounds = new Rectangle();

    protected internal override void Draw(OverlayRenderEventArgs e, DrawingContext context, FontCache mapFonts, bool printing)
    {
      // The instruments measure and draw with GDI+ (context.Graphics), so over a canvas they draw
      // on a bitmap of the map's size.
      if (context.Graphics == null)
      {
        Rectangle client = mapControl.ClientRectangle;
        // A zero or negative Right or Bottom draws nothing; otherwise this method runs again
        // against the bitmap context, whose Graphics is set.
        if (client.Right > 0 && client.Bottom > 0)
          context.DrawWithGraphics(new Size(client.Right, client.Bottom), bitmapContext => Draw(e, bitmapContext, mapFonts, printing));
        return;
      }

      Size positionSize = position.GetRequiredSize(context.Graphics);

      // Centres the readout at the top edge: client X 0, width 800 and a required width of 200
      // give X = 0 + 400 - 100 = 300.
      positionBounds = new Rectangle(
        mapControl.ClientRectangle.X + mapControl.ClientRectangle.Width / 2 - positionSize.Width / 2,
        mapControl.ClientRectangle.Y,
        positionSize.Width,
        positionSize.Height);

      if (positionBounds.Width > 0 && positionBounds.Height > 0)
        position.Draw(context, positionBounds);

      // When the indicator is hidden, trackBounds becomes empty so taps at its former place fall
      // through.
      if (environment.Options.InstrumentOptions.ShowDirectionIndicator)
      {
        if (DisplayStyle == DirectionIndicatorDisplayStyle.Wheel)
        {
          float w;
          float h;
          wheel.GetRequiredSize(context.Graphics, out w, out h);

          // The float size is rounded to whole pixels, and the tap tests reuse these bounds.
          trackBounds = Rectangle.Round(new RectangleF(
            (mapControl.ClientRectangle.Width / 2) - w / 2,
            mapControl.ClientRectangle.Bottom - h,
            w,
            h));

          trackInstrument.Draw(context, trackBounds);
        }
        else
        {

          Size size = cci.GetRequiredSize(context.Graphics);

          trackBounds = Rectangle.Round(new RectangleF(
            (mapControl.ClientRectangle.Width / 2) - size.Width / 2,
            mapControl.ClientRectangle.Bottom - size.Height,
            size.Width,
            size.Height));

          cci.Draw(context, trackBounds);
        }
      }
      else
      trackBounds = Rectangle.Empty;
    }

    /// <summary>
    /// Get the bounds within which other overlays can draw as if these overlay instruments weren't there.
    /// </summary>
    /// <param name="bounds">The current bounds of the map.</param>
    /// <returns>The remaining bounds.</returns>
    public Rectangle GetFollowBounds(Rectangle bounds)
    {
      // Measures on a throwaway 1×1 bitmap because no drawing surface is at hand; the result stays
      // cached until trackHeight is zeroed again.
      if (trackHeight == 0 && environment.Options.InstrumentOptions.ShowDirectionIndicator)
      {
        using (System.Drawing.Bitmap measureBitmap = new System.Drawing.Bitmap(1, 1))
        using (Graphics graphics = Graphics.FromImage(measureBitmap))
        {

          if (DisplayStyle == DirectionIndicatorDisplayStyle.Wheel)
          {
            float w;
            float h;
            wheel.GetRequiredSize(graphics, out w, out h);
            trackHeight = (int)h;
          }
          else
          {
            // The course correction indicator's height is taken as one line of the data font
            // measured on sample text, not from the instrument itself.
            using (Font font = environment.Options.InstrumentOptions.CreateDataFont())
            {
              using (TextFormattingInformation format = TextFormattingInformation.CreateFormattingInformation(false, false, StringAlignment.Center, StringAlignment.Center, false))
              {
                Size textSize = IndependentText.MeasureText(graphics, "abc", font, format);
                trackHeight = textSize.Height;
              }
            }
          }
        }
      }

      // A 600-pixel map with a 120-pixel wheel leaves 480.
      bounds.Height -= trackHeight;
      return bounds;
    }

    public override bool WouldLikeGesture(MapGestureType type, PointF location, object data)
    {

      if (type == MapGestureType.Tap && positionBounds.Contains(new Point((int)location.X, (int)location.Y)))
        return true;

      if (type == MapGestureType.Tap && trackBounds.Contains(new Point((int)location.X, (int)location.Y)))
      {
        if (DisplayStyle == DirectionIndicatorDisplayStyle.Wheel)
        {
          // The wheel claims only taps inside a circle of radius Width/2, centred Width/2 below
          // its top: with bounds (300, 480, 200, 200) the centre is (400, 580), and a tap at (310,
          // 490), about 127 pixels away, goes to the base class.
          int cx = trackBounds.X + trackBounds.Width / 2;
          int cy = trackBounds.Y + trackBounds.Width / 2;

          if (PolygonUtilities.CalculateDistance(location, new PointF(cx, cy)) <= trackBounds.Width / 2)
            return true;
        }
        else
          return true;
      }

      return base.WouldLikeGesture(type, location, data);
    }

    public override void  TouchTap(PointF pointf)
    {
      Point point = Point.Round(pointf);
 	    if (positionBounds.Contains(point))
        position.NotifyClick(point);
      else if (trackBounds.Contains(point))
      {
        // Picks the opposite of the style stored in the options. The field is set before the
        // option is written back, so any OptionsChanged this raises finds the style already
        // matching and only clears trackHeight.
        DirectionIndicatorDisplayStyle style =
          environment.Options.InstrumentOptions.DirectionIndicatorDisplayStyle == DirectionIndicatorDisplayStyle.Cci ? DirectionIndicatorDisplayStyle.Wheel : DirectionIndicatorDisplayStyle.Cci;
        DisplayStyle = style;
        environment.Options.InstrumentOptions.DirectionIndicatorDisplayStyle = style;
      }
    }
  }
}
