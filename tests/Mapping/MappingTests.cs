/*
 * Checks the mapping layer's geodesy and geometry against known answers: great-circle distance,
 * bearing, forward position and cross-track error between two fixed positions; rhumb-line track
 * and midpoint along a parallel; the text forms of positions and altitudes; exact removal from an
 * entity manager; containment in polygons, holed polygons and circles; and the VFR options'
 * culling of military zones. Each test builds its own inputs except the two shared positions. The
 * assertions use ranges or decimal places because the results are floating-point.
 */
using System.Globalization;
using Garvelix.Mapping;
using Xunit;

namespace GarvelixPelroZo.Tests.Mapping
{
    public class MappingTests
    {
        /// <summary>
        /// Parsed once in the strict degrees-minutes-seconds form that the parse test also covers,
        /// and shared by the great-circle and culling tests.
        /// </summary>
        static readonly EarthPosition Heathrow = EarthPosition.Parse("N512800.00 W0002700.00");
        static readonly EarthPosition Kennedy = EarthPosition.Parse("N403823.00 W0734644.00");

        [Fact]
        public void GreatCircleGivesDistanceInNauticalMilesAndBearingTrue()
        {
            // Ranges rather than exact values, since the figure depends on the earth model. The
            // test pins the units: nautical miles, and a true bearing of about 288 degrees.
            Assert.InRange(GreatCircle.CalculateDistance(Heathrow, Kennedy), 2990.0, 3000.0);
            Assert.InRange(GreatCircle.CalculateHeading(Heathrow, Kennedy), 287.5, 288.5);

            // Setting off on that bearing for that distance arrives back at the destination.
            EarthPosition arrived = GreatCircle.CalculatePosition(Heathrow, GreatCircle.CalculateHeading(Heathrow, Kennedy), GreatCircle.CalculateDistance(Heathrow, Kennedy));
            // Over a route of roughly 3000 nm, CalculatePosition must undo CalculateDistance and
            // CalculateHeading to within a tenth of a mile.
            Assert.True(GreatCircle.CalculateDistance(arrived, Kennedy) < 0.1);

            // A position right of the course has a positive cross-track error (the autopilot steers left).
            EarthPosition middle = GreatCircle.InterpolateCourse(Heathrow, Kennedy, 0.5);
            // Adding 90 degrees to the course at the midpoint steps 5 nm to its right.
            EarthPosition right = GreatCircle.CalculatePosition(middle, GreatCircle.CalculateHeading(middle, Kennedy) + 90, 5);
            double along;
            // So the cross-track error comes out near +5, and the along-track distance near half
            // of the roughly 2995 nm route.
            Assert.InRange(GreatCircle.CalculateCrossTrackError(Heathrow, Kennedy, right, out along), 4.5, 5.5);
            Assert.InRange(along, 1400.0, 1600.0);
        }

        [Fact]
        public void RhumbLineKeepsOneTrackAlongAParallel()
        {
            // The constructor takes longitude first, as the midpoint's latitude and longitude
            // checks show. Both ends lie on the 50th parallel, ten degrees of longitude apart.
            EarthPosition start = new EarthPosition(-1, 50);
            EarthPosition finish = new EarthPosition(-11, 50);
            RhumbLine line = new RhumbLine(start, finish);

            Assert.InRange(line.Track, 269.999, 270.001);
            Assert.InRange(line.Distance, 386.2, 386.5);
            // The great-circle initial bearing between the same points is not due west; this is
            // what tells the two kinds of line apart.
            Assert.NotInRange(GreatCircle.CalculateHeading(start, finish), 269.5, 270.5);
            // Halfway by fraction stays on the parallel and lands halfway in longitude, at -6.
            EarthPosition middle = line.GetPositionAtFraction(0.5);
            Assert.InRange(middle.LatitudeInDegrees, 49.999, 50.001);
            Assert.InRange(middle.LongitudeInDegrees, -6.001, -5.999);
        }

        [Fact]
        public void PositionIsParsedAndFormattedInTheFormsCallersUse()
        {
            // 541100 reads as 54° 11' 00", giving 54 + 11/60 = 54.18333. 0075400 reads as 7° 54',
            // giving 7.9. Formatting gives the same text back.
            EarthPosition position = EarthPosition.Parse("N541100.00 E0075400.00");
            Assert.Equal(54.18333, position.LatitudeInDegrees, 4);
            Assert.Equal(7.9, position.LongitudeInDegrees, 4);
            Assert.Equal("N541100.00 E0075400.00", position.ToPlainString());

            // Autopilot and flight plan export cut this text at fixed offsets.
            EarthPosition west = new EarthPosition(-2.365, 51.032);
            // Degrees and decimal minutes: 51.032 becomes 51° 01.92' and 2.365 W becomes 002°
            // 21.90'. The second argument sets the minute decimals; with 0, the minutes round to
            // 02 and 22.
            Assert.Equal("N5101.9200 W00221.9000", west.ToStringDm(CultureInfo.InvariantCulture, 4));
            Assert.Equal("N5102 W00222", west.ToStringDm(CultureInfo.InvariantCulture, 0));

            // The forgiving parser reads compact latitude-first text: 5130N is 51.5 and 00010W is
            // -10/60 = -0.16667. Text it cannot read gives Unknown instead of an exception, while
            // strict Parse throws on a latitude of 99.
            EarthPosition scraped = EarthPosition.ParseForgiving("5130N 00010W");
            Assert.Equal(51.5, scraped.LatitudeInDegrees, 4);
            Assert.Equal(-0.16667, scraped.LongitudeInDegrees, 4);
            Assert.True(EarthPosition.ParseForgiving("not a position") == EarthPosition.Unknown);
            Assert.Throws<System.FormatException>(() => EarthPosition.Parse("N991100.00 E0075400.00"));
        }

        [Fact]
        public void AltitudeWithMetresAndMslSuffixIsParsed()
        {
            // 120 metres is 120 / 0.3048 = 393.7 ft, which rounds to 394. The suffixes MSL and
            // AMSL are both accepted.
            Assert.Equal(VerticalPosition.Altitude(394), VerticalPosition.Parse("120 M MSL"));
            Assert.Equal(VerticalPosition.Altitude(2500), VerticalPosition.Parse("2500 FT AMSL"));
        }

        [Fact]
        public void RemovingLooseItemsRemovesExactlyThoseAsked()
        {
            var a = new Garvelix.Aviation.UserWaypoint("A", "", new EarthPosition(0, 51));
            var b = new Garvelix.Aviation.UserWaypoint("B", "", new EarthPosition(1, 51));
            var c = new Garvelix.Aviation.UserWaypoint("C", "", new EarthPosition(2, 51));
            var d = new Garvelix.Aviation.UserWaypoint("D", "", new EarthPosition(3, 51));
            // Removing a, d and c, out of insertion order and not next to each other, must leave
            // only b.
            var manager = new Garvelix.Mapping.Managers.EntityManager<Garvelix.Aviation.UserWaypoint>(null);
            manager.AddLooseItemsForegroundThread(new[] { a, b, c, d });

            manager.RemoveLooseItemsForegroundThread(new[] { a, d, c });
            Assert.Equal(new[] { b }, manager.ToArray());
        }

        [Fact]
        public void PolygonContainsPositionsInsideItOnly()
        {
            // A square from 1° W to 1° E and from 51° to 53° N.
            PolygonGeometry square = new PolygonGeometry(
                new EarthPosition(-1, 51), new EarthPosition(1, 51), new EarthPosition(1, 53), new EarthPosition(-1, 53));
            Assert.True(square.ContainsPosition(new EarthPosition(0, 52)));
            Assert.False(square.ContainsPosition(new EarthPosition(2, 52)));

            // A hole is outside the holed polygon.
            HolyPolygonGeometry holed = new HolyPolygonGeometry(new EarthPosition[] {
                new EarthPosition(-1, 51), new EarthPosition(1, 51), new EarthPosition(1, 53), new EarthPosition(-1, 53),
                new EarthPosition(-0.5, 51.5), new EarthPosition(0.5, 51.5), new EarthPosition(0.5, 52.5), new EarthPosition(-0.5, 52.5) },
                new int[] { 0, 4 });
            // The index array marks where each ring starts in the flat point list: 0 for the outer
            // square, 4 for the inner one. So (0, 52) falls in the hole, while (0.8, 52) lies
            // between the rings.
            Assert.False(holed.ContainsPosition(new EarthPosition(0, 52)));
            Assert.True(holed.ContainsPosition(new EarthPosition(0.8, 52)));
        }

        [Fact]
        public void CircleContainsPositionsWithinItsRadius()
        {
            EarthPosition centre = new EarthPosition(-1.5, 52);
            // The radius is in the same nautical miles that CalculatePosition steps. Points at 9.9
            // and 10.1 along a 45° bearing sit 0.1 either side of the edge.
            CircleGeometry circle = new CircleGeometry(centre, 10.0);
            Assert.True(circle.ContainsPosition(GreatCircle.CalculatePosition(centre, 45, 9.9)));
            Assert.False(circle.ContainsPosition(GreatCircle.CalculatePosition(centre, 45, 10.1)));
            Assert.True(circle.IsInside(new SphereRegion(centre, 1)));
        }

        [Fact]
        public void TurningOffMilitaryZonesHidesTheMatzOnTheVfrChart()
        {
            var options = new Garvelix.PelroZo.Mapping.VfrMappingOptions { ShowMatz = false };
            // Only the type differs between the zones it builds, so the type alone decides whether
            // a zone is culled.
            Garvelix.Aviation.AirspaceEntity Zone(Garvelix.Aviation.AirspaceType type) => new Garvelix.Aviation.AirspaceEntity(type,
                Garvelix.Aviation.AirspaceClassification.G, Garvelix.Aviation.AirspaceActive.EveryDay, Garvelix.Aviation.AirspaceApplicability.Unspecified,
                "Benson", "EGUB", "", "", "", "", new CircleGeometry(Heathrow, 5), new VerticalGeometry(VerticalPosition.Surface, VerticalPosition.Altitude(3000)));
            // With ShowMatz off, a MATZ is culled but an otherwise identical zone of another type
            // is kept.
            Assert.True(options.ShouldCullAirspace(Zone(Garvelix.Aviation.AirspaceType.Matz), null));
            Assert.False(options.ShouldCullAirspace(Zone(Garvelix.Aviation.AirspaceType.AreaSixHundred), null));
        }
    }
}
