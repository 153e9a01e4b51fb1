/*
 * Converts point features such as tunnel entrances, road and scenery labels, approach fans and
 * points of interest to and from a binary package. WriteBinaryGeography stores a key, a
 * west-north-east-south bounding header, then one block per feature kind. ReadBinaryGeography
 * checks the key and tests the header against a clipping region, then decodes the blocks. Each
 * block holds a type tag, an entry count, two byte lengths, a run of latitude/longitude double
 * pairs and a separate run of per-kind attributes, so positions can be viewed as one bulk span.
 * Writer and reader must keep the same field order for each kind.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Garvelix.Mapping;

namespace Garvelix.Aviation.Loaders;

public static class PointGeographyLoader
{
	/// <summary>
	/// Written as the first four bytes; a reader that finds another value does not treat the stream
	/// as a package.
	/// </summary>
	private const int BINARYKEY = 486739201;
	
	public static void WriteBinaryGeography(Stream stream, IEnumerable<PointGeography> geography)
	{
		BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8);
		writer.Write(BINARYKEY);
		
		// Grows a region around every feature position. The input is enumerated here and again by
		// each WriteGeographyCore call.
		SphereRegion sphereRegion = SphereRegion.Empty;
		foreach (PointGeography entry in geography)
		{
			if (sphereRegion.IsEmpty)
				sphereRegion = new SphereRegion(entry.Position);
			else
				sphereRegion.AddRangePoint(entry.Position);
		}
		// Written in west, north, east, south order to match SphereRegion.FromWNES on reading; a
		// region crossing the dateline is widened to the full -180..180 longitude range.
		writer.Write(sphereRegion.CrossesDateline ? -180.0 : sphereRegion.LongitudeStart);
		writer.Write(sphereRegion.FurthestNorth);
		writer.Write(sphereRegion.CrossesDateline ? 180.0 : sphereRegion.LongitudeStart + sphereRegion.LongitudeSpan);
		writer.Write(sphereRegion.FurthestSouth);
		
		// Blocks are emitted in this fixed order, and kinds with no matching features write
		// nothing, so a reader cannot assume every kind is present.
		WriteGeographyCore(writer, geography, PointGeographyType.RailwayTunnelEntrance);
		WriteGeographyCore(writer, geography, PointGeographyType.MountainPass);
		WriteGeographyCore(writer, geography, PointGeographyType.RoadLabel2);
		WriteGeographyCore(writer, geography, PointGeographyType.SceneryLabel);
		WriteGeographyCore(writer, geography, PointGeographyType.InstrumentFan);
		WriteGeographyCore(writer, geography, PointGeographyType.RoadTunnelEntrance);
		WriteGeographyCore(writer, geography, PointGeographyType.PointOfInterest);
	}
	
	public static EntityPackage<PointGeography> ReadBinaryGeography(string filename, Stream stream, SphereRegion clippingRegion, ChartLoadingEnvironment loadingEnvironment)
	{
		// Too short to hold even the key: returns null rather than an empty package, the same as a
		// key mismatch below.
		if (stream.Length < 4)
			return null;
		
		BinaryReader reader = new BinaryReader(stream, Encoding.UTF8);
		
		if (reader.ReadInt32() != BINARYKEY)
			return null;
		
		List<PointGeography> resultItems = new List<PointGeography>();
		SphereRegion packageClipping = SphereRegion.FromWNES(reader.ReadDouble(), reader.ReadDouble(), reader.ReadDouble(), reader.ReadDouble());
		
		// An empty clipping region means no filtering. Otherwise a package whose header lies
		// wholly outside the region is returned empty without reading any block.
		if (!clippingRegion.IsEmpty && !clippingRegion.IntersectsWith(packageClipping))
			return new EntityPackage<PointGeography>(resultItems);
		
		// Rented from the loading environment's cache and reused across blocks; the previous array
		// is returned before each new rent, and the last one after the loop.
		byte[] buffer = null;
		Span<double> positionRetriever = null;
		
		while (stream.Position < stream.Length)
		{
			// Header fields come in writer order: byteCount is the length of the position run and
			// coreLength the length of the attribute run that follows it.
			PointGeographyType type = (PointGeographyType)reader.ReadInt32();
			int count = reader.ReadInt32();
			int byteCount = reader.ReadInt32();
			int coreLength = reader.ReadInt32();
			
			// Rejects lengths running past the end of the stream, and counts needing more doubles
			// than the position run holds. With byteCount 160 there is room for 160 / 16 = 10
			// pairs, so a count of 11 throws.
			if (count < 0 || byteCount < 0 || coreLength < 0 ||
				byteCount > stream.Length - stream.Position ||
				coreLength > stream.Length - stream.Position - byteCount ||
				count > byteCount / (2 * sizeof(double)))
			{
				throw new InvalidDataException();
			}
			
			int bufferPos = 0;
			if (type == PointGeographyType.RailwayTunnelEntrance ||
				type == PointGeographyType.MountainPass ||
				type == PointGeographyType.RoadLabel2 ||
				type == PointGeographyType.SceneryLabel ||
				type == PointGeographyType.InstrumentFan ||
				type == PointGeographyType.RoadTunnelEntrance ||
				type == PointGeographyType.PointOfInterest)
			{
				if (buffer != null)
					loadingEnvironment.ByteArrayCache.Return(buffer);
				// The cache may hand back a longer array, so only the first byteCount bytes are
				// viewed as doubles.
				buffer = loadingEnvironment.ByteArrayCache.Rent(byteCount);
				// Read may return fewer bytes than asked, so the loop keeps reading; a zero return
				// means the stream is truncated.
				for (int read = 0, n; read < byteCount; read += n) // Stream.ReadExactly in its net48 form
					if ((n = reader.BaseStream.Read(buffer, read, byteCount - read)) == 0) throw new EndOfStreamException();
				// Each entry owns two doubles, latitude at the even index and longitude at the odd
				// one, as WriteGeographyCore stores them; bufferPos steps by two per entry.
				positionRetriever = MemoryMarshal.Cast<byte, double>(buffer.AsSpan(0, byteCount));
			}
			else
			{
				// An unrecognised block type stops the whole read instead of being skipped.
				throw new NotSupportedException();
			}
			
			if (type == PointGeographyType.RailwayTunnelEntrance ||
			    type == PointGeographyType.RoadTunnelEntrance)
			{
				TunnelEntranceType entranceType = type == PointGeographyType.RailwayTunnelEntrance ?
						TunnelEntranceType.Railway : TunnelEntranceType.Road;
				
				// One byte per entry, holding the angle in degrees as halved by the writer.
				byte[] angles = reader.ReadBytes(count);
				for (int i = 0; i < count; i++)
				{
					EarthPosition position = new EarthPosition(positionRetriever[bufferPos + 1], positionRetriever[bufferPos]);
					bufferPos += 2;
					
					if (clippingRegion.IsEmpty || clippingRegion.Contains(position))
					{
						TunnelEntrance entity = new TunnelEntrance(position, entranceType, angles[i]);
						resultItems.Add(entity);
					}
				}
			}
			else if (type == PointGeographyType.PointOfInterest)
			{
				for (int i = 0; i < count; i++)
				{
					EarthPosition position = new EarthPosition(positionRetriever[bufferPos + 1], positionRetriever[bufferPos]);
					bufferPos += 2;
					
					// The type byte and name are read before the clipping test so that entries
					// left out still advance the stream to the next entry.
					byte poiType = reader.ReadByte();
					string name = reader.ReadString();
					
					if (clippingRegion.IsEmpty || clippingRegion.Contains(position))
					{
						PointOfInterest entity = new PointOfInterest(position, (PoiType)poiType, name);
						resultItems.Add(entity);
					}
				}
			}
			else if (type == PointGeographyType.InstrumentFan)
			{
				// Four bytes per entry, an angle byte followed by three ICAO bytes; with count 5
				// that is 20 bytes read at once.
				byte[] data = reader.ReadBytes(count * 4);
				int filePos = 0;
				
				for (int i = 0; i < count; i++)
				{
					EarthPosition position = new EarthPosition(positionRetriever[bufferPos + 1], positionRetriever[bufferPos]);
					bufferPos += 2;
					
					byte angle = data[filePos++];
					IcaoEntity icao  = IcaoEntity.FromBytes(data, filePos);
					filePos += 3;
					
					if (clippingRegion.IsEmpty || clippingRegion.Contains(position))
					{
						InstrumentApproachFan entity = new InstrumentApproachFan(position, icao, angle);
						resultItems.Add(entity);
					}
				}
			}
			else if (type == PointGeographyType.RoadLabel2)
			{
				for (int i = 0; i < count; i++)
				{
					EarthPosition position = new EarthPosition(positionRetriever[bufferPos + 1], positionRetriever[bufferPos]);
					bufferPos += 2;
					
					// The field order of type, angle and label matches the RoadLabel2 branch of
					// WriteGeographyCore.
					RoadType roadType = (RoadType)reader.ReadByte();
					byte angle = reader.ReadByte();
					string label = reader.ReadString();
					
					if (clippingRegion.IsEmpty || clippingRegion.Contains(position))
					{
						RoadLabel entity = new RoadLabel(position, roadType, label, angle);
						resultItems.Add(entity);
					}
				}
			}
			else if (type == PointGeographyType.SceneryLabel)
			{
				for (int i = 0; i < count; i++)
				{
					EarthPosition position = new EarthPosition(positionRetriever[bufferPos + 1], positionRetriever[bufferPos]);
					bufferPos += 2;
					
					SceneryLabelType itemType = (SceneryLabelType)reader.ReadByte();
					string label = reader.ReadString();
					
					if (clippingRegion.IsEmpty || clippingRegion.Contains(position))
					{
						NamePoint entity = new NamePoint(position, itemType, label);
						resultItems.Add(entity);
					}
				}
			}
			else
			{
				// Only MountainPass blocks reach this branch: they pass the type check above and
				// have their positions read, but nothing here decodes them. The writer puts no
				// attribute bytes in such blocks, so coreLength is 0 and the seek moves nothing.
				stream.Seek(coreLength, SeekOrigin.Current);
			}
		}
		
		if (buffer != null)
			loadingEnvironment.ByteArrayCache.Return(buffer);
		
		return new(resultItems);
	}
	
	/// <summary>
	/// Selects the features for one block by exact runtime type, so subclasses of the listed types
	/// are not picked up. Tunnel entrances are further split by their Type into the railway and
	/// road blocks.
	/// </summary>
	private static List<PointGeography> GetGeographyOfType(IEnumerable<PointGeography> geography, PointGeographyType type)
	{
		Type testType;
		switch (type)
		{
			case PointGeographyType.RailwayTunnelEntrance:
			case PointGeographyType.RoadTunnelEntrance:
				testType = typeof(TunnelEntrance);
				break;
			case PointGeographyType.RoadLabel2:
				testType = typeof(RoadLabel);
				break;
			case PointGeographyType.SceneryLabel:
				testType = typeof(NamePoint);
				break;
			case PointGeographyType.InstrumentFan:
				testType = typeof(InstrumentApproachFan);
				break;
			case PointGeographyType.MountainPass:
				testType = typeof(MountainPass);
				break;
			case PointGeographyType.PointOfInterest:
				testType = typeof(PointOfInterest);
				break;
			default:
				throw new NotSupportedException();
		}
		
		List<PointGeography> resultItems = new List<PointGeography>();
		foreach (PointGeography item in geography)
		{
			if (item.GetType() == testType)
			{
				if (testType == typeof(TunnelEntrance))
				{
					TunnelEntrance tunnelEntrance = (TunnelEntrance)item;
					if ((type == PointGeographyType.RailwayTunnelEntrance && tunnelEntrance.Type == TunnelEntranceType.Railway) ||
						(type == PointGeographyType.RoadTunnelEntrance && tunnelEntrance.Type == TunnelEntranceType.Road))
					{
						resultItems.Add(item);
					}
				}
				else
				{
					resultItems.Add(item);
				}
			}
		}
		
		return resultItems;
	}
	
	/// <summary>
	/// Builds one block: type tag and count, then the lengths of the position run and the attribute
	/// run, then the two runs. Positions and attributes go to separate memory streams so both
	/// lengths are known before either run is copied out. A kind with no features returns before
	/// writing anything.
	/// </summary>
	private static void WriteGeographyCore(BinaryWriter coreWriter, IEnumerable<PointGeography> input, PointGeographyType type)
	{
		List<PointGeography> items = GetGeographyOfType(input, type);
		if (items.Count == 0)
			return;
		
		coreWriter.Write((int)type);
		coreWriter.Write(items.Count);
		
		byte[] bytes, coreBytes;
		
		using (MemoryStream mem = new MemoryStream())
		using (MemoryStream memCore = new MemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(mem);
			BinaryWriter coreSubWriter = new BinaryWriter(memCore);
			
			foreach (PointGeography item in items)
			{
				// Latitude first, longitude second; the reader relies on this order when it builds
				// each EarthPosition.
				coreSubWriter.Write(item.Position.LatitudeInDegrees);
				coreSubWriter.Write(item.Position.LongitudeInDegrees);
				
				if (type == PointGeographyType.RailwayTunnelEntrance ||
				    type == PointGeographyType.RoadTunnelEntrance)
				{
					TunnelEntrance entity = (TunnelEntrance)item;
					// The angle is stored halved in one byte, e.g. 270 degrees is stored as 135.
					writer.Write((byte)(entity.AngleInDegrees / 2));
				}
				else if (type == PointGeographyType.PointOfInterest)
				{
					PointOfInterest entity = (PointOfInterest)item;
					writer.Write((byte)entity.Type);
					writer.Write(entity.Name);
				}
				else if (type == PointGeographyType.InstrumentFan)
				{
					InstrumentApproachFan entity = (InstrumentApproachFan)item;
					writer.Write((byte)(entity.AngleInDegrees / 2));

					// The ICAO code takes exactly three bytes, which the reader's
					// four-bytes-per-entry stride assumes.
					byte[] icaoBytes = new byte[3];
					entity.Icao.ToBytes(icaoBytes, 0);
					writer.Write(icaoBytes);
				}
				else if (type == PointGeographyType.RoadLabel2)
				{
					RoadLabel entity = (RoadLabel)item;
					writer.Write((byte)entity.Type);
					writer.Write((byte)(entity.AngleInDegrees / 2));
					writer.Write(entity.Label);
				}
				else if (type == PointGeographyType.SceneryLabel)
				{
					NamePoint entity = (NamePoint)item;
					writer.Write((byte)entity.Type);
					writer.Write(entity.Name);
				}
			}
			
			bytes = mem.ToArray();
			coreBytes = memCore.ToArray();
		}
		
		// The position-run length is written before the attribute-run length, the order in which
		// ReadBinaryGeography reads them as byteCount and coreLength.
		coreWriter.Write(coreBytes.Length);
		coreWriter.Write(bytes.Length);
		coreWriter.Write(coreBytes);
		coreWriter.Write(bytes);
	}
}
