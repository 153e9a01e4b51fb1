/*
 * Reads and writes visual reporting points as CSV text, or as a binary layout that opens with
 * BINARYKEY. SaveVrpsToBinary writes the key, a zero, the count and version 2. It then writes the
 * columnar block from SaveVrpsNewFormat, followed by a second block of doubles, type codes and
 * strings. LoadVrpsFromBinary reads the key and the zero-count marker, then reads only the
 * version-2 block. The fixed-size columns are rented from the loading environment's
 * ByteArrayCache. ReadBlock fills those columns and is shared with TownLoader.
 */
namespace Garvelix.Aviation.Loaders
{
    using Garvelix.Mapping;
    using System;
    using System.Buffers;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Text;

    /// <summary>
    /// VisualReportingPointLoader
    /// </summary>
    public static class VisualReportingPointLoader
    {
        /// <summary>
        /// The magic key written at the beginning of binary VRP files.
        /// </summary>
        private const int BINARYKEY = (int)-221027457;

        /// <summary>
        /// Saves the given vrps to the given csv stream.
        /// </summary>
        /// <param name="stream">
        /// The stream.
        /// </param>
        /// <param name="reportingPoints">
        /// The vrps.
        /// </param>
        public static void SaveReportingPointsToCsv(Stream stream, IEnumerable<VisualReportingPoint> reportingPoints)
        {
            // Each point becomes six columns, in the order the six-column branch of
            // LoadReportingPointsFromCsv reads them: position text, name, identifier, numeric
            // type, flags as a byte, and the raw associated entity.
            var data = new List<string[]>();
            foreach (VisualReportingPoint point in reportingPoints)
            {
                data.Add(new[]
                        {
                                point.Position.ToPlainString(),
                                point.Name,
                                point.Identifier,
                                ((int)point.Type).ToString(CultureInfo.InvariantCulture),
                                ((byte)point.Flags).ToString(CultureInfo.InvariantCulture),
                                point.AssociatedEntityRaw
                        });
            }

            string csvData = Csv.CreateCsv(data);

            // Disposing the StreamWriter flushes the text and also closes the caller's stream.
            using var writer = new StreamWriter(stream, Encoding.UTF8);
            writer.Write(csvData);
        }

        /// <summary>
        /// Loads vrps from the given csv stream.
        /// </summary>
        /// <param name="stream">
        /// The stream.
        /// </param>
        /// <returns>
        /// The vrps.
        /// </returns>
        public static EntityPackage<VisualReportingPoint> LoadReportingPointsFromCsv(Stream stream)
        {
            var reportingPoints = new List<VisualReportingPoint>();

            string csvData;
            // Disposing the reader also closes the caller's stream, so the stream cannot be reused
            // after this call.
            using (var reader = new StreamReader(stream, Encoding.UTF8))
            {
                csvData = reader.ReadToEnd();
            }

            var loaded = Csv.ParseCsv(csvData);
            foreach (var item in loaded)
            {
                try
                {
                    // Four columns are the older text layout: name first, then position,
                    // identifier and a letter code that ParseVrpType turns into a type. Rows with
                    // neither four nor six columns are skipped without error.
                    if (item.Length == 4)
                    {
                        string name = item[0];
                        string position = item[1];
                        string identifier = item[2];
                        ReportingPointType type = ParseVrpType(item[3]);

                        reportingPoints.Add(new VisualReportingPoint(EarthPosition.Parse(position), name, String.Empty, type, default, identifier));
                    }
                    else if (item.Length == 6)
                    {
                        EarthPosition position = EarthPosition.Parse(item[0]);
                        string name = item[1];
                        string identifier = item[2];
                        var type = (ReportingPointType)Int32.Parse(item[3], CultureInfo.InvariantCulture);
                        // Flags are parsed as an int and then cut to the low byte, so a field of
                        // 257 gives flags 1.
                        var flags = (WaypointFlags)(byte)Int32.Parse(item[4], CultureInfo.InvariantCulture);
                        string associatedEntity = item[5];

                        reportingPoints.Add(new VisualReportingPoint(position, name, identifier, type, flags, associatedEntity));
                    }
                }
                catch (Exception e)
                {
                    // Any failure in a row, including an unknown letter code, is rethrown with the
                    // row's first column so the row can be found. That column is the name in
                    // four-column rows but the position text in six-column rows.
                    throw new Exception("Error reading VRP \"" + item[0] + "\": " + e.Message, e);
                }
            }

            return new EntityPackage<VisualReportingPoint>(reportingPoints);
        }

        private static ReportingPointType ParseVrpType(string type)
        {
            // Only the exact, case-sensitive codes DA, S and M are recognised. Anything else
            // throws NotSupportedException.
            return type switch
            {
                    "DA" => ReportingPointType.DisusedAirfield,
                    "S" => ReportingPointType.VisualReportingPoint,
                    "M" => ReportingPointType.Mandatory,
                    _ => throw new NotSupportedException()
            };
        }

        /// <summary>
        /// Fills the first count bytes of buffer. It loops because Stream.Read may return fewer
        /// bytes than requested. A read of zero before count is reached means the stream ended
        /// early, and it throws EndOfStreamException.
        /// </summary>
        internal static void ReadBlock(Stream stream, byte[] buffer, int count)
        {
            int offset = 0;
            while (offset < count)
            {
                int read = stream.Read(buffer, offset, count - offset);
                if (read <= 0)
                {
                    throw new EndOfStreamException();
                }

                offset += read;
            }
        }

        /// <summary>
        /// Loads vrps from the given binary stream.
        /// </summary>
        /// <param name="stream">
        /// The stream.
        /// </param>
        /// <param name="loadingEnvironment">
        /// Information about the loading environment.
        /// </param>
        /// <returns>
        /// The vrps.
        /// </returns>
        public static EntityPackage<VisualReportingPoint> LoadVrpsFromBinary(Stream stream, ChartLoadingEnvironment loadingEnvironment)
        {
            var reader = new BinaryReader(stream, Encoding.UTF8);
            // A stream whose first int is not BINARYKEY is rejected.
            if (reader.ReadInt32() != BINARYKEY)
            {
                throw new NotSupportedException();
            }

            int version = 1;
            int reportingPointCount = reader.ReadInt32();
            // SaveVrpsToBinary writes a zero, then the real count, then the version. A zero
            // followed by more data therefore marks the versioned layout, while a plain count with
            // nothing before it is taken as version 1.
            if (reportingPointCount == 0 && stream.Position < stream.Length)
            {
                reportingPointCount = reader.ReadInt32();
                version = reader.ReadInt32();
            }

            // Each reporting point takes two float coordinates, its details and three string lengths.
            if (reportingPointCount < 0 ||
                (stream.CanSeek && (long)reportingPointCount * (2 * 4 + 4 + 3) > stream.Length - stream.Position))
            {
                // Each point needs at least 15 bytes: 8 for two floats, 4 for details and 3 for
                // string lengths. So 1000 points need 15000 bytes left. The product is taken as a
                // long so it cannot overflow, and the shared string is not counted because its
                // length is unknown until read.
                throw new InvalidDataException();
            }

            var reportingPoints = new VisualReportingPoint[reportingPointCount];
            // Version 1 is refused. A version other than 1 or 2 skips both branches, so the array
            // is packaged with no entry filled.
            if (version == 1)
            {
                throw new NotSupportedException();
            }

            if (version == 2)
            {
                // The three fixed-size columns are read in the order they were written: a pair of
                // floats per point, one details int per point, then three length bytes per point.
                // Only the first bytes asked for in each rented array are filled and used.
                var positionData = loadingEnvironment.ByteArrayCache.Rent(reportingPointCount * 2 * 4);

                ReadBlock(reader.BaseStream, positionData, reportingPointCount * 2 * 4);
                // Cast reinterprets the bytes in place in host byte order, which matches
                // Buffer.BlockCopy on the writing side.
                var positionDataFloats = MemoryMarshal.Cast<byte, Single>(positionData);

                var detailsData = loadingEnvironment.ByteArrayCache.Rent(reportingPointCount * 4);

                ReadBlock(reader.BaseStream, detailsData, reportingPointCount * 4);
                var detailsDataInts = MemoryMarshal.Cast<byte, Int32>(detailsData);

                var lengthsData = loadingEnvironment.ByteArrayCache.Rent(reportingPointCount * 3);

                ReadBlock(reader.BaseStream, lengthsData, reportingPointCount * 3);

                // All names, identifiers and associated entities were joined into one string,
                // which the loop walks with a cursor. For example, lengths 3, 1 and 0 over "ABCX"
                // give name "ABC", identifier "X" and an empty associated entity, leaving the
                // cursor at 4 for the next point.
                string stringData = reader.ReadString();
                int stringCursor = 0;
                for (int i = 0; i < reportingPointCount; ++i)
                {
                    string name = stringData.Substring(stringCursor, lengthsData[i * 3]);
                    stringCursor += lengthsData[i * 3];

                    string identifier = stringData.Substring(stringCursor, lengthsData[i * 3 + 1]);
                    stringCursor += lengthsData[i * 3 + 1];

                    string associatedEntity = stringData.Substring(stringCursor, lengthsData[i * 3 + 2]);
                    stringCursor += lengthsData[i * 3 + 2];

                    // The floats are passed in the order they were stored, longitude first and
                    // then latitude, as SaveVrpsNewFormat writes them.
                    reportingPoints[i] =
                        new VisualReportingPoint(new EarthPosition(positionDataFloats[i * 2], positionDataFloats[i * 2 + 1]),
                            name, identifier, detailsDataInts[i], associatedEntity);
                }

                loadingEnvironment.ByteArrayCache.Return(lengthsData);
                loadingEnvironment.ByteArrayCache.Return(detailsData);
                loadingEnvironment.ByteArrayCache.Return(positionData);
            }

            return new EntityPackage<VisualReportingPoint>(reportingPoints);
        }

        /// <summary>
        /// Writes the version 2 binary format.
        /// </summary>
        /// <param name="writer">
        /// The writer.
        /// </param>
        /// <param name="waypoints">
        /// The reporting points.
        /// </param>
        private static void SaveVrpsNewFormat(BinaryWriter writer, IEnumerable<VisualReportingPoint> waypoints)
        {
            // The arrays are sized from this count, so the sequence must yield no more items when
            // the loop below walks it.
            int count = waypoints.GetEnumCount();
            var pointData = new Single[count * 2];
            var detailsData = new Int32[count];
            var stringLengthData = new Byte[count * 3];
            var stringBuilder = new StringBuilder();

            int loadCounter = 0;
            foreach (var waypoint in waypoints)
            {
                pointData[loadCounter * 2] = (Single)waypoint.Position.LongitudeInDegrees;
                pointData[loadCounter * 2 + 1] = (Single)waypoint.Position.LatitudeInDegrees;
                detailsData[loadCounter] = waypoint.Details;

                // Lengths are counted in chars and each is capped at 255 so it fits one byte. A
                // longer name, identifier or associated entity aborts the write with
                // NotSupportedException after the caller has already written the header.
                if (waypoint.Name.Length > Byte.MaxValue)
                {
                    // Else we can't store the length in a byte.
                    throw new NotSupportedException();
                }

                stringLengthData[loadCounter * 3] = (Byte)waypoint.Name.Length;
                stringBuilder.Append(waypoint.Name);

                if (waypoint.Identifier.Length > Byte.MaxValue)
                {
                    // Else we can't store the length in a byte.
                    throw new NotSupportedException();
                }

                stringLengthData[loadCounter * 3 + 1] = (Byte)waypoint.Identifier.Length;
                stringBuilder.Append(waypoint.Identifier);

                if (waypoint.AssociatedEntityRaw is not null && waypoint.AssociatedEntityRaw.Length > Byte.MaxValue)
                {
                    // Else we can't store the length in a byte.
                    throw new NotSupportedException();
                }

                // A null associated entity is stored as length 0 with nothing appended, so it
                // loads back as an empty string, not null.
                stringLengthData[loadCounter * 3 + 2] = waypoint.AssociatedEntityRaw is not null ? (Byte)waypoint.AssociatedEntityRaw.Length : (Byte)0;
                stringBuilder.Append(waypoint.AssociatedEntityRaw is not null ? waypoint.AssociatedEntityRaw : String.Empty);

                ++loadCounter;
            }

            // Otherwise we'd be trying to save an array of floats, where we should be saving an array of bytes
            // (as floats are normally 4 bytes).
            var byteData = new Byte[pointData.Length * 4];
            // Each point adds 8 bytes here, two floats of 4 bytes each, copied raw in host byte
            // order.
            Buffer.BlockCopy(pointData, 0, byteData, 0, byteData.Length);
            writer.Write(byteData);

            byteData = new Byte[detailsData.Length * 4];
            Buffer.BlockCopy(detailsData, 0, byteData, 0, byteData.Length);
            writer.Write(byteData);

            writer.Write(stringLengthData);

            // BinaryWriter prefixes the joined string with its encoded length, which is the form
            // BinaryReader.ReadString expects in the loader.
            writer.Write(stringBuilder.ToString());
        }

        /// <summary>
        /// Writes a binary vrps file - which is orders of magnitude faster to load than a csv file.
        /// </summary>
        /// <param name="stream">
        /// The stream.
        /// </param>
        /// <param name="reportingPoints">
        /// The reporting points.
        /// </param>
        public static void SaveVrpsToBinary(Stream stream, IEnumerable<VisualReportingPoint> reportingPoints)
        {
            // The writer is not disposed, so the caller's stream stays open after this call.
            var writer = new BinaryWriter(stream, Encoding.UTF8);

            writer.Write(BINARYKEY);
            int count = reportingPoints.GetEnumCount();
            // The zero before the count tells LoadVrpsFromBinary that a version number follows the
            // count.
            writer.Write(0);
            writer.Write(count);

            writer.Write(2); // Version.
            SaveVrpsNewFormat(writer, reportingPoints);

            // A second block follows the version-2 data: the count, positions as doubles, a type
            // code per point, name and associated-entity pairs, details, then name and identifier
            // pairs. LoadVrpsFromBinary stops at the end of the version-2 data and does not read
            // this block.
            writer.Write(count);
            var pointData = new Double[count * 2];
            var typeData = new Int32[count];
            var detailsData = new Int32[count];

            int loadCounter = 0;
            foreach (var reportingPoint in reportingPoints)
            {
                pointData[loadCounter * 2] = reportingPoint.Position.LongitudeInDegrees;
                pointData[loadCounter * 2 + 1] = reportingPoint.Position.LatitudeInDegrees;

                // The type code is 2 when the Mandatory flag is set and 0 otherwise. These are the
                // same numbers as ReportingPointType.Mandatory and VisualReportingPoint.
                typeData[loadCounter] = 0;
                if ((reportingPoint.Flags & WaypointFlags.Mandatory) == WaypointFlags.Mandatory)
                {
                    typeData[loadCounter] = 2;
                }

                detailsData[loadCounter] = reportingPoint.Details;

                ++loadCounter;
            }

            // Doubles take 8 bytes each, so each point adds 16 bytes here, against 8 in the float
            // block.
            var byteData = new Byte[pointData.Length * 8];
            Buffer.BlockCopy(pointData, 0, byteData, 0, byteData.Length);
            writer.Write(byteData);

            byteData = new Byte[typeData.Length * 4];
            Buffer.BlockCopy(typeData, 0, byteData, 0, byteData.Length);
            writer.Write(byteData);

            // The sequence is walked again here and once more below, so it must yield the same
            // points in the same order on every pass for the columns to line up.
            foreach (var reportingPoint in reportingPoints)
            {
                writer.Write(reportingPoint.Name);
                writer.Write(reportingPoint.AssociatedEntityRaw ?? String.Empty);
            }

            byteData = new Byte[detailsData.Length * 4];
            Buffer.BlockCopy(detailsData, 0, byteData, 0, byteData.Length);
            writer.Write(byteData);

            foreach (var reportingPoint in reportingPoints)
            {
                writer.Write(reportingPoint.Name);
                writer.Write(reportingPoint.Identifier);
            }
        }
    }
}
