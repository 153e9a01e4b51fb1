/*
 * Converts line and area geography such as roads, rivers, land and coastlines to and from a binary
 * package. The package starts with a key and a west-north-east-south bounding header, followed by
 * one block per geography kind. Each block is a type tag, a byte length and a payload that
 * SkgLoader writes and reads. ReadBinaryGeography uses each length to jump to the next block
 * regardless of what the payload decoder consumed, while GetClippingRegion reads only the header
 * to get a package's extent without decoding it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Garvelix.Mapping;

namespace Garvelix.Aviation.Loaders;

public static class ShapeGeographyLoader
{
	private const int BINARYKEY = 486739201;

	/// <summary>
	/// newLand picks the tag that TerrainGeography features are written under; on reading, both
	/// tags are decoded the same way.
	/// </summary>
	public static void WriteBinaryGeography(Stream stream, IEnumerable<GeographyEntity> geography, bool newLand = false)
	{
		BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8);
		writer.Write(BINARYKEY);

		// The header region is the union of each feature's own clipping region rather than of
		// individual points. The input is enumerated again by each WriteGeographyCore call.
		SphereRegion sphereRegion = SphereRegion.Empty;
		foreach (GeographyEntity entry in geography)
		{
			if (sphereRegion.IsEmpty)
				sphereRegion = entry.Geometry.ClippingRegion;
			else
				sphereRegion = SphereRegion.Union(sphereRegion, entry.Geometry.ClippingRegion);
		}
		
		// Same west, north, east, south layout that SphereRegion.FromWNES expects; an extent
		// crossing the dateline is stored as the full -180..180 longitude range.
		writer.Write(sphereRegion.CrossesDateline ? -180.0 : sphereRegion.LongitudeStart);
		writer.Write(sphereRegion.FurthestNorth);
		writer.Write(sphereRegion.CrossesDateline ? 180.0 : sphereRegion.LongitudeStart + sphereRegion.LongitudeSpan);
		writer.Write(sphereRegion.FurthestSouth);
		
		// Blocks are written in a fixed order, and kinds without features are left out.
		// GroundCover2 and Road3 are never written here, though the reader accepts them.
		WriteGeographyCore(writer, geography, ShapeGeographyType.SceneryLabel);
		WriteGeographyCore(writer, geography, ShapeGeographyType.GroundCover);
		WriteGeographyCore(writer, geography, ShapeGeographyType.River);
		WriteGeographyCore(writer, geography, ShapeGeographyType.Road);
		WriteGeographyCore(writer, geography, ShapeGeographyType.Railway);
		WriteGeographyCore(writer, geography, ShapeGeographyType.BuiltUp);
		WriteGeographyCore(writer, geography, ShapeGeographyType.Sand);
		WriteGeographyCore(writer, geography, newLand ? ShapeGeographyType.NewLand : ShapeGeographyType.Land);
		WriteGeographyCore(writer, geography, ShapeGeographyType.PowerLineScenery);
		WriteGeographyCore(writer, geography, ShapeGeographyType.GeographicalBorder);
		WriteGeographyCore(writer, geography, ShapeGeographyType.Coastline);
	}
	
	public static SphereRegion GetClippingRegion(Stream stream, ChartLoadingEnvironment loadingEnvironment)
	{
		// A stream too short for the key gives an empty region. A wrong key throws, whereas
		// ReadBinaryGeography returns null in the same case.
		if (stream.Length < 4)
			return SphereRegion.Empty;
		
		BinaryReader reader = new BinaryReader(stream, Encoding.UTF8);
		
		if (reader.ReadInt32() != BINARYKEY)
			throw new NotSupportedException();
		
		// Leaves the stream positioned just after the header.
		SphereRegion packageClipping = SphereRegion.FromWNES(reader.ReadDouble(), reader.ReadDouble(), reader.ReadDouble(), reader.ReadDouble());
		return packageClipping;
	}
	
	public static EntityPackage<GeographyEntity> ReadBinaryGeography(string filename, Stream stream, SphereRegion clippingRegion, float enforceLineComplexity, ChartLoadingEnvironment loadingEnvironment, bool tileOptimized)
	{
		// Returns null for a stream with no key or the wrong key, and an empty package when the
		// header lies outside a non-empty clipping region.
		if (stream.Length < 4)
			return null;
		
		BinaryReader reader = new BinaryReader(stream, Encoding.UTF8);
		
		if (reader.ReadInt32() != BINARYKEY)
			return null;
		
		List<GeographyEntity> resultItems = new List<GeographyEntity>();
		SphereRegion packageClipping = SphereRegion.FromWNES(reader.ReadDouble(), reader.ReadDouble(), reader.ReadDouble(), reader.ReadDouble());
		
		if (!clippingRegion.IsEmpty && !clippingRegion.IntersectsWith(packageClipping))
			return new(resultItems);
		
		while (stream.Position < stream.Length)
		{
			ShapeGeographyType type = (ShapeGeographyType)reader.ReadInt32();
			int size = reader.ReadInt32();
			// A block length past the end of the stream is rejected before any payload is read;
			// e.g. with 100 bytes left, a size of 120 throws.
			if (size < 0 || size > stream.Length - stream.Position)
				throw new InvalidDataException();
			// Start of the following block, used by the seek at the end of each pass.
			long nextBlock = stream.Position + size;
			
			// Each kind maps to an SkgEntityType for SkgLoader, which also receives the clipping
			// and line-complexity settings; a null result adds nothing. Types not listed fall
			// through without reading anything.
			switch (type)
			{
				case ShapeGeographyType.SceneryLabel:
				{
					EntityPackage<GeographyEntity> items = SkgLoader.LoadGeography(SkgEntityType.SceneryLabel, stream, clippingRegion, enforceLineComplexity, tileOptimized, loadingEnvironment);
					if (items != null) resultItems.AddRange(items.Entities);
					break;
				}
				case ShapeGeographyType.GroundCover:
				{
					EntityPackage<GeographyEntity> items = SkgLoader.LoadGeography(SkgEntityType.GroundCover, stream, clippingRegion, enforceLineComplexity, tileOptimized, loadingEnvironment);
					if (items != null) resultItems.AddRange(items.Entities);
					break;
				}
				case ShapeGeographyType.GroundCover2:
				{
					EntityPackage<GeographyEntity> items = SkgLoader.LoadGeography(SkgEntityType.GroundCover2, stream, clippingRegion, enforceLineComplexity, tileOptimized, loadingEnvironment);
					if (items != null) resultItems.AddRange(items.Entities);
					break;
				}
				case ShapeGeographyType.River:
				{
					EntityPackage<GeographyEntity> items = SkgLoader.LoadGeography(SkgEntityType.River2, stream, clippingRegion, enforceLineComplexity, tileOptimized, loadingEnvironment);
					if (items != null) resultItems.AddRange(items.Entities);
					break;
				}
				case ShapeGeographyType.PowerLineScenery:
				{
					EntityPackage<GeographyEntity> items = SkgLoader.LoadGeography(SkgEntityType.PowerLineScenery, stream, clippingRegion, enforceLineComplexity, tileOptimized, loadingEnvironment);
					if (items != null) resultItems.AddRange(items.Entities);
					break;
				}
				case ShapeGeographyType.Road:
				{
					EntityPackage<GeographyEntity> items = SkgLoader.LoadGeography(SkgEntityType.Road2, stream, clippingRegion, enforceLineComplexity, tileOptimized, loadingEnvironment);
					if (items != null) resultItems.AddRange(items.Entities);
					break;
				}
				case ShapeGeographyType.Road3:
				{
					EntityPackage<GeographyEntity> items = SkgLoader.LoadGeography(SkgEntityType.Road3, stream, clippingRegion, enforceLineComplexity, tileOptimized, loadingEnvironment);
					if (items != null) resultItems.AddRange(items.Entities);
					break;
				}
				case ShapeGeographyType.Railway:
				{	
					EntityPackage<GeographyEntity> items = SkgLoader.LoadGeography(SkgEntityType.Railway2, stream, clippingRegion, enforceLineComplexity, tileOptimized, loadingEnvironment);
					if (items != null) resultItems.AddRange(items.Entities);
					break;
				}
				case ShapeGeographyType.BuiltUp:
				{
					EntityPackage<GeographyEntity> items = SkgLoader.LoadGeography(SkgEntityType.BuiltUp, stream, clippingRegion, enforceLineComplexity, tileOptimized, loadingEnvironment);
					if (items != null) resultItems.AddRange(items.Entities);
					break;
				}
				case ShapeGeographyType.Sand:
				{
					EntityPackage<GeographyEntity> items = SkgLoader.LoadGeography(SkgEntityType.Sand, stream, clippingRegion, enforceLineComplexity, tileOptimized, loadingEnvironment);
					if (items != null) resultItems.AddRange(items.Entities);
					break;
				}
				// Both land tags decode as SkgEntityType.Land, so the newLand choice made on
				// writing is not visible in the result.
				case ShapeGeographyType.Land:
				case ShapeGeographyType.NewLand:
				{
					EntityPackage<GeographyEntity> items = SkgLoader.LoadGeography(SkgEntityType.Land, stream, clippingRegion, enforceLineComplexity, tileOptimized, loadingEnvironment);
					if (items != null)
					{
						resultItems.AddRange(items.Entities);
					}
					break;
				}
				case ShapeGeographyType.GeographicalBorder:
				{
					EntityPackage<GeographyEntity> items = SkgLoader.LoadGeography(SkgEntityType.GeographicalBorder, stream, clippingRegion, enforceLineComplexity, tileOptimized, loadingEnvironment);
					if (items != null) resultItems.AddRange(items.Entities);
					break;
				}
				case ShapeGeographyType.Coastline:
				{
					EntityPackage<GeographyEntity> items = SkgLoader.LoadGeography(SkgEntityType.Coastline, stream, clippingRegion, enforceLineComplexity, tileOptimized, loadingEnvironment);
					if (items != null) resultItems.AddRange(items.Entities);
					break;
				}
			}
			
			// Seeking to an absolute position realigns the stream however much SkgLoader read, and
			// it skips blocks of unlisted type.
			stream.Seek(nextBlock, SeekOrigin.Begin);
		}
		
		return new(resultItems);
	}
	
	/// <summary>
	/// Matches exact runtime type, so subclasses are excluded. GroundCover and GroundCover2, Road
	/// and Road3, and Land and NewLand each share one type, so whichever tag is written receives
	/// all features of that type.
	/// </summary>
	private static List<GeographyEntity> GetGeographyOfType(IEnumerable<GeographyEntity> geography, ShapeGeographyType type)
	{
		Type testType;
		switch (type)
		{
			case ShapeGeographyType.SceneryLabel:
				testType = typeof(NameLine);
				break;
			case ShapeGeographyType.GroundCover:
			case ShapeGeographyType.GroundCover2:
				testType = typeof(GroundCover);
				break;
			case ShapeGeographyType.River:
				testType = typeof(River);
				break;
			case ShapeGeographyType.Road:
			case ShapeGeographyType.Road3:
				testType = typeof(Road);
				break;
			case ShapeGeographyType.Railway:
				testType = typeof(Railway);
				break;
			case ShapeGeographyType.BuiltUp:
				testType = typeof(BuiltUpGeography);
				break;
			case ShapeGeographyType.Sand:
				testType = typeof(Sand);
				break;
			case ShapeGeographyType.Land:
			case ShapeGeographyType.NewLand:
				testType = typeof(TerrainGeography);
				break;
			case ShapeGeographyType.PowerLineScenery:
				testType = typeof(PowerLineScenery);
				break;
			case ShapeGeographyType.GeographicalBorder:
				testType = typeof(GeographicalBorder);
				break;
			case ShapeGeographyType.Coastline:
				testType = typeof(Coastline);
				break;
			default:
				throw new NotSupportedException();
		}
		
		List<GeographyEntity> resultItems = new List<GeographyEntity>();
		foreach (GeographyEntity item in geography)
		{
			if (item.GetType() == testType)
				resultItems.Add(item);
		}
		
		return resultItems;
	}
	
	/// <summary>
	/// A kind with no features writes nothing. The payload is built in a memory stream first so
	/// that its length can be written ahead of it, which the reader needs to find the next block.
	/// </summary>
	private static void WriteGeographyCore(BinaryWriter coreWriter, IEnumerable<GeographyEntity> input, ShapeGeographyType type)
	{
		List<GeographyEntity> items = GetGeographyOfType(input, type);
		if (items.Count == 0)
			return;
		
		coreWriter.Write((int)type);

		byte[] bytes;
		using (MemoryStream mem = new MemoryStream())
		{
			SkgLoader.WriteGeography(mem, items);
			bytes = mem.ToArray();
		}
		
		coreWriter.Write(bytes.Length);
		coreWriter.Write(bytes);
	}
}
