// A small replacement for SilentOrbit.ProtocolBuffers, the runtime that the SilentOrbit code generator emits
// beside generated classes: the protocol buffers wire format (varints, keys, length-delimited bytes) as
// plain code, with the members the Galsavex messages call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SilentOrbit.ProtocolBuffers
{
	public enum Wire
	{
		Varint = 0,
		Fixed64 = 1,
		LengthDelimited = 2,
		Fixed32 = 5
	}

	public class Key
	{
		public uint Field { get; set; }

		public Wire WireType { get; set; }

		public Key(uint field, Wire wireType)
		{
			this.Field = field;
			this.WireType = wireType;
		}
	}

	public class ProtocolBufferException : Exception
	{
		public ProtocolBufferException(string message)
			: base(message)
		{
		}
	}

	/// <summary>
	/// A pool of scratch streams for writing nested messages. A stream that is popped is
	/// returned with Push; callers clear it with SetLength(0).
	/// </summary>
	public class MemoryStreamStack
	{
		readonly Stack<MemoryStream> streams = new Stack<MemoryStream>();

		public MemoryStream Pop()
		{
			lock (streams)
				return streams.Count > 0 ? streams.Pop() : new MemoryStream();
		}

		public void Push(MemoryStream stream)
		{
			lock (streams)
				streams.Push(stream);
		}
	}

	public static class ProtocolParser
	{
		public static MemoryStreamStack Stack = new MemoryStreamStack();

		/// <summary>
		/// The key is a varint of (field &lt;&lt; 3 | wire type) whose first byte has already
		/// been read.
		/// </summary>
		public static Key ReadKey(byte firstByte, Stream stream)
		{
			if (firstByte < 128)
				return new Key((uint)(firstByte >> 3), (Wire)(firstByte & 0x07));
			uint fullKey = (ReadUInt32(stream) << 7) | (uint)(firstByte & 0x7F);
			return new Key(fullKey >> 3, (Wire)(fullKey & 0x07));
		}

		/// <summary>
		/// Reads past the value of a field that is not known, by its wire type.
		/// </summary>
		public static void SkipKey(Stream stream, Key key)
		{
			switch (key.WireType)
			{
				case Wire.Fixed32:
					SkipBytes(stream, 4);
					return;
				case Wire.Fixed64:
					SkipBytes(stream, 8);
					return;
				case Wire.LengthDelimited:
					SkipBytes(stream, ReadUInt32(stream));
					return;
				case Wire.Varint:
					ReadUInt64(stream);
					return;
				default:
					throw new NotImplementedException("Unknown wire type: " + key.WireType);
			}
		}

		static void SkipBytes(Stream stream, long count)
		{
			for (long i = 0; i < count; i++)
				if (stream.ReadByte() < 0)
					throw new IOException("Stream ended too early");
		}

		static byte[] ReadBytes(Stream stream)
		{
			int length = (int)ReadUInt32(stream);
			byte[] buffer = new byte[length];
			int read = 0;
			while (read < length)
			{
				int r = stream.Read(buffer, read, length - read);
				if (r == 0)
					throw new ProtocolBufferException("Expected " + (length - read) + " got " + read);
				read += r;
			}
			return buffer;
		}

		public static string ReadString(Stream stream)
		{
			return Encoding.UTF8.GetString(ReadBytes(stream));
		}

		public static bool ReadBool(Stream stream)
		{
			switch (ReadUInt32(stream))
			{
				case 0:
					return false;
				case 1:
					return true;
				default:
					throw new ProtocolBufferException("Invalid boolean value");
			}
		}

		/// <summary>
		/// A varint of at most 5 bytes; more than 32 bits is an error.
		/// </summary>
		public static uint ReadUInt32(Stream stream)
		{
			ulong value = ReadUInt64(stream);
			if (value > uint.MaxValue)
				throw new ProtocolBufferException("Got larger VarInt than 32bit unsigned");
			return (uint)value;
		}

		/// <summary>
		/// Seven bits a byte, least significant first; the top bit says another byte follows.
		/// </summary>
		public static ulong ReadUInt64(Stream stream)
		{
			ulong value = 0;
			for (int shift = 0; shift < 70; shift += 7)
			{
				int b = stream.ReadByte();
				if (b < 0)
					throw new IOException("Stream ended too early");
				if (shift == 63 && b > 1)
					throw new ProtocolBufferException("Got larger VarInt than 64bit unsigned");
				value |= (ulong)(b & 0x7F) << shift;
				if ((b & 0x80) == 0)
					return value;
			}
			throw new ProtocolBufferException("Got larger VarInt than 64bit unsigned");
		}

		public static void WriteBool(Stream stream, bool value)
		{
			stream.WriteByte(value ? (byte)1 : (byte)0);
		}

		public static void WriteBytes(Stream stream, byte[] value)
		{
			WriteUInt32(stream, (uint)value.Length);
			stream.Write(value, 0, value.Length);
		}

		public static void WriteUInt32(Stream stream, uint value)
		{
			WriteUInt64(stream, value);
		}

		public static void WriteUInt64(Stream stream, ulong value)
		{
			while (value > 0x7F)
			{
				stream.WriteByte((byte)((value & 0x7F) | 0x80));
				value >>= 7;
			}
			stream.WriteByte((byte)value);
		}
	}
}
