/*
 * Serialises a Journey into a fixed-layout binary route file: a 16-byte ASCII route name, a
 * turningpoint count byte, 128 slots of 39 bytes each, then a big-endian CRC32 of everything
 * before it. The journey's start plus each leg's finish become turningpoints. Each is resolved to
 * a nearby waypoint through DataManager, which picks its role, kind and identifier. All text
 * passes through ConvertStringToAscii, which fixes each field's width by truncating or
 * zero-padding.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
 
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.Mapping.Managers;
using Garvelix.PelroZo.Planning;

namespace Garvelix.PelroZo.IO.Avidyne
{
    internal static class AvidyneRouteFile
    {
        public static void WriteRouteFile(Journey journey, DataManager dataManager, Stream stream)
        {
            // Write to a MemoryStream first so that we can calculate and write a CRC32 check
            // afterwards.
            using (MemoryStream memoryStream = new MemoryStream())
            {
                BinaryWriter writer = new BinaryWriter(memoryStream);

                // Route name.
                string routeName = GetRouteName(journey, dataManager);
                // GetRouteName keeps the name to at most 16 characters, so it fits this field.
                writer.Write(ConvertStringToAscii(routeName, 16));

                // Turningpoints.
                List<Turningpoint> turningpoints = new List<Turningpoint>() { journey.Start };

                foreach (RhumbLineLeg leg in journey.Legs)
                    turningpoints.Add(leg.Finish);

                // Only the first 128 turningpoints get a slot, and unused slots are 39 zero bytes.
                // The data before the CRC is therefore always 16 + 1 + 128 × 39 = 5009 bytes.
                writer.Write((byte)turningpoints.Count);

                for (int i = 0; i < 128; i++)
                {
                    Turningpoint turningpoint = i < turningpoints.Count ? turningpoints[i] : null;
                    if (turningpoint == null)
                    {
                        writer.Write(new byte[39]);
                    }
                    else
                    {
                        WriteTurningpoint(writer, turningpoints, turningpoint, dataManager);
                    }
                }

                // CRC32 Checksum.
                byte[] data = memoryStream.ToArray();

                // The CRC covers the name, count and all slots, and is appended after the data.
                AvidyneCrc32Bit crc = new AvidyneCrc32Bit();
                crc.Add(data, data.Length);

                // Write avionics file to stream.
                stream.Write(data, 0, data.Length);

                // The checksum is written most significant byte first.
                byte[] byteSet = new byte[4];
                byteSet[0] = (byte)(crc.Value >> 24 & 0xFF);
                byteSet[1] = (byte)(crc.Value >> 16 & 0xFF);
                byteSet[2] = (byte)(crc.Value >> 8 & 0xFF);
                byteSet[3] = (byte)(crc.Value & 0xFF);

                stream.Write(byteSet, 0, byteSet.Length);
            }
        }

        /// <summary>
        /// Truncates to length and zero-pads shorter text, since the new array starts zeroed. After
        /// diacritics are removed, any character above 126 becomes '?'. For example, ("ABC", 7)
        /// gives A, B, C and four zero bytes.
        /// </summary>
        private static byte[] ConvertStringToAscii(string s, int length)
        {
            // Remove any accented characters.
            s = FlightPlanExporter.RemoveDiacritics(s);

            byte[] values = new byte[length];
            for (int i = 0; i < Math.Min(s.Length, length); i++)
            {
                char character = s[i];

                if (character > 126)
                    values[i] = (byte)'?';
                else
                    values[i] = (byte)character;
            }

            return values;
        }

        /// <summary>
        /// Each record is 39 bytes: a role byte, a kind byte, a 7-byte identifier, latitude and
        /// longitude as 12-character invariant-culture text with six decimals, and 6 zero bytes.
        /// With no waypoint found, the kind is user waypoint and the identifier is "ZZZZ".
        /// </summary>
        private static void WriteTurningpoint(BinaryWriter writer, List<Turningpoint> turningpoints, Turningpoint turningpoint, DataManager dataManager)
        {
            Waypoint fix = dataManager.WaypointManager.ResolveOrFindCloseWaypoint(turningpoint.Position);
            RadioAid radioAid = fix as RadioAid;
            Aerodrome aerodrome = fix as Aerodrome;
            InstrumentReportingPoint instrumentReportingPoint = fix as InstrumentReportingPoint;
            VisualReportingPoint visualReportingPoint = fix as VisualReportingPoint;
            
            // The first turningpoint is a fuel stop only at an aerodrome with an ICAO entity.
            // Otherwise, on a one-turningpoint route the start is also the last entry and becomes
            // the destination.
            if (turningpoint == turningpoints[0] && aerodrome != null && aerodrome.IcaoEntity != null)
                writer.Write((byte)0x01); // fuel stop
            else if (turningpoint == turningpoints[turningpoints.Count - 1])
                writer.Write((byte)0x02); // destination
            else
                writer.Write((byte)0x03); // en-route

            if (radioAid != null)
            {
                if (radioAid.Type == RadioAidType.Ndb || radioAid.Type == RadioAidType.NdbDme)
                    writer.Write((byte)0x02); // non-directional beacon
                else
                    writer.Write((byte)0x01); // VOR/DME
            }
            else if (aerodrome != null && aerodrome.IcaoEntity != null)
                writer.Write((byte)0x03); // Airport/Airfield
            else if (instrumentReportingPoint != null || (visualReportingPoint != null && visualReportingPoint.Type == ReportingPointType.Intersection))
                writer.Write((byte)0x04); // Intersection
            else
                writer.Write((byte)0x05); // User waypoint

            if (fix != null && fix.Identifier.Length > 0)
                writer.Write(ConvertStringToAscii(GetValidFixIdentifier(fix.Identifier), 7));
            else if (fix != null)
                writer.Write(ConvertStringToAscii(GetValidFixIdentifier(fix.Name), 7));
            else
                writer.Write(ConvertStringToAscii("ZZZZ", 7));

            // For example, latitude 51.47 becomes "51.470000", which is 9 characters plus 3 zero
            // bytes of padding.
            writer.Write(ConvertStringToAscii(turningpoint.Position.LatitudeInDegrees.ToString("f6", CultureInfo.InvariantCulture), 12));
            writer.Write(ConvertStringToAscii(turningpoint.Position.LongitudeInDegrees.ToString("f6", CultureInfo.InvariantCulture), 12));

            writer.Write(new byte[6]);
        }

        /// <summary>
        /// Keeps only letters and digits, upper-casing lower-case letters, and stops at five. For
        /// example, "St. Ives 2" gives "STIVE". A name with none gives an empty string, which is
        /// written as seven zero bytes.
        /// </summary>
        private static string GetValidFixIdentifier(string name)
        {
            string identifier = string.Empty;

            for (int i = 0; i < name.Length; i++)
            {
                if (char.IsLetterOrDigit(name, i))
                {
                    if (char.IsLetter(name, i) && char.IsLower(name, i))
                        identifier += char.ToUpperInvariant(name[i]);
                    else
                        identifier += name[i];
                }

                if (identifier.Length == 5)
                {
                    break;
                }
            }

            return identifier;
        }

        /// <summary>
        /// Uses the aerodrome's ICAO identifier where it has one, otherwise the aerodrome or
        /// position name. A 4-character side limits the other to 10 characters. The longer side is
        /// then trimmed one character at a time until both total 15, so with the dash the name fits
        /// 16 bytes. For example, sides of 12 and 9 characters end as 8 and 7.
        /// </summary>
        private static string GetRouteName(Journey journey, DataManager dataManager)
        {
            string start, end;

            Aerodrome startAerodrome = dataManager.WaypointManager.AerodromeManager.FindAt(journey.Start.Position);
            if (startAerodrome != null)
                start = (startAerodrome.IcaoEntity != null ? startAerodrome.IcaoEntity.Identifier : startAerodrome.Name);
            else
                start = dataManager.WaypointManager.GetPositionName(journey.Start.Position);

            Aerodrome finishAerodrome = dataManager.WaypointManager.AerodromeManager.FindAt(journey.FinishPosition);
            if (finishAerodrome != null)
                end = (finishAerodrome.IcaoEntity != null ? finishAerodrome.IcaoEntity.Identifier : finishAerodrome.Name);
            else
                end = dataManager.WaypointManager.GetPositionName(journey.FinishPosition);

            if (start.Length == 4 && end.Length > (16 - 5 - 1))
                end = end.Substring(0, (16 - 5 - 1));
            else if (end.Length == 4 && start.Length > (16 - 5 - 1))
                start = start.Substring(0, (16 - 5 - 1));

            while (start.Length + end.Length > (16 - 1))
            {
                if (start.Length > end.Length)
                    start = start.Substring(0, start.Length - 1);
                else
                    end = end.Substring(0, end.Length - 1);
            }

            return start + "-" + end;
        }
    }
}
