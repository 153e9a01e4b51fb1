/*
 * Reads and writes a flight plan (a name, an active index and a list of waypoints) in the protocol
 * buffer wire format, using the SilentOrbit ProtocolParser helpers. The convenience overloads
 * either create the target instance or wrap a byte array in a MemoryStream. They then hand off to
 * one of three read loops, which stop at the end of the stream, at a varint length prefix, or at a
 * length the caller gives. Each loop dispatches on the key byte and passes every waypoint to
 * PBDataFplWpt.DeserializeLengthDelimited. Serialize writes the fields in field-number order and
 * borrows a scratch MemoryStream from ProtocolParser.Stack so it can measure each waypoint before
 * writing it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using SilentOrbit.ProtocolBuffers;

namespace Galsavex
{
	[Serializable]
	public class PBDataFlightPlan
	{
		public string Name { get; set; }

		public int ActiveIndex { get; set; }

		public List<PBDataFplWpt> Waypoint { get; set; }

		public static PBDataFlightPlan Deserialize(Stream stream)
		{
			PBDataFlightPlan instance = new PBDataFlightPlan();
			PBDataFlightPlan.Deserialize(stream, instance);
			return instance;
		}

		public static PBDataFlightPlan DeserializeLengthDelimited(Stream stream)
		{
			PBDataFlightPlan instance = new PBDataFlightPlan();
			PBDataFlightPlan.DeserializeLengthDelimited(stream, instance);
			return instance;
		}

		public static PBDataFlightPlan DeserializeLength(Stream stream, int length)
		{
			PBDataFlightPlan instance = new PBDataFlightPlan();
			PBDataFlightPlan.DeserializeLength(stream, length, instance);
			return instance;
		}

		public static PBDataFlightPlan Deserialize(byte[] buffer)
		{
			PBDataFlightPlan instance = new PBDataFlightPlan();
			using (var ms = new MemoryStream(buffer))
				PBDataFlightPlan.Deserialize(ms, instance);
			return instance;
		}

		public static PBDataFlightPlan Deserialize(byte[] buffer, PBDataFlightPlan instance)
		{
			using (var ms = new MemoryStream(buffer))
				PBDataFlightPlan.Deserialize(ms, instance);
			return instance;
		}

		public static PBDataFlightPlan Deserialize(Stream stream, PBDataFlightPlan instance)
		{
			// Waypoints are appended, so an instance passed in with a filled list keeps its old
			// entries and gains the new ones. Name and ActiveIndex are simply overwritten, so the
			// last value read wins.
			if (instance.Waypoint == null)
				instance.Waypoint = new List<PBDataFplWpt>();
			while (true)
			{
				// With no length limit, the message ends only when the stream reports -1 at its
				// end.
				int keyByte = stream.ReadByte();
				if (keyByte == -1)
					break;
				switch (keyByte)
				{
					// A key byte is (field << 3) | wire type: 10 is field 1 length-delimited, 16
					// is field 2 varint, and 26 is field 3 length-delimited.
					case 10:
						instance.Name = ProtocolParser.ReadString(stream);
						continue;
					case 16:
						// The varint is read as 64 bits and truncated, which undoes the sign
						// extension done in Serialize: -1 goes out as the all-ones 64-bit value
						// and comes back as -1.
						instance.ActiveIndex = (int) ProtocolParser.ReadUInt64(stream);
						continue;
					case 26:
						instance.Waypoint.Add(PBDataFplWpt.DeserializeLengthDelimited(stream));
						continue;
					default:
						// Keys that don't match as a single byte are decoded in full and their
						// values skipped, and that includes multi-byte keys of the known fields;
						// field 0 is rejected because it never occurs in valid data.
						Key key = ProtocolParser.ReadKey((byte) keyByte, stream);
						if (key.Field == 0U)
							throw new ProtocolBufferException("Invalid field id: 0, something went wrong in the stream");
						ProtocolParser.SkipKey(stream, key);
						continue;
				}
			}
			return instance;
		}

		public static PBDataFlightPlan DeserializeLengthDelimited(Stream stream, PBDataFlightPlan instance)
		{
			if (instance.Waypoint == null)
				instance.Waypoint = new List<PBDataFplWpt>();
			// The prefix gives the message size in bytes, and reading stops exactly at the start
			// Position plus that size, so the stream must support Position. For a length of 5 read
			// at Position 100, the loop ends at 105 and throws if a field ran past it.
			long length = (long) ProtocolParser.ReadUInt32(stream);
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
				// Reaching the end of the stream before the limit means the message was cut short.
				if (keyByte == -1)
					throw new EndOfStreamException();
				switch (keyByte)
				{
					case 10:
						instance.Name = ProtocolParser.ReadString(stream);
						continue;
					case 16:
						instance.ActiveIndex = (int) ProtocolParser.ReadUInt64(stream);
						continue;
					case 26:
						instance.Waypoint.Add(PBDataFplWpt.DeserializeLengthDelimited(stream));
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

		public static PBDataFlightPlan DeserializeLength(Stream stream, int length, PBDataFlightPlan instance)
		{
			if (instance.Waypoint == null)
				instance.Waypoint = new List<PBDataFplWpt>();
			// This is the same bounded loop as DeserializeLengthDelimited, but the caller supplies
			// the size instead of a prefix.
			long position = stream.Position + (long) length;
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
					case 10:
						instance.Name = ProtocolParser.ReadString(stream);
						continue;
					case 16:
						instance.ActiveIndex = (int) ProtocolParser.ReadUInt64(stream);
						continue;
					case 26:
						instance.Waypoint.Add(PBDataFplWpt.DeserializeLengthDelimited(stream));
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

		public static void Serialize(Stream stream, PBDataFlightPlan instance)
		{
			// The scratch stream is shared through ProtocolParser.Stack and is pushed back at the
			// end of this method.
			MemoryStream memoryStream = ProtocolParser.Stack.Pop();
			if (instance.Name != null)
			{
				// A null Name is left out of the output entirely, while ActiveIndex is written
				// even when it is 0.
				stream.WriteByte(10);
				ProtocolParser.WriteBytes(stream, Encoding.UTF8.GetBytes(instance.Name));
			}
			stream.WriteByte(16);
			ProtocolParser.WriteUInt64(stream, (ulong) instance.ActiveIndex);
			if (instance.Waypoint != null)
			{
				foreach (PBDataFplWpt waypoint in instance.Waypoint)
				{
					stream.WriteByte(26);
					// Clearing the scratch stream for each waypoint makes its Length the size
					// prefix. GetBuffer can return an array longer than the data, so only length
					// bytes are copied.
					memoryStream.SetLength(0L);
					PBDataFplWpt.Serialize(memoryStream, waypoint);
					uint length = (uint) memoryStream.Length;
					ProtocolParser.WriteUInt32(stream, length);
					stream.Write(memoryStream.GetBuffer(), 0, (int) length);
				}
			}
			ProtocolParser.Stack.Push(memoryStream);
		}

		public static byte[] SerializeToBytes(PBDataFlightPlan instance)
		{
			using (var ms = new MemoryStream())
			{
				PBDataFlightPlan.Serialize(ms, instance);
				return ms.ToArray();
			}
		}

		public static void SerializeLengthDelimited(Stream stream, PBDataFlightPlan instance)
		{
			// This matches DeserializeLengthDelimited: a varint byte count, then the message
			// bytes.
			byte[] byteArray = PBDataFlightPlan.SerializeToBytes(instance);
			ProtocolParser.WriteUInt32(stream, (uint)byteArray.Length);
			stream.Write(byteArray, 0, byteArray.Length);
		}
	}
}
