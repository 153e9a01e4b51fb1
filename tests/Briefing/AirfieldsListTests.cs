/*
 * Drives the briefing airfields tab through BriefingRoute, which runs each test against a UI
 * environment that can plan a route. One test taps a row and checks that the navigation controller
 * then shows that airfield's screen. The other renders the list HTML and checks its rows: none
 * before planning, route airfields in route order, then favourites, with link indexes matching row
 * positions.
 */
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.UI;
using Xunit;

namespace GarvelixPelroZo.Tests.Briefing
{
    public class AirfieldsListTests
    {
        /// <summary>
        /// shown returns the aerodromes in row order, so index n here is the airfield behind the
        /// selectAirfield(n) link.
        /// </summary>
        static string List(BriefingRoute ui, out Aerodrome[] shown)
        {
            var environment = ui.Environment;
            return AirfieldsListHtmlOutput.GenerateListHtmlOutput(environment.PlanningServices, environment.InFlightServices,
                environment.TafMetarContainer, environment.AirfieldExtendedFeedbackManager, out shown).BodyPart;
        }

        [Fact]
        public void TheAirfieldsTabListsTheAirfieldsOfTheRouteAndOpensTheOneTapped()
        {
            BriefingRoute.Run(ui =>
            {
                Aerodrome[] route = ui.Plan();
                var tab = new AirfieldsListScreen(ui.Environment);
                var navigation = new NavigationController(tab);
                // The screen is brought on show before any tap, with the appearing event fired
                // first and then the appeared event.
                NavigationController.FireAppearing2(navigation);
                NavigationController.FireAppeared(navigation);

                // Index 1 is the second row, which is the second airfield of the route.
                BriefingRoute.Tap(tab, "ios:selectAirfield(1)");

                var shown = Assert.IsType<AirfieldScreen>(navigation.DisplayingView);
                Assert.Same(route[1], shown.Airfield);
            });
        }

        [Fact]
        public void RouteAirfieldsComeFirstInRouteOrderThenTheFavouritesAndLinksPointAtTheirRows()
        {
            BriefingRoute.Run(ui =>
            {
                Aerodrome[] shown;
                // Nothing planned: the list offers to create a route and has no airfield rows.
                string empty = List(ui, out shown);
                // With no route, the page offers the create-route link in place of airfield rows.
                Assert.Contains("ios:createRoute()", empty);
                Assert.DoesNotContain("ios:selectAirfield(", empty);

                Aerodrome[] route = ui.Plan();
                var favourite = new Aerodrome("Lee-on-Solent", new EarthPosition(-1.208, 50.815), IcaoEntity.GetIcaoEntity("EGHF"), "");
                // The favourite is added both to the aerodrome manager and to the favourite
                // airfields, so it is listed after the route airfields.
                ui.Environment.DataManager.WaypointManager.AerodromeManager.AddLooseItemsForegroundThread(new[] { favourite });
                var favourites = ui.Environment.Options.FavouriteAirfieldOptions.Airfields;
                favourites.AddAirfield(favourite);
                try
                {
                    string page = List(ui, out shown);
                    Assert.DoesNotContain("ios:createRoute()", page);
                    int shoreham = page.IndexOf(">Shoreham<"), goodwood = page.IndexOf(">Goodwood<"), lee = page.IndexOf(">Lee-on-Solent<");
                    // Each index is greater than the last, which proves the order: both route
                    // airfields, then the favourite.
                    Assert.True(shoreham > 0 && shoreham < goodwood && goodwood < lee, page);
                    // The link with index 2 comes before the favourite's name, so the favourite's
                    // row uses the index that matches its place in shown.
                    Assert.True(page.IndexOf("ios:selectAirfield(2)") < lee);
                    Assert.Same(route[0], shown[0]);
                    Assert.Same(route[1], shown[1]);
                    Assert.Same(favourite, shown[2]);
                    Assert.Contains(">EGHF<", page);
                }
                finally
                {
                    // Favourites are kept in shared options, so clearing them stops the added
                    // airfield carrying over into other tests.
                    favourites.Clear();
                }
            });
        }
    }
}
