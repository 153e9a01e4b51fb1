/*
 * Tests chart and terrain downloads against a shared LocalServer fixture. Package builds chart
 * packages byte by byte, the server is given them with a country list, and ChartSelectionScreen is
 * driven as a user would drive it. The first test checks that a newer package replaces an
 * installed older one, with the server leaving out the scenery entry the client already holds, and
 * that a fresh DataManager loads the new points. The second checks that terrain fetched with the
 * charts reaches the running app's elevation provider at once. Each test deletes the files it
 * wrote in finally, as the folders are shared.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using Garvelix.Aviation;
using Garvelix.Aviation.Loaders;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.PelroZo;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Setup;
using Xunit;

namespace GarvelixPelroZo.Tests.Server
{
    // The chart screen lists the server's charts, downloads the ticked countries' charts through
    // DataSetup into the charts folder, and the data manager loads what it finds there.
    public class ChartDownloadTests : IClassFixture<LocalServer>, IDisposable
    {
        /// <summary>
        /// Runs queued operations and UI actions at once on the calling thread, so DataManager's
        /// loading needs no message loop.
        /// </summary>
        class Host : IDataManagerHost
        {
            public void EnqueueOperation(Action operation) { operation(); }
            public bool RunOnUIThread(Action action) { action(); return true; }
            // As the program's environment: scenery is drawn from the package, not loaded.
            public bool CanLoadData(ChartFileEmbeddedFile file) { return !SelectiveGeographyLoader.CanBeLoadedSelectively(file.Filename); }
        }

        readonly LocalServer server;
        /// <summary>
        /// A settings folder unique to each test instance, deleted with its contents in Dispose.
        /// </summary>
        readonly string settings = Path.Combine(Path.GetTempPath(), "srv-charts-" + Guid.NewGuid().ToString("N"));
        readonly LicensingService licensing;
        readonly InternetConnectivity connectivity;

        public ChartDownloadTests(LocalServer server)
        {
            this.server = server;
            Directory.CreateDirectory(settings);
            // The storage and UI singletons are set once per process. Later tests find them
            // already set and reuse them.
            if (StorageServices.Instance == null)
                StorageServices.Initialize(new Android.App.Activity());
            if (UserInterfaceServices.Instance == null)
                UserInterfaceServices.Instance = new UserInterfaceServices(new Android.App.Activity());
            // The licence file lives in this test's settings folder, and the connectivity object
            // is built on that licensing service.
            licensing = new LicensingService(Path.Combine(settings, PelroZoLicensing.PLANFILENAME));
            connectivity = new InternetConnectivity("PelroZo", "1.0", licensing);
        }

        public void Dispose()
        {
            Directory.Delete(settings, true);
        }

        /// <summary>
        /// A package as SkyDataManager reads it: the header, then a gzipped reporting-point file, the
        /// scenery (the same in every package) and a stored reporting-point file.
        /// </summary>
        static byte[] Package(int country, DateTime produced, string vrpName, EarthPosition position)
        {
            // Seed 7 makes the scenery bytes identical in every package, so the installed older
            // package holds the same entry as the newer one.
            byte[] scenery = new byte[3000];
            new Random(7).NextBytes(scenery);
            var csv = new MemoryStream();
            // leaveOpen true keeps csv usable after the gzip stream is disposed. Disposing it
            // first writes the compressed tail, so csv.Length below is final.
            using (var gzip = new GZipStream(csv, CompressionMode.Compress, true))
            {
                // One reporting-point line: a name, a position, a type code and a letter.
                byte[] text = Encoding.UTF8.GetBytes(vrpName + "," + position.ToPlainString() + ",TST,S\n");
                gzip.Write(text, 0, text.Length);
            }
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream, Encoding.UTF8);
            // The header holds the leading value and FORMATVERSION, the country, the part and
            // three file times, the last a month after production. Then come the country name and
            // three single fields.
            writer.Write(858030012);
            writer.Write(SkyDataManager.FORMATVERSION);
            writer.Write(country);
            writer.Write(0); // part
            writer.Write(produced.ToFileTimeUtc());
            writer.Write(produced.ToFileTimeUtc());
            writer.Write(produced.AddMonths(1).ToFileTimeUtc());
            writer.Write("Testland");
            writer.Write((byte)0); // quality
            writer.Write(string.Empty); // category
            writer.Write(string.Empty); // product code
            // Each entry is a flag, true for the gzipped file and false for the stored ones, then
            // the filename, the byte count and the bytes.
            writer.Write(true);
            writer.Write("testland.vrps.csv");
            writer.Write((int)csv.Length);
            writer.Write(csv.ToArray());
            writer.Write(false);
            writer.Write("testland.c(-2,51,1,1).roads.skg");
            writer.Write(scenery.Length);
            writer.Write(scenery);
            byte[] tower = Encoding.UTF8.GetBytes("Tower," + new EarthPosition(-1.5, 51.25).ToPlainString() + ",TWR,S\n");
            writer.Write(false);
            writer.Write("towers.vrps.csv");
            writer.Write(tower.Length);
            writer.Write(tower);
            writer.Flush();
            return stream.ToArray();
        }

        [Fact]
        public void AnInstalledChartIsReplacedByTheServersNewestWithoutItsSceneryAgainAndTheNewOneIsLoaded()
        {
            var position = new EarthPosition(-1.25, 51.5);
            // Same country and position one month apart; only the point's name tells the two
            // packages apart.
            byte[] older = Package(90, new DateTime(2026, 11, 12, 0, 0, 0, DateTimeKind.Utc), "Old Mill", position);
            byte[] newer = Package(90, new DateTime(2026, 12, 10, 0, 0, 0, DateTimeKind.Utc), "New Mill", position);
            server.Write("charts/countries.txt", "90 Testland\n");
            File.WriteAllBytes(Path.Combine(server.Data, "charts", "testland-2611.skydata"), older);
            File.WriteAllBytes(Path.Combine(server.Data, "charts", "testland-2612.skydata"), newer);
            string charts = StorageServices.Instance.ChartsPath;
            string installed = Path.Combine(charts, "testland-2611.skydata"), downloaded = Path.Combine(charts, "testland-2612.skydata");
            // The older package is placed in the client's charts folder, as if already installed.
            File.WriteAllBytes(installed, older);
            try
            {
                // The installed chart's country is ticked without being asked for.
                var screen = new ChartSelectionScreen(new Android.App.Activity(), null, connectivity, licensing.Licenses);
                var done = new ManualResetEventSlim();
                screen.Done += (s, e) => done.Set();
                screen.OnAppearing();
                // Polls up to 300 times at 100 ms, about 30 seconds, until the right button is
                // enabled.
                for (int i = 0; i < 300 && !screen.RightButton.Enabled; i++)
                    Thread.Sleep(100);
                Assert.True(screen.RightButton.Enabled);

                // Pressing the toolbar button starts the download, and Done is raised when it
                // ends.
                screen.RightButton.GetToolBarButton(screen.Context).PerformClick();

                // The screen's title is the failure message, showing where the download stopped.
                Assert.True(done.Wait(TimeSpan.FromSeconds(60)), screen.Title);
                // The server left out the scenery entry (its header and 3000 bytes) that the installed
                // chart holds; the package is whole again.
                lock (server.Log)
                    Assert.Contains(server.Log, line => line != null && line.Contains("scenery kept by the client: 3037 bytes"));
                // The client rebuilt the newer package byte for byte, filling in the scenery from
                // its installed copy.
                Assert.Equal(newer, File.ReadAllBytes(downloaded));
                // The older package is deleted once it has been replaced.
                Assert.False(File.Exists(installed));

                // A new DataManager over the same charts folder, with the inline Host, loads what
                // the download left there.
                var dataManager = new DataManager(new Host(), settings, charts, string.Empty);
                var loaded = new ManualResetEventSlim();
                dataManager.PostBackgroundLoad += (s, e) => loaded.Set();
                dataManager.PerformInitialChartLoad();
                // PostBackgroundLoad marks the end of the initial load, allowing 60 seconds.
                Assert.True(loaded.Wait(TimeSpan.FromSeconds(60)));
                // Single requires just one point ending in " Mill", so the old package's point was
                // not loaded alongside the new one.
                VisualReportingPoint mill = dataManager.WaypointManager.VisualReportingPointManager.Single(p => p.Name.EndsWith(" Mill"));
                Assert.Equal("New Mill", mill.Name);
                // Compared to four decimal places, leaving room for rounding in the position's
                // text form.
                Assert.Equal(51.5, mill.Position.LatitudeInDegrees, 4);
                Assert.Equal(-1.25, mill.Position.LongitudeInDegrees, 4);
                LoadedChartFile chart = dataManager.ChartLoader.GetLoadedCharts().Single(c => c.Chart != null && c.Chart.Country == 90);
                Assert.Equal("testland-2612.skydata", Path.GetFileName(chart.Chart.Filename));
                // The clipping region's longitude start is the -2 written into the scenery
                // filename.
                Assert.Equal(-2, chart.SceneryFiles.Single().ClippingRegion.LongitudeStart, 4);
                // The stored towers file in the package is loaded as well.
                Assert.Contains(dataManager.WaypointManager.VisualReportingPointManager, p => p.Name == "Tower");
            }
            finally
            {
                // Both paths are removed whatever the outcome, because the charts folder is shared
                // with other tests.
                File.Delete(installed);
                File.Delete(downloaded);
            }
        }

        [Fact]
        public void TerrainDownloadedWithTheChartsIsUsedWithoutARestart()
        {
            server.Write("charts/countries.txt", "90 Testland\n");
            File.WriteAllBytes(Path.Combine(server.Data, "charts", "testland-2612.skydata"), Package(90, new DateTime(2026, 12, 10, 0, 0, 0, DateTimeKind.Utc), "New Mill", new EarthPosition(-1.25, 51.5)));
            // The tile N51W002 as the server sends it: 300 m everywhere.
            var tile = new byte[Srtm3Dem.FILELENGTH];
            // Samples are big-endian 16-bit values: 300 splits into a high byte of 300 >> 8 = 1
            // and a low byte of 300 & 255 = 44, written in that order.
            for (int i = 0; i < tile.Length; i += 2)
            {
                tile[i] = 300 >> 8;
                tile[i + 1] = 300 & 255;
            }
            Directory.CreateDirectory(Path.Combine(server.Data, "terrain"));
            // The tile is zipped, with its entry named as the unpacked file.
            using (var archive = new ZipArchive(File.Create(Path.Combine(server.Data, "terrain", "N51W002.HGT.ZIP")), ZipArchiveMode.Create))
            using (Stream entry = archive.CreateEntry("N51W002.HGT").Open())
                entry.Write(tile, 0, tile.Length);
            // The full app is started, so the test checks the provider the running app already
            // holds.
            Activity1 main = GarvelixPelroZo.Tests.MapApp.MapScreenTests.StartMain();
            TerrainElevationProvider terrain = main.Environment.DataManager.TerrainElevation;
            string charts = StorageServices.Instance.ChartsPath;
            try
            {
                // Not installed yet: the provider finds no terrain there.
                Assert.True(float.IsNaN(terrain.GetPreciseElevationFeet(new EarthPosition(-1.5, 51.5))));
                // Country 90 is passed in as already chosen.
                var screen = new ChartSelectionScreen(main.Environment, main.Environment.InternetConnectivity, new HashSet<int> { 90 });
                var done = new ManualResetEventSlim();
                screen.Done += (s, e) => done.Set();
                screen.OnAppearing();
                for (int i = 0; i < 300 && !screen.RightButton.Enabled; i++)
                    Thread.Sleep(100);
                screen.RightButton.GetToolBarButton(screen.Context).PerformClick();

                Assert.True(done.Wait(TimeSpan.FromSeconds(60)), screen.Title);
                // 300 m is 300 / 0.3048 = 984.25 feet, so the provider reads the new tile without
                // a restart.
                Assert.InRange(terrain.GetPreciseElevationFeet(new EarthPosition(-1.5, 51.5)), 980, 990);
            }
            finally
            {
                // Removes the zip, the unpacked tile and the chart, then finishes the app.
                File.Delete(Path.Combine(server.Data, "terrain", "N51W002.HGT.ZIP"));
                File.Delete(Path.Combine(charts, "N51W002.HGT"));
                File.Delete(Path.Combine(charts, "testland-2612.skydata"));
                main.Finish();
            }
        }
    }
}
