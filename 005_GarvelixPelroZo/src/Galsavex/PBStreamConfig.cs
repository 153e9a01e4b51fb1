/*
 * Holds the GPS and ADAHRS output rates and converts them to and from protocol buffer bytes, with
 * both rates stored as 32-bit fixed floats. It has the same entry points as PBDataFlightPlan,
 * feeding three read loops that differ only in where they stop: at the end of the stream, at a
 * varint length prefix, or at a given length. Floats pass through a BinaryReader or BinaryWriter
 * on the same stream, interleaved with single-byte key reads and writes. Serialize always writes
 * both fields, so a message is 10 bytes: two key bytes plus two 4-byte floats.
 */
using System;
using System.IO;
using SilentOrbit.ProtocolBuffers;

namespace Galsavex
{
	/// <summary>
	/// Used to configure the output stream rates.
	/// </summary>
	[Serializable]
	public class PBStreamConfig
	{
		/// <summary>
		/// GPS output rate in Hz
		/// </summary>
		public float GpsFreqHz { get; set; }

		/// <summary>
		/// ADAHRS output rate in Hz
		/// </summary>
		public float AdahrsFreqHz { get; set; }

		public static PBStreamConfig Deserialize(Stream stream)
		{
			PBStreamConfig instance = new PBStreamConfig();
			PBStreamConfig.Deserialize(stream, instance);
			return instance;
		}

		public static PBStreamConfig DeserializeLengthDelimited(Stream stream)
		{
			PBStreamConfig instance = new PBStreamConfig();
			PBStreamConfig.DeserializeLengthDelimited(stream, instance);
			return instance;
		}

		public static PBStreamConfig DeserializeLength(Stream stream, int length)
		{
			PBStreamConfig instance = new PBStreamConfig();
			PBStreamConfig.DeserializeLength(stream, length, instance);
			return instance;
		}

		public static PBStreamConfig Deserialize(byte[] buffer)
		{
			PBStreamConfig instance = new PBStreamConfig();
			using (var ms = new MemoryStream(buffer))
				PBStreamConfig.Deserialize(ms, instance);
			return instance;
		}

		public static PBStreamConfig Deserialize(byte[] buffer, PBStreamConfig instance)
		{
			using (var ms = new MemoryStream(buffer))
				PBStreamConfig.Deserialize(ms, instance);
			return instance;
		}

		public static PBStreamConfig Deserialize(Stream stream, PBStreamConfig instance)
		{
			// BinaryReader reads floats little-endian, which is the byte order of a protocol
			// buffer fixed32 value.
			var reader = new BinaryReader(stream);
			while (true)
			{
				int keyByte = stream.ReadByte();
				if (keyByte == -1)
					break;
				switch (keyByte)
				{
					// Key 13 is field 1 and key 21 is field 2, both with wire type 5, a four-byte
					// fixed value that follows right after the key.
					case 13:
						instance.GpsFreqHz = reader.ReadSingle();
						continue;
					case 21:
						instance.AdahrsFreqHz = reader.ReadSingle();
						continue;
					default:
						// Any other key is decoded and its value skipped, including varint or
						// length-delimited forms of fields 1 and 2.
						Key key = ProtocolParser.ReadKey((byte) keyByte, stream);
						if (key.Field == 0U)
							throw new ProtocolBufferException("Invalid field id: 0, something went wrong in the stream");
						ProtocolParser.SkipKey(stream, key);
						continue;
				}
			}
			return instance;
		}

		public static PBStreamConfig DeserializeLengthDelimited(Stream stream, PBStreamConfig instance)
		{
			var reader = new BinaryReader(stream);
			// Reading stops exactly at the end of the prefixed length. Overshooting it throws a
			// ProtocolBufferException, and running out of stream first throws
			// EndOfStreamException.
			long length = (long)ProtocolParser.ReadUInt32(stream);
			long position = stream.Position + length;
			while (true)
			{
				if (stream.Position >= position)
				{
					if (stream.Position == position)
						break;
					throw new ProtocolBufferException("Read past max limit");
				}
				int keyByte = stream.ReadByte();
				if (keyByte == -1)
					throw new EndOfStreamException();
				switch (keyByte)
				{
					case 13:
						instance.GpsFreqHz = reader.ReadSingle();
						continue;
					case 21:
						instance.AdahrsFreqHz = reader.ReadSingle();
						continue;
					default:
						Key key = ProtocolParser.ReadKey((byte) keyByte, stream);
						if (key.Field == 0U)
							throw new ProtocolBufferException("Invalid field id: 0, something went wrong in the stream");
						ProtocolParser.SkipKey(stream, key);
						continue;
				}
			}
			return instance;
		}

		public static PBStreamConfig DeserializeLength(Stream stream, int length, PBStreamConfig instance)
		{
			var reader = new BinaryReader(stream);
			// This is the same loop as DeserializeLengthDelimited, with the size passed in instead
			// of read from the stream.
			long position = stream.Position + (long)length;
			while (true)
			{
				if (stream.Position >= position)
				{
					if (stream.Position == position)
						break;
					throw new ProtocolBufferException("Read past max limit");
				}
				int keyByte = stream.ReadByte();
				if (keyByte == -1)
					throw new EndOfStreamException();
				switch (keyByte)
				{
					case 13:
						instance.GpsFreqHz = reader.ReadSingle();
						continue;
					case 21:
						instance.AdahrsFreqHz = reader.ReadSingle();
						continue;
					default:
						Key key = ProtocolParser.ReadKey((byte) keyByte, stream);
						if (key.Field == 0U)
							throw new ProtocolBufferException("Invalid field id: 0, something went wrong in the stream");
						ProtocolParser.SkipKey(stream, key);
						continue;
				}
			}
			return instance;
		}

		public static void Serialize(Stream stream, PBStreamConfig instance)
		{
			var writer = new BinaryWriter(stream);
			var memoryStream = ProtocolParser.Stack.Pop();
			// Both fields are written even when they are 0, so decoding gives back the stored
			// values rather than defaults.
			stream.WriteByte(13);
			// BinaryWriter writes the float as 4 little-endian bytes; for example, 10.0f becomes
			// 00 00 20 41 after the key byte 0D.
			writer.Write(instance.GpsFreqHz);
			stream.WriteByte(21);
			writer.Write(instance.AdahrsFreqHz);
			ProtocolParser.Stack.Push(memoryStream);
		}

		public static byte[] SerializeToBytes(PBStreamConfig instance)
		{
			using (var ms = new MemoryStream())
			{
				PBStreamConfig.Serialize(ms, instance);
				return ms.ToArray();
			}
		}

		public static void SerializeLengthDelimited(Stream stream, PBStreamConfig instance)
		{
			byte[] byteArray = PBStreamConfig.SerializeToBytes(instance);
			// For the fixed 10-byte body the prefix is the single byte 0A, giving 11 bytes in
			// total.
			ProtocolParser.WriteUInt32(stream, (uint)byteArray.Length);
			stream.Write(byteArray, 0, byteArray.Length);
		}
	}
}
