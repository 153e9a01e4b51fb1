using System;
using System.Linq;
using System.Reflection;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;
using Xunit;

namespace GarvelixPelroZo.Tests.Navigation
{
    // Direct-to in flight: from a waypoint's tools (NavigationServices.RouteDirect, with its
    // shortcut and replace rules) and from the in-flight menu's Direct To list.
    public class DirectToTests : SimulatedFlight
    {
        [Fact]
        public void DirectToAWaypointAheadOnTheRouteCutsTheLegsBetweenAndOffTheRouteReplacesTheRest()
        {
            PlanRoute();
            LaunchSimulator();
            var here = new EarthPosition(-1.02, 51.2);
            MoveTo(here);

            // C finishes a later leg: a shortcut from the aircraft to C, dropping B.
            Assert.True(On(() => NavigationServices.CanTakeShortcut(Services.CourseGuard, C)));
            Assert.True(On(() => Services.RouteDirect(Environment.Trip, new UserWaypoint("C", "", C))));
            Assert.Equal(new[] { A, here, C }, Turningpoints());

            // Off the route: everything from the present leg on becomes one leg to it.
            var d = new EarthPosition(-2.0, 52.0);
            var there = new EarthPosition(-0.8, 51.4);
            MoveTo(there);
            Assert.False(On(() => NavigationServices.CanTakeShortcut(Services.CourseGuard, d)));
            Assert.True(On(() => Services.RouteDirect(Environment.Trip, new UserWaypoint("D", "", d))));
            Assert.Equal(new[] { A, here, there, d }, Turningpoints());

            // A third of the way along the new leg the guidance is to D.
            MoveTo(new EarthPosition(-1.2, 51.6));
            Assert.Equal(d, On(() => Services.CourseGuard.TargetPosition));
        }

        [Fact]
        public void TheDirectToMenuOffersNearbyAirfieldsWithARunwayNearestFirstAndFliesDirectToThePickedOne()
        {
            var here = new EarthPosition(-1.0, 51.2);
            var near = Field("Near", GreatCircle.CalculatePosition(here, 45, 5), true);
            var far = Field("Far", GreatCircle.CalculatePosition(here, 200, 20), true);
            var helipad = Field("Helipad", GreatCircle.CalculatePosition(here, 300, 3), false);
            On(() => Environment.DataManager.WaypointManager.AerodromeManager.AddLooseItemsForegroundThread(new[] { far, helipad, near }));
            LaunchSimulator();
            MoveTo(here);

            var items = On(() =>
            {
                var menu = new DirectToMenu(Main.MainScreen, Environment.Trip, Environment.DataManager.WaypointManager, null, Services, Environment.Options.NavigationOptions);
                menu.Populate();
                return Items(menu);
            });
            Assert.Equal(new[] { near.Name, far.Name }, items.Select(i => i.Text));

            // With no route, direct-to starts one from the aircraft to the airfield.
            On(() => items[0].OnClicked(EventArgs.Empty));
            Assert.Equal(new[] { here, near.Position }, Turningpoints());
            Assert.Equal(near.Position, On(() => Services.CourseGuard.TargetPosition));
        }
    }
}
