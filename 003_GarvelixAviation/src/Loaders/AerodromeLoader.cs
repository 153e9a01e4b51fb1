/*
 * Converts aerodrome collections between Aerodrome objects and two file forms: a compact binary
 * layout and an attribute-based XML layout. The binary reader loads only each aerodrome's core
 * fields and records offsets, so DelayLoadAirfieldInformation can later reopen the chart file,
 * seek back, and fill in contact details and mapped entities. The binary writer builds aerodrome
 * records and mapped-entity blocks in two memory streams and appends the second after the first;
 * the reader then shifts entity offsets by the length of the first part. Each format's reader and
 * writer must keep field order and widths in step.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

using Garvelix.Aviation.Managers;
using Garvelix.Mapping;

namespace Garvelix.Aviation.Loaders
{
    /// <summary>
    /// Contains functions for loading aerodrome collections from files.
    /// </summary>
    public static class AerodromeLoader
    {
        // SDE format
        private const int BINARYKEY = 0x2738294C;

        /// <summary>
        /// Shared by every caller of ConvertRunwayIdentifierToAlignment. While it is null,
        /// alignments come straight from the identifier digits with no declination added. Only
        /// SetMagneticDeclinationCalculator assigns it.
        /// </summary>
        private static MagneticDeclination magneticDeclination;
        
        //
        // Binary file i/o
        //

        /// <summary>
        /// Loads a collection of aerodromes from a stream of binary data in SDE format.
        /// </summary>
        /// <param name="file">The embedded file information for this stream.</param>
        /// <param name="stream">The stream to load from.</param>
        /// <returns>A collection containing the deserialized aerodrome data.</returns>
        public static EntityPackage<Aerodrome> LoadAirfieldsFromBinary(ChartFileEmbeddedFile file, Stream stream)
        {
            // Records where the package starts, because the stream may be positioned inside a
            // larger chart file. Every per-airfield and entity offset below is measured from this
            // point, not from the start of the stream. Reading Position needs a stream that
            // reports it.
            uint mainBaseOffset = (uint) stream.Position;
            // The reader is left undisposed, since disposing a BinaryReader also closes the
            // underlying stream, which the caller passed in and still uses.
            BinaryReader reader = new BinaryReader(stream, Encoding.UTF8);

            // The first Int32 must equal BINARYKEY, the value SaveAirfieldsToBinary writes first.
            // Any other value means the stream is not in this layout, and loading stops with
            // NotSupportedException before anything is allocated.
            int fileMarker = reader.ReadInt32();
            if (fileMarker != BINARYKEY)
                throw new NotSupportedException();

            // The count is checked by ReadElementCount before the array is sized, so a negative or
            // impossibly large value raises InvalidDataException instead of attempting a huge
            // allocation.
            int count = ReadElementCount(reader);
            Aerodrome[] airfields = new Aerodrome[count];
            for (int i = 0; i < airfields.Length; i++)
            {
                // Offset of this airfield within its own package.
                uint baseOffset = (uint) stream.Position - mainBaseOffset;
                
                // Common info
                string uniqueIdentifier = reader.ReadString();
                // Field order here must match SaveAirfieldsToBinary and the skip sequence in
                // DelayLoadAirfieldInformation exactly. Strings are length-prefixed, so every
                // later read depends on each earlier field being consumed in full; the unique
                // identifier above is read only to move past it.
                string airfieldName = reader.ReadString();
                // The first double is longitude and the second latitude, matching the writer's
                // order. C# evaluates arguments left to right, so the two reads happen in that
                // order.
                EarthPosition position = new EarthPosition(reader.ReadDouble(), reader.ReadDouble());
                string icao = reader.ReadString();
                // An empty ICAO string stands for no ICAO entity, mirroring the writer, which
                // emits an empty string when IcaoEntity is null.
                IcaoEntity icaoEntity = icao.Length == 0 ? null : IcaoEntity.GetIcaoEntity(icao);
                string localIdentifier = reader.ReadString();
                float elevation = reader.ReadSingle();
                // Enum values are cast straight from stored integers without range checks, so an
                // unknown number becomes an unnamed enum value rather than an error. Availability
                // below is a single byte, unlike these two four-byte fields.
                AirfieldPrimaryTrafficType trafficType = (AirfieldPrimaryTrafficType) reader.ReadInt32();
                AirfieldFacilityType facilityType = (AirfieldFacilityType) reader.ReadInt32();
                string circuits = reader.ReadString();
                string operatorString = reader.ReadString();
                // Telephone, URL, email and opening hours are read here only to advance the
                // stream; they are not set on the Aerodrome, and DelayLoadAirfieldInformation
                // later reads them from the file.
                string telephone = reader.ReadString();
                AirfieldAvailability availability = (AirfieldAvailability) reader.ReadByte();
                string url = reader.ReadString();
                string email = reader.ReadString();
                string openingHours = reader.ReadString();
                // These three strings fill slots the writer always emits empty. They must still be
                // consumed so the runway count that follows is read from the right position.
                reader.ReadString();
                reader.ReadString();
                reader.ReadString();

                // Only the core fields are set now. Contact details and mapped entities are filled
                // later by DelayLoadAirfieldInformation, using the source file and offset recorded
                // just below.
                Aerodrome airfield = new Aerodrome(airfieldName, position, icaoEntity, localIdentifier)
                {
                    // Fill in info
                    Elevation = elevation,
                    TrafficType = trafficType,
                    FacilityType = facilityType,
                    Circuits = circuits,
                    Availability = availability,
                };
                // Keeping the embedded file and this record's offset lets
                // DelayLoadAirfieldInformation reopen the chart, seek back to the record's first
                // byte and re-walk its fields.
                airfield.DelayLoadSourceFile = file;
                airfield.DelayLoadBaseOffset = baseOffset;

                // Runways
                int runwayCount = ReadElementCount(reader);
                // Runways are assigned even for a count of zero. Frequencies and fuel below are
                // assigned only when their count is non-zero, leaving those properties as the
                // Aerodrome constructor set them.
                Runway[] runways = new Runway[runwayCount];
                for (int j = 0; j < runways.Length; j++)
                {
                    Runway runway = DeserializeRunwayFromBinary(reader);
                    runways[j] = runway;
                }
                airfield.Runways = runways;

                // Frequencies
                int frequencyCount = ReadElementCount(reader);
                if (frequencyCount != 0)
                {
                    RadioStation[] frequencies = new RadioStation[frequencyCount];
                    for (int j = 0; j < frequencies.Length; j++)
                    {
                        RadioStation communicationsRadio = DeserializeFrequencyFromBinary(reader);
                        frequencies[j] = communicationsRadio;
                    }
                    airfield.RadioServices = frequencies;
                }

                // Fuel
                int fuelCount = ReadElementCount(reader);
                if (fuelCount != 0)
                {
                    AirfieldFuel[] fuel = new AirfieldFuel[fuelCount];
                    for (int j = 0; j < fuel.Length; j++)
                        fuel[j] = DeserializeFuelFromBinary(reader);
                    airfield.Fuel = fuel;
                }

                // MappedEntities
                airfield.DelayLoadMappedEntityOffset = 0x00FFFFFF;
                // This Int32 does not go through ReadElementCount. A value of 1 selects the
                // packaged map-data form written by SaveAirfieldsToBinary; any other value is a
                // count of legacy entries, so 0 or a negative value skips nothing.
                int mapDataCount = reader.ReadInt32();
                // The sentinel 0x00FFFFFF assigned just above means no package body, and it
                // survives unless the format identifier starts with 'X' and a real offset is read.
                // Otherwise 20 bytes are discarded: four Singles (16 bytes) plus one Int32 (4
                // bytes), exactly what the 'X' branch would have read.
                if (mapDataCount == 1)
                {
                    // Package map data together with airfield
                    // Read format is:
                    // Int32 - Reserved namespace group
                    int reserved = reader.ReadInt32();
                    // String - Package format ID, which should be "X" for this format
                    string formatID = reader.ReadString();
                    // If there is no such package then treat the remaining bytes as
                    // compatibility padding and discard them.
                    if (formatID.Length != 0 && formatID[0] == 'X')
                    {
                        // Single - Clipping region WEST
                        float clipWest = reader.ReadSingle();
                        // Single - Clipping region NORTH
                        float clipNorth = reader.ReadSingle();
                        // Single - Clipping region EAST
                        float clipEast = reader.ReadSingle();
                        // Single - Clipping region SOUTH
                        float clipSouth = reader.ReadSingle();
                        // The four floats are stored west, north, east, south, the order the
                        // writer derives from LongitudeStart, FurthestNorth, LongitudeStart +
                        // LongitudeSpan and FurthestSouth. The offset read next is relative to the
                        // start of the entities area, not to this record.
                        airfield.AreaClippingRegion = SphereRegion.FromWNES(clipWest, clipNorth, clipEast, clipSouth);
                        // Int32 - Position of start of package body, relative to start of the entities area
                        airfield.DelayLoadMappedEntityOffset = (uint) reader.ReadInt32();
                    }
                    else
                        reader.ReadBytes(20);
                }
                else
                {
                    // Legacy mapped entities
                    for (int j = 0; j < mapDataCount; j++)
                        SkipLegacyMappedEntity(reader);
                    
                    // Legacy entries carry nothing this loader keeps. After skipping them, the
                    // Aerodrome recomputes its own clipping region instead of reading one from the
                    // file.
                    airfield.UpdateClippingRegion();
                }

                airfields[i] = airfield;
            }

            // Once every record is read, the position is the end of the first part the writer
            // produced, because SaveAirfieldsToBinary appends the entities area directly after it.
            // Example: with 4000 bytes of records and an airfield whose entities start at 250
            // within the entities area, the offset becomes 4250, measured from mainBaseOffset.
            uint lengthOfPackage = (uint)stream.Position - mainBaseOffset;
            // After relocation a real offset is at least lengthOfPackage, which is at least eight
            // bytes for the key and count. That leaves 0 free to mean "no mapped entities", and
            // DelayLoadAirfieldInformation tests for 0 rather than the sentinel.
            foreach (Aerodrome airfield in airfields)
            {
                // Relocate map entities offsets to be relative to whole file instead of just this airfield
                if (airfield.DelayLoadMappedEntityOffset != 0x00FFFFFF)
                    airfield.DelayLoadMappedEntityOffset += lengthOfPackage;
                else
                    airfield.DelayLoadMappedEntityOffset = 0u;
            }
            return new EntityPackage<Aerodrome>(airfields);
        }

        /// <summary>
        /// Reads an Int32 element count and rejects it when negative or, on a seekable stream,
        /// larger than the bytes left after the count. Every element occupies at least one byte, so
        /// a larger count cannot be satisfied, and checking first avoids sizing an array from bad
        /// data. On a non-seekable stream only the negative check applies.
        /// </summary>
        private static int ReadElementCount(BinaryReader reader)
        {
            int count = reader.ReadInt32();
            Stream baseStream = reader.BaseStream;
            if (count < 0 || (baseStream.CanSeek && count > baseStream.Length - baseStream.Position))
                throw new InvalidDataException("The element count in the aerodrome data is out of range.");
            return count;
        }

        /// <summary>
        /// Consumes one legacy mapped-entity record without keeping it: an Int32, a string, two
        /// doubles and an Int32, in that order. The layout must stay exact, since the next record
        /// or airfield starts right after it.
        /// </summary>
        private static void SkipLegacyMappedEntity(BinaryReader reader)
        {
            reader.ReadInt32();
            reader.ReadString();
            reader.ReadDouble();
            reader.ReadDouble();
            reader.ReadInt32();
        }

        /// <summary>
        /// Reads a fuel entry as an Int32 type code followed by a comments string, the inverse of
        /// SerializeFuelToBinary.
        /// </summary>
        private static AirfieldFuel DeserializeFuelFromBinary(BinaryReader reader)
        {
            FuelType fuelType = (FuelType) reader.ReadInt32();
            string fuelComments = reader.ReadString();
            return new AirfieldFuel(fuelType, fuelComments);
        }

        /// <summary>
        /// Reads a radio station in the order SerializeFrequencyToBinary writes it: designation,
        /// callsign, frequency, radius as a double, qualifier.
        /// </summary>
        private static RadioStation DeserializeFrequencyFromBinary(BinaryReader reader)
        {
            string designation = reader.ReadString();
            string callsign = reader.ReadString();
            // The frequency is stored as an integer number of kHz and divided as a decimal, so
            // 118505 becomes exactly 118.505 MHz with no binary rounding.
            decimal frequencyMhz = (decimal) reader.ReadInt32() / 1000;
            double radius = reader.ReadDouble();
            string qualifier = reader.ReadString();
            return new RadioStation(designation, callsign, frequencyMhz, radius, qualifier);
        }

        /// <summary>
        /// Reads the runway header, then its base end and optional far end. The fixed-width
        /// reserved fields are read and dropped: three bytes after the surface, and per end a
        /// Single, a UInt32 and nine bytes. They must still be consumed to stay aligned with
        /// SerializeRunwayToBinary and SerializeRunwayEndToBinary.
        /// </summary>
        private static Runway DeserializeRunwayFromBinary(BinaryReader reader)
        {
            float runwayLength = reader.ReadSingle();
            float runwayWidth = reader.ReadSingle();
            // The stored flag is true when the runway is active
            bool runwayActive = reader.ReadBoolean();
            string runwayNotes = reader.ReadString();
            // The surface is one byte followed by three reserved bytes, the same four bytes the
            // writer produces from a single byte plus new byte[3].
            RunwaySurfaceType runwaySurface = (RunwaySurfaceType) reader.ReadByte();
            _ = reader.ReadBytes(3);

            Runway runway = new Runway(runwayLength, runwayWidth, runwaySurface)
            {
                Disused = !runwayActive,
                Notes = runwayNotes
            };

            runway.BaseIdentifier = reader.ReadString();
            runway.BaseThresholdPosition = new EarthPosition(reader.ReadDouble(), reader.ReadDouble());
            runway.BaseThresholdElevation = reader.ReadSingle();
            // This Single is the true bearing written by SerializeRunwayEndToBinary; the loader
            // discards it instead of assigning it to the runway.
            _ = reader.ReadSingle();
            // The writer stores accuracy in both ends, but only the base end's copy is used; the
            // far end's matching byte is discarded below.
            runway.Accuracy = (RunwayAccuracy) reader.ReadByte();
            // Read as an unsigned 16-bit value, so the stored displacement ranges from 0 to 65535.
            runway.BaseThresholdDisplacement = reader.ReadUInt16();
            _ = reader.ReadUInt32();
            _ = reader.ReadBytes(9);

            // A boolean says whether far-end data follows. SaveAirfieldsToBinary always writes
            // true; a false flag leaves the far-end properties unset, and the next byte begins the
            // next runway or the frequency count.
            bool farIdentifierPresent = reader.ReadBoolean();
            if (farIdentifierPresent)
            {
                runway.FarIdentifier = reader.ReadString();
                runway.FarThresholdPosition = new EarthPosition(reader.ReadDouble(), reader.ReadDouble());
                runway.FarThresholdElevation = reader.ReadSingle();
                _ = reader.ReadSingle();
                _ = reader.ReadByte();
                runway.FarThresholdDisplacement = reader.ReadUInt16();
                _ = reader.ReadUInt32();
                _ = reader.ReadBytes(9);
            }

            return runway;
        }

        //
        // Binary serialization
        //

        /// <summary>
        /// Serializes the specified collection of airfields to the specified stream, in the PelroZo SDE format.
        /// </summary>
        /// <param name="stream">The stream to serialize data to.</param>
        /// <param name="airfields">The collection of airfields to be serialized.</param>
        public static void SaveAirfieldsToBinary(Stream stream, IEnumerable<Aerodrome> airfields)
        {
            // We write normal entity information to a different stream, so that we can
            // prepend point counts to it when we move it into the main address space.
            using (MemoryStream entitiesStream = new MemoryStream())
            {
                // normalStream gets the header and every aerodrome record; entitiesStream gets
                // each airfield's length-prefixed mapped-entity block. Records store offsets into
                // entitiesStream, and LoadAirfieldsFromBinary later adds the length of the first
                // part to make them relative to the package start.
                using (MemoryStream normalStream = new MemoryStream())
                {
                    BinaryWriter writer = new BinaryWriter(normalStream, Encoding.UTF8);
                    BinaryWriter entitiesWriter = new BinaryWriter(entitiesStream, Encoding.UTF8);

                    // Header
                    writer.Write(BINARYKEY);

                    // Number of airfields
                    writer.Write(SerializationUtilities.GetEnumCount(airfields));

                    // Airfields
                    foreach (Aerodrome airfield in airfields)
                    {
                        // Common information
                        writer.Write(string.Empty);
                        // BinaryWriter writes each string with a length prefix that ReadString
                        // understands. It throws on null, so Name and the other string fields must
                        // be non-null. The empty string just before fills the unique-identifier
                        // slot.
                        writer.Write(airfield.Name);
                        // Longitude is written before latitude, and LoadAirfieldsFromBinary relies
                        // on that order when it builds the EarthPosition.
                        writer.Write(airfield.Position.LongitudeInDegrees);
                        writer.Write(airfield.Position.LatitudeInDegrees);
                        // A null IcaoEntity is encoded as an empty string, which the loader turns
                        // back into null.
                        writer.Write(airfield.IcaoEntity == null ? string.Empty : airfield.IcaoEntity.Identifier);
                        writer.Write(airfield.LocalIdentifier);
                        writer.Write(airfield.Elevation);
                        writer.Write((int) airfield.TrafficType);
                        writer.Write((int) airfield.FacilityType);
                        writer.Write(airfield.Circuits);
                        // The operator slot is always written empty. The three strings after
                        // OpeningHours are likewise empty placeholders that the loader reads and
                        // discards.
                        writer.Write(string.Empty);
                        writer.Write(airfield.Telephone);
                        writer.Write((byte) airfield.Availability);
                        writer.Write(airfield.Url);
                        writer.Write(airfield.Email);
                        writer.Write(airfield.OpeningHours);
                        writer.Write(string.Empty);
                        writer.Write(string.Empty);
                        writer.Write(string.Empty);

                        // Runways
                        writer.Write(airfield.Runways.Length);
                        // Each collection is a count followed by its elements. Runways,
                        // RadioServices and Fuel must be non-null arrays, since their Length is
                        // read directly.
                        foreach (Runway runway in airfield.Runways)
                            SerializeRunwayToBinary(writer, runway);

                        // Frequencies
                        writer.Write(airfield.RadioServices.Length);
                        foreach (RadioStation communicationsRadio in airfield.RadioServices)
                            SerializeFrequencyToBinary(writer, communicationsRadio);

                        // Fuel
                        writer.Write(airfield.Fuel.Length);
                        foreach (AirfieldFuel fuel in airfield.Fuel)
                            SerializeFuelToBinary(writer, fuel);

                        // Map data
                        // Write format is:
                        // Int32 - Package length (in bytes)
                        // Int32 - Reserved namespace group, 0x00000000
                        // String - Reserved for future extensibility, should be exactly "X"
                        // Single - Clipping region WEST
                        // Single - Clipping region NORTH
                        // Single - Clipping region EAST
                        // Single - Clipping region SOUTH
                        // Int32 - Position of start of package body, relative to start of this package
                        if (airfield.MappedEntities.Length > 0)
                        {
                            // The value 1 is the marker LoadAirfieldsFromBinary checks to choose
                            // its packaged branch; any other value there is treated as a count of
                            // legacy entries.
                            writer.Write(1);
                            writer.Write(0);
                            writer.Write("X");
                            writer.Write((float)airfield.AreaClippingRegion.LongitudeStart);
                            writer.Write((float)airfield.AreaClippingRegion.FurthestNorth);
                            // East is derived, not stored on the region: a region starting at 10.0
                            // degrees with a span of 0.5 writes 10.5. The bounds are narrowed from
                            // double to float, so they are stored in single precision.
                            writer.Write((float)(airfield.AreaClippingRegion.LongitudeStart + airfield.AreaClippingRegion.LongitudeSpan));
                            writer.Write((float)airfield.AreaClippingRegion.FurthestSouth);
                            // The offset is taken before the block is written, so it points at the
                            // block's length prefix, which DelayLoadAirfieldInformation reads
                            // first after relocation. Example: if earlier airfields wrote 300
                            // bytes of blocks, 300 is written here.
                            writer.Write((int)(entitiesWriter.BaseStream.Position));
                            
                            SerializeMappedEntitiesToBinary(entitiesWriter, airfield.MappedEntities);
                        }
                        else
                        {
                            // Nothing here, just say we have zero entities.
                            writer.Write(0);
                        }
                    }

                    // Finalise
                    byte[] buffer = normalStream.ToArray();
                    // The record part is copied first and the entities part directly after it. The
                    // loader's relocation assumes there is no gap between them.
                    stream.Write(buffer, 0, buffer.Length);
                    buffer = entitiesStream.ToArray();
                    stream.Write(buffer, 0, buffer.Length);
                }
            }
        }

        /// <summary>
        /// Reads one mapped entity and sets cancelLoading when the data-type or entity-type byte is
        /// unknown, since the size of unknown data cannot be known and the rest of the block cannot
        /// be parsed. Reserved types return null but still consume their payload, so the next
        /// entity starts at the right byte. The caller keeps reading after a null unless
        /// cancelLoading is set.
        /// </summary>
        private static Entity DeserializeMappedEntityFromBinary(BinaryReader reader, out bool cancelLoading)
        {
            cancelLoading = false;
            // Data type 0 is a point entity; 1 to 4 select a geometry followed by a detail type;
            // any other value cancels loading.
            byte d1 = reader.ReadByte(); // Data type
            if (d1 == 0)
            {
                AirfieldSpotEntityType type = (AirfieldSpotEntityType) reader.ReadByte();
                // Point positions are two Singles, longitude first, unlike the aerodrome position,
                // which is stored as two doubles.
                EarthPosition position = new EarthPosition(reader.ReadSingle(), reader.ReadSingle());
                switch (type)
                {
                    case AirfieldSpotEntityType.HelicopterLandingArea:
                        return AirfieldNamedSpotEntity.CreateHelicopterLandingArea(position, reader.ReadString());
                    case AirfieldSpotEntityType.Business:
                    {
                        AirfieldBusinessType businessType = (AirfieldBusinessType) reader.ReadByte();
                        string text = reader.ReadString();
                        return new AirfieldBusiness(position, businessType, text);
                    }
                    case AirfieldSpotEntityType.Windsock:
                        return new AirfieldWindsock(position);
                    case AirfieldSpotEntityType.YellowC:
                    case AirfieldSpotEntityType.Beacon:
                    case AirfieldSpotEntityType.FuelPump:
                        return new AirfieldSpotEntity(position, type);
                    // Reserved identifiers carry payloads of fixed shapes. Each case reads exactly
                    // that shape and returns null, so data using these types is skipped without
                    // losing alignment.
                    case AirfieldSpotEntityType.Reserved1:
                    case AirfieldSpotEntityType.Reserved2:
                    case AirfieldSpotEntityType.Reserved3:
                    case AirfieldSpotEntityType.Reserved4:
                    case AirfieldSpotEntityType.Reserved5:
                        return null;
                    case AirfieldSpotEntityType.ReservedByte1:
                    case AirfieldSpotEntityType.ReservedByte2:
                    case AirfieldSpotEntityType.ReservedByte3:
                        reader.ReadByte();
                        return null;
                    case AirfieldSpotEntityType.ReservedString1:
                    case AirfieldSpotEntityType.ReservedString2:
                    case AirfieldSpotEntityType.ReservedString3:
                        reader.ReadString();
                        return null;
                    case AirfieldSpotEntityType.ReservedByteString1:
                    case AirfieldSpotEntityType.ReservedByteString2:
                    case AirfieldSpotEntityType.ReservedByteString3:
                        reader.ReadByte();
                        reader.ReadString();
                        return null;
                    // The reserved obstacle form carries one byte and one Single, five bytes in
                    // all.
                    case AirfieldSpotEntityType.ReservedObstacle:
                        reader.ReadByte();
                        reader.ReadSingle();
                        return null;
                    case AirfieldSpotEntityType.ReservedEmpty1:
                    case AirfieldSpotEntityType.ReservedEmpty2:
                    case AirfieldSpotEntityType.ReservedEmpty3:
                        // n/a
                        return null;
                    // An undefined spot type has a payload of unknown length, so the caller must
                    // stop rather than guess.
                    default:
                        cancelLoading = true;
                        return null;
                }
            }
            if (d1 >= 1 && d1 <= 4)
            {
                MultiplePointsGeometry geometry = null;
                switch (d1)
                {
                    case 1:
                    case 2:
                    {
                        // Geometry is a polygon or a polyline, single-part.
                        EarthPosition[] points = new EarthPosition[(int) reader.ReadInt16()];
                        // The point count is a signed 16-bit value. A negative count makes the
                        // array allocation above throw, and that ends loading through the catch
                        // block in DelayLoadAirfieldInformation.
                        for (int pt = 0; pt < points.Length; pt++)
                            points[pt] = new EarthPosition(reader.ReadSingle(), reader.ReadSingle());
                        if (d1 == 1)
                            geometry = new PolygonGeometry(points);
                        else
                            geometry = new PolylineGeometry(points);
                        break;
                    }
                    case 3:
                    {
                        // Geometry is a holy polygon, multi-part.
                        EarthPosition[] points = new EarthPosition[(int) reader.ReadInt16()];
                        // The part count is a single byte, so at most 255 start indices. It is
                        // read before the points, matching the writer: point count, part count,
                        // points, then indices.
                        int[] startIndices = new int[(int) reader.ReadByte()];
                        for (int pt = 0; pt < points.Length; pt++)
                            points[pt] = new EarthPosition(reader.ReadSingle(), reader.ReadSingle());
                        for (int idx = 0; idx < startIndices.Length; idx++)
                            startIndices[idx] = reader.ReadInt16();
                        geometry = new HolyPolygonGeometry(points, startIndices);
                        break;
                    }
                    case 4:
                    {
                        // Geometry is a circle, single-part, with centre and radius.
                        EarthPosition centre = new EarthPosition(reader.ReadSingle(), reader.ReadSingle());
                        // A circle is stored as three Singles: centre longitude, centre latitude
                        // and radius.
                        float radius = reader.ReadSingle();
                        geometry = new CircleGeometry(centre, radius);
                        break;
                    }
                }

                // The detail type follows the geometry. The type-specific fields after it appear
                // in the same order SerializeMappedEntitiesToBinary writes them.
                AirfieldDetail2DType type = (AirfieldDetail2DType) reader.ReadByte();
                switch (type)
                {
                    case AirfieldDetail2DType.Surface:
                    {
                        // Surface detail entity
                        AirfieldSurfaceType surface = (AirfieldSurfaceType) reader.ReadByte();
                        return new AirfieldSurfaceDetail(geometry, surface);
                    }
                    case AirfieldDetail2DType.MainPerimeter:
                    {
                        // Main perimeter entity
                        return AirfieldDetail2D.CreateMainPerimeter(geometry);
                    }
                    case AirfieldDetail2DType.Building:
                    {
                        // Building entity
                        return new AirfieldBuilding(geometry);
                    }
                    case AirfieldDetail2DType.SignalSquare:
                    {
                        return AirfieldDetail2D.CreateSignalSquare(geometry);
                    }
                    case AirfieldDetail2DType.BorderedSurface:
                    {
                        // Border Surface
                        AirfieldSurfaceType surface = (AirfieldSurfaceType) reader.ReadByte();
                        AirfieldSurfaceBorderType border = (AirfieldSurfaceBorderType) reader.ReadByte();
                        return new AirfieldBorderedSurface(geometry, surface, border);
                    }
                    case AirfieldDetail2DType.BorderLine:
                    {
                        // Border Line
                        AirfieldSurfaceBorderType border = (AirfieldSurfaceBorderType) reader.ReadByte();
                        // Line-based details cast the geometry to PolylineGeometry, which throws
                        // InvalidCastException when the data type was a polygon or circle. In
                        // DelayLoadAirfieldInformation that ends the load through its catch block.
                        return new AirfieldBorderLine((PolylineGeometry) geometry, border);
                    }
                    case AirfieldDetail2DType.LineLabel:
                    {
                        // Line Label
                        LineLabelType type3 = (LineLabelType) reader.ReadByte();
                        string text = reader.ReadString();
                        return new AirfieldLineLabel((PolylineGeometry) geometry, type3, text);
                    }
                    case AirfieldDetail2DType.Hold:
                    {
                        // Hold
                        byte flip = reader.ReadByte();
                        string text = reader.ReadString();
                        return new AirfieldHold((PolylineGeometry) geometry, flip, text);
                    }
                    case AirfieldDetail2DType.TaxiwayCentreline:
                    {
                        // Taxiway centreline
                        string text = reader.ReadString();
                        return new AirfieldTaxiwayCentreline((PolylineGeometry) geometry, text);
                    }
                    case AirfieldDetail2DType.NoiseSensitiveArea:
                    {
                        return new AirfieldNoiseSensitiveArea(geometry);
                    }
                    // As with point entities, reserved detail types consume a fixed-shape payload
                    // and return null so the block stays aligned.
                    case AirfieldDetail2DType.ReservedString1:
                    case AirfieldDetail2DType.ReservedString2:
                    case AirfieldDetail2DType.ReservedString3:
                    {
                        reader.ReadString();
                        return null;
                    }
                    case AirfieldDetail2DType.ReservedByte1:
                    case AirfieldDetail2DType.ReservedByte2:
                    case AirfieldDetail2DType.ReservedByte3:
                    {
                        reader.ReadByte();
                        return null;
                    }
                    case AirfieldDetail2DType.ReservedByteString1:
                    case AirfieldDetail2DType.ReservedByteString2:
                    case AirfieldDetail2DType.ReservedByteString3:
                    {
                        reader.ReadByte();
                        reader.ReadString();
                        return null;
                    }
                    case AirfieldDetail2DType.ReservedEmpty1:
                    case AirfieldDetail2DType.ReservedEmpty2:
                    case AirfieldDetail2DType.ReservedEmpty3:
                    {
                        // n/a
                        return null;
                    }
                    case AirfieldDetail2DType.TrafficGuidance:
                    {
                        // Traffic guidance payload: a runways string, a guidance type byte, a
                        // one-byte level count, the levels, then a reserved Int32.
                        string runways = reader.ReadString();
                        AirfieldTrafficGuidanceType type3 = (AirfieldTrafficGuidanceType) reader.ReadByte();
                        AirfieldTrafficGuidanceLevel[] levels = new AirfieldTrafficGuidanceLevel[reader.ReadByte()];
                        for (int idx = 0; idx < levels.Length; idx++)
                        {
                            AirfieldTrafficGuidanceTrafficType trafficType = (AirfieldTrafficGuidanceTrafficType) reader.ReadByte();
                            VerticalPosition level = VerticalPosition.FromShort(reader.ReadUInt16());
                            string qualifier = null;
                            // The top bit of the traffic byte flags that a qualifier string
                            // follows. Example: a stored 0x83 means traffic value 3 with a
                            // qualifier, and subtracting 0x80 restores 3 before the string is
                            // read. Without the bit, no string is read and the qualifier stays
                            // null.
                            if (((byte) trafficType & 0x80) != 0)
                            {
                                trafficType = (AirfieldTrafficGuidanceTrafficType) ((byte)trafficType - 0x80);
                                qualifier = reader.ReadString();
                            }
                            levels[idx] = new AirfieldTrafficGuidanceLevel(trafficType, level, qualifier);
                        }
                        reader.ReadInt32(); // Reserved Flags In32
                        return new AirfieldTrafficGuidance((PolylineGeometry) geometry, runways,
                            type3, levels, false);
                    }
                    default:
                        cancelLoading = true;
                        return null;
                }
            }

            // Data-type bytes above 4 fall through to here and cancel loading.
            cancelLoading = true;
            return null;
        }

        /// <summary>
        /// Writes one airfield's mapped entities as a single block: an Int32 byte length, then the
        /// encoded entities, which is what DelayLoadAirfieldInformation expects. Entities that are
        /// neither spot entities nor 2D details write nothing.
        /// </summary>
        private static void SerializeMappedEntitiesToBinary(BinaryWriter entitiesWriter, IList<Entity> originalEntities)
        {
            // Organize entities in (stable) map layer order first

            List<Entity> entities = new List<Entity>(originalEntities);
            // Sorting a copy leaves the caller's list untouched. Entities are written in ascending
            // MapLayer order and read back in that same order.
            entities.Sort((s1, s2) => s1.MapLayer.CompareTo(s2.MapLayer));

            // The entities go into a separate buffer first because the block's byte length must be
            // written before its contents.
            using (MemoryStream data = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(data, Encoding.UTF8))
                {
                    foreach (Entity entity in entities)
                    {
                        // A spot entity writes data type 0, its type and its position, then its
                        // optional fields in the order the reader expects: the business type byte
                        // first, then the text string if there is one.
                        if (entity is AirfieldSpotEntity spot)
                        {
                            writer.Write((byte) 0);
                            writer.Write((byte) spot.Type);
                            writer.Write((float) spot.Position.LongitudeInDegrees);
                            writer.Write((float) spot.Position.LatitudeInDegrees);
                            if (spot is AirfieldBusiness business)
                                writer.Write((byte)business.BusinessType);
                            if (spot is IAirfieldDetailText txspot)
                                writer.Write(txspot.Text);
                            continue;
                        }

                        if (entity is AirfieldDetail2D detail)
                        {
                            // The geometry tag byte (1 PolygonGeometry, 2 PolylineGeometry, 3
                            // HolyPolygonGeometry, 4 CircleGeometry) must match the values
                            // DeserializeMappedEntityFromBinary switches on.
                            if (detail.Geometry is PolygonGeometry spolygon)
                            {
                                writer.Write((byte) 1);
                                // Point counts are narrowed to 16 bits and coordinates to Single,
                                // so each point takes eight bytes.
                                writer.Write((short) spolygon.Points.Length);
                                for (int i = 0; i < spolygon.Points.Length; i++)
                                {
                                    writer.Write((float) spolygon.Points[i].LongitudeInDegrees);
                                    writer.Write((float) spolygon.Points[i].LatitudeInDegrees);
                                }
                            }
                            else if (detail.Geometry is PolylineGeometry spolyline)
                            {
                                writer.Write((byte)2);
                                writer.Write((short)spolyline.Points.Length);
                                for (int i = 0; i < spolyline.Points.Length; i++)
                                {
                                    writer.Write((float)spolyline.Points[i].LongitudeInDegrees);
                                    writer.Write((float)spolyline.Points[i].LatitudeInDegrees);
                                }
                            }
                            else if (detail.Geometry is HolyPolygonGeometry sholygon)
                            {
                                writer.Write((byte) 3);
                                writer.Write((short) sholygon.Points.Length);
                                // For HolyPolygonGeometry the part count is one byte, and the
                                // start indices come after all points as Int16 values.
                                writer.Write((byte) sholygon.StartIndices.Length);
                                for (int i = 0; i < sholygon.Points.Length; i++)
                                {
                                    writer.Write((float) sholygon.Points[i].LongitudeInDegrees);
                                    writer.Write((float) sholygon.Points[i].LatitudeInDegrees);
                                }
                                for (int i = 0; i < sholygon.StartIndices.Length; i++)
                                    writer.Write((short) sholygon.StartIndices[i]);
                            }
                            else if (detail.Geometry is CircleGeometry scircle)
                            {
                                writer.Write((byte) 4);
                                writer.Write((float) scircle.Centre.LongitudeInDegrees);
                                writer.Write((float) scircle.Centre.LatitudeInDegrees);
                                writer.Write((float) scircle.Radius);
                            }

                            // After the geometry come the detail type and the type-specific
                            // fields. The checks below run in the order the reader consumes those
                            // fields (hold byte, label type, traffic guidance, surface, border,
                            // text), so reordering them would break loading.
                            writer.Write((byte) detail.Type);

                            if (detail is AirfieldHold hold)
                                writer.Write(AirfieldHold.FormatTypeFlip(hold.HoldType, hold.FlipLabel));
                            if (detail is AirfieldLineLabel ll02)
                                writer.Write((byte)ll02.LabelType);

                            if (detail is AirfieldTrafficGuidance tgtype12)
                            {
                                writer.Write(tgtype12.GetStringsForSerialization());
                                writer.Write((byte) tgtype12.GuidanceType);
                                writer.Write((byte) tgtype12.TrafficLevels.Length);
                                foreach (AirfieldTrafficGuidanceLevel trafficInfo in tgtype12.TrafficLevels)
                                {
                                    // A qualifier is signalled by adding 0x80 to the traffic byte,
                                    // so traffic values must stay below 0x80 for the flag to be
                                    // unambiguous. Example: traffic 2 with a qualifier is written
                                    // as 0x82.
                                    writer.Write((byte) ((trafficInfo.Qualifier != null)
                                        ? (AirfieldTrafficGuidanceTrafficType)((byte)trafficInfo.Traffic + 0x80)
                                        : trafficInfo.Traffic));
                                    // The level is written through ToShort and read back through
                                    // VerticalPosition.FromShort.
                                    writer.Write(trafficInfo.Level.ToShort());
                                    if (trafficInfo.Qualifier != null)
                                        writer.Write(trafficInfo.Qualifier);
                                }
                                writer.Write(0); // Reserved Flags In32
                            }
                            
                            // Surface is written before border, matching the reader, which reads
                            // the surface byte before the border byte for BorderedSurface.
                            if (detail is IAirfieldDetailSurface ld)
                                writer.Write((byte) ld.Surface);
                            if (detail is IAirfieldDetailBorder lb)
                                writer.Write((byte) lb.Border);
                            if (detail is IAirfieldDetailText lt)
                                writer.Write(lt.Text);
                        }
                    }
                }

                // The length prefix counts only the entity bytes, not itself. The loader reads it
                // and stops at the position just past those bytes.
                byte[] arr = data.ToArray();
                entitiesWriter.Write(arr.Length);
                entitiesWriter.Write(arr);
            }
        }

        /// <summary>
        /// Fuel is written as the Int32 value of its type followed by the comments string.
        /// </summary>
        private static void SerializeFuelToBinary(BinaryWriter writer, AirfieldFuel fuel)
        {
            writer.Write((int) fuel.Type);
            writer.Write(fuel.Comments);
        }

        private static void SerializeFrequencyToBinary(BinaryWriter writer, RadioStation frequency)
        {
            writer.Write(frequency.Designation);
            writer.Write(frequency.Callsign);
            // The frequency is stored as whole kHz, so 118.505 MHz becomes 118505. Math.Round on a
            // decimal rounds midpoints to even, so 118.5005 becomes 118500.
            writer.Write((int) Math.Round(frequency.FrequencyMhz * 1000));
            writer.Write(frequency.Radius);
            writer.Write(frequency.Qualifier);
        }

        /// <summary>
        /// Writes the runway header and both ends, with a true between them that the reader takes
        /// as "far end present".
        /// </summary>
        private static void SerializeRunwayToBinary(BinaryWriter writer, Runway runway)
        {
            writer.Write(runway.Length);
            writer.Write(runway.Width);
            writer.Write(!runway.Disused); // writeActive - active is the reverse of the disused state for backwards compat
            writer.Write(runway.Notes);
            writer.Write((byte) runway.SurfaceType);
            writer.Write(new byte[3]); // Reserved for expansion to int32

            SerializeRunwayEndToBinary(writer, runway.BaseEnd);
            writer.Write(true);

            SerializeRunwayEndToBinary(writer, runway.FarEnd);
        }

        /// <summary>
        /// Writes one runway end in a fixed layout: identifier, threshold longitude and latitude,
        /// elevation, true bearing, accuracy byte, displacement, a reserved UInt32 and nine
        /// reserved bytes.
        /// </summary>
        private static void SerializeRunwayEndToBinary(BinaryWriter writer, RunwayEnd re)
        {
            writer.Write(re.Identifier);
            writer.Write(re.ThresholdPosition.LongitudeInDegrees);
            writer.Write(re.ThresholdPosition.LatitudeInDegrees);
            writer.Write(re.ThresholdElevation);
            writer.Write(re.TrueBearing);
            // Accuracy belongs to the runway, so both ends write the same byte; the reader keeps
            // only the base end's copy.
            writer.Write((byte) re.Runway.Accuracy);
            writer.Write(re.ThresholdDisplacement);
            writer.Write((uint) 0); // Reserved for expansion to int32
            writer.Write(new byte[9]);
        }

        //
        // XML file i/o
        //

        /// <summary>
        /// Serialize the specified collection of aerodromes to the specified XML stream.
        /// </summary>
        /// <param name="stream">The stream to write to.</param>
        /// <param name="airfields">The collection of aerodromes to serialize.</param>
        public static void SaveAirfieldsToXml(Stream stream, IEnumerable<Aerodrome> airfields)
        {
            // Disposing the XmlTextWriter at the end of this block also closes the stream passed
            // in.
            using (XmlTextWriter writer = new XmlTextWriter(stream, Encoding.UTF8))
            {
                writer.Formatting = Formatting.Indented;
                writer.WriteStartDocument();
                // LoadAirfieldsFromXml checks for the root name AirfieldsList before reading any
                // Airfield children.
                writer.WriteStartElement("AirfieldsList");
                foreach (Aerodrome airfield in airfields)
                {
                    SerializeAirfield(writer, airfield);
                }

                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
        }

        /// <summary>
        /// Writes one Airfield element: scalar fields as attributes, then the child elements
        /// Runways, Frequencies, Fuel and MappedEntities, each holding one element per item.
        /// Enumerated values use the text forms the matching parse helpers accept.
        /// </summary>
        private static void SerializeAirfield(XmlWriter writer, Aerodrome airfield)
        {
            writer.WriteStartElement("Airfield");

            // UniqueIdentifier, Operator, LandingFee, Remarks and Caution are always written
            // empty, and DeserializeAirfield does not read them.
            writer.WriteAttributeString("UniqueIdentifier", string.Empty);
            writer.WriteAttributeString("Name", airfield.Name);
            writer.WriteAttributeString("Position", airfield.Position.ToPlainString());
            writer.WriteAttributeString("IcaoIdentifier",
                (airfield.IcaoEntity == null) ? string.Empty : airfield.IcaoEntity.Identifier);
            writer.WriteAttributeString("LocalIdentifier", airfield.LocalIdentifier);
            writer.WriteAttributeString("Elevation", SerializationUtilities.ConvertToString(airfield.Elevation));
            writer.WriteAttributeString("TrafficType", FormatTrafficType(airfield.TrafficType));
            // UsageType is written as a number; on reading, ParseOwnershipType also accepts the
            // single-letter codes C, M and F.
            writer.WriteAttributeString("UsageType", FormatUsageType(airfield.FacilityType));
            writer.WriteAttributeString("Circuits", airfield.Circuits);
            writer.WriteAttributeString("Operator", string.Empty);
            writer.WriteAttributeString("PPRContact", airfield.Telephone);
            // Availability is the enum's integer value in invariant culture, parsed back with
            // int.Parse.
            writer.WriteAttributeString("Availability", ((int) airfield.Availability).ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("URL", airfield.Url);
            writer.WriteAttributeString("Email", airfield.Email);
            writer.WriteAttributeString("OpeningHours", airfield.OpeningHours);
            writer.WriteAttributeString("LandingFee", string.Empty);
            writer.WriteAttributeString("Remarks", string.Empty);
            writer.WriteAttributeString("Caution", string.Empty);
            // The timestamp has second precision and no zone; DeserializeAirfield marks the parsed
            // value as UTC.
            writer.WriteAttributeString("LastUpdated", airfield.LastUpdated.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture));

            writer.WriteStartElement("Runways");
            foreach (Runway runway in airfield.Runways)
                SerializeRunway(writer, airfield, runway);
            writer.WriteEndElement();

            writer.WriteStartElement("Frequencies");
            foreach (RadioStation frequency in airfield.RadioServices)
            {
                SerializeFrequency(writer, airfield, frequency);
            }

            writer.WriteEndElement();

            writer.WriteStartElement("Fuel");
            foreach (AirfieldFuel fuel in airfield.Fuel)
            {
                SerializeAirfieldFuel(writer, airfield, fuel);
            }

            writer.WriteEndElement();

            writer.WriteStartElement("MappedEntities");
            foreach (Entity entity in airfield.MappedEntities)
            {
                SerializeMappedEntity(writer, airfield, entity);
            }

            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes one mapped entity as either an AirfieldSpotEntity element (type, position,
        /// optional business type and text) or an AirfieldDetail2D element (attributes plus a
        /// geometry child). Other entity types produce no element.
        /// </summary>
        private static void SerializeMappedEntity(XmlWriter writer, Aerodrome airfield, Entity entity)
        {
            // Coordinate format.
            string format = "f8";
            // Format f8 gives eight decimal places, so 51.5 becomes 51.50000000. It applies only
            // to detail geometry; spot positions go through ToPlainString.
            if (entity is AirfieldSpotEntity se)
            {
                writer.WriteStartElement("AirfieldSpotEntity");
                // The spot type is written only as Type; the reader also accepts a Type2 attribute
                // and prefers it when present.
                writer.WriteAttributeString("Type", ((int)se.Type).ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("Position", se.Position.ToPlainString());
                if (se is AirfieldBusiness b)
                    writer.WriteAttributeString("BusinessType", ((byte)b.BusinessType).ToString(CultureInfo.InvariantCulture));
                if (se is IAirfieldDetailText txspot)
                    writer.WriteAttributeString("Text", txspot.Text);
                writer.WriteEndElement();
            }
            if (entity is AirfieldDetail2D detail)
            {
                writer.WriteStartElement("AirfieldDetail2D");
                // Type-specific attributes are written before Type. Attribute order carries no
                // meaning in XML, and the reader looks each one up by name.
                if (detail is AirfieldTrafficGuidance tg)
                {
                    writer.WriteAttributeString("Runways", tg.GetStringsForSerialization());
                    writer.WriteAttributeString("GuidanceType", ((byte)tg.GuidanceType).ToString(CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("TrafficLevels", FormatTrafficLevels(tg.TrafficLevels));
                }
                if (detail is AirfieldHold ld01)
                    writer.WriteAttributeString("HoldType", AirfieldHold.FormatTypeFlip(ld01.HoldType, ld01.FlipLabel).ToString(CultureInfo.InvariantCulture));
                if (detail is AirfieldLineLabel ld02)
                    writer.WriteAttributeString("LabelType", ((byte)ld02.LabelType).ToString(CultureInfo.InvariantCulture));

                IAirfieldDetailSurface ld = detail as IAirfieldDetailSurface;
                IAirfieldDetailBorder lb = detail as IAirfieldDetailBorder;
                IAirfieldDetailText lt = detail as IAirfieldDetailText;
                writer.WriteAttributeString("Type", ((byte)detail.Type).ToString(CultureInfo.InvariantCulture));
                if (ld != null)
                    writer.WriteAttributeString("Surface", ((byte)ld.Surface).ToString(CultureInfo.InvariantCulture));
                if (lb != null)
                    writer.WriteAttributeString("Border", ((byte)lb.Border).ToString(CultureInfo.InvariantCulture));
                if (lt != null)
                    writer.WriteAttributeString("Text", lt.Text);

                // Geometry is written last as a child element, so DeserializeGeometry can find it
                // by element name.
                SerializeGeometry(writer, detail.Geometry, format);
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Serializes the geometric info contained in the specified <see cref="MultiplePointsGeometry"/> to a string of XML.
        /// </summary>
        /// <param name="writer">The writer containing the XML stream.</param>
        /// <param name="geometry">The geometry to serialize.</param>
        /// <param name="coordinateFormatter">A string to be passed to Latitude/Longitude ToString() methods while serializing.</param>
        public static void SerializeGeometry(XmlWriter writer, MultiplePointsGeometry geometry, string coordinateFormatter)
        {
            // At most one branch runs, chosen by the geometry's runtime class; a null or
            // unrecognised geometry throws NotSupportedException. Points are written latitude
            // first as "lat,lon" pairs separated by spaces, e.g. "51.00000000,-1.00000000
            // 51.10000000,-1.00000000" with format f8.
            PolygonGeometry tgeo = geometry as PolygonGeometry;
            PolylineGeometry lgeo = geometry as PolylineGeometry;
            HolyPolygonGeometry sgeo = geometry as HolyPolygonGeometry;
            CircleGeometry cgeo = geometry as CircleGeometry;
            if (tgeo != null)
            {
                writer.WriteStartElement("Polygon");
                string[] pointsArray = new string[tgeo.Points.Length];
                for (int i = 0; i < pointsArray.Length; i++)
                    pointsArray[i] =
                        tgeo.Points[i].LatitudeInDegrees.ToString(coordinateFormatter, CultureInfo.InvariantCulture) +
                        "," + tgeo.Points[i].LongitudeInDegrees.ToString(coordinateFormatter, CultureInfo.InvariantCulture);
                writer.WriteValue(string.Join(" ", pointsArray));
                writer.WriteEndElement();
            }
            else if (lgeo != null)
            {
                writer.WriteStartElement("Polyline");
                string[] pointsArray = new string[lgeo.Points.Length];
                for (int i = 0; i < pointsArray.Length; i++)
                    pointsArray[i] =
                        lgeo.Points[i].LatitudeInDegrees.ToString(coordinateFormatter, CultureInfo.InvariantCulture) +
                        "," + lgeo.Points[i].LongitudeInDegrees.ToString(coordinateFormatter, CultureInfo.InvariantCulture);
                writer.WriteValue(string.Join(" ", pointsArray));
                writer.WriteEndElement();
            }
            else if (sgeo != null)
            {
                // Start indices go in a comma-separated attribute such as "0,12", and the points
                // go in the element text in the same form as a polygon.
                writer.WriteStartElement("HolyPolygon");
                string[] siArray = new string[sgeo.StartIndices.Length];
                for (int i = 0; i < siArray.Length; i++)
                    siArray[i] = sgeo.StartIndices[i].ToString(CultureInfo.InvariantCulture);
                writer.WriteAttributeString("StartIndices", string.Join(",", siArray));
                string[] pointsArray = new string[sgeo.Points.Length];
                for (int i = 0; i < pointsArray.Length; i++)
                    pointsArray[i] =
                        sgeo.Points[i].LatitudeInDegrees.ToString(coordinateFormatter, CultureInfo.InvariantCulture) +
                        "," + sgeo.Points[i].LongitudeInDegrees.ToString(coordinateFormatter, CultureInfo.InvariantCulture);
                writer.WriteValue(string.Join(" ", pointsArray));
                writer.WriteEndElement();
            }
            else if (cgeo != null)
            {
                // A circle has no text content: the centre is a "lat,lon" attribute, and the
                // radius uses the same coordinate format string.
                writer.WriteStartElement("Circle");
                writer.WriteAttributeString("Centre",
                    cgeo.Centre.LatitudeInDegrees.ToString(coordinateFormatter, CultureInfo.InvariantCulture) + "," + 
                    cgeo.Centre.LongitudeInDegrees.ToString(coordinateFormatter, CultureInfo.InvariantCulture));
                writer.WriteAttributeString("Radius", cgeo.Radius.ToString(coordinateFormatter, CultureInfo.InvariantCulture));
                writer.WriteEndElement();
            }
            else
                throw new NotSupportedException();
        }

        /// <summary>
        /// Encodes each level as traffic/level, plus /qualifier when one exists, and joins the
        /// levels with commas. Example: levels (1, L1, no qualifier) and (2, L2, "A,B") become
        /// "1/L1,2/L2/A,B", where L1 and L2 are the levels' ToPlainString output.
        /// </summary>
        private static string FormatTrafficLevels(AirfieldTrafficGuidanceLevel[] trafficLevels)
        {
            string[] strs = new string[trafficLevels.Length];
            for (int i = 0; i < strs.Length; i++)
            {
                strs[i] = ((byte) trafficLevels[i].Traffic).ToString(CultureInfo.InvariantCulture) + "/" +
                          trafficLevels[i].Level.ToPlainString();
                if (trafficLevels[i].Qualifier != null)
                    strs[i] += "/" + trafficLevels[i].Qualifier;
            }

            return string.Join(",", strs);
        }

        /// <summary>
        /// Inverse of FormatTrafficLevels. Splitting on commas would cut a qualifier that contains
        /// one, so the fragments are rejoined first, and each level is then split at its first two
        /// slashes.
        /// </summary>
        private static AirfieldTrafficGuidanceLevel[] ParseTrafficLevels(string s)
        {
            // A fragment that does not start with "number/" continues the previous level's
            // qualifier, which may itself contain commas.
            List<string> parts = new List<string>();
            foreach (string part in s.Split(new[] { ',' }))
            {
                int slash = part.IndexOf('/');
                // A fragment starts a new level only if it has a slash after at least one
                // character and the text before that slash is an unsigned integer; the first
                // fragment is always added. For "1/L1,2/L2/A,B" the fragments are "1/L1", "2/L2/A"
                // and "B"; "B" has no slash, so it is appended to give "2/L2/A,B".
                if (parts.Count > 0 && (slash <= 0 ||
                    !int.TryParse(part.Substring(0, slash), NumberStyles.None, CultureInfo.InvariantCulture, out _)))
                    parts[parts.Count - 1] += "," + part;
                else
                    parts.Add(part);
            }
            string[] strs = parts.ToArray();
            // An empty attribute splits into one empty string, which means no levels rather than
            // one malformed level.
            if (strs.Length == 1 && strs[0].Length == 0)
                return new AirfieldTrafficGuidanceLevel[0];
            
            AirfieldTrafficGuidanceLevel[] levels = new AirfieldTrafficGuidanceLevel[strs.Length];
            for (int i = 0; i < levels.Length; i++)
            {
                // Text before the first slash is the traffic number and the rest is the level. A
                // further slash in the rest starts the qualifier, so "2/L2/A,B" gives traffic 2,
                // level "L2" and qualifier "A,B"; the qualifier may itself contain slashes.
                string traffic = strs[i].Substring(0, strs[i].IndexOf('/'));
                string level = strs[i].Substring(strs[i].IndexOf('/') + 1);
                string qualifier = null;
                if (level.IndexOf('/') != -1)
                {
                    qualifier = level.Substring(level.IndexOf('/') + 1);
                    level = level.Substring(0, level.IndexOf('/'));
                }
                // The traffic number is narrowed through byte before the enum cast, so only its
                // low eight bits are kept.
                levels[i] = new AirfieldTrafficGuidanceLevel(
                    (AirfieldTrafficGuidanceTrafficType) (byte) int.Parse(traffic, CultureInfo.InvariantCulture),
                    VerticalPosition.Parse(level),
                    qualifier);
            }

            return levels;
        }

        /// <summary>
        /// Writes a Fuel element inside the Fuel container, using the text codes FormatFuelType
        /// produces.
        /// </summary>
        private static void SerializeAirfieldFuel(XmlWriter writer, Aerodrome airfield, AirfieldFuel fuel)
        {
            writer.WriteStartElement("Fuel");
            writer.WriteAttributeString("Type", FormatFuelType(fuel.Type));
            writer.WriteAttributeString("Comments", fuel.Comments);
            writer.WriteEndElement();
        }

        private static void SerializeFrequency(XmlWriter writer, Aerodrome airfield, RadioStation frequency)
        {
            writer.WriteStartElement("Frequency");
            writer.WriteAttributeString("Designation", frequency.Designation);
            writer.WriteAttributeString("Callsign", frequency.Callsign);
            // The decimal frequency is written in invariant culture, so 118.505 stays "118.505"
            // whatever the machine's locale.
            writer.WriteAttributeString("Frequency", frequency.FrequencyMhz.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Radius", SerializationUtilities.ConvertToString(frequency.Radius));
            writer.WriteAttributeString("Qualifier", frequency.Qualifier);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Active is "0" for a disused runway and "1" otherwise, the inverse of Disused, as in the
        /// binary form.
        /// </summary>
        private static void SerializeRunway(XmlWriter writer, Aerodrome airfield, Runway runway)
        {
            writer.WriteStartElement("Runway");
            writer.WriteAttributeString("Length", SerializationUtilities.ConvertToString(runway.Length));
            writer.WriteAttributeString("Width", SerializationUtilities.ConvertToString(runway.Width));
            writer.WriteAttributeString("Active", runway.Disused ? "0" : "1");
            writer.WriteAttributeString("Notes", runway.Notes);
            writer.WriteAttributeString("Surface", FormatSurfaceType(runway.SurfaceType));
            writer.WriteAttributeString("Accuracy", ((byte)runway.Accuracy).ToString(CultureInfo.InvariantCulture));
            SerializeRunwayEnd(writer, airfield, runway, runway.BaseEnd, "BaseEnd");
            SerializeRunwayEnd(writer, airfield, runway, runway.FarEnd, "FarEnd");
            writer.WriteEndElement();
        }

        /// <summary>
        /// DeserializeRunway does not read TrueBearing back. ThresholdDisplacement is written in
        /// metres with one decimal place, so 120 becomes "120.0".
        /// </summary>
        private static void SerializeRunwayEnd(XmlWriter writer, Aerodrome airfield, Runway runway, RunwayEnd runwayEnd, string elementName)
        {
            writer.WriteStartElement(elementName);
            writer.WriteAttributeString("Identifier", runwayEnd.Identifier);
            writer.WriteAttributeString("ThresholdPosition", runwayEnd.ThresholdPosition.ToPlainString());
            writer.WriteAttributeString("ThresholdElevation", SerializationUtilities.ConvertToString(runwayEnd.ThresholdElevation));
            writer.WriteAttributeString("TrueBearing", SerializationUtilities.ConvertToString(runwayEnd.TrueBearing));
            writer.WriteAttributeString("ThresholdDisplacement", runwayEnd.ThresholdDisplacementMetres.ToString("f1", CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }

        /// <summary>
        /// Loads a collection of aerodromes from a stream containing XML data in PelroZo format.
        /// </summary>
        /// <param name="stream">The stream to load from.</param>
        /// <returns>A collection containing the deserialized aerodrome data.</returns>
        public static EntityPackage<Aerodrome> LoadAirfieldsFromXml(Stream stream)
        {
            List<Aerodrome> airfields = new List<Aerodrome>();

            XmlDocument document = new XmlDocument();
            document.Load(stream);
            // A document whose root is not AirfieldsList gives an empty package, not an error, and
            // child nodes other than Airfield are skipped.
            if (document.DocumentElement.Name == "AirfieldsList")
            {
                foreach (XmlNode node in document.DocumentElement)
                {
                    if (node.Name == "Airfield")
                    {
                        Aerodrome airfield = DeserializeAirfield(node);
                        airfields.Add(airfield);
                    }
                }
            }

            return new EntityPackage<Aerodrome>(airfields);
        }

        /// <summary>
        /// Reads the Airfield element's attributes, then its optional Runways, Frequencies, Fuel
        /// and MappedEntities children. Every attribute read through .Value is required: a missing
        /// one gives a null XmlAttribute and a NullReferenceException.
        /// </summary>
        private static Aerodrome DeserializeAirfield(XmlNode node)
        {
            string name = node.Attributes["Name"].Value;
            EarthPosition position = EarthPosition.Parse(node.Attributes["Position"].Value);
            // An empty IcaoIdentifier means no ICAO entity, matching the writer's encoding of
            // null.
            IcaoEntity icaoEntity = node.Attributes["IcaoIdentifier"].Value.Length == 0 ? null : IcaoEntity.GetIcaoEntity(node.Attributes["IcaoIdentifier"].Value);
            string localIdentifier = node.Attributes["LocalIdentifier"].Value;
            float elevation = SerializationUtilities.ParseFloat(node.Attributes["Elevation"].Value);
            AirfieldPrimaryTrafficType trafficType = ParseTrafficType(node.Attributes["TrafficType"].Value);
            AirfieldFacilityType facilityType = ParseOwnershipType(node.Attributes["UsageType"].Value);
            string circuits = node.Attributes["Circuits"].Value;
            string telephone = node.Attributes["PPRContact"].Value;
            AirfieldAvailability availability = ((AirfieldAvailability)int.Parse(node.Attributes["Availability"].Value, CultureInfo.InvariantCulture));
            string url = node.Attributes["URL"].Value;
            string email = node.Attributes["Email"].Value;
            string openingHours = node.Attributes["OpeningHours"].Value;
            // ParseExact requires exactly the writer's 14-digit yyyyMMddHHmmss form. SpecifyKind
            // then marks the value as UTC without shifting it.
            DateTime lastUpdated = DateTime.ParseExact(node.Attributes["LastUpdated"].Value, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
            lastUpdated = DateTime.SpecifyKind(lastUpdated, DateTimeKind.Utc);

            Aerodrome airfield = new Aerodrome(name, position, icaoEntity, localIdentifier)
            {
                // Common information
                Availability = availability,
                Circuits = circuits,
                Elevation = elevation,
                Email = email,
                OpeningHours = openingHours,
                Telephone = telephone,
                TrafficType = trafficType,
                Url = url,
                FacilityType = facilityType,
                LastUpdated = lastUpdated,
            };

            // Runways
            XmlNode runwaysNode = node["Runways"];
            // A missing container leaves the property as the constructor set it, while a present
            // but empty container assigns an empty array.
            if (runwaysNode != null)
            {
                List<Runway> runways = new List<Runway>();
                foreach (XmlNode runwayNode in runwaysNode)
                {
                    if (runwayNode.Name == "Runway")
                    {
                        Runway runway = DeserializeRunway(runwayNode, airfield);
                        runways.Add(runway);
                    }
                }

                airfield.Runways = runways.ToArray();
            }

            // Frequencies
            var frequenciesNode = node["Frequencies"];
            if (frequenciesNode !=  null)
            {
                List<RadioStation> radios = new List<RadioStation>();
                foreach (XmlNode frequencyNode in frequenciesNode)
                {
                    if (frequencyNode.Name == "Frequency")
                    {
                        RadioStation radio = DeserializeFrequency(frequencyNode, airfield);
                        radios.Add(radio);
                    }
                }

                airfield.RadioServices = radios.ToArray();
            }

            // Fuel
            var fuelNode = node["Fuel"];
            if (fuelNode != null)
            {
                List<AirfieldFuel> fuels = new List<AirfieldFuel>();
                foreach (XmlNode fuelChildNode in fuelNode)
                {
                    if (fuelChildNode.Name == "Fuel")
                    {
                        AirfieldFuel fuel = DeserializeAirfieldFuel(fuelChildNode, airfield);
                        fuels.Add(fuel);
                    }
                }
                airfield.Fuel = fuels.ToArray();
            }

            // Map data
            var mappedEntitiesNode = node["MappedEntities"];
            if (mappedEntitiesNode != null)
            {
                List<Entity> entities = new List<Entity>();
                foreach (XmlNode entityNode in mappedEntitiesNode)
                {
                    // Unrecognised element names give null and are dropped, whereas recognised
                    // elements with unsupported type numbers throw.
                    Entity entity = DeserializeMappedEntity(entityNode, airfield);
                    if (entity != null)
                        entities.Add(entity);
                }
                airfield.MappedEntities = entities.ToArray();
            }

            // The clipping region is updated last, after runways and mapped entities are assigned,
            // unlike the packaged binary path, which reads the region from the file.
            airfield.UpdateClippingRegion();
            return airfield;
        }

        /// <summary>
        /// Dispatches on the element name. Spot entities need a defined AirfieldSpotEntityType,
        /// taken from Type2 when present and otherwise from Type; any type without its own case
        /// becomes a plain AirfieldSpotEntity.
        /// </summary>
        private static Entity DeserializeMappedEntity(XmlNode node, Aerodrome airfield)
        {
            switch (node.Name)
            {
                case "AirfieldSpotEntity":
                {
                    AirfieldSpotEntityType type = (node.Attributes["Type2"] != null)
                        ? (AirfieldSpotEntityType) int.Parse(node.Attributes["Type2"].Value, CultureInfo.InvariantCulture)
                        : (AirfieldSpotEntityType) int.Parse(node.Attributes["Type"].Value, CultureInfo.InvariantCulture);
                    // Enum.IsDefined rejects numbers with no named member, so an unknown spot type
                    // stops the whole load with NotSupportedException.
                    if (!Enum.IsDefined(typeof(AirfieldSpotEntityType), type))
                        throw new NotSupportedException("This file contains data from a newer version of PelroZo so it cannot be loaded.");
                    EarthPosition position = EarthPosition.Parse(node.Attributes["Position"].Value);
                    switch (type)
                    {
                        case AirfieldSpotEntityType.HelicopterLandingArea:
                        {
                            // Helicopter landing areas accept a missing Text attribute and default
                            // it to empty, whereas Business requires both BusinessType and Text.
                            string text = (node.Attributes["Text"] != null) ? node.Attributes["Text"].Value : string.Empty;
                            return AirfieldNamedSpotEntity.CreateHelicopterLandingArea(position, text);
                        }
                        case AirfieldSpotEntityType.Business:
                            return new AirfieldBusiness(position, 
                                (AirfieldBusinessType) (byte) int.Parse(node.Attributes["BusinessType"].Value),
                                node.Attributes["Text"].Value);
                        case AirfieldSpotEntityType.Windsock:
                            return new AirfieldWindsock(position);
                        default:
                            return new AirfieldSpotEntity(position, type);
                    }
                }
                case "AirfieldDetail2D":
                    return DeserializeAirfieldDetail2D(node);
            }

            return null;
        }

        /// <summary>
        /// Deserializes geometric data from the specified XmlNode.
        /// </summary>
        /// <param name="node">The node containing the geometric data.</param>
        /// <returns>A MultiplePointsGeometry containing the specified data.</returns>
        public static MultiplePointsGeometry DeserializeGeometry(XmlNode node)
        {
            // Returns null when the node has none of the four geometry children. For point lists,
            // the text is split on both spaces and commas into one flat sequence alternating
            // latitude and longitude.
            MultiplePointsGeometry geometry = null;
            XmlNode polygon = node["Polygon"];
            XmlNode polyline = node["Polyline"];
            XmlNode holyPolygon = node["HolyPolygon"];
            XmlNode circle = node["Circle"];
            if (polygon != null || polyline != null || holyPolygon != null)
            {
                // Points come from the first text child of whichever point element is present,
                // checked in HolyPolygon, Polygon, Polyline order; an element with no text child
                // fails on FirstChild.
                string value =
                    holyPolygon != null ? holyPolygon.FirstChild.Value :
                    polygon != null ? polygon.FirstChild.Value :
                    polyline.FirstChild.Value;
                // Example: "51.1,-1.2 51.3,-1.4" splits into four strings and gives two positions,
                // each built as EarthPosition(longitude, latitude): (-1.2, 51.1) and (-1.4, 51.3).
                // A trailing odd value is dropped by the division by two.
                string[] strs = value.Split(new [] { ' ', ',' });
                EarthPosition[] positions = new EarthPosition[strs.Length / 2];
                for (int i = 0; i < positions.Length; i++)
                    positions[i] = new EarthPosition(
                        double.Parse(strs[i * 2 + 1], CultureInfo.InvariantCulture),
                        double.Parse(strs[i * 2], CultureInfo.InvariantCulture));
                if (polygon != null)
                    geometry = new PolygonGeometry(positions);
                else if (polyline != null)
                    geometry = new PolylineGeometry(positions);
                else if (holyPolygon != null)
                {
                    // Start indices come from the comma-separated StartIndices attribute, so
                    // "0,12" gives [0, 12].
                    string[] sstrs = holyPolygon.Attributes["StartIndices"].Value.Split(new[] { ',' });
                    int[] startIndices = new int[sstrs.Length];
                    for (int i = 0; i < startIndices.Length; i++)
                        startIndices[i] = int.Parse(sstrs[i], CultureInfo.InvariantCulture);
                    geometry = new HolyPolygonGeometry(positions, startIndices);
                }
            }
            else if (circle != null)
            {
                // The centre is split at its first comma: the part after it is longitude, the part
                // before it latitude. Both are parsed as float, so the centre keeps only single
                // precision, unlike polygon points, which are parsed as double.
                string centre = circle.Attributes["Centre"].Value;
                EarthPosition centreP = new EarthPosition(
                    float.Parse(centre.Substring(centre.IndexOf(',') + 1), CultureInfo.InvariantCulture),
                    float.Parse(centre.Substring(0, centre.IndexOf(',')), CultureInfo.InvariantCulture));
                float radius = float.Parse(circle.Attributes["Radius"].Value, CultureInfo.InvariantCulture);
                geometry = new CircleGeometry(centreP, radius);
            }

            return geometry;
        }

        /// <summary>
        /// Builds the 2D detail named by the numeric Type attribute, reading only the attributes
        /// that type uses. Line-based types cast the geometry to PolylineGeometry and throw
        /// InvalidCastException for other shapes, and unknown type numbers throw
        /// NotSupportedException.
        /// </summary>
        private static Entity DeserializeAirfieldDetail2D(XmlNode node)
        {
            AirfieldDetail2DType type = (AirfieldDetail2DType)(byte)int.Parse(node.Attributes["Type"].Value, CultureInfo.InvariantCulture);
            MultiplePointsGeometry mp = DeserializeGeometry(node);
            AirfieldSurfaceType surface;
            AirfieldSurfaceBorderType border;
            string text;
            switch (type)
            {
                case AirfieldDetail2DType.Surface:
                    surface = (AirfieldSurfaceType) (byte) int.Parse(node.Attributes["Surface"].Value, CultureInfo.InvariantCulture);
                    return new AirfieldSurfaceDetail(mp, surface);
                case AirfieldDetail2DType.MainPerimeter:
                    return AirfieldDetail2D.CreateMainPerimeter(mp);
                case AirfieldDetail2DType.Building:
                    return new AirfieldBuilding(mp);
                case AirfieldDetail2DType.SignalSquare:
                    return AirfieldDetail2D.CreateSignalSquare(mp);
                case AirfieldDetail2DType.BorderedSurface:
                    surface = (AirfieldSurfaceType) (byte) int.Parse(node.Attributes["Surface"].Value, CultureInfo.InvariantCulture);
                    border = (AirfieldSurfaceBorderType) (byte) int.Parse(node.Attributes["Border"].Value, CultureInfo.InvariantCulture);
                    return new AirfieldBorderedSurface(mp, surface, border);
                case AirfieldDetail2DType.BorderLine:
                    border = (AirfieldSurfaceBorderType) (byte) int.Parse(node.Attributes["Border"].Value, CultureInfo.InvariantCulture);
                    return new AirfieldBorderLine((PolylineGeometry) mp, border);
                case AirfieldDetail2DType.LineLabel:
                    text = node.Attributes["Text"].Value;
                    // LabelType is optional and defaults to LineLabelType.Flow when absent.
                    LineLabelType subType = LineLabelType.Flow;
                    if (node.Attributes["LabelType"] != null)
                        subType = (LineLabelType) (byte) int.Parse(node.Attributes["LabelType"].Value, CultureInfo.InvariantCulture);
                    return new AirfieldLineLabel((PolylineGeometry) mp, subType, text);
                case AirfieldDetail2DType.Hold:
                    text = node.Attributes["Text"].Value;
                    // HoldType holds the combined value produced by AirfieldHold.FormatTypeFlip,
                    // passed back unchanged as a byte.
                    return new AirfieldHold((PolylineGeometry) mp,
                        (byte)int.Parse(node.Attributes["HoldType"].Value, CultureInfo.InvariantCulture), text);
                case AirfieldDetail2DType.TaxiwayCentreline:
                    text = node.Attributes["Text"].Value;
                    return new AirfieldTaxiwayCentreline((PolylineGeometry) mp, text);
                case AirfieldDetail2DType.NoiseSensitiveArea:
                    return new AirfieldNoiseSensitiveArea(mp);
                case AirfieldDetail2DType.TrafficGuidance:
                    // The TrafficLevels attribute goes through ParseTrafficLevels, which restores
                    // qualifiers that contain commas.
                    return new AirfieldTrafficGuidance((PolylineGeometry) mp, node.Attributes["Runways"].Value,
                        (AirfieldTrafficGuidanceType) (byte) int.Parse(node.Attributes["GuidanceType"].Value, CultureInfo.InvariantCulture),
                        ParseTrafficLevels(node.Attributes["TrafficLevels"].Value), true);
                default:
                    throw new NotSupportedException("This file contains data from a newer version of PelroZo so it cannot be loaded.");
            }
        }

        /// <summary>
        /// Unknown fuel codes do not fail, because ParseFuelType maps them to AvGas100LL.
        /// </summary>
        private static AirfieldFuel DeserializeAirfieldFuel(XmlNode node, Aerodrome airfield)
        {
            FuelType type = ParseFuelType(node.Attributes["Type"].Value);
            string comments = node.Attributes["Comments"].Value;
            return new AirfieldFuel(type, comments);
        }

        /// <summary>
        /// Radius is parsed as a float here, while the binary form stores it as a double.
        /// </summary>
        private static RadioStation DeserializeFrequency(XmlNode node, Aerodrome airfield)
        {
            string designation = node.Attributes["Designation"].Value;
            string callsign = node.Attributes["Callsign"].Value;
            decimal frequencyMhz = SerializationUtilities.ParseDecimal(node.Attributes["Frequency"].Value);
            float radius = SerializationUtilities.ParseFloat(node.Attributes["Radius"].Value);
            string qualifier = node.Attributes["Qualifier"].Value;

            return new RadioStation(designation, callsign, frequencyMhz, radius, qualifier);
        }

        /// <summary>
        /// Reads a Runway element. Accuracy, both ThresholdDisplacement attributes and FarEnd are
        /// optional. BaseEnd is required: without it runwayEnd is null and the next line throws.
        /// </summary>
        private static Runway DeserializeRunway(XmlNode node, Aerodrome airfield)
        {
            float runwayLength = SerializationUtilities.ParseFloat(node.Attributes["Length"].Value);
            float runwayWidth = SerializationUtilities.ParseFloat(node.Attributes["Width"].Value);
            // Only the exact string "1" counts as active; any other value, including "true", marks
            // the runway disused.
            bool runwayActive = node.Attributes["Active"].Value == "1";
            string runwayNotes = node.Attributes["Notes"].Value;
            RunwaySurfaceType runwaySurface = ParseSurfaceType(node.Attributes["Surface"].Value);
            RunwayAccuracy runwayAccuracy = RunwayAccuracy.Unknown;
            if (node.Attributes["Accuracy"] != null)
                runwayAccuracy = (RunwayAccuracy) (byte) int.Parse(node.Attributes["Accuracy"].Value, CultureInfo.InvariantCulture);

            Runway runway = new Runway(runwayLength, runwayWidth, runwaySurface)
            {
                Disused = !runwayActive,
                Notes = runwayNotes,
                Accuracy = runwayAccuracy,
            };

            XmlElement runwayEnd = node["BaseEnd"];
            runway.BaseIdentifier = runwayEnd.Attributes["Identifier"].Value;
            runway.BaseThresholdPosition = EarthPosition.Parse(runwayEnd.Attributes["ThresholdPosition"].Value);
            runway.BaseThresholdElevation = SerializationUtilities.ParseFloat(runwayEnd.Attributes["ThresholdElevation"].Value);
            if (runwayEnd.Attributes["ThresholdDisplacement"] != null)
                runway.BaseThresholdDisplacementMetres = float.Parse(runwayEnd.Attributes["ThresholdDisplacement"].Value, CultureInfo.InvariantCulture);

            runwayEnd = node["FarEnd"];
            if (runwayEnd != null)
            {
                runway.FarIdentifier = runwayEnd.Attributes["Identifier"].Value;
                runway.FarThresholdPosition = EarthPosition.Parse(runwayEnd.Attributes["ThresholdPosition"].Value);
                runway.FarThresholdElevation = SerializationUtilities.ParseFloat(runwayEnd.Attributes["ThresholdElevation"].Value);
                if (runwayEnd.Attributes["ThresholdDisplacement"] != null)
                    runway.FarThresholdDisplacementMetres = float.Parse(runwayEnd.Attributes["ThresholdDisplacement"].Value, CultureInfo.InvariantCulture);
            }

            return runway;
        }

        /// <summary>
        /// Sets the (optional) magnetic declination algorithm class for use in calculating true headings.
        /// </summary>
        /// <param name="magneticDeclination">The class to use.</param>
        internal static void SetMagneticDeclinationCalculator(MagneticDeclination magneticDeclination)
        {
            // Replaces the calculator for every later call of ConvertRunwayIdentifierToAlignment;
            // passing null turns declination adjustment off.
            AerodromeLoader.magneticDeclination = magneticDeclination;
        }

        /// <summary>
        /// Maps each surface to its upper-case name, the exact inverse of ParseSurfaceType. An
        /// unlisted value throws NotSupportedException, so a new surface type needs a case in both
        /// methods.
        /// </summary>
        private static string FormatSurfaceType(RunwaySurfaceType surface)
        {
            switch (surface)
            {
                case RunwaySurfaceType.Water:
                    return "WATER";
                case RunwaySurfaceType.Asphalt:
                    return "ASPHALT";
                case RunwaySurfaceType.Concrete:
                    return "CONCRETE";
                case RunwaySurfaceType.Grass:
                    return "GRASS";
                case RunwaySurfaceType.Ice:
                    return "ICE";
                case RunwaySurfaceType.Gravel:
                    return "GRAVEL";
                case RunwaySurfaceType.Metal:
                    return "METAL";
                case RunwaySurfaceType.Unknown:
                    return "UNKNOWN";
                case RunwaySurfaceType.Sand:
                    return "SAND";
                case RunwaySurfaceType.Snow:
                    return "SNOW";
                case RunwaySurfaceType.Earth:
                    return "EARTH";
                case RunwaySurfaceType.Mixed:
                    return "MIXED";
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Calculates a numerical alignment representation from the specified runway base identifier and nearby position.
        /// </summary>
        /// <param name="baseEndIdentifier">The identifier of the base end of the runway.</param>
        /// <param name="nearbyPosition">A position near the runway, used to estimate the magnetic declination in the area.</param>
        /// <returns>A magnetic heading in degrees.</returns>
        public static double ConvertRunwayIdentifierToAlignment(string baseEndIdentifier, EarthPosition nearbyPosition)
        {
            int baseRunwayAlignment;
            // A two-digit identifier is multiplied by ten, so "09" gives 90. Three or more
            // characters are accepted when the third is a letter, so "27L" gives 270. Anything
            // else, such as "9" or "H1", returns NaN.
            if (baseEndIdentifier.Length == 2 && char.IsNumber(baseEndIdentifier, 0) &&
                char.IsNumber(baseEndIdentifier, 1))
            {
                baseRunwayAlignment = int.Parse(baseEndIdentifier, CultureInfo.InvariantCulture) * 10;
            }
            else if (baseEndIdentifier.Length >= 3 && char.IsNumber(baseEndIdentifier, 0) &&
                     char.IsNumber(baseEndIdentifier, 1) && char.IsLetter(baseEndIdentifier, 2))
            {
                baseRunwayAlignment = int.Parse(baseEndIdentifier.Substring(0, 2), CultureInfo.InvariantCulture) * 10;
            }
            else
                return double.NaN;

            // Without a calculator or a known position, the unadjusted figure is returned.
            if (AerodromeLoader.magneticDeclination == null || nearbyPosition == EarthPosition.Unknown)
                return baseRunwayAlignment;

            MagneticDeclinationWarning warning;
            // The declination is computed for the current UTC date at altitude zero, with latitude
            // passed before longitude. Example: "27L" with a declination of -2.5 returns 267.5,
            // and a NaN declination falls back to 270. The warning output is not examined.
            float deviation = AerodromeLoader.magneticDeclination.CalculateDeclination(DateTime.UtcNow,
                (float) nearbyPosition.LatitudeInDegrees, (float) nearbyPosition.LongitudeInDegrees, 0f, out warning);
            return !float.IsNaN(deviation) ? (baseRunwayAlignment + deviation) : baseRunwayAlignment;
        }

        /// <summary>
        /// Inverse of FormatSurfaceType. Matching is case-sensitive, and an unknown name throws
        /// NotSupportedException naming the value.
        /// </summary>
        private static RunwaySurfaceType ParseSurfaceType(string surface)
        {
            switch (surface)
            {
                case "WATER":
                    return RunwaySurfaceType.Water;
                case "ASPHALT":
                    return RunwaySurfaceType.Asphalt;
                case "CONCRETE":
                    return RunwaySurfaceType.Concrete;
                case "GRASS":
                    return RunwaySurfaceType.Grass;
                case "ICE":
                    return RunwaySurfaceType.Ice;
                case "GRAVEL":
                    return RunwaySurfaceType.Gravel;
                case "METAL":
                    return RunwaySurfaceType.Metal;
                case "UNKNOWN":
                    return RunwaySurfaceType.Unknown;
                case "SAND":
                    return RunwaySurfaceType.Sand;
                case "SNOW":
                    return RunwaySurfaceType.Snow;
                case "EARTH":
                    return RunwaySurfaceType.Earth;
                case "MIXED":
                    return RunwaySurfaceType.Mixed;
                default:
                    throw new NotSupportedException(string.Format("The value {0} is not a supported runway surface type.", surface));
            }
        }

        /// <summary>
        /// Unlike the other parsers, an unknown code falls back to AvGas100LL instead of throwing.
        /// </summary>
        private static FuelType ParseFuelType(string fuelType)
        {
            switch (fuelType)
            {
                case "AVGAS":
                    return FuelType.AvGas100LL;
                case "JETA":
                    return FuelType.JetA;
                case "MOGAS":
                    return FuelType.Mogas;
                case "UL91":
                    return FuelType.AvGasUL91;
                case "ELECTRIC":
                    return FuelType.Electricity;
                default:
                    return FuelType.AvGas100LL;
            }
        }

        /// <summary>
        /// Inverse of ParseFuelType for the five listed types; any other value throws.
        /// </summary>
        private static string FormatFuelType(FuelType fuelType)
        {
            switch (fuelType)
            {
                case FuelType.AvGas100LL:
                    return "AVGAS";
                case FuelType.JetA:
                    return "JETA";
                case FuelType.Mogas:
                    return "MOGAS";
                case FuelType.AvGasUL91:
                    return "UL91";
                case FuelType.Electricity:
                    return "ELECTRIC";
                default:
                    throw new NotSupportedException();
            }
        }


        /// <summary>
        /// Maps availability to a two-letter code, with Unknown as an empty string; other values
        /// throw.
        /// </summary>
        private static string FormatAvailability(AirfieldAvailability availability)
        {
            switch (availability)
            {
                case AirfieldAvailability.Private:
                    return "PR";
                case AirfieldAvailability.Public:
                    return "PU";
                case AirfieldAvailability.Unknown:
                    return string.Empty;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Usage types are written as their integer value, so a member with value 2 becomes "2".
        /// </summary>
        private static string FormatUsageType(AirfieldFacilityType usageType)
        {
            return ((int) usageType).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Each traffic type maps to one letter, the inverse of ParseTrafficType; other values
        /// throw NotSupportedException.
        /// </summary>
        private static string FormatTrafficType(AirfieldPrimaryTrafficType trafficType)
        {
            switch (trafficType)
            {
                case AirfieldPrimaryTrafficType.Airfield:
                    return "A";
                case AirfieldPrimaryTrafficType.Heliport:
                    return "H";
                case AirfieldPrimaryTrafficType.SeaplaneBase:
                    return "S";
                case AirfieldPrimaryTrafficType.MicrolightSite:
                    return "M";
                case AirfieldPrimaryTrafficType.Disused:
                    return "D";
                case AirfieldPrimaryTrafficType.GlidingSite:
                    return "G";
                case AirfieldPrimaryTrafficType.BallooningSite:
                    return "B";
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Accepts either a single-letter code or an integer. A single letter must be C, M or F,
        /// otherwise InvalidOperationException is thrown. Any other string goes to int.Parse, so
        /// "2" becomes facility type 2 and "CM" throws FormatException.
        /// </summary>
        private static AirfieldFacilityType ParseOwnershipType(string usageType)
        {
            if (usageType.Length == 1 && char.IsLetter(usageType[0]))
            {
                switch (usageType)
                {
                    case "C":
                        return AirfieldFacilityType.Civilian;
                    case "M":
                        return AirfieldFacilityType.Military;
                    case "F":
                        return AirfieldFacilityType.PrivateAerodrome;
                    default:
                        throw new InvalidOperationException("Unexpected airfield usage type encountered.");
                }
            }

            return (AirfieldFacilityType) int.Parse(usageType, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Case-sensitive inverse of FormatTrafficType; unknown letters throw
        /// InvalidOperationException.
        /// </summary>
        private static AirfieldPrimaryTrafficType ParseTrafficType(string trafficType)
        {
            switch (trafficType)
            {
                case "A":
                    return AirfieldPrimaryTrafficType.Airfield;
                case "H":
                    return AirfieldPrimaryTrafficType.Heliport;
                case "S":
                    return AirfieldPrimaryTrafficType.SeaplaneBase;
                case "M":
                    return AirfieldPrimaryTrafficType.MicrolightSite;
                case "D":
                    return AirfieldPrimaryTrafficType.Disused;
                case "G":
                    return AirfieldPrimaryTrafficType.GlidingSite;
                case "B":
                    return AirfieldPrimaryTrafficType.BallooningSite;
                default:
                    throw new InvalidOperationException("Unexpected airfield traffic type encountered.");
            }
        }

        /// <summary>
        /// Loads the postponed parts of the specified airfield.
        /// </summary>
        /// <param name="airfield">The airfield to load data for.</param>
        /// <param name="embeddedFile">The chart in the embedded file cache where this file is stored.</param>
        internal static void DelayLoadAirfieldInformation(Aerodrome airfield, ChartFileEmbeddedFile embeddedFile)
        {
            // Fills in the parts LoadAirfieldsFromBinary skipped, by reopening the chart file
            // named through the airfield's DelayLoadSourceFile and seeking to offsets recorded
            // during that load. The file is opened fresh on each call and closed at the end.
            try
            {
                string chartFilename = airfield.DelayLoadSourceFile?.Chart.Filename;
                if (chartFilename == null)
                    return; // no point loading anyway - the file or cache may have been unloaded.

                using (var stream = File.OpenRead(chartFilename))
                using (var reader = new BinaryReader(stream, Encoding.UTF8))
                {
                    // Seek to the start of the entity array header.
                    stream.Seek((long) embeddedFile.ContentOffset, SeekOrigin.Begin);
                    // The content offset plus the record's base offset lands on the first byte of
                    // this airfield's record, the position captured before its unique identifier
                    // was read.
                    stream.Seek((long) airfield.DelayLoadBaseOffset, SeekOrigin.Current);
                    // These skips retrace the record layout up to the telephone field: unique
                    // identifier, name, longitude, latitude, ICAO, local identifier, elevation,
                    // traffic and facility types, circuits and operator. Any change to the record
                    // layout must be made here too.
                    reader.ReadString();
                    reader.ReadString();
                    reader.ReadDouble();
                    reader.ReadDouble();
                    reader.ReadString();
                    reader.ReadString();
                    reader.ReadSingle();
                    reader.ReadInt32();
                    reader.ReadInt32();
                    reader.ReadString();
                    reader.ReadString();
                    // Telephone, URL, email and opening hours are assigned here. The availability
                    // byte between telephone and URL is read only to move past it.
                    airfield.Telephone = reader.ReadString();
                    reader.ReadByte();
                    airfield.Url = reader.ReadString();
                    airfield.Email = reader.ReadString();
                    airfield.OpeningHours = reader.ReadString();
                    
                    // Zero is the relocated value for an airfield without a packaged block, so
                    // such airfields keep their existing MappedEntities.
                    if (airfield.DelayLoadMappedEntityOffset != 0u)
                    {
                        // Skip straight to the mapped entities.
                        List<Entity> entities = new List<Entity>();
                        stream.Seek((long) embeddedFile.ContentOffset, SeekOrigin.Begin);
                        stream.Seek((long) airfield.DelayLoadMappedEntityOffset, SeekOrigin.Current);
                        // The block starts with its byte length, written by
                        // SerializeMappedEntitiesToBinary, and the loop stops once the position
                        // reaches the end of that block.
                        int lengthOfEntities = reader.ReadInt32();
                        int finalStreamPosition = (int) stream.Position + lengthOfEntities;

                        while (stream.Position < finalStreamPosition)
                        {
                            // Null entities from reserved types are skipped and reading continues;
                            // cancelLoading ends the loop early but keeps the entities read so
                            // far.
                            var entity = DeserializeMappedEntityFromBinary(reader, out bool cancelLoading);
                            if (cancelLoading)
                                break;
                            if (entity != null)
                                entities.Add(entity);
                        }

                        // The assignment happens only after the loop, so an exception during
                        // parsing leaves MappedEntities unchanged, since the catch below ignores
                        // it.
                        airfield.MappedEntities = entities.ToArray();
                    }
                }
            }
            catch
            {
                // Any error when attempting to lazy-load the data from the chart file means the file
                // or the file cache may have changed, possibly while the app is running.
                // So don't mind if we can't load the data at this time.
            }
        }
    }
}
