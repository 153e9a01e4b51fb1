using System;
using System.IO;

namespace Galsavex
{
	/// <summary>
	/// A position: latitude (field 1) and longitude (field 2) in degrees, each a double of wire type
	/// 1, meaning a fixed 64-bit value (keys 9 and 17).
	/// </summary>
	[System.Serializable]
	public class PBDataGeoPoint
	{
        public double LatDeg { get; set; }

        public double LonDeg { get; set; }

		public static PBDataGeoPoint DeserializeLengthDelimited(Stream stream)
		{
			PBDataGeoPoint instance = new PBDataGeoPoint();
			DeserializeLengthDelimited(stream, instance);
			return instance;
		}

		public static PBDataGeoPoint DeserializeLengthDelimited(Stream stream, PBDataGeoPoint instance)
		{
		    // BinaryReader reads the fixed64 doubles as 8 little-endian bytes, as protobuf encodes
		    // them. It is not disposed, so the caller's stream stays open.
		    BinaryReader br = new BinaryReader(stream);
		    long length = (long)SilentOrbit.ProtocolBuffers.ProtocolParser.ReadUInt32(stream);
			long limit = stream.Position + length;
			while(stream.Position < limit)
			{
				int keyByte = stream.ReadByte();
				if (keyByte == -1)
					throw new System.IO.EndOfStreamException();
				switch (keyByte)
				{
					case 9:
					    instance.LatDeg = br.ReadDouble();
					    continue;
					case 17:
					    instance.LonDeg = br.ReadDouble();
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

		public static void Serialize(Stream stream, PBDataGeoPoint instance)
		{
		    BinaryWriter bw = new BinaryWriter(stream);

			stream.WriteByte(9);
			bw.Write(instance.LatDeg);

			stream.WriteByte(17);
			bw.Write(instance.LonDeg);
		}
	}
}
