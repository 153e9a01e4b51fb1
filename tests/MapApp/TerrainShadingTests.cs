using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.PelroZo;
using Garvelix.PelroZo.Mapping;
using Xunit;

namespace GarvelixPelroZo.Tests.MapApp
{
    // Terrain on the main map: an SRTM tile installed in the charts folder as the terrain download
    // leaves it, a land outline of the charts (DataManager.GeographyManager), and the map coloured
    // by height under the terrain chart style, or by the high-terrain shader of the terrain screen.
    public class TerrainShadingTests
    {
        static readonly EarthPosition Centre = new EarthPosition(-1.5, 51.5);

        // The tile N51W002 as the download leaves it in the charts folder: 400 m west of the map's
        // centre, 1500 m east of it. The map is centred on the tile, so every terrain box drawn
        // takes its heights from it. The charts' land outline is added around it.
        static string InstallTile(Activity1 main)
        {
            ApplicationEnvironment environment = main.Environment;
            environment.TerrainTileDiskCache.DeleteCachedTiles(new SphereRegion());
            var tile = new byte[Srtm3Dem.FILELENGTH];
            for (int row = 0; row < 1201; row++)
                for (int column = 0; column < 1201; column++)
                {
                    short metres = (short)(column < 600 ? 400 : 1500);
                    tile[(row * 1201 + column) * 2] = (byte)(metres >> 8);
                    tile[(row * 1201 + column) * 2 + 1] = (byte)metres;
                }
            string path = Path.Combine(StorageServices.Instance.ChartsPath, "N51W002.HGT");
            using (environment.DataManager.TerrainElevation.BeginDirectoryChanges())
                File.WriteAllBytes(path, tile);
            environment.DataManager.TerrainElevation.NotifyTerrainDataAvailabilityChanged();
            var land = new TerrainGeography(new PolygonGeometry(new EarthPosition(-3, 50), new EarthPosition(-3, 53), new EarthPosition(0, 53), new EarthPosition(0, 50)),
                TerrainGeographyType.NationalView, "GB", "Land");
            environment.DataManager.GeographyManager.AddLooseItemsForegroundThread(new GeographyEntity[] { land });
            main.Map.Projection.CentrePoint = Centre;
            return path;
        }

        static void Remove(ApplicationEnvironment environment, string tile)
        {
            File.Delete(tile);
            environment.DataManager.TerrainElevation.NotifyTerrainDataAvailabilityChanged();
            environment.TerrainTileDiskCache.DeleteCachedTiles(new SphereRegion());
        }

        // Tiles are drawn on a pool thread and the map is asked for again when they come: the map
        // is drawn until its image shows the two points as expected, within a bounded time. The
        // points are read from the map image itself, under the overlays.
        static void DrawUntil(MapView map, Func<Color, Color, bool> lowHigh, out Color low, out Color high)
        {
            Point west = Point.Round(map.Projection.WorldToLocalPlatform(GreatCircle.CalculatePosition(Centre, 270, 5)));
            Point east = Point.Round(map.Projection.WorldToLocalPlatform(GreatCircle.CalculatePosition(Centre, 90, 5)));
            var watch = Stopwatch.StartNew();
            while (true)
            {
                MapScreenTests.Draw(map).Dispose();
                Bitmap image = map.PrimaryMap.Layer.Handle;
                lock (image)
                {
                    low = image.GetPixel(west.X, west.Y);
                    high = image.GetPixel(east.X, east.Y);
                }
                if (lowHigh(low, high) || watch.ElapsedMilliseconds > 20000)
                    return;
                System.Threading.Thread.Sleep(20);
            }
        }

        [Fact]
        public void TheTerrainChartStyleColoursTheMapByTheHeightOfTheInstalledTerrainUnlessTerrainIsOff()
        {
            Activity1 main = MapScreenTests.StartMain();
            MappingOptions mapping = main.Environment.Options.MappingOptions;
            ChartStyle style = mapping.ChartStyle4;
            bool showTerrain = mapping.CurrentMappingOptions.ShowTerrain;
            string tile = InstallTile(main);
            try
            {
                mapping.ChartStyle4 = ChartStyle.PelroZo2;
                Color low, high;
                DrawUntil(main.Map, (l, h) => l.ToArgb() != Color.White.ToArgb() && h.ToArgb() != Color.White.ToArgb() && l != h, out low, out high);
                Assert.NotEqual(Color.White.ToArgb(), low.ToArgb());
                Assert.NotEqual(low, high);

                // Without terrain the land is one flat fill, the style's white at this scale.
                mapping.CurrentMappingOptions.ShowTerrain = false;
                DrawUntil(main.Map, (l, h) => l == h, out low, out high);
                Assert.Equal(Color.White.ToArgb(), low.ToArgb());
                Assert.Equal(low, high);
            }
            finally
            {
                mapping.CurrentMappingOptions.ShowTerrain = showTerrain;
                mapping.ChartStyle4 = style;
                Remove(main.Environment, tile);
                main.Finish();
            }
        }

        [Fact]
        public void TheHighTerrainShaderOfTheTerrainScreenColoursGroundNearTheReferenceAltitudeRed()
        {
            Activity1 main = MapScreenTests.StartMain();
            string tile = InstallTile(main);
            var screen = new TerrainScreen(main.Environment);
            try
            {
                // 1500 m is 4921 ft, above 5000 ft less 500; 400 m (1312 ft) is below 5000 less 1500.
                screen.ShaderEnabled = true;
                Assert.Equal(5000, screen.ReferenceAltitude);
                Color low, high;
                DrawUntil(main.Map, (l, h) => h.ToArgb() == AbsoluteTerrainShader.RedColor.ToArgb(), out low, out high);
                Assert.Equal(AbsoluteTerrainShader.RedColor.ToArgb(), high.ToArgb());
                Assert.Equal(AbsoluteTerrainShader.TerrainColor.ToArgb(), low.ToArgb());

                // Raised by 1000 ft, the high ground falls into the yellow band.
                screen.ReferenceAltitude = 6000;
                DrawUntil(main.Map, (l, h) => h.ToArgb() == AbsoluteTerrainShader.YellowColor.ToArgb(), out low, out high);
                Assert.Equal(AbsoluteTerrainShader.YellowColor.ToArgb(), high.ToArgb());
            }
            finally
            {
                screen.ShaderEnabled = false;
                Remove(main.Environment, tile);
                main.Finish();
            }
        }
    }
}
