/*
 * Serializes line and area features such as roads, rivers, land and borders to a binary container
 * and reads them back, with optional clipping. WriteBinaryGeography writes a marker and the union
 * of every entity's clipping region, then one section per feature kind. Each section holds a type
 * code, a byte length and a blob produced by SkgLoader. ReadBinaryGeography checks the marker and
 * the region, loops over the sections, hands each blob to SkgLoader.LoadGeography with the
 * matching entity type, and seeks past the section using its stored length. Land sections get
 * extra flags before they are added.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Garvelix.Mapping;

namespace Garvelix.Aviation.Loaders
{
    public static class ShapeGeographyLoader
    {
        /// <summary>
        /// Same value as PointGeographyLoader's marker, so a reader cannot tell the two containers
        /// apart by it.
        /// </summary>
        private const int BINARYKEY = 486739201;

        public static void WriteBinaryGeography(Stream stream, IEnumerable<GeographyEntity> geography)
        {
            var writer = new BinaryWriter(stream, Encoding.UTF8);

            writer.Write(BINARYKEY);

            // Each entity contributes its geometry's clipping region, and the first one seeds the
            // result because an empty region is not unioned. The input is enumerated again for
            // every section, so it must be re-enumerable.
            SphereRegion region = SphereRegion.Empty;
            foreach (var g in geography)
            {
                if (region.IsEmpty)
                    region = g.Geometry.ClippingRegion;
                else
                    region = SphereRegion.Union(region, g.Geometry.ClippingRegion);
            }

            // Stored as west, north, east, south for FromWNES; a region that crosses the dateline
            // is written as the full -180 to 180 longitude band.
            writer.Write(region.CrossesDateline ? -180 : region.LongitudeStart);
            writer.Write(region.FurthestNorth);
            writer.Write(region.CrossesDateline ? 180 : region.LongitudeStart + region.LongitudeSpan);
            writer.Write(region.FurthestSouth);

            // Every kind is attempted, and WriteGeographyCore writes nothing for kinds with no
            // entities. The reader does not rely on this order.
            WriteGeographyCore(writer, geography, ShapeGeographyType.SceneryLabel);
            WriteGeographyCore(writer, geography, ShapeGeographyType.GroundCover);
            WriteGeographyCore(writer, geography, ShapeGeographyType.River);
            WriteGeographyCore(writer, geography, ShapeGeographyType.Road);
            WriteGeographyCore(writer, geography, ShapeGeographyType.Railway);
            WriteGeographyCore(writer, geography, ShapeGeographyType.BuiltUp);
            WriteGeographyCore(writer, geography, ShapeGeographyType.Sand);
            WriteGeographyCore(writer, geography, ShapeGeographyType.Land);
            WriteGeographyCore(writer, geography, ShapeGeographyType.PowerLineScenery);
            WriteGeographyCore(writer, geography, ShapeGeographyType.GeographicalBorder);
        }

        /// <summary>
        /// Convenience overload with tileOptimized set to false.
        /// </summary>
        public static EntityPackage<GeographyEntity> ReadBinaryGeography(string filename, Stream stream, SphereRegion clippingRegion, float enforceLineComplexity)
        {
            return ReadBinaryGeography(filename, stream, clippingRegion, enforceLineComplexity, false);
        }

        /// <summary>
        /// Reads a container written by WriteBinaryGeography. clippingRegion, enforceLineComplexity
        /// and tileOptimized are passed unchanged to SkgLoader for every section, so filtering
        /// within a section happens there.
        /// </summary>
        public static EntityPackage<GeographyEntity> ReadBinaryGeography(string filename, Stream stream, SphereRegion clippingRegion, float enforceLineComplexity, bool tileOptimized)
        {
            // Null means the stream is too short or has no marker. An empty package means the file
            // lies wholly outside a non-empty clipping region.
            if (stream.Length < 4)
                return null;

            var reader = new BinaryReader(stream, Encoding.UTF8);

            if (reader.ReadInt32() != BINARYKEY)
                return null;

            List<GeographyEntity> geography = new List<GeographyEntity>();

            var dataRegion = SphereRegion.FromWNES(reader.ReadDouble(), reader.ReadDouble(), reader.ReadDouble(), reader.ReadDouble());
            // An empty clipping region disables this quick reject, and every section is read.
            if (!clippingRegion.IsEmpty && !clippingRegion.IntersectsWith(dataRegion))
                return new EntityPackage<GeographyEntity>((List<GeographyEntity>)geography);

            while (stream.Position < stream.Length)
            {
                ShapeGeographyType type = (ShapeGeographyType)reader.ReadInt32();
                // length counts only the blob after this header, so nextOffset is where the next
                // section's type code begins.
                int length = reader.ReadInt32();
                int nextOffset = (int)(stream.Position + length);

                // A type code missing from this switch is not read at all, and the seek below
                // still skips it.
                switch (type)
                {
                    case ShapeGeographyType.SceneryLabel:
                        {
                            // Each shape type passes its own SkgLoader entity type; River, Road
                            // and Railway use River2, Road2 and Railway2. A null package adds
                            // nothing.
                            var package = SkgLoader.LoadGeography(SkgEntityType.SceneryLabel, stream, clippingRegion, enforceLineComplexity, tileOptimized);
                            if (package != null)
                                geography.AddRange(package.Entities);
                        }
                        break;

                    case ShapeGeographyType.GroundCover:
                        {
                            var package = SkgLoader.LoadGeography(SkgEntityType.GroundCover, stream, clippingRegion, enforceLineComplexity, tileOptimized);
                            if (package != null)
                                geography.AddRange(package.Entities);
                        }
                        break;

                    case ShapeGeographyType.River:
                        {
                            var package = SkgLoader.LoadGeography(SkgEntityType.River2, stream, clippingRegion, enforceLineComplexity, tileOptimized);
                            if (package != null)
                                geography.AddRange(package.Entities);
                        }
                        break;

                    case ShapeGeographyType.PowerLineScenery:
                        {
                            var package = SkgLoader.LoadGeography(SkgEntityType.PowerLineScenery, stream, clippingRegion, enforceLineComplexity, tileOptimized);
                            if (package != null)
                                geography.AddRange(package.Entities);
                        }
                        break;

                    case ShapeGeographyType.Road:
                        {
                            var package = SkgLoader.LoadGeography(SkgEntityType.Road2, stream, clippingRegion, enforceLineComplexity, tileOptimized);
                            if (package != null)
                                geography.AddRange(package.Entities);
                        }
                        break;

                    case ShapeGeographyType.Railway:
                        {
							var package = SkgLoader.LoadGeography(SkgEntityType.Railway2, stream, clippingRegion, enforceLineComplexity, tileOptimized);
							if(package != null)
								geography.AddRange(package.Entities);
                        }
                        break;

                    case ShapeGeographyType.BuiltUp:
                        {
                            var package = SkgLoader.LoadGeography(SkgEntityType.BuiltUp, stream, clippingRegion, enforceLineComplexity, tileOptimized);
                            if (package != null)
                                geography.AddRange(package.Entities);
                        }
                        break;

                    case ShapeGeographyType.Sand:
                        {
                            var package = SkgLoader.LoadGeography(SkgEntityType.Sand, stream, clippingRegion, enforceLineComplexity, tileOptimized);
                            if (package != null)
                                geography.AddRange(package.Entities);
                        }
                        break;

                    case ShapeGeographyType.Land:
                        {
                            var package = SkgLoader.LoadGeography(SkgEntityType.Land, stream, clippingRegion, enforceLineComplexity, tileOptimized);
                            if (package != null)
                            {
                                // Land from a file whose name contains .islands. in any case is
                                // flagged as island, and all land is limited to the local view.
                                // Every entity in this package is cast to TerrainGeography.
                                bool isIsland = filename.IndexOf(".islands.", StringComparison.OrdinalIgnoreCase) != -1;

                                foreach (TerrainGeography geo in package.Entities)
                                {
									geo.Clipping = TerrainClipping.LocalViewOnly;
                                    geo.Island = isIsland;
                                }
                                geography.AddRange(package.Entities);
                            }
                        }
                        break;

                    case ShapeGeographyType.GeographicalBorder:
                        {
							var package = SkgLoader.LoadGeography(SkgEntityType.GeographicalBorder, stream, clippingRegion, enforceLineComplexity, tileOptimized);
							if(package != null)
								geography.AddRange(package.Entities);
                        }
                        break;
                }

                // Seeking to the recorded offset keeps the sections aligned whatever SkgLoader
                // consumed, including when nothing was read for an unknown type.
                stream.Seek(nextOffset, SeekOrigin.Begin);
            }

            return new EntityPackage<GeographyEntity>(geography);
        }

        /// <summary>
        /// Picks entities whose runtime type equals the mapped type exactly, so subclasses are not
        /// included. An unmapped code throws NotSupportedException.
        /// </summary>
        private static List<GeographyEntity> GetGeographyOfType(IEnumerable<GeographyEntity> geography, ShapeGeographyType type)
        {
            Type searchType;
            switch (type)
            {
                case ShapeGeographyType.SceneryLabel:
                    searchType = typeof(NameLine);
                    break;
                case ShapeGeographyType.GroundCover:
                    searchType = typeof(GroundCover);
                    break;
                case ShapeGeographyType.River:
                    searchType = typeof(River);
                    break;
                case ShapeGeographyType.Road:
                    searchType = typeof(Road);
                    break;
                case ShapeGeographyType.Railway:
                    searchType = typeof(Railway);
                    break;
                case ShapeGeographyType.BuiltUp:
                    searchType = typeof(BuiltUpGeography);
                    break;
                case ShapeGeographyType.Sand:
                    searchType = typeof(Sand);
                    break;
                case ShapeGeographyType.Land:
                    searchType = typeof(TerrainGeography);
                    break;
                case ShapeGeographyType.PowerLineScenery:
                    searchType = typeof(PowerLineScenery);
                    break;
                case ShapeGeographyType.GeographicalBorder:
                    searchType = typeof(GeographicalBorder);
                    break;

                default:
                    throw new NotSupportedException();
            }

            var datalist = new List<GeographyEntity>();
            foreach (var e in geography)
            {
                if (e.GetType() == searchType)
                    datalist.Add(e);
            }

            return datalist;
        }

        private static void WriteGeographyCore(BinaryWriter coreWriter, IEnumerable<GeographyEntity> input, ShapeGeographyType type)
        {
            var masterList = GetGeographyOfType(input, type);
            if (masterList.Count == 0)
                return;

            // The type is written before the length, matching the reader's two ReadInt32 calls.
            // The blob is buffered so that its length is known before it is written.
            coreWriter.Write((Int32)type);
            byte[] binarydata;
            using (var skgstream = new MemoryStream())
            {
                SkgLoader.WriteGeography(skgstream, masterList);
                binarydata = skgstream.ToArray();
            }
            coreWriter.Write(binarydata.Length);
            coreWriter.Write(binarydata);
        }
    }
}
