/*
 * Tests planning warnings in the running app. The constructor starts Activity1 on a UiThread and
 * clears the document, and each test builds routes the way the new-route screens do. The warning
 * list fills some time after a change, so WaitFor polls it instead of reading it once. Every touch
 * of the environment goes through ui.Invoke, keeping the app's objects on that one thread. Dispose
 * clears the weekend view and the document before finishing the activity, so neither carries into
 * the next test. The last test drives a bare PlanningWarningService to pin down when
 * WarningsChanged fires.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Android.App;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.Properties;
using Xunit;

namespace GarvelixPelroZo.Tests.Planning
{
    // The planning warnings of the environment Activity1 builds: PlanningServices runs the
    // penetration calculation after each change of the route, and PlanningWarningProvisionService
    // turns its results and the options into the list PlanningWarningService holds.
    public class PlanningWarningTests : IDisposable
    {
        /// <summary>
        /// Owns the thread the activity runs on. Dispose disposes it last, after the activity has
        /// been finished on it.
        /// </summary>
        readonly UiThread ui = new UiThread();
        readonly Activity1 main;
        readonly ApplicationEnvironment environment;

        static readonly Aerodrome London = new Aerodrome("London", new EarthPosition(-0.2, 51.5), null, "");
        static readonly Aerodrome Dublin = new Aerodrome("Dublin", new EarthPosition(-6.27, 53.42), null, "");
        static readonly Aerodrome Touquet = new Aerodrome("Le Touquet", new EarthPosition(1.6, 50.52), null, "");

        public PlanningWarningTests()
        {
            // StartActivity must leave the new Activity1 as the current activity. IsType fails the
            // test if another activity is current.
            main = ui.Invoke(() =>
            {
                new Activity().StartActivity(typeof(Activity1));
                return Assert.IsType<Activity1>(ActivityHost.Current);
            });
            environment = main.Environment;
            // Starts from an empty route, so an earlier test's document leaves no warnings here.
            ui.Invoke(() => environment.DocumentManagement.StartAgain());
        }

        public void Dispose()
        {
            try
            {
                // The weekend view is a stored option, so it is reset here. The try/finally still
                // disposes the UI thread if this cleanup throws.
                ui.Invoke(() =>
                {
                    environment.Options.MappingOptions.WeekendView = false;
                    environment.DocumentManagement.StartAgain();
                    main.Finish();
                });
            }
            finally
            {
                ui.Dispose();
            }
        }

        string[] Warnings()
        {
            // Copies out only the warning texts, on the UI thread. The assertions then compare
            // plain strings and never read the live list from another thread.
            return ui.Invoke(() => environment.PlanningServices.PlanningWarningService.Warnings.Select(w => w.Text).ToArray());
        }

        /// <summary>
        /// Checks the condition every 20 ms for up to 20 seconds. On timeout, the failure message
        /// lists the current warnings joined by bars, to show what arrived instead.
        /// </summary>
        void WaitFor(Func<bool> condition)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(20), "Warnings now: " + string.Join(" | ", Warnings()));
                Thread.Sleep(20);
            }
        }

        // A new route from A to B, as the new-route screens make it.
        void CreateRoute(Waypoint from, Waypoint to)
        {
            // The string argument is the typed route, empty here, so the route is just the two
            // given points.
            ui.Invoke(() => RouteCreationServices.CreateLandAwayFlight(environment.DocumentManagement, environment.Trip, environment.DataManager, environment.Options.NotamBriefingOptions,
                from, to, EarthPosition.Unknown, environment.Trip.Aircraft, new FlightPlanParseParameters(), string.Empty, false));
        }

        [Fact]
        public void ARouteLeavingGreatBritainWarnsOfTheGarAndPoliceNoticeItNeedsAndTheWarningGoesWithTheRoute()
        {
            CreateRoute(London, Dublin);
            // The notice is matched by its formatted text with the arguments 2 and 12. A change to
            // either number, or to the resource's wording, fails the wait.
            WaitFor(() => Warnings().Contains(string.Format(LanguageStrings.NoticeGarPoliceRequired, 2, 12)));
            // Single shows that this warning stands alone, with nothing else on the list.
            Assert.Single(Warnings());

            // A new route replaces the old one. Its only warning must now be the plain notice,
            // without the police part.
            CreateRoute(London, Touquet);
            WaitFor(() => Warnings().Contains(string.Format(LanguageStrings.NoticeGarRequired, 2)));
            Assert.Single(Warnings());

            ui.Invoke(() => environment.DocumentManagement.StartAgain());
            // With no route, the list empties.
            WaitFor(() => Warnings().Length == 0);

            // The weekend view is noted with or without a route.
            ui.Invoke(() => environment.Options.MappingOptions.WeekendView = true);
            // SequenceEqual requires the weekend notice to be the one and only warning.
            WaitFor(() => Warnings().SequenceEqual(new[] { LanguageStrings.NoticeWeekendView }));
        }

        [Fact]
        public void ARouteThroughAClassDControlZoneWarnsOfIt()
        {
            // An active class D zone: a circle of radius 5 from the surface up to 5000. Its centre
            // lies exactly on the London to Oxford line, since -0.75 is halfway between -0.2 and
            // -1.3 and 51.65 is halfway between 51.5 and 51.8.
            var zone = new AirspaceEntity(AirspaceType.CtrCta, AirspaceClassification.D, AirspaceActive.Active,
                AirspaceApplicability.Unspecified, "Brize CTR", "EGVN", string.Empty, string.Empty, string.Empty, string.Empty,
                new CircleGeometry(new EarthPosition(-0.75, 51.65), 5), new VerticalGeometry(VerticalPosition.Height(0), VerticalPosition.Altitude(5000)));
            // Added on the UI thread through the airspace manager, so the penetration calculation
            // finds it among the loaded airspaces.
            ui.Invoke(() => environment.DataManager.AirspaceManager.AddLooseItemsForegroundThread(new[] { zone }));

            CreateRoute(London, new Aerodrome("Oxford", new EarthPosition(-1.3, 51.8), null, ""));
            // Compares by reference: the first penetrated airspace must be this very object.
            WaitFor(() => ui.Invoke(() => environment.PlanningServices.PlanningWarningService.Warnings.OfType<AirspacePlanningWarning>()
                .Any(w => w.PenetratedAirspaces[0].Airspace == zone)));
        }

        [Fact]
        public void TheWarningListCountsAsChangedOnlyWhenItsWarningsOrTheirOrderDiffer()
        {
            // Used directly, without the app's environment.
            var service = new PlanningWarningService();
            int changes = 0;
            service.WarningsChanged += (s, e) => changes++;
            // Builds a warning from its text alone.
            Func<string, PlanningWarning> red = text => new PlanningWarning(text);

            service.SetWarnings(new List<PlanningWarning> { red("Airspace"), red("Terrain") });
            // An equal list raises no event, so the count stays at one.
            service.SetWarnings(new List<PlanningWarning> { red("Airspace"), red("Terrain") });
            Assert.Equal(1, changes);

            // The same two warnings in swapped order still count as a change.
            service.SetWarnings(new List<PlanningWarning> { red("Terrain"), red("Airspace") });
            Assert.Equal(2, changes);
            // The same text in another colour is another warning.
            service.SetWarnings(new List<PlanningWarning> { red("Terrain"), new PlanningWarning("Airspace", Garvelix.PelroZo.Drawing.PelroZoColorTable.BlueWarningColors) });
            Assert.Equal(3, changes);
            // Emptying the list is a change too, and Warnings is left empty rather than null.
            service.SetWarnings(new List<PlanningWarning>());
            Assert.Equal(4, changes);
            Assert.Empty(service.Warnings);
        }
    }
}
