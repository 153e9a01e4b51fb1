/*
 * Checks finding an aircraft in a library by name and registration, keeping an aircraft flag
 * through an XML round trip, reading back a flight plan with no enroute time set, and how a
 * turning point's waypoint type depends on the way its position was set.
 */
using System.IO;
using System.Xml;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Xunit;

namespace GarvelixPelroZo.Tests.Aviation
{
    public class RouteAndAircraftTests
    {
        /// <summary>
        /// Registration is set after creation because Find matches on it as well as on the name.
        /// </summary>
        static Aircraft Create(string name, string registration)
        {
            Aircraft aircraft = Aircraft.CreateBasic(name);
            aircraft.Registration = registration;
            return aircraft;
        }

        [Fact]
        public void FlightPlanAircraftReferenceFindsTheLibraryAircraft()
        {
            Aircraft a = Create("PA28", "G-AAAA");
            Aircraft b = Create("C172", "G-BBBB");
            Aircraft[] library = { a, b };

            // Name and registration together, ignoring case.
            Assert.Same(a, Aircraft.Find(library, "pa28", "g-aaaa"));
            // A registration match beats a name match.
            Assert.Same(b, Aircraft.Find(library, "PA28", "G-BBBB"));
            // A blank registration matches by name only.
            Assert.Same(b, Aircraft.Find(library, "C172", ""));
            // When neither the name nor the registration matches, Find returns null instead of a
            // fallback aircraft.
            Assert.Null(Aircraft.Find(library, "DR400", null));
        }

        [Fact]
        public void BallisticRecoverySystemIsKeptInTheAircraftFile()
        {
            Aircraft aircraft = Create("CIRRUS", "N123");
            aircraft.BallisticRecoverySystem = true;

            StringWriter text = new StringWriter();
            // The aircraft is written as an element named "Aircraft" into a string and then read
            // back from that text.
            using (XmlWriter writer = XmlWriter.Create(text))
                AircraftSerializationServices.SerializeAircraft(aircraft, writer, "Aircraft");
            using (XmlReader reader = XmlReader.Create(new StringReader(text.ToString())))
            {
                // MoveToContent skips the XML declaration that XmlWriter writes, so deserializing
                // starts on the root element.
                reader.MoveToContent();
                Assert.True(AircraftSerializationServices.DeserializeAircraft(reader).BallisticRecoverySystem);
            }
        }

        [Fact]
        public void AFlightPlanWithNoEnrouteTimeYetIsReadBack()
        {
            // EstimatedEnrouteTime is never set, so it is serialized empty or unset.
            FlightPlan plan = new FlightPlan();
            plan.AircraftIdentification = "GAAAA";
            plan.AircraftType = "P28A";
            plan.DepartureAerodromeIdentifier = "EGKA";
            plan.DestinationAerodromeIdentifier = "EGHI";
            plan.DepartureTime = new System.DateTime(2024, 5, 1, 10, 0, 0, System.DateTimeKind.Utc);
            plan.PersonsOnBoard = 1;

            FlightPlan read = FlightPlan.Deserialize(plan.Serialize());
            Assert.Equal("GAAAA", read.AircraftIdentification);
            // An unset enroute time is read back as zero, not as a failure.
            Assert.Equal(System.TimeSpan.Zero, read.EstimatedEnrouteTime);
        }

        [Fact]
        public void TurningpointKeepsItsWaypointTypeUntilMovedOnItsOwn()
        {
            // Built from an aerodrome, the turning point takes the Aerodrome type.
            Aerodrome aerodrome = new Aerodrome("Shoreham", new EarthPosition(-0.297, 50.836), null, "");
            Turningpoint turningpoint = new Turningpoint(aerodrome);
            Assert.Equal(ResolvedWaypointType.Aerodrome, turningpoint.WaypointType);

            // Setting the position together with a type replaces the type.
            turningpoint.SetPosition(new EarthPosition(-0.5, 51.0), ResolvedWaypointType.Coordinates);
            Assert.Equal(ResolvedWaypointType.Coordinates, turningpoint.WaypointType);

            // A position set without a type no longer says what it stands for.
            turningpoint.Position = new EarthPosition(-0.6, 51.1);
            // Assigning to Position alone cannot say what the point stands for, so the type
            // becomes UnknownOrAmbiguous.
            Assert.Equal(ResolvedWaypointType.UnknownOrAmbiguous, turningpoint.WaypointType);
        }
    }
}
