using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Views;
using Garvelix.Mapping;
using Garvelix.PelroZo;
using Garvelix.PelroZo.Analysis;
using Garvelix.PelroZo.IO;
using Garvelix.PelroZo.Mapping;
using Xunit;

namespace GarvelixPelroZo.Tests.Server
{
    public partial class LocalServerTests
    {
        [Fact]
        public async Task TheHeatmapOfTwoUploadedLogsIsDownloadedAndDrawnInColourAlongTheirTracks()
        {
            // Two logs saved to the cloud as the backup screen saves them, flown eastwards a few miles apart.
            DateTime start = new DateTime(2025, 3, 10, 9, 0, 0, DateTimeKind.Utc);
            EarthPosition[][] tracks = new[] { 51.5, 51.56 }.Select(latitude => Enumerable.Range(0, 21).Select(i => new EarthPosition(-1.1 + i * 0.01, latitude)).ToArray()).ToArray();
            for (int n = 0; n < tracks.Length; n++)
            {
                DateTime begun = start.AddDays(n);
                var snapshots = tracks[n].Select((position, i) => new NewFlightLogSnapshot { ElapsedTime = (uint)(i * 10000), Position = position });
                string file = Path.Combine(settings, "Heat " + begun.ToString("yyyyMMddHHmm") + ".flightlog");
                FlightLogSerialization.SerializeFlightLog(file, SavedFlightLog.FromLegacyData(begun, snapshots, string.Empty));
                await new CloudStoragePutFileJob(Path.GetFileName(file), File.ReadAllBytes(file), begun).ExecuteAsync(connectivity);
            }

            using (var ui = new Planning.UiThread())
            {
                Activity1 main = ui.Invoke(() =>
                {
                    new Activity().StartActivity(typeof(Activity1));
                    return (Activity1)ActivityHost.Current;
                });
                try
                {
                    // Behind the logs screen's licence check, in the logs' popover: the download of March's
                    // heatmap, which opens the heatmap's map on the main screen.
                    ui.Invoke(() => UserInterfaceHelpers.LaunchInPopup(new DownloadHeatmapScreen(main.Environment, new DateTime(2025, 3, 1), new DateTime(2025, 4, 1)), main.MainScreen, true));
                    MapView map = null;
                    WaitFor(() => ui.Invoke(() => (map = (main.NavigationController.DisplayingView as HeatmapScreen)?.Content as MapView) != null));
                    HeatmapOverlay overlay = ui.Invoke(() =>
                    {
                        map.RenderingStrategy = MapRenderingStrategy.Synchronous;
                        map.Measure(View.MeasureSpec.MakeMeasureSpec(400, MeasureSpecMode.Exactly), View.MeasureSpec.MakeMeasureSpec(300, MeasureSpecMode.Exactly));
                        map.Layout(0, 0, 400, 300);
                        using (var bitmap = Android.Graphics.Bitmap.CreateBitmap(400, 300, Android.Graphics.Bitmap.Config.Argb8888))
                        using (var canvas = new Android.Graphics.Canvas(bitmap))
                            map.Draw(canvas);
                        return map.Overlays.OfType<HeatmapOverlay>().Single();
                    });
                    WaitFor(() => ui.Invoke(() => overlay.ShowingHeatmap != null));

                    ui.Invoke(() =>
                    {
                        HeatmapResult heatmap = overlay.ShowingHeatmap;
                        Assert.Equal(2, heatmap.FlightCount);
                        Func<EarthPosition, Color> pixel = position =>
                        {
                            Point point = Point.Round(heatmap.Projection.WorldToLocalPlatform(position));
                            return heatmap.Bitmap.GetPixel(point.X, point.Y);
                        };
                        // Coloured along each track; no colour between them, where no one flew.
                        Assert.All(tracks.SelectMany(track => track), position => Assert.NotEqual(0, pixel(position).A));
                        Assert.Equal(0, pixel(new EarthPosition(-1, 51.53)).A);
                    });
                }
                finally
                {
                    ui.Invoke(() =>
                    {
                        UserInterfaceHelpers.DismissPopovers();
                        main.Finish();
                    });
                }
            }
        }
    }
}
