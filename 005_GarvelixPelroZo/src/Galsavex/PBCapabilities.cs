/*
 * Reads and writes a message of six boolean flags in protocol buffers wire format, using the
 * SilentOrbit ProtocolParser helpers for varints and keys. The convenience overloads create or
 * wrap a stream and hand off to one of two readers. Deserialize(Stream, instance) reads until the
 * end of the stream. DeserializeLength stops at a byte limit, and DeserializeLengthDelimited first
 * reads that limit as a varint prefix. Serialize writes every flag under a one-byte key, and
 * SerializeLengthDelimited buffers that output to learn its length before writing the prefix.
 */
using System;
using System.IO;

namespace Galsavex
{
	[System.Serializable]
	public class PBCapabilities
	{
        /// <summary>
        /// Field 1 uses key byte 8, which is (1 &lt;&lt; 3) | 0: field number 1 with the varint
        /// wire type. The keys of the other flags follow as 16, 24, 32, 40 and 48 for fields 2 to
        /// 6.
        /// </summary>
        public bool Status { get; set; }

        public bool Gps { get; set; }

        public bool Ahrs { get; set; }

        public bool Adahrs { get; set; }

        public bool FplSend { get; set; }

        public bool FplReceive { get; set; }

        public static PBCapabilities Deserialize(Stream stream)
		{
			PBCapabilities instance = new PBCapabilities();
			Deserialize(stream, instance);
			return instance;
		}

		public static PBCapabilities DeserializeLengthDelimited(Stream stream)
		{
			PBCapabilities instance = new PBCapabilities();
			DeserializeLengthDelimited(stream, instance);
			return instance;
		}

		public static PBCapabilities DeserializeLength(Stream stream, int length)
		{
			PBCapabilities instance = new PBCapabilities();
			DeserializeLength(stream, length, instance);
			return instance;
		}

		public static PBCapabilities Deserialize(byte[] buffer)
		{
			PBCapabilities instance = new PBCapabilities();
			using(MemoryStream ms = new MemoryStream(buffer))
				Deserialize(ms, instance);
			return instance;
		}

		/// <summary>
		/// Fills the given instance rather than a new one, so flags absent from the buffer keep
		/// their earlier values.
		/// </summary>
		public static PBCapabilities Deserialize(byte[] buffer, PBCapabilities instance)
		{
			using(var ms = new MemoryStream(buffer))
				return Deserialize(ms, instance);
		}

		public static PBCapabilities Deserialize(Stream stream, PBCapabilities instance)
		{
			// Reads until ReadByte returns -1, so the message must take up the rest of the stream;
			// an end of stream between fields is the normal end, not an error.
			while(true)
			{
				int keyByte = stream.ReadByte();
				if (keyByte == -1)
					break;
				
				// Known keys are matched on the raw first byte, which works because every key here
				// is below 128 and so fits in a single varint byte.
				switch (keyByte)
				{
					case 8:
					    instance.Status = SilentOrbit.ProtocolBuffers.ProtocolParser.ReadBool(stream);
					    continue;
					case 16:
					    instance.Gps = SilentOrbit.ProtocolBuffers.ProtocolParser.ReadBool(stream);
					    continue;
					case 24:
					    instance.Ahrs = SilentOrbit.ProtocolBuffers.ProtocolParser.ReadBool(stream);
					    continue;
					case 32:
					    instance.Adahrs = SilentOrbit.ProtocolBuffers.ProtocolParser.ReadBool(stream);
					    continue;
					case 40:
					    instance.FplSend = SilentOrbit.ProtocolBuffers.ProtocolParser.ReadBool(stream);
					    continue;
					case 48:
					    instance.FplReceive = SilentOrbit.ProtocolBuffers.ProtocolParser.ReadBool(stream);
					    continue;
					default:
					{
						// Any other byte starts a key for a field this class does not handle;
						// ReadKey finishes decoding it so SkipKey can pass over its value by wire
						// type. Field number 0 is never valid, so it stops parsing with an
						// exception.
						var key = SilentOrbit.ProtocolBuffers.ProtocolParser.ReadKey((byte)keyByte, stream);
						if (key.Field == 0)
							throw new SilentOrbit.ProtocolBuffers.ProtocolBufferException("Invalid field id: 0, something went wrong in the stream");
						SilentOrbit.ProtocolBuffers.ProtocolParser.SkipKey(stream, key);
					}
						continue;
				}
			}
			
			return instance;
		}
		
		public static PBCapabilities DeserializeLengthDelimited(Stream stream, PBCapabilities instance)
		{
			// The prefix is a varint. A value above int.MaxValue turns negative in the cast, which
			// puts the limit behind the current position, skips the loop and ends in the limit
			// exception.
			long length = (long)SilentOrbit.ProtocolBuffers.ProtocolParser.ReadUInt32(stream);
			return DeserializeLength(stream, (int)length, instance);
		}

		public static PBCapabilities DeserializeLength(Stream stream, int length, PBCapabilities instance)
		{
			// The limit is an absolute stream Position, so the stream must support Position;
			// fields are read from the current position up to length bytes further.
			long limit = stream.Position + length;
			while(stream.Position < limit)
			{
				int keyByte = stream.ReadByte();
				// Running out of data inside the declared length is an error here, unlike in the
				// unbounded reader.
				if (keyByte == -1)
					throw new System.IO.EndOfStreamException();
				switch (keyByte)
				{
					case 8:
					    instance.Status = SilentOrbit.ProtocolBuffers.ProtocolParser.ReadBool(stream);
					    continue;
					case 16:
					    instance.Gps = SilentOrbit.ProtocolBuffers.ProtocolParser.ReadBool(stream);
					    continue;
					case 24:
					    instance.Ahrs = SilentOrbit.ProtocolBuffers.ProtocolParser.ReadBool(stream);
					    continue;
					case 32:
					    instance.Adahrs = SilentOrbit.ProtocolBuffers.ProtocolParser.ReadBool(stream);
					    continue;
					case 40:
					    instance.FplSend = SilentOrbit.ProtocolBuffers.ProtocolParser.ReadBool(stream);
					    continue;
					case 48:
					    instance.FplReceive = SilentOrbit.ProtocolBuffers.ProtocolParser.ReadBool(stream);
					    continue;
					default:
					{
						var key = SilentOrbit.ProtocolBuffers.ProtocolParser.ReadKey((byte)keyByte, stream);
						if (key.Field == 0)
							throw new SilentOrbit.ProtocolBuffers.ProtocolBufferException("Invalid field id: 0, something went wrong in the stream");
						SilentOrbit.ProtocolBuffers.ProtocolParser.SkipKey(stream, key);
					}
						continue;
				}
			}
			
			// A field whose value crossed the limit leaves the position past it, which this check
			// turns into an exception.
			if (stream.Position != limit)
				throw new SilentOrbit.ProtocolBuffers.ProtocolBufferException("Read past max limit");
			return instance;
		}
		
		public static void Serialize(Stream stream, PBCapabilities instance)
		{
			var ms = SilentOrbit.ProtocolBuffers.ProtocolParser.Stack.Pop();
			
			// All six flags are written even when false, so a serialized message is always 12
			// bytes: six key bytes and six one-byte bool values.
			stream.WriteByte(8);
			SilentOrbit.ProtocolBuffers.ProtocolParser.WriteBool(stream, instance.Status);
			
			stream.WriteByte(16);
			SilentOrbit.ProtocolBuffers.ProtocolParser.WriteBool(stream, instance.Gps);
			
			stream.WriteByte(24);
			SilentOrbit.ProtocolBuffers.ProtocolParser.WriteBool(stream, instance.Ahrs);
			
			stream.WriteByte(32);
			SilentOrbit.ProtocolBuffers.ProtocolParser.WriteBool(stream, instance.Adahrs);
			
			stream.WriteByte(40);
			SilentOrbit.ProtocolBuffers.ProtocolParser.WriteBool(stream, instance.FplSend);
			
			stream.WriteByte(48);
			SilentOrbit.ProtocolBuffers.ProtocolParser.WriteBool(stream, instance.FplReceive);
			
			SilentOrbit.ProtocolBuffers.ProtocolParser.Stack.Push(ms);
		}

		public static byte[] SerializeToBytes(PBCapabilities instance)
		{
			using(var ms = new MemoryStream())
			{
				Serialize(ms, instance);
				return ms.ToArray();
			}
		}

		public static void SerializeLengthDelimited(Stream stream, PBCapabilities instance)
		{
			// Serializing to a separate array first gives the byte count needed for the varint
			// prefix; for this message the prefix is the single byte 12, followed by the 12 bytes.
			byte[] buffer = SerializeToBytes(instance);
			SilentOrbit.ProtocolBuffers.ProtocolParser.WriteUInt32(stream, (uint)buffer.Length);
			stream.Write(buffer, 0, buffer.Length);
		}		
	}
}
