using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Garvelix.Mapping;
using Garvelix.PelroZo;
using Garvelix.PelroZo.Analysis;
using Garvelix.PelroZo.IO;
using Xunit;

namespace GarvelixPelroZo.Tests.Server
{
    public partial class LocalServerTests
    {
        [Fact]
        public async Task AHeatmapIsMadeOfTheTracksOfTheCloudFlightLogsThatStartedInThePeriod()
        {
            // Three logs saved to the cloud as the backup screen saves them; the third starts after the period.
            DateTime start = new DateTime(2025, 3, 10, 9, 0, 0, DateTimeKind.Utc);
            for (int n = 0; n < 3; n++)
            {
                DateTime begun = start.AddDays(n * 12);
                var snapshots = Enumerable.Range(0, 3).Select(i => new NewFlightLogSnapshot { ElapsedTime = (uint)(i * 10000), Position = new EarthPosition(-1 + i * 0.01, 51 + n) });
                string file = Path.Combine(settings, "Heat " + begun.ToString("yyyyMMddHHmm") + ".flightlog");
                FlightLogSerialization.SerializeFlightLog(file, SavedFlightLog.FromLegacyData(begun, snapshots, string.Empty));
                await new CloudStoragePutFileJob(Path.GetFileName(file), File.ReadAllBytes(file), begun).ExecuteAsync(connectivity);
            }

            // As DownloadHeatmapScreen asks for March 2025 and reads the answer.
            DateTime from = new DateTime(2025, 3, 1), to = new DateTime(2025, 4, 1);
            var query = new ServerDownloadFileQuery(InternetConnectivity.GetUrlForApi("Heatmap/CreateLogComposite?fromDate=" + from.ToString("O") + "&todate=" + to.ToString("O")), "application/octet-stream");
            await query.ExecuteAsync(connectivity, true);
            string heatmap = Path.Combine(settings, "heatmap.bin");
            query.CommitFile(heatmap);
            LogCompositeFile composite = LogCompositeFile.FromFile(heatmap);

            Assert.Equal(2, composite.FlightCount);
            Assert.Equal(from, composite.FromDate);
            Assert.Equal(51.5, composite.InitialPosition.LatitudeInDegrees, 3);
            PolylineGeometry[] tracks = composite.EnumerateCompositePaths(new Progress<int>(), CancellationToken.None).ToArray();
            Assert.Equal(new[] { 51f, 52f }, tracks.Select(t => t.Points[0].LatitudeInDegrees).OrderBy(l => l));
            Assert.All(tracks, t => Assert.Equal(new[] { -1f, -0.99f, -0.98f }, t.Points.Select(p => p.LongitudeInDegrees)));
        }
    }
}
