/*
 * Serializes point features (tunnel entrances, mountain passes, road and scenery labels, approach
 * fans and points of interest) to a binary stream and reads them back, optionally clipped to a
 * region. WriteBinaryGeography writes a marker and the bounding box of every position, then asks
 * WriteGeographyCore for one section per feature kind. WriteGeographyCore uses GetGeographyOfType
 * to pick the matching objects and writes a four-integer header, a block of coordinate pairs and a
 * block of per-record extra fields. ReadBinaryGeography checks the marker and the box, then walks
 * the sections until the stream ends, decoding each one by its type code.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;

namespace Garvelix.Aviation.Loaders
{
	public static class PointGeographyLoader
	{
		/// <summary>
		/// Marker written first and checked first on read. ShapeGeographyLoader uses the same
		/// value, so the marker alone does not tell the two formats apart.
		/// </summary>
		private const int BINARYKEY = 486739201;

		public static void WriteBinaryGeography(Stream stream, IEnumerable<PointGeography> geography)
		{
			var writer = new BinaryWriter(stream, Encoding.UTF8);

			writer.Write(BINARYKEY);

		    // Grows a bounding region from every position, and the first point seeds it because an
		    // empty region has nothing to extend. The enumerable is walked here and again once per
		    // section type, so it must be re-enumerable.
		    Mapping.SphereRegion region = Mapping.SphereRegion.Empty;
		    foreach (var g in geography)
		    {
                if (region.IsEmpty)
                    region = new Mapping.SphereRegion(g.Position);
                else
                    region.AddRangePoint(g.Position);
		    }

            // The box goes out as west, north, east, south, the order FromWNES reads it in. A
            // region that crosses the dateline is written as the full -180 to 180 longitude band.
            // Otherwise east is start plus span, so a start of 5 with a span of 10 gives 5 and 15.
            writer.Write(region.CrossesDateline ? -180 : region.LongitudeStart);
		    writer.Write(region.FurthestNorth);
            writer.Write(region.CrossesDateline ? 180 : region.LongitudeStart + region.LongitudeSpan);
            writer.Write(region.FurthestSouth);

            // Sections are written in this order, but the reader dispatches on each section's type
            // code, so it does not rely on the order. A kind with no matching objects produces no
            // section at all.
            WriteGeographyCore(writer, geography, PointGeographyType.RailwayTunnelEntrance);
			WriteGeographyCore(writer, geography, PointGeographyType.MountainPass);
			WriteGeographyCore(writer, geography, PointGeographyType.RoadLabel2);
			WriteGeographyCore(writer, geography, PointGeographyType.SceneryLabel);
            WriteGeographyCore(writer, geography, PointGeographyType.InstrumentFan);
            WriteGeographyCore(writer, geography, PointGeographyType.RoadTunnelEntrance);
            WriteGeographyCore(writer, geography, PointGeographyType.PointOfInterest);
		}

        public static Mapping.EntityPackage<PointGeography> ReadBinaryGeography(string filename, Stream stream, Mapping.SphereRegion clippingRegion)
        {
            // Under four bytes there is no room for the marker. Null, also returned for a wrong
            // marker, signals an unreadable file, unlike the empty package returned for a file
            // outside the clipping region.
            if (stream.Length < 4)
                return null;

            var reader = new BinaryReader(stream, Encoding.UTF8);

            if (reader.ReadInt32() != BINARYKEY)
                return null;

            var geography = new List<PointGeography>();

            // An empty clipping region means no clipping. Otherwise a file whose stored box misses
            // the region is rejected without reading any section.
            var dataRegion = Mapping.SphereRegion.FromWNES(reader.ReadDouble(), reader.ReadDouble(), reader.ReadDouble(), reader.ReadDouble());
            if (!clippingRegion.IsEmpty && !clippingRegion.IntersectsWith(dataRegion))
                return new Mapping.EntityPackage<PointGeography>(geography);

            // Coordinate buffer shared by all sections. It is reallocated only when a section
            // needs more doubles, so it may be longer than the current block; index restarts at
            // zero for each section.
            double[] array = null;

            while (stream.Position < stream.Length)
            {
                // Section header as WriteGeographyCore writes it: type code, record count, byte
                // length of the coordinate block, byte length of the extra-field block.
                PointGeographyType type = (PointGeographyType)reader.ReadInt32();
                int recordCount = reader.ReadInt32();
                int dataBlockSize = reader.ReadInt32();
                int textBlockSize = reader.ReadInt32();

				int index = 0;
				bool dataRead = false;
                switch (type)
				{
				case PointGeographyType.RailwayTunnelEntrance:
                case PointGeographyType.RoadLabel2:
				case PointGeographyType.SceneryLabel:
                case PointGeographyType.InstrumentFan:
				case PointGeographyType.MountainPass:
				case PointGeographyType.RoadTunnelEntrance:
                case PointGeographyType.PointOfInterest:
					// Each record stores two 8-byte doubles, so dataBlockSize / 8 is the number of
					// values: 3 records give 48 bytes and 6 doubles. BlockCopy reinterprets the
					// raw bytes as doubles.
					if (array == null || array.Length < (dataBlockSize / 8))
						array = new double[dataBlockSize / 8];

					{
					    var datablock = reader.ReadBytes(dataBlockSize);
                        Buffer.BlockCopy(datablock, 0, array, 0, datablock.Length);
                        dataRead = true;
                    }
					break;
				}

                // Only the type codes below build entities. MountainPass has its coordinate block
                // read above but no branch here, so the final else skips its extra-field block and
                // no MountainPass objects are produced.
                if (type == PointGeographyType.RailwayTunnelEntrance || type == PointGeographyType.RoadTunnelEntrance)
                {
                    var entranceType = type == PointGeographyType.RailwayTunnelEntrance ? TunnelEntranceType.Railway : TunnelEntranceType.Road;
                    
                    // Tunnel entrances carry exactly one byte per record (the halved angle), so
                    // the extra-field block is read as recordCount bytes rather than by
                    // textBlockSize.
                    var metadatabBlock = reader.ReadBytes(recordCount);
                    for (int n = 0; n < recordCount; n++)
                    {
                        // Values are stored latitude first, so the pair is handed to EarthPosition
                        // with the second stored value, the longitude, first.
                        var p = new Mapping.EarthPosition(array[index + 1], array[index]);
                        index += 2;
						// Records outside the clipping region are still consumed, so index and the
						// metadata offsets stay aligned for later records.
						if (clippingRegion.IsEmpty || clippingRegion.Contains(p))
                        {
                            var entrance = new TunnelEntrance(p, entranceType, metadatabBlock[n]);
                            geography.Add(entrance);
						}
					}
                }
                else if (type == PointGeographyType.PointOfInterest)
                {
                    for (int n = 0; n < recordCount; n++)
                    {
                        var p = new Mapping.EarthPosition(array[index + 1], array[index]);
                        index += 2;
                        // Point-of-interest fields are read straight from the stream, which now
                        // sits at the start of the extra-field block. Each record has a type byte,
                        // then a length-prefixed string, matching the writer.
                        var poiType = reader.ReadByte();
                        var name = reader.ReadString();

                        if (clippingRegion.IsEmpty || clippingRegion.Contains(p))
                        {
                            var poi = new PointOfInterest(p, (PoiType)poiType, name);
                            geography.Add(poi);
                        }
                    }
                }
                else if (type == PointGeographyType.InstrumentFan)
                {
                    // Four bytes per fan: one direction byte followed by a 3-byte ICAO code. With
                    // two records the block is 8 bytes, and the second fan's direction is at
                    // offset 4 with its code at offsets 5 to 7.
                    var metadatabBlock = reader.ReadBytes(recordCount * 4);
                    int metadata = 0;
                    
                    for (int n = 0; n < recordCount; n++)
                    {
                        var p = new Mapping.EarthPosition(array[index + 1], array[index]);
                        index += 2;
                        var direction = metadatabBlock[metadata++];
                        var identification = Icao.IcaoEntity.FromBytes(metadatabBlock, metadata);
                        metadata += 3;
                        if (clippingRegion.IsEmpty || clippingRegion.Contains(p))
                        {
                            var fan = new InstrumentApproachFan(p, identification, direction);
                            geography.Add(fan);
                        }
                    }
                }
                else if (type == PointGeographyType.RoadLabel2)
                {
                    for (int n = 0; n < recordCount; n++)
                    {
                        var p = new Mapping.EarthPosition(array[index + 1], array[index]);
                        index += 2;
                        // Road labels read a type byte, a halved-angle byte and a length-prefixed
                        // string, in the order the writer emits them.
                        var roadType = (RoadType)reader.ReadByte();
                        var angle = reader.ReadByte();
                        var label = reader.ReadString();

                        if (clippingRegion.IsEmpty || clippingRegion.Contains(p))
                        {
                            var roadLabel = new RoadLabel(p, roadType, label, angle);
                            geography.Add(roadLabel);
                        }
                    }
                }
				else if (type == PointGeographyType.SceneryLabel)
				{
					for (int n = 0; n < recordCount; n++)
					{
						var p = new Mapping.EarthPosition(array[index + 1], array[index]);
						index += 2;
						// Scenery labels carry a type byte followed by a length-prefixed string.
						var labelType = (SceneryLabelType)reader.ReadByte();
						var label = reader.ReadString();

						if (clippingRegion.IsEmpty || clippingRegion.Contains(p))
						{
                            var namePoint = new NamePoint(p, labelType, label);
							geography.Add(namePoint);
						}
					}
                }
                else
                {
                    // Skips an unhandled section. If its coordinate block was already read, only
                    // the extra-field block remains; otherwise both blocks are skipped. Either way
                    // the stream is left at the next header.
                    stream.Seek((dataRead ? 0 : dataBlockSize) + textBlockSize, SeekOrigin.Current);
                }
			}

            return new Mapping.EntityPackage<PointGeography>(geography);
		}

		/// <summary>
		/// Selects the objects for one section by exact runtime type, so subclasses are not
		/// matched. Both tunnel codes map to TunnelEntrance and are then split by the entrance's
		/// own Type. Any other code throws NotSupportedException.
		/// </summary>
		private static List<PointGeography> GetGeographyOfType(IEnumerable<PointGeography> geography, PointGeographyType type)
		{
			Type searchType;
			switch (type)
			{
			case PointGeographyType.RailwayTunnelEntrance:
			case PointGeographyType.RoadTunnelEntrance:
				searchType = typeof(TunnelEntrance);
				break;
			case PointGeographyType.RoadLabel2:
				searchType = typeof(RoadLabel);
				break;
			case PointGeographyType.SceneryLabel:
				searchType = typeof(NamePoint);
				break;
            case PointGeographyType.InstrumentFan:
                searchType = typeof(InstrumentApproachFan);
                break;
            case PointGeographyType.MountainPass:
                searchType = typeof(MountainPass);
                break;
            case PointGeographyType.PointOfInterest:
                searchType = typeof(PointOfInterest);
                break;
			default:
				throw new NotSupportedException();
			}

			var datalist = new List<PointGeography>();
			foreach (var e in geography)
			{
				if (e.GetType() == searchType)
				{
					if (searchType == typeof(TunnelEntrance))
					{
						var entrance = (TunnelEntrance)e;

						if ((type == PointGeographyType.RailwayTunnelEntrance && entrance.Type == TunnelEntranceType.Railway) ||
							(type == PointGeographyType.RoadTunnelEntrance && entrance.Type == TunnelEntranceType.Road))
							datalist.Add(e);
					}
					else
						datalist.Add(e);
				}
			}

			return datalist;
		}

		private static void WriteGeographyCore(BinaryWriter coreWriter, IEnumerable<PointGeography> input, PointGeographyType type)
		{
			// A kind with no objects writes nothing, not even a header.
			var masterList = GetGeographyOfType(input, type);
			if (masterList.Count == 0)
				return;

		    byte[] dataStreamArray;
		    byte[] textStreamArray;
		    int count;
			// Both blocks are built in memory first because their byte lengths must come before
			// them in the header.
			using (MemoryStream textStream = new MemoryStream())
			{
				using (MemoryStream dataStream = new MemoryStream())
				{
					BinaryWriter textWriter = new BinaryWriter(textStream);
					BinaryWriter dataWriter = new BinaryWriter(dataStream);

					count = 0;
					foreach (PointGeography element in masterList)
					{
						// Latitude then longitude for each record; the reader relies on this order
						// when it builds positions.
						dataWriter.Write(element.Position.LatitudeInDegrees);
						dataWriter.Write(element.Position.LongitudeInDegrees);

                        if (type == PointGeographyType.RailwayTunnelEntrance || type == PointGeographyType.RoadTunnelEntrance)
                        {
                            var entrance = (TunnelEntrance)element;
                            // Angles are halved to fit in one byte, so 270 degrees is stored as
                            // 135; the reader passes the halved value on unchanged.
                            textWriter.Write((Byte)(entrance.AngleInDegrees / 2));
                        }
                        else if (type == PointGeographyType.PointOfInterest)
                        {
                            var pointOfInterest = (PointOfInterest)element;
                            textWriter.Write((Byte)pointOfInterest.Type);
                            textWriter.Write(pointOfInterest.Name);
                        }
                        else if (type == PointGeographyType.InstrumentFan)
                        {
                            var fan = (InstrumentApproachFan)element;
                            textWriter.Write((Byte)(fan.AngleInDegrees / 2));
                            // The ICAO code is written as exactly three bytes, which matches the
                            // reader's fixed four-byte stride per fan.
                            byte[] icao = new byte[3];
                            fan.Icao.ToBytes(icao, 0);
                            textWriter.Write(icao);
                        }
                        else if (type == PointGeographyType.RoadLabel2)
                        {
                            var roadLabel = (RoadLabel)element;
                            textWriter.Write((Byte)roadLabel.Type);
                            textWriter.Write((Byte)(roadLabel.AngleInDegrees / 2));
                            textWriter.Write(roadLabel.Label);
                        }
                        else if (type == PointGeographyType.SceneryLabel)
                        {
                            var namePoint = (NamePoint)element;
                            textWriter.Write((Byte)namePoint.Type);
                            textWriter.Write(namePoint.Name);
                        }

						count++;
					}

					dataStreamArray = dataStream.ToArray();
					textStreamArray = textStream.ToArray();
				}
			}

			// The header order here must match the four ReadInt32 calls in ReadBinaryGeography.
			coreWriter.Write((Int32)type);
			coreWriter.Write(count);
			coreWriter.Write(dataStreamArray.Length);
			coreWriter.Write(textStreamArray.Length);

            coreWriter.Write(dataStreamArray);
            coreWriter.Write(textStreamArray);
        }
    }
}
