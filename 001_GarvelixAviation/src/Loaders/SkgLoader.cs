/*
 * Reads and writes SKG binary files that each hold a list of geography entities of one kind. The
 * writer emits a key, a version marker and count, one bounding box per entity, two offset tables,
 * a points array and then a geometry block. Geometry structure and attributes go to one stream and
 * coordinates to another, and the offsets link the two. The loaders check the key and then either
 * decode every entity in one pass or seek per entity and decode only those whose box meets a
 * clipping region. Version 2 stores floats and goes through FloatGeometryLoader; version 1 stores
 * doubles and is decoded here by CreateEntityCore, ReadGeometry7 and ReadPoints7.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Garvelix.Mapping;

namespace Garvelix.Aviation.Loaders
{
	/// <summary>
	/// Loader capable of loading and writing SKG files of geography entities.
	/// </summary>
	public static class SkgLoader
	{
		/// <summary>
		/// Four-byte marker that opens every file; LoadGeography throws NotSupportedException when
		/// the first Int32 of the stream differs from it.
		/// </summary>
		private const int BINARYKEY = 180179662;

		/// <summary>
		/// Writes raw geometry in the version 1.x format.
		/// </summary>
		/// <param name="mainWriter">Writer representing the stream to write the structure to.</param>
		/// <param name="pointsWriter">Writer representing the stream to write the coordinates to.</param>
		/// <param name="geometry">Object representing the geometry.</param>
		/// <param name="verticalGeometry">Optional vertical geometry written before the geometry.</param>
		public static void WriteGeometryDoubles(BinaryWriter mainWriter, BinaryWriter pointsWriter, Geometry geometry, VerticalGeometry verticalGeometry)
		{
			// The four positions go to the structure stream, each as a type byte and a 4-byte
			// value written by WriteVerticalPositionLegacy, in the order ReadVerticalGeometry
			// reads them back; WriteGeography always passes null, so its files carry no heights.
			if (verticalGeometry != null)
			{
				// Write the vertical positions if a vertical geometry is supplied.
				WriteVerticalPositionLegacy(mainWriter, verticalGeometry.Bottom);
				WriteVerticalPositionLegacy(mainWriter, verticalGeometry.BottomMax);
				WriteVerticalPositionLegacy(mainWriter, verticalGeometry.Top);
				WriteVerticalPositionLegacy(mainWriter, verticalGeometry.TopMax);
			}

			// Each geometry kind writes an int type code to the structure stream and its
			// coordinates to the points stream; the codes here are 5 circle, 3
			// HolyPolygonGeometry, 0 polygon, 1 polyline, 2 position, 4 complex. The first
			// matching cast writes and returns.
			CircleGeometry circleGeometry = geometry as CircleGeometry;
			if (circleGeometry != null)
			{
				mainWriter.Write((int)5);
				// A circle puts latitude, longitude and radius in the points stream and only its
				// code in the structure stream.
				pointsWriter.Write(circleGeometry.Centre.LatitudeInDegrees);
				pointsWriter.Write(circleGeometry.Centre.LongitudeInDegrees);
				pointsWriter.Write(circleGeometry.Radius);
				return;
			}

			HolyPolygonGeometry holyPolygonGeometry = geometry as HolyPolygonGeometry;
			if (holyPolygonGeometry != null)
			{
				mainWriter.Write((int)3);
				// ReadGeometry7 skips these two placeholder doubles by advancing its index by two
				// before reading the points.
				pointsWriter.Write((double)0); //backward compatibility
				pointsWriter.Write((double)0); //backward compatibility
				// The point count goes to the structure stream while the pairs go to the points
				// stream, so a reader must consume both streams in step.
				mainWriter.Write(holyPolygonGeometry.Points.Length);
				foreach (EarthPosition point in holyPolygonGeometry.Points)
				{
					pointsWriter.Write(point.LatitudeInDegrees);
					pointsWriter.Write(point.LongitudeInDegrees);
				}
				// The start indices follow as a count and then each int, all in the structure
				// stream.
				mainWriter.Write(holyPolygonGeometry.StartIndices.Length);
				foreach (int index in holyPolygonGeometry.StartIndices)
					mainWriter.Write(index);
				return;
			}

			PolygonGeometry polygonGeometry = geometry as PolygonGeometry;
			if (polygonGeometry != null)
			{
				mainWriter.Write((int)0);
				pointsWriter.Write((double)0);//backward compatibility
				pointsWriter.Write((double)0);//backward compatibility
				// Same layout as the HolyPolygonGeometry case, without the start-index table.
				mainWriter.Write(polygonGeometry.Points.Length);
				foreach (EarthPosition point in polygonGeometry.Points)
				{
					pointsWriter.Write(point.LatitudeInDegrees);
					pointsWriter.Write(point.LongitudeInDegrees);
				}
				return;
			}

			PolylineGeometry polylineGeometry = geometry as PolylineGeometry;
			if (polylineGeometry != null)
			{
				// Polylines carry no placeholder doubles, so their pairs start right at the
				// entity's points offset.
				mainWriter.Write((int)1);
				mainWriter.Write(polylineGeometry.Points.Length);
				foreach (EarthPosition point in polylineGeometry.Points)
				{
					pointsWriter.Write(point.LatitudeInDegrees);
					pointsWriter.Write(point.LongitudeInDegrees);
				}
				return;
			}

			PositionGeometry posGeometry = geometry as PositionGeometry;
			if (posGeometry != null)
			{
				// A position writes only its code to the structure stream; its single pair goes to
				// the points stream with no count.
				mainWriter.Write((int)2);
				pointsWriter.Write(posGeometry.Position.LatitudeInDegrees);
				pointsWriter.Write(posGeometry.Position.LongitudeInDegrees);
				return;
			}

			ComplexGeometry complexGeometry = geometry as ComplexGeometry;
			if (complexGeometry != null)
			{
				mainWriter.Write((int)4);
				// Per step: an int flag (1 for an arc, 0 otherwise) in the structure stream, then
				// the step point pair; an arc adds its Clockwise bool to the structure stream and
				// radius plus end point to the points stream. A plain step thus costs 16 bytes of
				// points, an arc 40.
				mainWriter.Write(complexGeometry.Steps.Length);
				foreach (ComplexGeometryStep step in complexGeometry.Steps)
				{
					ComplexGeometryArcStep arcStep = step as ComplexGeometryArcStep;
					mainWriter.Write(arcStep != null
						? 1
						: 0);

					pointsWriter.Write(step.Point.LatitudeInDegrees);
					pointsWriter.Write(step.Point.LongitudeInDegrees);

					if (arcStep != null)
					{
						mainWriter.Write(arcStep.Clockwise);

						pointsWriter.Write(arcStep.Radius);
						pointsWriter.Write(arcStep.ToPoint.LatitudeInDegrees);
						pointsWriter.Write(arcStep.ToPoint.LongitudeInDegrees);
					}
				}
				return;
			}

			// Reached when no cast above matched, which includes a null geometry.
			throw new NotSupportedException();
		}

		/// <summary>
		/// Writes one vertical position as a type byte followed by its value; the two special
		/// positions are written as type 1 with Int32 max or min, and ReadVerticalPositionLegacy
		/// turns those back into Unlimited or Invalid only when the byte decodes to FeetMsl.
		/// </summary>
		public static void WriteVerticalPositionLegacy(BinaryWriter mainWriter, VerticalPosition vp)
		{
			if (vp == VerticalPosition.Unlimited)
			{
				// Legacy support
				mainWriter.Write((byte)1);
				mainWriter.Write(int.MaxValue);
			}
			else if (vp == VerticalPosition.Invalid)
			{
				// Legacy support
				mainWriter.Write((byte)1);
				mainWriter.Write(int.MinValue);
			}
			else
			{
				// First byte is the unit of the height value in the next 4 bytes
				mainWriter.Write((byte)vp.Type);
				mainWriter.Write(vp.Value);
			}
		}

		/// <summary>
		/// All entities must be of the kind of the first one. The sequence is enumerated several
		/// times (first item, count, boxes, geometry), so it must yield the same entities in the
		/// same order on each pass for boxes and offsets to line up. Version 2 layout: key, -2,
		/// count, n boxes of four floats, n geometry offsets, n point offsets, points length,
		/// points bytes, geometry bytes.
		/// </summary>
		public static void WriteGeography(Stream stream, IEnumerable<GeographyEntity> entities)
		{
			// The writer is never disposed, so the caller's stream is left open.
			BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8);
			// Get a sample entity to see what type we are dealing with
			GeographyEntity firstEntity = null;
			// Only the first item is inspected; the loop breaks at once.
			foreach (var entity in entities)
			{
				firstEntity = entity;
				break;
			}

			// An empty sequence produces key, 0, 0: the loaders read the first 0 as a non-negative
			// count (version 1, no entities) and the second as a zero-length points array.
			if (firstEntity == null)
			{
				writer.Write(BINARYKEY);
				writer.Write((int)0);
				writer.Write((int)0);
				System.Console.WriteLine("No entities found!");
				return;
			}

			// The file kind comes from the first entity's class; later entities are cast to the
			// class this kind implies in the switch below, so a mixed sequence fails with an
			// invalid cast. Road, River and Railway map to Road2, River2 and Railway, which fixes
			// the attributes written after each geometry.
			SkgEntityType type;
			if (firstEntity is TerrainGeography)
				type = SkgEntityType.Land;
			else if (firstEntity is BuiltUpGeography)
				type = SkgEntityType.BuiltUp;
			else if (firstEntity is Railway)
				type = SkgEntityType.Railway;
			else if (firstEntity is Road)
				type = SkgEntityType.Road2;
			else if (firstEntity is River)
				type = SkgEntityType.River2;
			else if (firstEntity is TreesGeography)
				type = SkgEntityType.Trees;
			else if (firstEntity is Sand)
				type = SkgEntityType.Sand;
			else if (firstEntity is NameLine)
				type = SkgEntityType.SceneryLabel;
			else if (firstEntity is GroundCover)
				type = SkgEntityType.GroundCover;
			else if (firstEntity is PowerLineScenery)
				type = SkgEntityType.PowerLineScenery;
			else if (firstEntity is GeographicalBorder)
				type = SkgEntityType.GeographicalBorder;
			else
				throw new NotSupportedException();

			writer.Write(BINARYKEY);

			// From version 2 up, the negated version is written before the count; a count is never
			// negative, so a reader that sees a negative first Int32 knows a version follows.
			// Example: version 2 with 10 entities writes -2 then 10.
			int version = 2;

			//entity type counter makes sense here only.
			int entityCount = SerializationUtilities.GetEnumCount<GeographyEntity>(entities);

			// Writing version flag
			if (version >= 2)
			{
				writer.Write(-version);
				writer.Write(entityCount);
			}
			else
			{
				writer.Write(entityCount);
			}

			// Boxes are west, north, east, south. A region that crosses the dateline gets west
			// -180 and east 180, so its box spans every longitude and always passes the longitude
			// part of a clip test. Version 2 uses 4-byte floats, 16 bytes per entity, and
			// Buffer.BlockCopy copies them in the machine's byte order.
			if (version == 2)
			{
				// Write compressed float bounding boxes (Westing, North, east, south)+
				var bigfloats = new float[entityCount * 4];
				int i = 0;
				foreach (var entity in entities)
				{
					var csr = entity.Geometry.ClippingRegion;

					bigfloats[i * 4] = (csr.CrossesDateline ? -180 : (float)csr.LongitudeStart);
					bigfloats[i * 4 + 1] = (float)csr.FurthestNorth;
					bigfloats[i * 4 + 2] = (csr.CrossesDateline ? 180 : (float)(csr.LongitudeStart + csr.LongitudeSpan));
					bigfloats[i++ * 4 + 3] = (float)csr.FurthestSouth;
				}
				var bytes = new byte[bigfloats.Length * 4];
				Buffer.BlockCopy(bigfloats, 0, bytes, 0, bytes.Length);
				writer.Write(bytes);
			}
			else
			{
				// Write bounding boxes (Westing, North, east, south)
				var bigdoubles = new double[entityCount * 4];
				int i = 0;
				foreach (var entity in entities)
				{
					var csr = entity.Geometry.ClippingRegion;
					bigdoubles[i * 4] = (csr.CrossesDateline ? -180 : csr.LongitudeStart);
					bigdoubles[i * 4 + 1] = (csr.FurthestNorth);
					bigdoubles[i * 4 + 2] = (csr.CrossesDateline ? 180 : csr.LongitudeStart + csr.LongitudeSpan);
					bigdoubles[i++ * 4 + 3] = (csr.FurthestSouth);
				}
				var bytes = new byte[bigdoubles.Length * 8];
				Buffer.BlockCopy(bigdoubles, 0, bytes, 0, bytes.Length);
				writer.Write(bytes);
			}

			// Allocating and serializing coordinate arrays
			var offsetsGeometry = new int[entityCount];
			var offsetsPoints = new int[entityCount];
			var allGeometry = new byte[0];
			var allPoints = new byte[0];
			{
				using (var streamGeometry = new MemoryStream())
				using (var streamPoints = new MemoryStream())
				{
					var geometryWriter = new BinaryWriter(streamGeometry);
					var pointsWriter = new BinaryWriter(streamPoints);

					int entityIndex = 0;
					foreach (var entity in entities)
					{
						// Positions are relative to each buffer's start, not the file; after a
						// version-1 polyline of 4 points, the next points offset is 64 bytes
						// further on (4 × 2 doubles × 8 bytes).
						offsetsGeometry[entityIndex] = (int)streamGeometry.Position;
						offsetsPoints[entityIndex] = (int)streamPoints.Position;

						// The vertical geometry argument is null, so no heights are stored.
						if (version == 2)
							FloatGeometryLoader.WriteGeometryFloats(geometryWriter, pointsWriter, entity.Geometry, null);
						else
							WriteGeometryDoubles(geometryWriter, pointsWriter, entity.Geometry, null);

						// Write type specific attributes (after Geometry)
						switch (type)
						{
							case SkgEntityType.Lake:
								// Nothing!
								break;
							case SkgEntityType.BuiltUp:
								break;
							case SkgEntityType.River:
								break;
							case SkgEntityType.Trees:
								break;
							case SkgEntityType.Sand:
								break;
							case SkgEntityType.Land:
								// CombinedName
								geometryWriter.Write(((TerrainGeography)entity).CountryCode + ((TerrainGeography)entity).Name);
								break;
							case SkgEntityType.River2:
								var rvr = (River)entity;
								geometryWriter.Write((byte)rvr.Type);
								break;
							case SkgEntityType.PowerLineScenery:
								// Proformally missing class info field value.
								geometryWriter.Write(0);
								break;
							case SkgEntityType.Railway:
								// object geometry
								// Bool railway is true tunnel still in use in v7
								Railway rw = (Railway)entity;
								// Only the tunnel bit is kept for this kind; other RailwayFlags
								// are dropped, and the reader rebuilds Default plus Tunnel.
								bool isTunnel = ((rw.Flags & RailwayFlags.Tunnel) == RailwayFlags.Tunnel);
								geometryWriter.Write(isTunnel);
								break;
							case SkgEntityType.Railway2:
								// object geometry
								Railway rw1 = (Railway)entity;
								// Byte flags for RailwayFlags
								geometryWriter.Write((byte)rw1.Flags);
								break;
							case SkgEntityType.Road:
								// Bool Median
								geometryWriter.Write(((Road)entity).Median);
								break;
							case SkgEntityType.Road2:
								// The type byte comes before the median bool, the same order the
								// reader reads them.
								var rd = (Road)entity;
								// byte Type
								geometryWriter.Write((byte)rd.Type);
								// Bool Median
								geometryWriter.Write(rd.Median);
								break;
							case SkgEntityType.SceneryLabel:
								var nl = (NameLine)entity;
								// byte type
								geometryWriter.Write((byte)nl.Type);
								// name
								geometryWriter.Write(nl.Name);
								break;
							case SkgEntityType.GroundCover:
								var gc = (GroundCover)entity;
								// byte type
								geometryWriter.Write((byte)gc.Type);
								break;

							case SkgEntityType.GeographicalBorder:
								// name
								geometryWriter.Write(((GeographicalBorder)entity).Name);
								break;
							default:
								throw new NotSupportedException();
						}
						entityIndex++;
					}
					// ToArray takes the buffered bytes before the memory streams are disposed.
					allGeometry = streamGeometry.ToArray();
					allPoints = streamPoints.ToArray();
				}
				// The offset tables are written geometry first, then points, each as n Int32s. The
				// points block is length-prefixed but the geometry block is not, so it runs to the
				// end of the written data.
				var bytes = new byte[offsetsGeometry.Length * 4];
				Buffer.BlockCopy(offsetsGeometry, 0, bytes, 0, bytes.Length);
				writer.Write(bytes);

				bytes = new byte[offsetsPoints.Length * 4];
				Buffer.BlockCopy(offsetsPoints, 0, bytes, 0, bytes.Length);
				writer.Write(bytes);

				writer.Write(allPoints.Length);
				writer.Write(allPoints);
				writer.Write(allGeometry);
			}
		}

		/// <summary>
		/// Loads geography entities from a skg formatted stream. Loads all entities found in the stream.
		/// </summary>
		/// <param name="filename">The filename identifying the stream.</param>
		/// <param name="stream">The skg loaded stream.</param>
		public static EntityPackage<GeographyEntity> LoadGeography(string filename, Stream stream)
		{
			// An empty region and NaN complexity select the fast path, which decodes every entity
			// without simplification.
			return LoadGeography(filename, stream, SphereRegion.Empty, float.NaN);
		}

		/// <summary>
		/// Loads geography entities from a skg formatted stream.
		/// Simplifies polygon edges that are close in screen space when viewed 
		/// perpendicular to the sphere at the earth position given.
		/// </summary>
		/// <param name="filename">The filename identifying the stream.</param>
		/// <param name="stream">The skg loaded stream.</param>
		/// <param name="clippingRegion">Region to clip the values to</param>
		/// <param name="enforceLineComplexity">Value used to simplify polylines</param>
		public static EntityPackage<GeographyEntity> LoadGeography(string filename,
			Stream stream,
			SphereRegion clippingRegion,
			float enforceLineComplexity)
		{
			// Afterwards compute entity type
			SkgEntityType typeGuess;

			// The kind is inferred from the file name. GetFileNameWithoutExtension strips the last
			// extension and GetExtension then takes the inner one, so 'europe.roads2.skg' yields
			// '.ROADS2' and Road2. A name of exactly WORLD means Land.
			string name = Path.GetFileNameWithoutExtension(filename);

			if (name == "WORLD")
			{
				typeGuess = SkgEntityType.Land;
			}
			else
			{
				switch (Path.GetExtension(name).ToUpper(CultureInfo.InvariantCulture))
				{
					case ".LAND":
						typeGuess = SkgEntityType.Land;
						break;
					case ".ROADS2":
						typeGuess = SkgEntityType.Road2;
						break;
					case ".RIVERS2":
						typeGuess = SkgEntityType.River2;
						break;
					default:
						// Unrecognised names give an empty package rather than null, and the
						// stream is not read.
						return new EntityPackage<GeographyEntity>(new GeographyEntity[] { });
				}
			}

			return LoadGeography(typeGuess, stream, clippingRegion, enforceLineComplexity);
		}

		/// <summary>
		/// Loads geography entities from a skg formatted stream.
		/// Simplifies polygon edges that are close in screen space when viewed 
		/// perpendicular to the sphere at the earth position given.
		/// </summary>
		/// <param name="type">The type of the entities stored in the stream.</param>
		/// <param name="stream">The skg loaded stream.</param>
		/// <param name="clippingRegion">Region to clip the points to</param>
		/// <param name="enforceLineComplexity">Value used to simplify polygon edges</param>
		internal static EntityPackage<GeographyEntity> LoadGeography(SkgEntityType type,
			Stream stream,
			SphereRegion clippingRegion,
			float enforceLineComplexity)
		{
			return LoadGeography(type, stream, clippingRegion, enforceLineComplexity, false);
		}

		/// <summary>
		/// Loads geography entities from a skg formatted stream.
		/// Simplifies polygon edges that are close in screen space when viewed 
		/// perpendicular to the sphere at the earth position given.
		/// </summary>
		/// <param name="type">The type of the entities stored in the stream.</param>
		/// <param name="stream">The skg loaded stream.</param>
		/// <param name="clippingRegion">Region to clip the points to</param>
		/// <param name="enforceLineComplexity">Value used to simplify polygon edges</param>
		/// <param name="tileOptimized">Avoids seek calls and total memory usage for huge files</param>
		internal static EntityPackage<GeographyEntity> LoadGeography(SkgEntityType type,
			Stream stream,
			SphereRegion clippingRegion,
			float enforceLineComplexity,
			bool tileOptimized)
		{
			// Both checks need a seekable stream with a known Length. An empty stream returns
			// null, while a wrong key throws.
			BinaryReader reader = new BinaryReader(stream);
			if (reader.BaseStream.Length == 0)
				return null;

			if (reader.ReadInt32() != BINARYKEY)
			{
				throw new NotSupportedException();
			}

			// With no region, every entity is decoded sequentially and enforceLineComplexity is
			// not used.
			if (clippingRegion.IsEmpty)
				return LoadGeography7Fast(type, reader);

			// Tile mode decodes the whole file sequentially, then drops entities whose stored box
			// misses the region; no line simplification is applied on this path either.
			if (tileOptimized)
			{
				EntityPackage<GeographyEntity> prefilledPackage = LoadGeography7Fast(type, reader);
				List<GeographyEntity> enlivenedEntities = new List<GeographyEntity>(prefilledPackage.Entities);
				enlivenedEntities.RemoveAll(p => !p.Geometry.ClippingRegion.IntersectsWith(clippingRegion));
				var package = new EntityPackage<GeographyEntity>(enlivenedEntities);
				package.Filename = prefilledPackage.Filename;
				package.User = prefilledPackage.User;
				return package;
			}
			else
			{
				// Otherwise only entities whose box meets the region are located by seeking and
				// decoded, with simplification applied.
				return LoadGeography7Slow(type, reader, clippingRegion, enforceLineComplexity);
			}
		}

		/// <summary>
		/// Reads the boxes in chunks of 512. For each box that intersects the scope, it seeks to
		/// that entity's points slice and geometry record; the coordinates of the other entities
		/// are never read. It needs random access because it jumps between the tables, the points
		/// array and the geometry block for every matching entity.
		/// </summary>
		private static EntityPackage<GeographyEntity> LoadGeography7Slow(SkgEntityType type,
			BinaryReader reader,
			SphereRegion scope,
			float enforceLineComplexity)
		{
			// A negative first Int32 is the negated version, and the real count follows; otherwise
			// the file is version 1 and the value is the count.
			int version = 1;
			int entityCount = reader.ReadInt32();

			if (entityCount < 0)
			{
				version = -entityCount;
				entityCount = reader.ReadInt32();
			}

			var result = new List<GeographyEntity>(entityCount);

			// Section starts are computed from the count: boxes at bxp (16 bytes each), geometry
			// offsets at bxp + 16n, point offsets at bxp + 20n, the points length after them,
			// points at gop and the geometry block at ep = gop + total. Example: bxp 12 and n = 3
			// give geometry offsets at 60, point offsets at 72, the length at 84 and points at 88.
			if (version == 2)
			{
				// pointer of bounding boxes
				int bxp = (int)reader.BaseStream.Position;
				// pointer of point offsets
				int dap = bxp + entityCount * 4 * 4 + entityCount * 4;

				// pointer of geometry offsets
				int pp = bxp + entityCount * 4 * 4;
				// pointer of the points array
				int gop = dap + entityCount * 4 + 4;

				// seek to the size of the points array and read the number
				reader.BaseStream.Seek(gop - 4, SeekOrigin.Begin);
				// total is the byte length of the points array, which WriteGeography writes just
				// before it.
				int total = reader.ReadInt32();

				int ep = gop + total;
				reader.BaseStream.Seek(ep, SeekOrigin.Begin);

				// doubled holds 512 boxes (2048 floats), and saveChunk is 8192 bytes, exactly 512
				// × 16; intbuffer holds 512 geometry offsets. The int.MaxValue start values force
				// a load on the first entity.
				float[] doubled = new float[2048];
				float[] floatBuffer = new float[0];
				byte[] saveChunk = new byte[8192];
				int baseLoaded = int.MaxValue;
				byte[] bytebuffer = null;

				int[] intbuffer = new int[512];
				int baseInt = int.MaxValue;
				// bxp, pp and dap advance one entry per entity, so when a buffer runs out they
				// already point at entity i's entry and the next chunk of up to 512 is loaded from
				// there. Example: at i = 512 the box index reaches 2048, and boxes 512 to 1023 are
				// read from bxp.
				for (int i = 0; i < entityCount; i++, bxp += 4 * 4, pp += 4, dap += 4)
				{
					if (baseLoaded >= doubled.Length)
					{
						reader.BaseStream.Seek(bxp, SeekOrigin.Begin);
						int size = Math.Min(entityCount - i, 512);
						reader.BaseStream.Read(saveChunk, 0, size * 16);
						Buffer.BlockCopy(saveChunk, 0, doubled, 0, size * 16);
						baseLoaded = 0;
					}
					SphereRegion sr = SphereRegion.FromWNES(doubled[baseLoaded], doubled[baseLoaded + 1], doubled[baseLoaded + 2], doubled[baseLoaded + 3]);
					baseLoaded += 4;

					if (baseInt >= intbuffer.Length)
					{
						reader.BaseStream.Seek(pp, SeekOrigin.Begin);
						int sz = Math.Min(entityCount - i, 512);
						reader.BaseStream.Read(saveChunk, 0, sz * 4);
						Buffer.BlockCopy(saveChunk, 0, intbuffer, 0, sz * 4);
						baseInt = 0;
					}

					// pcount is this entity's offset into the geometry block. It is taken even for
					// skipped entities so the buffer index stays aligned.
					int pcount = intbuffer[baseInt++];

					// Pick only the geometries that belong to the tile
					if (sr.IntersectsWith(scope))
					{
						// Read pointer to points
						reader.BaseStream.Seek(dap, SeekOrigin.Begin);
						int start = reader.ReadInt32();

						// The points slice runs from this entity's points offset to the next one;
						// the last entity's slice runs to the end of the points array, since ep -
						// gop equals total.
						int length;
						if (i < entityCount - 1)
						{
							int end = reader.ReadInt32();
							length = end - start;
						}
						else
						{
							length = -start + ep - gop;
						}

						// floatBuffer only grows and is reused across entities.
						if (floatBuffer == null || floatBuffer.Length < length / 4)
						{
							floatBuffer = new float[length / 4];
						}

						// Read the points from the points array
						reader.BaseStream.Seek(gop + start, SeekOrigin.Begin);

						if (bytebuffer == null || bytebuffer.Length < length)
							bytebuffer = new byte[length];
						reader.BaseStream.Read(bytebuffer, 0, length);

						Buffer.BlockCopy(bytebuffer, 0, floatBuffer, 0, length);
						// The buffer holds only this entity's points, so the index into it
						// restarts at zero.
						int pointer = 0;
						// Read the actual geometry
						reader.BaseStream.Seek(ep + pcount, SeekOrigin.Begin);
						// Geometry and attributes are read at ep plus the entity's geometry
						// offset, with coordinates taken from floatBuffer.
						GeographyEntity entity = FloatGeometryLoader.CreateEntityCore(reader, sr, floatBuffer, ref pointer, type, enforceLineComplexity);
						result.Add(entity);
					}
				}
				return new EntityPackage<GeographyEntity>(result);
			}
			else
			{
				// Save offsets for later when we read
				int bbp = (int)reader.BaseStream.Position;                  // bouding box pointer

				// Version 1 sections are found by seeking past each table: boxes of four doubles
				// (32 bytes each), geometry offsets, point offsets, the points length gsc and the
				// points array at ap. endOfFile marks the end of the points array, which is where
				// the geometry block begins.
				reader.BaseStream.Seek(entityCount * 4 * 8, SeekOrigin.Current);

				int pp = (int)reader.BaseStream.Position;                  // geometry offsets pointer
				reader.BaseStream.Seek(entityCount * 4, SeekOrigin.Current);

				int gp = (int)reader.BaseStream.Position;                   // point offsets pointer
				reader.BaseStream.Seek(entityCount * 4, SeekOrigin.Current);

				int gsc = reader.ReadInt32();

				int ap = (int)reader.BaseStream.Position; // all points pointer

				reader.BaseStream.Seek(gsc, SeekOrigin.Current);

				int endOfFile = (int)reader.BaseStream.Position;

				// the actual data
				double[] doubleBuffer = new double[2048];
				double[] difloBuffer = null;

				// 16384 bytes is 512 boxes × 32 bytes, the same number of boxes that doubleBuffer
				// holds (2048 doubles).
				byte[] saveChunk = new byte[16384];

				int baseLoaded = int.MaxValue;

				for (int i = 0; i < entityCount; i++)
				{
					// bbp advances at the end of every iteration, so on reload it points at box i.
					if (baseLoaded >= doubleBuffer.Length)
					{
						reader.BaseStream.Seek(bbp, SeekOrigin.Begin);
						int size = Math.Min(entityCount - i, 512);
						reader.BaseStream.Read(saveChunk, 0, size * 32);
						Buffer.BlockCopy(saveChunk, 0, doubleBuffer, 0, size * 32);
						baseLoaded = 0;
					}
					SphereRegion sr = SphereRegion.FromWNES(doubleBuffer[baseLoaded], doubleBuffer[baseLoaded + 1], doubleBuffer[baseLoaded + 2], doubleBuffer[baseLoaded + 3]);
					baseLoaded += 4;

					// Pick only the geometries that belong to the tile
					if (sr.IntersectsWith(scope))
					{
						// Read pointer to points
						reader.BaseStream.Seek(gp, SeekOrigin.Begin);
						int start = reader.ReadInt32();

						int length;
						// For the last entity, endOfFile - ap equals gsc, so the length is gsc
						// minus its start.
						if (i < entityCount - 1)
						{
							int end = reader.ReadInt32();
							length = end - start;
						}
						else
						{
							length = -start + endOfFile - ap;
						}

						// difloBuffer only grows; BlockCopy copies just the bytes ReadBytes
						// actually returned.
						if (difloBuffer == null || difloBuffer.Length < length / 8)
						{
							difloBuffer = new double[length / 8];
						}

						// Read the points from the points array
						reader.BaseStream.Seek(ap + start, SeekOrigin.Begin);

						byte[] arrg = reader.ReadBytes(length);
						Buffer.BlockCopy(arrg, 0, difloBuffer, 0, arrg.Length);
						int pointer = 0;
						// Read the actual geometry
						reader.BaseStream.Seek(pp, SeekOrigin.Begin);
						// This entity's entry in the geometry offset table is applied from the
						// start of the geometry block.
						int offset = reader.ReadInt32();

						reader.BaseStream.Seek(endOfFile + offset, SeekOrigin.Begin);
						GeographyEntity entity = CreateEntityCore(reader, sr, difloBuffer, ref pointer, type, enforceLineComplexity);
						result.Add(entity);
					}
					// The table pointers step one entry per entity, whether or not that entity was
					// decoded.
					bbp += 4 * 8;   // 8 = sizeof(double)
					pp += 4;      // 4 = sizeof(int)
					gp += 4;

				}

				return new EntityPackage<GeographyEntity>(result);
			}
		}

		// http://stackoverflow.com/questions/42716725/cross-platform-fast-conversion-between-byte-and-float-double-etc
		private static EntityPackage<GeographyEntity> LoadGeography7Fast(SkgEntityType type,
			BinaryReader reader)
		{
			// Decodes every entity in file order without per-entity seeking. The boxes and the
			// whole points array are read into memory, both offset tables are skipped (8 bytes per
			// entity), and the reader is left at the start of the geometry block. A single points
			// index is carried across entities, so each record must consume exactly its own
			// coordinates and attributes for the next one to start in the right place.
			int version = 1;
			int entityCount = reader.ReadInt32();

			if (entityCount < 0)
			{
				version = -entityCount;
				entityCount = reader.ReadInt32();
			}

			if (version == 2)
			{
				// List of bounding boxes
				float[] doubled = new float[entityCount * 4];
				byte[] arr = reader.ReadBytes(doubled.Length * 4);
				Buffer.BlockCopy(arr, 0, doubled, 0, arr.Length);

				// Skipping offsets
				reader.BaseStream.Seek(entityCount * 8, SeekOrigin.Current);

				// array of all points
				int presize = reader.ReadInt32();

				// presize is in bytes at 4 bytes per float; 80 bytes give 20 floats, or 10 points.
				float[] difloBuffer = new float[presize / 4];
				arr = reader.ReadBytes(presize);
				Buffer.BlockCopy(arr, 0, difloBuffer, 0, arr.Length);

				GeographyEntity[] entities = new GeographyEntity[entityCount];
				int pointer = 0;
				for (int i = 0; i < entityCount; i++)
				{
					int o = i * 4;
					var bounds = SphereRegion.FromWNES(doubled[o], doubled[o + 1], doubled[o + 2], doubled[o + 3]);
					// NaN disables simplification.
					entities[i] = FloatGeometryLoader.CreateEntityCore(reader, bounds, difloBuffer, ref pointer, type, Single.NaN);
				}
				return new EntityPackage<GeographyEntity>(entities);
			}
			else
			{
				// List of bounding boxes
				double[] doubled = new double[entityCount * 4];
				byte[] arr = reader.ReadBytes(doubled.Length * 8);
				Buffer.BlockCopy(arr, 0, doubled, 0, arr.Length);

				// Skipping offsets
				reader.BaseStream.Seek(entityCount * 8, SeekOrigin.Current);

				// array of all points
				int presize = reader.ReadInt32();

				// 8 bytes per double; 160 bytes give 20 doubles, or 10 points.
				double[] difloBuffer = new double[presize / 8];
				arr = reader.ReadBytes(presize);
				Buffer.BlockCopy(arr, 0, difloBuffer, 0, arr.Length);

				GeographyEntity[] entities = new GeographyEntity[entityCount];
				int pointer = 0;
				for (int i = 0; i < entityCount; i++)
				{
					int o = i * 4;
					var bounds = SphereRegion.FromWNES(doubled[o], doubled[o + 1], doubled[o + 2], doubled[o + 3]);
					entities[i] = CreateEntityCore(reader, bounds, difloBuffer, ref pointer, type, Single.NaN);
				}
				return new EntityPackage<GeographyEntity>(entities);
			}
		}

		/// <summary>
		/// Reads a version-1 geometry record, then the attributes that WriteGeography appends for
		/// the given kind, and builds the entity; the cast on the geometry throws if the stored
		/// geometry does not suit the entity kind.
		/// </summary>
		private static GeographyEntity CreateEntityCore(BinaryReader reader,
			SphereRegion clippingRegion,
			double[] doubleArray,
			ref int dai,
			SkgEntityType type,
			float enforceLineComplexity)
		{
			Geometry geometry = ReadGeometry7(reader, clippingRegion, doubleArray, ref dai, enforceLineComplexity);
			switch (type)
			{
				case SkgEntityType.Land:
					// The combined string is split after two characters: the first two go into
					// scene and the rest into country, so 'ABxyz' gives scene 'AB' and country
					// 'xyz'.
					string scene = reader.ReadString();
					string country = scene.Substring(2);
					scene = scene.Substring(0, 2);
					return new TerrainGeography(country, scene, (AreaGeometry)geometry);
				// Lake and River carry no attributes and get fixed types here.
				case SkgEntityType.Lake:
					return new GroundCover((AreaGeometry)geometry, GroundCoverType.InlandWaterBody);
				case SkgEntityType.BuiltUp:
					return new BuiltUpGeography((AreaGeometry)geometry);
				case SkgEntityType.Sand:
					return new Sand((AreaGeometry)geometry);
				case SkgEntityType.Railway:
					RailwayFlags flags = RailwayFlags.Default;
					// Railway files store only a tunnel bool, so every other flag comes back as
					// Default.
					if (reader.ReadBoolean())
						flags |= RailwayFlags.Tunnel;
					return new Railway(flags, (MultiplePointsGeometry)geometry);
				case SkgEntityType.Railway2:
					return new Railway((RailwayFlags)reader.ReadByte(), (MultiplePointsGeometry)geometry);
				case SkgEntityType.Road:
					return new Road(RoadType.Primary, reader.ReadBoolean(), (PolylineGeometry)geometry);
				case SkgEntityType.Road2:
					// C# evaluates arguments left to right, so the type byte is read before the
					// median bool, matching the write order.
					return new Road((RoadType)reader.ReadByte(), reader.ReadBoolean(), (PolylineGeometry)geometry);
				case SkgEntityType.River:
					return new River(RiverType.SmallLE500K, (PolylineGeometry)geometry);
				case SkgEntityType.River2:
					return new River((RiverType)reader.ReadByte(), (PolylineGeometry)geometry);
				case SkgEntityType.PowerLineScenery:
					// The int zero written for this kind is consumed and ignored.
					reader.ReadInt32();
					return new PowerLineScenery((PolylineGeometry)geometry);
				case SkgEntityType.Trees:
					return new TreesGeography((AreaGeometry)geometry);
				case SkgEntityType.SceneryLabel:
					// Left-to-right evaluation reads the type byte before the name string.
					return new NameLine((PolylineGeometry)geometry, (SceneryLabelType)reader.ReadByte(), reader.ReadString());
				case SkgEntityType.GroundCover:
					return new GroundCover((AreaGeometry)geometry, (GroundCoverType)reader.ReadByte());
				default:
					throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Reads one vertical geometry (4 vertical positions) from the stream given.
		/// </summary>
		/// <param name="reader">The stream.</param>
		/// <returns>Vertical geometry consisting of 4 vertical positions.</returns>
		public static VerticalGeometry ReadVerticalGeometry(BinaryReader reader)
		{
			// Four positions in the order bottom, bottom max, top, top max, the same order
			// WriteGeometryDoubles writes them.
			VerticalGeometry vg;
			var bottom = ReadVerticalPositionLegacy(reader);
			var bottomMax = ReadVerticalPositionLegacy(reader);
			var top = ReadVerticalPositionLegacy(reader);
			var topMax = ReadVerticalPositionLegacy(reader);
			vg = new VerticalGeometry(bottom, bottomMax, top, topMax);
			return vg;
		}

		/// <summary>
		/// Reads vertical position from binary stream as it would be stored in legacy files.
		/// </summary>
		/// <param name="reader">The binary stream.</param>
		/// <returns>Reconstructed vertical position.</returns>
		public static VerticalPosition ReadVerticalPositionLegacy(BinaryReader reader)
		{
			// Each position takes five bytes: a type byte, then an Int32. Only FeetMsl with Int32
			// min or max maps to Invalid or Unlimited; other types keep those values as written.
			VerticalPositionType unitType = (VerticalPositionType)reader.ReadByte();
			int unitValue = reader.ReadInt32();

			if (unitType == VerticalPositionType.FeetMsl && unitValue == int.MinValue)
				return VerticalPosition.Invalid;

			if (unitType == VerticalPositionType.FeetMsl && unitValue == int.MaxValue)
				return VerticalPosition.Unlimited;

			return new VerticalPosition(unitType, unitValue);
		}

		/// <summary>
		/// Reads one geometry record: the type code, counts and indices come from the reader, and
		/// coordinates come from doubleArray starting at dai. dai is advanced past everything
		/// consumed so the caller can continue with the next geometry.
		/// </summary>
		public static Geometry ReadGeometry7(BinaryReader reader,
			SphereRegion clippingRegion,
			double[] doubleArray,
			ref int dai,
			float enforceLineComplexity)
		{
			int gt = reader.ReadInt32();
			switch (gt)
			{
				case (int)GeometryType.PolygonGeometry:
					// Read backward-compatible dummy fields
					dai += 2;

					int ps0 = reader.ReadInt32();
					EarthPosition[] ps0arr = ReadPoints7(doubleArray, ref dai, ps0);
					// Polygons are simplified with the polygon flag, so they keep at least three
					// vertices.
					ps0arr = EnforceLineComplexity(ps0arr, enforceLineComplexity, true);
					return new PolygonGeometry(ps0arr, clippingRegion);
				case (int)GeometryType.HolyPolygonGeometry:
					// Read backward-compatible dummy fields
					dai += 2;
					int ps = reader.ReadInt32();
					EarthPosition[] psarr = ReadPoints7(doubleArray, ref dai, ps);
					// Start indices come from the structure stream, not from doubleArray.
					int inds = reader.ReadInt32();
					int[] indsarr = new int[inds];
					for (int i = 0; i < indsarr.Length; i++)
					{
						indsarr[i] = reader.ReadInt32();
					}
					return new HolyPolygonGeometry(psarr, indsarr, clippingRegion);
				case (int)GeometryType.PolylineGeometry:
					int psc = reader.ReadInt32();
					EarthPosition[] psarrc = ReadPoints7(doubleArray, ref dai, psc);
					// Polylines are simplified without the polygon flag, so they may end up with
					// two points.
					psarrc = EnforceLineComplexity(psarrc, enforceLineComplexity, false);
					return new PolylineGeometry(psarrc, clippingRegion);
				case (int)GeometryType.ComplexGeometry:
					int pscc = reader.ReadInt32();
					ComplexGeometryStep[] psarrcc = new ComplexGeometryStep[pscc];
					for (int i = 0; i < psarrcc.Length; i++)
					{
						// The arc flag is an Int32, matching the int written per step; the
						// clockwise flag is a one-byte bool read only for arcs.
						int hasArc = reader.ReadInt32();
						double t1 = doubleArray[dai++];
						double t2 = doubleArray[dai++];
						// As in ReadPoints7, the second stored value of the pair is passed first
						// to EarthPosition.
						EarthPosition p = new EarthPosition(t2, t1);
						if (hasArc == 0)
						{
							psarrcc[i] = new ComplexGeometryStep(p);
						}
						else
						{
							bool clockwise = reader.ReadBoolean();
							double radius = doubleArray[dai++];
							double x1 = doubleArray[dai++];
							double x2 = doubleArray[dai++];
							psarrcc[i] = new ComplexGeometryArcStep(p, radius, new EarthPosition(x2, x1), clockwise);
						}
					}
					return new ComplexGeometry(psarrcc, clippingRegion);
				case (int)GeometryType.CircleGeometry:
					// A circle takes three doubles and nothing from the structure stream beyond
					// its code.
					double lng = doubleArray[dai++];
					double lat = doubleArray[dai++];
					double cr = doubleArray[dai++];
					return new CircleGeometry(new EarthPosition(lat, lng), cr, clippingRegion);
				default:
					throw new NotSupportedException();
			}
		}

		/// <summary>
		/// NaN means no simplification and returns the same array. Otherwise
		/// GeometryUtilities.ReduceLineComplexity is applied, and if a polygon collapses to two
		/// points, the original middle point is inserted between them to keep three vertices; 9
		/// points reduced to 2 gain points[4].
		/// </summary>
		public static EarthPosition[] EnforceLineComplexity(EarthPosition[] points, float enforceLineComplexity, bool polygon)
		{
			if (Single.IsNaN(enforceLineComplexity))
				return points;
			var simplified = GeometryUtilities.ReduceLineComplexity(points, enforceLineComplexity, false);
			if (polygon && simplified.Length == 2)
			{
				simplified = new[] { simplified[0], points[points.Length / 2], simplified[1] };
			}
			return simplified;
		}

		public static EarthPosition[] ReadPoints7(double[] doubleArray,
			ref int arrayPointer,
			int pointCount)
		{
			// Each point takes two consecutive doubles, and the second is passed first to
			// EarthPosition; with arrayPointer 4 and 3 points, indices 4 to 9 are read and
			// arrayPointer ends at 10.
			EarthPosition[] result = new EarthPosition[pointCount];
			for (int i = 0; i < pointCount; i++)
			{
				result[i] = new EarthPosition(doubleArray[arrayPointer + 1], doubleArray[arrayPointer]);
				arrayPointer += 2;
			}
			return result;
		}

		public static EarthPosition[] ReadFloatPoints(Stream stream,
			int pointCount)
		{
			// Each point takes 8 bytes (two floats). The loop repeats Read until the buffer is
			// full because Stream.Read may return fewer bytes; a return of 0 before then throws
			// EndOfStreamException. Example: 3 points need 24 bytes.
			byte[] bytebuffer = new byte[pointCount * 4 * 2];

			for (int read = 0, n; read < bytebuffer.Length; read += n)
				if ((n = stream.Read(bytebuffer, read, bytebuffer.Length - read)) == 0) throw new EndOfStreamException();

			var points = new EarthPosition[pointCount];
			var floats = new float[pointCount * 2];

			Buffer.BlockCopy(bytebuffer, 0, floats, 0, bytebuffer.Length);

			for (int i = 0; i < points.Length; i++)
			{
				// As in ReadPoints7, the second value of each pair comes first in the
				// EarthPosition call.
				points[i] = new EarthPosition(floats[i * 2 + 1], floats[i * 2]);
			}
			return points;
		}

		public static EarthPosition[] ReadPoints(Stream stream,
			int pointCount)
		{
			// 8 because 64 bit doubles
			byte[] bytebuffer = new byte[pointCount * 8 * 2];

			// Same fill loop as ReadFloatPoints but with 16 bytes per point, so 3 points need 48
			// bytes.
			for (int read = 0, n; read < bytebuffer.Length; read += n)
				if ((n = stream.Read(bytebuffer, read, bytebuffer.Length - read)) == 0) throw new EndOfStreamException();

			var points = new EarthPosition[pointCount];
			var doubles = new double[pointCount * 2];

			Buffer.BlockCopy(bytebuffer, 0, doubles, 0, bytebuffer.Length);

			for (int i = 0; i < points.Length; i++)
			{
				points[i] = new EarthPosition(doubles[i * 2 + 1], doubles[i * 2]);
			}
			return points;
		}
	}
}
