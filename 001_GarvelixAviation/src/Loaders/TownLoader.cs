using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Garvelix.Mapping;

namespace Garvelix.Aviation.Loaders
{
    /// <summary>
    /// Loader loading Town information from a file.
    /// </summary>
    public static class TownLoader
    {
        /// <summary>
        /// Writes the version 2 layout: a zero marker, version 2 and the count, then all names
        /// joined into one string, then a name length and importance byte per town, then float
        /// latitude and longitude pairs.
        /// </summary>
        public static void WriteTowns2(Stream stream, IList<Town> towns)
        {
            using (var writer = new BinaryWriter(stream, Encoding.UTF8))
            {
                // The leading zero tells LoadTowns this is not a version 1 file, whose first int
                // is the town count.
                writer.Write(0);
                writer.Write(2);
                writer.Write(towns.Count);
                var sb = new StringBuilder();
                for (int i = 0; i < towns.Count; i++)
                {
                    // An empty name is rejected; a zero length would be written, which read back
                    // gives an empty substring.
                    if (towns[i].Name.Length == 0)
                        throw new InvalidOperationException();
                    sb.Append(towns[i].Name);
                }
                writer.Write(sb.ToString());
                for (int i = 0; i < towns.Count; i++)
                {
                    // Name lengths are stored as one byte, so a name longer than 255 characters
                    // wraps and shifts every later name on reading.
                    writer.Write((byte)towns[i].Name.Length);
                    writer.Write((byte)towns[i].Importance);
                }
                for (int i = 0; i < towns.Count; i++)
                {
                    writer.Write((float)towns[i].Position.LatitudeInDegrees);
                    writer.Write((float)towns[i].Position.LongitudeInDegrees);
                }
            }
        }

        /// <summary>
        /// Reads back what WriteTowns2 writes. Names are cut from the joined string in order, so
        /// with lengths 3 and 5 the second name starts at index 3.
        /// </summary>
        private static EntityPackage<Town> LoadTowns2(BinaryReader reader, int count)
        {
            var towns = new Town[count];
            var name = reader.ReadString();
            // Two bytes per town: name length, then importance.
            var map = reader.ReadBytes(count * 2);
            var points = SkgLoader.ReadFloatPoints(reader.BaseStream, count);
            var start = 0;
            for (int i = 0; i < count; i++)
            {
                towns[i] = new Town(name.Substring(start, map[i * 2]), points[i], (TownImportance)map[i * 2 + 1]);
                start += map[i * 2];
            }
            return new EntityPackage<Town>(towns);
        }

        /// <summary>
        /// Loads the towns.
        /// </summary>
        /// <param name="stream">Stream containing the towns.</param>
        /// <returns>Loaded list of towns.</returns>
        public static EntityPackage<Town> LoadTowns(Stream stream)
        {
            var reader = new BinaryReader(stream, Encoding.UTF8);

            // In version 1 this int is the count; in later files it is zero and the version and
            // count follow.
            int count = reader.ReadInt32();

            int version = 1;
            // A zero count at the end of the stream is a genuinely empty version 1 file, not a
            // header. A stream that cannot seek is taken to carry a header.
            if (count == 0 && (!stream.CanSeek || stream.Position < stream.Length))
            {
                version = reader.ReadInt32();
                count = reader.ReadInt32();
            }

            if (count == 0)
                return new EntityPackage<Town>(new Town[0]);

            if (version == 1)
                return LoadTowns1(reader, count);
            else if (version == 2)
                return LoadTowns2(reader, count);

            // An unknown version yields an empty package rather than an error.
            return new EntityPackage<Town>(new Town[0]);
        }

        /// <summary>
        /// Version 1 layout: length-prefixed names, one int importance per town, then points read
        /// by SkgLoader.ReadPoints.
        /// </summary>
        private static EntityPackage<Town> LoadTowns1(BinaryReader reader, int townCount)
        {
            string[] names = new string[townCount];
            for (int i = 0; i < townCount; i++)
                names[i] = reader.ReadString();

            byte[] data = reader.ReadBytes(townCount * 4);
            int[] importances = new int[townCount];
            Buffer.BlockCopy(data, 0, importances, 0, data.Length);

            EarthPosition[] points = SkgLoader.ReadPoints(reader.BaseStream, townCount);

            Town[] towns = new Town[townCount];

            for (int i = 0; i < townCount; i++)
                towns[i] = new Town(names[i], points[i], (TownImportance)(byte)importances[i]);

            return new EntityPackage<Town>(towns);
        }
    }
}
