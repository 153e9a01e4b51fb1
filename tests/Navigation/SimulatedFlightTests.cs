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
    // Going flying with the simulator from the planning screen, as its Simulator button does.
    public class SimulatedFlightTests : SimulatedFlight
    {
        [Fact]
        public void TheSimulatorFliesFromTheMapWithoutARouteAndLosingItsFixRaisesTheGpsWarning()
        {
            LaunchSimulator();
            Assert.True(On(() => Services.NavigationData.Navigating));
            Assert.Equal(LanguageStrings.HelpSimulator, On(() => Services.WarningService.CurrentAlert.Message));

            // Each move of the simulated aircraft is a fix; with no route it heads home.
            var here = new EarthPosition(-1.0, 51.2);
            MoveTo(here);
            Assert.Equal(here, On(() => Services.NavigationData.Position));
            Assert.Equal(GpsFixState.Excellent, On(() => Services.NavigationData.GpsFixState));
            Assert.Null(On(() => Services.CourseGuard.Course));
            Assert.Equal(On(() => Environment.PlanningServices.LocalFlightCentre), On(() => Services.CourseGuard.TargetPosition));
            WaitFor(() => !(Services.WarningService.Warning is GpsWarning));

            // Unplugged: one empty fix clears the position and the GPS warning shows.
            On(() => simulator.LostFix = true);
            Assert.Equal(EarthPosition.Unknown, On(() => Services.NavigationData.Position));
            WaitFor(() => Services.WarningService.Warning is GpsWarning);
            Assert.Equal("Seeking GPS Satellites", On(() => ((GpsWarning)Services.WarningService.Warning).HeaderText));

            // Plugged in again, the next move is a fix.
            On(() => simulator.LostFix = false);
            MoveTo(new EarthPosition(-1.0, 51.21));
            WaitFor(() => !(Services.WarningService.Warning is GpsWarning));

            // Leaving flight mode clears the position and the guidance.
            On(() => Services.GpsServices.CloseDevice());
            Assert.False(On(() => Services.NavigationData.Navigating));
            Assert.Equal(EarthPosition.Unknown, On(() => Services.NavigationData.Position));
            Assert.Equal(EarthPosition.Unknown, On(() => Services.CourseGuard.TargetPosition));
        }

        [Fact]
        public void TheSimulatorFliesTheRouteAndCourseGuidanceFollowsItLegByLeg()
        {
            PlanRoute();
            LaunchSimulator();
            var legs = On(() => Environment.Trip.SelectedJourney.Legs);

            // Part way up the leg to B: guided to B, with times to every waypoint ahead.
            MoveTo(new EarthPosition(-1.0, 51.2));
            Assert.Equal(B, On(() => Services.CourseGuard.TargetPosition));
            var leg = On(() => Services.CourseGuard.Course);
            Assert.Equal(B, leg.Finish.Position);
            Assert.Equal(legs.Count, On(() => Services.CourseGuard.FutureWaypointArrivalDetails.Length));

            // Just past B on the next leg: guided to C, and B is recorded as passed.
            MoveTo(new EarthPosition(-0.96, 51.5));
            Assert.Equal(C, On(() => Services.CourseGuard.TargetPosition));
            Assert.Equal(legs.IndexOf(leg) + 1, On(() => legs.IndexOf(Services.CourseGuard.Course)));
            Assert.NotEqual(DateTime.MinValue, On(() => Services.CourseGuard.GetAta(leg)));
        }

        [Fact]
        public void CreateWaypointHereInTheInFlightMenuDropsNumberedWaypointsAtTheAircraft()
        {
            LaunchSimulator();
            var here = new EarthPosition(-1.0, 51.25);
            MoveTo(here);
            var dropped = On(() =>
            {
                var menu = new NavigationMenu(Environment, Main.MainScreen);
                menu.Populate();
                var item = Items(menu).First(i => i.Text == LanguageStrings.ButtonCreateWaypointHere);
                item.OnClicked(EventArgs.Empty);
                item.OnClicked(EventArgs.Empty);
                return Environment.DataManager.WaypointManager.UserWaypointManager.FindFolder(
                    Garvelix.PelroZo.IO.CloudStorageSync.AddNoSyncPrefix(Garvelix.Aviation.Managers.UserWaypointManager.DroppedWaypointsFileTitle));
            });
            try
            {
                var names = dropped.Waypoints.Entities.Select(w => w.Name).ToArray();
                Assert.Equal(2, names.Length);
                Assert.Equal(names.Length, names.Distinct().Count());
                Assert.All(dropped.Waypoints.Entities, w => Assert.Equal(here, w.Position));
            }
            finally
            {
                On(() => Environment.DataManager.WaypointManager.UserWaypointManager.DeleteFile(Garvelix.PelroZo.StorageServices.Instance.WaypointsPath, dropped));
            }
        }
    }
}
