/*
 * Renders terrain tiles as small bitmaps, with one pixel per boxSize-square block of a 300-unit
 * tile. For each tile it samples elevations on the pixel grid plus a one-sample border. It colours
 * each sample from a lookup built in the constructor, optionally shades it from neighbouring
 * slopes, and writes the pixels straight into bitmap memory. Render processes tiles in parallel,
 * passing each finished tile to tileReadyCallback and collecting the entries. The cancellation
 * token is checked after every pixel row and every tile. DynamicTerrain, when set, supplies the
 * colours, forces shading and stamps each entry's CacheToken.
 */
using Android.App;
using Android.Graphics;
using Bitmap = Android.Graphics.Bitmap;
using Android.Runtime;
using Android.Views;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using CancellationToken = System.Threading.CancellationToken;
using System.Threading.Tasks;
using Color = System.Drawing.Color;
using PointF = System.Drawing.PointF;

namespace Garvelix.PelroZo.Mapping
{
    class TerrainTileRenderOperation
    {
        readonly ChartRenderer chartRenderer;
        readonly TerrainElevationProvider terrainElevation;
        readonly List<TerrainTileAddress> tileAddresses;
        readonly double mapScale;
        readonly CancellationToken cancellationToken;
        readonly int boxSize;
        readonly TerrainTileReadyCallback tileReadyCallback;

        /// <summary>
        /// Colour returned for NaN elevations, meaning missing or failed samples.
        /// </summary>
        public static readonly Color TerrainMissingColor = Color.FromArgb(255, 234, 243);
        Color[] terrainColorLookup;
        const int TERRAINCOLORINTERVAL = 50;

        bool shadeRelief;

        /// <summary>
        /// The terrain style is read once here for mapScale, so the colours and shadeRelief stay
        /// fixed for the whole operation.
        /// </summary>
        public TerrainTileRenderOperation(ChartRenderer chartRenderer, TerrainElevationProvider terrainElevation, List<TerrainTileAddress> tileAddresses, double mapScale, CancellationToken cancellationToken, int boxSize, TerrainTileReadyCallback tileReadyCallback)
        {
            this.chartRenderer = chartRenderer;
            this.terrainElevation = terrainElevation;
            this.tileAddresses = tileAddresses;
            this.mapScale = mapScale;
            this.cancellationToken = cancellationToken;
            this.boxSize = boxSize;
            this.tileReadyCallback = tileReadyCallback;

            terrainColorLookup = new Color[540];

            int coloursIndex = 0;
            var renderingStyle = chartRenderer.GetTerrainRendering(mapScale);
            this.shadeRelief = renderingStyle.ShadeRelief;
            var colourPairs = renderingStyle.ElevationColors;
            // Each 50-unit bucket starting at i gets the colour of the first pair whose Key is
            // above i, so the pairs must be sorted by ascending Key. Buckets past the last Key get
            // purple. Example: with pairs (500, A) and (1000, B), buckets 0–9 get A, buckets 10–19
            // get B because 500 is not above 500, and bucket 20 onwards gets purple.
            for (int i = 0; i < terrainColorLookup.Length * TERRAINCOLORINTERVAL; i+= TERRAINCOLORINTERVAL)
            {
                while (coloursIndex < colourPairs.Length && colourPairs[coloursIndex].Key <= i)
                {
                    coloursIndex++;
                }

                if (coloursIndex < colourPairs.Length)
                {
                    terrainColorLookup[i / TERRAINCOLORINTERVAL] = colourPairs[coloursIndex].Value;
                }
                else
                {
                    terrainColorLookup[i / TERRAINCOLORINTERVAL] = ColorUtility.FromArgb(128, 0, 128);
                }
		    }	
        }

        /// <summary>
        /// Returns the colour of the first entry whose Key is above the elevation, or the last
        /// entry's colour when no Key is; colors must not be empty.
        /// </summary>
        public static Color GetColorForElevation(KeyValuePair<int, Color>[] colors, int elevation)
        {
            Color current = colors[0].Value;
            for (int i = 0; i < colors.Length; i++)
            {
                current = colors[i].Value;
                if (colors[i].Key > elevation)
                {
                    break;
                }
            }

            return current;
        }

        class RenderThreadState
        {
            /// <summary>
            /// Holds one sample per pixel plus a one-sample ring on every side, so edge pixels have
            /// neighbours for their slopes; index [x+1, y+1] is pixel (x, y).
            /// </summary>
            public float[,] SharedElevationsArray;

            public RenderThreadState(int pixelWidth, int pixelHeight)
            {
                SharedElevationsArray = new float[pixelWidth + 2, pixelHeight + 2];
            }
        }

        public List<TerrainTileEntry> Render()
        {
            List<TerrainTileEntry> results = new List<TerrainTileEntry>();

            // Uses integer division: boxSize 4 gives 76 pixels per side, and boxSize 3 gives 101.
            int pixelWidth = 300 / boxSize + 1;
            int pixelHeight = 300 / boxSize + 1;

            ParallelOptions options = new ParallelOptions();
            options.MaxDegreeOfParallelism = 4;

            try
            {
                // The init delegate gives each worker its own RenderThreadState. Its elevation
                // grid is reused across that worker's tiles but never shared between workers, and
                // at most four workers run at once.
                Parallel.For(0, tileAddresses.Count, options,
                    () => new RenderThreadState(pixelWidth, pixelHeight), (int index, ParallelLoopState loopState, RenderThreadState state) =>
                    {
                        var tileAddress = tileAddresses[index];
                        var result = DrawTile(tileAddress, state.SharedElevationsArray);
                        if (result != null)
                        {
                            // Runs on worker threads, possibly concurrently, before the entry is
                            // added to results.
                            tileReadyCallback(result);
                            lock (results)
                            {
                                results.Add(result);
                            }
                        }

                        // Stop keeps new iterations from starting; tiles already running finish by
                        // checking the token themselves.
                        if (cancellationToken.IsCancellationRequested)
                        {
                            loopState.Stop();
                        }

                        return state;
                    }, (RenderThreadState f) => { });
            }
            catch (OperationCanceledException)
            {
                
            }

            return results;
        }

        public DynamicTerrainBase DynamicTerrain { get; set; }

        TerrainTileEntry DrawTile(TerrainTileAddress tileAddress, float[,] sharedElevationsArray)
        {
            int pixelWidth = 300 / boxSize + 1;
            int pixelHeight = 300 / boxSize + 1;
            var bitmap = Bitmap.CreateBitmap(pixelWidth, pixelHeight, Bitmap.Config.Argb8888);
            // LockPixels exposes the bitmap memory for direct writes; both return paths unlock it
            // before the bitmap is disposed or wrapped.
            var memory = bitmap.LockPixels();

            bool dataComplete = true;
            bool someData = false;

            var projection = new MercatorProjection(ScaledRendering.DotsPerInch);
            projection.PixelsPerMile = tileAddress.PixelsPerMile;

            var tileXlocation = tileAddress.X * 300;
            var tileYlocation = tileAddress.Y * 300;

            DrawTileReliefShaded(projection, tileXlocation, tileYlocation, pixelWidth, pixelHeight, ref dataComplete, ref someData, memory, sharedElevationsArray);

            // A cancelled tile may be only partly drawn, so it is disposed, and null tells Render
            // to skip it.
            if (cancellationToken.IsCancellationRequested)
            {
                bitmap.UnlockPixels();
                bitmap.Dispose();
                return null;
            }

            int cacheToken = this.DynamicTerrain != null ? this.DynamicTerrain.CacheToken : 0;

            bitmap.UnlockPixels();
            var entry = new TerrainTileEntry((System.Drawing.Bitmap)bitmap, dataComplete, this.chartRenderer, tileAddress);
            entry.CacheToken = cacheToken;
            return entry;
        }

        unsafe void DrawTileReliefShaded(MercatorProjection projection, int tileX, int tileY, int pixelWidth, int pixelHeight, ref bool completeData, ref bool someData, IntPtr memory, float[,] sharedElevationsArray)
        {
            var positionNW = projection.LocalToWorldCore(new PointF(tileX, tileY));
            // The south-east corner lies pixelWidth+1 boxes from the origin on both axes, for
            // example 308 units for boxSize 4.
            var positionSE = projection.LocalToWorldCore(new PointF(tileX + pixelWidth * boxSize + boxSize, tileY + pixelWidth * boxSize + boxSize));

            var positionL = projection.LocalToWorldCore(new PointF(tileX + boxSize, tileY));
            var positionR = projection.LocalToWorldCore(new PointF(tileX, tileY + boxSize));

            // positionL is one box east of the origin and positionR one box south. Multiplying
            // their distances by 6076.12 feet per nautical mile gives the sample spacing in feet,
            // which is the run in the slope calculation.
            double w2ewidth = (GreatCircle.CalculateDistance(positionNW, positionL) * 6076.12);
            double h2eheight = (GreatCircle.CalculateDistance(positionNW, positionR) * 6076.12);

            var centralPosition = projection.LocalToWorldCore(new PointF(tileX + pixelWidth / 2 * boxSize + (boxSize * 0.5f), tileY + pixelHeight / 2 * boxSize + (boxSize * 0.5f)));

            var sphereRegion = new SphereRegion(new[] { positionNW, positionSE });

            var data = terrainElevation.BeginInterpolatedData(sphereRegion, Math.Min(w2ewidth, h2eheight) / 6076.12);
            // Rows and columns run from -1 to the pixel count inclusive to fill the border ring.
            // Samples sit at box centres, with latitude and longitude interpolated linearly
            // between the corner positions.
            for (int y = -1; y < pixelHeight + 1; y++)
            {
                float ys = tileY + y * boxSize + (boxSize * 0.5f);
                float lat = (float)(positionNW.LatitudeInDegrees + (ys - tileY) / ((pixelWidth * boxSize + boxSize)) * (positionSE.LatitudeInDegrees - positionNW.LatitudeInDegrees));

                for (int x = -1; x < pixelWidth + 1; x++)
                {
                    float xs = tileX + x * boxSize + (boxSize * 0.5f);
                    float lon = (float)(positionNW.LongitudeInDegrees + (xs - tileX) / ((pixelWidth * boxSize + boxSize)) * (positionSE.LongitudeInDegrees - positionNW.LongitudeInDegrees));

                    var pos = new EarthPosition(lon, lat);

                    // A lookup that throws is stored as NaN and treated like missing data, which
                    // also marks the tile incomplete.
                    try
                    {
                        sharedElevationsArray[x + 1, y + 1] = data.GetTerrainElevation(pos);
                    }
                    catch
                    {
                        sharedElevationsArray[x + 1, y + 1] = float.NaN;
                    }

                    if (float.IsNaN(sharedElevationsArray[x + 1, y + 1]))
                    {
                        completeData = false;
                    }
                    else if (someData == false)
                    {
                        someData = true;
                    }
                }	// End of for
            }	// End of for

            // The maximum deviation from flat that is still interpreted as flat
            double levelLimit;
            // A larger levelLimit pulls shading toward neutral on smaller-scale maps. Example:
            // factor 0.7 at scale 1000000 becomes 0.2 / 5 + 0.5 = 0.54.
            if (mapScale >= 1000000)
                levelLimit = 5;
            else if (mapScale >= 750000)
                levelLimit = 3;
            else if (mapScale >= 500000)
                levelLimit = 2;
            else if (mapScale >= 350000)
                levelLimit = 1.5;
            else if (mapScale >= 250000)
                levelLimit = 1.2;
            else
                levelLimit = 1;

            int* intPtrBitmap = (int*)memory;

            int stride = pixelWidth;

            for (int y = 0; y < pixelHeight; y++)
            {
                for (int x = 0; x < pixelWidth; x++)
                {
                    var color = this.DynamicTerrain != null ? DynamicTerrain.GetTerrainColor(sharedElevationsArray[x + 1, y + 1]) : GetTerrainColor(sharedElevationsArray[x + 1, y + 1]);

                    if (this.DynamicTerrain != null || this.shadeRelief)
                    {
                        if (!float.IsNaN(sharedElevationsArray[x + 1, y + 1]))
                        {
                            // Terrain shading algorithm
                            double slopeWest2East = (sharedElevationsArray[x + 2, y + 1] - sharedElevationsArray[x, y + 1]) / (2 * w2ewidth);
                            // Central differences: the east sample minus the west, and the north
                            // minus the south (lower y is north), each over twice the spacing.
                            double slopeNorth2South = (sharedElevationsArray[x + 1, y] - sharedElevationsArray[x + 1, y + 2]) / (2 * h2eheight);

                            // Flat ground gives 0.5, and ground rising eastward or southward
                            // brightens. Example: an east slope of 0.1 with no north-south slope
                            // gives 0.55.
                            double factor = Math.Max(0, Math.Min(1, (1 + slopeWest2East - slopeNorth2South) / 2));

                            factor = (factor - 0.5) / levelLimit + 0.5;

                            // A NaN neighbour makes the factor NaN, so those pixels keep their
                            // unshaded colour.
                            if (!double.IsNaN(factor))
                            {
                                if (factor < 0.5)
                                {
                                    // levelLimit is at least 1, so factor stays within [0, 1].
                                    // Darkening reaches -127 at factor 0, and factor 0.3 darkens
                                    // by 51.
                                    color = ColorUtility.AdjustColorBrightness(color, (int)((0.5 - factor) * -255));
                                }
                                else
                                {
                                    color = ColorUtility.InterpolateColors(color, ColorUtility.White, (float)(factor - 0.5) * 1.5f);
                                }
                            }
                        }
                        else if ((y / 15) % 2 == 0)
                        {
                            if ((x / 15) % 2 == 1)
                            {
                                color = ColorUtility.AdjustColorBrightness(color, -10);
                            }
                        }
                        else if ((x / 15) % 2 == 0)
                        {
                            color = ColorUtility.AdjustColorBrightness(color, -10);
                        }
                    }

                    // Bitmap is ARGB (BGRA in memory)
                    // Android is using RGBA for memory order so we need reverse the 32-bit integer
                    intPtrBitmap[y * stride + x] = (color.R) | (color.G << 8) | (color.B << 16) | (color.A << 24);
                }

                // On cancellation the remaining rows stay unwritten, and DrawTile discards the
                // bitmap.
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }
            }	// End of for
        }	// End of DrawTileReliefShaded()

        Color GetTerrainColor(double elevation)
        {
            if (double.IsNaN(elevation))
            {
                return TerrainMissingColor;
            }

            if (elevation < 0)
                elevation = 0;
            // The cast truncates before dividing, so 1234.7 gives bucket 24. Elevations of 27000
            // or more return purple.
            int colorIndex = (int)elevation / TERRAINCOLORINTERVAL;
            if (colorIndex < terrainColorLookup.Length)
            {
                return terrainColorLookup[colorIndex];
            }
            else
            {
                return ColorUtility.FromArgb(128, 0, 128);
            }
        }
    }
}
