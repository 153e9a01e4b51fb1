using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.OS;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;
using Xunit;

namespace GarvelixPelroZo.Tests.Planning
{
    // Saving, opening, exporting and sharing a route in the environment that Activity1 builds, through
    // DocumentManagement and the share attachments, as the route menu calls them.
    public class RouteFileTests : PlannedRoute
    {
        [Fact]
        public void ARouteSavedOrExportedOpensAgainAndAFileThatCannotBeReadLeavesAnEmptyRoute()
        {
            ui.Invoke(() =>
            {
                Tap(Alpha, Bravo, Charlie);
                string native = Path.Combine(folder, "trip.flightplan"), gpx = Path.Combine(folder, "trip.gpx");
                environment.DocumentManagement.SaveAsShell(native);
                environment.DocumentManagement.SaveAsShell(gpx);
                Assert.False(environment.UndoManager.Modified);

                foreach (string file in new[] { native, gpx })
                {
                    environment.DocumentManagement.StartAgain();
                    using (Stream stream = File.OpenRead(file))
                        Assert.True(environment.DocumentManagement.OpenRoute(file, stream));
                    Assert.Equal(file, environment.DocumentManagement.Filename);
                    Assert.Equal(3, Points().Length);
                    Assert.Equal(Charlie.Position.LatitudeInDegrees, Journey.FinishPosition.LatitudeInDegrees, 4);
                }

                // A broken route file and a type nothing reads both leave an empty route and no file.
                string broken = Path.Combine(folder, "broken.flightplan");
                File.WriteAllText(broken, "not a route");
                foreach (string file in new[] { broken, Path.Combine(folder, "trip.xyz") })
                {
                    using (Stream stream = new MemoryStream(File.ReadAllBytes(broken)))
                        Assert.False(environment.DocumentManagement.OpenRoute(file, stream));
                    Assert.Empty(Journey.Legs);
                    Assert.Equal(string.Empty, environment.DocumentManagement.Filename);
                }
            });
        }

        [Fact]
        public void TheReopenedRoutesProfileClimbsToTheLevelsOfItsLegsAsBeforeTheRestart()
        {
            double middle = 0, planned = 0;
            ui.Invoke(() =>
            {
                // The route at 3000 ft, its first leg dragged down to 1000 ft on the profile.
                Tap(Alpha, Bravo, Charlie);
                Journey.SetLevel(VerticalPosition.Altitude(3000));
                Journey.Legs[0].SetNewLevel(VerticalPosition.Altitude(1000));
                middle = Journey.Legs[0].Distance + Journey.Legs[1].Distance / 2;
                planned = Journey.Model.GetAltitudeFromDistance(middle);
            });
            string autosave = StorageServices.Instance.AutoSaveFile;
            try
            {
                // The programs of earlier tests keep their minute's save after they finish (with no route it
                // deletes the autosave), so one of them may take the autosave between this save and the
                // restart: then the save and the restart are made again.
                bool reopened = false;
                for (int attempt = 0; attempt < 3 && !reopened; attempt++)
                {
                    // The minute's save writes the route once the saved state has loaded.
                    File.Delete(autosave);
                    var watch = System.Diagnostics.Stopwatch.StartNew();
                    while (!File.Exists(autosave) && watch.ElapsedMilliseconds < 20000)
                    {
                        ui.Invoke(() => environment.StateSerialization.SaveState());
                        System.Threading.Thread.Sleep(100);
                    }
                    Briefing.BriefingRoute.Run(restarted =>
                    {
                        reopened = restarted.RunUntil(() => restarted.Environment.Trip.SelectedJourney.Legs.Count == 2);
                        if (reopened)
                            Assert.Equal(planned, restarted.Environment.Trip.SelectedJourney.Model.GetAltitudeFromDistance(middle), 0);
                    });
                }
                Assert.True(reopened);
            }
            finally
            {
                File.Delete(autosave);
            }
        }

        [Fact]
        public void SharingAttachesTheRouteAsFilesNamedAfterIt()
        {
            ui.Invoke(() =>
            {
                Tap(Alpha, Bravo, Charlie);
                Assert.NotNull(RouteMenuRow(LanguageStrings.ButtonShare));

                // The attachments the Share row puts on its intent, first the route and its GPX.
                var attachments = new List<IParcelable>();
                EmailUtilities.AttachNativeRouteToEmail(environment, attachments);
                EmailUtilities.AttachGpxRouteToEmail(environment, attachments);

                string[] files = attachments.Select(a => new Uri(a.ToString()).LocalPath).ToArray();
                string title = Path.GetFileNameWithoutExtension(environment.DocumentManagement.GetDefaultFilenameForSaving());
                Assert.Equal(new[] { title + ".flightplan", title + ".gpx" }, files.Select(Path.GetFileName));
                Assert.StartsWith("N51°00'00 W001°00'00 - ", title);

                environment.DocumentManagement.StartAgain();
                using (Stream stream = File.OpenRead(files[0]))
                    Assert.True(environment.DocumentManagement.OpenRoute(files[0], stream));
                Assert.Equal(3, Points().Length);
            });
        }

        /// <summary>
        /// Inside the loop of the modal open screen that open shows: each row's cells, read once the cloud's
        /// list has come when cloud is set (30 s at most); then the screen is closed, or the row named choose
        /// is opened with OK. The awaits of the screen's cloud list post to the test's UI thread, and the pilot
        /// runs them.
        /// </summary>
        internal static string[][] OpenScreenRows(UiThread ui, bool cloud, Action open, string choose = null)
        {
            string[][] rows = null;
            System.Windows.Forms.WindowsFormsSynchronizationContext.AutoInstall = false;
            int ticks = 0;
            var pilot = new System.Windows.Forms.Timer { Interval = 100 };
            pilot.Tick += (s, e) =>
            {
                ui.RunPosted();
                var screen = System.Windows.Forms.Application.OpenForms.OfType<HybridOpenScreen>().FirstOrDefault();
                if (screen == null || cloud && screen.CloudFiles == null && ++ticks < 300)
                    return;
                pilot.Stop();
                var list = (System.Windows.Forms.ListView)screen.Controls.Find("listView1", true).Single();
                rows = list.Items.Cast<System.Windows.Forms.ListViewItem>()
                    .Select(i => i.SubItems.Cast<System.Windows.Forms.ListViewItem.ListViewSubItem>().Select(c => c.Text).ToArray()).ToArray();
                if (choose == null)
                    screen.Close();
                else
                {
                    list.Items.Cast<System.Windows.Forms.ListViewItem>().Single(i => i.Text == choose).Selected = true;
                    ((System.Windows.Forms.Button)screen.Controls.Find("btnOK", true).Single()).PerformClick();
                }
            };
            pilot.Start();
            try
            {
                open();
            }
            finally
            {
                pilot.Dispose();
                System.Windows.Forms.WindowsFormsSynchronizationContext.AutoInstall = true;
            }
            return rows;
        }

        [Fact]
        public void RouteOpenListsTheSavedRoutes()
        {
            string saved = Path.Combine(StorageServices.Instance.RoutesPath, "Oxmere circuit.flightplan");
            string[] listed = null;
            ui.Invoke(() =>
            {
                Tap(Alpha, Bravo);
                environment.DocumentManagement.SaveAsShell(saved);
                environment.DocumentManagement.StartAgain();

                // The route menu in its popover, as the Route button opens it, built for the empty route.
                var menu = new RouteMenu(environment, main.MainScreen);
                UserInterfaceHelpers.LaunchInPopup(menu, main.MainScreen, true);
                try
                {
                    listed = OpenScreenRows(ui, false, () => GarvelixPelroZo.Tests.UI.SettingsTests.Item<TableViewItem>(menu, LanguageStrings.ButtonOpen).OnClicked(EventArgs.Empty), "Oxmere circuit").Select(row => row[0]).ToArray();
                    // The route opened, the menu left on screen offers its rows, Share among them.
                    Assert.Equal(2, Points().Length);
                    GarvelixPelroZo.Tests.UI.SettingsTests.Item<TableViewItem>(menu, LanguageStrings.ButtonShare);
                }
                finally
                {
                    UserInterfaceHelpers.DismissPopovers();
                    File.Delete(saved);
                }
            });
            Assert.Contains("Oxmere circuit", listed);
        }

        [Fact]
        public void SaveAsWritesTheNameTypedWhenSaveIsTapped()
        {
            string typed = Path.Combine(StorageServices.Instance.RoutesPath, "Kelby Typed.flightplan");
            ui.Invoke(() =>
            {
                // The route menu in its popover, as the Route button opens it; Save as pushes the save screen there.
                Tap(Alpha, Bravo);
                var menu = new RouteMenu(environment, main.MainScreen);
                UserInterfaceHelpers.LaunchInPopup(menu, main.MainScreen, true);
                GarvelixPelroZo.Tests.UI.SettingsTests.Item<TableViewItem>(menu, SettingsScreen.TrimColon(LanguageStrings.MenuSaveAsEllipsis)).OnClicked(EventArgs.Empty);
                var save = Assert.IsType<HybridSaveScreen>(UserInterfaceHelpers.CurrentNavigationController.DisplayingView);
                var name = GarvelixPelroZo.Tests.UI.SettingsTests.Item<TableViewBoundTextFieldItem>(save, LanguageStrings.LabelName);
                name.Control.RequestFocus();
                name.Control.Text = "Kelby Typed";
                try
                {
                    save.RightButton.GetToolBarButton(save.Context).PerformClick();
                    Assert.True(File.Exists(typed));
                    Assert.Null(UserInterfaceHelpers.CurrentFloatingViewHost);
                }
                finally
                {
                    UserInterfaceHelpers.DismissPopovers();
                    File.Delete(typed);
                }
            });
            // Leaving the name field as the screen closes asks nothing further.
            ui.Invoke(() => Assert.Null(GarvelixPelroZo.Tests.UI.HelpTests.ShownAlert(m => m.StartsWith("Replace"))));
        }
    }
}
