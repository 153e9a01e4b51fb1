/*
 * Drives the details screen for an airfield against a route planned by BriefingRoute.Run, reading
 * the screen's generated HTML and tapping its action links to check how they change the trip. One
 * test appends a new airfield to the route and then lands at an intermediate one. The other checks
 * what the page offers at the route's start when no device login exists.
 */
using System.Linq;
using System.Reflection;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Briefing;
using Xunit;

namespace GarvelixPelroZo.Tests.Briefing
{
    public class EntityDetailsTests
    {
        static string Page(EntityInformationScreen screen)
        {
            // Calls the non-public GenerateHtmlParts through reflection with no arguments. If the
            // method is renamed, GetMethod returns null; if it gains parameters, Invoke throws.
            // Either way the test fails here.
            var parts = (HtmlParts)typeof(EntityInformationScreen).GetMethod("GenerateHtmlParts", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(screen, null);
            return parts.BodyPart;
        }

        [Fact]
        public void AnAirfieldsDetailsOfferItsRoutingAndTheLinksChangeTheRoute()
        {
            BriefingRoute.Run(ui =>
            {
                Aerodrome[] route = ui.Plan();
                var lee = new Aerodrome("Lee-on-Solent", new EarthPosition(-1.208, 50.815), IcaoEntity.GetIcaoEntity("EGHF"), "");
                ui.Environment.DataManager.WaypointManager.AerodromeManager.AddLooseItemsForegroundThread(new[] { lee });

                // The expected title adds "Airfield" after the aerodrome's name.
                var details = new EntityInformationScreen(lee, ui.Environment, EntityInformationContext.WhatsHereScreenMainMap);
                Assert.Equal("Lee-on-Solent Airfield", details.Title);
                string page = Page(details);
                Assert.Contains("ios:appendToRoute()", page);
                Assert.Contains("ios:setAlternate()", page);
                // Not on the route, so there is nowhere to land or not land.
                Assert.DoesNotContain("ios:landHere()", page);

                // Appending makes a third leg whose finish is the new airfield, so the planned
                // route had two legs.
                BriefingRoute.Tap(details, "ios:appendToRoute()");
                Journey journey = ui.Environment.Trip.SelectedJourney;
                Assert.Equal(3, journey.Legs.Count);
                Assert.Equal(lee.Position, journey.Legs[2].Finish.Position);

                // Goodwood is now on the way: landing there splits the trip in two.
                var goodwood = new EntityInformationScreen(route[1], ui.Environment, EntityInformationContext.WhatsHereScreenMainMap);
                Assert.Contains("ios:landHere()", Page(goodwood));
                BriefingRoute.Tap(goodwood, "ios:landHere()");
                // The first of the two journeys ends at the intermediate airfield that was tapped.
                Assert.Equal(2, ui.Environment.Trip.Journeys.Count());
                Assert.Equal(route[1].Position, ui.Environment.Trip.Journeys.First().Legs.Last().Finish.Position);
            });
        }

        [Fact]
        public void WithoutADeviceLoginTheAirfieldPageIsEmptyAndTheRoutePageStillShows()
        {
            BriefingRoute.Run(ui =>
            {
                Aerodrome[] route = ui.Plan();
                // The airfield's own page stands behind the device login, which is refused here.
                Assert.Null(ui.Environment.Licensing.DeviceLogin);
                // Trim lets the check ignore whitespace around the empty placeholder div.
                Assert.Equal("<div class=\"emptytext\"></div>", AirfieldHtmlOutput.GenerateDetailHtmlOutput(route[0], ui.Environment).BodyPart.Trim());

                // The start of the route: a new route can start here, but one cannot land where it begins.
                string page = Page(new EntityInformationScreen(route[0], ui.Environment, EntityInformationContext.WhatsHereScreenMainMap));
                Assert.Contains("ios:startNewRoute()", page);
                Assert.DoesNotContain("ios:landHere()", page);
                Assert.DoesNotContain("ios:insertInRoute()", page);
            });
        }
    }
}
