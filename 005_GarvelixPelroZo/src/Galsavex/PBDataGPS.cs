/*
 * Reads and writes a GPS fix message in protocol buffers wire format, made of a nested
 * PBDataGeoPoint message, four 32-bit floats, a varint timestamp and a validity flag. Varints and
 * keys go through the SilentOrbit ProtocolParser. The floats go through a BinaryReader or
 * BinaryWriter wrapped around the same stream, which uses the four-byte little-endian form of the
 * fixed32 wire type. The convenience overloads feed three readers: one reads to the end of the
 * stream, one is bounded by a given length, and one reads its own varint length prefix first.
 * Serialize encodes the nested point into a pooled buffer so its length can be written before its
 * bytes.
 */
using System;
using System.IO;

namespace Galsavex
{
	[System.Serializable]
	public class PBDataGPS
	{
        /// <summary>
        /// Field 1 is sent as a varint; reading takes a 64-bit varint and casts it to int, so only
        /// the low 32 bits are kept.
        /// </summary>
        public int Timestamp { get; set; }

        /// <summary>
        /// Field 2 is a length-delimited nested message; it is left null when the field is absent
        /// and omitted from the output when null.
        /// </summary>
        public PBDataGeoPoint Geo { get; set; }

        /// <summary>
        /// This float and the next three are fixed32 fields 3 to 6, with key bytes 29, 37, 45 and
        /// 53, each (n &lt;&lt; 3) | 5.
        /// </summary>
        public float AltM { get; set; }

        public float GndSpdKts { get; set; }

        public float GndTrkDegt { get; set; }

        public float MagVarDeg { get; set; }

        public bool Valid { get; set; }

        public static PBDataGPS Deserialize(Stream stream)
		{
			PBDataGPS instance = new PBDataGPS();
			Deserialize(stream, instance);
			return instance;
		}

		public static PBDataGPS DeserializeLengthDelimited(Stream stream)
		{
			PBDataGPS instance = new PBDataGPS();
			DeserializeLengthDelimited(stream, instance);
			return instance;
		}

		public static PBDataGPS DeserializeLength(Stream stream, int length)
		{
			PBDataGPS instance = new PBDataGPS();
			DeserializeLength(stream, length, instance);
			return instance;
		}

		public static PBDataGPS Deserialize(byte[] buffer)
		{
			PBDataGPS instance = new PBDataGPS();
			using(MemoryStream ms = new MemoryStream(buffer))
				Deserialize(ms, instance);
			return instance;
		}

		public static PBDataGPS Deserialize(byte[] buffer, PBDataGPS instance)
		{
			using(var ms = new MemoryStream(buffer))
				return Deserialize(ms, instance);
		}

		public static PBDataGPS Deserialize(Stream stream, PBDataGPS instance)
		{
		    // The reader shares the stream position with the direct ReadByte and ProtocolParser
		    // calls, and ReadSingle takes exactly four bytes, so each float is read straight after
		    // its key byte.
		    BinaryReader br = new BinaryReader(stream);
			while(true)
			{
				int keyByte = stream.ReadByte();
				if (keyByte == -1)
					break;
				
				switch (keyByte)
				{
					case 8:
					    instance.Timestamp = (int)SilentOrbit.ProtocolBuffers.ProtocolParser.ReadUInt64(stream);
					    continue;
					case 18:
					    // A repeated field 2 is merged into the existing point rather than
					    // replacing it, following the protocol buffers rule for embedded messages;
					    // the nested reader consumes its own length prefix.
					    if (instance.Geo == null)
					        instance.Geo = PBDataGeoPoint.DeserializeLengthDelimited(stream);
					    else
				            PBDataGeoPoint.DeserializeLengthDelimited(stream, instance.Geo);
				        continue;
					case 29:
					    instance.AltM = br.ReadSingle();
					    continue;
					case 37:
					    instance.GndSpdKts = br.ReadSingle();
					    continue;
					case 45:
					    instance.GndTrkDegt = br.ReadSingle();
					    continue;
					case 53:
					    instance.MagVarDeg = br.ReadSingle();
					    continue;
					// Key 56 is (7 << 3) | 0: field 7, a bool sent as a varint.
					case 56:
					    instance.Valid = SilentOrbit.ProtocolBuffers.ProtocolParser.ReadBool(stream);
					    continue;
					default:
					{
						// Unknown fields are decoded as a full key and skipped by wire type; field
						// number 0 is never valid and signals a corrupt stream.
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
		
		public static PBDataGPS DeserializeLengthDelimited(Stream stream, PBDataGPS instance)
		{
		    BinaryReader br = new BinaryReader(stream);
		    // This overload reads the prefix itself and repeats the bounded loop instead of
		    // calling DeserializeLength, so the two loops must be kept in step when fields change.
		    long length = (long)SilentOrbit.ProtocolBuffers.ProtocolParser.ReadUInt32(stream);
			// The limit is an absolute stream Position, so the stream must support Position.
			long limit = stream.Position + length;
			while(stream.Position < limit)
			{
				int keyByte = stream.ReadByte();
				if (keyByte == -1)
					throw new System.IO.EndOfStreamException();
				switch (keyByte)
				{
					case 8:
					    instance.Timestamp = (int)SilentOrbit.ProtocolBuffers.ProtocolParser.ReadUInt64(stream);
					    continue;
					case 18:
					    if (instance.Geo == null)
					        instance.Geo = PBDataGeoPoint.DeserializeLengthDelimited(stream);
					    else
				            PBDataGeoPoint.DeserializeLengthDelimited(stream, instance.Geo);
				        continue;
					case 29:
					    instance.AltM = br.ReadSingle();
					    continue;
					case 37:
					    instance.GndSpdKts = br.ReadSingle();
					    continue;
					case 45:
					    instance.GndTrkDegt = br.ReadSingle();
					    continue;
					case 53:
					    instance.MagVarDeg = br.ReadSingle();
					    continue;
					case 56:
					    instance.Valid = SilentOrbit.ProtocolBuffers.ProtocolParser.ReadBool(stream);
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
			
			// A field that ran over the declared length leaves the position beyond the limit, and
			// the overrun is reported here.
			if (stream.Position != limit)
				throw new SilentOrbit.ProtocolBuffers.ProtocolBufferException("Read past max limit");
			return instance;
		}

		public static PBDataGPS DeserializeLength(Stream stream, int length, PBDataGPS instance)
		{
		    BinaryReader br = new BinaryReader(stream);
			// This is the same loop as the length-delimited reader, but the caller supplies the
			// length; a length of 0 makes the limit equal the position, skips the loop, passes the
			// check and leaves the instance untouched.
			long limit = stream.Position + length;
			while(stream.Position < limit)
			{
				int keyByte = stream.ReadByte();
				if (keyByte == -1)
					throw new System.IO.EndOfStreamException();
				switch (keyByte)
				{
					case 8:
					    instance.Timestamp = (int)SilentOrbit.ProtocolBuffers.ProtocolParser.ReadUInt64(stream);
					    continue;
					case 18:
					    if (instance.Geo == null)
					        instance.Geo = PBDataGeoPoint.DeserializeLengthDelimited(stream);
					    else
				            PBDataGeoPoint.DeserializeLengthDelimited(stream, instance.Geo);
				        continue;
					case 29:
					    instance.AltM = br.ReadSingle();
					    continue;
					case 37:
					    instance.GndSpdKts = br.ReadSingle();
					    continue;
					case 45:
					    instance.GndTrkDegt = br.ReadSingle();
					    continue;
					case 53:
					    instance.MagVarDeg = br.ReadSingle();
					    continue;
					case 56:
					    instance.Valid = SilentOrbit.ProtocolBuffers.ProtocolParser.ReadBool(stream);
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
			
			if (stream.Position != limit)
				throw new SilentOrbit.ProtocolBuffers.ProtocolBufferException("Read past max limit");
			return instance;
		}
		
		public static void Serialize(Stream stream, PBDataGPS instance)
		{
		    // The writer puts each float as four bytes right after the key byte written to the
		    // same stream.
		    BinaryWriter bw = new BinaryWriter(stream);
			// Borrows a scratch buffer from the shared ProtocolParser stack; the Push at the end
			// returns it.
			var ms = SilentOrbit.ProtocolBuffers.ProtocolParser.Stack.Pop();
			
			stream.WriteByte(8);
			// A negative timestamp sign-extends when cast to ulong, so -1 becomes a ten-byte
			// varint; reading it back keeps the low 32 bits and returns -1.
			SilentOrbit.ProtocolBuffers.ProtocolParser.WriteUInt64(stream, (ulong)instance.Timestamp);
			
			if (instance.Geo != null)
			{
				stream.WriteByte(18);
				// Clears what an earlier use of the pooled buffer left behind, so the length below
				// counts only this point.
				ms.SetLength(0);
				PBDataGeoPoint.Serialize(ms, instance.Geo);
				uint GeoLength = (uint)ms.Length;
				SilentOrbit.ProtocolBuffers.ProtocolParser.WriteUInt32(stream, GeoLength);
				// GetBuffer returns the whole backing array, which can be longer than the data, so
				// only GeoLength bytes are copied. For a 20-byte point the output is key 18, the
				// prefix byte 20, then the 20 bytes.
				stream.Write(ms.GetBuffer(), 0, (int)GeoLength);
			}
			
			// The floats and Valid are written even at their default values; each float adds five
			// bytes (key plus four), and Valid adds two.
			stream.WriteByte(29);
			bw.Write(instance.AltM);
			
			stream.WriteByte(37);
			bw.Write(instance.GndSpdKts);
			
			stream.WriteByte(45);
			bw.Write(instance.GndTrkDegt);
			
			stream.WriteByte(53);
			bw.Write(instance.MagVarDeg);
			
			stream.WriteByte(56);
			SilentOrbit.ProtocolBuffers.ProtocolParser.WriteBool(stream, instance.Valid);
			
			SilentOrbit.ProtocolBuffers.ProtocolParser.Stack.Push(ms);
		}

		public static byte[] SerializeToBytes(PBDataGPS instance)
		{
			using(var ms = new MemoryStream())
			{
				Serialize(ms, instance);
				return ms.ToArray();
			}
		}

		public static void SerializeLengthDelimited(Stream stream, PBDataGPS instance)
		{
			// The whole message is built as an array first, so its length can be written as the
			// varint prefix before the bytes.
			byte[] buffer = SerializeToBytes(instance);
			SilentOrbit.ProtocolBuffers.ProtocolParser.WriteUInt32(stream, (uint)buffer.Length);
			stream.Write(buffer, 0, buffer.Length);
		}		
	}
}
