using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Garvelix.Aviation;
using Garvelix.PelroZo;
using Garvelix.Mapping;
using Garvelix.PelroZo.IO.Devices;
using Garvelix.PelroZo.IO.Devices.Transport;
using Xunit;

namespace GarvelixPelroZo.Tests.Navigation
{
    // What the program writes to a radio or an autopilot on its transport (the device classes a
    // custom device is made of), over a transport that records what it is given.
    public class RadioAndAutopilotOutputTests : SimulatedFlight
    {
        class RecordingTransport : IDeviceTransport
        {
            public readonly List<byte> Sent = new List<byte>();
            public bool Connected = true;
            public event EventHandler ConnectionStatusChanged { add { } remove { } }
            public BytesReceived BytesReceived { get; set; }
            public bool IsConnected { get { return Connected; } }
            public string FriendlyConnectionStatus { get { return ""; } }
            public string LastConnectionError { get { return null; } }
            public void SendBytes(byte[] buffer, int start, int length) { Sent.AddRange(buffer.Skip(start).Take(length)); }
            public void Heartbeat() { }
            public void Close() { }

            public string[] Sentences()
            {
                string text = Encoding.ASCII.GetString(Sent.ToArray());
                Sent.Clear();
                return text.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        static void AssertChecksum(string sentence)
        {
            int star = sentence.LastIndexOf('*');
            int sum = sentence.Substring(1, star - 1).Aggregate(0, (x, c) => x ^ c);
            Assert.Equal(sum.ToString("X2"), sentence.Substring(star + 1));
        }

        [Fact]
        public void ARadioIsSentAnAirbandFrequencyOnlyWhileConnected()
        {
            var transport = new RecordingTransport();
            RadioDevice[] radios = { new RadioKrt2(transport), new RadioAtr833(transport), new RadioGtr225Gnc255Device(transport) };
            var booker = new RadioService("INFO", "Booker Info", 122.475M);
            foreach (RadioDevice radio in radios)
            {
                Assert.True(radio.SendFrequency(booker, RadioFrequencySlot.Active));
                Assert.NotEmpty(transport.Sent);
                transport.Sent.Clear();

                // A navigation aid's frequency, or a radio not connected, is not sent.
                Assert.False(radio.SendFrequency(new RadioService("VOR", "Compton", 114.35M), RadioFrequencySlot.Active));
                transport.Connected = false;
                Assert.False(radio.SendFrequency(booker, RadioFrequencySlot.Active));
                transport.Connected = true;
                Assert.Empty(transport.Sent);
            }
            radios[0].SendFrequency(booker, RadioFrequencySlot.Standby);
            Assert.Equal(RadioKrt2.GenerateFrequencyMessage(122.475M, "Booker Info", RadioFrequencySlot.Standby), transport.Sent.ToArray());
        }

        [Fact]
        public void AnAutopilotIsSentTheCourseToTheNextWaypointAndTheRouteOneWaypointAHeartbeat()
        {
            PlanRoute();
            LaunchSimulator();
            MoveTo(new EarthPosition(-1.0, 51.2));
            var transport = new RecordingTransport();
            var autopilot = On(() => new Autopilot(transport, Services, AutopilotMessages.Gprmb | AutopilotMessages.GprteGpwpl));

            // Each heartbeat: where the next waypoint is, 18 nm due north, and one part of the route,
            // the list of its waypoints first, then one waypoint at a time.
            var sentences = new List<string>();
            for (int i = 0; i < 4; i++)
            {
                On(() => autopilot.Heartbeat());
                sentences.AddRange(transport.Sentences());
            }
            sentences.ForEach(AssertChecksum);
            var rmb = sentences.Where(s => s.StartsWith("$GPRMB,")).ToArray();
            Assert.Equal(4, rmb.Length);
            // On the leg's line: no cross-track error, from the leg's start to its end.
            Assert.StartsWith("$GPRMB,A,0.00,L,ORIGIN,DEST,5130.0000,N,00100.0000,W,18.0", rmb[0]);
            Assert.Equal(new[] { "$GPRTE,1,1,c,0,001,002,003", "$GPWPL,5100.0000,N,00100.0000,W,001", "$GPWPL,5130.0000,N,00100.0000,W,002", "$GPWPL,5130.0000,N,00030.0000,W,003" },
                sentences.Where(s => !s.StartsWith("$GPRMB,")).Select(s => s.Substring(0, s.LastIndexOf('*'))));

            // Not connected, nothing is sent.
            transport.Connected = false;
            On(() => autopilot.Heartbeat());
            Assert.Empty(transport.Sent);
        }
    }
}
