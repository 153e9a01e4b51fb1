/*
 * Reads and writes the binary geography container. Its layout is a 4-byte key, then a negative
 * format number and an entity count, then per-entity west/north/east/south extents, two offset
 * tables, a length-prefixed points blob, and finally a main part holding each entity's geometry
 * header and type-specific fields. WriteGeography builds this layout from a sequence of entities
 * that are all one kind. The LoadGeography overloads pick the entity type from a filename, then
 * either decode every record in order (LoadGeography7Fast) or use the extents to seek only to
 * records that meet a clipping region (LoadGeography7Slow). EnsureAvailable checks counts against
 * the stream length before buffers are rented from the loading environment's byte-array cache, and
 * each rented buffer goes back to that cache after decoding.
 */
using Garvelix.Mapping;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Text;

namespace Garvelix.Aviation.Loaders
{
	public static class SkgLoader
	{
		/// <summary>
		/// Magic number that WriteGeography writes first and that GetClippingRegion and
		/// LoadGeography check first; any other leading Int32 makes them throw
		/// NotSupportedException.
		/// </summary>
		private const int BINARYKEY = 0xABD52CE;

		#region ########### S H A R E D   W R I T I N G   C O D E ############

		/// <summary>
		/// Writes one geometry across two streams. mainWriter gets the optional vertical limits, an
		/// Int32 type tag and the counts; pointsWriter gets the double coordinates, latitude before
		/// longitude. The tags are 0 polygon, 1 polyline, 2 position, 3 polygon with start indices,
		/// 4 complex and 5 circle; any other geometry throws NotSupportedException.
		/// </summary>
		public static void WriteGeometryDoubles(
			BinaryWriter mainWriter,
			BinaryWriter pointsWriter,
			Geometry geometry,
			VerticalGeometry verticalGeometry)
		{
			// A null vertical geometry writes nothing, so a reader must know from context whether
			// four vertical positions precede the tag.
			if (verticalGeometry != null)
			{
				WriteVerticalPositionLegacy(mainWriter, verticalGeometry.Bottom);
				WriteVerticalPositionLegacy(mainWriter, verticalGeometry.BottomMax);
				WriteVerticalPositionLegacy(mainWriter, verticalGeometry.Top);
				WriteVerticalPositionLegacy(mainWriter, verticalGeometry.TopMax);
			}

			// A circle puts centre latitude, centre longitude and radius on the points stream (24
			// bytes) and only its tag on the main stream.
			if (geometry is CircleGeometry circleGeometry)
			{
				mainWriter.Write(5);
				pointsWriter.Write(circleGeometry.Centre.LatitudeInDegrees);
				pointsWriter.Write(circleGeometry.Centre.LongitudeInDegrees);
				pointsWriter.Write(circleGeometry.Radius);
				return;
			}
			else if (geometry is HolyPolygonGeometry holyPolygonGeometry)
			{
				// Two zero doubles precede the points on the points stream, and the start-index
				// list follows the point count on the main stream. For example, 10 points with 2
				// start indices give tag 3, then 10, 2 and the two indices on the main stream, and
				// 16 zero bytes followed by 160 bytes of points on the points stream.
				mainWriter.Write(3);
				pointsWriter.Write(0.0); // +8
				pointsWriter.Write(0.0); // +16
				mainWriter.Write(holyPolygonGeometry.Points.Length); // +4
				foreach (EarthPosition e in
				 holyPolygonGeometry.Points)
				{
					pointsWriter.Write(e.LatitudeInDegrees); // +8 each
					pointsWriter.Write(e.LongitudeInDegrees);
				}
				mainWriter.Write(holyPolygonGeometry.StartIndices.Length);
				foreach (int i in holyPolygonGeometry.StartIndices)
				{
					mainWriter.Write(i); // +4 Max
				}

			}
			else if (geometry is PolygonGeometry polygonGeometry)
			{
				// Same layout as the tag-3 branch, but without the start-index list.
				mainWriter.Write(0);
				pointsWriter.Write(0.0); // +8
				pointsWriter.Write(0.0); // +16
				mainWriter.Write(polygonGeometry.Points.Length); // +4
				foreach (EarthPosition e in
				 polygonGeometry.Points)
				{
					pointsWriter.Write(e.LatitudeInDegrees); // +8 each
					pointsWriter.Write(e.LongitudeInDegrees);
				}
			}
			else if (geometry is PolylineGeometry polylineGeometry)
			{
				// A polyline has no leading zero doubles, only its point count on the main stream
				// and 16 bytes per point.
				mainWriter.Write(1);
				mainWriter.Write(polylineGeometry.Points.Length);
				foreach (EarthPosition e in
				 polylineGeometry.Points)
				{
					pointsWriter.Write(e.LatitudeInDegrees); // +8
					pointsWriter.Write(e.LongitudeInDegrees);
				}
			}
			else if (geometry is PositionGeometry positionGeometry)
			{
				mainWriter.Write(2);
				pointsWriter.Write(positionGeometry.Position.LatitudeInDegrees); // +8 each
				pointsWriter.Write(positionGeometry.Position.LongitudeInDegrees);
			}
			else if (geometry is ComplexGeometry complexGeometry)
			{
				// Each step writes an Int32 of 0 for a plain step or 1 for an arc step, so the
				// step count alone does not fix how many doubles follow.
				mainWriter.Write(4);
				mainWriter.Write(complexGeometry.Steps.Length);
				foreach (ComplexGeometryStep step in complexGeometry.Steps)
				{
					ComplexGeometryArcStep arcStep = step as ComplexGeometryArcStep;
					mainWriter.Write(arcStep == null ? 0 : 1); // 1
					pointsWriter.Write(step.Point.LatitudeInDegrees); // +8
					pointsWriter.Write(step.Point.LongitudeInDegrees);

					// Arc steps add the direction as a bool on the main stream, plus radius and
					// end point (24 bytes) on the points stream; a reader must test the flag
					// before taking the extra doubles.
					if (arcStep != null)
					{
						mainWriter.Write(arcStep.Clockwise); // +1
						pointsWriter.Write(arcStep.Radius); // +8
						pointsWriter.Write(arcStep.ToPoint.LatitudeInDegrees); // +16
						pointsWriter.Write(arcStep.ToPoint.LongitudeInDegrees);
					}
				}
			}
			else
			{
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Encodes a vertical position as a type byte followed by an Int32 value. The two special
		/// values use type byte 1, with int.MaxValue for Unlimited and int.MinValue for Invalid;
		/// ReadVerticalPositionLegacy turns an Altitude type carrying those values back into the
		/// special positions.
		/// </summary>
		public static void WriteVerticalPositionLegacy(BinaryWriter mainWriter, VerticalPosition vp)
		{
			if (vp == VerticalPosition.Unlimited)
			{
				mainWriter.Write((byte)1);
				mainWriter.Write(int.MaxValue);
			}
			else if (vp == VerticalPosition.Invalid)
			{
				mainWriter.Write((byte)1);
				mainWriter.Write(int.MinValue);
			}
			else
			{
				mainWriter.Write((byte)vp.Type);
				mainWriter.Write(vp.Value);
			}
		}

		#endregion ######### S H A R E D   W R I T I N G   C O D E ##########

		#region #################### G E O M E T R Y ######################

		/// <summary>
		/// Serializes a sequence of entities of one kind. The first entity chooses the type for the
		/// whole sequence, so a later entity of another class fails its cast in the switch below.
		/// The sequence is enumerated three times (count, extents, records), so it must yield the
		/// same items in the same order each time.
		/// </summary>
		public static void WriteGeography(Stream stream, IEnumerable<GeographyEntity> entities)
		{
			BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8);
			GeographyEntity first = null;
			foreach (var item in entities)
			{
				first = item;
				break;
			}
			// An empty sequence still produces a readable file: the key, an Int32 0 where the
			// count goes, and one more 0. The loaders return an empty package as soon as they read
			// a count of 0.
			if (first == null)
			{
				writer.Write(BINARYKEY);
				writer.Write(0);
				writer.Write(0);
				Console.WriteLine("No entities found!");
				return;
			}
			SkgEntityType type;
			// The class of the first entity decides which switch case below writes each entity's
			// extra fields; for example, a Road is written as Road2, with its type byte and
			// median.
			if (first is TerrainGeography)
				type = SkgEntityType.Land;
			else if (first is BuiltUpGeography)
				type = SkgEntityType.BuiltUp;
			else if (first is Railway)
				type = SkgEntityType.Railway2;
			else if (first is Road)
				type = SkgEntityType.Road2;
			else if (first is River)
				type = SkgEntityType.River2;
			else if (first is TreesGeography)
				type = SkgEntityType.Trees;
			else if (first is Sand)
				type = SkgEntityType.Sand;
			else if (first is NameLine)
				type = SkgEntityType.SceneryLabel;
			else if (first is GroundCover)
				type = SkgEntityType.GroundCover;
			else if (first is PowerLineScenery)
				type = SkgEntityType.PowerLineScenery;
			else if (first is GeographicalBorder)
				type = SkgEntityType.GeographicalBorder;
			else if (first is Coastline)
				type = SkgEntityType.Coastline;
			else
				throw new NotSupportedException();
			writer.Write(BINARYKEY);

			int format = 2;

			// in fact, let's make it absolute: always use format 2

			int count = SerializationUtilities.GetEnumCount(entities);
			// A format of 2 or more is marked by writing its negation where a format-1 file holds
			// the count. Readers see a negative value and read the real count next; for example,
			// -2 is followed by 350.
			if (format >= 2)
			{
				writer.Write(-format);
				writer.Write(count);
			}
			else
				writer.Write(count);
			if (format == 2)
			{
				// Extents are stored as four floats per entity in west, north, east, south order,
				// 16 bytes each. A region crossing the dateline is widened to the full longitude
				// range: a start of 170 with span 20 is stored as -180 and 180, not 170 and 190.
				float[] ranges = new float[count * 4];
				int i = 0;
				foreach (GeographyEntity entity in entities)
				{
					SphereRegion extent = entity.Geometry.ClippingRegion;
					ranges[i * 4 + 0] = (float)(extent.CrossesDateline ? -180f : extent.LongitudeStart);
					ranges[i * 4 + 1] = (float)extent.FurthestNorth;
					ranges[i * 4 + 2] = (float)(extent.CrossesDateline ? 180f : extent.LongitudeStart + extent.LongitudeSpan);
					ranges[i++ * 4 + 3] = (float)extent.FurthestSouth;
				}
				// Buffer.BlockCopy turns the whole float array into raw bytes in one copy, the
				// form that the readers cast back with MemoryMarshal.
				byte[] bytes = new byte[ranges.Length * 4];
				Buffer.BlockCopy(ranges, 0, bytes, 0, bytes.Length);
				writer.Write(bytes);
			}
			else
			{
				double[] ranges = new double[count * 4];
				int i = 0;
				foreach (GeographyEntity entity in entities)
				{
					SphereRegion extent = entity.Geometry.ClippingRegion;
					ranges[i * 4 + 0] = extent.CrossesDateline ? -180.0 : extent.LongitudeStart;
					ranges[i * 4 + 1] = extent.FurthestNorth;
					ranges[i * 4 + 2] = extent.CrossesDateline ? +180.0 : extent.LongitudeStart + extent.LongitudeSpan;
					ranges[i++ * 4 + 3] = extent.FurthestSouth;
				}
				byte[] bytes = new byte[ranges.Length * 8];
				Buffer.BlockCopy(ranges, 0, bytes, 0, bytes.Length);
				writer.Write(bytes);
			}
			// data holds each entity's offset into the main part and geometryData its offset into
			// the points blob, both taken before the entity is written; LoadGeography7Slow uses
			// them to seek straight to one record.
			int[] data = new int[count];
			int[] geometryData = new int[count];
			byte[] textData;
			byte[] geometryHeaderBytes;
			// Both parts are built in memory because the offset tables come before them in the
			// file but are only known once every record has been written.
			using (MemoryStream mainPartStream = new MemoryStream())
			using (MemoryStream textPartStream = new MemoryStream())
			using (BinaryWriter mainWriter = new BinaryWriter(mainPartStream))
			using (BinaryWriter pointsWriter = new BinaryWriter(textPartStream))
			{
				int index = 0;
				foreach (GeographyEntity entity in entities)
				{
					data[index] = (int)mainPartStream.Position;
					geometryData[index] = (int)textPartStream.Position;

					// Format 2 writes the geometry through FloatGeometryLoader, so the points blob
					// holds floats, the element type the loaders cast it to.
					if (format == 2)
						FloatGeometryLoader.WriteGeometryFloats(mainWriter, pointsWriter, entity.Geometry, null);
					else
						WriteGeometryDoubles(mainWriter, pointsWriter, entity.Geometry, null);

					switch (type)
					{
						case SkgEntityType.Land:
							var land = (TerrainGeography)entity;
							// Data is written only when GetSerializeString reports through
							// needsData that it is required.
							mainWriter.Write(land.GetSerializeString(out var needsData));
							if (needsData)
								mainWriter.Write(land.Data);
							break;

						// These kinds write nothing beyond their geometry.
						case SkgEntityType.Lake:
						case SkgEntityType.BuiltUp:
						case SkgEntityType.River:
						case SkgEntityType.Trees:
						case SkgEntityType.Sand:
						case SkgEntityType.Coastline:
							break;

						case SkgEntityType.River2:

							var river = (River)entity;
							mainWriter.Write((byte)river.Type);

							break;

						case SkgEntityType.PowerLineScenery:

							// Power-line entities carry a fixed Int32 0 after the geometry and no
							// other fields.
							mainWriter.Write(0);

							break;

						case SkgEntityType.Railway:
							Railway railwayGeography = (Railway)entity;
							bool tunnel = (railwayGeography.Flags & RailwayFlags.Tunnel) == RailwayFlags.Tunnel;
							mainWriter.Write(tunnel);
							break;
						case SkgEntityType.Railway2:
							Railway railway2Geography = (Railway)entity;
							mainWriter.Write((byte)railway2Geography.Flags); // Write enum-as-byte
							break;

						case SkgEntityType.Road:
							mainWriter.Write(((Road)entity).Median);
							break;
						case SkgEntityType.Road2:
							Road road2 = (Road)entity;
							mainWriter.Write((byte)road2.Type);
							mainWriter.Write(road2.Median);
							break;
						case SkgEntityType.Road3:
							Road road3 = (Road)entity;
							mainWriter.Write(road3.Data);
							break;

						case SkgEntityType.SceneryLabel:
							NameLine nameLine = (NameLine)entity;
							// A label writes its type byte and then the entity name as a
							// length-prefixed string, UTF-8 by BinaryWriter's default.
							mainWriter.Write((byte)nameLine.Type); // Write enum-as-byte
							mainWriter.Write(entity.Name);
							break;
						case SkgEntityType.GroundCover:
							GroundCover groundCover = (GroundCover)entity;
							mainWriter.Write((byte)groundCover.Type); // Write enum-as-byte
							break;
						case SkgEntityType.GroundCover2:
							GroundCover groundCover2 = (GroundCover)entity;
							mainWriter.Write(groundCover2.Data);
							break;

						case SkgEntityType.GeographicalBorder:
							mainWriter.Write(((GeographicalBorder)entity).Name);
							break;

						default:
							throw new NotSupportedException();
					}

					index++;
				}
				geometryHeaderBytes = mainPartStream.ToArray();
				textData = textPartStream.ToArray();
			}
			// After the extents, the file holds the main-part offset table, the points offset
			// table, the points blob with its Int32 length, and then the main part, which runs to
			// the end of what is written.
			byte[] byteData = new byte[data.Length * 4];
			Buffer.BlockCopy(data, 0, byteData, 0, byteData.Length);
			writer.Write(byteData);

			byteData = new byte[geometryData.Length * 4];
			Buffer.BlockCopy(geometryData, 0, byteData, 0, byteData.Length);
			writer.Write(byteData);

			writer.Write(textData.Length);
			writer.Write(textData);

			writer.Write(geometryHeaderBytes);
		}

		/// <summary>
		/// Loads every entity: an empty clipping region and NaN line complexity route the call to
		/// LoadGeography7Fast.
		/// </summary>
		public static EntityPackage<GeographyEntity> LoadGeography(string filename, Stream stream, ChartLoadingEnvironment loadingEnvironment)
		{
			return LoadGeography(filename, stream, SphereRegion.Empty, float.NaN, loadingEnvironment);
		}

		public static EntityPackage<GeographyEntity> LoadGeography(
			string filename,
			Stream stream,
			SphereRegion clippingRegion,
			float enforceLineComplexity,
			ChartLoadingEnvironment loadingEnvironment)
		{
			// Get the pure filename (like "TRAIN.ROADS2") and extract the extension manually.
			// This allows getting the correct type for everything case on the planet
			// where cities are called by the same name as the data types. Huzzah!!
			string singleName = Path.GetFileNameWithoutExtension(filename);
			// The type comes from the extension left after Path.GetFileNameWithoutExtension
			// removes the last one, so "AREA.LAND.bin" gives ".LAND". A bare name of "WORLD" is
			// also treated as land, and any other extension yields an empty package without
			// reading the stream.
			SkgEntityType type;
			if (singleName == "WORLD")
				type = SkgEntityType.Land;
			else
				switch (Path.GetExtension(singleName).ToUpper(CultureInfo.InvariantCulture))
				{
					case ".LAND":
						type = SkgEntityType.Land;
						break;
					default:
						return new EntityPackage<GeographyEntity>(new GeographyEntity[0]);
				}
			return LoadGeography(type, stream, clippingRegion, enforceLineComplexity, false, loadingEnvironment);
		}

		/// <summary>
		/// Computes the union of all stored extents without decoding any geometry, reading the
		/// extent table in chunks of 512 entities through a rented buffer. An empty stream gives
		/// SphereRegion.Empty, and so does any format other than 2, whose extents are not read
		/// here.
		/// </summary>
		public static SphereRegion GetClippingRegion(Stream stream, ChartLoadingEnvironment loadingEnvironment)
		{
			if (stream.Length == 0)
			{
				return SphereRegion.Empty;
			}
			BinaryReader reader = new BinaryReader(stream);
			if (reader.ReadInt32() != BINARYKEY)
			{
				throw new NotSupportedException();
			}

			int format = 1;
			int count = reader.ReadInt32();
			if (count < 0)
			{
				format = -count;
				count = reader.ReadInt32();
			}
			SphereRegion region = SphereRegion.Empty;
			if (format == 2)
			{
				EnsureAvailable(reader.BaseStream, count, 4 * 4);
				byte[] wneSArr = loadingEnvironment.ByteArrayCache.Rent(512 * 4 * sizeof(float));
				// j starts at the chunk end so the first iteration loads a chunk; each chunk holds
				// up to 512 entities of 4 floats, 8192 bytes.
				int j = 512 * 4;
				ReadOnlySpan<float> wneS = null;
				for (int i = 0; i < count; i++)
				{
					if (j >= 512 * 4)
					{
						// The last chunk may be partial: 1300 entities load as chunks of 512, 512
						// and 276 entries, and the loop ends before j reaches the unread tail of
						// the buffer.
						int byteCount = Math.Min(count - i, 512);
						reader.BaseStream.Read(wneSArr, 0, byteCount * 4 * 4);
						wneS = MemoryMarshal.Cast<byte, float>(wneSArr);
						j = 0;
					}
					var extent = SphereRegion.FromWNES(wneS[j], wneS[j + 1], wneS[j + 2], wneS[j + 3]);
					j += 4;
					// The first extent seeds the union directly instead of being joined with the
					// empty starting region.
					region = region.IsEmpty ? extent : SphereRegion.Union(region, extent);
				}
				loadingEnvironment.ByteArrayCache.Return(wneSArr);
			}
			return region;
		}

		/// <summary>
		/// Dispatches on the clipping region. An empty region loads everything; tileOptimized loads
		/// everything and then drops entities whose extents miss the region; otherwise only
		/// intersecting records are read. An empty stream returns null rather than an empty
		/// package, so callers must handle both.
		/// </summary>
		internal static EntityPackage<GeographyEntity> LoadGeography(
			SkgEntityType type,
			Stream stream,
			SphereRegion clippingRegion,
			float enforceLineComplexity,
			bool tileOptimized,
			ChartLoadingEnvironment loadingEnvironment)
		{
			BinaryReader reader = new BinaryReader(stream);
			if (reader.BaseStream.Length == 0)
			{
				return null;
			}
			if (reader.ReadInt32() != BINARYKEY)
			{
				throw new NotSupportedException();
			}
			if (clippingRegion.IsEmpty)
			{
				return LoadGeography7Fast(type, reader, loadingEnvironment);
			}
			else if (tileOptimized)
			{
				// In tile-optimized format, we know such a file has little enough data
				// to not have to worry about optimizations – we assume each leaf tile
				// holds a reasonable number in itself.
				// As such, we LoadGeography7Fast and remove the few outside bounds.
				EntityPackage<GeographyEntity> package = LoadGeography7Fast(type, reader, loadingEnvironment);
				List<GeographyEntity> list = new List<GeographyEntity>(package.Entities);
				list.RemoveAll(p => !p.Geometry.ClippingRegion.IntersectsWith(clippingRegion));
				var result = new EntityPackage<GeographyEntity>(list);
				// The filtered package copies Filename and User from the full one.
				result.Filename = package.Filename;
				result.User = package.User;
				return result;
			}
			else
			{
				var r = LoadGeography7Slow(type, reader, clippingRegion, enforceLineComplexity, loadingEnvironment);
				return r;
			}
		}

		/// <summary>
		/// Reads only the entities whose extent intersects scope. Three cursors walk the extent
		/// table, the main-part offset table and the points offset table together, advancing 16, 4
		/// and 4 bytes per entity. For each hit, the method seeks into the points blob and the main
		/// part and hands both to FloatGeometryLoader.CreateEntityCore.
		/// </summary>
		private static EntityPackage<GeographyEntity> LoadGeography7Slow(
			SkgEntityType type,
			BinaryReader reader,
			SphereRegion scope,
			float enforceLineComplexity,
			ChartLoadingEnvironment loadingEnvironment)
		{
			int format = 1;
			int count = reader.ReadInt32();
			if (count == 0)
				return new EntityPackage<GeographyEntity>(new GeographyEntity[0]);
			if (count < 0)
			{
				format = -count;
				count = reader.ReadInt32();
			}
			if (format == 2)
			{
				// Each entity needs 24 bytes across the extent table and the two offset tables, so
				// count is checked against the remaining length before any position is computed;
				// 1000 entities need 24000 bytes.
				EnsureAvailable(reader.BaseStream, count, 4 * 4 + 4 + 4);
				List<GeographyEntity> entities = new List<GeographyEntity>(count);
				long geometryHeadersPosition = reader.BaseStream.Position;
				// Table positions follow from count alone. With 100 entities, the main-part
				// offsets start 1600 bytes after the extents, the points offsets 400 bytes later,
				// and the blob length 400 bytes after that.
				long geometryDataPointersPosition = geometryHeadersPosition + count * 4 * 4;
				long geometryTextPointersPosition = geometryDataPointersPosition + count * 4;
				long textBlobSizeCasingPosition = geometryTextPointersPosition + count * 4;
				long textBlobPosition = textBlobSizeCasingPosition + 4;

				reader.BaseStream.Seek(textBlobSizeCasingPosition, SeekOrigin.Begin);
				int textBlobSize = reader.ReadInt32();
				EnsureAvailable(reader.BaseStream, textBlobSize, 1);
				long geometryHeadersPortionPosition = textBlobPosition + textBlobSize;

				reader.BaseStream.Seek(geometryHeadersPortionPosition, SeekOrigin.Begin);
				// One cast to wneS, basically a float*, each read through a slightly different index thanks to a running "i".
				// Reduces the number of calls that Cast has to make. Huzzah!
				byte[] wneSArr = loadingEnvironment.ByteArrayCache.Rent(512 * 4 * sizeof(float));
				int j = 512 * 4;
				ReadOnlySpan<float> wneS = null;
				byte[] ptrArr = loadingEnvironment.ByteArrayCache.Rent(512 * sizeof(int));
				// k starts beyond any chunk size so the first iteration loads offsets, just as j
				// does for extents.
				int k = int.MaxValue;
				ReadOnlySpan<int> ptr = null;
				for (int i = 0; i < count; i++)
				{
					if (j >= 512 * 4)
					{
						// Each reload seeks to the running geometryHeadersPosition, which points
						// at entity i's extent, because seeks made for earlier hits have moved the
						// stream.
						reader.BaseStream.Seek(geometryHeadersPosition, SeekOrigin.Begin);
						int byteCount = Math.Min(count - i, 512);
						reader.BaseStream.Read(wneSArr, 0, byteCount * 4 * 4);
						wneS = MemoryMarshal.Cast<byte, float>(wneSArr);
						j = 0;
					}
					var extent = SphereRegion.FromWNES(wneS[j], wneS[j + 1], wneS[j + 2], wneS[j + 3]);
					j += 4;
					if (k >= 512)
					{
						reader.BaseStream.Seek(geometryDataPointersPosition, SeekOrigin.Begin);
						int byteCount = Math.Min(count - i, 512);
						reader.BaseStream.Read(ptrArr, 0, byteCount * 4);
						ptr = MemoryMarshal.Cast<byte, int>(ptrArr);
						k = 0;
					}
					int ptrData = ptr[k++];
					if (extent.IntersectsWith(scope))
					{
						// The points offsets are read one by one rather than in chunks, and the
						// next entity's offset gives this record's size.
						reader.BaseStream.Seek(geometryTextPointersPosition, SeekOrigin.Begin);
						int geometryDataPos = reader.ReadInt32();
						int byteSize;
						if (i < count - 1)
						{
							int nextGeometryDataPos = reader.ReadInt32();
							byteSize = nextGeometryDataPos - geometryDataPos;
						}
						else
						{
							// The last record runs to the end of the blob: this expression equals
							// textBlobSize - geometryDataPos, so a 4000-byte blob with a final
							// offset of 3600 gives 400 bytes.
							byteSize = (int)(geometryHeadersPortionPosition - geometryDataPos - textBlobPosition);
						}
						// Offsets and size come from the file, so they are checked to keep the
						// points read inside the blob; a bad record raises InvalidDataException.
						if (geometryDataPos < 0 || ptrData < 0 || byteSize < 0 || byteSize > textBlobSize - geometryDataPos)
						{
							throw new InvalidDataException();
						}

						reader.BaseStream.Seek(textBlobPosition + geometryDataPos, SeekOrigin.Begin);

						int currentIndex = 0;
						// currentIndex starts at 0 because currentData holds only this record's
						// floats, byteSize / 4 of them.
						var currentData = loadingEnvironment.ReadFloatsFromStream(reader.BaseStream, byteSize / 4);
						// CreateEntityCore receives the reader positioned at this record's
						// main-part bytes, together with the record's floats.
						reader.BaseStream.Seek(geometryHeadersPortionPosition + ptrData, SeekOrigin.Begin);
						var entity = FloatGeometryLoader.CreateEntityCore(reader, extent, currentData, ref currentIndex, type, enforceLineComplexity, loadingEnvironment);
						entities.Add(entity);
					}

					// The cursors advance for every entity, hit or not, so they stay aligned with
					// i.
					geometryHeadersPosition += 4 * 4;
					geometryDataPointersPosition += 4;
					geometryTextPointersPosition += 4;
				}
				loadingEnvironment.ByteArrayCache.Return(wneSArr);
				loadingEnvironment.ByteArrayCache.Return(ptrArr);
				return new EntityPackage<GeographyEntity>(entities);
			}
			else
			{
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Decodes every entity in file order without using the offset tables. It reads the whole
		/// extent table, skips both offset tables (count * 8 bytes) and reads the whole points
		/// blob, which leaves the reader at the start of the main part. Each CreateEntityCore call
		/// then takes its record from the reader and from the blob through the shared currentIndex,
		/// so records must appear in the same order in both parts.
		/// </summary>
		private static EntityPackage<GeographyEntity> LoadGeography7Fast(SkgEntityType type, BinaryReader reader, ChartLoadingEnvironment loadingEnvironment)
		{
			int format = 1;
			int count = reader.ReadInt32();
			if (count == 0)
				return new EntityPackage<GeographyEntity>(new GeographyEntity[0]);
			if (count < 0)
			{
				format = -count;
				count = reader.ReadInt32();
			}
			if (format == 2)
			// Just read all of it :) We're currently reading from the beginning...
			{
				EnsureAvailable(reader.BaseStream, count, 4 * 4 + 4 + 4);
				byte[] wneS = loadingEnvironment.ByteArrayCache.Rent(count * 4 * sizeof(float));
				reader.BaseStream.Read(wneS, 0, count * 4 * 4);
				Span<float> wneSData = MemoryMarshal.Cast<byte, float>(wneS);
				reader.BaseStream.Seek(count * 8, SeekOrigin.Current);

				int textBlobSize = reader.ReadInt32();
				EnsureAvailable(reader.BaseStream, textBlobSize, 1);
				byte[] textBlob = loadingEnvironment.ByteArrayCache.Rent(textBlobSize);
				reader.BaseStream.Read(textBlob, 0, textBlobSize);
				// The cast is limited to textBlobSize bytes, so the floats given to
				// CreateEntityCore end where the blob ends, whatever the rented array's length.
				Span<float> textBlobData = MemoryMarshal.Cast<byte, float>(textBlob.AsSpan(0, textBlobSize));

				var entities = new GeographyEntity[count];
				int currentIndex = 0;
				for (int i = 0; i < count; i++)
				{
					int index = i * 4;
					var extent = SphereRegion.FromWNES(wneSData[index], wneSData[index + 1], wneSData[index + 2], wneSData[index + 3]);
					var entity = FloatGeometryLoader.CreateEntityCore(reader, extent, textBlobData, ref currentIndex, type, float.NaN, loadingEnvironment);
					entities[i] = entity;
				}

				loadingEnvironment.ByteArrayCache.Return(textBlob);
				loadingEnvironment.ByteArrayCache.Return(wneS);

				return new EntityPackage<GeographyEntity>(entities);
			}
			else
			{
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Throws InvalidDataException unless count items of bytesPerItem bytes fit in what remains
		/// of the stream. The int.MaxValue division check keeps count * bytesPerItem within Int32
		/// range; with bytesPerItem 16, at most 134217727 items pass.
		/// </summary>
		private static void EnsureAvailable(Stream stream, long count, int bytesPerItem)
		{
			if (count < 0 || count > int.MaxValue / bytesPerItem || count * bytesPerItem > stream.Length - stream.Position)
			{
				throw new InvalidDataException();
			}
		}

		/// <summary>
		/// Reads the four positions left to right, the order in which WriteGeometryDoubles writes
		/// Bottom, BottomMax, Top and TopMax.
		/// </summary>
		public static VerticalGeometry ReadVerticalGeometry(BinaryReader reader)
		{
			return new VerticalGeometry(
				ReadVerticalPositionLegacy(reader),
				ReadVerticalPositionLegacy(reader),
				ReadVerticalPositionLegacy(reader),
				ReadVerticalPositionLegacy(reader));
		}

		/// <summary>
		/// Reverses WriteVerticalPositionLegacy: an Altitude type with int.MinValue or int.MaxValue
		/// becomes Invalid or Unlimited, and any other pair becomes a plain position.
		/// </summary>
		public static VerticalPosition ReadVerticalPositionLegacy(BinaryReader reader)
		{
			VerticalPositionType type = (VerticalPositionType)reader.ReadByte();
			int value = reader.ReadInt32();
			if (type == VerticalPositionType.Altitude && value == int.MinValue)
				return VerticalPosition.Invalid;
			if (type == VerticalPositionType.Altitude && value == int.MaxValue)
				return VerticalPosition.Unlimited;
			return new VerticalPosition(type, value);
		}

		/// <summary>
		/// Reads pointCount pairs of doubles, 16 bytes each, through a rented buffer; the second
		/// double of each pair is passed as the first EarthPosition constructor argument.
		/// </summary>
		public static EarthPosition[] ReadPoints(Stream stream, int pointCount, ChartLoadingEnvironment loadingEnvironment)
		{
			byte[] bytes = loadingEnvironment.ByteArrayCache.Rent(pointCount * sizeof(double) * 2);
			VisualReportingPointLoader.ReadBlock(stream, bytes, pointCount * sizeof(double) * 2);
			Span<double> points = MemoryMarshal.Cast<byte, double>(bytes);
			EarthPosition[] result = new EarthPosition[pointCount];
			for (int i = 0; i < result.Length; i++)
				result[i] = new EarthPosition(points[i * 2 + 1], points[i * 2]);
			loadingEnvironment.ByteArrayCache.Return(bytes);
			return result;
		}
	}
	#endregion ################# G E O M E T R Y ####################
}
