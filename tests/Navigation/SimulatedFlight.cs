/*
 * Base class for in-flight tests that fly the simulator launched from the planning screen, with
 * its aircraft stopped so it moves only when MoveTo places it. LaunchSimulator must run before
 * MoveTo, since both use the simulator field it sets. It also offers a sample three-point route, a
 * read-back of the selected journey's turning points, a flattener for the items of a table screen,
 * and a factory for test aerodromes.
 */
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
    // Flying the simulator as the planning screen's Simulator button launches it. The simulated
    // aircraft is held still (its clock stopped) and moved by hand, so each fix reaches navigation
    // when the test places it.
    public abstract class SimulatedFlight : InFlight
    {
        /// <summary>
        /// A to B runs 0.5° north along longitude −1, and B to C runs 0.5° east along 51.5°N.
        /// </summary>
        internal static readonly EarthPosition A = new EarthPosition(-1.0, 51.0), B = new EarthPosition(-1.0, 51.5), C = new EarthPosition(-0.5, 51.5);

        internal GpsSimulator simulator;

        // The route A, B, C as turning points are added to it.
        internal void PlanRoute()
        {
            On(() =>
            {
                var journey = Environment.Trip.SelectedJourney;
                // The three additions are bracketed by BeginBulkChanges and EndBulkChanges, which
                // must stay paired.
                journey.BeginBulkChanges();
                journey.AddTurningpoint(A);
                journey.AddTurningpoint(B);
                journey.AddTurningpoint(C);
                journey.EndBulkChanges();
            });
        }

        internal void LaunchSimulator()
        {
            simulator = On(() =>
            {
                PlanningShellFunctions.LaunchSimulator(Environment);
                // Fails unless the launched device became the primary GPS device.
                var launched = Assert.IsType<GpsSimulator>(Services.GpsServices.PrimaryDevice);
                // Stopping the aircraft's clock means its position changes only through MoveTo.
                launched.Aircraft.Stop();
                return launched;
            });
        }

        internal void MoveTo(EarthPosition position)
        {
            On(() => simulator.Aircraft.Position = position);
        }

        internal EarthPosition[] Turningpoints()
        {
            return On(() =>
            {
                var legs = Environment.Trip.SelectedJourney.Legs;
                // The first leg's start plus every leg's finish, so n legs give n + 1 points; a
                // journey with no legs throws at legs[0].
                return new[] { legs[0].Start.Position }.Concat(legs.Select(l => l.Finish.Position)).ToArray();
            });
        }

        internal static TableViewItem[] Items(SimpleTableViewController screen)
        {
            // Source is a non-public property, read by reflection; items are flattened across all
            // categories in order.
            var source = (TableViewItemSource)typeof(SimpleTableViewController).GetProperty("Source", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(screen);
            return source.Categories.SelectMany(c => c.Items).ToArray();
        }

        internal static Aerodrome Field(string name, EarthPosition position, bool runway)
        {
            var field = new Aerodrome(name, position, null, "");
            if (runway)
                field.Runways = new[] { new Runway(800, 20, RunwaySurfaceType.Grass) { BaseIdentifier = "09", FarIdentifier = "27" } };
            return field;
        }
    }
}
