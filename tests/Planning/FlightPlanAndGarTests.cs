/*
 * Builds journeys over a calm, flat flight model and checks the ICAO plan's fields, the Gar notice
 * rules and the Gar request body. Each instance has its own temporary folder and an inline-running
 * DataManager, which FlightPlanExporter and Gar use for aerodrome lookups. That manager starts
 * empty, so every point is unnamed unless a test adds an aerodrome. Route turns bare positions
 * into legs, ThreePoints adds a level change, and Pilot supplies options that file levels and
 * pilot details.
 */
using System;
using System.IO;
using System.Text;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.PelroZo;
using Garvelix.PelroZo.Planning;
using System.Text.RegularExpressions;
using Xunit;

namespace GarvelixPelroZo.Tests.Planning
{
    // The ICAO flight plan as FlightPlanPrepScreen makes it (FlightPlanExporter.CreateFlightPlan) and
    // the UK GAR rules and request (Gar), over a route of points that no waypoint sits on.
    public class FlightPlanAndGarTests : IDisposable
    {
        class Host : IDataManagerHost
        {
            public void EnqueueOperation(Action operation) { operation(); }
            public bool RunOnUIThread(Action action) { action(); return true; }
            public bool CanLoadData(Garvelix.Aviation.Loaders.ChartFileEmbeddedFile file) { return true; }
        }

        /// <summary>
        /// Zero wind, zero elevations and no magnetic declination or warning. Journey times
        /// therefore depend only on distance and the aircraft.
        /// </summary>
        class Calm : IFlightModelDataSupply
        {
            public Velocity GetWind(DateTime time, EarthPosition position, VerticalPosition level, RhumbLineLeg leg, out bool outOfBounds) { outOfBounds = false; return new Velocity(0, 0); }
            public double GetAltitude(EarthPosition position) { return 0; }
            public double GetTakeoffOrLandingElevation(EarthPosition position) { return 0; }
            public double CalculateMagneticDeclination(DateTime date, float latitude, float longitude, float altitude, out MagneticDeclinationWarning warning) { warning = MagneticDeclinationWarning.None; return 0; }
        }

        readonly string folder = Path.Combine(Path.GetTempPath(), "plan-fpl-" + Guid.NewGuid().ToString("N"));
        readonly DataManager dataManager;

        public FlightPlanAndGarTests()
        {
            Directory.CreateDirectory(folder);
            dataManager = new DataManager(new Host(), folder, folder, folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        // 51N 2W, 51.5N 1.25W (where the level goes up to 3500 ft), 51.2N 0.5W.
        static Journey Route(string registration, string type, params EarthPosition[] points)
        {
            // points[0] becomes the start and each further point a rhumb-line leg. Every leg is at
            // 2400 ft unless it sets its own level, and at least one point is needed.
            var trip = new Trip(new Calm());
            trip.Aircraft = Aircraft.CreatePA28("Warrior");
            trip.Aircraft.Registration = registration;
            trip.Aircraft.Type = type;
            Journey journey = trip.SelectedJourney;
            journey.Start.Position = points[0];
            for (int i = 1; i < points.Length; i++)
                journey.Legs.Add(new RhumbLineLeg(new Turningpoint(points[i])));
            journey.Level = VerticalPosition.Altitude(2400);
            return journey;
        }

        static Journey ThreePoints(string registration, string type)
        {
            Journey journey = Route(registration, type, new EarthPosition(-2, 51), new EarthPosition(-1.25, 51.5), new EarthPosition(-0.5, 51.2));
            // Legs[1] is the second leg, which begins at 51.5N 1.25W, so the climb to 3500 ft is
            // filed on that point.
            journey.Legs[1].Level = VerticalPosition.Altitude(3500);
            return journey;
        }

        static FlightPlanGenerationOptions Pilot()
        {
            // UseVfrOnFlightplans false makes the plan carry the cruising altitude and level
            // changes. The default options file VFR instead.
            return new FlightPlanGenerationOptions { PilotName = "J Smith", PilotTelephone = "0123", UseVfrOnFlightplans = false };
        }

        [Fact]
        public void TheFlightPlanFilesTheRouteWithUnnamedPointsAsZzzzAndTheLevelChangeOnItsPoint()
        {
            Journey journey = ThreePoints("G-ABCD", "P28A");

            FlightPlan plan = FlightPlanExporter.CreateFlightPlan(dataManager, journey, null, Pilot());

            // The hyphen is dropped from the registration.
            Assert.Equal("GABCD", plan.AircraftIdentification);
            Assert.Equal("P28A", plan.AircraftType);
            Assert.Equal("ZZZZ", plan.DepartureAerodromeIdentifier);
            Assert.Equal("ZZZZ", plan.DestinationAerodromeIdentifier);
            Assert.Equal(CruisingLevelType.Altitude, plan.CruisingLevelType);
            // 2400 ft is filed as altitude 24, in hundreds of feet.
            Assert.Equal(24, plan.CruisingLevelValue);
            // Positions are written as degrees and minutes: 51.5N becomes 5130N and 1.25W becomes
            // 00115W. The point where the level changes also carries a four-digit speed in knots
            // and A035, meaning 3500 ft.
            Assert.Matches(@"^5100N00200W DCT 5130N00115W/N\d{4}A035 DCT 5112N00030W$", plan.Route);
            // The estimated time en route is the journey's total time rounded up to a whole
            // minute.
            Assert.Equal(TimeSpan.FromMinutes(Math.Ceiling(journey.TotalTime.TotalMinutes)), plan.EstimatedEnrouteTime);
            Assert.Equal(1, plan.PersonsOnBoard);
            Assert.Equal("J SMITH", plan.PilotInCommand);
            // Item 18 in ICAO order, each key once.
            Assert.Equal("DEP/UNNAMED LOCATION 5100N00200W DEST/UNNAMED LOCATION 5112N00030W RMK/PILOT J SMITH 0123, CREATED BY PELROZO, SUPP INFO RQS KBLIHAEX",
                plan.Other.ToUpperInvariant());
        }

        [Fact]
        public void FieldsTheFlightPlanWouldRefuseAreClippedLeftOutOrRefused()
        {
            // Registration and type are clipped to letters and digits; what is left too short is not filed.
            FlightPlan plan = FlightPlanExporter.CreateFlightPlan(dataManager, ThreePoints("--/--", "P"), null, new FlightPlanGenerationOptions());
            // "--/--" keeps no letters or digits and "P" is too short, so both fields are empty.
            // The default options carry no pilot, so no RMK/PILOT remark is written.
            Assert.Equal(string.Empty, plan.AircraftIdentification);
            Assert.Equal(string.Empty, plan.AircraftType);
            Assert.DoesNotContain("RMK/PILOT", plan.Other);

            // An unknown type filed as ZZZZ names the aircraft under TYP/.
            plan = FlightPlanExporter.CreateFlightPlan(dataManager, ThreePoints("G-ABCDEFGH", "ZZZZ"), null, new FlightPlanGenerationOptions());
            // "G-ABCDEFGH" loses its hyphen and is cut to seven characters, giving GABCDEF.
            Assert.Equal("GABCDEF", plan.AircraftIdentification);
            // The aircraft's name, "Warrior", appears upper-cased after TYP/.
            Assert.Contains("TYP/WARRIOR", plan.Other);

            // VFR, the default: the level is VFR and the route carries no level changes.
            plan = FlightPlanExporter.CreateFlightPlan(dataManager, ThreePoints("G-ABCD", "P28A"), null, new FlightPlanGenerationOptions());
            Assert.Equal(CruisingLevelType.Vfr, plan.CruisingLevelType);
            // These are the first test's three points, but without the A035 level change.
            Assert.Equal("5100N00200W DCT 5130N00115W DCT 5112N00030W", plan.Route);

            // A flight under a minute is filed as one minute.
            plan = FlightPlanExporter.CreateFlightPlan(dataManager, Route("G-ABCD", "P28A", new EarthPosition(-2, 51), new EarthPosition(-2, 51.01)), null, new FlightPlanGenerationOptions());
            Assert.Equal(TimeSpan.FromMinutes(1), plan.EstimatedEnrouteTime);

            // A height above ground cannot be written in ICAO route syntax.
            Journey journey = ThreePoints("G-ABCD", "P28A");
            journey.Legs[1].Level = VerticalPosition.Height(1500);
            // With UseVfrOnFlightplans false the levels are written into the route, and a height
            // leg makes the export throw.
            Assert.Throws<NotSupportedException>(() => FlightPlanExporter.CreateFlightPlan(dataManager, journey, null, new FlightPlanGenerationOptions { UseVfrOnFlightplans = false }));
        }

        [Fact]
        public void TheGarRulesFollowWhereTheFlightLeavesAndLandsAndUndesignatedAirfieldsNeedThePolice()
        {
            // Each position is only a departure or destination point. No aerodromes are loaded, so
            // none of them has a customs designation.
            EarthPosition london = new EarthPosition(-0.2, 51.5), manchester = new EarthPosition(-2.27, 53.35);
            EarthPosition touquet = new EarthPosition(1.6, 50.52), dublin = new EarthPosition(-6.27, 53.42);
            EarthPosition guernsey = new EarthPosition(-2.6, 49.43), belfast = new EarthPosition(-6.2, 54.65);

            UkGarRequirements toFrance = Gar.IsGarRequiredForFlight(dataManager, london, touquet);
            // Great Britain to France needs 2 hours' Gar notice and no police notice.
            Assert.Equal(2, toFrance.GarHoursNotice);
            Assert.Equal(0, toFrance.PoliceHoursNotice);

            UkGarRequirements toIreland = Gar.IsGarRequiredForFlight(dataManager, london, dublin);
            Assert.Equal(2, toIreland.GarHoursNotice);
            // To Ireland, 12 hours' police notice is needed on top of the Gar notice.
            Assert.Equal(12, toIreland.PoliceHoursNotice);

            // The Channel Islands from an airfield with no customs designation: not allowed.
            Assert.True(Gar.IsGarRequiredForFlight(dataManager, london, guernsey).Prohibited);
            Assert.True(Gar.IsGarRequiredForFlight(dataManager, guernsey, london).Prohibited);

            // Northern Ireland to Great Britain: police only, the mainland rules deciding.
            UkGarRequirements fromBelfast = Gar.IsGarRequiredForFlight(dataManager, belfast, london);
            Assert.Equal(0, fromBelfast.GarHoursNotice);
            Assert.Equal(12, fromBelfast.PoliceHoursNotice);

            // Within Great Britain, or touching neither, nothing.
            Assert.Equal(new UkGarRequirements(), Gar.IsGarRequiredForFlight(dataManager, london, manchester));
            // Both results must equal a default UkGarRequirements, with no notice and no
            // prohibition.
            Assert.Equal(new UkGarRequirements(), Gar.IsGarRequiredForFlight(dataManager, touquet, dublin));
        }

        [Fact]
        public void FromADesignatedNorthernIrelandAirfieldToAnUndesignatedBritishOneThePoliceAreNeeded()
        {
            EarthPosition belfast = new EarthPosition(-6.2, 54.65), london = new EarthPosition(-0.2, 51.5);
            // Adding an aerodrome with an ICAO entity at the Belfast position makes the departure
            // designated. The undesignated London end still needs 12 hours' police notice.
            dataManager.WaypointManager.AerodromeManager.AddLooseItemsForegroundThread(new[] { new Aerodrome("Belfast", belfast, IcaoEntity.GetIcaoEntity("EGAA"), "EGAA") });

            Assert.Equal(12, Gar.IsGarRequiredForFlight(dataManager, belfast, london).PoliceHoursNotice);
        }

        [Fact]
        public void TheGarRequestCarriesTheFlightAsJsonAndAJourneyWithoutLegsIsRefused()
        {
            Journey journey = Route("G-ABCD", "", new EarthPosition(-0.2, 51.5), new EarthPosition(1.6, 50.52));
            var options = new Options();
            options.FlightPlanGenerationOptions.PilotName = "J Smith";
            DateTime takeoff = new DateTime(2030, 5, 1, 10, 0, 0, DateTimeKind.Utc);

            // Only the query is built; nothing is sent.
            ServerQuery job = Gar.CreateGarJob(dataManager, journey, options, takeoff);

            Assert.Equal("application/json", job.ContentType);
            Assert.EndsWith("/core/Gar/GetUrl", job.Url);
            string body = Encoding.UTF8.GetString(job.UploadBytes);
            // Reads a field's raw JSON value, without quotes, up to the next comma, quote or line
            // end. A missing field gives an empty string.
            Func<string, string> field = name => Regex.Match(body, "\"" + name + "\"\\s*:\\s*\"?([^\",\\r\\n]*)").Groups[1].Value;
            Assert.Equal("G-ABCD", field("AircraftRegistration"));
            // The type was set to an empty string, and the request carries the aircraft's name
            // instead.
            Assert.Equal("Warrior", field("AircraftType"));
            Assert.Equal("J Smith", field("Owner"));
            Assert.Equal("true", field("Outbound"));
            // No aerodrome is known at the destination, so it is described as an unnamed strip.
            Assert.Equal("ZZZZ Unnamed Strip", field("FinishDescription"));
            Assert.Contains("\"Airfield\"", body);
            // The Airfield key is present but its value is empty.
            Assert.Equal(string.Empty, field("Airfield"));
            // StartsWith allows further decimal digits after the destination's 50.52.
            Assert.StartsWith("50.52", field("FinishLatitude"));

            journey.Legs.Clear();
            // With no legs the journey has no destination, and building the job throws.
            Assert.Throws<InvalidOperationException>(() => Gar.CreateGarJob(dataManager, journey, options, takeoff));
        }
    }
}
