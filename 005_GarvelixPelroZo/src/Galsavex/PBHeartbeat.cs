/*
 * Reads and writes a heartbeat message in protocol buffers wire format. It carries strings
 * describing a system and its product, a timestamp, a port number, a flag and a nested
 * PBCapabilities message. The convenience overloads create or wrap a stream and hand off to
 * Deserialize(Stream, instance), which reads to the end of the stream, or to DeserializeLength,
 * which stops at a byte limit. DeserializeLengthDelimited reads a varint length prefix and then
 * also calls DeserializeLength. Serialize writes the fields in field-number order, skips null
 * strings and a null Capabilities, and encodes Capabilities through a pooled buffer so its length
 * can come before it.
 */
using System;
using System.IO;
using System.Text;

namespace Galsavex
{
	[System.Serializable]
	public class PBHeartbeat
	{
        /// <summary>
        /// Field 1 is a length-delimited UTF-8 string under key byte 10, which is (1 &lt;&lt; 3) |
        /// 2; it stays null when absent from the input and is left out of the output when null.
        /// </summary>
        public string SystemId { get; set; }

        /// <summary>
        /// Field 2 is a varint under key 16; reading keeps only the low 32 bits of the 64-bit
        /// varint.
        /// </summary>
        public int Timestamp { get; set; }

        public string IpAddress { get; set; }

        /// <summary>
        /// Field 4 is a varint under key 32, read and written as a 32-bit unsigned value.
        /// </summary>
        public uint IpPort { get; set; }

        public bool IsEfis { get; set; }

        /// <summary>
        /// Field 6 is a nested message under key 50; it is left null when absent.
        /// </summary>
        public PBCapabilities Capabilities { get; set; }

        /// <summary>
        /// Fields 7 to 12 are strings under keys 58, 66, 74, 82, 90 and 98; each key is eight more
        /// than the last because the field number sits above the three wire-type bits.
        /// </summary>
        public string ProdMake { get; set; }

        public string ProdName { get; set; }

        public string ProdModel { get; set; }

        public string ProdSerial { get; set; }

        public string ProdFirmware { get; set; }

        public string Hostname { get; set; }

        public static PBHeartbeat Deserialize(Stream stream)
		{
			PBHeartbeat instance = new PBHeartbeat();
			Deserialize(stream, instance);
			return instance;
		}

		public static PBHeartbeat DeserializeLengthDelimited(Stream stream)
		{
			PBHeartbeat instance = new PBHeartbeat();
			DeserializeLengthDelimited(stream, instance);
			return instance;
		}

		public static PBHeartbeat DeserializeLength(Stream stream, int length)
		{
			PBHeartbeat instance = new PBHeartbeat();
			DeserializeLength(stream, length, instance);
			return instance;
		}

		public static PBHeartbeat Deserialize(byte[] buffer)
		{
			PBHeartbeat instance = new PBHeartbeat();
			using(MemoryStream ms = new MemoryStream(buffer))
				Deserialize(ms, instance);
			return instance;
		}

		/// <summary>
		/// Fills the given instance, so fields missing from the buffer keep what it held before,
		/// while a string present in the data replaces the old value.
		/// </summary>
		public static PBHeartbeat Deserialize(byte[] buffer, PBHeartbeat instance)
		{
			using(var ms = new MemoryStream(buffer))
				return Deserialize(ms, instance);
		}

		public static PBHeartbeat Deserialize(Stream stream, PBHeartbeat instance)
		{
			// End of stream between fields is the normal end here, so the message must take up the
			// rest of the stream.
			while(true)
			{
				int keyByte = stream.ReadByte();
				if (keyByte == -1)
					break;
				
				// Matching on the first raw byte works because every key of this message is below
				// 128 and fits in one varint byte; key 98 for field 12 is the largest.
				switch (keyByte)
				{
					case 10:
					    instance.SystemId = SilentOrbit.ProtocolBuffers.ProtocolParser.ReadString(stream);
					    continue;
					case 16:
					    instance.Timestamp = (int)SilentOrbit.ProtocolBuffers.ProtocolParser.ReadUInt64(stream);
					    continue;
					case 26:
					    instance.IpAddress = SilentOrbit.ProtocolBuffers.ProtocolParser.ReadString(stream);
					    continue;
					case 32:
					    instance.IpPort = SilentOrbit.ProtocolBuffers.ProtocolParser.ReadUInt32(stream);
					    continue;
					case 40:
					    instance.IsEfis = SilentOrbit.ProtocolBuffers.ProtocolParser.ReadBool(stream);
					    continue;
					case 50:
					    // A second Capabilities field is merged into the existing object, so the
					    // flags it carries overwrite the old ones and the rest keep their values.
					    if (instance.Capabilities == null)
					        instance.Capabilities = PBCapabilities.DeserializeLengthDelimited(stream);
					    else
				            PBCapabilities.DeserializeLengthDelimited(stream, instance.Capabilities);
				        continue;
					case 58:
					    instance.ProdMake = SilentOrbit.ProtocolBuffers.ProtocolParser.ReadString(stream);
					    continue;
					case 66:
					    instance.ProdName = SilentOrbit.ProtocolBuffers.ProtocolParser.ReadString(stream);
					    continue;
					case 74:
					    instance.ProdModel = SilentOrbit.ProtocolBuffers.ProtocolParser.ReadString(stream);
					    continue;
					case 82:
					    instance.ProdSerial = SilentOrbit.ProtocolBuffers.ProtocolParser.ReadString(stream);
					    continue;
					case 90:
					    instance.ProdFirmware = SilentOrbit.ProtocolBuffers.ProtocolParser.ReadString(stream);
					    continue;
					case 98:
					    instance.Hostname = SilentOrbit.ProtocolBuffers.ProtocolParser.ReadString(stream);
					    continue;
					default:
					{
						// Bytes that match no known key are decoded as a full key and skipped by
						// wire type; field number 0 is never valid and stops parsing with an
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
		
		public static PBHeartbeat DeserializeLengthDelimited(Stream stream, PBHeartbeat instance)
		{
			// The prefix is cast to int; a value above int.MaxValue becomes negative, puts the
			// limit before the current position and ends in the limit exception without reading
			// any field.
			long length = (long)SilentOrbit.ProtocolBuffers.ProtocolParser.ReadUInt32(stream);
			return DeserializeLength(stream, (int)length, instance);
		}

		public static PBHeartbeat DeserializeLength(Stream stream, int length, PBHeartbeat instance)
		{
			// The limit is an absolute Position, so this reader needs a stream that supports
			// Position.
			long limit = stream.Position + length;
			while(stream.Position < limit)
			{
				int keyByte = stream.ReadByte();
				// Inside a declared length, running out of data is an error rather than a normal
				// end.
				if (keyByte == -1)
					throw new System.IO.EndOfStreamException();
				switch (keyByte)
				{
					case 10:
					    instance.SystemId = SilentOrbit.ProtocolBuffers.ProtocolParser.ReadString(stream);
					    continue;
					case 16:
					    instance.Timestamp = (int)SilentOrbit.ProtocolBuffers.ProtocolParser.ReadUInt64(stream);
					    continue;
					case 26:
					    instance.IpAddress = SilentOrbit.ProtocolBuffers.ProtocolParser.ReadString(stream);
					    continue;
					case 32:
					    instance.IpPort = SilentOrbit.ProtocolBuffers.ProtocolParser.ReadUInt32(stream);
					    continue;
					case 40:
					    instance.IsEfis = SilentOrbit.ProtocolBuffers.ProtocolParser.ReadBool(stream);
					    continue;
					case 50:
					    if (instance.Capabilities == null)
					        instance.Capabilities = PBCapabilities.DeserializeLengthDelimited(stream);
					    else
				            PBCapabilities.DeserializeLengthDelimited(stream, instance.Capabilities);
				        continue;
					case 58:
					    instance.ProdMake = SilentOrbit.ProtocolBuffers.ProtocolParser.ReadString(stream);
					    continue;
					case 66:
					    instance.ProdName = SilentOrbit.ProtocolBuffers.ProtocolParser.ReadString(stream);
					    continue;
					case 74:
					    instance.ProdModel = SilentOrbit.ProtocolBuffers.ProtocolParser.ReadString(stream);
					    continue;
					case 82:
					    instance.ProdSerial = SilentOrbit.ProtocolBuffers.ProtocolParser.ReadString(stream);
					    continue;
					case 90:
					    instance.ProdFirmware = SilentOrbit.ProtocolBuffers.ProtocolParser.ReadString(stream);
					    continue;
					case 98:
					    instance.Hostname = SilentOrbit.ProtocolBuffers.ProtocolParser.ReadString(stream);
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
			
			// Catches a last field whose value ran past the limit.
			if (stream.Position != limit)
				throw new SilentOrbit.ProtocolBuffers.ProtocolBufferException("Read past max limit");
			return instance;
		}
		
		public static void Serialize(Stream stream, PBHeartbeat instance)
		{
			// Takes a scratch buffer from the shared ProtocolParser stack, used only for
			// Capabilities and handed back at the end.
			var ms = SilentOrbit.ProtocolBuffers.ProtocolParser.Stack.Pop();
			
			if (instance.SystemId != null)
			{
				stream.WriteByte(10);
				// WriteBytes puts the UTF-8 byte count as a varint before the bytes, so the prefix
				// counts bytes, not characters. A five-character ASCII id gives prefix 5, while
				// each non-ASCII character adds two or more bytes.
				SilentOrbit.ProtocolBuffers.ProtocolParser.WriteBytes(stream, System.Text.Encoding.UTF8.GetBytes(instance.SystemId));
			}
			
			// Timestamp, IpPort and IsEfis are written even at zero or false; a negative Timestamp
			// sign-extends to ulong and takes ten bytes.
			stream.WriteByte(16);
			SilentOrbit.ProtocolBuffers.ProtocolParser.WriteUInt64(stream, (ulong)instance.Timestamp);
			
			if (instance.IpAddress != null)
			{
				stream.WriteByte(26);
				SilentOrbit.ProtocolBuffers.ProtocolParser.WriteBytes(stream, System.Text.Encoding.UTF8.GetBytes(instance.IpAddress));
			}
			
			stream.WriteByte(32);
			SilentOrbit.ProtocolBuffers.ProtocolParser.WriteUInt32(stream, (uint)instance.IpPort);
			
			stream.WriteByte(40);
			SilentOrbit.ProtocolBuffers.ProtocolParser.WriteBool(stream, instance.IsEfis);
			
			if (instance.Capabilities != null)
			{
				stream.WriteByte(50);
				// Emptying the pooled buffer first keeps leftover bytes from an earlier use out of
				// the length.
				ms.SetLength(0);
				PBCapabilities.Serialize(ms, instance.Capabilities);
				uint CapabilitiesLength = (uint)ms.Length;
				SilentOrbit.ProtocolBuffers.ProtocolParser.WriteUInt32(stream, CapabilitiesLength);
				// Only CapabilitiesLength bytes are copied because GetBuffer can return a longer
				// backing array. With its six flags the nested message is 12 bytes, so the output
				// is 50, then 12, then the 12 bytes.
				stream.Write(ms.GetBuffer(), 0, (int)CapabilitiesLength);
			}
			
			if (instance.ProdMake != null)
			{
				stream.WriteByte(58);
				SilentOrbit.ProtocolBuffers.ProtocolParser.WriteBytes(stream, System.Text.Encoding.UTF8.GetBytes(instance.ProdMake));
			}
			
			if (instance.ProdName != null)
			{
				stream.WriteByte(66);
				SilentOrbit.ProtocolBuffers.ProtocolParser.WriteBytes(stream, System.Text.Encoding.UTF8.GetBytes(instance.ProdName));
			}
			
			if (instance.ProdModel != null)
			{
				stream.WriteByte(74);
				SilentOrbit.ProtocolBuffers.ProtocolParser.WriteBytes(stream, System.Text.Encoding.UTF8.GetBytes(instance.ProdModel));
			}
			
			if (instance.ProdSerial != null)
			{
				stream.WriteByte(82);
				SilentOrbit.ProtocolBuffers.ProtocolParser.WriteBytes(stream, System.Text.Encoding.UTF8.GetBytes(instance.ProdSerial));
			}
			
			if (instance.ProdFirmware != null)
			{
				stream.WriteByte(90);
				SilentOrbit.ProtocolBuffers.ProtocolParser.WriteBytes(stream, System.Text.Encoding.UTF8.GetBytes(instance.ProdFirmware));
			}
			
			if (instance.Hostname != null)
			{
				stream.WriteByte(98);
				SilentOrbit.ProtocolBuffers.ProtocolParser.WriteBytes(stream, System.Text.Encoding.UTF8.GetBytes(instance.Hostname));
			}
			
			SilentOrbit.ProtocolBuffers.ProtocolParser.Stack.Push(ms);
		}

		public static byte[] SerializeToBytes(PBHeartbeat instance)
		{
			using(var ms = new MemoryStream())
			{
				Serialize(ms, instance);
				return ms.ToArray();
			}
		}

		public static void SerializeLengthDelimited(Stream stream, PBHeartbeat instance)
		{
			// Serializing to an array first supplies the byte count that is written as the varint
			// prefix.
			byte[] buffer = SerializeToBytes(instance);
			SilentOrbit.ProtocolBuffers.ProtocolParser.WriteUInt32(stream, (uint)buffer.Length);
			stream.Write(buffer, 0, buffer.Length);
		}		
	}
}
