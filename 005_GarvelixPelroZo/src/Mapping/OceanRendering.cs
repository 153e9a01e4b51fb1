/*
 * Draws ocean image tiles over the map at scales of 250000 and above. Each PNG covers a 45°-by-20°
 * cell and is keyed and named by that cell's south-west corner. In non-draft mode, RenderOceans
 * loads the tiles that cover the clipping region and disposes cached tiles outside it. Draft
 * renders only draw what is already cached and touch no files. Tiles that are missing or fail to
 * load are not cached, so they are retried on the next non-draft render. Dispose releases every
 * cached bitmap.
 */
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace Garvelix.PelroZo.Mapping
{
    /// <summary>
    /// Draws a lighter blue over missing terrain to represent below-sea-level.
    /// </summary>
    class OceanRendering : IDisposable
    {
        /// <summary>
        /// Width of 1 tile in degrees
        /// </summary>
        public const int LONSPAN = 45;
        /// <summary>
        /// Height of 1 tile in degrees
        /// </summary>
        public const int LATSPAN = 20;

        private string folder;
        private Dictionary<Point, MemoryBitmap> cachedImages;

        public OceanRendering(string folder)
        {
            this.folder = folder;
            cachedImages = new Dictionary<Point, MemoryBitmap>();
        }

        public void RenderOceans(DrawingContext context, PortableProjection projection, bool draft)
        {
            // Below this scale nothing is drawn and the cache is left as it is.
            if (projection.Scale < 250000)
            {
                return;
            }

            if (draft == false)
            {
                // work out which tiles we need and load them.

                var unseenPositions = new HashSet<Point>(cachedImages.Keys);
                // calculate the range
                foreach(var tilePosition in GetTilePositionsFromRegion(projection.ClippingRegion))
                {
                    // Whatever remains in unseenPositions after this loop is cached but outside
                    // the view, and is evicted below.
                    unseenPositions.Remove(tilePosition);
                    if (!cachedImages.ContainsKey(tilePosition))
                    {
                        LoadAndCacheTile(tilePosition);
                    }
                }

                // make sure the dictionary is trimmed
                foreach(var tilePosition in unseenPositions)
                {
                    cachedImages[tilePosition].Dispose();
                    cachedImages.Remove(tilePosition);
                }
            }

            // Draw into the context.
            foreach(var tilePosition in GetTilePositionsFromRegion(projection.ClippingRegion))
            {
                MemoryBitmap map;
                if (cachedImages.TryGetValue(tilePosition, out map))
                {
                    // The drawn region runs from X to X+46 in longitude and from Y to Y+21 in
                    // latitude. That is one degree past the tile's span to the east and north, so
                    // neighbouring tiles overlap by a degree.
                    var sphereRegion = SphereRegion.FromWNES(tilePosition.X, tilePosition.Y + OceanRendering.LATSPAN + 1, tilePosition.X + OceanRendering.LONSPAN + 1, tilePosition.Y);
                    MapDrawingUtilities.OverlayImage(context, map.Bitmap, new[] {
                        new EarthPosition(sphereRegion.LongitudeStart, sphereRegion.FurthestNorth),
                        new EarthPosition(sphereRegion.LongitudeStart + sphereRegion.LongitudeSpan, sphereRegion.FurthestNorth),
                        new EarthPosition(sphereRegion.LongitudeStart + sphereRegion.LongitudeSpan, sphereRegion.FurthestSouth),
                        new EarthPosition(sphereRegion.LongitudeStart, sphereRegion.FurthestSouth)
                    }, projection, 1f);
                }
            }
        }

        private void LoadAndCacheTile(Point tilePosition)
        {
            int intLon = tilePosition.X;
            int intLat = tilePosition.Y;

            // Example: key (-45, 40) gives ocean-45W-40N.png; zero longitude is written as E and
            // zero latitude as N.
            string name = "ocean-" + Math.Abs(intLon) + (intLon < 0 ? "W" : "E")
                          + "-" + Math.Abs(intLat) + (intLat < 0 ? "S" : "N") + ".png";
            var path = System.IO.Path.Combine(folder, name);
            if (!System.IO.File.Exists(path))
            {
                return;
            }

            try
            {
                var map = MemoryBitmap.FromFile(path);
                cachedImages[tilePosition] = map;
            }
            catch
            {
            }
        }

        public static IEnumerable<Point> GetTilePositionsFromRegion(SphereRegion clippingRegion)
        {
            // Floors the region's edges to multiples of 45° and 20°. Example: longitudes -10 to 50
            // and latitudes 35 to 55 give longitudes -45, 0 and 45 by latitudes 20 and 40, six
            // tiles.
            int startLon = ((int)Math.Floor(clippingRegion.LongitudeStart / 45)) * OceanRendering.LONSPAN;
            int finishLon = ((int)Math.Floor((clippingRegion.LongitudeStart + clippingRegion.LongitudeSpan) / 45)) * OceanRendering.LONSPAN;

            int startLat = ((int)Math.Floor(clippingRegion.FurthestSouth / 20)) * OceanRendering.LATSPAN;
            int finishLat = ((int)Math.Floor(clippingRegion.FurthestNorth / 20)) * OceanRendering.LATSPAN;

            for (int lon = startLon; lon <= finishLon; lon += OceanRendering.LONSPAN)
            {
                // Wraps longitudes beyond ±180 so a view across the antimeridian still maps to
                // tile keys; for example, 225 becomes -135.
                int fixedLon = (int)Math.Round(BearingUtilities.Normalize180(lon));
                for (int lat = startLat; lat <= finishLat; lat += OceanRendering.LATSPAN)
                {
                    yield return new Point(fixedLon, lat);
                }
            }
        }

        public void Dispose()
        {
            foreach(var image in cachedImages)
            {
                image.Value.Dispose();
            }

            cachedImages.Clear();
        }
    }
}
