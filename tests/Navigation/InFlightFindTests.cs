using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Application = System.Windows.Forms.Application;
using Timer = System.Windows.Forms.Timer;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.Scraping;
using Garvelix.PelroZo.UI;
using Xunit;

namespace GarvelixPelroZo.Tests.Navigation
{
    // In-flight find: the planning screen's FindInFlight opens the waypoint finder modally, measured
    // from the aircraft; the pilot types a name and picks the result, and the finder closes onto the
    // waypoint's tools.
    public class InFlightFindTests : SimulatedFlight
    {
        // What the finder posts while it is open (its search results), run by the pilot's timer in the
        // dialog's loop: Mono's WinForms context hands a post to the thread that first used WinForms,
        // which may be an earlier test's UI thread.
        sealed class DialogLoop : System.Threading.SynchronizationContext
        {
            public readonly System.Collections.Concurrent.ConcurrentQueue<Action> Posted = new System.Collections.Concurrent.ConcurrentQueue<Action>();

            public override void Post(System.Threading.SendOrPostCallback d, object state) => Posted.Enqueue(() => d(state));
        }

        [Fact]
        public void TrackWaypointOnTheToolsOfAFoundAirfieldTracksItAndClosesTheTools()
        {
            var here = new EarthPosition(-1.0, 51.2);
            var field = Field("Wexcombe", GreatCircle.CalculatePosition(here, 90, 4), true);
            On(() => Environment.DataManager.WaypointManager.AerodromeManager.AddLooseItemsForegroundThread(new[] { field }));
            LaunchSimulator();
            MoveTo(here);
            On(() =>
            {
                // As the in-flight finder pushes them once an airfield is picked.
                var tools = new WaypointToolsScreen(Environment, Main.MainScreen, WaypointToolsScreenContext.InFlightFind, field, null, DismissType.PopFromStack);
                UserInterfaceHelpers.PushOnStack(tools);
                tools.Populate();
                GarvelixPelroZo.Tests.UI.HelpTests.Tap(GarvelixPelroZo.Tests.UI.SettingsTests.Item<TableViewItem>(tools, "Track Waypoint"));
                Assert.Same(Main.MainScreen, Main.NavigationController.DisplayingView);
                Assert.Same(field, Services.CourseGuard.TrackingWaypoint);
            });
        }

        [Fact]
        public void FindInFlightPicksANearbyAirfieldClosesTheFinderAndShowsItsToolsAndRemembersTheSearch()
        {
            var here = new EarthPosition(-1.0, 51.2);
            var field = Field("Wexcombe", GreatCircle.CalculatePosition(here, 90, 4), true);
            On(() => Environment.DataManager.WaypointManager.AerodromeManager.AddLooseItemsForegroundThread(new[] { field }));
            LaunchSimulator();
            MoveTo(here);

            bool opened = false, picked = false, forced = false;
            On(() =>
            {
                // The pilot, inside the modal finder's own message loop: types the name, then, once
                // the airfield is listed, selects it and presses OK. Closed after 15 s whatever happens.
                var started = DateTime.UtcNow;
                var loop = new DialogLoop();
                var pilot = new Timer { Interval = 100 };
                pilot.Tick += (s, e) =>
                {
                    var finder = Application.OpenForms.OfType<WaypointFinder>().FirstOrDefault();
                    if (finder == null)
                        return;
                    System.Threading.SynchronizationContext.SetSynchronizationContext(loop);
                    while (loop.Posted.TryDequeue(out Action posted))
                        posted();
                    var search = (TextBox)finder.Controls.Find("txtSearch", true).Single();
                    var results = (ListView)finder.Controls.Find("lvwResults", true).Single();
                    if (DateTime.UtcNow - started > TimeSpan.FromSeconds(15))
                    {
                        pilot.Stop();
                        forced = true;
                        finder.Close();
                    }
                    else if (!opened)
                    {
                        opened = true;
                        search.Text = "Wexc";
                    }
                    else if (!picked && results.Items.Cast<ListViewItem>().FirstOrDefault(i => i.Tag == field) is ListViewItem item)
                    {
                        picked = true;
                        item.Selected = true;
                        ((Button)finder.Controls.Find("btnOK", true).Single()).PerformClick();
                    }
                };
                pilot.Start();
                var context = System.Threading.SynchronizationContext.Current;
                try
                {
                    Main.MainScreen.LaunchFeature(MajorFeature.FindInFlight);
                }
                finally
                {
                    // The rest of the test posts to the UI thread as before.
                    System.Threading.SynchronizationContext.SetSynchronizationContext(context);
                    pilot.Dispose();
                }
            });

            Assert.True(opened, "the finder never showed");
            Assert.True(picked, "the airfield was never listed");
            Assert.False(forced, "the finder did not close on the pick");

            // The tools for the airfield are pushed (EnqueueOperation; here it runs at once on the UI thread).
            WaitFor(() => Main.NavigationController.DisplayingView is WaypointToolsScreen);
            var tools = On(() => (WaypointToolsScreen)Main.NavigationController.DisplayingView);
            Assert.Same(field, typeof(WaypointToolsScreen).GetField("waypoint", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(tools));
            Assert.Equal(WaypointToolsScreenContext.InFlightFind, typeof(WaypointToolsScreen).GetField("context", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(tools));

            // The search is remembered, newest first.
            Assert.Same(field, On(() => Environment.Options.SearchHistoryOptions.GetWaypoints(Environment.DataManager).First()));
            On(() => Main.NavigationController.Pop(false));
        }
    }
}
