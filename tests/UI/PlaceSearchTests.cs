/*
 * Exercises AeronauticalEntityFinder in three ways. StartSearch runs asynchronously and reports
 * through ResultsArrived. Search runs synchronously with a cancellation token, here over a
 * postcode file. The static FindCodedLocation reads a typed position or grid reference.
 * WaypointSearchTests.WithUserWaypoints supplies the waypoint store each finder searches.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Threading;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.PelroZo.IO;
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
            // ResultsArrived is raised off the test thread, so the handler stores the results and
            // signals the event the test waits on for up to 10 seconds.
            var arrived = new ManualResetEvent(false);
            finder.ResultsArrived += (s, e) => { results = e.Results; arrived.Set(); };

            finder.StartSearch("manor");
            Assert.True(arrived.WaitOne(10000));
            // The lower-case "manor" matches "Manor Farm Strip" and not "Other".
            Assert.Equal(new[] { strip }, results.Waypoints);
            // Map entities are only searched when geometries are allowed.
            Assert.Null(results.Entities);
            Assert.Null(results.CodedLocationResult);
        }

        [Fact]
        public void APostcodeOrItsOutwardCodeIsFoundInTheDownloadedPostcodeFile()
        {
            // A fresh temp folder serves as the documents folder that PostCodeSearch reads from.
            string documents = Path.Combine(Path.GetTempPath(), "ui-postcodes-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(documents);
            var postcodes = new PostCodeSearch(documents);
            // The postcode file is a ZIP whose entry is a CSV with a header row and postcode,
            // latitude and longitude columns.
            using (var zip = new ZipArchive(File.Create(postcodes.UKPostcodeFile), ZipArchiveMode.Create))
            using (var writer = new StreamWriter(zip.CreateEntry("uk.postcodes.csv").Open()))
                writer.Write("postcode,latitude,longitude\nMX1 4AB,51.8412,-1.3050\nMX7 2QT,51.6020,-0.9120\n");
            var finder = new AeronauticalEntityFinder(WaypointSearchTests.WithUserWaypoints(), postcodes, EarthPosition.Unknown);
            var token = new Garvelix.Aviation.Managers.CancellationToken();

            // Lower-case input still finds "MX1 4AB", and the result's header names its kind.
            CodedLocationResult found = finder.Search("mx1 4ab", token).CodedLocationResult;
            Assert.Equal("Postcode", found.Header);
            Assert.Equal("MX1 4AB", found.Waypoint.Name);
            Assert.Equal(51.8412, found.Waypoint.Position.LatitudeInDegrees, 4);
            Assert.Equal(-1.3050, found.Waypoint.Position.LongitudeInDegrees, 4);
            // The outward code "MX7" on its own finds the postcode that begins with it.
            Assert.Equal(51.6020, finder.Search("MX7", token).CodedLocationResult.Waypoint.Position.LatitudeInDegrees, 4);
            // A postcode the file lacks is not found.
            Assert.Null(finder.Search("MX9 9ZZ", token).CodedLocationResult);
            Directory.Delete(documents, true);
        }

        [Fact]
        public void APositionOrAGridReferenceIsListedAsACodedLocation()
        {
            // Latitude comes first, then longitude, separated by a comma.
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
