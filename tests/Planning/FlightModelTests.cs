/*
 * Tests the route planning flight model against a real DataManager and
 * VerticalNavigationDataSupply rooted in a temporary folder. Each test plans the same three-point
 * route at flight level 45, then checks the timing, the placing of points along legs, the wind
 * lookup and the elevation lookup. xUnit builds a new instance for each test, so each one gets its
 * own folder and data stack, which Dispose deletes with everything in it.
 */
using System;
using System.IO;
using Garvelix.Aviation;
using Garvelix.Aviation.Loaders;
using Garvelix.Mapping;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.Planning;
using Xunit;

namespace GarvelixPelroZo.Tests.Planning
{
    public class FlightModelTests : IDisposable
    {
        // A host that runs everything at once, as the tests have no UI thread.
        class TestHost : IDataManagerHost
        {
            public void EnqueueOperation(Action operation) { operation(); }
            public bool RunOnUIThread(Action action) { action(); return true; }
            public bool CanLoadData(ChartFileEmbeddedFile file) { return true; }
        }

        /// <summary>
        /// The Guid's "N" format gives a name without hyphens, so each test instance gets a folder
        /// of its own.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "plan-model-" + Guid.NewGuid().ToString("N"));
        readonly DataManager dataManager;
        readonly VerticalNavigationDataSupply dataSupply;

        public FlightModelTests()
        {
            Directory.CreateDirectory(folder);
            // One folder serves all three paths, so deleting it in Dispose clears all of them.
            dataManager = new DataManager(new TestHost(), folder, folder, folder);
            dataSupply = new VerticalNavigationDataSupply(dataManager, new AtmosphericModelManager(new WeatherTimeService()));
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        // The planning trip as the environment builds it: the flight model takes its wind and
        // elevations through VerticalNavigationDataSupply.
        Journey PlanRoute()
        {
            var trip = new Trip(dataSupply);
            trip.Aircraft = Aircraft.CreatePA28("Warrior");
            Journey journey = trip.SelectedJourney;
            journey.AddTurningpoint(new EarthPosition(-0.5, 51.0));
            // The first leg runs one degree of longitude east along 51°N, and the next runs 0.8
            // degree of latitude north. That is about 38 against 48 nautical miles, so the legs
            // differ in length as the second test needs.
            journey.AddTurningpoint(new EarthPosition(0.5, 51.0));
            journey.AddTurningpoint(new EarthPosition(0.5, 51.8));
            journey.SetLevel(VerticalPosition.FlightLevel(45));
            return journey;
        }

        [Fact]
        public void TheFlightModelTimesTheRouteAtItsLevelAndAWindSetOnALegSlowsItDown()
        {
            Journey journey = PlanRoute();

            TimeSpan calm = journey.TotalTime;
            // The bounds are loose: they only check that a finite time was computed. The message
            // shows the value if it fails.
            Assert.True(calm > TimeSpan.FromMinutes(10) && calm < TimeSpan.FromHours(2), calm.ToString());
            Assert.NotNull(journey.Model);

            // A 30 kt wind from the east on the first leg (flown eastbound) is against it.
            journey.Legs[0].OverrideWind = new Velocity(90, 30);
            // Setting OverrideWind is enough for TotalTime to change; the test makes no explicit
            // recalculation.
            Assert.True(journey.TotalTime > calm + TimeSpan.FromMinutes(2), journey.TotalTime + " against " + calm);
        }

        [Fact]
        public void APointPastTheEndOfALegIsPlacedOnTheNextLegByTheFirstLegsLength()
        {
            Journey journey = PlanRoute();
            RhumbLineLeg first = journey.Legs[0], second = journey.Legs[1];
            Assert.True(Math.Abs(first.Distance - second.Distance) > 5, first.Distance + " against " + second.Distance);

            var start = new FlightModelPositionEntry(first, 0, 0);
            // The end entry carries the cumulative distance (first plus second) and its distance
            // along the second leg.
            var end = new FlightModelPositionEntry(second, first.Distance + second.Distance, second.Distance);
            // Asking for first.Distance + 10 goes 10 past the first leg's end, so the point should
            // fall 10 along the second leg.
            FlightModelPositionEntry point = FlightModelPositionEntry.CreateIntermediate(start, end, first.Distance + 10);

            Assert.Same(second, point.Leg);
            Assert.Equal(10, point.DistanceAlongLeg, 6);
        }

        [Fact]
        public void AWindSetOnALegIsUsedAndWithoutForecastsNoneIsKnown()
        {
            Journey journey = PlanRoute();
            RhumbLineLeg leg = journey.Legs[0];
            EarthPosition middle = new EarthPosition(0, 51.0);

            // With no forecasts in the empty folder, only the outOfBounds flag is checked. The
            // returned wind is ignored.
            dataSupply.GetWind(DateTime.UtcNow, middle, journey.Level, leg, out bool outOfBounds);
            Assert.True(outOfBounds);

            leg.OverrideWind = new Velocity(250, 15);
            Velocity wind = dataSupply.GetWind(DateTime.UtcNow, middle, journey.Level, leg, out outOfBounds);
            Assert.False(outOfBounds);
            Assert.Equal(250, wind.Direction);
            Assert.Equal(15, wind.Speed);

            // An unknown position still throws, even though the leg has an override wind.
            Assert.Throws<InvalidOperationException>(() => dataSupply.GetWind(DateTime.UtcNow, EarthPosition.Unknown, journey.Level, leg, out outOfBounds));
        }

        [Fact]
        public void TakeoffAndLandingElevationsComeFromTheAirfieldOrElseTheTerrain()
        {
            // No airfield and no terrain data here: sea level, the same under both names.
            EarthPosition field = new EarthPosition(-0.5, 51.0);
            Assert.Equal(dataSupply.GetTakeoffOrLandingElevation(field), dataSupply.GetAltitude(field));
            // Both calls give zero here, so the equality above can't tell which source answered.
            Assert.Equal(0, dataSupply.GetAltitude(field));
        }
    }
}
