using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Garvelix.Mapping;
using System.Globalization;

namespace Garvelix.Aviation.Loaders
{
    public static class VisualReportingPointLoader
    {
        /// <summary>
        /// Marker that must open every binary VRP file.
        /// </summary>
        private const int BINARYKEY = -221027457;

        /// <summary>
        /// Six columns per row: position, name, identifier, numeric type, flags byte, associated
        /// entity. LoadReportingPointsFromCsv reads six-column rows in this order.
        /// </summary>
        public static void SaveReportingPointsToCsv(Stream stream, IEnumerable<VisualReportingPoint> reportingPoints)
        {
            var lines = new List<string[]>();

            foreach (VisualReportingPoint rp in reportingPoints)
            {
                lines.Add(new string[]
                {
                    rp.Position.ToPlainString(),
                    rp.Name,
                    rp.Identifier,
                    ((int)rp.Type).ToString(CultureInfo.InvariantCulture),
                    ((byte)rp.Flags).ToString(CultureInfo.InvariantCulture),
                    rp.AssociatedEntityRaw,
                });
            }

            string csv = Csv.CreateCsv(lines);

            using (var writer = new StreamWriter(stream, Encoding.UTF8))
                writer.Write(csv);
        }

        public static EntityPackage<VisualReportingPoint> LoadReportingPointsFromCsv(Stream stream)
        {
            var vrps = new List<VisualReportingPoint>();

            string text;
            using (var reader = new StreamReader(stream, Encoding.UTF8))
                text = reader.ReadToEnd();

            var lines = Csv.ParseCsv(text);

            foreach (string[] line in lines)
            {
                try
                {
                    // Rows with any column count other than 4 or 6 are skipped without error.
                    if (line.Length == 4)
                    {
                        /* Old format */
                        string name = line[0];
                        string positionText = line[1];
                        string identifier = line[2];
                        NewWaypointType type = ParseVrpType(line[3]);

                        // The old format has no identifier column of its own; its third column is
                        // passed where the new format passes the associated entity.
                        vrps.Add(new VisualReportingPoint(Mapping.EarthPosition.Parse(positionText), name, string.Empty, type, WaypointFlags.None, identifier));
                    }
                    else if (line.Length == 6)
                    {
                        /* New format */
                        Mapping.EarthPosition position = Mapping.EarthPosition.Parse(line[0]);
                        string name = line[1];
                        string identifier = line[2];
                        NewWaypointType type = (NewWaypointType)int.Parse(line[3], CultureInfo.InvariantCulture);
                        WaypointFlags flags = (WaypointFlags)(byte)int.Parse(line[4], CultureInfo.InvariantCulture);
                        string associatedEntity = line[5];

                        vrps.Add(new VisualReportingPoint(position, name, identifier, type, flags, associatedEntity));
                    }
                }
                catch (Exception ex)
                {
                    // Every parse failure is rethrown with the row's first column so the bad row
                    // can be found.
                    throw new Exception("Error reading VRP \"" + line[0] + "\": " + ex.Message, ex);
                }
            }

            return new EntityPackage<VisualReportingPoint>(vrps);
        }

        /// <summary>
        /// Old-format type codes; any other code throws and stops the whole load.
        /// </summary>
        private static NewWaypointType ParseVrpType(string type)
        {
            switch (type)
            {
                case "DA": return NewWaypointType.DisusedAirfield;
                case "S": return NewWaypointType.VisualReportingPoint;
                case "M": return NewWaypointType.Mandatory;
                default: throw new NotSupportedException();
            }
        }

        /// <summary>
        /// The count is read before the version here, the opposite order to TownLoader.
        /// </summary>
        public static EntityPackage<VisualReportingPoint> LoadVrpsFromBinary(Stream stream)
        {
            BinaryReader reader = new BinaryReader(stream, Encoding.UTF8);

            int key = reader.ReadInt32();

            if (key != BINARYKEY)
                throw new NotSupportedException();

            int version = 1;

            int count = reader.ReadInt32();

            // Zero count with more data means the extended header; SaveVrpsToBinary always writes
            // it, followed by the version 2 block.
            if (count == 0 && stream.Position < stream.Length)
            {
                /* Extended file format */
                count = reader.ReadInt32();
                version = reader.ReadInt32();
            }

            var vrps = new VisualReportingPoint[count];

            if (version == 1)
            {
                var positions = new double[count * 2];
                var details = new int[count];
                byte[] data = reader.ReadBytes(positions.Length * 8);
                Buffer.BlockCopy(data, 0, positions, 0, data.Length);
                data = reader.ReadBytes(details.Length * 4);
                Buffer.BlockCopy(data, 0, details, 0, data.Length);
                var names = new string[count];
                var assocEntities = new string[count];
                for (int i = 0; i < count; i++)
                {
                    names[i] = reader.ReadString();
                    assocEntities[i] = reader.ReadString();
                }
                // Extra data after names and associated entities marks the extended version 1
                // layout with a second name, identifier and detail block.
                bool hasTypeAndIdentifier = stream.Position < stream.Length;
                if (hasTypeAndIdentifier)
                {
                    var types = new int[count];
                    var identifiers = new string[count];
                    data = reader.ReadBytes(types.Length * 4);
                    Buffer.BlockCopy(data, 0, types, 0, data.Length);
                    for (int i = 0; i < count; i++)
                    {
                        // The names read here replace those read in the first loop.
                        names[i] = reader.ReadString();
                        identifiers[i] = reader.ReadString();
                    }
                    for (int i = 0; i < count; i++)
                    {
                        vrps[i] = new VisualReportingPoint(
                            new EarthPosition(positions[i * 2], positions[i * 2 + 1]),
                            names[i],
                            identifiers[i],
                            types[i],
                            assocEntities[i]
                        );
                    }
                }
                else
                {
                    for (int i = 0; i < count; i++)
                    {
                        vrps[i] = new VisualReportingPoint(
                            new EarthPosition(positions[i * 2], positions[i * 2 + 1]),
                            names[i],
                            string.Empty,
                            (NewWaypointType)details[i],
                            WaypointFlags.None,
                            assocEntities[i]
                        );
                    }
                }
            }
            else if (version == 2)
            {
                var positions = new float[count * 2];
                byte[] data = reader.ReadBytes(positions.Length * 4);
                Buffer.BlockCopy(data, 0, positions, 0, data.Length);
                var details = new int[count];
                data = reader.ReadBytes(details.Length * 4);
                Buffer.BlockCopy(data, 0, details, 0, data.Length);
                // Three length bytes per point: name, identifier, associated entity, all cut in
                // turn from one string.
                var lengths = reader.ReadBytes(count * 3);
                var text = reader.ReadString();
                int start = 0;
                for (int i = 0; i < count; i++)
                {
                    string name = text.Substring(start, lengths[i * 3]);
                    start += lengths[i * 3];
                    string identifier = text.Substring(start, lengths[i * 3 + 1]);
                    start += lengths[i * 3 + 1];
                    string assocEntity = text.Substring(start, lengths[i * 3 + 2]);
                    start += lengths[i * 3 + 2];
                    vrps[i] = new VisualReportingPoint(
                        new EarthPosition(positions[i * 2], positions[i * 2 + 1]),
                        name,
                        identifier,
                        details[i],
                        assocEntity
                    );
                }
            }

            return new EntityPackage<VisualReportingPoint>(vrps);
        }

        /// <summary>
        /// Positions are stored longitude first, as floats; lengths are limited to 255 so each fits
        /// in one byte.
        /// </summary>
        private static void SaveVrpsNewFormat(BinaryWriter writer, IEnumerable<VisualReportingPoint> waypoints)
        {
            var count = SerializationUtilities.GetEnumCount<VisualReportingPoint>(waypoints);

            var positions = new float[count * 2];
            var details = new int[count];
            var lengths = new byte[count * 3];
            var text = new StringBuilder();

            int i = 0;
            foreach (VisualReportingPoint vrp in waypoints)
            {
                positions[i * 2] = (float)vrp.Position.LongitudeInDegrees;
                positions[i * 2 + 1] = (float)vrp.Position.LatitudeInDegrees;
                details[i] = vrp.Details;
                if (vrp.Name.Length > byte.MaxValue)
                    throw new NotSupportedException();
                lengths[i * 3] = (byte)vrp.Name.Length;
                text.Append(vrp.Name);
                if (vrp.Identifier.Length > byte.MaxValue)
                    throw new NotSupportedException();
                lengths[i * 3 + 1] = (byte)vrp.Identifier.Length;
                text.Append(vrp.Identifier);
                if (vrp.AssociatedEntityRaw != null && vrp.AssociatedEntityRaw.Length > byte.MaxValue)
                    throw new NotSupportedException();
                // A null associated entity is stored as length zero and reads back as an empty
                // string.
                lengths[i * 3 + 2] = vrp.AssociatedEntityRaw != null ? (byte)vrp.AssociatedEntityRaw.Length : (byte)0;
                text.Append(vrp.AssociatedEntityRaw != null ? vrp.AssociatedEntityRaw : string.Empty);
                i++;
            }

            var data = new byte[positions.Length * 4];
            Buffer.BlockCopy(positions, 0, data, 0, data.Length);
            writer.Write(data);
            data = new byte[details.Length * 4];
            Buffer.BlockCopy(details, 0, data, 0, data.Length);
            writer.Write(data);
            writer.Write(lengths);
            writer.Write(text.ToString());
        }

        public static void SaveVrpsToBinary(Stream stream, IEnumerable<VisualReportingPoint> reportingPoints)
        {
            BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8);
            writer.Write(BINARYKEY); // Key

            int count = SerializationUtilities.GetEnumCount<VisualReportingPoint>(reportingPoints);
            // Header zero, count, version 2, then the version 2 block, then a second count and a
            // version 1 style block after it.
            writer.Write(0);
            writer.Write(count);
            writer.Write(2);
            SaveVrpsNewFormat(writer, reportingPoints);
            writer.Write(count);

            var positions = new double[count * 2];
            var details = new int[count];
            var detailsExt = new int[count];

            int i = 0;

            foreach (VisualReportingPoint vrp in reportingPoints)
            {
                positions[i * 2] = vrp.Position.LongitudeInDegrees;
                positions[i * 2 + 1] = vrp.Position.LatitudeInDegrees;
                details[i] = 0;
                // The version 1 detail only records Mandatory as 2; everything else is 0.
                if ((vrp.Flags & WaypointFlags.Mandatory) == WaypointFlags.Mandatory)
                    details[i] = 2;
                detailsExt[i] = vrp.Details;
                i++;
            }

            var data = new byte[positions.Length * 8];
            Buffer.BlockCopy(positions, 0, data, 0, data.Length);
            writer.Write(data);
            data = new byte[details.Length * 4];
            Buffer.BlockCopy(details, 0, data, 0, data.Length);
            writer.Write(data);
            foreach (VisualReportingPoint vrp in reportingPoints)
            {
                writer.Write(vrp.Name);
                // Written after the name in the same order the version 1 reader expects.
                writer.Write(vrp.AssociatedEntityRaw != null ? vrp.AssociatedEntityRaw : string.Empty);
            }

            data = new byte[detailsExt.Length * 4];
            Buffer.BlockCopy(detailsExt, 0, data, 0, data.Length);
            writer.Write(data);
            foreach (VisualReportingPoint vrp in reportingPoints)
            {
                writer.Write(vrp.Name);
                writer.Write(vrp.Identifier);
            }
        }
    }
}
