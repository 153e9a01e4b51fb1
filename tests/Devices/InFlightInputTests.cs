/*
 * Tests that in-flight input reaches navigation: NMEA GPS and FLARM sentences over TCP from a
 * loopback server, GDL90 frames over UDP, and the refusal of navigation mode without a device
 * login. Fly runs a test on the briefing UI. It opens GpsServices with a device built from the
 * environment and closes the device afterwards. FlyWithFlarm adds a TCP listener that sends the
 * given sentences and a transport that connects to it inside the test. Assertions poll through
 * RunUntil until the data has arrived.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Android.App;
using Garvelix.Mapping;
using Garvelix.PelroZo;
using Garvelix.PelroZo.Devices;
using Garvelix.PelroZo.IO.Devices;
using Garvelix.PelroZo.IO.Devices.Transport;
using Garvelix.PelroZo.Navigation;
using GarvelixPelroZo.Tests.Briefing;
using Xunit;

namespace GarvelixPelroZo.Tests.Devices
{
    /// <summary>
    /// In-flight input as the program joins it: a device stand-in (stubs/Devices) on loopback, the
    /// device class DeviceConnectionShell opens for it, and the main activity's navigation services.
    /// The shell's own launch stops at the device login (which always refuses here), so each test
    /// starts behind it at GpsServices.Open, with the GPS trial clock running as LaunchGpsCore runs it.
    /// </summary>
    public class InFlightInputTests
    {
        /// <summary>
        /// Prefixes "$" and lets WrapSentence finish the sentence. Trailing whitespace is trimmed
        /// so that callers append exactly one "\r\n".
        /// </summary>
        internal static string Nmea(string body)
        {
            return NmeaDevice.WrapSentence("$" + body).TrimEnd();
        }

        // On the main activity's own UI thread (as tests/Briefing/BriefingRoute runs it), opens the
        // device made from its environment as LaunchGpsCore does past its licence check, runs the
        // test, then closes navigation.
        static void Fly(Func<ApplicationEnvironment, IGpsProvider> device, Action<NavigationServices, Func<Func<bool>, bool>> test)
        {
            BriefingRoute.Run(ui =>
            {
                NavigationServices services = ui.Environment.InFlightServices;
                // The device factory is called with the environment here, so a device can be wired
                // to that environment's aircraft and monitoring services.
                services.GpsServices.Open(device(ui.Environment), services.Options.GpsTrialOptions);
                try
                {
                    Assert.True(services.GpsServices.IsTrialVersion);
                    test(services, ui.RunUntil);
                }
                finally
                {
                    // Closing in finally means a failed assertion does not leave the device open
                    // for the next test.
                    services.GpsServices.CloseDevice();
                }
            });
        }

        // A FLARM unit on TCP sending the sentences once, as ConnectWithFlarmOverTcp opens it
        // (PELROZO_DEVICE_HOST points the shell at such a stand-in).
        static void FlyWithFlarm(string[] bodies, Action<NavigationServices, FlarmDevice, Func<Func<bool>, bool>> test)
        {
            // Port 0 lets the system choose a free port. Each sentence is sent as ASCII with a
            // CRLF ending.
            TcpListener device = DeviceStandIn.ServeTcp(0, bodies.Select(b => System.Text.Encoding.ASCII.GetBytes(Nmea(b) + "\r\n")).ToList(), 20);
            var transport = new TcpTransport();
            // Captured from inside the factory lambda so the test can read the FLARM device's
            // collision warning.
            FlarmDevice flarm = null;
            try
            {
                Fly(e => flarm = new FlarmDevice(transport, e.InFlightServices.OtherAircraftService, e.InFlightServices.GroundstationMonitoring), (services, runUntil) =>
                {
                    // The transport connects only after GpsServices.Open has taken the device.
                    transport.Open((IPEndPoint)device.LocalEndpoint);
                    test(services, flarm, runUntil);
                });
            }
            finally
            {
                // Runs whether or not the test passed, freeing both the socket and the listener.
                transport.Close();
                device.Stop();
            }
        }

        [Fact]
        public void AGpsFixFromNmeaSentencesReachesNavigation()
        {
            // RMC gives 51°30.000'N = 51.5 and 000°15.000'W = -0.25, at 100 kt on track 090. GGA
            // gives 762.0 m with 9 satellites. GSA reports a 3D fix with an HDOP of 0.9.
            FlyWithFlarm(new[] {
                "GPRMC,101500.00,A,5130.000,N,00015.000,W,100.0,090.0,131226,,,A",
                "GPGGA,101500.00,5130.000,N,00015.000,W,1,09,0.9,762.0,M,47.0,M,,",
                "GPGSA,A,3,01,02,03,04,05,06,07,08,09,,,,1.6,0.9,1.3" }, (services, flarm, runUntil) =>
            {
                NavigationData data = services.NavigationData;
                // The fix is whole once the last sentence's part has come through.
                Assert.True(runUntil(() => Math.Abs(data.Altitude - 762.0f * 3.28084f) < 0.5f && data.Speed == 100f));
                Assert.Equal(51.5, data.Position.LatitudeInDegrees, 6);
                Assert.Equal(-0.25, data.Position.LongitudeInDegrees, 6);
                Assert.Equal(90f, data.Track);
                Assert.Equal(GpsFixState.Excellent, data.GpsFixState);
                Assert.True(data.Navigating);
            });
        }

        [Fact]
        public void ASatelliteSentWithoutItsSignalToNoiseFieldKeepsTheGpsConnection()
        {
            // The second satellite ("09,17,308") stops after its azimuth. The RMC that follows
            // must still come through, and that satellite's azimuth must still be read.
            FlyWithFlarm(new[] {
                "GPGSV,1,1,02,07,40,083,46,09,17,308",
                "GPRMC,101500.00,A,5130.000,N,00015.000,W,100.0,090.0,131226,,,A" }, (services, flarm, runUntil) =>
            {
                Assert.True(runUntil(() => services.NavigationData.Speed == 100f));
                Assert.Equal(308, services.GpsServices.LastPosition.SatellitesInView[1].Azimuth);
            });
        }

        [Fact]
        public void AFlarmTrafficReportReachesTheAircraftListAndItsAlarmBecomesTheTrafficWarning()
        {
            // PFLAA gives the traffic as 1000 m north, 800 m east and 150 m above, with track 270,
            // 64 m/s ground speed and a climb of -2.6 m/s. PFLAU carries the alarm for the same
            // id.
            FlyWithFlarm(new[] {
                "GPRMC,101500.00,A,5130.000,N,00015.000,W,100.0,090.0,131226,,,A",
                "GPGGA,101500.00,5130.000,N,00015.000,W,1,09,0.9,762.0,M,47.0,M,,",
                "PFLAU,3,1,2,1,2,-30,2,150,1200,4CA2B7",
                "PFLAA,2,1000,800,150,2,4CA2B7,270,,64,-2.6,8",
                // Traffic is handed on with the next fix.
                "GPRMC,101501.00,A,5130.000,N,00014.900,W,100.0,090.0,131226,,,A" }, (services, flarm, runUntil) =>
            {
                var id = new OtherAircraftIdentifier(OtherAircraftIdentifierType.FlarmSpecific, 0x4CA2B7);
                // Waits for both the aircraft entry and the collision warning. Both need the
                // second RMC, because traffic is handed on with a fix.
                Assert.True(runUntil(() => services.OtherAircraftService.FindAircraft(id) != null && flarm.CollisionWarning != null));

                OtherAircraftSighting sighting = services.OtherAircraftService.FindAircraft(id).LastSighting;
                // 1000 m north and 800 m east of the fix, 150 m above its 762 m.
                EarthPosition expected = GreatCircle.CalculatePosition(new EarthPosition(-0.25, 51.5), Math.Atan2(800, 1000) * 180 / Math.PI, Math.Sqrt(1000 * 1000 + 800 * 800) / 1852);
                Assert.True(GreatCircle.CalculateDistance(expected, sighting.Position) < 0.01);
                Assert.Equal((762 + 150) * 3.28084f, sighting.Altitude, 1);
                // 64 m/s is about 124.4 kt. -2.6 m/s × 60 × 3.28084 is about -511.8 ft/min.
                Assert.Equal(64 * 1.9438444f, sighting.GroundSpeed, 2);
                Assert.Equal(-2.6f * 60 * 3.28084f, sighting.ClimbRate, 1);
                Assert.Equal(270f, sighting.Track);
                Assert.True(services.OtherAircraftService.TrafficReceived);

                // The important alarm: 1200 m away, 150 m above, 30 degrees left.
                Assert.Equal(1200 / 1852f, flarm.CollisionWarning.HorizontalDistance, 4);
                Assert.Equal(150 * 3.28084f, flarm.CollisionWarning.DistanceAbove, 2);
                Assert.Equal(-30f, flarm.CollisionWarning.RelativeBearing);
            });
        }

        [Fact]
        public void AGdl90OwnshipAndTrafficReportAreDecoded()
        {
            int port;
            // Binding a probe to port 0 picks a free UDP port. The probe is disposed so the
            // transport can bind that port.
            using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;

            // As ConnectWithGdl90 opens it, on a free port in place of 4000.
            var transport = new UdpTransport();
            Fly(e => new Gdl90Device(transport, e.InFlightServices.OtherAircraftService, e.InFlightServices.TacticalRainfallOverlay, e.TafMetarContainer, e.InFlightServices.GroundstationMonitoring), (services, runUntil) =>
            {
                transport.Open(port);
                // Ownship flies 100 kt on track 0x40 (64/256 of a turn, which is 90°). The traffic
                // altitude is 0x0A0, so 160 × 25 - 1000 = 3000 ft. Its vertical speed 0xFF8 is -8
                // in 12-bit two's complement, so -8 × 64 = -512 ft/min. Its track 0x80 gives 180°.
                DeviceStandIn.SendUdp(port, new List<byte[]>
                {
                    Gdl90Frames.Ownship(0x40ABCD, 52.0, 1.0),
                    Gdl90Frames.GeometricAltitude(2600, 10),
                    Gdl90Frames.Traffic(0x4CA2B7, 52.1, 1.1, 0x0A0, 120, 0xFF8, 0x80, "RYR12A"),
                    Gdl90Frames.Heartbeat(true),
                }, 20);

                var id = new OtherAircraftIdentifier(OtherAircraftIdentifierType.AdsBIcao, 0x4CA2B7);
                NavigationData data = services.NavigationData;
                // A non-NaN altitude shows that the geometric altitude frame has been applied.
                Assert.True(runUntil(() => services.OtherAircraftService.FindAircraft(id) != null && !float.IsNaN(data.Altitude)));

                Assert.Equal(52.0, data.Position.LatitudeInDegrees, 4);
                Assert.Equal(1.0, data.Position.LongitudeInDegrees, 4);
                Assert.Equal(100f, data.Speed);
                Assert.Equal(90f, data.Track);
                // 2600 ft above the ellipsoid, less the geoid's height there when the program has one.
                float metres = 2600 / 3.28084f;
                // The geoid correction applies only when GpsServices has a geoid. Without one, the
                // expected altitude is the ellipsoid height unchanged.
                if (services.GpsServices.Geoid != null)
                    metres = services.GpsServices.Geoid.CorrectEllipsoidAltitude(1.0, 52.0, metres);
                Assert.Equal(metres * 3.28084f, data.Altitude, 1);

                OtherAircraftSighting traffic = services.OtherAircraftService.FindAircraft(id).LastSighting;
                Assert.Equal(52.1, traffic.Position.LatitudeInDegrees, 4);
                Assert.Equal(1.1, traffic.Position.LongitudeInDegrees, 4);
                Assert.Equal(3000f, traffic.Altitude);
                Assert.Equal(120f, traffic.GroundSpeed);
                Assert.Equal(-512f, traffic.ClimbRate);
                Assert.Equal(180f, traffic.Track);
                Assert.Equal("RYR12A", traffic.DisplayIdentifier);
                Assert.Equal(GroundAirborneState.Airborne, traffic.AirborneState);
            });
            // Closed only after Fly has closed the device.
            transport.Close();
        }

        [Fact]
        public void WithoutADeviceLoginNavigationModeRefusesAndOpensNoDevice()
        {
            // The previous value is kept so the finally block can restore it. Restoring null
            // removes the variable again.
            string host = System.Environment.GetEnvironmentVariable("PELROZO_DEVICE_HOST");
            System.Environment.SetEnvironmentVariable("PELROZO_DEVICE_HOST", "127.0.0.1");
            try
            {
                BriefingRoute.Run(ui =>
                {
                    // The login always refuses here, so there is no device login.
                    Assert.Null(ui.Environment.Licensing.DeviceLogin);
                    // Reads ActivityHost's private static dialog list by reflection, so the test
                    // can see that the launch showed a new dialog.
                    var dialogs = (List<Dialog>)typeof(ActivityHost).GetField("dialogs", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);
                    int before = dialogs.Count;
                    DeviceConnectionShell.LaunchNavigationMode(ui.Environment, "PowerFlarmFusion");
                    Assert.True(ui.RunUntil(() => dialogs.Count > before));
                    Assert.False(ui.Environment.InFlightServices.GpsServices.IsDeviceOpen);
                    // Dismisses the dialog the launch opened so it does not stay up during later
                    // tests.
                    dialogs[dialogs.Count - 1].Dismiss();
                });
            }
            finally
            {
                System.Environment.SetEnvironmentVariable("PELROZO_DEVICE_HOST", host);
            }
        }
    }
}
