using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.UI;
using Xunit;

namespace GarvelixPelroZo.Tests.Planning
{
    // A route planned in the environment that Activity1 builds, on a UI thread of its own: the route
    // menu's Start Again before and after each test, and taps that extend the route as the map does.
    public abstract class PlannedRoute : IDisposable
    {
        internal readonly UiThread ui = new UiThread();
        internal readonly Activity1 main;
        internal readonly ApplicationEnvironment environment;
        internal readonly string folder = Path.Combine(Path.GetTempPath(), "plan-route-" + Guid.NewGuid().ToString("N"));

        internal static readonly Aerodrome Alpha = new Aerodrome("Alpha", new EarthPosition(-1.0, 51.0), null, "");
        internal static readonly Aerodrome Bravo = new Aerodrome("Bravo", new EarthPosition(-0.5, 51.3), null, "");
        internal static readonly Aerodrome Charlie = new Aerodrome("Charlie", new EarthPosition(0.2, 51.1), null, "");
        internal static readonly Aerodrome Delta = new Aerodrome("Delta", new EarthPosition(0.5, 51.6), null, "");

        protected PlannedRoute()
        {
            main = ui.Invoke(() =>
            {
                new Activity().StartActivity(typeof(Activity1));
                return Assert.IsType<Activity1>(ActivityHost.Current);
            });
            environment = main.Environment;
            // Start Again, as the route menu does: an empty route and a fresh undo stack.
            ui.Invoke(() => environment.DocumentManagement.StartAgain());
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            try
            {
                ui.Invoke(() =>
                {
                    environment.DocumentManagement.StartAgain();
                    main.Finish();
                });
            }
            finally
            {
                ui.Dispose();
                Directory.Delete(folder, true);
            }
        }

        internal Journey Journey { get { return environment.Trip.SelectedJourney; } }

        // Tapping waypoints on the map: RouteInteractionOverlay extends the route with each one.
        internal void Tap(params Waypoint[] waypoints)
        {
            foreach (Waypoint waypoint in waypoints)
                RouteCreationServices.ExtendRoute(Journey, environment.DataManager, waypoint, environment.Options.PlanningWarningThresholdOptions, false);
        }

        internal EarthPosition[] Points()
        {
            return new[] { Journey.Start.Position }.Concat(Journey.Legs.Select(l => l.Finish.Position)).ToArray();
        }

        internal TableViewItem RouteMenuRow(string text)
        {
            var menu = new RouteMenu(environment, main.MainScreen);
            menu.Populate();
            var source = (TableViewItemSource)typeof(SimpleTableViewController).GetProperty("Source", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(menu);
            return source.Categories.SelectMany(c => c.Items).FirstOrDefault(i => i.Text == text);
        }
    }
}
