/*
 * Exports one fixed round trip through each route file format into memory and compares the text or
 * XML that is written. A GPX document is also imported into an empty journey. A stub host runs
 * queued operations and UI actions at once on the calling thread. A calm flight-model supply
 * returns zero wind, altitude, elevation and declination, so every output depends only on the
 * three positions. Each export builds a DataManager over a new, unique temp path, and the asserts
 * expect every point to come out as a user waypoint.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.Aviation.Managers;
using Garvelix.PelroZo.IO;
using Xunit;

namespace GarvelixPelroZo.Tests.IO
{
    public class RouteFormatTests
    {
        /// <summary>
        /// Every queued operation and UI action runs synchronously, so work finishes before the
        /// call returns and the tests never wait. Every embedded file may be loaded.
        /// </summary>
        class Host : IDataManagerHost
        {
            public void EnqueueOperation(Action operation) { operation(); }
            public bool RunOnUIThread(Action action) { action(); return true; }
            public bool CanLoadData(Garvelix.Aviation.Loaders.ChartFileEmbeddedFile file) { return true; }
        }

        /// <summary>
        /// With zero wind and heights, nothing the journey computes varies with weather or terrain.
        /// </summary>
        class Calm : IFlightModelDataSupply
        {
            public Velocity GetWind(DateTime time, EarthPosition position, VerticalPosition level, RhumbLineLeg leg, out bool outOfBounds) { outOfBounds = false; return new Velocity(0, 0); }
            public double GetAltitude(EarthPosition position) { return 0; }
            public double GetTakeoffOrLandingElevation(EarthPosition position) { return 0; }
            public double CalculateMagneticDeclination(DateTime date, float latitude, float longitude, float altitude, out MagneticDeclinationWarning warning) { warning = MagneticDeclinationWarning.None; return 0; }
        }

        // A round trip over points that no waypoint sits on: out of 51N 2W, via 51.5N 1.25W, and
        // back to where it started.
        static Journey RoundTrip()
        {
            // EarthPosition takes longitude first, so (-2, 51) is 51N 2W. Each added leg ends at
            // its turning point, giving the route start, then 51.5N 1.25W, then the start again.
            Journey journey = new Trip(new Calm()).SelectedJourney;
            journey.Start.Position = new EarthPosition(-2, 51);
            journey.Legs.Add(new RhumbLineLeg(new Turningpoint(new EarthPosition(-1.25, 51.5))));
            journey.Legs.Add(new RhumbLineLeg(new Turningpoint(new EarthPosition(-2, 51))));
            return journey;
        }

        static string Export(FileImportExportBase format, out DataManager dataManager)
        {
            // A unique folder per call keeps runs from sharing data. The same path is given for
            // all three DataManager folders.
            string empty = Path.Combine(Path.GetTempPath(), "io-routeformat-" + Guid.NewGuid().ToString("N"));
            dataManager = new DataManager(new Host(), empty, empty, empty);
            var stream = new MemoryStream();
            // The file name uses the format's first listed extension.
            format.ExportTo("route." + format.Extensions[0], stream, RoundTrip(), dataManager, "Tests");
            // ToArray copies all written bytes whatever the stream's position, so the reader
            // starts at the first byte without a rewind.
            return new StreamReader(new MemoryStream(stream.ToArray())).ReadToEnd();
        }

        [Fact]
        public void AGarminFlightplanListsEachPointOnceAndTheRouteThroughThem()
        {
            DataManager dataManager;
            XDocument fpl = XDocument.Parse(Export(new GarminFplFileImportExport(), out dataManager));
            XNamespace g = "http://www8.garmin.com/xmlschemas/FlightPlan/v1";

            var table = fpl.Root.Element(g + "waypoint-table").Elements(g + "waypoint").ToList();
            // Identifiers are numbered by first appearance. The start reappearing as the last
            // point is not listed again, so the table has two entries.
            Assert.Equal(new[] { "MISC1", "MISC2" }, table.Select(w => w.Element(g + "identifier").Value));
            Assert.All(table, w => Assert.Equal("USER WAYPOINT", w.Element(g + "type").Value));
            // Coordinates are written with six decimals, so 51.5 becomes 51.500000.
            Assert.Equal("51.500000", table[1].Element(g + "lat").Value);
            Assert.Equal("-1.250000", table[1].Element(g + "lon").Value);

            XElement route = fpl.Root.Element(g + "route");
            Assert.Equal("ZZZZ ZZZZ", route.Element(g + "route-name").Value);
            // Route points refer to table entries by identifier, so the return to the start reuses
            // MISC1.
            Assert.Equal(new[] { "MISC1", "MISC2", "MISC1" }, route.Elements(g + "route-point").Select(p => p.Element(g + "waypoint-identifier").Value));
        }

        [Fact]
        public void RteAndGfpFilesWriteEveryPointInDegreesAndMinutes()
        {
            DataManager dataManager;
            string rte = Export(new RteFileImportExport(), out dataManager);
            // RTE numbers every point, so the returning start gets its own MISC3. Positions are
            // degrees and decimal minutes: 51.5N is 51 degrees 30 minutes, giving N5130.000, and
            // 1.25W gives W00115.000.
            Assert.Equal(
                "R 099 000 MISC1     N5100.000 W00200.000\r\n" +
                "R 099 001 MISC2     N5130.000 W00115.000\r\n" +
                "R 099 002 MISC3     N5100.000 W00200.000\r\n", rte);

            string gfp = Export(new GfpFileExport(), out dataManager);
            // GFP packs degrees and minutes with tenths of a minute: 51.5N becomes N51300 (51
            // degrees, 30.0 minutes) and 1.25W becomes W001150 (1 degree, 15.0 minutes).
            Assert.Equal("FPN/RI:F:N51000W002000:F:N51300W001150:F:N51000W002000", gfp);
        }

        [Fact]
        public void AGoogleEarthFileDrawsTheRouteAndFliesAlongIt()
        {
            DataManager dataManager;
            XDocument kml = XDocument.Parse(Export(new KmlFileImportExport(), out dataManager));
            XNamespace k = "http://www.opengis.net/kml/2.2";
            XNamespace gx = "http://www.google.com/kml/ext/2.2";

            XElement line = kml.Descendants(k + "LineString").Single();
            // KML coordinates go longitude, latitude, altitude, and the closing point is repeated,
            // giving three tuples.
            Assert.Equal("-2,51,0 -1.25,51.5,0 -2,51,0", line.Element(k + "coordinates").Value);
            // One Point per turning point, the repeated start included.
            Assert.Equal(3, kml.Descendants(k + "Point").Count());

            // One stop a turning point, each looking along the leg it starts; the last keeps the
            // heading of the leg that reaches it.
            var stops = kml.Descendants(gx + "FlyTo").Select(f => f.Element(k + "LookAt")).ToList();
            Assert.Equal(3, stops.Count);
            // The headings are parsed with the invariant culture to match a dot decimal. The
            // outbound leg covers 30 nm north and about 28 nm east, a bearing near 43, and the
            // return is near 223; hence the ranges 30 to 50 and 210 to 230.
            double outbound = double.Parse(stops[0].Element(k + "heading").Value, System.Globalization.CultureInfo.InvariantCulture);
            double back = double.Parse(stops[1].Element(k + "heading").Value, System.Globalization.CultureInfo.InvariantCulture);
            Assert.InRange(outbound, 30, 50);
            Assert.InRange(back, 210, 230);
            Assert.Equal(stops[1].Element(k + "heading").Value, stops[2].Element(k + "heading").Value);
            // KML is export only.
            Assert.False(new KmlFileImportExport().CanImport);
        }

        [Fact]
        public void AGpxFileWithTwoRoutesImportsOnlyTheFirst()
        {
            string empty = Path.Combine(Path.GetTempPath(), "io-routeformat-" + Guid.NewGuid().ToString("N"));
            var dataManager = new DataManager(new Host(), empty, empty, empty);
            // Two routes of two points each; only the first should become the journey.
            string gpx = "<?xml version=\"1.0\"?><gpx version=\"1.1\" xmlns=\"http://www.topografix.com/GPX/1/1\">" +
                "<rte><rtept lat=\"51\" lon=\"-2\" /><rtept lat=\"51.5\" lon=\"-1.25\" /></rte>" +
                "<rte><rtept lat=\"52\" lon=\"0\" /><rtept lat=\"53\" lon=\"1\" /></rte></gpx>";
            Journey journey = new Trip(new Calm()).SelectedJourney;
            string warnings;
            // The import goes into a fresh, empty journey; the warnings are not checked.
            new GpxFileImportExport().ImportFrom("route.gpx", new MemoryStream(Encoding.UTF8.GetBytes(gpx)), journey, dataManager, out warnings);

            // The first point becomes the start and the second the finish of the only leg. The
            // second route's points at 52N and 53N are not added.
            Assert.Equal(51, journey.Start.Position.LatitudeInDegrees, 6);
            Assert.Single(journey.Legs);
            Assert.Equal(-1.25, journey.Legs[0].Finish.Position.LongitudeInDegrees, 6);
        }

        [Fact]
        public void ExportOnlyFormatsRefuseToImport()
        {
            string warnings;
            // Each export-only format must report that it can export but not import. ImportFrom
            // must throw NotSupportedException even when given a real journey, an empty stream and
            // a null DataManager.
            foreach (FileImportExportBase format in new FileImportExportBase[] { new RteFileImportExport(), new GarminFplFileImportExport(), new GfpFileExport() })
            {
                Assert.False(format.CanImport);
                Assert.True(format.CanExport);
                Assert.Throws<NotSupportedException>(() => format.ImportFrom("x", new MemoryStream(), RoundTrip(), null, out warnings));
            }
        }
    }
}
