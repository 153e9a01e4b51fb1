/*
 * Draws cloud and low-visibility shading over the terrain profile of the VirtualRadar view, using
 * composite weather tiles for the current inspection time. The overlay keeps its own list of input
 * tiles in step with the tile manager and time service, reloading it on their events and
 * repainting only when the set of tiles actually changed. Drawing samples every terrain entry in
 * the viewport, finds the tile covering each sample, and unpacks visibility, ceiling and tops
 * values from that tile's bitmap channels. Runs of usable samples become strip polygons, which are
 * rounded by Clipper buffering and then filled as stacked translucent layers that shrink inward to
 * form a soft edge. Hit testing uses the same tile lookup to return the composite value under a
 * screen point.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Aviation.Weather.Forecasts;
using Garvelix.Mapping;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.Drawing;
using CompositeOverlayType = Garvelix.PelroZo.Briefing.CompositeWeatherType;

namespace Garvelix.PelroZo.Mapping
{
    /// <summary>
    /// Layer that turns composite weather tiles into cloud bands and visibility shading along the
    /// terrain profile, and answers hit tests against the same data.
    /// </summary>
    class VirtualRadarCloudOverlay : VirtualRadarLayer
    {
        /// <summary>
        /// Supplies the inspection time that picks which tiles are loaded; its TimeUpdated event
        /// triggers a reload.
        /// </summary>
        private WeatherTimeService timeService;
        /// <summary>
        /// Source of the composite tiles for a timestamp; its TileAvailabilityChanged event also
        /// triggers a reload.
        /// </summary>
        private CompositeTileManager tileManager;
        /// <summary>
        /// Holds the composite type (None turns off drawing and hit testing) and the values passed
        /// to CompositeOverlay.CreateParameters.
        /// </summary>
        private WeatherWarningOptions weatherOptions;

        public VirtualRadarCloudOverlay(WeatherTimeService timeService, CompositeTileManager tileManager, WeatherWarningOptions weatherOptions)
        {
            this.timeService = timeService;
            this.tileManager = tileManager;
            this.weatherOptions = weatherOptions;

            this.DrawingOrder = 15;

            // The list must exist before the ReloadInputTiles call below, because that call walks
            // it to remove stale tiles.
            this.loadedInputTiles = new List<CompositeWeatherInputTile>();

            timeService.TimeUpdated += OnTimeUpdated;
            tileManager.TileAvailabilityChanged += OnTileAvailabilityChanged;
            weatherOptions.OptionsChanged += OnDrawingDependentItemChanged;

            // The first load passes false, so the constructor fills the tile list without calling
            // Invalidate.
            ReloadInputTiles(false);
        }

        private void OnDrawingDependentItemChanged(object sender, EventArgs e)
        {
            Invalidate();
        }

        private void OnTileAvailabilityChanged(object sender, EventArgs e)
        {
            ReloadInputTiles(true);
        }

        private void OnTimeUpdated(object sender, EventArgs e)
        {
            ReloadInputTiles(true);
        }

        private List<CompositeWeatherInputTile> loadedInputTiles;
        /// <summary>
        /// Brings loadedInputTiles in line with the tiles for the current time, changing the list
        /// in place instead of replacing it, and reports a change through Invalidate only when
        /// triggerRender is set and a tile was actually added or removed.
        /// </summary>
        private void ReloadInputTiles(bool triggerRender)
        {
            var timestamp = CompositeTileManager.GetTimestampFromTime(timeService.EffectiveInspectionTime);
            var incomingTiles = new List<CompositeWeatherInputTile>(tileManager.GetTilesForTimestamp(timestamp));
            if (incomingTiles.Count == 0)
            {
                // Falls back one 15-minute step when the exact timestamp has no tiles. If the
                // earlier step is also empty, the loop below clears every loaded tile.
                timestamp = timestamp.AddMinutes(-15);
                incomingTiles = new List<CompositeWeatherInputTile>(tileManager.GetTilesForTimestamp(timestamp));
            }

            bool dirty = false;

            // Walks backwards so that RemoveAt does not shift entries that have not yet been
            // checked. Both Contains checks use the tiles' own equality.
            for (int i = loadedInputTiles.Count - 1; i >= 0; i--)
            {
                var loaded = loadedInputTiles[i];
                if (!incomingTiles.Contains(loaded))
                {
                    loadedInputTiles.RemoveAt(i);
                    dirty = true;
                }
            }

            foreach (var incoming in incomingTiles)
            {
                if (!loadedInputTiles.Contains(incoming))
                {
                    loadedInputTiles.Add(incoming);
                    dirty = true;
                }
            }

            if(triggerRender && dirty)
            {
                Invalidate();
            }
        }

        /// <summary>
        /// Returns one composite hit result for the tile under the point. It falls back to the base
        /// result when the overlay is off, there are no results, the position is invalid or no
        /// loaded tile covers it.
        /// </summary>
        public override IEnumerable<object> HitTest(PointF point, bool enlargeRectangles)
        {
            if (weatherOptions.CompositeType == CompositeOverlayType.None || VirtualRadar.Results == null)
                return base.HitTest(point, enlargeRectangles);

            // Only the world X value is used: it is the distance along the profile that
            // Parameters.GetPosition turns into an earth position.
            var position = VirtualRadar.Results.Parameters.GetPosition((double)VirtualRadar.LocalToWorldCore(point).X);
            if (!EarthPosition.IsValid(position))
                return base.HitTest(point, enlargeRectangles);

            var positionOfTileForPosition = CompositeTileManager.GetTilePositionFromPosition(position);
            var inputTile = FindInputTileForPositon(positionOfTileForPosition);

            if(inputTile == null)
                return base.HitTest(point, enlargeRectangles);

            return new object[] { CompositeOverlay.HitTest(inputTile, position, CreateParameters(), CompositeHitTestFlags.VirtualRadar) };
        }

        private CompositeWeatherParameters CreateParameters()
        {
            return CompositeOverlay.CreateParameters(weatherOptions);
        }

        /// <summary>
        /// Draws the composite overlay.
        /// </summary>
        protected internal override void Draw(VirtualRadarRenderingContext context, FontCache fonts, RectangleF clippingRectangle, bool printing)
        {
            // Unlike HitTest, Draw does not check Results for null before using it below.
            if (weatherOptions.CompositeType == CompositeOverlayType.None)
                return;

            var results = VirtualRadar.Results;

            var terrainEntries = VirtualRadarLandLayer.GetTerrainEntriesInViewport(VirtualRadar, clippingRectangle);
            // Nothing is drawn when printing or when no terrain lies in the clipped viewport.
            if (printing || terrainEntries.Length == 0)
                return;

            float[] ceilings = new float[terrainEntries.Length];
            float[] tops = new float[terrainEntries.Length];
            int[] visibilities = new int[terrainEntries.Length];

            // Sentinel value, so the first sample always looks up a tile unless its tile position
            // is exactly (9999, 9999).
            var lastTilePosition = new Point(9999, 9999);
            ProjectedDataGrid data = null;
            int offsetVisibility = 0;
            int offsetCeiling = 0;
            int offsetTops = 0;

            for (int i = 0; i < terrainEntries.Length; i++)
            {
                EarthPosition position = results.Parameters.GetPosition(terrainEntries[i].Distance);
                Point tilePosition = CompositeTileManager.GetTilePositionFromPosition(position);
                // Consecutive samples in the same tile reuse the unpacked grid and channel
                // offsets. A new bitmap is fetched only when the tile changes.
                if (tilePosition != lastTilePosition)
                {
                    var inputTile = FindInputTileForPositon(tilePosition);
                    try
                    {
                        // The previous grid is passed to GetBitmap. Any exception is treated the
                        // same as a missing tile, so those samples fall into the empty branch.
                        data = inputTile != null ? inputTile.GetBitmap(data) : null;
                    }
                    catch
                    {
                        data = null;
                    }

                    // NB: We expect each input bitmap to mirror the channel offsets in the output bitmap. Some channel
                    // offsets may be -1, which is fine and will indicate that we should generate empty output. At least
                    // one channel (ceiling) must be present, however.
                    if (data != null)
                    {
                        offsetVisibility = data.GetChannelOffset(0);
                        offsetCeiling = data.GetChannelOffset(1);
                        offsetTops = data.GetChannelOffset(2);
                        // Visibility is required as well as ceiling. Tops may be -1, and then
                        // every tops value becomes NaN.
                        if (offsetVisibility == -1 || offsetCeiling == -1)
                            data = null;
                    }

                    lastTilePosition = tilePosition;
                }

                if (data != null)
                {
                    int offset = CompositeOverlay.GetOffsetInTile(data, position);
                    // A sample outside its tile grid ends Draw at once, so nothing is drawn for
                    // the whole viewport, including samples already unpacked.
                    if (offset == -1)
                        return;

                    ceilings[i] = CompositeWeatherTileRenderer.UnpackCeilingIntoFeet(data.Data[offset + offsetCeiling]);
                    float visibility = CompositeWeatherTileRenderer.UnpackVisibilityIntoMetres(data.Data[offset + offsetVisibility]);
                    // An unreadable visibility becomes 20000 m. That is above the 8000 m cut-off
                    // in DrawVisibilityLayers, so no visibility shading is drawn there.
                    visibilities[i] = (float.IsNaN(visibility)) ? 20000 : (int)visibility;
                    tops[i] = (offsetTops == -1) ? float.NaN : CompositeWeatherTileRenderer.UnpackTopsIntoFeet(data.Data[offset + offsetTops]);
                }
                else
                {
                    // We really can't do much, so we'll make it empty.
                    ceilings[i] = float.NaN;
                    // With no data the sample is a gap for both layers: 99999 m is above the 8000
                    // m cut-off, and a NaN ceiling breaks the cloud strip.
                    visibilities[i] = 99999;
                    tops[i] = float.NaN;
                }
            }

            // Screen height of 1000 ft on the vertical scale. It sets the corner radius, the
            // visibility blur and the cloud padding. For example, if 1000 ft spans 40 px, corners
            // round at 40 px and the cloud padding is 28 px.
            float pixelsFor1000Feet = Math.Abs(VirtualRadar.WorldToLocalCore(0, 1000).Y - VirtualRadar.WorldToLocalCore(0, 0).Y);

            float cornerRadius = pixelsFor1000Feet;

            DrawVisibilityLayers(VirtualRadar, context.Context, terrainEntries, visibilities, (int)cornerRadius, pixelsFor1000Feet, true);
            DrawCloudLayers(context.Context, terrainEntries, ceilings, tops, pixelsFor1000Feet);
        }

        /// <summary>
        /// Splits the tops into runs of consecutive non-NaN values and draws each run of two or
        /// more points as a dashed white polyline. A single isolated point is dropped.
        /// </summary>
        private void DrawCloudTops(DrawingContext context, EnrouteElevationEntry[] distances, float[] tops, float thousandFeetPixels)
        {
            List<PointF[]> outputPolygons = new List<PointF[]>();
            List<PointF> workingPolygon = new List<PointF>();

            for (int i = 0; i < distances.Length; i++)
            {
                if (float.IsNaN(tops[i]))
                {
                    if (workingPolygon.Count >= 2)
                    {
                        outputPolygons.Add(workingPolygon.ToArray());
                    }

                    workingPolygon.Clear();
                }
                else
                {
                    PointF elevationPixel = VirtualRadar.WorldToLocalCore(distances[i].Distance, tops[i]);
                    workingPolygon.Add(elevationPixel);
                }
            }

            if (workingPolygon.Count >= 2)
            {
                outputPolygons.Add(workingPolygon.ToArray());
            }

            var cloudTopPen = new SkyDemonPen(Color.White, SkyDemonDashStyle.Dash) { Thickness = ScaledRendering.MM(1f) };
            
            foreach (var polygon in outputPolygons)
            {
                context.DrawLines(cloudTopPen, polygon);
            }
        }

        /// <summary>
        /// Builds shading only where visibility is 8000 m or less. Each run of such samples becomes
        /// one polygon, lifted above the terrain by up to thousandFeetPixels times the factor from
        /// GetPercentage over the 5000–8000 m range. A sample above 8000 m closes the current run.
        /// </summary>
        public static void DrawVisibilityLayers(VirtualRadarBase virtualRadar, DrawingContext context, EnrouteElevationEntry[] distances, int[] visibilities, int cornerRadius, float thousandFeetPixels, bool wholeScreen)
        {
            int blurAmount = (int)thousandFeetPixels;

            List<PointF[]> visibilityPolygons = new List<PointF[]>();
            List<PointF> workingPolygon = new List<PointF>();

            // Tracks the largest screen Y of the unlifted terrain in the current run.
            // CommitWorkingVisibilityPolygon uses it to place the polygon's closing edge.
            var lowestTerrainY = float.MinValue;
            for (int i = 0; i < distances.Length; i++)
            {
                int visibility = visibilities[i];
                if (visibility > 8000)
                {
                    if (workingPolygon.Count >= 2)
                    {
                        visibilityPolygons.Add(CommitWorkingVisibilityPolygon(workingPolygon, blurAmount, cornerRadius, lowestTerrainY));
                    }

                    workingPolygon.Clear();
                    lowestTerrainY = int.MinValue;
                }
                else
                {
                    PointF elevationPixel = virtualRadar.WorldToLocalCore(distances[i].Distance, distances[i].Elevation);
                    lowestTerrainY = Math.Max(lowestTerrainY, elevationPixel.Y);

                    float percentage = CompositeWeatherTileRenderer.GetPercentage(visibility, 5000f, 8000f, 2f, 1f);

                    elevationPixel.Y -= thousandFeetPixels * percentage;

                    // With wholeScreen, the first and last samples are pushed 2 × cornerRadius
                    // beyond the ends, so the rounding below does not pull the shading in from the
                    // screen edges.
                    if (wholeScreen)
                    {
                        // Extend to 2cr each side of the displayed points
                        if (i == 0)
                        {
                            elevationPixel.X -= cornerRadius * 2;
                        }
                        else if (i == distances.Length - 1)
                        {
                            elevationPixel.X += cornerRadius * 2;
                        }
                    }

                    workingPolygon.Add(new PointF(elevationPixel.X, elevationPixel.Y));
                }
            }

            if (workingPolygon.Count >= 2)
            {
                visibilityPolygons.Add(CommitWorkingVisibilityPolygon(workingPolygon, blurAmount, cornerRadius, lowestTerrainY));
            }

            // Equal shrink and grow of cornerRadius rounds the corners and removes any part
            // narrower than about twice cornerRadius.
            visibilityPolygons = RoundPolygonsByShrinkingAndGrowing(visibilityPolygons, cornerRadius, cornerRadius);

            foreach (var polygon in visibilityPolygons)
            {
                DrawCloudWithBlur(context, polygon, Color.White, blurAmount);
            }
        }

        /// <summary>
        /// Widens the run's end points by half the blur (integer division) and changes
        /// workingPolygon in place. It then closes the shape with two points at minAllowedY. For
        /// example, lowestTerrainY 300 with cornerRadius 40 gives a closing edge at 300 + 80 + 10 =
        /// 390.
        /// </summary>
        private static PointF[] CommitWorkingVisibilityPolygon(List<PointF> workingPolygon, int blurAmount, int cornerRadius, float lowestTerrainY)
        {
            float minAllowedY = lowestTerrainY + cornerRadius * 2 + 10;
            workingPolygon[0] = new PointF(workingPolygon[0].X - blurAmount / 2, workingPolygon[0].Y);
            int last = workingPolygon.Count - 1;
            workingPolygon[last] = new PointF(workingPolygon[last].X + blurAmount / 2, workingPolygon[last].Y);

            PointF[] polygon = new PointF[workingPolygon.Count + 2];
            int outIndex = 0;

            for (int j = 0; j < workingPolygon.Count; j++)
            {
                polygon[outIndex++] = workingPolygon[j];
            }

            polygon[outIndex++] = new PointF(workingPolygon[last].X, minAllowedY);
            polygon[outIndex++] = new PointF(workingPolygon[0].X, minAllowedY);

            return polygon;
        }

        /// <summary>
        /// Builds cloud strips from base to top for each run of samples whose base is known and not
        /// higher than the world height at local Y = -thousandFeetPixels. It also builds hatched
        /// no-data bands, which are drawn only when no sample has a tops value.
        /// </summary>
        private void DrawCloudLayers(DrawingContext context, EnrouteElevationEntry[] distances, float[] ceilings, float[] tops, float thousandFeetPixels)
        {
            var visiblePixelPosition = VirtualRadar.LocalToWorldCore(new PointF(0, -thousandFeetPixels));
            float yBelow = visiblePixelPosition.Y;
            int paddingAfterCloud = (int)(thousandFeetPixels * 0.7);

            List<PointF[]> cloudPolygons = new List<PointF[]>();
            List<PointF[]> nodataPolygons = new List<PointF[]>();

            List<PointF> workingPolygon = new List<PointF>();
            // blurAmount starts at the padding for each run and can only shrink within it, to the
            // half-height of the thinnest sample.
            int blurAmount = paddingAfterCloud;
            for (int i = 0; i < distances.Length; i++)
            {
                float offset = distances[i].Elevation;
                // Ceiling is above ground, so adding the truncated terrain elevation gives the
                // base altitude. A NaN ceiling makes this NaN and breaks the run.
                float minimumY = ceilings[i] + (int)offset;
                float maxY = tops[i];
                if (float.IsNaN(minimumY) || minimumY > yBelow)
                {
                    if (workingPolygon.Count >= 4)
                    {
                        CommitNoDataPolygon(nodataPolygons, workingPolygon, blurAmount);
                        CommitWorkingCloudPolygon(cloudPolygons, workingPolygon, blurAmount);
                    }

                    workingPolygon.Clear();
                    blurAmount = paddingAfterCloud;
                }
                else
                {
                    PointF p = VirtualRadar.WorldToLocalCore(distances[i].Distance, minimumY);

                    if (i == 0)
                    {
                        p.X -= thousandFeetPixels * 2;
                    }
                    else if (i == distances.Length - 1)
                    {
                        p.X += thousandFeetPixels * 2;
                    }

                    // Missing tops assume a 2000 ft thickness. Any thickness under 500 ft, or NaN,
                    // is raised to 500. For example, a base of 3000 and tops of 3300 give 300,
                    // which becomes 500.
                    float thickness = float.IsNaN(maxY) ? 2000 : maxY - minimumY;
                    if (float.IsNaN(thickness) || thickness < 500)
                    {
                        thickness = 500;
                    }

                    float minimumHeight = thickness / VirtualRadar.FeetPerPixel;
                    // Keeps the blur below half of the strip's pixel height. For example, 500 ft
                    // at 25 ft per pixel is 20 px, so the blur is capped at 9.
                    if (blurAmount > minimumHeight / 2 - 1)
                    {
                        blurAmount = (int)(minimumHeight / 2 - 1);
                    }

                    // Points are stored in pairs, top then base, per sample. The commit methods
                    // rely on this pairing, and at least two samples (four points) are needed to
                    // commit.
                    workingPolygon.Add(new PointF(p.X, p.Y - minimumHeight));
                    workingPolygon.Add(p);
                }
            }

            if (workingPolygon.Count >= 4)
            {
                CommitNoDataPolygon(nodataPolygons, workingPolygon, blurAmount);
                CommitWorkingCloudPolygon(cloudPolygons, workingPolygon, blurAmount);
            }

            bool topsExist = false;
            foreach (var top in tops)
            {
                if (!float.IsNaN(top))
                {
                    topsExist = true;
                    break;
                }
            }

            if (!topsExist)
            {
                // Hatch uses the annotation colour at alpha 64. It is drawn before the clouds, so
                // the cloud fills cover it.
                var noDataBrush = new SkyDemonHatchBrush(SkyDemonHatchStyle.DiagonalCross, ColorUtility.FromArgb(64, ChartRenderer.Current.TextAnnotationColor), ColorUtility.Transparent);

                foreach (var nodata in nodataPolygons)
                {
                    context.DrawPolygon(nodata, noDataBrush, null);
                }
            }

            foreach (var polygon in cloudPolygons)
            {
                DrawCloudWithBlur(context, polygon, Color.White, paddingAfterCloud);
            }
        }

        /// <summary>
        /// Builds one band per run. Each top point is mirrored to a bottom point at the reversed
        /// index. The band runs from innerLift (5 mm) above the strip's top down to halfway into
        /// the strip, but no more than blurAmount below the top. X values are clamped inward by
        /// half the blur at both ends.
        /// </summary>
        private void CommitNoDataPolygon(List<PointF[]> nodataPolygons, List<PointF> workingPolygon, int blurAmount)
        {
            int innerLift = (int)ScaledRendering.MM(5f);

            PointF[] innerPolygon = new PointF[workingPolygon.Count];
            for (int i = 0; i < innerPolygon.Length / 2; i++)
            {
                PointF p = workingPolygon[i * 2];
                PointF q = workingPolygon[i * 2 + 1];

                // Move _inwards_ by blur amount
                p.X = Math.Max(p.X, workingPolygon[0].X + blurAmount / 2);
                p.X = Math.Min(p.X, workingPolygon[workingPolygon.Count - 2].X - blurAmount / 2);

                PointF innerTop = new PointF(p.X, p.Y - innerLift);
                PointF innerBottom = new PointF(p.X, (p.Y + q.Y) / 2);
                innerBottom.Y = Math.Min(innerBottom.Y, p.Y + blurAmount);

                innerPolygon[i] = innerTop;
                innerPolygon[innerPolygon.Length - i - 1] = innerBottom;
            }

            nodataPolygons.Add(innerPolygon);
        }

        /// <summary>
        /// Turns the paired points into one outline: the top points left to right, then the base
        /// points right to left.
        /// </summary>
        private void CommitWorkingCloudPolygon(List<PointF[]> cloudPolygons, List<PointF> workingPolygon, int blurAmount)
        {
            PointF[] polygon = new PointF[workingPolygon.Count];
            int outIndex = 0;

            for (int j = 0; j < workingPolygon.Count; j += 2)
            {
                polygon[outIndex++] = workingPolygon[j];
            }

            for (int j = workingPolygon.Count - 1; j >= 0; j -= 2)
            {
                polygon[outIndex++] = workingPolygon[j];
            }

            // polygon[Length / 2] is the last base point, so this is the run's horizontal span.
            // The blur is capped at just under half of it, so a narrow strip keeps some width
            // after shrinking. Only the local copy of blurAmount changes.
            float widthPixels = polygon[polygon.Length / 2].X - polygon[0].X;
            if (blurAmount > widthPixels / 2 - 1)
            {
                blurAmount = (int)(widthPixels / 2 - 1);
            }

            // Shrinking by half the blur and growing by the full blur rounds the outline and
            // leaves it about half a blur larger. The result can be zero, one or several polygons.
            var newClouds = RoundPolygonsByShrinkingAndGrowing(new PointF[][] { polygon }, blurAmount / 2, blurAmount);
            foreach (var cloud in newClouds)
            {
                cloudPolygons.Add(cloud);
            }
        }

        /// <summary>
        /// Returns 36 points at 10° steps around centre.
        /// </summary>
        private static PointF[] CreateCircle(PointF centre, float radius)
        {
            PointF[] polygon = new PointF[36];
            for (int i = 0; i < polygon.Length; i++)
            {
                float angle = (float)i / (float)polygon.Length * 360;
                polygon[i] = PolygonUtilities.GetCirclePoint(centre, radius, angle);
            }

            return polygon;
        }

        /// <summary>
        /// Fills the polygon several times at rising alpha, shrinking it by perStepBlur after each
        /// fill. Overlapping fills build up opacity toward the inside, which gives a soft edge. For
        /// example, a blurRadius of 40 gives 5 px steps, and white fills start at alpha 30.
        /// </summary>
        private static void DrawCloudWithBlur(DrawingContext context, PointF[] cloudPolygon, Color fillColor, float blurRadius)
        {
            List<List<ClipperLib.IntPoint>> outputPolygons = new List<List<ClipperLib.IntPoint>>();
            outputPolygons.Add(ClipperBridge.PointsToIntPoints(cloudPolygon));

            byte[] fillSteps = new byte[] { 30, 34, 39, 46, 60, 80, 120, 255 };
            // Each step is at least 1 px, so shrinking still happens when blurRadius is smaller
            // than the number of steps.
            int perStepBlur = Math.Max((int)(blurRadius / fillSteps.Length), 1);

            for (int i = 0; i < fillSteps.Length; i++)
            {
                var outputBrush = new SkyDemonSolidBrush(Color.FromArgb((int)((float)fillSteps[i] / 255 * fillColor.A), fillColor));
                foreach (var outputPolygon in outputPolygons)
                {
                    System.Drawing.PointF[] points = ClipperBridge.IntPointsToPoints(outputPolygon);
                    context.DrawPolygon(points, outputBrush, null);
                }

                outputPolygons = ClipperBridge.BufferPolygons(outputPolygons, -perStepBlur);

                if (outputPolygons.Count == 0)
                {
                    // deflated to 'null' - we're done with this polygon
                    break;
                }
            }
        }

        // Use clipper to shrink and grow by the same amounts to round out the edges
        private static List<PointF[]> RoundPolygonsByShrinkingAndGrowing(IEnumerable<PointF[]> cloudPolygons, int shrinkAmount, int growAmount)
        {
            // Converts all the polygons, then buffers them together. Pieces thinner than twice
            // shrinkAmount disappear, and one input may split into several outputs.
            List<List<ClipperLib.IntPoint>> clipPolygons = new List<List<ClipperLib.IntPoint>>();
            foreach (var cloud in cloudPolygons)
            {
                clipPolygons.Add(ClipperBridge.PointsToIntPoints(cloud));
            }

            clipPolygons = ClipperBridge.BufferPolygons(clipPolygons, -shrinkAmount);
            clipPolygons = ClipperBridge.BufferPolygons(clipPolygons, growAmount);

            List<PointF[]> output = new List<PointF[]>();
            foreach (var c in clipPolygons)
            {
                output.Add(ClipperBridge.IntPointsToPoints(c));
            }

            return output;
        }

        /// <summary>
        /// Linear search that returns the first loaded tile whose Position matches, or null when
        /// none does.
        /// </summary>
        private CompositeWeatherInputTile FindInputTileForPositon(Point position)
        {
            foreach (var tile in loadedInputTiles)
            {
                if (tile.Position == position)
                {
                    return tile;
                }
            }

            return null;
        }
    }
}
