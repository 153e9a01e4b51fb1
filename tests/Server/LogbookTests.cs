/*
 * Checks that updating the digital logbook from the logs screen opens a page from the local server
 * that lists a flight log held in its cloud folder. The log is written straight into the server's
 * data folder; the test then reads the words the web view shows through private fields and presses
 * Back to return to the main screen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Garvelix.Mapping;
using Garvelix.PelroZo;
using Garvelix.PelroZo.Analysis;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;
using Xunit;

namespace GarvelixPelroZo.Tests.Server
{
    public partial class LocalServerTests
    {
        [Fact]
        public void UpdateDigitalLogbookShowsTheServersLogbookPageListingTheLogsInTheCloud()
        {
            // A log backed up to the cloud, and none left to back up here.
            string name = "Book " + DateTime.UtcNow.ToString("yyyyMMddHHmm");
            string cloud = Path.Combine(server.Data, "cloud", "User", name + ".flightlog");
            Directory.CreateDirectory(Path.GetDirectoryName(cloud));
            FlightLogSerialization.SerializeFlightLog(cloud, SavedFlightLog.FromLegacyData(DateTime.UtcNow, new[] { new NewFlightLogSnapshot { Position = new EarthPosition(-1, 51.5) } }, string.Empty));
            // With every log marked clean there is nothing to upload first, so the page shows only
            // what the server already holds.
            SavedFlightLog.MarkFlightlogsClean();
            try
            {
                Briefing.BriefingRoute.Run(ui =>
                {
                    var logs = new LogsScreen(ui.Main.MainScreen);
                    logs.Populate();
                    UI.HelpTests.Tap(UI.SettingsTests.Item<TableViewItem>(logs, LanguageStrings.ButtonUpdateDigitalLogbook));

                    // The page comes from the server with its title, and shows the log's name; Back leaves it.
                    ServerPageBrowser page = null;
                    Assert.True(ui.RunUntil(() => (page = ui.Main.NavigationController.DisplayingView as ServerPageBrowser)?.Title == "Logbook"));
                    // The web view keeps its text as private blocks of words; reflection reads
                    // each word's Text, and joining them with spaces lets a name of several words
                    // be found.
                    var blocks = (IEnumerable<IEnumerable<object>>)typeof(Android.Webkit.WebView).GetField("blocks", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(page.WebView);
                    Assert.Contains(name, string.Join(" ", blocks.SelectMany(block => block).Select(word => (string)word.GetType().GetField("Text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(word))));
                    ui.Main.OnBackPressed();
                    Assert.Same(ui.Main.MainScreen, ui.Main.NavigationController.DisplayingView);
                });
            }
            finally
            {
                // The log file is removed even when an assertion fails, so it does not show up in
                // later tests.
                File.Delete(cloud);
            }
        }
    }
}
