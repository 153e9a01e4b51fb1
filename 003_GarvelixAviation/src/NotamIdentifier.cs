/*
 * Identifies a NOTAM by its office plus a series letter, year and number packed into one unsigned
 * integer. It converts to and from a fixed binary record and a comma-separated string. Equality
 * compares the office by reference and the packed value; the default value, which has no office,
 * is Empty.
 */
using System;
using System.Globalization;
using System.IO;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    public struct NotamIdentifier
    {
        IcaoEntity nof;
        uint data;

        public NotamIdentifier(IcaoEntity nof, char series, short year, short number)
        {
            this.nof = nof;
            // Series fills bits 24 to 31, year bits 16 to 23 and number the low 16 bits; series
            // 'A', year 24 and number 123 pack to 0x4118007B.
            this.data = (uint)series << 24 | (uint)(year << 16) | (ushort)number;
        }

        public bool IsEmpty { get { return this.nof == null; } }
        public IcaoEntity NotamOffice { get { return nof; } }
        public char Series { get { return (char)((data >> 24) & 0xFF); } }
        public short Year { get { return (short)((data >> 16) & 0xFF); } }
        public short Number { get { return (short)(data & 0xFFFF); } }

        public override int GetHashCode()
        {
            int retval = (int)data;
            if (nof != null) retval ^= nof.Identifier.GetHashCode();
            return retval;
        }

        public override bool Equals(object obj)
        {
            if (obj is NotamIdentifier) return (NotamIdentifier) obj == this;
            else return base.Equals(obj);
        }

        public static bool operator ==(NotamIdentifier left, NotamIdentifier right)
        {
            // Offices compare by reference, so two entities with the same identifier are equal
            // only if they are the same instance.
            return (object)left.nof == (object)right.nof && left.data == right.data;
        }

        public static bool operator !=(NotamIdentifier left, NotamIdentifier right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Reads 3 office bytes, one character, then year and number as Int16, in the order
        /// Serialize writes them; year comes before number here but after it in the string forms.
        /// </summary>
        public static NotamIdentifier Deserialize(BinaryReader reader)
        {
            IcaoEntity nof = IcaoEntity.FromBytes(reader.ReadBytes(3), 0);
            char series = reader.ReadChar();
            short year = reader.ReadInt16();
            short number = reader.ReadInt16();

            return new NotamIdentifier(nof, series, year, number);
        }

        public void Serialize(BinaryWriter writer)
        {
            writer.Write(NotamOffice.ToBytes());
            writer.Write(Series);
            writer.Write(Year);
            writer.Write(Number);
        }

        /// <summary>
        /// Parses the form office-series,number,year, such as the office followed by -A,123,24. The
        /// series must be exactly one character before the first comma, and every malformed input
        /// throws InvalidOperationException.
        /// </summary>
        public static NotamIdentifier FromSerializedString(string reference)
        {
            if (reference == null) throw new InvalidOperationException();

            int index = reference.IndexOf('-');
            if (index == -1) throw new InvalidOperationException();

            string nof = reference.Substring(0, index);
            if (!IcaoEntity.IsValidIdentifier(nof)) throw new InvalidOperationException();

            reference = reference.Substring(index + 1);
            index = reference.IndexOf(',');
            if (index != 1) throw new InvalidOperationException();

            char series = reference[0];
            reference = reference.Substring(index + 1);

            index = reference.IndexOf(',');
            if (index == -1) throw new InvalidOperationException();
            short number;
            if (!short.TryParse(reference.Substring(0, index), NumberStyles.Integer, CultureInfo.InvariantCulture, out number)) throw new InvalidOperationException();

            reference = reference.Substring(index + 1);
            short year;
            if (!short.TryParse(reference, NumberStyles.Integer, CultureInfo.InvariantCulture, out year)) throw new InvalidOperationException();

            return new NotamIdentifier(IcaoEntity.GetIcaoEntity(nof), series, year, number);
        }

        public string ToSerializedString()
        {
            return NotamOffice.Identifier + "-" + Series + "," + Number + "," + Year;
        }

        public override string ToString()
        {
            if (IsEmpty) return base.ToString();
            // Uses '/' after the office where ToSerializedString uses '-', so FromSerializedString
            // does not accept this text.
            return NotamOffice.Identifier + "/" + Series + "," + Number + "," + Year;
        }

        public static readonly NotamIdentifier Empty = new NotamIdentifier();
    }
}
