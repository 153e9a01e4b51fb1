using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Views;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo;
using Garvelix.PelroZo.Analysis;
using Garvelix.PelroZo.IO;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;
using Xunit;

namespace GarvelixPelroZo.Tests.Server
{
    public partial class LocalServerTests
    {
        [Fact]
        public async Task TheHeatmapOfTwoUploadedLogsIsDownloadedAndDrawnInColourAlongTheirTracks()
        {
            // Two logs flown eastwards a few miles apart: the first kept here, the second saved only to the cloud
            // as the backup screen saves them.
            DateTime start = new DateTime(2025, 3, 10, 9, 0, 0, DateTimeKind.Utc);
            EarthPosition[][] tracks = new[] { 51.5, 51.56 }.Select(latitude => Enumerable.Range(0, 21).Select(i => new EarthPosition(-1.1 + i * 0.01, latitude)).ToArray()).ToArray();
            SavedFlightLog[] logs = new SavedFlightLog[tracks.Length];
            string kept = Path.Combine(StorageServices.Instance.LogsPath, "Heat " + start.ToString("yyyyMMddHHmm") + ".flightlog");
            for (int n = 0; n < tracks.Length; n++)
            {
                DateTime begun = start.AddDays(n);
                var snapshots = tracks[n].Select((position, i) => new NewFlightLogSnapshot { ElapsedTime = (uint)(i * 10000), Position = position });
                string file = n == 0 ? kept : Path.Combine(settings, "Heat " + begun.ToString("yyyyMMddHHmm") + ".flightlog");
                logs[n] = SavedFlightLog.FromLegacyData(begun, snapshots, string.Empty);
                logs[n].UpdateAircraftRegistration("G-HEA" + n);
                FlightLogSerialization.SerializeFlightLog(file, logs[n]);
                if (n == 1)
                    await new CloudStoragePutFileJob(new[] { CloudStoragePutFileModel.FromFile(file) }).ExecuteAsync(connectivity);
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
                    // The logs' popover, as the Logs button opens it: Back up all to the cloud uploads the log kept
                    // here, and its Close, once it has finished, takes the backup screen away.
                    LogsScreen logsScreen = null;
                    BackupToCloudScreen backup = ui.Invoke(() =>
                    {
                        logsScreen = new LogsScreen(main.MainScreen);
                        UserInterfaceHelpers.LaunchInPopup(logsScreen, main.MainScreen, true);
                        logsScreen.Populate();
                        UI.SettingsTests.Item<TableViewItem>(logsScreen, LanguageStrings.ButtonBackupAllToCloud).OnClicked(EventArgs.Empty);
                        return (BackupToCloudScreen)UserInterfaceHelpers.CurrentNavigationController.DisplayingView;
                    });
                    WaitFor(() => ui.Invoke(() => backup.RightButton.Text == LanguageStrings.ButtonClose));
                    ui.Invoke(() =>
                    {
                        Assert.True(backup.Successful, backup.Status);
                        backup.RightButton.GetToolBarButton(backup.Context).PerformClick();
                        Assert.Same(logsScreen, UserInterfaceHelpers.CurrentNavigationController.DisplayingView);
                    });

                    // Every log now in the cloud, a backup cancelled before the cloud's list has come does
                    // nothing more once it comes: the logs stay marked as not backed up.
                    SavedFlightLog.MarkFlightlogsDirty();
                    int asked;
                    lock (server.Log)
                        asked = server.Log.Count;
                    BackupToCloudScreen cancelled = ui.Invoke(() =>
                    {
                        UI.SettingsTests.Item<TableViewItem>(logsScreen, LanguageStrings.ButtonBackupAllToCloud).OnClicked(EventArgs.Empty);
                        var screen = (BackupToCloudScreen)UserInterfaceHelpers.CurrentNavigationController.DisplayingView;
                        screen.RightButton.GetToolBarButton(screen.Context).PerformClick();
                        return screen;
                    });
                    // Once the server has had the backup's list request, the same list asked for again from the UI
                    // thread comes back behind the backup's answer.
                    WaitFor(() => { lock (server.Log) return server.Log.Skip(asked).Any(line => line != null && line.Contains("/Cloud/User/ListFiles")); });
                    ui.Invoke(() => new CloudStorageListFilesJob(CloudStorageRoot.User, string.Empty, "*.flightlog", false).ExecuteAsync(connectivity)).Wait();
                    ui.Invoke(() =>
                    {
                        Assert.False(cancelled.Successful);
                        Assert.True(SavedFlightLog.AreFlightlogsDirty);
                        Assert.Same(logsScreen, UserInterfaceHelpers.CurrentNavigationController.DisplayingView);
                    });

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

                    // All my logs, read once the cloud has answered: the log kept here and in the cloud is one
                    // row, and the later one, only in the cloud, comes first with its start, aircraft and distance.
                    string[][] rows = null;
                    ui.Invoke(() =>
                    {
                        logsScreen = new LogsScreen(main.MainScreen);
                        logsScreen.Populate();
                        rows = Planning.RouteFileTests.OpenScreenRows(ui, true, () => UI.SettingsTests.Item<TableViewItem>(logsScreen, LanguageStrings.ButtonAllMyLogs).OnClicked(EventArgs.Empty))
                            .Where(row => row[0] == "Heat").ToArray();
                    });
                    Assert.Equal(new[] { "Cloud", "Local, Cloud" }, rows.Select(r => r[4]));
                    Assert.Equal(new[] { FormattingOptions.Default.FormatDistance(logs[1].TotalDistance), "GHEA1", FormattingOptions.Default.FormatDateTime(start.AddDays(1)) }, rows[0].Skip(1).Take(3));
                }
                finally
                {
                    ui.Invoke(() =>
                    {
                        UserInterfaceHelpers.DismissPopovers();
                        main.Finish();
                    });
                    File.Delete(kept);
                    SavedFlightLog.MarkFlightlogsClean();
                }
            }
        }
    }
}
