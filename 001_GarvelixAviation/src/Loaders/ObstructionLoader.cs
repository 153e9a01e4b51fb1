using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Globalization;
using Garvelix.Aviation.Loaders;
using Garvelix.Mapping;

namespace Garvelix.Aviation.Loaders
{
    /// <summary>
    /// Loader for Obstructions.
    /// </summary>
    public static class ObstructionLoader
    {
        /// <summary>
        /// Loads a L7 binary obstruction file and converts it to a list of Obstruction entities.
        /// </summary>
        /// <param name="stream">Stream of the source file.</param>
        /// <returns>Returns a package of Obstruction entities.</returns>
        public static EntityPackage<Obstruction> LoadBinaryObstructions(Stream stream)
        {
            // binary reading
            using (BinaryReader reader = new BinaryReader(stream, Encoding.UTF8))
            {
                // create obstruction array
                int count = reader.ReadInt32();
                // The connection index refers to another record in the same file, so it can only
                // be resolved after every record is loaded.
                Obstruction[] result = new Obstruction[count];

                // create "connected to" array
                int[] connectedToIndices = new int[count];

                // read obstructions
                for (int i = 0; i < count; ++i)
                {
                    // read record
                    string name = reader.ReadString();
                    // The file stores latitude first (see WriteBinaryObstructions), but the first
                    // double read is named longitude. The EarthPosition call below swaps them
                    // back.
                    double longitude = reader.ReadDouble();
                    double latitude = reader.ReadDouble();
                    // Type and lit are stored as Int32 but narrowed to a byte.
                    ObstructionType type = (ObstructionType)(byte)reader.ReadInt32();
                    int num = reader.ReadInt32();
                    ObstructionLit lit = (ObstructionLit)(byte)reader.ReadInt32();
                    int altitude = reader.ReadInt32();
                    int height = reader.ReadInt32();
                    int connectedToIndex = reader.ReadInt32();
                    // -1 stands for the largest height, 65535.
                    if (height == -1) height = ushort.MaxValue;

                    // fill result
                    result[i] = new Obstruction(name, new EarthPosition(latitude, longitude), type, num, lit, altitude, (ushort)height);
                    connectedToIndices[i] = connectedToIndex;
                }

                // resolve "connected to"s
                for (int i = 0; i < result.Length; ++i)
                {
                    // -1 means no connection; any other value must be a valid index into result,
                    // or this throws.
                    if (connectedToIndices[i] != -1)
                        result[i].ConnectedTo = result[connectedToIndices[i]];
                }

                // finish
                return new EntityPackage<Obstruction>(result);
            }
        }

        /// <summary>
        /// Saves a list of Obstruction entities in binary format.
        /// </summary>
        /// <param name="obstructions">A list of (L7) Obstruction entities.</param>
        /// <param name="stream">The FileStream you want to save to.</param>
        public static void WriteBinaryObstructions(List<Obstruction> obstructions, FileStream stream)
        {
            // create writer
            using (BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8))
            {
                // write count
                writer.Write(obstructions.Count);

                // write data
                foreach (Obstruction o in obstructions)
                {
                    // The field order must match LoadBinaryObstructions exactly.
                    writer.Write(o.Name);
                    writer.Write(o.Position.LatitudeInDegrees);
                    writer.Write(o.Position.LongitudeInDegrees);
                    writer.Write((int)(byte)o.Type);
                    writer.Write(o.Count);
                    writer.Write((int)(byte)o.Lit);
                    writer.Write(o.Altitude);
                    writer.Write((int)o.Height);
                    // IndexOf finds the first equal item, so each record costs a scan and n
                    // records cost O(n²); -1 means none.
                    int connectedToIndex = o.ConnectedTo != null ? obstructions.IndexOf(o.ConnectedTo) : -1;
                    writer.Write(connectedToIndex);
                }
            }
        }

        /// <summary>
        /// Saves Obstructions to a CSV text file.
        /// </summary>
        /// <param name="writer">A StreamWriter of the target file to save to.</param>
        /// <param name="obstructionsEnum">An enumerable of Obstructions to save.</param>
        /// <remarks>
        /// This will fail to save all obstructions within reach if and only if the obstructions have altitudes below -200. This is currently deemed extremely improbable and warrants no further code complexity.
        /// </remarks>
        public static void SaveObstructions(StreamWriter writer, IEnumerable<Obstruction> obstructionsEnum)
        {
            // enumerate
            List<Obstruction> obstructions = new List<Obstruction>(obstructionsEnum);

            // Column 1 is the row index, used as the id that ConnectedTo columns refer to.
            List<string[]> lines = new List<string[]>();
            for (int i = 0; i < obstructions.Count; ++i)
            {
                Obstruction o = obstructions[i];

                // flag failure if and only if altitudes below -200
                if (o.Altitude < -200)
                    throw new NotSupportedException();

                // A null ConnectedTo leaves the last column empty, which the loader reads as no
                // connection.
                lines.Add(new string[]{
                    o.Name,
                    i.ToString(CultureInfo.InvariantCulture),
                    ((byte)o.Type).ToString(CultureInfo.InvariantCulture),
                    o.Count.ToString(CultureInfo.InvariantCulture),
                    o.Position.ToPlainString(),
                    o.Altitude.ToString(CultureInfo.InvariantCulture),
                    o.Height.ToString(CultureInfo.InvariantCulture),
                    FormatLit(o.Lit),
                    o.ConnectedTo != null ? obstructions.IndexOf(o.ConnectedTo).ToString(CultureInfo.InvariantCulture) : null
                });
            }

            var fileContent = Csv.CreateCsv(lines);
            writer.Write(fileContent);
        }

        /// <summary>
        /// Loads a CSV file and converts it to a list of Obstruction entities.
        /// </summary>
        /// <param name="stream">Stream of the CSV text source file.</param>
        /// <returns>Returns a package of Obstruction entities.</returns>
        public static EntityPackage<Obstruction> LoadObstructions(Stream stream)
        {
            // Connections are collected by id while parsing and resolved only after the whole file
            // is read, so a line may refer to one further on.
            List<Obstruction> result = new List<Obstruction>();
            Dictionary<string, Obstruction> obstructionsLookup = new Dictionary<string, Obstruction>();
            Dictionary<Obstruction, string> connectedToLookup = new Dictionary<Obstruction, string>();

            string csv;
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                csv = reader.ReadToEnd();
            // Every line, including a blank one, must have at least nine columns, or indexing
            // throws and the load fails.
            Csv.ParseCsvEx(csv, ConvertLineToObstruction, new object[] { result, obstructionsLookup, connectedToLookup });

            foreach (KeyValuePair<Obstruction, string> entry in connectedToLookup)
            {
                Obstruction connectedTo;
                // An id that is not found is ignored, and the obstruction is left with no
                // connection.
                if (obstructionsLookup.TryGetValue(entry.Value, out connectedTo))
                    entry.Key.ConnectedTo = connectedTo;
            }

            return new EntityPackage<Obstruction>(result);
        }

        static void ConvertLineToObstruction(List<string> columns, object[] state)
        {
            List<Obstruction> result = (List<Obstruction>)state[0];
            Dictionary<string, Obstruction> obstructionsLookup = (Dictionary<string, Obstruction>)state[1];
            Dictionary<Obstruction, string> connectedToLookup = (Dictionary<Obstruction, string>)state[2];

            try
            {
                string name = columns[0];
                string id = columns[1];
                // The value is parsed as an int, then narrowed to a byte, so 300 becomes 44.
                ObstructionType type = (ObstructionType)(byte)int.Parse(columns[2]);
                int numberOfObjects = int.Parse(columns[3]);
                string point = columns[4];
                int altitude = int.Parse(columns[5]);
                int height = int.Parse(columns[6]);
                // -1 means the largest height, as in the binary loader; other values above 65535
                // wrap when cast to ushort.
                if (height == -1) height = ushort.MaxValue;
                ObstructionLit lit = ConvertLit(columns[7]);
                string connectedTo = columns[8];

                Obstruction o = new Obstruction(name, EarthPosition.Parse(point), type, numberOfObjects, lit, altitude, (ushort)height);
                result.Add(o);
                // A later line with the same id replaces the earlier one in the lookup.
                obstructionsLookup[id] = o;
                if (connectedTo.Length != 0)
                    connectedToLookup[o] = connectedTo;
            }
            catch (Exception ex)
            {
                // The original exception is kept as the inner exception; the message names the
                // first column.
                throw new Exception("Error reading obstruction \"" + columns[0] + "\": " + ex.Message, ex);
            }
        }

        /// <summary>
        /// FormatLit and ConvertLit must stay exact inverses: Y, N and ?.
        /// </summary>
        private static string FormatLit(ObstructionLit lit)
        {
            switch (lit)
            {
                case ObstructionLit.Yes: return "Y";
                case ObstructionLit.No: return "N";
                case ObstructionLit.Unknown: return "?";
                default: throw new NotSupportedException();
            }
        }

        private static ObstructionLit ConvertLit(string lit)
        {
            switch (lit)
            {
                case "Y": return ObstructionLit.Yes;
                case "N": return ObstructionLit.No;
                case "?": return ObstructionLit.Unknown;
                default: throw new NotSupportedException();
            }
        }
    }
}
