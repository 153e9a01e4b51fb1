/*
 * Checks the aviation library through its public calls: METAR and TAF decoding, NOTAM Q-line
 * fields and area text, weight and balance, terrain heights from an SRTM tile, chart packages,
 * town files and the flight model. Each test builds its input in memory or in a temporary folder
 * that a finally block deletes. WriteChartPackage and TricklingStream are shared fixtures: the
 * first writes packages byte for byte for the chart loader, the second makes the loaders read
 * through short reads with no seeking. SteadyWind feeds the flight model a fixed wind, flat
 * terrain and zero declination, and PlanEastboundLeg builds a one-leg journey on it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Linq;
using Garvelix.Aviation;
using Garvelix.Aviation.Loaders;
using Garvelix.Aviation.Managers;
using Garvelix.Aviation.Weather;
using Garvelix.Mapping;
using Garvelix.PelroZo.Scraping;
using Xunit;

namespace GarvelixPelroZo.Tests.Aviation
{
    public class AviationTests
    {
        // Day groups are read against today's date, so the bulletins are dated today.
        static readonly string Today = DateTime.UtcNow.ToString("dd");
        /// <summary>
        /// Tomorrow is also two digits, so at a month's end it wraps to "01", and the TAF validity
        /// periods below still span 30 hours.
        /// </summary>
        static readonly string Tomorrow = DateTime.UtcNow.AddDays(1).ToString("dd");

        [Fact]
        public void MetarDecodesWindVisibilityCloudTemperatureAndPressure()
        {
            // Groups traced: 24015G25KT gives direction 240, speed 15, gust 25; FEW030 and BKN045
            // make two cloud layers; 15/09 is temperature and dewpoint; Q1013 the pressure in
            // hectopascals.
            Metar metar = Metar.Parse("METAR EGLL " + Today + "1550Z 24015G25KT 200V280 9999 FEW030 BKN045 15/09 Q1013 NOSIG");

            Assert.Equal("EGLL", metar.Entity.Identifier);
            Assert.Equal("METAR", metar.BulletinType);
            MetarDecode decode = metar.Decode;
            Assert.Equal(240, decode.Wind.Direction);
            Assert.Equal(15, decode.Wind.Speed);
            Assert.Equal(25, decode.Wind.GustSpeed);
            Assert.Equal(2, decode.CloudLayers.Count);
            Assert.Equal(15, decode.TemperatureInformation.Temperature);
            Assert.Equal(9, decode.TemperatureInformation.Dewpoint);
            Assert.Equal(1013f, decode.Qnh);
            // NOSIG is expected to set NoSignificantWeather, and since every group above decodes,
            // nothing is left undecoded (null, not an empty string).
            Assert.True(decode.NoSignificantWeather);
            Assert.Null(decode.UndecodedTokens);
        }

        [Fact]
        public void MetarKeepsAGroupItCannotReadAsUndecodedAndAStationlessReportIsRefused()
        {
            // An unknown group is kept, in order, for the briefing's warning; the rest still decodes.
            MetarDecode decode = Metar.Parse("SPECI EGKK " + Today + "1620Z 18005KT XYZ12 9999 Q1009 ABC").Decode;
            // XYZ12 and ABC are joined by one space in the order they appear, with the readable
            // groups between them decoded as usual.
            Assert.Equal("XYZ12 ABC", decode.UndecodedTokens);
            Assert.Equal(1009f, decode.Qnh);
            Assert.Equal(180, decode.Wind.Direction);

            // A US altimeter group in inches is turned into hectopascals.
            Assert.InRange(Metar.Parse("METAR KJFK " + Today + "1651Z 31008KT 10SM FEW250 22/12 A2992").Decode.Qnh, 1013f, 1013.5f);

            // Without a station and a time there is no report.
            Assert.Null(Metar.Parse("24015KT 9999 Q1013"));
        }

        [Fact]
        public void TafDecodesTheMainForecastAndItsChangeGroups()
        {
            // Main validity is from 12Z today to 18Z tomorrow, 30 hours. The change groups are a
            // TEMPO of four hours, a PROB30 TEMPO tomorrow night, and a BECMG bringing a variable
            // wind.
            Taf taf = Taf.Parse("TAF EGLL " + Today + "1100Z " + Today + "12/" + Tomorrow + "18 24012KT 9999 SCT030 TEMPO " + Today + "14/" + Today + "18 4000 SHRA BKN012 PROB30 TEMPO " + Tomorrow + "02/" + Tomorrow + "06 0800 FG BECMG " + Tomorrow + "10/" + Tomorrow + "12 VRB03KT");

            Assert.Equal("EGLL", taf.Entity.Identifier);
            Assert.Equal(TimeSpan.FromHours(30), taf.ToDate - taf.FromDate);
            TafDecode decode = taf.Decode;
            Assert.Null(decode.ParsingErrors);
            Assert.Equal(12, decode.Wind.Speed);
            // Only SCT030 belongs to the main forecast; BKN012 sits inside the first TEMPO and
            // must not be counted here.
            Assert.Single(decode.CloudLayers);

            TafPart[] parts = decode.Parts.ToArray();
            Assert.Equal(new[] { TafPartType.Temporary, TafPartType.Temporary, TafPartType.Becoming }, parts.Select(p => p.Type).ToArray());
            Assert.Equal(TimeSpan.FromHours(4), parts[0].ToDate - parts[0].FromDate);
            Assert.Equal(4000f, parts[0].PrevailingVisibility.Value);
            // A TEMPO with no PROB group counts as certain, 100, while PROB30 gives 30 to the
            // group it prefixes.
            Assert.Equal(100, parts[0].Probability);
            Assert.Equal(30, parts[1].Probability);
            Assert.Equal(WindDirectionType.Variable, parts[2].Wind.DirectionType);
        }

        [Fact]
        public void TafWithABadChangePeriodDropsThatGroupAndReportsTheRest()
        {
            // The BECMG period 9930 cannot be read as a day and hour, so the group is dropped as a
            // whole.
            Taf taf = Taf.Parse("TAF EGKK " + Today + "1100Z " + Today + "12/" + Tomorrow + "18 20010KT 9999 BECMG 9930 25015KT");

            TafDecode decode = taf.Decode;
            Assert.Empty(decode.Parts);
            // The dropped group's text, its following wind included, is reported verbatim while
            // the main forecast before it still decodes.
            Assert.Equal("BECMG 9930 25015KT", decode.ParsingErrors);
            Assert.Equal(10, decode.Wind.Speed);
        }

        [Fact]
        public void TafChangeGroupInTheOldHourOnlyFormIsDatedWithinTheValidity()
        {
            // Valid from 12Z today to 12Z tomorrow; "TEMPO 0206" is tomorrow morning, not this morning.
            TafDecode decode = Taf.Parse("TAF EGLL " + Today + "1100Z " + Today + "12/" + Tomorrow + "12 24012KT 9999 SCT030 TEMPO 0206 4000 SHRA").Decode;

            TafPart tempo = Assert.Single(decode.Parts);
            // 0206 means 02Z to 06Z; with validity starting 12Z today, 02Z tomorrow is 14 hours
            // after FromDate, and the group lasts 4 hours.
            Assert.Equal(decode.FromDate.AddHours(14), tempo.FromDate);
            Assert.Equal(TimeSpan.FromHours(4), tempo.ToDate - tempo.FromDate);
            List<TafPart> temporary;
            // At FromDate plus 15 hours (03Z tomorrow) the main forecast is the prevailing part
            // and the TEMPO is returned alongside it as temporary.
            Assert.Same(decode, decode.GetPart(decode.FromDate.AddHours(15), out temporary));
            Assert.Same(tempo, Assert.Single(temporary));
        }

        [Fact]
        public void MetarRunwayStateWithUnreportedBrakingKeepsItsDepositAndDepth()
        {
            // R24/4595// is runway 24 with deposit 4, extent 5, depth 95 and braking unreported;
            // the slashes must not make the group undecodable.
            MetarDecode decode = Metar.Parse("METAR EGLL " + Today + "1550Z 24015KT 9999 FEW030 15/09 Q1013 R24/4595//").Decode;

            RunwaySurfaceConditions state = Assert.Single(decode.RunwaySurfaceConditions);
            Assert.Null(decode.UndecodedTokens);
            // The depth pair 95 is expected to decode as 250 mm.
            Assert.Equal(250, state.DepositDepthExactMM);
            Assert.Contains("depth 250mm", state.ToString());
        }

        [Fact]
        public void NotamQLineFieldsReadAndWriteBack()
        {
            // Q) EGTT/QRDCA/IV/BO/W/000/050/5130N00030W005
            string[] q = "EGTT/QRDCA/IV/BO/W/000/050/5130N00030W005".Split('/');
            // Fields are counted from zero after splitting on '/': index 2 is traffic, 3 purpose,
            // 4 scope.
            Assert.Equal(NotamTraffic.IfrVfr, NotamSerialization.ParseTraffic(q[2]));
            Assert.Equal(NotamPurpose.BO, NotamSerialization.ParsePurpose(q[3]));
            Assert.Equal(NotamScope.Warning, NotamSerialization.ParseScope(q[4]));
            Assert.Equal("IV", NotamSerialization.FormatTraffic(NotamSerialization.ParseTraffic(q[2])));
            Assert.Equal("BO", NotamSerialization.FormatPurpose(NotamSerialization.ParsePurpose(q[3])));
            Assert.Equal("W", NotamSerialization.FormatScope(NotamSerialization.ParseScope(q[4])));

            // Letters out of the order the Q line uses are not a purpose.
            Assert.Equal(NotamPurpose.Unknown, NotamSerialization.ParsePurpose("OB"));
            // Unknown has no Q-line letters, so formatting it throws instead of writing something
            // that would not parse back.
            Assert.Throws<NotSupportedException>(() => NotamSerialization.FormatTraffic(NotamTraffic.Unknown));
        }

        [Fact]
        public void NotamTextGivesTheAreaItDescribes()
        {
            // Five points that close on the first one: a box from 1 degree west to the prime
            // meridian and from 51.5 to 52 degrees north.
            string itemE = "TEMPORARY RESTRICTED AREA WI 513000N 0010000W - 513000N 0000000E - 520000N 0000000E - 520000N 0010000W - 513000N 0010000W.";
            CoordinateScrapingMatch[] matches = ScrapingUtilities.FindCleanCoordinateMatches(itemE);
            Assert.Equal(5, matches.Length);

            string warnings;
            Geometry[] geometries = GeometryScraping.GetNotamGeometriesFromText(itemE, matches, null, false, out warnings);
            Assert.Null(warnings);
            AreaGeometry area = Assert.IsAssignableFrom<AreaGeometry>(Assert.Single(geometries));
            // EarthPosition takes longitude first: (-0.5, 51.75) is the box's middle, (0.5, 51.75)
            // lies half a degree east of it.
            Assert.True(area.ContainsPosition(new EarthPosition(-0.5, 51.75)));
            Assert.False(area.ContainsPosition(new EarthPosition(0.5, 51.75)));
        }

        [Fact]
        public void WeightAndBalanceIsCheckedAgainstTheEnvelope()
        {
            Aircraft aircraft = Aircraft.CreatePA28("G-TEST");
            aircraft.WeightBalanceType = WeightBalanceType.Standard;
            LoadingPointBase pilot = aircraft.LoadingPoints.Find("Pilot");
            LoadingPointBase baggage = aircraft.LoadingPoints.Find("Baggage");

            // Empty weight plus a pilot lies inside the envelope.
            WeightAndBalanceSituation situation = new WeightAndBalanceSituation(new WeightBalanceCalculationEntry("Empty", aircraft.EmptyWeight, aircraft.EmptyArmLon, aircraft.EmptyArmLat));
            // FromLoadingPoint takes the arm from the named loading point; 80 is the load on the
            // pilot's seat.
            situation.Entries.Add(WeightBalanceCalculationEntry.FromLoadingPoint(pilot, 80));
            situation.UpdateTotal(aircraft);
            Assert.True(situation.LonEnvelopeValid);
            Assert.False(situation.Overweight);
            // The combined longitudinal arm of empty weight and pilot is expected between 83 and
            // 93.
            Assert.InRange(situation.Total.ArmLon, 83.0, 93.0);

            // Heavy baggage far aft moves the centre of gravity out of the envelope and overweight.
            situation.Entries.Add(WeightBalanceCalculationEntry.FromLoadingPoint(baggage, 400));
            // UpdateTotal must be called again after each change to Entries; the situation's flags
            // reflect only the last call.
            situation.UpdateTotal(aircraft);
            Assert.False(situation.LonEnvelopeValid);
            Assert.True(situation.Overweight);

            // Only the helicopter type has lateral limits.
            Assert.True(situation.LatEnvelopeValid);
            aircraft.WeightBalanceType = WeightBalanceType.Helicopter;
            aircraft.MinimumArmLat = -1;
            aircraft.MaximumArmLat = 1;
            // A lateral arm of 20 on 200 pushes the total lateral arm beyond the limits of -1 to 1
            // just set, which only the helicopter type checks.
            situation.Entries.Add(new WeightBalanceCalculationEntry("Side load", 200, 87, 20));
            situation.UpdateTotal(aircraft);
            Assert.False(situation.LatEnvelopeValid);
        }

        [Fact]
        public void TerrainElevationIsReadFromAnSrtmTile()
        {
            string folder = Path.Combine(Path.GetTempPath(), "avi-srtm-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                // One SRTM3 tile: 1201 x 1201 big-endian heights in metres, north row first.
                // The south half is at 100 m, the north half at 300 m.
                byte[] tile = new byte[Srtm3Dem.FILELENGTH];
                for (int row = 0; row < 1201; row++)
                    for (int column = 0; column < 1201; column++)
                    {
                        // Rows 0 to 599 are the northern part, so the 300 m half covers the
                        // northern latitudes of the tile.
                        short metres = (short)(row < 600 ? 300 : 100);
                        // Each height is two bytes, high byte first; (row * 1201 + column) * 2 is
                        // the offset of a point's first byte.
                        tile[(row * 1201 + column) * 2] = (byte)(metres >> 8);
                        tile[(row * 1201 + column) * 2 + 1] = (byte)metres;
                    }
                // N51W001 names the tile whose south-west corner is 51 north, 1 west, so it covers
                // latitudes 51 to 52 and longitudes -1 to 0.
                File.WriteAllBytes(Path.Combine(folder, "N51W001" + Srtm3Dem.EXTENSION), tile);

                TerrainElevationProvider terrain = new TerrainElevationProvider(folder);
                // 51.25 north is in the 100 m half: 100 m is about 328 ft. 51.75 north is in the
                // 300 m half, about 984 ft.
                Assert.InRange(terrain.GetPreciseElevationFeet(new EarthPosition(-0.5, 51.25)), 327f, 329f);
                Assert.InRange(terrain.GetPreciseElevationFeet(new EarthPosition(-0.5, 51.75)), 983f, 986f);

                // Outside the tile (and with no SRTM30 data) there is no elevation.
                Assert.True(float.IsNaN(terrain.GetPreciseElevationFeet(new EarthPosition(5.5, 45.5))));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        // A chart package as the loaders read it: the header (format 858030012, version, country,
        // part, three Windows file times, name, quality, category, product code), then each file as
        // a compressed flag, its name, its length and its bytes (gzip where compressed).
        static byte[] WriteChartPackage(string name, DateTime produced, params KeyValuePair<string, byte[]>[] files)
        {
            MemoryStream package = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(package, Encoding.UTF8);
            // The format number, version 7, country 44 and part 1 are written as four 32-bit
            // integers.
            writer.Write(858030012);
            writer.Write(7);
            writer.Write(44);
            writer.Write(1);
            writer.Write(produced.ToFileTimeUtc());
            writer.Write(produced.ToFileTimeUtc());
            // The first two file times are the produced time, the third is 28 days later.
            writer.Write(produced.AddDays(28).ToFileTimeUtc());
            // BinaryWriter writes strings with a length prefix, which is the string form the
            // reader is expected to use.
            writer.Write(name);
            writer.Write((byte)0);
            writer.Write("VFR");
            writer.Write(string.Empty);
            foreach (KeyValuePair<string, byte[]> file in files)
            {
                // Only a name ending in ".gz" is stored compressed; the flag written below tells
                // the reader which case applies.
                bool compressed = file.Key.EndsWith(".gz");
                byte[] content = file.Value;
                if (compressed)
                {
                    MemoryStream packed = new MemoryStream();
                    // The GZip stream is disposed before ToArray so its final block is written;
                    // leaveOpen true keeps the MemoryStream usable after that.
                    using (GZipStream gzip = new GZipStream(packed, CompressionMode.Compress, true))
                        gzip.Write(content, 0, content.Length);
                    content = packed.ToArray();
                }
                writer.Write(compressed);
                writer.Write(file.Key);
                // The length written is that of the stored bytes, the compressed size for a gzip
                // entry.
                writer.Write(content.Length);
                writer.Write(content);
            }
            writer.Flush();
            return package.ToArray();
        }

        static string ReadAll(Stream stream)
        {
            // Disposing the reader also disposes the stream it reads from.
            using (StreamReader reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }

        [Fact]
        public void ChartPackageGivesItsHeaderAndEmbeddedFiles()
        {
            DateTime produced = new DateTime(2024, 3, 21, 0, 0, 0, DateTimeKind.Utc);
            byte[] bytes = WriteChartPackage("United Kingdom", produced,
                new KeyValuePair<string, byte[]>("airspace.xml", Encoding.UTF8.GetBytes("<Airspace />")),
                new KeyValuePair<string, byte[]>("towns.gz", Encoding.UTF8.GetBytes("Oxford;Reading")));

            using (MemoryStream stream = new MemoryStream(bytes))
            {
                // The name passed is only a file name; all bytes come from the stream.
                ChartFile chart = ChartFile.FromFile("uk.skydata", stream);
                Assert.Equal("United Kingdom", chart.Name);
                Assert.Equal(44, chart.Country);
                Assert.Equal(1, chart.Part);
                Assert.Equal(produced, chart.Produced);
                // Size is the whole package's length in bytes, not the sum of its files.
                Assert.Equal(bytes.Length, chart.Size);

                ChartFileEmbeddedFile[] files = chart.EmbeddedFiles.ToArray();
                Assert.Equal(new[] { "airspace.xml", "towns.gz" }, files.Select(f => f.Filename).ToArray());
                Assert.Same(chart, files[0].Chart);
                // A stored file is read in place, a compressed one unpacked.
                Assert.Equal("<Airspace />", ReadAll(files[0].Read(stream)));
                Assert.Equal("Oxford;Reading", ReadAll(files[1].Read(stream)));
            }
        }

        [Fact]
        public void OnlyTheNewestPackageOfACountryAndPartIsLoaded()
        {
            string folder = Path.Combine(Path.GetTempPath(), "avi-charts-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                File.WriteAllBytes(Path.Combine(folder, "old.skydata"), WriteChartPackage("Old", new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc)));
                File.WriteAllBytes(Path.Combine(folder, "new.skydata"), WriteChartPackage("New", new DateTime(2024, 2, 1, 0, 0, 0, DateTimeKind.Utc)));
                // Three bytes are not a package; GetOnlyLatestCharts must pass over this file and
                // not throw.
                File.WriteAllBytes(Path.Combine(folder, "broken.skydata"), new byte[] { 1, 2, 3 });

                // All packages from WriteChartPackage share country 44 and part 1, so the later
                // produced time alone decides which one is kept.
                ChartFile chart = Assert.Single(ChartFile.GetOnlyLatestCharts(folder));
                Assert.Equal("New", chart.Name);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void CorruptChartPackagesAreRefused()
        {
            byte[] good = WriteChartPackage("United Kingdom", DateTime.UtcNow, new KeyValuePair<string, byte[]>("airspace.xml", new byte[100]));

            // Not a chart package at all, and a header cut short.
            Assert.Null(ChartFile.FromFile("x.skydata", new MemoryStream(Encoding.UTF8.GetBytes("PK not a chart package"))));
            // Twenty bytes stop inside the header's first file time, so the header cannot be
            // completed.
            Assert.Null(ChartFile.FromFile("x.skydata", new MemoryStream(good, 0, 20)));

            // A file whose length runs past the end of the package.
            byte[] truncated = new byte[good.Length - 10];
            Array.Copy(good, truncated, truncated.Length);
            // A bad header gives null, but a file body running past the end throws
            // InvalidDataException.
            Assert.Throws<InvalidDataException>(() => ChartFile.FromFile("x.skydata", new MemoryStream(truncated)));
        }

        // A stream that cannot seek and gives at most three bytes a read, as a network stream may.
        class TricklingStream : Stream
        {
            readonly MemoryStream inner;
            public TricklingStream(byte[] bytes) { inner = new MemoryStream(bytes); }
            /// <summary>
            /// Three bytes at most per call, so a loader must loop on Read until it has what it
            /// asked for.
            /// </summary>
            public override int Read(byte[] buffer, int offset, int count) { return inner.Read(buffer, offset, Math.Min(count, 3)); }
            public override bool CanRead { get { return true; } }
            public override bool CanSeek { get { return false; } }
            public override bool CanWrite { get { return false; } }
            /// <summary>
            /// Length and Position throw, so any loader that measures or seeks the stream fails
            /// this test.
            /// </summary>
            public override long Length { get { throw new NotSupportedException(); } }
            public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
            public override void Flush() { }
            public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
            public override void SetLength(long value) { throw new NotSupportedException(); }
            public override void Write(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
        }

        [Fact]
        public void TownsAreReadWholeFromAStreamThatTricklesAndCannotSeek()
        {
            MemoryStream written = new MemoryStream();
            TownLoader.WriteTowns2(written, new[] { new Town("Oxford", new EarthPosition(-1.25, 51.75), TownImportance.ShowBelow2Mil), new Town("Reading", new EarthPosition(-1, 51.5), TownImportance.ShowBelow1Mil) });

            // LoadTowns has to tell the layout WriteTowns2 wrote from the older one in the next
            // test.
            Town[] towns = TownLoader.LoadTowns(new TricklingStream(written.ToArray()), new ChartLoadingEnvironment()).Entities.ToArray();
            Assert.Equal(new[] { "Oxford", "Reading" }, towns.Select(t => t.Name).ToArray());
            Assert.Equal(TownImportance.ShowBelow1Mil, towns[1].Importance);
            Assert.Equal(51.5, towns[1].Position.LatitudeInDegrees, 3);
            Assert.Equal(-1, towns[1].Position.LongitudeInDegrees, 3);
        }

        [Fact]
        public void TownsOfTheFirstLayoutAreReadWholeFromAStreamThatTrickles()
        {
            // The count, the names, an int importance each, then latitude and longitude as doubles.
            MemoryStream written = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(written, Encoding.UTF8);
            writer.Write(2);
            writer.Write("Oxford");
            writer.Write("Reading");
            writer.Write((int)TownImportance.ShowBelow2Mil);
            writer.Write((int)TownImportance.ShowBelow1Mil);
            // Latitude then longitude for each town, in the same order as the names.
            foreach (double value in new[] { 51.75, -1.25, 51.5, -1.0 })
                writer.Write(value);
            writer.Flush();

            Town[] towns = TownLoader.LoadTowns(new TricklingStream(written.ToArray()), new ChartLoadingEnvironment()).Entities.ToArray();
            Assert.Equal(new[] { TownImportance.ShowBelow2Mil, TownImportance.ShowBelow1Mil }, towns.Select(t => t.Importance).ToArray());
            Assert.Equal(51.5, towns[1].Position.LatitudeInDegrees, 3);
            Assert.Equal(-1, towns[1].Position.LongitudeInDegrees, 3);
        }

        // The wind, terrain and declination a trip is planned against: here a steady wind
        // everywhere, flat terrain and no declination.
        class SteadyWind : IFlightModelDataSupply
        {
            readonly Velocity wind;
            public SteadyWind(Velocity wind) { this.wind = wind; }
            /// <summary>
            /// The same wind for every time, place, level and leg, and never out of bounds.
            /// </summary>
            public Velocity GetWind(DateTime time, EarthPosition position, VerticalPosition level, RhumbLineLeg leg, out bool outOfBounds) { outOfBounds = false; return wind; }
            public double GetAltitude(EarthPosition position) { return 0; }
            public double GetTakeoffOrLandingElevation(EarthPosition position) { return 0; }
            public double CalculateMagneticDeclination(DateTime date, float latitude, float longitude, float altitude, out MagneticDeclinationWarning warning) { warning = MagneticDeclinationWarning.None; return 0; }
        }

        static Journey PlanEastboundLeg(Velocity wind, out RhumbLineLeg leg)
        {
            Trip trip = new Trip(new SteadyWind(wind));
            Journey journey = trip.SelectedJourney;
            journey.Start.Position = new EarthPosition(-2, 51);
            // From 2 west to the prime meridian along 51 north, a rhumb line with a true track of
            // 90 degrees.
            leg = new RhumbLineLeg(new Turningpoint(new EarthPosition(0, 51)));
            journey.Legs.Add(leg);
            return journey;
        }

        [Fact]
        public void FlightModelFliesALegWithTheWind()
        {
            RhumbLineLeg headwindLeg, tailwindLeg;
            // The direction is the one the wind blows from: 90 is straight on the nose of an
            // eastbound leg, 270 straight behind it.
            Journey headwind = PlanEastboundLeg(new Velocity(90, 20), out headwindLeg);
            Journey tailwind = PlanEastboundLeg(new Velocity(270, 20), out tailwindLeg);

            FlightData into = headwind.GetRouteSimpleData(headwindLeg);
            FlightData with = tailwind.GetRouteSimpleData(tailwindLeg);
            Assert.InRange(into.TrueTrack, 89.0, 91.0);
            // With the wind along the track there is no drift, so ground speed differs from true
            // airspeed by exactly the 20 of wind speed.
            Assert.InRange(into.GroundSpeed, into.TrueAirspeed - 20.01, into.TrueAirspeed - 19.99);
            Assert.InRange(with.GroundSpeed, with.TrueAirspeed + 19.99, with.TrueAirspeed + 20.01);
            // Time in hours times ground speed gives back the leg distance, so both use the same
            // distance unit.
            Assert.InRange(into.Time.TotalHours * into.GroundSpeed, headwindLeg.Distance - 0.01, headwindLeg.Distance + 0.01);
            Assert.True(into.FuelBurn > with.FuelBurn);

            // The whole flight model, climb and descent included, takes longer into the wind.
            Assert.True(headwind.Model.TotalTime > tailwind.Model.TotalTime);
            Assert.False(headwind.Model.WindDataMissing);
            // It climbs from the ground to the cruise level and comes back down, and labels both ends.
            Assert.Contains(headwind.Model.GetVerticalNavigationLabels(), l => l.LabelType == VerticalNavigationLabelType.TopOfClimb);
            Assert.Contains(headwind.Model.GetVerticalNavigationLabels(), l => l.LabelType == VerticalNavigationLabelType.TopOfDescent);
        }

        [Fact]
        public void ACrosswindTooStrongToHoldTheTrackKeepsTheStillAirTime()
        {
            RhumbLineLeg leg, calmLeg;
            // A 400 wind from the north, square across the eastbound track, is taken as more than
            // the aircraft can correct for.
            FlightData gale = PlanEastboundLeg(new Velocity(0, 400), out leg).GetRouteSimpleData(leg);
            FlightData calm = PlanEastboundLeg(Velocity.Empty, out calmLeg).GetRouteSimpleData(calmLeg);

            // No heading can hold the track, so TrueHeading is NaN and the leg time falls back to
            // the time in calm air.
            Assert.True(double.IsNaN(gale.TrueHeading));
            Assert.Equal(calm.Time, gale.Time);
        }
    }
}
