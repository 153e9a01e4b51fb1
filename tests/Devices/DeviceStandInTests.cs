using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Garvelix.PelroZo.Devices;
using Garvelix.PelroZo.IO.Devices;
using Garvelix.PelroZo.IO.Devices.Transport;
using Xunit;

namespace GarvelixPelroZo.Tests.Devices
{
    /// <summary>
    /// The in-flight jobs' device input as far as the program's classes are built: a device stand-in
    /// (stubs/Devices) on loopback sends a recording over the transport the program opens.
    /// </summary>
    public class DeviceStandInTests
    {
        static void WaitFor(Func<bool> condition)
        {
            DateTime until = DateTime.UtcNow.AddSeconds(10);
            while (!condition() && DateTime.UtcNow < until)
                Thread.Sleep(10);
            Assert.True(condition());
        }

        static string Recording(string name, params string[] lines)
        {
            string folder = Path.Combine(Path.GetTempPath(), "devices-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, name);
            File.WriteAllLines(path, lines);
            return path;
        }

        // GDL90's frame check as its specification computes it: crc = table[crc >> 8] ^ (crc << 8) ^ byte,
        // the table being CRC-CCITT (0x1021) of each high byte; sent least significant byte first.
        static bool CrcHolds(byte[] frame)
        {
            int crc = 0;
            for (int i = 1; i < frame.Length - 3; i++)
            {
                int t = crc >> 8 << 8;
                for (int b = 0; b < 8; b++)
                    t = (t & 0x8000) != 0 ? ((t << 1) ^ 0x1021) & 0xffff : (t << 1) & 0xffff;
                crc = (t ^ (crc << 8) ^ frame[i]) & 0xffff;
            }
            return frame[frame.Length - 3] == (crc & 0xff) && frame[frame.Length - 2] == crc >> 8;
        }

        [Fact]
        public void AGdl90ReceiversRecordingReachesTheProgramAsHeartbeatOwnshipAndTrafficFrames()
        {
            // A heartbeat, an ownship report (its address holds 7d, sent escaped) and a traffic report.
            string path = Recording("skyecho.hex",
                "7e008100000000008cab7e",
                "7e0a00400123249f4affd27d5d08c9a80640004001474142434420202000818a7e",
                "7e14004ca2b724a2eeffdb970a09a80faff8c001525952313241202000c9797e");
            int port;
            using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;

            // As DeviceConnectionShell.ConnectWithGdl90 opens it, on a free port in place of 4000.
            var frames = new List<byte[]>();
            var transport = new UdpTransport();
            using (var fifo = new FifoGdl90Buffer(p => { lock (frames) frames.Add(p); }))
            {
                transport.BytesReceived = fifo.Append;
                transport.Open(port);
                try
                {
                    DeviceStandIn.SendUdp(port, DeviceStandIn.ReadRecording(path), 20);
                    WaitFor(() => { lock (frames) return frames.Count == 3; });
                }
                finally
                {
                    transport.Close();
                }
            }
            Assert.Equal(new byte[] { 0x00, 0x0a, 0x14 }, frames.Select(f => f[1]).ToArray());
            Assert.All(frames, f => Assert.True(CrcHolds(f)));
            Assert.Equal(32, frames[1].Length);
            Assert.Equal("GABCD", Encoding.ASCII.GetString(frames[1], 20, 8).Trim());
            Assert.Equal("RYR12A", Encoding.ASCII.GetString(frames[2], 20, 8).Trim());
        }

        [Fact]
        public void AFlarmRecordingReachesTheProgramOverTcpSentenceBySentence()
        {
            string[] sentences =
            {
                "$GPRMC,101500.00,A,5130.000,N,00015.000,W,100.0,090.0,131226,,,A*47",
                "$GPGGA,101500.00,5130.000,N,00015.000,W,1,09,0.9,762.0,M,47.0,M,,*78",
                "$PFLAU,1,1,2,1,2,-30,2,150,1200,4CA2B7*25",
                "$PFLAA,2,1000,800,150,2,4CA2B7,270,,64,-2.6,8*02",
            };
            TcpListener device = DeviceStandIn.ServeTcp(0, DeviceStandIn.ReadRecording(Recording("flarm.txt", sentences)), 20);
            var received = new List<byte>();
            // As DeviceConnectionShell connects to a FLARM, at the stand-in's loopback end point.
            var transport = new TcpTransport();
            transport.BytesReceived = (bytes, start, length) => { lock (received) received.AddRange(bytes.Skip(start).Take(length)); };
            try
            {
                transport.Open((IPEndPoint)device.LocalEndpoint);
                string expected = string.Join("", sentences.Select(s => s + "\r\n"));
                WaitFor(() => { lock (received) return received.Count >= expected.Length; });
                Assert.True(transport.IsConnected);
                lock (received)
                    Assert.Equal(expected, Encoding.ASCII.GetString(received.ToArray()));
            }
            finally
            {
                transport.Close();
                device.Stop();
            }
        }
    }
}
