using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Garvelix.Aviation;
using Garvelix.PelroZo;
using Garvelix.PelroZo.IO.Devices;
using Garvelix.PelroZo.IO.Devices.Transport;
using Xunit;

namespace GarvelixPelroZo.Tests.IO
{
    public class DeviceTransportTests
    {
        static void WaitFor(Func<bool> condition, [System.Runtime.CompilerServices.CallerLineNumber] int line = 0)
        {
            DateTime until = DateTime.UtcNow.AddSeconds(10);
            bool met;
            while (!(met = condition()) && DateTime.UtcNow < until)
                Thread.Sleep(10);
            Assert.True(met, "waited in vain at line " + line);
        }

        static byte[] ReadExactly(NetworkStream stream, int count)
        {
            byte[] bytes = new byte[count];
            int read = 0;
            stream.ReadTimeout = 10000;
            while (read < count)
            {
                int n = stream.Read(bytes, read, count - read);
                Assert.True(n > 0);
                read += n;
            }
            return bytes;
        }

        // A Becker frame: a5, protocol 0x14, payload length, payload, then the CRC-16 (polynomial
        // 0x8005, from 0, most significant bit first) of everything before it, big-endian.
        static byte[] BeckerFrame(params byte[] payload)
        {
            var frame = new List<byte> { 0xa5, 0x14, (byte)payload.Length };
            frame.AddRange(payload);
            ushort crc = 0;
            foreach (byte b in frame)
            {
                ushort x = (ushort)(b << 8);
                for (int i = 0; i < 8; i++)
                {
                    crc = ((crc ^ x) & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x8005) : (ushort)(crc << 1);
                    x <<= 1;
                }
            }
            frame.Add((byte)(crc >> 8));
            frame.Add((byte)crc);
            return frame.ToArray();
        }

        [Fact]
        public void ABeckerRadioOverTcpTakesAFrequencyOnceItHasReportedItsOwn()
        {
            var radioEnd = new TcpListener(IPAddress.Loopback, 0);
            radioEnd.Start();
            var transport = new TcpTransport();
            try
            {
                var radio = new RadioBecker(transport);
                transport.Open(new IPEndPoint(IPAddress.Loopback, ((IPEndPoint)radioEnd.LocalEndpoint).Port));
                using (TcpClient device = radioEnd.AcceptTcpClient())
                {
                    WaitFor(() => transport.IsConnected);
                    Assert.Equal("Connected", transport.FriendlyConnectionStatus);
                    var service = new RadioService("TWR", "Tower", 121.5M);

                    // Until the radio has said what it is tuned to, nothing is sent.
                    Assert.False(radio.SendFrequency(service, RadioFrequencySlot.Standby));

                    // The radio reports 124.750 active (index 0x438) and 118.000 standby, split
                    // over two writes and after a stray byte.
                    byte[] report = BeckerFrame(0x16, 0x04, 0x38, 0x00, 0x00);
                    NetworkStream stream = device.GetStream();
                    stream.Write(new byte[] { 0x00 }.Concat(report.Take(4)).ToArray(), 0, 5);
                    stream.Flush();
                    Thread.Sleep(50);
                    stream.Write(report, 4, report.Length - 4);

                    WaitFor(() => radio.SendFrequency(service, RadioFrequencySlot.Standby));

                    // Active stays as reported, standby becomes 121.500 (index 0x230).
                    Assert.Equal(BeckerFrame(0x16, 0x04, 0x38, 0x02, 0x30), ReadExactly(stream, 10));
                    // A second frequency waits for the next report.
                    Assert.False(radio.SendFrequency(service, RadioFrequencySlot.Active));
                }

                // The device hanging up drops the link; Close ends it for good.
                WaitFor(() => !transport.IsConnected);
                transport.Close();
                Assert.Throws<InvalidOperationException>(() => transport.Open(new IPEndPoint(IPAddress.Loopback, 1)));
            }
            finally
            {
                transport.Close();
                radioEnd.Stop();
            }
        }

        [Fact]
        public void ATcpTransportWithNothingListeningStaysDisconnectedWithTheReason()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            var transport = new TcpTransport();
            int changes = 0;
            transport.ConnectionStatusChanged += (s, e) => Interlocked.Increment(ref changes);
            transport.Open(new IPEndPoint(IPAddress.Loopback, port));
            WaitFor(() => transport.LastConnectionError != null);
            WaitFor(() => changes >= 2);
            Assert.False(transport.IsConnected);
            Assert.Equal("Not Connected", transport.FriendlyConnectionStatus);
            // Sending while down is dropped, not thrown.
            transport.SendBytes(new byte[] { 1 }, 0, 1);
            transport.Close();
        }

        [Fact]
        public void AUdpTransportTakesTheLastSenderAsTheDeviceAndAnswersIt()
        {
            int port;
            using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;

            var transport = new UdpTransport();
            var received = new List<byte>();
            transport.BytesReceived = (bytes, start, length) => { lock (received) received.AddRange(bytes.Skip(start).Take(length)); };
            transport.Open(port);
            try
            {
                Assert.False(transport.IsConnected);
                // Before any device has spoken there is no one to answer.
                transport.SendBytes(new byte[] { 9 }, 0, 1);

                using (var device = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                {
                    device.Client.ReceiveTimeout = 10000;
                    device.Send(new byte[] { 1, 2, 3 }, 3, new IPEndPoint(IPAddress.Loopback, port));
                    WaitFor(() => transport.IsConnected);
                    WaitFor(() => { lock (received) return received.Count == 3; });
                    Assert.Equal(new byte[] { 1, 2, 3 }, received.ToArray());

                    // Only the given part of the buffer goes out.
                    transport.SendBytes(new byte[] { 0, 7, 8, 9 }, 1, 2);
                    IPEndPoint from = null;
                    Assert.Equal(new byte[] { 7, 8 }, device.Receive(ref from));
                }

                // Opening twice is refused.
                Assert.Throws<InvalidOperationException>(() => transport.Open(port));
            }
            finally
            {
                transport.Close();
            }
            Assert.False(transport.IsConnected);
        }

        [Fact]
        public void RadioFrequencySentencesCarryTheChannelAndChecksum()
        {
            // Garmin $PGRMC: slot, MHz - 48, 25 kHz step + '0', function, 5 kHz offset, checksum.
            // 118.280 on standby: "01", 'F' (118 - 48), ';' (11 steps of 25 kHz), "0", "1" (5 kHz),
            // then the character sum 0x143 mod 256 as two nibbles.
            Assert.Equal("$PGRMC01F;0143\r\n", RadioGtr225Gnc255Device.GeneratePgrmc(new RadioService("A", "B", 118.280M), RadioFrequencySlot.Standby, GarminRadioTransceiverFunction.NoChange));

            // ATR833: STX 'r' id MHz kHz/5, XOR check; an STX inside the frame is doubled.
            Assert.Equal(new byte[] { 0x02, 0x72, 0x13, 0x79, 0x64, 0x72 ^ 0x13 ^ 0x79 ^ 0x64 }, RadioAtr833.GenerateFrequencyMessage(121.5M, RadioFrequencySlot.Active));
            Assert.Equal(new byte[] { 0x02, 0x72, 0x12, 0x76, 0x02, 0x02, 0x72 ^ 0x12 ^ 0x76 ^ 0x02 }, RadioAtr833.GenerateFrequencyMessage(118.010M, RadioFrequencySlot.Standby));

            // KRT2: STX 'R'/'U' MHz channel, eight name characters, MHz XOR channel.
            byte[] krt2 = RadioKrt2.GenerateFrequencyMessage(122.475M, "Booker info", RadioFrequencySlot.Standby);
            Assert.Equal(new byte[] { 0x02, (byte)'R', 122, 95 }, krt2.Take(4).ToArray());
            Assert.Equal("BOOKER I", System.Text.Encoding.ASCII.GetString(krt2, 4, 8));
            Assert.Equal(122 ^ 95, krt2[12]);
        }
    }
}
