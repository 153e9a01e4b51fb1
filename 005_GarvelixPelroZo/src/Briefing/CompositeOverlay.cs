/*
 * Draws a composite weather layer on the map from cached input tiles and keeps it in step with the
 * inspection time, the map view and the weather options. Map, time, option and tile-availability
 * events drive Showing and ReloadInputTiles, which pick the input tiles for the current 15-minute
 * slot, and UpdateOnscreenTiles, which keeps one onscreen tile per visible grid cell.
 * RenderNecessaryTiles then renders, on a background task, only the cells whose result is missing
 * or stale, and hands the outputs back to their onscreen tiles. The same grids answer hit tests,
 * and a key or small "i" button is drawn along the bottom edge and reacts to taps and long
 * presses.
 */
using Garvelix.Aviation;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Garvelix.PelroZo.Briefing
{
  class CompositeOverlay : MapOverlay
  {
    public event EventHandler ShowOptions;

    CompositeTileManager tileManager;

    WeatherTimeService timeService;

    WeatherWarningOptions weatherOptions;

    /// <summary>
    /// Input tiles for the slot in use; it is cleared whenever the layer stops showing.
    /// </summary>
    List<CompositeWeatherInputTile> loadedInputTiles;

    /// <summary>
    /// Keyed by tile origin in whole degrees (longitude, latitude), the same points that
    /// CompositeTileManager.GetTilePositionsFromRegion yields.
    /// </summary>
    Dictionary<Point, OnscreenTile<CompositeWeatherOutputTile>> onscreenTiles;

    /// <summary>
    /// The render in progress; a new render cancels it before starting, and it is set back to null
    /// once a render's task completes.
    /// </summary>
    CompositeWeatherTileRenderer renderer;

    private bool showing;

    private bool keyVisible;

    /// <summary>
    /// Reset at the start of every Draw and set again only when a key or button is drawn, so taps
    /// are tested against what was last drawn.
    /// </summary>
    private Rectangle keyButtonBounds;

   

    public CompositeOverlay(CompositeTileManager tileManager, WeatherTimeService timeService, WeatherWarningOptions weatherOptions)
    {
      this.tileManager = tileManager;
      this.timeService = timeService;
      this.weatherOptions = weatherOptions;

      this.Layer = 14;

      this.loadedInputTiles = new List<CompositeWeatherInputTile>();
      this.onscreenTiles = new Dictionary<Point, OnscreenTile<CompositeWeatherOutputTile>>();

      // Each subscription made here is removed in Dispose.
      timeService.TimeUpdated += OnTimeUpdated;
      tileManager.TileAvailabilityChanged += OnTileAvailabilityChanged;

      weatherOptions.OptionsChanged += OnDependentItemChanged;
    }

    public override void Dispose()
    {
      timeService.TimeUpdated -= OnTimeUpdated;
      tileManager.TileAvailabilityChanged -= OnTileAvailabilityChanged;

      weatherOptions.OptionsChanged -= OnDependentItemChanged;

      base.Dispose();
    }

    protected virtual void OnShowOptions(EventArgs e)
    {
      ShowOptions?.Invoke(this, e);
    }

    public Rectangle KeyBounds
    {
      get { return keyButtonBounds; }
    }

    public bool KeyVisible
    {
      get
      {
        return keyVisible;
      }
      set
      {
        if (value != keyVisible)
        {
          keyVisible = value;
          Invalidate();
        }
      }
    }


    private bool Showing
    {
      get
      {
        return showing;
      }
      set
      {
        if (value != showing)
        {
          showing = value;
          // When turned on, input tiles are loaded without rendering because UpdateOnscreenTiles
          // renders straight after, once the onscreen tiles exist.
          if (value)
          {
            ReloadInputTiles(false);
            UpdateOnscreenTiles();
          }
          else
          {
            UnloadAllTiles();
          }
        }
      }
    }

    private void ReloadInputTiles(bool triggerRender)
    {
      DateTime timestamp = CompositeTileManager.GetTimestampFromTime(
        timeService.EffectiveInspectionTime);

      // Copied into a list at once because GetTilesForTimestamp enumerates the manager's live list
      // lazily.
      var tilesForTime = new List<CompositeWeatherInputTile>(
        tileManager.GetTilesForTimestamp(timestamp));

      // Falls back by one slot only; if the earlier slot is empty too, every loaded tile is
      // removed below.
      if (tilesForTime.Count == 0)
      {
        // back to previous time
        timestamp = timestamp.AddMinutes(-15);

        tilesForTime = new List<CompositeWeatherInputTile>(
          tileManager.GetTilesForTimestamp(timestamp));
      }

      bool changed = false;

      // remove
      for (int i = loadedInputTiles.Count - 1; i >= 0; i--)
      {
        var tile = loadedInputTiles[i];

        // Input tiles do not override Equals, so this is a reference check, which works because
        // both lists hold the manager's own instances.
        if (!tilesForTime.Contains(tile))
        {
          loadedInputTiles.RemoveAt(i);
          changed = true;
        }
      }

      // add
      foreach (var tile in tilesForTime)
      {
        if (!loadedInputTiles.Contains(tile))
        {
          loadedInputTiles.Add(tile);
          changed = true;
        }
      }

      // re-render all if any changed
      if (triggerRender && changed)
      {
        RenderNecessaryTiles();
      }
    }

    /// <summary>
    /// Any type other than FlyableAboveCloud, including Off, produces personal threshold
    /// parameters; the visibilities are truncated to whole numbers by the casts.
    /// </summary>
    public static CompositeWeatherParameters CreateParameters(WeatherWarningOptions weatherOptions)
    {
      if (weatherOptions.CompositeType == CompositeWeatherType.FlyableAboveCloud)
      {
        return new CompositeWeatherCloudTopsParameters(weatherOptions.GoodCloudTops);
      }
      else
      {
        return new CompositeWeatherPersonalThresholdParameters(
          goodCloudbase: weatherOptions.GoodOvercastBrokenCloudBase,
          goodVisibility: (int)weatherOptions.GoodHorizontalVisibility,
          marginalCloudbase: weatherOptions.MarginalOvercastBrokenCloudBase,
          marginalVisibility: (int)weatherOptions.MarginalHorizontalVisibility);
      }
    }

    private CompositeWeatherParameters CreateParameters()
    {
      return CreateParameters(this.weatherOptions);
    }

    /// <summary>
    /// Runs in three guarded stages: collect the requests, cancel any earlier render, then run the
    /// new render and store its results. An exception in any stage is logged and ends the call, so
    /// the failure does not reach the event handler that called it.
    /// </summary>
    private async void RenderNecessaryTiles()
    {
      if (this.Projection == null)
      {
        return;
      }

      CompositeWeatherParameters parameters = this.CreateParameters();

      var requestsList = new List<CompositeWeatherTileRequest>();

      try
      {
        double pixelsPerMile = this.Projection.RoughPixelsPerNauticalMile;

        foreach (var pair in onscreenTiles)
        {
          var inputTile = FindInputTileForPositon(pair.Key);

          // can be null
          if (inputTile != null)
          {
            var onscreenTile = pair.Value;

            int pixelSpacing = CompositeWeatherTileRenderer.GetPixelSpacing(pixelsPerMile, pair.Key.Y, inputTile.GridPixelSize.Width);

            // A cell is rendered again when it has no result, its input tile was replaced, the
            // zoom changed its pixel spacing, or the weather options no longer match the
            // parameters the result was rendered with.
            if (onscreenTile.Result == null || onscreenTile.Result.InputTile != inputTile || 
              onscreenTile.Result.PixelSpacing != pixelSpacing || IsResultExpired(onscreenTile.Result, parameters))
            {
              requestsList.Add(new CompositeWeatherTileRequest(inputTile, pixelSpacing));
            }
          }
          else
          {
            // not available
            pair.Value.SetResult(null, 0);
          }
        }

        // With nothing to render, the call returns here and any render already running is left to
        // finish.
        if (requestsList.Count == 0)
        {
          return;
        }
      }
      catch (Exception ex)
      {
        CrashReporter.LogException(ex, "Averted stage 1 in RenderNecessaryTiles");
        return;
      }

      // just in case it turns out we have a renderer already
      if (this.renderer != null)
      {
        try
        {
          this.renderer.CancellationTokenSource.Cancel();
        }
        catch (Exception ex)
        {
          CrashReporter.LogException(ex, "Averted stage 2 in RenderNecessaryTiles");
          return;
        }
      }

      var tempRequests = requestsList.ToArray();

      var newRenderer = new CompositeWeatherTileRenderer(tempRequests, parameters);

      this.renderer = newRenderer;
      // The renderer is captured in a local so the rest of the method works on this render even if
      // a later call replaces the field meanwhile.
      await System.Threading.Tasks.Task.Run(() =>
      {
        newRenderer.Run(newRenderer.CancellationTokenSource.Token);
      });

      this.renderer = null;

      try
      {
        // A cancelled render's outputs are disposed rather than shown, since a newer render was
        // started for the same cells.
        if (newRenderer.CancellationTokenSource.IsCancellationRequested)
        {
          // dispose of the output tiles
          foreach (var outputTile in newRenderer.OutputTiles)
          {
            outputTile.Dispose();
          }

          return;
        }
      }
      catch (Exception ex)
      {
        CrashReporter.LogException(ex, "Averted stage 3 in RenderNecessaryTiles");
        return;
      }

      // enter the results as necessary
      var outputTiles = newRenderer.OutputTiles;

      int outputQueueIndex = 0;

      try
      {
        foreach (var outputTile in outputTiles)
        {
          // find the onscreen tile
          OnscreenTile<CompositeWeatherOutputTile> onscreenTile;

          // The view may have moved while rendering; outputs whose cell is no longer onscreen are
          // disposed, and the rest get increasing queue indexes in output order.
          if (this.onscreenTiles.TryGetValue(outputTile.InputTile.Position, out onscreenTile))
          {
            onscreenTile.SetResult(outputTile, outputQueueIndex++);
          }
          else
          {
            // not interested; get rid of it
            outputTile.Dispose();
          }
        }
      }
      catch (Exception ex)
      {
        CrashReporter.LogException(ex, "Averted stage 4 in RenderNecessaryTiles");
      }
    }

    private bool IsResultExpired(CompositeWeatherOutputTile result, CompositeWeatherParameters parameters)
    {
      // The result's parameters must match those built from the current options, otherwise the
      // result counts as expired.
      return !(result.Parameters.MatchWith(parameters));
    }

    /// <summary>
    /// Linear scan of the loaded input tiles returning the first with this origin, or null when the
    /// current slot has no tile there.
    /// </summary>
    private CompositeWeatherInputTile FindInputTileForPositon(Point position)
    {
      foreach (CompositeWeatherInputTile tile in this.loadedInputTiles)
      {
        if (tile.Position == position)
        {
          return tile;
        }
      }

      return null;
    }


    /// <summary>
    /// A rescan of the cache may have added, replaced or removed tiles for the current slot, so the
    /// loaded set is matched again and changed cells are rendered.
    /// </summary>
    private void OnTileAvailabilityChanged(object sender, EventArgs e)
    {
      ReloadInputTiles(true);
    }

    private void OnTimeUpdated(object sender, EventArgs e)
    {
      if (this.Showing)
      {
        ReloadInputTiles(true);
      }
    }

    protected internal override void OnAddedToMap()
    {
      base.OnAddedToMap();

      // Both handlers are removed in OnRemovedFromMap, which also hides the layer and the key.
      Map.Projection.VisibleAreaChanged += OnVisibleAreaChanged;
      Map.Projection.ScaleChanged += OnMapScaleChanged;

      EvaluateShowing();
    }

    protected internal override void OnRemovedFromMap()
    {
      Map.Projection.VisibleAreaChanged -= OnVisibleAreaChanged;
      Map.Projection.ScaleChanged -= OnMapScaleChanged;

      this.Showing = false;
      this.KeyVisible = false;

      base.OnRemovedFromMap();
    }

    private void OnMapScaleChanged(object sender, EventArgs e)
    {
      // The tile set is refreshed first; the loop below then applies the new opacity to every
      // onscreen tile.
      OnVisibleAreaChanged(sender, e);

      float opacity = GetOpacityFromScale(Map.Projection.Scale);

      foreach (var onscreenTile in this.onscreenTiles.Values)
      {
        onscreenTile.Opacity = opacity;
      }
    }

    private void UnloadAllTiles()
    {
      // get rid of onscreen tiles
      UnloadOnscreenTilesNotInSet(new HashSet<Point>());

      this.loadedInputTiles.Clear();

      Invalidate();
    }

    private void OnVisibleAreaChanged(object sender, EventArgs e)
    {
      if (Map != null && weatherOptions.CompositeType != CompositeWeatherType.Off)
      {
        UpdateOnscreenTiles();
      }
    }

    private void OnDependentItemChanged(object sender, EventArgs e)
    {
      var changed = EvaluateShowing();

      // If Showing changed, its setter has already reloaded or unloaded; when the layer stays
      // shown, changed options are applied by re-rendering, because IsResultExpired then flags the
      // stale cells.
      if (this.Showing && !changed)
      {
        UpdateOnscreenTiles();
      }
    }

    private bool EvaluateShowing()
    {
      bool oldShowing = this.Showing;

      // Uses the same condition as OnVisibleAreaChanged, so the layer shows only while attached to
      // a map with a composite type other than Off.
      bool willShow = Map != null 
        && weatherOptions.CompositeType != CompositeWeatherType.Off;

      this.Showing = willShow;

      return willShow != oldShowing;
    }

    public void NotifyUserTurnedOnFlyableConditions()
    {
      // The introduction is shown at most once in 30 days and opens the key; inside that period
      // the key is collapsed to its button instead. The time is stored before the message is
      // shown.
      if (DateTime.UtcNow.Subtract(weatherOptions.LastShownCompositeIntroduction).TotalDays >= 30)
      {
        weatherOptions.LastShownCompositeIntroduction = DateTime.UtcNow;
        this.KeyVisible = true;

        string message = string.Format(LanguageStrings.NoticeCompositeIntroduction, LanguageStrings.WindowPlanningOptions);
        UserInterfaceServices.Instance.ShowMessage(message);
      }
      else
      {
        this.KeyVisible = false;
      }
    }

    private void UnloadOnscreenTilesNotInSet(HashSet<Point> set)
    {
      // Positions are collected first because the dictionary cannot be changed while it is being
      // enumerated.
      List<Point> unloadUs = new List<Point>();

      foreach (var pair in this.onscreenTiles)
      {
        if (!set.Contains(pair.Key))
        {
          unloadUs.Add(pair.Key);
        }
      }

      foreach (var position in unloadUs)
      {
        var onscreenTile = this.onscreenTiles[position];

        onscreenTiles.Remove(position);

        // The result is cleared before the tile is told it was removed.
        onscreenTile.SetResult(null, 0);

        onscreenTile.NotifyRemoved();
      }
    }

    private void UpdateOnscreenTiles()
    {
      var desiredSet = new HashSet<Point>(CompositeTileManager.GetTilePositionsFromRegion(Map.Projection.ClippingRegion));

      // figure out which onscreen tiles we don't need any more
      UnloadOnscreenTilesNotInSet(desiredSet);

      // add new onscreen tiles for any required
      float opacity = GetOpacityFromScale(Map.Projection.Scale);

      foreach (var position in desiredSet)
      {
        if (!this.onscreenTiles.ContainsKey(position))
        {
          OnscreenTile<CompositeWeatherOutputTile> onscreenTile =
            new OnscreenTile<CompositeWeatherOutputTile>(this, position, new Size(5, 5));

          this.onscreenTiles[position] = onscreenTile;

          onscreenTile.NotifyAdded();

          onscreenTile.Opacity = opacity;
        }
      }

      RenderNecessaryTiles();
    }

    /// <summary>
    /// Fades in linearly between the two scales: 250000 or less gives 0, 500000 or more gives 1,
    /// and for example 375000 gives (375000 - 250000) / 250000 = 0.5.
    /// </summary>
    internal static float GetOpacityFromScale(double scale)
    {
      if (scale <= 250000)
      {
        return 0;
      }

      float opacity = 1;

      if (scale < 500000)
      {
        opacity = ((float)scale - 250000f) / 250000f;
      }

      return opacity;
    }

    protected internal override void Draw(OverlayRenderEventArgs e, DrawingContext context, FontCache mapFonts, bool printing)
    {
      this.keyButtonBounds = Rectangle.Empty;

      // not required
      if (weatherOptions.CompositeType == CompositeWeatherType.Off)
        return;

      // At zero opacity nothing is drawn, including the coverage limits.
      if (GetOpacityFromScale(e.Projection.Scale) == 0)
        return;

      foreach (var onscreenTile in this.onscreenTiles.Values)
      {
        onscreenTile.Draw(context, e.Projection);
      }

      // render no-data-available region
      RainfallOverlay.DrawCoverageLimits(e.Context, e.Projection, CompositeTileManager.CoveredRegion);
    }

    protected internal override void DrawKey(OverlayRenderEventArgs e, FontCache mapFonts)
    {
      // The key's scale limit is the same value at which GetOpacityFromScale reaches zero, so the
      // key is hidden whenever the tiles are.
      if (weatherOptions.CompositeType == CompositeWeatherType.Off 
        || e.Projection.Scale <= 250000 || this.timeService.IsAnimating)
      {
        return;
      }

      RectangleF clientBounds = e.Projection.GetClientBoundsInPlatformCoordinates();

      DrawKey(e.Context, clientBounds, mapFonts);
    }

    private void DrawKey(DrawingContext context, RectangleF clientBounds, FontCache mapFonts)
    {
      if (this.KeyVisible)
      {
        CompositeWeatherParameters parameters = CreateParameters();

        keyButtonBounds = parameters.DrawKey(context, Rectangle.Round(clientBounds), mapFonts);
      }
      else
      {
        Color themeColor = ColorUtility.FromArgb(44, 133, 243);
        Color themeBorderColor = ColorUtility.FromArgb(32, 91, 218);

        int pixels = ScaledRendering.HitTestSize;
        // The button is centred horizontally, and its top sits three quarters of its size above
        // the bottom edge, so a quarter of the circle lies below the client bounds.
        RectangleF keyRegion = new RectangleF(clientBounds.X + clientBounds.Width / 2 - pixels / 2, clientBounds.Bottom - (int)(pixels * 0.75f), pixels, pixels);

        this.keyButtonBounds = Rectangle.Round(keyRegion.Round());

        float BWBorder = ScaledRendering.MM(1);

        context.DrawEllipse(keyButtonBounds, new SkyDemonSolidBrush(ColorUtility.White), null);
        context.DrawEllipse(keyButtonBounds, null, new SkyDemonPen(themeBorderColor));

        // The bounds are cut to 80% of their height, measured from the top, before the font is
        // fitted; the field keeps this shorter height, and hit testing uses it.
        keyButtonBounds.Height = (int)(keyButtonBounds.Height * 0.8);
        using (Font mappingFont = Planning.RouteDrawing.CreateSerifFontToFitHeight(context, "i",
          keyButtonBounds.Height - 1))
        {
          context.DrawText("i", mappingFont, keyButtonBounds, TextHAlign.Center, TextVAlign.Middle, false, themeColor);
        }
      }
    }

    public override bool WouldLikeGesture(MapGestureType type, PointF location, object data)
    {
      if (type == MapGestureType.Tap || type == MapGestureType.LongPress)
      {
        // Only taps and long presses inside the key or button are claimed; anything else goes to
        // the base overlay.
        if (keyButtonBounds.Contains(Point.Round(location)))
        {
          return true;
        }
      }

      return base.WouldLikeGesture(type, location, data);
    }

    public override void TouchTap(PointF point)
    {
      if (keyButtonBounds.Contains(Point.Round(point)))
      {
        KeyVisible = !KeyVisible;
      }
    }

    public override void TouchLongPress(PointF point)
    {
      if (keyButtonBounds.Contains(Point.Round(point)))
      {
        OnShowOptions(EventArgs.Empty);
      }
    }

    /// <summary>
    /// A fixed projection used only by GetOffsetInTile, so grid offsets do not depend on the
    /// current map view.
    /// </summary>
    private static MercatorProjection projection = new MercatorProjection(96)
    {
      Scale = 2000000,
      ClientBounds = new RectangleF(0, 0, 1000, 1000),
      CentrePoint = Garvelix.Mapping.EarthPosition.SkyDemon
    };

    /// <summary>
    /// Maps a position to the index of its first channel value in a row-major, channel-interleaved
    /// grid. The grid's width is measured along the position's latitude and its height along the
    /// position's longitude, and the position's distances from the west and north edges become
    /// fractions of those that are floored to pixels. For example, with a width of 100, 3 channels
    /// and pixel (4, 2), the offset is 2*100*3 + 4*3 = 612. Returns -1 when the offset falls
    /// outside the data array.
    /// </summary>
    public static int GetOffsetInTile(Garvelix.Aviation.Weather.Forecasts.ProjectedDataGrid grid, Garvelix.Mapping.EarthPosition position)
    {
      // get distance between start boundary of the grid and the position
      Garvelix.Mapping.EarthPosition gridStart = new Garvelix.Mapping.EarthPosition(grid.Region.LongitudeStart, (double)position.LatitudeInDegrees);

      Garvelix.Mapping.EarthPosition gridNorth = new Garvelix.Mapping.EarthPosition(position.LongitudeInDegrees, grid.Region.FurthestNorth);

      float horizontalDistance = PolygonUtilities.CalculateDistance(projection.WorldToLocalPlatform(gridStart),
          projection.WorldToLocalPlatform(new Garvelix.Mapping.EarthPosition(grid.Region.LongitudeStart + grid.Region.LongitudeSpan, (double)position.LatitudeInDegrees)));

      float verticalDistance = PolygonUtilities.CalculateDistance(projection.WorldToLocalPlatform(gridNorth),
        projection.WorldToLocalPlatform(new Garvelix.Mapping.EarthPosition(position.LongitudeInDegrees, grid.Region.FurthestSouth)));

      // grid space -- start and distance between position and start
      float horz1 = PolygonUtilities.CalculateDistance(projection.WorldToLocalPlatform(gridStart),
          projection.WorldToLocalPlatform(position));

      float vert1 = PolygonUtilities.CalculateDistance(projection.WorldToLocalPlatform(gridNorth),
          projection.WorldToLocalPlatform(position));

      // convert to pixel coordinates
      Point pixelPosition = Point.Round(new PointF((int)Math.Floor((double)(horz1 / horizontalDistance * grid.Width)), (int)Math.Floor((double)(vert1 / verticalDistance * grid.Height))));

      int gridOffset = pixelPosition.Y * grid.Width * grid.Channels.Length + pixelPosition.X * grid.Channels.Length;

      if (gridOffset < 0 || gridOffset >= grid.Data.Length)
      {
        return -1;
      }

      return gridOffset;
    }

    public static object HitTest(CompositeWeatherInputTile inputTile, 
      Garvelix.Mapping.EarthPosition position, CompositeWeatherParameters parameters,  CompositeHitTestFlags flags)
    {
      // then can look in this grid to get the values
      Garvelix.Aviation.Weather.Forecasts.ProjectedDataGrid grid;

      int offset;

      try
      {
        // The whole grid is loaded from the file on each call.
        grid = inputTile.GetBitmap(null);

        offset = GetOffsetInTile(grid, position);

        if (offset == -1)
        {
          throw new InvalidOperationException();
        }
      }
      catch
      {
        return "Image data could not be loaded.";
      }

      return parameters.HitTest(inputTile, grid, offset, flags);
    }

    public override IEnumerable<object> HitTest(PointF point, bool enlargeRectangles)
    {
      if (!Showing)
      {
        return base.HitTest(point, enlargeRectangles);
      }

      // Finds the single tile containing the point in the current slot; when there is none, the
      // base overlay's results are returned instead.
      Garvelix.Mapping.EarthPosition position = Map.Projection.LocalToWorldPlatform(point);
      
      Point tilePosition = CompositeTileManager.GetTilePositionFromPosition(position);
      
      var inputTile = FindInputTileForPositon(tilePosition);

      if (inputTile == null)
      {
        return base.HitTest(point, enlargeRectangles);
      }

      return new object[] { HitTest(inputTile, position, this.CreateParameters(), CompositeHitTestFlags.MainMap) };
    }

    /// <summary>
    /// Lets other code in the assembly ask for a redraw, since Invalidate is protected.
    /// </summary>
    internal void RequestInvalidate()
    {
      Invalidate();
    }
  }
}
