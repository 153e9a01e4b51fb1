using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace GarvelixPelroZo.Tests.Devices
{
    /// <summary>
    /// GDL90 frames as a receiver sends them: flag, message, CRC-CCITT (least significant byte
    /// first), flag, with 0x7d and 0x7e in between escaped.
    /// </summary>
    static class Gdl90Frames
    {
        static byte[] Frame(params byte[] body)
        {
            int crc = 0;
            foreach (byte b in body)
            {
                int t = crc >> 8 << 8;
                for (int i = 0; i < 8; i++)
                    t = (t & 0x8000) != 0 ? ((t << 1) ^ 0x1021) & 0xffff : (t << 1) & 0xffff;
                crc = (t ^ (crc << 8) ^ b) & 0xffff;
            }
            var frame = new List<byte> { 0x7e };
            foreach (byte b in body.Concat(new[] { (byte)crc, (byte)(crc >> 8) }))
            {
                if (b == 0x7d || b == 0x7e)
                    frame.AddRange(new byte[] { 0x7d, (byte)(b ^ 0x20) });
                else
                    frame.Add(b);
            }
            frame.Add(0x7e);
            return frame.ToArray();
        }

        static IEnumerable<byte> Degrees(double degrees)
        {
            int raw = (int)Math.Round(degrees * 8388608 / 180) & 0xffffff;
            return new[] { (byte)(raw >> 16), (byte)(raw >> 8), (byte)raw };
        }

        // The 27-byte report: airborne, true track, NIC 10 / NACp 9, emitter light aircraft.
        static byte[] Report(byte type, uint address, double latitude, double longitude, int altitude, int knots, int verticalSpeed, byte track, string callsign)
        {
            var body = new List<byte> { type, 0x00, (byte)(address >> 16), (byte)(address >> 8), (byte)address };
            body.AddRange(Degrees(latitude));
            body.AddRange(Degrees(longitude));
            body.AddRange(new[] { (byte)(altitude >> 4), (byte)(((altitude & 0xf) << 4) | 0x09), (byte)0xa9,
                (byte)(knots >> 4), (byte)(((knots & 0xf) << 4) | (verticalSpeed >> 8)), (byte)verticalSpeed, track, (byte)1 });
            body.AddRange(Encoding.ASCII.GetBytes(callsign.PadRight(8)));
            body.Add(0);
            return Frame(body.ToArray());
        }

        /// <summary>At 2500 ft pressure altitude, 100 kt, level, track 90.</summary>
        public static byte[] Ownship(uint address, double latitude, double longitude)
        {
            return Report(10, address, latitude, longitude, 0x08c, 100, 0, 0x40, "GABCD");
        }

        /// <summary>Altitude in 25 ft steps from -1000 (0xfff none), vertical speed in 64 fpm steps (0x800 none), track in 256ths of a turn.</summary>
        public static byte[] Traffic(uint address, double latitude, double longitude, int altitude, int knots, int verticalSpeed, byte track, string callsign)
        {
            return Report(20, address, latitude, longitude, altitude, knots, verticalSpeed, track, callsign);
        }

        /// <summary>Height above the ellipsoid in 5 ft steps, and the vertical figure of merit in metres.</summary>
        public static byte[] GeometricAltitude(int feet, int merit)
        {
            return Frame(11, (byte)(feet / 5 >> 8), (byte)(feet / 5), (byte)(merit >> 8), (byte)merit);
        }

        /// <summary>GPS valid or not, UTC valid, and the time of day now.</summary>
        public static byte[] Heartbeat(bool gpsValid)
        {
            int seconds = (int)DateTime.UtcNow.TimeOfDay.TotalSeconds;
            return Frame(0, (byte)(gpsValid ? 0x81 : 0x01), (byte)(0x01 | (seconds >> 16 << 7)), (byte)seconds, (byte)(seconds >> 8), 0, 0);
        }
    }
}
