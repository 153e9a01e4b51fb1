/*
 * Holds a briefing's weather data in four public lists: entities without a METAR, entities without
 * a TAF, parsed METARs and parsed TAFs. It also converts that data to and from a compact binary
 * form. SerializeToBytes writes a magic number, a length field, then four count-prefixed sections,
 * and Deserialize reads them back in that same order. Callers fill the lists directly before
 * serializing, or read them after deserializing.
 */
using Garvelix.Aviation;
using Garvelix.Aviation.Weather;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Garvelix.PelroZo.Briefing
{
    public class TafMetarPackage
    {
        private List<IcaoEntity> nullMetar;
        private List<IcaoEntity> nullTaf;
        private List<Taf> taf;
        private List<Metar> metar;

        public TafMetarPackage()
        {
            nullMetar = new List<IcaoEntity>();
            nullTaf = new List<IcaoEntity>();
            taf = new List<Taf>();
            metar = new List<Metar>();
        }

        public static TafMetarPackage Deserialize(Stream stream)
        {
            BinaryReader reader = new BinaryReader(stream, Encoding.UTF8);
            // The first four bytes must match the magic number that SerializeToBytes writes,
            // otherwise the data is rejected.
            if (reader.ReadInt32() != 0x0D7F203D)
                throw new FormatException();

            int packageSize = reader.ReadInt32();
            // The length field counts only the bytes after the 8-byte header, so the stream must
            // still hold at least that many; reading Length requires a seekable stream.
            if (stream.Length < stream.Position + packageSize)
                throw new FormatException();

            TafMetarPackage package = new TafMetarPackage();

            ushort objCount = reader.ReadUInt16();
            // Each entity section is read as one block, three bytes per entity, and sliced at
            // offset i * 3.
            byte[] data = reader.ReadBytes(objCount * 3);
            package.NullMetar.Capacity = objCount;
            for (int i = 0; i < objCount; ++i)
                package.NullMetar.Add(IcaoEntity.FromBytes(data, i * 3));

            objCount = reader.ReadUInt16();
            data = reader.ReadBytes(objCount * 3);
            package.NullTaf.Capacity = objCount;
            for (int i = 0; i < objCount; ++i)
                package.NullTaf.Add(IcaoEntity.FromBytes(data, i * 3));

            objCount = reader.ReadUInt16();
            package.Metar.Capacity = objCount;
            for (int i = 0; i < objCount; ++i)
            {
                // Each report is a length-prefixed string, and any that Parse turns into null is
                // skipped, so the list can end up shorter than its stored count.
                Metar met = Garvelix.Aviation.Weather.Metar.Parse(reader.ReadString());
                if (met != null)
                    package.Metar.Add(met);
            }

            objCount = reader.ReadUInt16();
            package.Taf.Capacity = objCount;
            for (int i = 0; i < objCount; ++i)
            {
                Taf met = Garvelix.Aviation.Weather.Taf.Parse(reader.ReadString());
                if (met != null)
                    package.Taf.Add(met);
            }

            return package;
        }

        public void Serialize(Stream stream)
        {
            byte[] data = SerializeToBytes();
            stream.Write(data, 0, data.Length);
        }

        public byte[] SerializeToBytes()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8);

                // Magic header.
                writer.Write(0x0D7F203D);

                // Placeholder for the package size.
                writer.Write(0);

                // Number of no METARs and their data.
                writer.Write((ushort)this.NullMetar.Count);
                for (int i = 0; i < this.NullMetar.Count; ++i)
                {
                    writer.Write(this.NullMetar[i].ToBytes());
                }

                // Number of no TAFs and their data.
                writer.Write((ushort)this.NullTaf.Count);
                for (int i = 0; i < this.NullTaf.Count; ++i)
                {
                    writer.Write(this.NullTaf[i].ToBytes());
                }

                // Number of METARs and their serialized data.
                writer.Write((ushort)this.Metar.Count);
                for (int i = 0; i < this.Metar.Count; ++i)
                {
                    // A METAR is stored as its observation time, a CRLF, then its raw bulletin
                    // text.
                    string serialized = this.Metar[i].Observed.ToString(@"yyyy/MM/dd HH:mm", CultureInfo.InvariantCulture) + "\r\n" + this.Metar[i].RawBulletin;
                    writer.Write(serialized);
                }

                // Number of TAFs and their serialized data.
                writer.Write((ushort)this.Taf.Count);
                for (int i = 0; i < this.Taf.Count; ++i)
                {
                    string serialized = this.Taf[i].Forecast.ToString(@"yyyy/MM/dd HH:mm", CultureInfo.InvariantCulture) + "\r\n" + this.Taf[i].ToString();
                    writer.Write(serialized);
                }

                // We're done here. Calculate the package size and store it at the pre-defined location.
                int packageSize = (int)stream.Length;
                // Offset 4 is the placeholder written right after the magic number.
                stream.Seek(4, SeekOrigin.Begin);
                writer.Write(packageSize - 8);

                return stream.ToArray();
            }
        }

        public List<IcaoEntity> NullMetar { get { return this.nullMetar; } }
        public List<IcaoEntity> NullTaf { get { return this.nullTaf; } }
        public List<Taf> Taf { get { return this.taf; } }
        public List<Metar> Metar { get { return this.metar; } }
    }
}
