/*
 * Each test gets its own transport, navigation data, traffic service and FlarmDevice from the
 * constructor, because xUnit makes a new instance per test. Send turns text lines into CRLF-ended
 * ASCII bytes and pushes them through BytesReceived, where FlarmDevice decodes them. Fixes are
 * collected in order through PositionChanged, while traffic reaches OtherAircraftService only once
 * DispatchOtherData is called. The last test leaves the device alone and checks the wait rule of
 * GpsTrialOptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Garvelix.PelroZo.IO.Devices;
using Garvelix.PelroZo.IO.Devices.Transport;
using Garvelix.PelroZo.Navigation;
using Xunit;

namespace GarvelixPelroZo.Tests.Devices
{
    /// <summary>
    /// The rules under the in-flight input: what the NMEA, FLARM and GDL90 decoders take and refuse.
    /// Bytes go in through the transport's BytesReceived, the call the transport makes.
    /// </summary>
    public class DeviceInputRulesTests
    {
        readonly TcpTransport transport = new TcpTransport();
        readonly NavigationData navigation = new NavigationData();
        /// <summary>
        /// Every PositionChanged in arrival order; each accepted RMC or GGA sentence adds one
        /// entry, so the indexes follow the sentences sent.
        /// </summary>
        readonly List<NativeGpsPosition> fixes = new List<NativeGpsPosition>();
        readonly OtherAircraftService traffic;
        readonly FlarmDevice flarm;

        public DeviceInputRulesTests()
        {
            // Built with null for its first and third arguments; only the navigation data is
            // supplied.
            traffic = new OtherAircraftService(null, navigation, null);
            // The device listens on this transport, so bytes sent through it reach the decoder,
            // and the targets it decodes go into traffic.
            flarm = new FlarmDevice(transport, traffic, new GroundstationMonitoring(navigation));
            flarm.PositionChanged += (s, e) => fixes.Add(e.Position);
        }

        void Send(params string[] lines)
        {
            // All lines go into one buffer, so several sentences arrive in a single BytesReceived
            // call.
            byte[] bytes = Encoding.ASCII.GetBytes(string.Concat(lines.Select(l => l + "\r\n")));
            transport.BytesReceived(bytes, 0, bytes.Length);
        }

        static string Nmea(string body) => InFlightInputTests.Nmea(body);

        [Fact]
        public void NmeaSentencesWithABadChecksumOrShapeAreRefusedAndTheLinkStays()
        {
            // The checksum is the XOR of the characters between '$' and '*', in two hex digits.
            string good = "$GPRMC,101500,A,5130.000,N,00015.000,W,100.0,090.0,131226,,*04";
            // WrapSentence adds the checksum and CRLF to a body that starts with '$'; reproducing
            // good shows that *04 is its correct checksum.
            Assert.Equal(good + "\r\n", NmeaDevice.WrapSentence(good.Substring(0, good.IndexOf('*'))));
            string lost = null;
            flarm.ConnectionLost += (s, e) => lost = e.Reason;
            // Four malformed forms in one buffer: none may yield a fix, and unlike the unreadable
            // sentence in a later test, none may end the link.
            Send(good.Replace("*04", "*05"),                                             // wrong checksum
                good.Substring(0, good.IndexOf('*')),                                    // none
                good.Substring(1),                                                       // no '$'
                Nmea("GPRMC,101500,A,5130.000,N,00015.000,W,100.0,090.0,131226,," + new string('0', 30))); // over 82
            Assert.Empty(fixes);
            Assert.Null(lost);

            // The same link then accepts a correct sentence, which shows the bad input left it
            // working.
            Send(good);
            Assert.Single(fixes);
        }

        [Fact]
        public void HemispheresSignTheFixAndAVoidFixIsNotTaken()
        {
            Send(Nmea("GPRMC,101500,A,0130.500,S,15310.250,E,5.0,,131226,,"));
            // 0130.500 S is 1 degree 30.5 minutes south, -(1 + 30.5/60) = -1.508333; 15310.250 E
            // gives 153 + 10.25/60 = 153.170833.
            Assert.Equal(-(1 + 30.5 / 60), fixes[0].Latitude, 9);
            Assert.Equal(153 + 10.25 / 60, fixes[0].Longitude, 9);
            Assert.True(fixes[0].LatitudeValid && fixes[0].DateTimeValid);
            Assert.Equal(new DateTime(2026, 12, 13, 10, 15, 0), fixes[0].DateTime);
            // No track while moving slowly: north is taken.
            Assert.True(fixes[0].TrackValid);
            Assert.Equal(0f, fixes[0].Track);

            Send(Nmea("GPRMC,101501,V,0130.500,S,15310.250,E,5.0,,131226,,"));
            // Status V marks the fix void, so position, speed and time all come out invalid.
            Assert.False(fixes[1].LatitudeValid || fixes[1].LongitudeValid || fixes[1].SpeedValid || fixes[1].DateTimeValid);
        }

        [Fact]
        public void AltitudeIsMetresInTheFixAndOnlyCorrectedToTheGeoidWhenTheReceiverGivesNoSeparation()
        {
            var asked = new List<float>();
            // Records each altitude the device asks to have corrected, and lowers it by 47 m.
            flarm.CorrectGpsAltitude += (s, e) => { asked.Add(e.AltitudeMetres); e.AltitudeMetres -= 47; };
            Send(Nmea("GPRMC,101500,A,5130.000,N,00015.000,W,100.0,090.0,131226,,"),
                Nmea("GPGGA,101500,5130.000,N,00015.000,W,1,09,0.9,762.0,M,47.0,M,,"),
                Nmea("GPGGA,101501,5130.000,N,00015.000,W,1,09,0.9,809.0,M,,M,,"));
            // fixes[0] comes from the RMC. The first GGA gives a separation of 47.0, so 762 is
            // kept and the handler is not called. The second has an empty separation, so 809 goes
            // to the handler, which lowers it to 762.
            Assert.Equal(762f, fixes[1].AltitudeMetres);
            Assert.Equal(new[] { 809f }, asked);
            Assert.Equal(762f, fixes[2].AltitudeMetres);
        }

        [Fact]
        public void ASentenceThatCannotBeReadEndsTheLinkWithTheReason()
        {
            string lost = null;
            flarm.ConnectionLost += (s, e) => lost = e.Reason;
            string bad = Nmea("GPGGA,101500,5130.000,N,00015.000,W,x,09,0.9,762.0,M,47.0,M,,");
            Send(bad);
            // The reason quotes the whole sentence, checksum included, as Nmea built it.
            Assert.Equal("Unexpected GPS data encountered: " + bad, lost);
        }

        [Fact]
        public void FlarmTrafficWaitsForAFixAndAlarmsWarnOnlyWhenImportantAndAboutAircraft()
        {
            // Before any fix there is nothing to place the traffic from.
            Send(Nmea("PFLAA,2,1000,800,150,2,4CA2B7,270,,64,-2.6,8"));
            // Traffic is handed to the service only here; a PFLAA that arrives before any fix adds
            // nothing.
            flarm.DispatchOtherData();
            Assert.Equal(0, traffic.AircraftCount);
            Assert.Empty(traffic.BearinglessTargets);

            // A target with no bearing: its range in the north field, its altitude from ours.
            Send(Nmea("GPRMC,101500,A,5130.000,N,00015.000,W,100.0,090.0,131226,,"),
                Nmea("GPGGA,101500,5130.000,N,00015.000,W,1,09,0.9,762.0,M,47.0,M,,"),
                Nmea("PFLAA,3,3704,,-100,1,4CA2B7,,,,,1"),
                Nmea("PFLAU,3,1,2,1,1,-30,2,150,1200,4CA2B7"));
            flarm.DispatchOtherData();
            BearinglessTarget target = Assert.Single(traffic.BearinglessTargets);
            // North 3704 m with no east component is 3704 / 1852 = 2 nm. Relative vertical -100 m
            // from the 762 m GPS altitude gives 662 m, and 662 × 3.28084 ≈ 2171.9 ft.
            Assert.Equal(2f, target.EstimatedDistance, 3);
            Assert.Equal((762 - 100) * 3.28084f, target.Altitude, 1);
            Assert.Equal(AircraftThreatType.Urgent, target.ThreatType);
            // A low-level alarm is no warning; nor is an important one about an obstacle (type 3).
            Assert.Null(flarm.CollisionWarning);
            Send(Nmea("PFLAU,3,1,2,1,3,-30,3,150,1200,4CA2B7"));
            flarm.DispatchOtherData();
            Assert.Null(flarm.CollisionWarning);
        }

        [Fact]
        public void APilotAwareTargetWithNoBearingGivesNoAlarm()
        {
            // A named ("!") target without a bearing: its reported level is no collision warning.
            Send(Nmea("GPRMC,101500,A,5130.000,N,00015.000,W,100.0,090.0,131226,,"),
                Nmea("GPGGA,101500,5130.000,N,00015.000,W,1,09,0.9,762.0,M,47.0,M,,"),
                Nmea("PFLAA,3,3704,,-100,1,4CA2B7!G-ABCD,,,,,1"));
            flarm.DispatchOtherData();
            BearinglessTarget target = Assert.Single(traffic.BearinglessTargets);
            // The PFLAA carries alarm level 3, as in the earlier test, yet a target whose ID
            // contains '!' is left with an unspecified threat.
            Assert.Equal(AircraftThreatType.Unspecified, target.ThreatType);
        }

        [Fact]
        public void NavigationPastTheTrialIsRefusedUntilTheWaitIsOver()
        {
            // After 30 minutes of the trial a new start waits 10 minutes from the last stop.
            var trial = new GpsTrialOptions { MinutesUsed = GpsTrialOptions.TRIALMINUTES, LastGpsStopTime = DateTime.UtcNow.AddMinutes(-3) };
            // Stopped 3 minutes ago against a 10-minute wait, so 10 - 3 = 7 minutes remain and the
            // minute counter is kept.
            Assert.False(trial.CanStartNavigation(out int wait));
            Assert.Equal(7, wait);
            Assert.False(trial.ShouldResetMinuteCounter());
            // Eleven minutes after the stop the wait is over: navigation may start and the used
            // minutes are reset.
            trial.LastGpsStopTime = DateTime.UtcNow.AddMinutes(-11);
            Assert.True(trial.CanStartNavigation(out wait));
            Assert.True(trial.ShouldResetMinuteCounter());
        }
    }
}
