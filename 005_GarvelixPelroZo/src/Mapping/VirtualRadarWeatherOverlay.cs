/*
 * Draws weather onto a vertical route profile. Each background pass empties the shared list of
 * hit-test rectangles and, if the wind option is set, draws a grid of tailwind and headwind
 * arrows. Each foreground pass draws a column for every aerodrome found along the route. That
 * column shows fog, precipitation and cloud graphics taken from whichever cached TAF or METAR
 * applies at the inspection time. Wind arrows, TAFs and METARs all add rectangles to that one
 * list, and HitTest reads it. Any change in the subscribed sources only asks for a redraw.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using Android.Graphics;

using Garvelix.Aviation;
using Garvelix.Aviation.Weather;
using Garvelix.Mapping;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.Drawing;

using Bitmap = Android.Graphics.Bitmap;
using Color = System.Drawing.Color;
using Point = System.Drawing.Point;
using PointF = System.Drawing.PointF;

namespace Garvelix.PelroZo.Mapping
{
    /// <summary>
    /// Overlay whose state is per instance, except for the two pattern shaders, which all instances
    /// share.
    /// </summary>
    internal class VirtualRadarWeatherOverlay : VirtualRadarOverlay
    {
        /// <summary>
        /// Pixel width of each aerodrome's weather column, converted from 40 mm once at type load;
        /// GetWeatherBounds reads it.
        /// </summary>
        public static Int32 WEATHERWIDTH = (Int32)ScaledRendering.MM(40);
        /// <summary>
        /// Built once in the static constructor and shared by every instance; both tile modes
        /// repeat, so one 12x12 tile fills any rectangle it paints.
        /// </summary>
        static BitmapShader rainPattern;
        static BitmapShader snowPattern;
        Trip trip;
        DataManager dataManager;
        TafMetarContainer tafMetarContainer;
        WeatherWarningOptions weatherWarningOptions;
        AtmosphericModelManager atmosphericModel;
        /// <summary>
        /// Screen rectangle paired with what it shows: a wind description string, a Taf or a Metar.
        /// Only DrawBackground clears it, so it holds the latest background pass plus any
        /// foreground passes after it.
        /// </summary>
        List<KeyValuePair<RectangleF, Object>> inspectionObjects;

        #region Static initialization

        /// <summary>
        /// Renders each pattern once into a 12x12 ARGB bitmap; the canvas and context are disposed
        /// after drawing, while the bitmap stays with its shader.
        /// </summary>
        static VirtualRadarWeatherOverlay()
        {
            var rainBitmap = Bitmap.CreateBitmap(12, 12, Bitmap.Config.Argb8888);
            using (var rainCanvas = new Android.Graphics.Canvas(rainBitmap))
            using (var rainContext = new DrawingContext(rainCanvas))
            {
                DrawRainPattern(rainContext);
            }
            rainPattern = new BitmapShader(rainBitmap, Shader.TileMode.Repeat, Shader.TileMode.Repeat);

            var snowBitmap = Bitmap.CreateBitmap(12, 12, Bitmap.Config.Argb8888);
            using (var snowCanvas = new Android.Graphics.Canvas(snowBitmap))
            using (var snowContext = new DrawingContext(snowCanvas))
            {
                DrawSnowPattern(snowContext);
            }
            snowPattern = new BitmapShader(snowBitmap, Shader.TileMode.Repeat, Shader.TileMode.Repeat);
        }
        #endregion

        #region Public constructors

        /// <summary>
        /// Subscribes this instance to five events on the passed objects, so those sources hold
        /// references to it while the handlers stay attached.
        /// </summary>
        public VirtualRadarWeatherOverlay(Trip trip, DataManager dataManager, TafMetarContainer tafMetarContainer, WeatherWarningOptions weatherWarningOptions, AtmosphericModelManager atmosphericModel)
        {
            this.trip = trip;
            this.dataManager = dataManager;
            this.tafMetarContainer = tafMetarContainer;
            this.weatherWarningOptions = weatherWarningOptions;
            this.atmosphericModel = atmosphericModel;
            this.inspectionObjects = new List<KeyValuePair<RectangleF, Object>>();

            Visibility = MapOverlayVisibility.VisibleWhenNoTouch;

            // Subscriptions
            tafMetarContainer.MetarCacheChanged += OnMetarCacheChanged;
            tafMetarContainer.TafCacheChanged += OnTafCacheChanged;
            weatherWarningOptions.OptionsChanged += OnDependentItemChanged;
            atmosphericModel.InspectionDetailsChanged += OnDependentItemChanged;

            atmosphericModel.ForecastDataChanged += OnForecastDataChanged;
        }
        #endregion

        #region Private event handlers

        /// <summary>
        /// Forwards to the common redraw handler; this compiles only because the forecast arguments
        /// are usable as EventArgs.
        /// </summary>
        private void OnForecastDataChanged(object sender, ForecastDataEventArgs e)
        {
            OnDependentItemChanged(sender, e);
        }
        #endregion

        #region Public methods - overrides

        /// <summary>
        /// Linear scan of the rectangles from the last draw: every value whose rectangle contains
        /// the point is returned, in the order it was added, so overlapping items give several
        /// results and a miss gives an empty list.
        /// </summary>
        public override IEnumerable<Object> HitTest(PointF point)
        {
            var results = new List<Object>();
            foreach (var kvp in inspectionObjects)
                if (kvp.Key.Contains(point))
                    results.Add(kvp.Value);

            return results;
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Three flakes: an 8x8 at the origin, a 6x6 at (6,6) spanning y 6 to 12, and a 6x6 at
        /// (6,-6) spanning y -6 to 0, which reaches only the tile's top edge.
        /// </summary>
        private static void DrawSnowPattern(DrawingContext context)
        {
            DrawSnowflake(context, new RectangleF(0, 0, 8, 8));
            DrawSnowflake(context, new RectangleF(6, 6, 6, 6));
            DrawSnowflake(context, new RectangleF(6, -6, 6, 6));
        }

        /// <summary>
        /// Three white strokes through the bounds: one vertical through the centre and two
        /// diagonals, each running from 30% down one side to 30% up the other. The offset is
        /// truncated to whole pixels, giving 2 for a height of 8 (2.4) and 1 for a height of 6
        /// (1.8).
        /// </summary>
        private static void DrawSnowflake(DrawingContext context, RectangleF bounds)
        {
            var center = new PointF(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2);
            using (var path = new Path())
            {
                path.MoveTo(center.X, bounds.Y);
                path.LineTo(center.X, bounds.Bottom);
                path.MoveTo(bounds.X, bounds.Y + (Int32)(bounds.Height * 0.3));
                path.LineTo(bounds.Right, bounds.Bottom - (Int32)(bounds.Height * 0.3));
                path.MoveTo(bounds.Right, bounds.Y + (Int32)(bounds.Height * 0.3));
                path.LineTo(bounds.X, bounds.Bottom - (Int32)(bounds.Height * 0.3));

                var pen = new SkyDemonPen(ColorUtility.White);
                MapDrawingUtilities.StrokePath(context, path, pen);
            }
        }

        /// <summary>
        /// The third drop spans y -6 to 2, so only its lower 2 pixels land in the tile. Under
        /// repeat tiling those pixels sit at the top of each tile, where the (6,6) drop of the tile
        /// above is cut off at its bottom edge.
        /// </summary>
        private static void DrawRainPattern(DrawingContext context)
        {
            DrawRaindrop(context, new RectangleF(0, 0, 4, 8));
            DrawRaindrop(context, new RectangleF(6, 6, 4, 8));
            DrawRaindrop(context, new RectangleF(6, -6, 4, 8));
        }

        /// <summary>
        /// Builds a filled blue teardrop with its apex at top centre, straight sides and a rounded
        /// base. For a 4x8 box the radius is 2, so the sides end at y 6 and the arc oval spans y 6
        /// to 8.
        /// </summary>
        private static void DrawRaindrop(DrawingContext context, RectangleF bounds)
        {
            var radius = Math.Min(bounds.Width, bounds.Height) / 2;
            using (var path = new Path())
            {
                path.MoveTo(bounds.X + bounds.Width / 2, bounds.Y);
                path.LineTo(bounds.X, bounds.Bottom - radius);
                // Android sweeps positive angles clockwise on screen, so starting at 180 degrees
                // and sweeping -180 traces the lower half of the oval from left to right.
                path.ArcTo(new Android.Graphics.RectF(bounds.X, bounds.Bottom - radius, bounds.Right, bounds.Bottom), 180f, -180f);
                path.LineTo(bounds.X + bounds.Width, bounds.Bottom - radius);
                path.LineTo(bounds.X + bounds.Width / 2, bounds.Y);
                path.Close();

                var brush = new SkyDemonSolidBrush(ColorUtility.FromArgb(0, 0, 255));
                MapDrawingUtilities.FillPath(context, path, brush);
            }
        }
        #endregion

        #region Protected methods - overrides

        /// <summary>
        /// Clears the hit-test list on every background pass, even when wind is off, so stale wind,
        /// TAF and METAR rectangles never survive a redraw.
        /// </summary>
        protected internal override void DrawBackground(
            DrawingContext context,
            RectangleF clippingRectangle)
        {
            inspectionObjects.Clear();
            if (weatherWarningOptions.ShowWind)
                DrawWindsAloft(context, clippingRectangle);
        }

        /// <summary>
        /// Lays a grid of horizontal arrows over the visible part of the route. Rows sit at
        /// multiples of 1000 in altitude and columns at multiples of a distance step. Each arrow's
        /// length and direction show the wind component along the leg's track.
        /// </summary>
        private void DrawWindsAloft(
            DrawingContext context,
            RectangleF clippingRectangle)
        {
            // Rows must be at least 0.2 inch apart on screen.
            Int32 minimumBufferDistanceInDots = (Int32)(ScaledRendering.DotsPerInch * 0.2);

            // Determine visible altitudes
            Int32 minimumAltitude = (Int32)Math.Ceiling(VirtualRadar.LocalToWorldCore(new PointF(0, VirtualRadar.VerticalPixels)).Y / 1000) * 1000;
            // The lowest row is the visible bottom rounded up to a multiple of 1000, but never
            // below 1000; a bottom at -300 gives 0, which is raised to 1000.
            minimumAltitude = Math.Max(minimumAltitude, 1000);
            // The top is rounded down, so if the view is less than 1000 tall the row loop below
            // may draw nothing.
            Int32 maximumAltitude = (Int32)Math.Floor(VirtualRadar.LocalToWorldCore(new Point(0, 0)).Y / 1000) * 1000;
            Int32 altitudeInterval = 1000;
            
            // Screen y shrinks as altitude rises, so this difference is the pixel gap between
            // rows. At 96 dpi the minimum is 19 dots; if 1000 spans 8 pixels, the interval grows
            // to 3000 (24 pixels).
            while (VirtualRadar.WorldToLocalCore(0, minimumAltitude).Y - VirtualRadar.WorldToLocalCore(0, minimumAltitude + altitudeInterval).Y < minimumBufferDistanceInDots)
                altitudeInterval += 1000;

            // A direct cast, so parameters of any other type throw InvalidCastException here.
            var route = (PlannedRouteParameters)VirtualRadar.Results.Parameters;
            Int32 minimumArrowsPerLegMajorTick = (Int32)(ScaledRendering.DotsPerInch * 1.5);

            double distance = route.StartBufferDistance;
            double totalDistance = route.TotalDistance;
            // The starting step is 5 display distance units.
            double distanceInterval = FormattingOptions.Default.ConvertDistance(5);
            // Moves the first column right until it is on screen and pulls the last one back left
            // until it is too, one step at a time.
            while (VirtualRadar.WorldToLocalCore(distance, 0).X < clippingRectangle.X)
                distance += distanceInterval;
            while (VirtualRadar.WorldToLocalCore(totalDistance, 0).X > clippingRectangle.Right)
                totalDistance -= distanceInterval;
            // Widens the step by further 5-unit increments until columns are at least 1.5 inches
            // apart.
            while (VirtualRadar.WorldToLocalCore(distance + distanceInterval, 0).X - VirtualRadar.WorldToLocalCore(distance, 0).X < minimumArrowsPerLegMajorTick)
                distanceInterval += FormattingOptions.Default.ConvertDistance(5);
            // Snaps the first column back onto a grid anchored at StartBufferDistance, so columns
            // keep their route positions while the view scrolls. With a buffer of 0, a step of 10
            // and a start of 25, the remainder 5 moves it back to 20.
            double distanceRemainder = (distance - route.StartBufferDistance) % distanceInterval;
            if (distanceRemainder != 0)
                distance -= distanceRemainder;

            for (; distance <= totalDistance; distance += distanceInterval)
            {
                var position = VirtualRadar.Results.Parameters.GetPosition(distance);
                // Skips distances with no known position or whose leg is not a CourseBase, since
                // the leg's track is needed.
                if (position != EarthPosition.Unknown && VirtualRadar.Results.Parameters.GetLegFromDistance(distance, out _) is CourseBase leg)
                {
                    for (Int32 altitude = minimumAltitude; altitude <= maximumAltitude; altitude += altitudeInterval)
                    {
                        // An unset takeoff time, stored as DateTime.MinValue, falls back to the
                        // current UTC time.
                        var time = trip.SelectedJourney.TakeoffTime == DateTime.MinValue ? DateTime.UtcNow : trip.SelectedJourney.TakeoffTime;
                        var velocity = atmosphericModel.GetWind(time, position, new VerticalPosition(altitude));
                        if (velocity != Velocity.Invalid)
                        {
                            // The along-track component is the cosine of the angle difference plus
                            // 180, times the speed. A difference of 180 gives cos(360) = 1, the
                            // full speed as tailwind; a difference of 0 gives -1, a headwind.
                            // Cosine is periodic, so the normalisation does not change the value.
                            double tailwind = Math.Cos(BearingUtilities.Normalize(BearingUtilities.GetDifference(leg.Track, velocity.Direction) + 180) * (Math.PI / 180)) * velocity.Speed;
                            // Signed length at 0.5 mm per speed unit: a tailwind of 20 gives 10
                            // mm, and a headwind gives a negative length, which reverses the arrow
                            // below.
                            Int32 arrowLength = (Int32)ScaledRendering.MM((Single)tailwind * 0.5f);

                            // Arrows shorter than 2 mm, meaning components under 4 speed units,
                            // are neither drawn nor hit-testable.
                            if (Math.Abs(arrowLength) >= ScaledRendering.MM(2))
                            {
                                var point = VirtualRadar.WorldToLocalCore(distance, altitude);
                                // The head is 30% of the length and half as wide as it is long,
                                // capped at 1.5 mm; the shaft is 5% of the length. The arrow is
                                // centred on the grid point.
                                var headLength = Math.Abs(arrowLength) * 0.3f;
                                var headWidth = Math.Min(headLength * 0.5f, ScaledRendering.MM(1.5f));
                                context.DrawArrow(Color.FromArgb(100, 0, 0, 255), new PointF(point.X - arrowLength / 2, point.Y), new PointF(point.X + arrowLength / 2, point.Y),
                                    Math.Abs(arrowLength) * 0.05f, headWidth, headLength);

                                string windDetails = FormattingOptions.Default.FormatSpeed(Math.Abs(tailwind)) + " " + (tailwind > 0 ? "Tailwind" : "Headwind");
                                arrowLength = Math.Abs(arrowLength);
                                // The hit rectangle uses the absolute length and is twice the head
                                // width tall.
                                var bounds = new RectangleF((Single)point.X - arrowLength / 2, (Single)point.Y - headWidth, (Single)arrowLength, headWidth * 2);
                                inspectionObjects.Add(new KeyValuePair<RectangleF, Object>(bounds, windDetails));
                            }
                        }
                    }
                }
            }
        }

        protected internal override void DrawForeground(
            DrawingContext context,
            FontCache fonts,
            RectangleF clippingRectangle,
            Boolean printing)
        {
            DrawTafsAndMetars(context, clippingRectangle, printing);
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Gives a column WEATHERWIDTH wide, centred on the route distance's screen x and covering
        /// the full view height.
        /// </summary>
        private RectangleF GetWeatherBounds(Double distance)
        {
            return new RectangleF(
                VirtualRadar.WorldToLocalCore(distance, 0).X - WEATHERWIDTH / 2,
                0,
                WEATHERWIDTH,
                VirtualRadar.VerticalPixels);
        }


        /// <summary>
        /// Walks the route's spot results and keeps aerodromes that have an ICAO entity. For each
        /// one whose column is on screen, it picks the cached TAF or METAR for the inspection time
        /// and draws it.
        /// </summary>
        private void DrawTafsAndMetars(
            DrawingContext context,
            RectangleF clippingRectangle,
            Boolean printing)
        {
            // Keeps the first distance seen for each aerodrome.
            var aerodromeDistances = new Dictionary<Aerodrome, double>();
            foreach (var spotEntityResult in VirtualRadar.Results.SpotEntityResults)
            {
                if (spotEntityResult.Entity is Aerodrome aerodrome && aerodrome.IcaoEntity != null)
                {
                    // Don't draw the same aerodrome twice at practically the same distance along the route
                    if (aerodromeDistances.ContainsKey(aerodrome))
                    {
                        // A repeat within 1 distance unit of that first occurrence is skipped.
                        // Farther repeats are drawn but not recorded, so later checks always
                        // compare against the first distance.
                        if (Math.Abs(aerodromeDistances[aerodrome] - spotEntityResult.DistanceAlongRoute) < 1) continue;
                    }
                    else aerodromeDistances[aerodrome] = spotEntityResult.DistanceAlongRoute;
                    
                    var bounds = GetWeatherBounds(spotEntityResult.DistanceAlongRoute);
                    if (bounds.IntersectsWith(clippingRectangle))
                    {
                        var expectedTime = atmosphericModel.TimeService.EffectiveInspectionTime;
                        var metar = tafMetarContainer.GetCachedMetar(aerodrome.IcaoEntity);
                        var taf = tafMetarContainer.GetCachedTaf(aerodrome.IcaoEntity);
                        if (metar != null || taf != null)
                        {
                            // The TAF branch needs a true result and a TAF present, and the METAR
                            // branch needs false and a METAR; any other combination draws nothing.
                            var metarOrTaf = WeatherTimeService.DetermineMetarOrTaf(expectedTime, metar, taf);
                            if (metarOrTaf == true && taf != null)
                            {
                                var temporaryConditions = new List<TafPart>();
                                var tafPart = taf.Decode.GetPart(expectedTime, out temporaryConditions);
                                // If no TAF part covers the time, nothing is drawn and the TAF
                                // gets no hit rectangle.
                                if (tafPart != null)
                                    DrawTaf(context, bounds, aerodrome, taf, tafPart, temporaryConditions, printing);
                            }
                            else if (metarOrTaf == false && metar != null)
                                DrawMetar(context, bounds, aerodrome, metar, printing);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws in layers, fog then precipitation then clouds, so clouds end up on top. It adds a
        /// warning icon when temporary conditions exist and makes the whole column hit-test to the
        /// TAF.
        /// </summary>
        private void DrawTaf(
            DrawingContext context,
            RectangleF bounds,
            Aerodrome airfield,
            Taf taf,
            TafPart part,
            List<TafPart> temporaryConditions,
            Boolean printing)
        {
            // Aerodrome elevation is added to every reported height before it is converted to
            // screen space.
            Single height = (Single)airfield.GetElevation(dataManager.TerrainElevation);

            if (part.PrevailingVisibility != null)
                DrawVisibility(context, bounds, part.PrevailingVisibility, height);

            foreach (var weather in part.Weather)
                DrawWeatherInformation(context, bounds, weather, height, part.CloudLayers);

            foreach (var cloud in part.CloudLayers)
                DrawCloudInformation(context, bounds, cloud, height);

            if (temporaryConditions.Count > 0)
            {
                Single imageSize = ScaledRendering.MM(5);
                // A 5 mm square icon, centred horizontally at the top of the column.
                context.DrawImage(PelroZoGraphicResources.WarningImage, new RectangleF(bounds.X + bounds.Width / 2 - imageSize / 2, bounds.Y, imageSize, imageSize));
            }

            inspectionObjects.Add(new KeyValuePair<RectangleF, Object>(bounds, taf));
        }

        /// <summary>
        /// Uses the same layer order as DrawTaf, taken from the decoded METAR, with no warning
        /// icon.
        /// </summary>
        private void DrawMetar(
            DrawingContext context,
            RectangleF bounds,
            Aerodrome airfield,
            Metar metar,
            Boolean printing)
        {
            Single height = (Single)airfield.GetElevation(dataManager.TerrainElevation);

            if (metar.Decode.PrevailingVisibility != null)
                DrawVisibility(context, bounds, metar.Decode.PrevailingVisibility, height);

            foreach (var weather in metar.Decode.Weather)
                DrawWeatherInformation(context, bounds, weather, height, metar.Decode.CloudLayers);

            foreach (var cloud in metar.Decode.CloudLayers)
                DrawCloudInformation(context, bounds, cloud, height);
            
            inspectionObjects.Add(new KeyValuePair<RectangleF, Object>(bounds, metar));
        }

        private void DrawVisibility(
            DrawingContext context,
            RectangleF bounds,
            VisibilityInformation visibility,
            Single height)
        {
            // Fog appears only for visibility below 9999. Strength falls linearly: 3000 gives 0.8,
            // so alpha is 204, while 9000 gives 0.4, so alpha is 102.
            if (visibility.Value < 9999)
            {
                Single fogStrength = 1 - visibility.Value / 15000f;
                Single fogTopHeight = VirtualRadar.WorldToLocalCore(0, height + 1500).Y;
                Single fogBottomHeight = VirtualRadar.WorldToLocalCore(0, height - 1500).Y;
                // Replaces the column's vertical extent with a band from 1500 below to 1500 above
                // the aerodrome elevation.
                bounds = new RectangleF(bounds.X, fogTopHeight, bounds.Width, fogBottomHeight - fogTopHeight);
                DrawFog(context, bounds, Color.FromArgb(Convert.ToInt32(fogStrength * 255), ColorUtility.White));
            }
        }

        /// <summary>
        /// Radial gradient that stays solid to half the radius and then fades to transparent at the
        /// edge; Save and Restore keep the context state as it was.
        /// </summary>
        private void DrawFog(DrawingContext context, RectangleF bounds, Color color)
        {
            context.Save();
            context.DrawRadialGradient(bounds, new Color[] { color, ColorUtility.FromArgb(0, color) }, new float[] { 0.5f, 1.0f });
            context.Restore();
        }

        private void DrawWeatherInformation(
            DrawingContext context,
            RectangleF bounds,
            WeatherInformation weather,
            Single height,
            ICollection<CloudInformation> cloud)
        {
            // A base of Int32.MaxValue means none could be found. Elevation is added only
            // otherwise, which also avoids wrapping that sentinel.
            Int32 cloudBase = CloudInformation.GetCloudBase(cloud);
            if (cloudBase != Int32.MaxValue) cloudBase += (Int32)height;

            // True if any layer is cumulonimbus or towering cumulus.
            Boolean hasTowering = false;
            foreach (var layer in cloud)
                hasTowering = hasTowering || layer.Type == CloudType.Cumulonimbus || layer.Type == CloudType.ToweringCumulus;

            // Alpha channel value depends on the weather severity
            Int32 alpha;
            // Severity sets pattern opacity; any other strength throws, and the exception leaves
            // the foreground draw.
            switch (weather.Strength)
            {
                case WeatherStrength.Light: alpha = 50; break;
                case WeatherStrength.Moderate: alpha = 120; break;
                case WeatherStrength.Heavy: alpha = 200; break;
                default: throw new NotSupportedException();
            }

            switch (weather.Type)
            {
                // Fills the column from 200 above the cloud base down to world altitude 0, not the
                // aerodrome elevation, with the rain tile. With a shader set, the paint supplies
                // only its alpha, which carries the severity.
                case WeatherType.Rain:
                case WeatherType.Drizzle:
                    if (cloudBase == Int32.MaxValue)
                        return; // Cannot calculate height - don't draw
                    else
                    {
                        cloudBase += 200;
                        Single top = VirtualRadar.WorldToLocalCore(0, cloudBase).Y;
                        Single bottom = VirtualRadar.WorldToLocalCore(0, 0).Y;

                        context.Paint.Color = ColorUtility.FromArgb(alpha, 255, 255, 255).ToAndroidColor();
                        context.Paint.SetShader(rainPattern);
                        context.Paint.SetStyle(Paint.Style.Fill);
                        using (var actualBounds = new RectangleF(bounds.X, top, bounds.Width, bottom - top).ToRectF())
                            context.Canvas.DrawRect(actualBounds, context.Paint);
                        // Clears the shader so later drawing through the shared Paint is not
                        // patterned.
                        context.Paint.SetShader(null);
                    }
                    break;

                // Uses the same rain fill as rain and drizzle, but as two strips at 10 to 40% and
                // 60 to 90% of the column width.
                case WeatherType.Thunderstorm:
                    if (cloudBase == Int32.MaxValue)
                        return; // Cannot calculate height - don't draw
                    else
                    {
                        cloudBase += 200;
                        Single top = VirtualRadar.WorldToLocalCore(0, cloudBase).Y;
                        Single bottom = VirtualRadar.WorldToLocalCore(0, 0).Y;

                        context.Paint.Color = ColorUtility.FromArgb(alpha, 255, 255, 255).ToAndroidColor();
                        context.Paint.SetShader(rainPattern);
                        context.Paint.SetStyle(Paint.Style.Fill);
                        using (var leftBounds = new RectangleF(bounds.X + bounds.Width * 0.1f, top, bounds.Width * 0.3f, bottom - top).ToRectF())
                            context.Canvas.DrawRect(leftBounds, context.Paint);
                        using (var rightBounds = new RectangleF(bounds.X + bounds.Width * 0.6f, top, bounds.Width * 0.3f, bottom - top).ToRectF())
                            context.Canvas.DrawRect(rightBounds, context.Paint);
                        context.Paint.SetShader(null);
                    }
                    break;

                // Like rain, but uses the snow tile across the full width.
                case WeatherType.Snow:
                case WeatherType.SnowGrains:
                case WeatherType.SmallHail:
                    if (cloudBase == Int32.MaxValue)
                        return; // Cannot calculate height - don't draw
                    else
                    {
                        cloudBase += 200;
                        Single top = VirtualRadar.WorldToLocalCore(0, cloudBase).Y;
                        Single bottom = VirtualRadar.WorldToLocalCore(0, 0).Y;

                        context.Paint.Color = ColorUtility.FromArgb(alpha, 255, 255, 255).ToAndroidColor();
                        context.Paint.SetShader(snowPattern);
                        context.Paint.SetStyle(Paint.Style.Fill);
                        using (var actualBounds = new RectangleF(bounds.X, top, bounds.Width, bottom - top).ToRectF())
                            context.Canvas.DrawRect(actualBounds, context.Paint);
                        context.Paint.SetShader(null);
                    }
                    break;

                case WeatherType.Showers:
                case WeatherType.Hail:
                case WeatherType.SandBlowing:
                    // Unless a towering layer is already reported, adds a fixed layer parsed from
                    // a literal, drawn at the aerodrome elevation like reported clouds.
                    if (!hasTowering) DrawCloudInformation(context, bounds, CloudInformation.Parse("BKN010CB"), height);
                    break;
                case WeatherType.DuneSand:
                case WeatherType.VolcanicAsh:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Graphic height depends on the layer: 5000 for towering types, 1200 for Sparse, 2000 for
        /// Scattered, 3000 for Broken and 1000 otherwise. The box rises from the base plus
        /// elevation; Broken at 2000 over a 500 elevation runs from 2500 up to 5500.
        /// </summary>
        private void DrawCloudInformation(DrawingContext context, RectangleF bounds, CloudInformation cloud, Single extraHeight)
        {
            Single cloudHeight = 1000f;

            // Towering cloud determines height for graphic
            if (cloud.Type == CloudType.Cumulonimbus || cloud.Type == CloudType.ToweringCumulus) cloudHeight = 5000f;
            else
            {
                if (cloud.Coverage == CloudCoverage.Sparse) cloudHeight = 1200f;
                else if (cloud.Coverage == CloudCoverage.Scattered) cloudHeight = 2000f;
                else if (cloud.Coverage == CloudCoverage.Broken) cloudHeight = 3000f;
            }

            // Despite its name this is the box's upper edge: screen y shrinks as altitude grows,
            // so base plus height maps to the top.
            PointF actualBottom = VirtualRadar.WorldToLocalCore(0, cloud.Bottom + extraHeight + cloudHeight);
            // Height in pixels comes from dividing by the profile's feet per pixel.
            var actualBounds = new RectangleF(bounds.X, actualBottom.Y, bounds.Width, cloudHeight / VirtualRadar.FeetPerPixel);

            // Rectangle.Ceiling rounds each box out to whole pixels before the image is drawn.
            if (cloud.Type == CloudType.Cumulonimbus || cloud.Type == CloudType.ToweringCumulus)
                WeatherDrawing.DrawCloud(context, Rectangle.Ceiling(new RectangleF(actualBounds.X + actualBounds.Width * 0, actualBounds.Y, actualBounds.Width * 1.0f, actualBounds.Height)), CloudImageType.CumuloNimbus);
            else
            {
                if (cloud.Coverage == CloudCoverage.Clear)
                {
                    // Clear coverage draws two small cumulus at 10 to 40% and 60 to 90% of the
                    // width.
                    WeatherDrawing.DrawCloud(context, Rectangle.Ceiling(new RectangleF(actualBounds.X + actualBounds.Width * 0.1f, actualBounds.Y, actualBounds.Width * 0.3f, actualBounds.Height)), CloudImageType.Cumulous);
                    WeatherDrawing.DrawCloud(context, Rectangle.Ceiling(new RectangleF(actualBounds.X + actualBounds.Width * 0.6f, actualBounds.Y, actualBounds.Width * 0.3f, actualBounds.Height)), CloudImageType.Cumulous);
                }
                else if (cloud.Coverage == CloudCoverage.Sparse)
                {
                    WeatherDrawing.DrawCloud(context, Rectangle.Ceiling(new RectangleF(actualBounds.X + actualBounds.Width * 0, actualBounds.Y, actualBounds.Width * 0.3f, actualBounds.Height)), CloudImageType.Cumulous);
                    WeatherDrawing.DrawCloud(context, Rectangle.Ceiling(new RectangleF(actualBounds.X + actualBounds.Width * 0.4f, actualBounds.Y, actualBounds.Width * 0.2f, actualBounds.Height)), CloudImageType.ToweringCumulous);
                    WeatherDrawing.DrawCloud(context, Rectangle.Ceiling(new RectangleF(actualBounds.X + actualBounds.Width * 0.7f, actualBounds.Y, actualBounds.Width * 0.3f, actualBounds.Height)), CloudImageType.Cumulous);
                }
                else if (cloud.Coverage == CloudCoverage.Scattered)
                {
                    WeatherDrawing.DrawCloud(context, Rectangle.Ceiling(new RectangleF(actualBounds.X + actualBounds.Width * 0, actualBounds.Y, actualBounds.Width * 0.5f, actualBounds.Height)), CloudImageType.ToweringCumulous);
                    WeatherDrawing.DrawCloud(context, Rectangle.Ceiling(new RectangleF(actualBounds.X + actualBounds.Width * 0.5f, actualBounds.Y, actualBounds.Width * 0.5f, actualBounds.Height)), CloudImageType.ToweringCumulous);
                }
                else
                    WeatherDrawing.DrawCloud(context, Rectangle.Ceiling(actualBounds), CloudImageType.Overcast);
            }
        }

        /// <summary>
        /// Column backdrop: black at alpha 31 on both edges, fading to clear between 30% and 70% of
        /// the width, then a shine and faint border lines.
        /// </summary>
        private void DrawWeatherBackground(DrawingContext context, RectangleF bounds)
        {
            // Sets x to the nearest half-pixel offset and rounds the width, so both border lines
            // sit at .5 positions.
            bounds.X = (Single)Math.Round(bounds.X - 0.5) + 0.5f;
            bounds.Width = (Single)Math.Round(bounds.Width);
            context.DrawHorizontalGradient(bounds, new Color[]
                {
                    ColorUtility.FromArgb(31, 0, 0, 0),
                    ColorUtility.FromArgb(10, 0, 0, 0),
                    ColorUtility.Transparent,
                    ColorUtility.Transparent,
                    ColorUtility.FromArgb(10, 0, 0, 0),
                    ColorUtility.FromArgb(31, 0, 0, 0)
                }, new Single[]
                {
                    0.0f,
                    0.1f, 
                    0.3f,
                    0.7f,
                    0.9f,
                    1.0f
                }
                );

            AirspaceRendering.DrawShine(context, bounds, 100);

            var borderPen = new SkyDemonPen(ColorUtility.FromArgb(50, 0, 0, 0));
            context.DrawLine(borderPen, new PointF(bounds.X, bounds.Y), new PointF(bounds.X, bounds.Bottom));
            context.DrawLine(borderPen, new PointF(bounds.Right, bounds.Y), new PointF(bounds.Right, bounds.Bottom));
        }
        #endregion

        #region Private event handlers - subscriptions

        /// <summary>
        /// All sources share this path, which only marks the overlay for redraw; the next pass
        /// rereads caches, options and the model.
        /// </summary>
        private void OnDependentItemChanged(object sender, EventArgs e)
        {
            SetNeedsDisplay();
        }

        private void OnMetarCacheChanged(object sender, EventArgs e)
        {
            SetNeedsDisplay();
        }

        private void OnTafCacheChanged(object sender, EventArgs e)
        {
            SetNeedsDisplay();
        }
        #endregion
    }
}
