using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using Garvelix.Mapping;

namespace Garvelix.Aviation.Loaders
{
    /// <summary>
    /// Loader for Instrument Reporting Points.
    /// </summary>
    public static class InstrumentReportingPointLoader
    {
        /// <summary>
        /// Binary file format version identifier (L7).
        /// </summary>
        const int BINARYKEY = -381474514;

        /// <summary>
        /// Saves Instrument Reporting Points to a CSV text file.
        /// </summary>
        /// <param name="writer">A StreamWriter of the target file to save to.</param>
        /// <param name="reportingPoints">A list of Instrument Reporting Points to save.</param>
        public static void SaveReportingPoints(StreamWriter writer, IEnumerable<InstrumentReportingPoint> reportingPoints)
        {
            // Each point becomes a line of two columns: name, then position.
            var lines = new List<string[]>();
            foreach (InstrumentReportingPoint reportingPoint in reportingPoints)
                lines.Add(new string[] { reportingPoint.Name, reportingPoint.Position.ToPlainString() });
            var fileContent = Csv.CreateCsv(lines);
            writer.Write(fileContent);
        }

        /// <summary>
        /// Loads Instrument Reporting Points from the source stream of the legacy CSV file format.
        /// </summary>
        /// <param name="stream">The Stream to load from.</param>
        /// <returns>A list of Instrument Reporting Points.</returns>
        public static EntityPackage<InstrumentReportingPoint> LoadInstrumentReportingPoints(Stream stream)
        {
            List<InstrumentReportingPoint> result = new List<InstrumentReportingPoint>();
            // Each line holds a five-character name, one separator character, then the coordinates
            // from column 6 on.
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
            {
                while (reader.Peek() != -1)
                {
                    string line = reader.ReadLine();
                    // Blank lines are skipped, but a line shorter than six characters throws.
                    if (line.Length == 0) continue;
                    try
                    {
                        string name = line.Substring(0, 5);
                        string coordinates = line.Substring(6);
                        EarthPosition position = EarthPosition.Parse(coordinates);
                        result.Add(new InstrumentReportingPoint(name, position));
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Error reading reporting point \"" + line + "\": " + ex.Message, ex);
                    }
                }
            }
            return new EntityPackage<InstrumentReportingPoint>(result);
        }

        /// <summary>
        /// Loads an L7 binary file containing Instrument Reporting Points.
        /// </summary>
        /// <param name="stream">Stream of the source file.</param>
        /// <returns>A package of Instrument Reporting Points.</returns>
        public static EntityPackage<InstrumentReportingPoint> LoadIrpsFromBinary(Stream stream)
        {
            // The header is the key, then the count, then count*2 doubles, then count
            // length-prefixed names.
            var reader = new BinaryReader(stream, Encoding.UTF8);

            // read and verify header
            int headerKey = reader.ReadInt32();
            // Any other key means a different format, so the file is rejected before reading
            // further.
            if (headerKey != BINARYKEY)
                throw new NotSupportedException();

            // read number of reporting points
            int count = reader.ReadInt32();

            // read position data
            double[] dArray = new double[count * 2];
            // Copies the raw bytes in the machine's byte order, so the file must be read on a
            // machine with the same byte order it was written on.
            byte[] bArray = reader.ReadBytes(dArray.Length * sizeof(double));
            Buffer.BlockCopy(bArray, 0, dArray, 0, bArray.Length);

            // read data and create the entity
            InstrumentReportingPoint[] irps = new InstrumentReportingPoint[count];
            for (int i = 0; i < count; ++i)
            {
                // Each pair is passed as (dArray[2i], dArray[2i+1]), while the writer stores
                // longitude at 2i and latitude at 2i+1.
                irps[i] = new InstrumentReportingPoint(reader.ReadString(), new EarthPosition(dArray[i * 2], dArray[i * 2 + 1]));
            }

            // return result
            return new EntityPackage<InstrumentReportingPoint>(irps);
        }

        /// <summary>
        /// Saves an L7 binary file containing Instrument Reporting Points.
        /// </summary>
        /// <param name="stream">Stream to save to.</param>
        /// <param name="reportingPoints">Instrument Reporting Points to save.</param>
        public static void SaveIrpsToBinary(Stream stream, IEnumerable<InstrumentReportingPoint> reportingPoints)
        {
            BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8);

            // header key
            writer.Write(BINARYKEY);

            // write reporting point count
            int count = SerializationUtilities.GetEnumCount(reportingPoints);
            // reportingPoints is enumerated three times (count, positions, names), so it must give
            // the same items in the same order each time.
            writer.Write(count);

            // position data
            double[] dArray = new double[count * 2];
            int i = 0;
            foreach (InstrumentReportingPoint irp in reportingPoints)
            {
                // Every position is written before any name, so all names are stored after the
                // whole block of doubles.
                dArray[i * 2] = irp.Position.LongitudeInDegrees;
                dArray[i * 2 + 1] = irp.Position.LatitudeInDegrees;
                ++i;
            }
            byte[] bArray = new byte[dArray.Length * sizeof(double)];
            Buffer.BlockCopy(dArray, 0, bArray, 0, bArray.Length);
            writer.Write(bArray);

            // irp data
            foreach (InstrumentReportingPoint irp in reportingPoints)
            {
                writer.Write(irp.Name);
            }
        }
    }
}
