using System;
using System.Threading;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.PelroZo.UI;
using Xunit;

namespace GarvelixPelroZo.Tests.UI
{
    public class PlaceSearchTests
    {
        [Fact]
        public void TheFinderReportsTheWaypointsMatchingTheTypedName()
        {
            var strip = new UserWaypoint("Manor Farm Strip", "MNRF", new EarthPosition(-1.5, 51.2));
            var finder = new AeronauticalEntityFinder(WaypointSearchTests.WithUserWaypoints(strip, new UserWaypoint("Other", "", new EarthPosition(0, 50))), null, EarthPosition.Unknown);
            AeronauticalEntityResults results = null;
            var arrived = new ManualResetEvent(false);
            finder.ResultsArrived += (s, e) => { results = e.Results; arrived.Set(); };

            finder.StartSearch("manor");
            Assert.True(arrived.WaitOne(10000));
            Assert.Equal(new[] { strip }, results.Waypoints);
            // Map entities are only searched when geometries are allowed.
            Assert.Null(results.Entities);
            Assert.Null(results.CodedLocationResult);
        }

        [Fact]
        public void APositionOrAGridReferenceIsListedAsACodedLocation()
        {
            var position = AeronauticalEntityFinder.FindCodedLocation("51.5, -0.5");
            Assert.Equal("Position", position.Header);
            Assert.Equal(51.5, position.Waypoint.Position.LatitudeInDegrees, 4);
            Assert.Equal(-0.5, position.Waypoint.Position.LongitudeInDegrees, 4);

            // SU 0000 0000 is the south-west corner of the SU square, 400 km E and 100 km N of
            // the grid's origin, near 50.9N 1.9W.
            var grid = AeronauticalEntityFinder.FindCodedLocation("SU 0000 0000");
            Assert.Equal("Grid Reference", grid.Header);
            Assert.InRange(grid.Waypoint.Position.LatitudeInDegrees, 50.7, 51.1);
            Assert.InRange(grid.Waypoint.Position.LongitudeInDegrees, -2.1, -1.7);

            // An identifier, a name and letters with no digits are not positions.
            Assert.Null(AeronauticalEntityFinder.FindCodedLocation("EGLL"));
            Assert.Null(AeronauticalEntityFinder.FindCodedLocation("Manor Farm"));
            Assert.Null(AeronauticalEntityFinder.FindCodedLocation("SU"));
        }
    }
}
