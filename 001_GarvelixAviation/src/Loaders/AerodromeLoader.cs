/*
 * Reads and writes collections of aerodromes, with their runways, radio frequencies, fuel and
 * mapped airfield entities, in a compact binary format and in an XML format. The binary writer
 * emits a body of fixed-order airfield records followed by a separate entities section. Each
 * record that has entities stores its clipping bounds and an offset into that section. The binary
 * reader loads the body eagerly and keeps per-record and per-entity offsets, so that
 * DelayLoadAirfieldInformation can later reopen the chart file, fill in contact details and decode
 * the entities on demand. The XML path walks an XmlDocument and parses every section at once. Each
 * Serialize*ToBinary method must stay in field-for-field step with its Deserialize*FromBinary
 * counterpart and with the skip sequence in the delay loader, and the static declination
 * calculator is the only shared state.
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
	/// Holds no per-call state: each method works through the reader, writer, stream or node it is
	/// given, and only the delay loader opens a file of its own.
	/// </summary>
	public static class AerodromeLoader
	{
		/// <summary>
		/// Format marker written first by SaveAirfieldsToBinary and compared against the first
		/// Int32 on load; any mismatch makes the loader throw NotSupportedException before anything
		/// else is read.
		/// </summary>
		const int BINARYKEY = 0x2717732C;
		/// <summary>
		/// Sentinel placed in DelayLoadMappedEntityOffset while a record is read; if it survives to
		/// the end of the load, the airfield has no entity section and the offset is reset to 0,
		/// the value the delay loader treats as none.
		/// </summary>
		const uint DELAYBINARYLOADFLAG = 0xFFFFFF;
		/// <summary>
		/// Value of the Int32 after the fuel list that marks a spot-elevation and clipping block
		/// instead of a count of legacy entities; a count of exactly 1 is therefore always read as
		/// this flag.
		/// </summary>
		const int MAPPEDENTITIESORSPOTELEVATIONFLAG = 1;
		/// <summary>
		/// Declination calculator shared by every caller of ConvertRunwayIdentifierToAlignment; it
		/// stays null until SetMagneticDeclinationCalculator is called, and while it is null
		/// alignments are returned without correction.
		/// </summary>
		static MagneticDeclination magneticDeclination;

		/// <summary>
		/// Reads the body section written by SaveAirfieldsToBinary, starting at the stream's
		/// current position. Only part of each record is applied here. Contact details and mapped
		/// entities are left for DelayLoadAirfieldInformation, which needs the file, the per-record
		/// offset and the entity offset computed here. The stream position after the last record
		/// marks where the entities section begins, so every record must be read in full.
		/// </summary>
		public static EntityPackage<Aerodrome> LoadAirfieldsFromBinary(ChartFileEmbeddedFile file, Stream stream)
		{
			// All stored offsets are measured from this position, so a body embedded partway into
			// a larger stream still gets offsets relative to its own start.
			uint baseOffset = (uint) stream.Position;
			// UTF-8 must match the writer's encoding, because BinaryWriter prefixes strings with
			// their length in encoded bytes.
			BinaryReader reader = new BinaryReader(stream, Encoding.UTF8);
			if(reader.ReadInt32() != BINARYKEY)
				throw new NotSupportedException();
			int count = reader.ReadInt32();
			
			Aerodrome[] airfields = new Aerodrome[count];
			for(int i = 0; i < airfields.Length; i++)
			{
				// Offset of this record relative to baseOffset, kept so the delay loader can seek
				// straight back to its first string. Example: if the load began at stream position
				// 500 and this record starts at 812, the stored offset is 312.
				uint airfieldOffset = (uint) stream.Position - baseOffset;

				reader.ReadString(); // unique id
				string name = reader.ReadString();
				EarthPosition position = new EarthPosition(reader.ReadDouble(), reader.ReadDouble());
				string icaoId = reader.ReadString();
				// An empty identifier means no ICAO code, matching the writer, which emits an
				// empty string when IcaoEntity is null.
				IcaoEntity icao = icaoId.Length > 0 ? IcaoEntity.GetIcaoEntity(icaoId) : null;
				string localId = reader.ReadString();
				float elevation = reader.ReadSingle();
				AirfieldPrimaryTrafficType trafficType = (AirfieldPrimaryTrafficType) reader.ReadInt32();
				AirfieldFacilityType facilityType = (AirfieldFacilityType) reader.ReadInt32();
				string circuits = reader.ReadString();
				reader.ReadString(); // provider
				// Telephone, URL, email and opening hours are consumed here to advance the reader;
				// DelayLoadAirfieldInformation reads the same fields again from
				// DelayLoadBaseOffset and assigns them to the airfield.
				string telephone = reader.ReadString();
				AirfieldAvailability availability = (AirfieldAvailability) reader.ReadByte();
				string url = reader.ReadString();
				string email = reader.ReadString();
				string openingHours = reader.ReadString();
				reader.ReadString(); // landing fee
				reader.ReadString(); // remarks
				reader.ReadString(); // caution

				Aerodrome airfield = new Aerodrome(name, position, icao, localId)
				{
					Elevation = elevation,
					TrafficType = trafficType,
					FacilityType = facilityType,
					Circuits = circuits,
					Availability = availability
				};

				// The delay loader needs both: the file identifies the chart to reopen, and the
				// offset locates this record within its content.
				airfield.DelayLoadSourceFile = file;
				airfield.DelayLoadBaseOffset = airfieldOffset;

				// Runways always receive an array, possibly empty, and every runway is linked back
				// to this airfield before the array is assigned.
				int runwaysCount = reader.ReadInt32();
				Runway[] runways = new Runway[runwaysCount];
				for(int j = 0; j < runways.Length; j++)
				{
					Runway r = DeserializeRunwayFromBinary(reader);
					r.Airfield = airfield;
					runways[j] = r;
				}
				airfield.Runways = runways;

				// Unlike runways, a zero frequency or fuel count leaves the Aerodrome's
				// Frequencies or Fuel value as constructed instead of assigning an empty array.
				int frequenciesCount = reader.ReadInt32();
				if(frequenciesCount != 0)
				{
					RadioStation[] frequencies = new RadioStation[frequenciesCount];
					for(int j = 0; j < frequencies.Length; j++)
					{
						RadioStation f = DeserializeFrequencyFromBinary(reader);
						frequencies[j] = f;
					}
					airfield.Frequencies = frequencies;
				}

				int fuelCount = reader.ReadInt32();
				if(fuelCount != 0)
				{
					AirfieldFuel[] fuel = new AirfieldFuel[fuelCount];
					for(int j = 0; j < fuel.Length; j++)
						fuel[j] = DeserializeFuelFromBinary(reader);
					airfield.Fuel = fuel;
				}

				// Starting from the sentinel means both the legacy count path and the non-'X'
				// qualifier path end up with no entity offset.
				airfield.DelayLoadMappedEntityOffset = DELAYBINARYLOADFLAG;

				// Either a count of legacy entities to skip, or the flag above.
				int mappedEntityBytesCount = reader.ReadInt32();
				// The flag branch reads a spot elevation count and then a qualifier string, and
				// the qualifier decides how many bytes follow.
				if (mappedEntityBytesCount == MAPPEDENTITIESORSPOTELEVATIONFLAG)
				{
					int spotElevationCount = reader.ReadInt32();
					string spotElevationQualifier = reader.ReadString();
					// An 'X' qualifier selects the layout SaveAirfieldsToBinary writes: west,
					// north, east and south bounds, then the entity offset. Any other qualifier,
					// including an empty one, is followed by 20 bytes that are skipped.
					if (spotElevationQualifier.Length > 0 && spotElevationQualifier[0] == 'X')
					{
						// Clipping region and offset of the airfield's mapped entities
						airfield.AreaClippingRegion = SphereRegion.FromWNES(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
						// At this point the offset is relative to the start of the entities
						// section; it is rebased onto baseOffset after all records have been read
						// and the body length is known.
						airfield.DelayLoadMappedEntityOffset = (uint)reader.ReadInt32();
					}
					else
					{
						// Legacy support for DLT files
						reader.ReadBytes(20);
					}
				}
				else
				{
					// Legacy entities are skipped rather than built, and this layout carries no
					// bounds, so the clipping region comes from UpdateClippingRegion instead.
					for (int j = 0; j < mappedEntityBytesCount; j++)
						SkipLegacyMappedEntity(reader);
					airfield.UpdateClippingRegion();
				}

				airfields[i] = airfield;
			}
			// Move the delay load mapped entity offsets to be relative to the file

			uint newBaseOffset = (uint) stream.Position - baseOffset;

			// Offsets still equal to the sentinel become 0. A stored offset of 0, the first entity
			// block, becomes the body length, which is never 0 because the body holds at least the
			// key and count, so 0 unambiguously means no entities.
			foreach (Aerodrome airf in airfields)
			{
				if (airf.DelayLoadMappedEntityOffset != DELAYBINARYLOADFLAG)	
					airf.DelayLoadMappedEntityOffset += newBaseOffset;
				else
					airf.DelayLoadMappedEntityOffset = 0; // No entities
			}

			return new EntityPackage<Aerodrome>(airfields);
		}

		/// <summary>
		/// Consumes one legacy entity record without building anything; the widths must match that
		/// layout exactly, or every later field of the airfield is misread.
		/// </summary>
		static void SkipLegacyMappedEntity(BinaryReader reader)
		{
			reader.ReadInt32();
			reader.ReadString();
			reader.ReadDouble();
			reader.ReadDouble();
			reader.ReadInt32();
		}

		/// <summary>
		/// Type is stored as an Int32 but only its low byte is kept, mirroring how
		/// SerializeFuelToBinary narrows it before widening.
		/// </summary>
		static AirfieldFuel DeserializeFuelFromBinary(BinaryReader reader)
		{
			return new AirfieldFuel((FuelType) (byte) reader.ReadInt32(), reader.ReadString());
		}

		/// <summary>
		/// Frequencies are stored as integer thousandths, so 118505 reads back as 118.505. C#
		/// evaluates the constructor arguments left to right, so the reads happen in the listed
		/// order, which must match SerializeFrequencyToBinary.
		/// </summary>
		static RadioStation DeserializeFrequencyFromBinary(BinaryReader reader)
		{
			RadioStation freq = new RadioStation(
				reader.ReadString(), // designation
				reader.ReadString(), // callsign
				(decimal) reader.ReadInt32() / 1000, // frequency
				reader.ReadDouble(), // radius
				reader.ReadString()); // qualifier
			return freq;
		}

		/// <summary>
		/// A runway record is a fixed header of two floats, a Boolean, the notes string, a surface
		/// byte and three padding bytes, followed by the base end, a Boolean for the far end, and
		/// the far end when that Boolean is true.
		/// </summary>
		static Runway DeserializeRunwayFromBinary(BinaryReader reader)
		{
			float length = reader.ReadSingle();
			float width = reader.ReadSingle();
			bool active = reader.ReadBoolean();
			string notes = reader.ReadString();
			RunwaySurfaceType surfaceType = (RunwaySurfaceType) reader.ReadByte();
			reader.ReadBytes(3); // padding
			Runway r = new Runway(length, width, surfaceType) { Disused = !active, Notes = notes };

			r.BaseEnd = DeserializeRunwayEndFromBinary(reader, r);
			// SaveAirfieldsToBinary always sets this flag. When it is false, the far end becomes
			// an empty-identifier placeholder, so FarEnd is never null after loading.
			bool hasFarEnd = reader.ReadBoolean();
			if (hasFarEnd)
				r.FarEnd = DeserializeRunwayEndFromBinary(reader, r);
			else
				r.FarEnd = new RunwayEnd(r, string.Empty);
			return r;
		}

		/// <summary>
		/// Returns the end but writes the accuracy onto the shared runway, so when both ends are
		/// read, the far end's accuracy is the one kept.
		/// </summary>
		static RunwayEnd DeserializeRunwayEndFromBinary(BinaryReader reader, Runway runway)
		{
			string identifier = reader.ReadString();
			EarthPosition thresholdPosition = new EarthPosition(reader.ReadDouble(), reader.ReadDouble());
			float thresholdElevation = reader.ReadSingle();
			double trueBearing = reader.ReadSingle(); //tweaked to be float
			RunwayAccuracy accuracy = (RunwayAccuracy) reader.ReadByte();
			ushort thresholdDisplacement = reader.ReadUInt16();
			
			RunwayEnd re = new RunwayEnd(runway, identifier) { ThresholdPosition = thresholdPosition, ThresholdElevation = thresholdElevation, ThresholdDisplacement = thresholdDisplacement};
			// Displacements above 5000 are zeroed; values up to and including 5000 are kept as
			// read.
			if (re.ThresholdDisplacement > 5000)
				re.ThresholdDisplacement = 0; // Treat implausible displacements as none

			runway.Accuracy = accuracy;
			// Lighting is stored as a raw 32-bit value and wrapped unchanged; the nine padding
			// bytes after it must be consumed to reach the next runway field.
			re.Lighting = new RunwayEndLighting(reader.ReadUInt32());
			reader.ReadBytes(9); // padding

			return re;
		}

		/// <summary>
		/// Builds the body and the entities section in two memory streams, then copies them to the
		/// target with the body first. The loader relies on that order when it rebases entity
		/// offsets by the body length. Nothing reaches the target stream until every airfield has
		/// been serialised.
		/// </summary>
		public static void SaveAirfieldsToBinary(Stream stream, IEnumerable<Aerodrome> airfields)
		{
			using (MemoryStream bodyStream = new MemoryStream(), entitiesStream = new MemoryStream())
			{
				BinaryWriter bodyWriter = new BinaryWriter(bodyStream, Encoding.UTF8),
					entitiesWriter = new BinaryWriter(entitiesStream, Encoding.UTF8);

				// Entity offsets are stored relative to the entities section, which follows the body.

				bodyWriter.Write(BINARYKEY);
				// The count precedes the records, so it must equal the number of airfields the
				// loop below writes; otherwise the loader reads past or short of the body.
				bodyWriter.Write(SerializationUtilities.GetEnumCount(airfields));

				foreach (Aerodrome airfield in airfields)
				{
					// Empty placeholder strings for unique id, provider, landing fee, remarks and
					// caution keep the record layout the loader expects.
					bodyWriter.Write(""); // UniqueId
					bodyWriter.Write(airfield.Name);
					// Longitude precedes latitude, the order the loader passes to the
					// EarthPosition constructor.
					bodyWriter.Write((double) airfield.Position.LongitudeInDegrees);
					bodyWriter.Write((double) airfield.Position.LatitudeInDegrees);
					bodyWriter.Write(airfield.IcaoEntity != null ? airfield.IcaoEntity.Identifier : string.Empty);
					bodyWriter.Write(airfield.LocalIdentifier);
					bodyWriter.Write(airfield.Elevation);
					bodyWriter.Write((int) airfield.TrafficType);
					bodyWriter.Write((int) airfield.FacilityType);
					bodyWriter.Write(airfield.Circuits);
					bodyWriter.Write(""); // Provider
					bodyWriter.Write(airfield.Telephone);
					bodyWriter.Write((byte) airfield.Availability);
					bodyWriter.Write(airfield.Url);
					bodyWriter.Write(airfield.Email);
					bodyWriter.Write(airfield.OpeningHours);
					bodyWriter.Write(""); // LandingFee
					bodyWriter.Write(""); // Remarks
					bodyWriter.Write(""); // Caution

					// Runways, frequencies and fuel are always written with a count, even when it
					// is zero.
					bodyWriter.Write(airfield.Runways.Length);
					foreach (Runway runway in airfield.Runways)
					{
						SerializeRunwayToBinary(bodyWriter, runway);
					}

					bodyWriter.Write(airfield.Frequencies.Length);
					foreach (RadioStation frequency in airfield.Frequencies)
					{
						SerializeFrequencyToBinary(bodyWriter, frequency);
					}

					bodyWriter.Write(airfield.Fuel.Length);
					foreach (AirfieldFuel fuel in airfield.Fuel)
					{
						SerializeFuelToBinary(bodyWriter, fuel);
					}

					// Write Entities - This will have a size and be in a separate section at the end of the file

					if (airfield.MappedEntities.Length != 0)
					{
						// This is the sequence the loader's flag branch expects: the flag, a zero
						// spot elevation count, the qualifier, four bounds and the entity offset.
						bodyWriter.Write(MAPPEDENTITIESORSPOTELEVATIONFLAG);
						bodyWriter.Write(0); // Legacy - Spot elevations not supported in DLT/ALT

						// Marks that a clipping region and entity offset follow
						bodyWriter.Write("X");

						// Write out a bounds we can use for split up files and fast frontloaded storage.
						bodyWriter.Write((float)airfield.AreaClippingRegion.LongitudeStart);
						// Bounds go west, north, east, south to match SphereRegion.FromWNES on
						// load. East is derived as start plus span, so a region starting at -1.5
						// with a span of 2 stores east as 0.5.
						bodyWriter.Write((float)airfield.AreaClippingRegion.FurthestNorth);
						bodyWriter.Write((float)(airfield.AreaClippingRegion.LongitudeStart + airfield.AreaClippingRegion.LongitudeSpan));
						bodyWriter.Write((float)airfield.AreaClippingRegion.FurthestSouth);

						// Offset of this airfield's entity block within the entities section,
						// taken before the block is appended; the loader later adds the body
						// length to it.
						bodyWriter.Write((int)entitiesWriter.BaseStream.Position);

						SerializeMappedEntitiesToBinary(entitiesWriter, airfield.MappedEntities);
					}
					else
					{
						// A zero count sends the loader down its legacy path with nothing to skip,
						// leaving the airfield with no entity offset.
						bodyWriter.Write(0);
					}
				}

				byte[] body = bodyStream.ToArray();
				stream.Write(body, 0, body.Length);

				byte[] entities = entitiesStream.ToArray();
				stream.Write(entities, 0, entities.Length);
			}
		}

		/// <summary>
		/// Decodes one entity from an airfield's entity block. The first byte picks spot (0),
		/// PolygonGeometry (1), PolylineGeometry (2), HolyPolygonGeometry (3) or CircleGeometry
		/// (4), and a second type byte selects the rest of the layout. Reserved types consume their
		/// payload and return null, so the block stays aligned. An unknown type sets cancelLoading
		/// because its size cannot be known, and the caller stops reading there.
		/// </summary>
		static Entity DeserializeMappedEntityFromBinary(BinaryReader reader, out bool cancelLoading)
		{
			cancelLoading = false;
			byte mappedEntityType = reader.ReadByte();

			switch (mappedEntityType)
			{
				// Spot entities are a type byte, longitude and latitude as floats, and then the
				// type-specific fields written by SerializeMappedEntitiesToBinary.
				case 0:
					AirfieldSpotEntityType spotEntityType = (AirfieldSpotEntityType)reader.ReadByte();
					EarthPosition position = new EarthPosition(reader.ReadSingle(), reader.ReadSingle());
					switch (spotEntityType)
					{
						case AirfieldSpotEntityType.HelicopterLandingArea:
							return AirfieldNamedSpotEntity.CreateHelicopterLandingArea(position, reader.ReadString());

						// The business type byte precedes the text, the order the serializer
						// writes them.
						case AirfieldSpotEntityType.Business:
							return new AirfieldBusiness(position, (AirfieldBusinessType)reader.ReadByte(), reader.ReadString());

						case AirfieldSpotEntityType.Windsock:
							return new AirfieldWindsock(position);

						case AirfieldSpotEntityType.YellowC:
						case AirfieldSpotEntityType.Beacon:
						case AirfieldSpotEntityType.FuelPump:
							return new AirfieldSpotEntity(position, spotEntityType);

						// Reserved types will just return null, so it will not display, but the type is read in so that it will read it in correctly.
						case AirfieldSpotEntityType.Reserved1:
						case AirfieldSpotEntityType.Reserved2:
						case AirfieldSpotEntityType.Reserved3:
						case AirfieldSpotEntityType.Reserved4:
						case AirfieldSpotEntityType.Reserved5:
						case AirfieldSpotEntityType.ReservedEmpty1:
						case AirfieldSpotEntityType.ReservedEmpty2:
						case AirfieldSpotEntityType.ReservedEmpty3:
							return null;

						// Each reserved group reads a byte, a string, both, or a byte and a float
						// before returning null, keeping the reader positioned at the next entity.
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

						case AirfieldSpotEntityType.ReservedObstacle:
							reader.ReadByte();
							reader.ReadSingle();
							return null;

						// An unrecognised spot type has an unknown payload length, and reading
						// further would misalign every later entity.
						default:
							cancelLoading = true;
							return null;
					}

				case 1:
				case 2:
				case 3:
				case 4:
					// Geometry is read first, then the detail type byte and its fields. The casts
					// to PolylineGeometry below throw InvalidCastException if a line-only detail
					// type arrives with a polygon or circle.
					MultiplePointsGeometry geometry = null;

					switch (mappedEntityType)
					{
						case 1:
						case 2:
							// The point count is a signed 16-bit value and each point is a
							// longitude, latitude pair of floats, so entity positions carry float
							// precision, unlike the doubles in airfield records.
							EarthPosition[] points = new EarthPosition[reader.ReadInt16()];
							for (int i = 0; i < points.Length; i++)
							{
								points[i] = new EarthPosition(reader.ReadSingle(), reader.ReadSingle());
							}

							if (mappedEntityType == 1)
								geometry = new PolygonGeometry(points);
							else
								geometry = new PolylineGeometry(points);
							break;

						case 3:
							EarthPosition[] points2 = new EarthPosition[reader.ReadInt16()];
							// The start index count byte comes before the points, but the indices
							// themselves follow the points, matching the writer's order.
							int[] startIndices = new int[reader.ReadByte()];
							for (int i = 0; i < points2.Length; i++)
							{
								points2[i] = new EarthPosition(reader.ReadSingle(), reader.ReadSingle());
							}
							for (int i = 0; i < startIndices.Length; i++)
							{
								startIndices[i] = reader.ReadInt16();
							}
							geometry = new HolyPolygonGeometry(points2, startIndices);
							break;

						case 4:
							EarthPosition centre = new EarthPosition(reader.ReadSingle(), reader.ReadSingle());
							float radius = reader.ReadSingle();
							geometry = new CircleGeometry(centre, radius);
							break;
					}

					AirfieldDetail2DType airfieldDetail2DType = (AirfieldDetail2DType)reader.ReadByte();
					switch (airfieldDetail2DType)
					{
						case AirfieldDetail2DType.Surface:
							return new AirfieldSurfaceDetail(geometry, (AirfieldSurfaceType)reader.ReadByte());

						case AirfieldDetail2DType.MainPerimeter:
							return AirfieldDetail2D.CreateMainPerimeter(geometry);

						case AirfieldDetail2DType.Building:
							return new AirfieldBuilding(geometry);

						case AirfieldDetail2DType.SignalSquare:
							return AirfieldDetail2D.CreateSignalSquare(geometry);

						case AirfieldDetail2DType.BorderedSurface:
							return new AirfieldBorderedSurface(geometry, (AirfieldSurfaceType)reader.ReadByte(), (AirfieldSurfaceBorderType)reader.ReadByte());

						case AirfieldDetail2DType.BorderLine:
							return new AirfieldBorderLine((PolylineGeometry)geometry, (AirfieldSurfaceBorderType)reader.ReadByte());

						case AirfieldDetail2DType.LineLabel:
							return new AirfieldLineLabel((PolylineGeometry)geometry, (LineLabelType)reader.ReadByte(), reader.ReadString());

						case AirfieldDetail2DType.Hold:
							return new AirfieldHold((PolylineGeometry)geometry, reader.ReadByte(), reader.ReadString());

						case AirfieldDetail2DType.TaxiwayCentreline:
							return new AirfieldTaxiwayCentreline((PolylineGeometry)geometry, reader.ReadString());

						case AirfieldDetail2DType.NoiseSensitiveArea:
							return new AirfieldNoiseSensitiveArea(geometry);

						// Reserved types will just return null, so it will not display, but the type is read in so that it will read it in correctly.
						case AirfieldDetail2DType.ReservedString1:
						case AirfieldDetail2DType.ReservedString2:
						case AirfieldDetail2DType.ReservedString3:
							reader.ReadString();
							return null;

						case AirfieldDetail2DType.ReservedByte1:
						case AirfieldDetail2DType.ReservedByte2:
						case AirfieldDetail2DType.ReservedByte3:
							reader.ReadByte();
							return null;

						case AirfieldDetail2DType.ReservedByteString1:
						case AirfieldDetail2DType.ReservedByteString2:
						case AirfieldDetail2DType.ReservedByteString3:
							reader.ReadByte();
							reader.ReadString();
							return null;

						case AirfieldDetail2DType.ReservedEmpty1:
						case AirfieldDetail2DType.ReservedEmpty2:
						case AirfieldDetail2DType.ReservedEmpty3:
							return null;

						// Each level begins with a traffic byte; a value of 128 or above means a
						// qualifier string follows, and 128 is removed to get the type. Example:
						// 131 gives type 3 followed by a qualifier, while 3 gives type 3 with a
						// null qualifier.
						case AirfieldDetail2DType.TrafficGuidance:
							string runways = reader.ReadString();
							AirfieldTrafficGuidanceType guidanceType = (AirfieldTrafficGuidanceType)reader.ReadByte();
							AirfieldTrafficGuidanceLevel[] trafficLevels = new AirfieldTrafficGuidanceLevel[reader.ReadByte()];
							for (int i = 0; i < trafficLevels.Length; i++)
							{
								AirfieldTrafficGuidanceTrafficType trafficType = (AirfieldTrafficGuidanceTrafficType)reader.ReadByte();
								// Levels are stored as UInt16 and converted with
								// VerticalPosition.FromShort, the counterpart of ToShort in the
								// writer.
								VerticalPosition level = VerticalPosition.FromShort(reader.ReadUInt16());
								string qualifier = null;
								if ((byte)trafficType >= 128)
								{
									trafficType = (AirfieldTrafficGuidanceTrafficType)((byte)trafficType - 128);
									qualifier = reader.ReadString();
								}
								trafficLevels[i] = new AirfieldTrafficGuidanceLevel(trafficType, level, qualifier);
							}
							// Reserved value
							reader.ReadInt32();
							// The final false differs from the XML reader, which passes true here.
							return new AirfieldTrafficGuidance((PolylineGeometry)geometry, runways, guidanceType, trafficLevels, false);

						// An unknown detail type has an unknown payload length, so loading must
						// stop rather than misread the following entities.
						default:
							cancelLoading = true;
							return null;
					}
				default:
					cancelLoading = true;
					return null;
			}
		}

		/// <summary>
		/// Writes one airfield's entities as an Int32 byte length followed by the entity records.
		/// The entities are buffered in a separate stream first because the length must precede
		/// them, and the delay loader reads that length to find where the block ends. Entities that
		/// are neither spot entities nor AirfieldDetail2D add no bytes.
		/// </summary>
		static void SerializeMappedEntitiesToBinary(BinaryWriter entitiesWriter, IList<Entity> originalEntities)
		{
			// Sort the spot, text and line by Layer.
			List<Entity> mappedEntities = new List<Entity>(originalEntities);
			// Sorting a copy leaves the caller's list order unchanged; entities come back from the
			// delay loader in this ascending MapLayer order.
			mappedEntities.Sort((s1, s2) => s1.MapLayer.CompareTo(s2.MapLayer));

			using (MemoryStream entitiesStream = new MemoryStream())
			{
				using (BinaryWriter writer = new BinaryWriter(entitiesStream, Encoding.UTF8))
				{
					foreach (Entity entity in mappedEntities)
					{
						AirfieldSpotEntity spotEntity = entity as AirfieldSpotEntity;
						if (spotEntity != null)
						{
							// Spot layout is kind byte 0, the spot type, longitude and latitude as
							// floats, then the business type and text when the entity has them,
							// which is what the reader expects for each spot type it builds.
							writer.Write((byte)0);
							writer.Write((byte)spotEntity.Type);
							writer.Write((float)spotEntity.Position.LongitudeInDegrees);
							writer.Write((float)spotEntity.Position.LatitudeInDegrees);
							if (spotEntity is AirfieldBusiness)
								writer.Write((byte)((AirfieldBusiness)spotEntity).BusinessType);
							if (spotEntity is IAirfieldDetailText)
								writer.Write(((IAirfieldDetailText)spotEntity).Text);
						}

						AirfieldDetail2D detail2D = entity as AirfieldDetail2D;
						if (detail2D != null)
						{
							PolygonGeometry ply = detail2D.Geometry as PolygonGeometry;
							PolylineGeometry pdy = detail2D.Geometry as PolylineGeometry;
							HolyPolygonGeometry holyPly = detail2D.Geometry as HolyPolygonGeometry;
							CircleGeometry cly = detail2D.Geometry as CircleGeometry;

							// Each geometry writes its kind byte and its points. Counts are
							// narrowed to short and byte, so the format holds at most 32,767
							// points and 255 start indices.
							if (ply != null)
							{
								writer.Write((byte)1);
								writer.Write((short)ply.Points.Length);
								for (int i = 0; i < ply.Points.Length; i++)
								{
									writer.Write((float)ply.Points[i].LongitudeInDegrees);
									writer.Write((float)ply.Points[i].LatitudeInDegrees);
								}
							}
							else if (pdy != null)
							{
								writer.Write((byte)2);
								writer.Write((short)pdy.Points.Length);
								for (int i = 0; i < pdy.Points.Length; i++)
								{
									writer.Write((float)pdy.Points[i].LongitudeInDegrees);
									writer.Write((float)pdy.Points[i].LatitudeInDegrees);
								}
							}
							else if (holyPly != null)
							{
								writer.Write((byte)3);
								writer.Write((short)holyPly.Points.Length);
								writer.Write((byte)holyPly.StartIndices.Length);
								for (int i = 0; i < holyPly.Points.Length; i++)
								{
									writer.Write((float)holyPly.Points[i].LongitudeInDegrees);
									writer.Write((float)holyPly.Points[i].LatitudeInDegrees);
								}
								for (int i = 0; i < holyPly.StartIndices.Length; i++)
								{
									writer.Write((short)holyPly.StartIndices[i]);
								}
							}
							else if (cly != null)
							{
								writer.Write((byte)4);
								writer.Write((float)cly.Centre.LongitudeInDegrees);
								writer.Write((float)cly.Centre.LatitudeInDegrees);
								writer.Write((float)cly.Radius);
							}

							// After the geometry come the detail type and then the type-specific
							// fields in a fixed order: hold type, label type, traffic guidance,
							// surface, border and text. The reader consumes the same subset in the
							// same order for each type.
							writer.Write((byte)detail2D.Type);
							if (detail2D is AirfieldHold)
								writer.Write(AirfieldHold.FormatTypeFlip(((AirfieldHold)detail2D).HoldType, ((AirfieldHold)detail2D).FlipLabel));
							if (detail2D is AirfieldLineLabel)
								writer.Write((byte)((AirfieldLineLabel)detail2D).LabelType);

							AirfieldTrafficGuidance tguidance = detail2D as AirfieldTrafficGuidance;
							if (tguidance != null)
							{
								writer.Write(tguidance.GetStringsForSerialization()); // Runways
								writer.Write((byte)tguidance.GuidanceType);
								writer.Write((byte)tguidance.TrafficLevels.Length);
								foreach (AirfieldTrafficGuidanceLevel level in tguidance.TrafficLevels)
								{
									// Adding 128 marks that a qualifier string follows the level;
									// traffic types must stay below 128 for this to round-trip.
									writer.Write((byte)(level.Qualifier != null ? (byte)level.Traffic + 128 : (byte)level.Traffic));
									writer.Write(level.Level.ToShort());
									if (level.Qualifier != null)
										writer.Write(level.Qualifier);
								}
								// Reserved value
								writer.Write((int)0);
							}

							if (detail2D is IAirfieldDetailSurface)
								writer.Write((byte)((IAirfieldDetailSurface)detail2D).Surface);
							if (detail2D is IAirfieldDetailBorder)
								writer.Write((byte)((IAirfieldDetailBorder)detail2D).Border);
							if (detail2D is IAirfieldDetailText)
								writer.Write(((IAirfieldDetailText)detail2D).Text);
						}
					}
				}

				// The length prefix covers only the entity bytes, not itself; the delay loader
				// adds it to the position just after reading the prefix.
				byte[] entitiesBinary = entitiesStream.ToArray();
				entitiesWriter.Write(entitiesBinary.Length);
				entitiesWriter.Write(entitiesBinary);
			}
		}

		/// <summary>
		/// Type is narrowed to a byte and widened to Int32, matching DeserializeFuelFromBinary.
		/// </summary>
		static void SerializeFuelToBinary(BinaryWriter writer, AirfieldFuel fuel)
		{
			writer.Write((int)(byte)fuel.Type);
			writer.Write(fuel.Comments);
		}

		static void SerializeFrequencyToBinary(BinaryWriter writer, RadioStation frequency)
		{
			writer.Write(frequency.Designation);
			writer.Write(frequency.Callsign);
			// Rounds to integer thousandths, so 118.505 becomes 118505 and any digits beyond the
			// third decimal are dropped.
			writer.Write((int)Math.Round(frequency.Frequency * 1000));
			writer.Write(frequency.Radius);
			writer.Write(frequency.Qualifier);
		}

		/// <summary>
		/// The far-end flag is always written as true, followed by FarEnd, so the reader's
		/// placeholder branch is never taken for files written here.
		/// </summary>
		static void SerializeRunwayToBinary(BinaryWriter writer, Runway runway)
		{
			writer.Write(runway.Length);
			writer.Write(runway.Width);
			writer.Write(!runway.Disused);
			writer.Write(runway.Notes);
			writer.Write((byte)runway.SurfaceType);
			writer.Write(new byte[3]); // padding
			SerializeRunwayEndToBinary(writer, runway.BaseEnd);
			writer.Write(true); // far end of the runway included
			SerializeRunwayEndToBinary(writer, runway.FarEnd);
		}

		/// <summary>
		/// Field order must match DeserializeRunwayEndFromBinary, including the nine trailing
		/// padding bytes. Accuracy is taken from the owning runway, so both ends write the same
		/// value.
		/// </summary>
		static void SerializeRunwayEndToBinary(BinaryWriter writer, RunwayEnd re)
		{
			writer.Write(re.Identifier);
			writer.Write((double)re.ThresholdPosition.LongitudeInDegrees);
			writer.Write((double)re.ThresholdPosition.LatitudeInDegrees);
			writer.Write(re.ThresholdElevation);
			writer.Write(re.TrueBearing);
			writer.Write((byte)re.Runway.Accuracy);
			writer.Write(re.ThresholdDisplacement);
			writer.Write(re.Lighting.Value);
			writer.Write(new byte[9]); // padding
		}

		#region XML Serialization and Deserialization

		/// <summary>
		/// Writes an AirfieldsList root with one Airfield element per aerodrome, the layout
		/// LoadAirfieldsFromXml reads back.
		/// </summary>
		public static void SaveAirfieldsToXml(Stream stream, IEnumerable<Aerodrome> airfields)
		{
			using (XmlTextWriter writer = new XmlTextWriter(stream, Encoding.UTF8))
			{
				writer.Formatting = Formatting.Indented;
				writer.WriteStartDocument();
				writer.WriteStartElement("AirfieldsList");
				foreach (Aerodrome airfield in airfields)
				{
					SerializeAirfield(writer, airfield);
				}
				writer.WriteEndElement(); // ~/AirfieldsList
				writer.WriteEndDocument();
			}
		}

		/// <summary>
		/// Writes the airfield attributes, then Runways, Frequencies, Fuel and MappedEntities child
		/// elements, each present even when empty. Fields not held on Aerodrome are written as
		/// empty attributes, so every Airfield element has the same attribute set.
		/// </summary>
		static void SerializeAirfield(XmlWriter writer, Aerodrome airfield)
		{
			writer.WriteStartElement("Airfield");
			writer.WriteAttributeString("UniqueIdentifier", "");
			writer.WriteAttributeString("Name", airfield.Name);
			writer.WriteAttributeString("Position", airfield.Position.ToPlainString());
			writer.WriteAttributeString("IcaoIdentifier", airfield.IcaoEntity != null ? airfield.IcaoEntity.Identifier : string.Empty);
			writer.WriteAttributeString("LocalIdentifier", airfield.LocalIdentifier);
			writer.WriteAttributeString("Elevation", SerializationUtilities.ConvertToString(airfield.Elevation));
			// Traffic type is written as a single letter and usage type as a number;
			// ParseTrafficType and ParseOwnershipType reverse these.
			writer.WriteAttributeString("TrafficType", FormatTrafficType(airfield.TrafficType));
			writer.WriteAttributeString("UsageType", FormatUsageType(airfield.FacilityType));
			writer.WriteAttributeString("Circuits", airfield.Circuits);
			writer.WriteAttributeString("Operator", ""); // not currently stored
			writer.WriteAttributeString("PPRContact", airfield.Telephone);
			writer.WriteAttributeString("Availability", ((int)airfield.Availability).ToString(CultureInfo.InvariantCulture));
			writer.WriteAttributeString("URL", airfield.Url);
			writer.WriteAttributeString("Email", airfield.Email);
			writer.WriteAttributeString("OpeningHours", airfield.OpeningHours);
			writer.WriteAttributeString("LandingFee", ""); // not currently stored
			writer.WriteAttributeString("Remarks", ""); // not currently stored
			writer.WriteAttributeString("Caution", ""); // not currently stored
			// Written with a fixed invariant pattern; the reader parses the same pattern and marks
			// the result as UTC.
			writer.WriteAttributeString("LastUpdated", airfield.LastUpdated.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture));

			writer.WriteStartElement("Runways");
			foreach (Runway runway in airfield.Runways)
			{
				SerializeRunway(writer, airfield, runway);
			}
			writer.WriteEndElement(); // ~/Runways

			writer.WriteStartElement("Frequencies");
			foreach (RadioStation frequency in airfield.Frequencies)
			{
				SerializeFrequency(writer, airfield, frequency);
			}
			writer.WriteEndElement(); // ~/Frequencies

			writer.WriteStartElement("Fuel");
			foreach (AirfieldFuel fuel in airfield.Fuel)
			{
				SerializeAirfieldFuel(writer, airfield, fuel);
			}
			writer.WriteEndElement(); // ~/Fuel

			writer.WriteStartElement("MappedEntities");
			foreach (Entity entity in airfield.MappedEntities)
			{
				SerializeMappedEntity(writer, airfield, entity);
			}
			writer.WriteEndElement(); // ~/MappedEntities

			writer.WriteEndElement(); // ~/Airfield
		}

		/// <summary>
		/// Emits an AirfieldSpotEntity or AirfieldDetail2D element; other entity kinds write
		/// nothing. Detail elements carry their type-specific attributes and then exactly one
		/// geometry child, and a detail with any other geometry throws NotSupportedException.
		/// </summary>
		static void SerializeMappedEntity(XmlWriter writer, Aerodrome airfield, Entity entity)
		{
			const string floatFormat = "f8"; // 8 decimal places

			AirfieldSpotEntity spotEntity = entity as AirfieldSpotEntity;
			if (spotEntity != null)
			{
				writer.WriteStartElement("AirfieldSpotEntity");
				// Only Type is written; the reader also accepts a Type2 attribute and prefers it
				// when present.
				writer.WriteAttributeString("Type", ((int)spotEntity.Type).ToString(CultureInfo.InvariantCulture));
				writer.WriteAttributeString("Position", spotEntity.Position.ToPlainString());

				if (spotEntity is AirfieldBusiness)
					writer.WriteAttributeString("BusinessType", ((byte)((AirfieldBusiness)spotEntity).BusinessType).ToString(CultureInfo.InvariantCulture));
				if (spotEntity is IAirfieldDetailText)
					writer.WriteAttributeString("Text", ((IAirfieldDetailText)spotEntity).Text);

				writer.WriteEndElement(); // ~/AirfieldSpotEntity
			}

			AirfieldDetail2D detail2D = entity as AirfieldDetail2D;
			if (detail2D != null)
			{
				writer.WriteStartElement("AirfieldDetail2D");

				AirfieldTrafficGuidance tg = detail2D as AirfieldTrafficGuidance;
				if (tg != null)
				{
					writer.WriteAttributeString("Runways", tg.GetStringsForSerialization());
					writer.WriteAttributeString("GuidanceType", ((byte)tg.GuidanceType).ToString(CultureInfo.InvariantCulture));
					writer.WriteAttributeString("TrafficLevels", FormatTrafficLevels(tg.TrafficLevels));
				}

				AirfieldHold hold = detail2D as AirfieldHold;
				if (hold != null)
				{
					writer.WriteAttributeString("HoldType", AirfieldHold.FormatTypeFlip(hold.HoldType, hold.FlipLabel).ToString(CultureInfo.InvariantCulture));
				}

				AirfieldLineLabel lineLabel = detail2D as AirfieldLineLabel;
				if (lineLabel != null)
				{
					writer.WriteAttributeString("LabelType", ((byte)lineLabel.LabelType).ToString(CultureInfo.InvariantCulture));
				}

				IAirfieldDetailSurface surface = detail2D as IAirfieldDetailSurface;
				IAirfieldDetailBorder border = detail2D as IAirfieldDetailBorder;
				IAirfieldDetailText text = detail2D as IAirfieldDetailText;
				// Every attribute must be written before the geometry child element below, because
				// XmlWriter does not allow attributes after element content has started.
				writer.WriteAttributeString("Type", ((byte)detail2D.Type).ToString(CultureInfo.InvariantCulture));
				if (surface != null)
					writer.WriteAttributeString("Surface", ((byte)surface.Surface).ToString(CultureInfo.InvariantCulture));
				if (border != null)
					writer.WriteAttributeString("Border", ((byte)border.Border).ToString(CultureInfo.InvariantCulture));
				if (text != null)
					writer.WriteAttributeString("Text", text.Text);

				PolygonGeometry ply = detail2D.Geometry as PolygonGeometry;
				PolylineGeometry pdy = detail2D.Geometry as PolylineGeometry;
				HolyPolygonGeometry holyPly = detail2D.Geometry as HolyPolygonGeometry;
				CircleGeometry cly = detail2D.Geometry as CircleGeometry;
				// Points are written latitude first, as comma-joined pairs separated by spaces
				// with eight decimals, for example 51.50000000,-0.12000000.
				// DeserializeAirfieldDetail2D swaps them back into the longitude-first
				// constructor.
				if (ply != null)
				{
					writer.WriteStartElement("Polygon");
					string[] strs = new string[ply.Points.Length];
					for (int i = 0; i < strs.Length; i++)
						strs[i] = ply.Points[i].LatitudeInDegrees.ToString(floatFormat, CultureInfo.InvariantCulture) + "," +
								ply.Points[i].LongitudeInDegrees.ToString(floatFormat, CultureInfo.InvariantCulture);
					writer.WriteValue(string.Join(" ", strs));
					writer.WriteEndElement();
				}
				else if (pdy != null)
				{
					writer.WriteStartElement("Polyline");
					string[] strs = new string[pdy.Points.Length];
					for (int i = 0; i < strs.Length; i++)
						strs[i] = pdy.Points[i].LatitudeInDegrees.ToString(floatFormat, CultureInfo.InvariantCulture) + "," +
								pdy.Points[i].LongitudeInDegrees.ToString(floatFormat, CultureInfo.InvariantCulture);
					writer.WriteValue(string.Join(" ", strs));
					writer.WriteEndElement();
				}
				else if (holyPly != null)
				{
					// StartIndices is an attribute, so it is written before the point text
					// content.
					writer.WriteStartElement("HolyPolygon");
					string[] strs1 = new string[holyPly.StartIndices.Length];
					for (int i = 0; i < strs1.Length; i++)
						strs1[i] = holyPly.StartIndices[i].ToString(CultureInfo.InvariantCulture);
					writer.WriteAttributeString("StartIndices", string.Join(",", strs1));
					string[] strs2 = new string[holyPly.Points.Length];
					for (int i = 0; i < strs2.Length; i++)
						strs2[i] = holyPly.Points[i].LatitudeInDegrees.ToString(floatFormat, CultureInfo.InvariantCulture) + "," +
								holyPly.Points[i].LongitudeInDegrees.ToString(floatFormat, CultureInfo.InvariantCulture);
					writer.WriteValue(string.Join(" ", strs2));
					writer.WriteEndElement();
				}
				else if (cly != null)
				{
					// A circle carries its latitude-first centre and its radius as attributes,
					// with no text content.
					writer.WriteStartElement("Circle");
					writer.WriteAttributeString("Centre", cly.Centre.LatitudeInDegrees.ToString(floatFormat, CultureInfo.InvariantCulture) + "," +
						cly.Centre.LongitudeInDegrees.ToString(floatFormat, CultureInfo.InvariantCulture));
					writer.WriteAttributeString("Radius", cly.Radius.ToString(floatFormat, CultureInfo.InvariantCulture));
					writer.WriteEndElement();
				}
				else
				{
					throw new NotSupportedException();
				}
				writer.WriteEndElement(); // ~/AirfieldDetail2D
			}
		}

		/// <summary>
		/// Formats each level as traffic number, slash and level text, adding a slash and the
		/// qualifier when there is one, and joins the levels with commas. Commas or slashes inside
		/// a qualifier are left as they are; ParseTrafficLevels reassembles them.
		/// </summary>
		static string FormatTrafficLevels(AirfieldTrafficGuidanceLevel[] trafficLevels)
		{
			string[] parts = new string[trafficLevels.Length];
			for (int i = 0; i < parts.Length; i++)
			{
				parts[i] = ((byte)trafficLevels[i].Traffic).ToString(CultureInfo.InvariantCulture) + "/" + trafficLevels[i].Level.ToPlainString();
				if (trafficLevels[i].Qualifier != null)
					parts[i] += "/" + trafficLevels[i].Qualifier;
			}
			return string.Join(",", parts);
		}

		/// <summary>
		/// Reverses FormatTrafficLevels. Example: '1/1000/left, right,2/1500' splits into
		/// '1/1000/left', ' right' and '2/1500'. ' right' has no slash, so it is rejoined as
		/// '1/1000/left, right'. '2/1500' starts with digits and a slash, so it begins a second
		/// level.
		/// </summary>
		static AirfieldTrafficGuidanceLevel[] ParseTrafficLevels(string s)
		{
			// A fragment that does not start with "number/" continues the previous level's
			// qualifier, which may itself contain commas.
			List<string> merged = new List<string>();
			foreach (string part in s.Split(','))
			{
				int slash = part.IndexOf('/');
				// NumberStyles.None rejects signs and spaces, so a fragment such as ' 2/1500' is
				// merged into the previous qualifier rather than starting a new level.
				if (merged.Count > 0 && (slash <= 0 ||
					!int.TryParse(part.Substring(0, slash), NumberStyles.None, CultureInfo.InvariantCulture, out _)))
					merged[merged.Count - 1] += "," + part;
				else
					merged.Add(part);
			}
			string[] parts = merged.ToArray();
			// Splitting an empty attribute yields one empty string, which means no levels.
			if (parts.Length == 1 && parts[0].Length == 0)
				return new AirfieldTrafficGuidanceLevel[0];

			AirfieldTrafficGuidanceLevel[] levels = new AirfieldTrafficGuidanceLevel[parts.Length];
			for (int i = 0; i < levels.Length; i++)
			{
				// The first slash ends the traffic number and the next slash, if any, ends the
				// level; everything after it, further slashes included, is the qualifier.
				string trafficType = parts[i].Substring(0, parts[i].IndexOf('/'));
				string levelType = parts[i].Substring(parts[i].IndexOf('/') + 1);
				string qualifier = null;
				if (levelType.IndexOf('/') != -1)
				{
					qualifier = levelType.Substring(levelType.IndexOf('/') + 1);
					levelType = levelType.Substring(0, levelType.IndexOf('/'));
				}
				// The traffic number is narrowed to a byte before the cast, the same width the
				// formatter writes.
				levels[i] = new AirfieldTrafficGuidanceLevel((AirfieldTrafficGuidanceTrafficType)(byte)int.Parse(trafficType, CultureInfo.InvariantCulture),
					VerticalPosition.Parse(levelType),
					qualifier);
			}
			return levels;
		}

		/// <summary>
		/// The fuel type is written as the text code from FormatFuelType, which throws for types it
		/// does not list.
		/// </summary>
		static void SerializeAirfieldFuel(XmlWriter writer, Aerodrome airfield, AirfieldFuel fuel)
		{
			writer.WriteStartElement("Fuel");
			writer.WriteAttributeString("Type", FormatFuelType(fuel.Type));
			writer.WriteAttributeString("Comments", fuel.Comments);
			writer.WriteEndElement();
		}

		/// <summary>
		/// The invariant decimal form keeps the value culture-neutral, so 118.505 is written as
		/// '118.505' in any culture.
		/// </summary>
		static void SerializeFrequency(XmlWriter writer, Aerodrome airfield, RadioStation frequency)
		{
			writer.WriteStartElement("Frequency");
			writer.WriteAttributeString("Designation", frequency.Designation);
			writer.WriteAttributeString("Callsign", frequency.Callsign);
			writer.WriteAttributeString("Frequency", frequency.Frequency.ToString(CultureInfo.InvariantCulture));
			writer.WriteAttributeString("Radius", SerializationUtilities.ConvertToString(frequency.Radius));
			writer.WriteAttributeString("Qualifier", frequency.Qualifier);
			writer.WriteEndElement();
		}

		/// <summary>
		/// Accuracy is written once on the runway element here, whereas the binary format repeats
		/// it in each end.
		/// </summary>
		static void SerializeRunway(XmlWriter writer, Aerodrome airfield, Runway runway)
		{
			writer.WriteStartElement("Runway");
			writer.WriteAttributeString("Length", SerializationUtilities.ConvertToString(runway.Length));
			writer.WriteAttributeString("Width", SerializationUtilities.ConvertToString(runway.Width));
			writer.WriteAttributeString("Active", !runway.Disused ? "1" : "0");
			writer.WriteAttributeString("Notes", runway.Notes);
			writer.WriteAttributeString("Surface", FormatSurfaceType(runway.SurfaceType));
			writer.WriteAttributeString("Accuracy", ((byte)runway.Accuracy).ToString(CultureInfo.InvariantCulture));

			SerializeRunwayEnd(writer, airfield, runway, runway.BaseEnd, "BaseEnd");
			SerializeRunwayEnd(writer, airfield, runway, runway.FarEnd, "FarEnd");

			writer.WriteEndElement();
		}

		/// <summary>
		/// ThresholdDisplacement is written from ThresholdDisplacementMetres with one decimal
		/// place.
		/// </summary>
		static void SerializeRunwayEnd(XmlWriter writer, Aerodrome airfield, Runway runway, RunwayEnd runwayEnd, string elementName)
		{
			writer.WriteStartElement(elementName);
			writer.WriteAttributeString("Identifier", runwayEnd.Identifier);
			writer.WriteAttributeString("ThresholdPosition", runwayEnd.ThresholdPosition.ToPlainString());
			writer.WriteAttributeString("ThresholdElevation", SerializationUtilities.ConvertToString(runwayEnd.ThresholdElevation));
			writer.WriteAttributeString("TrueBearing", SerializationUtilities.ConvertToString(runwayEnd.TrueBearing));
			writer.WriteAttributeString("ThresholdDisplacement", runwayEnd.ThresholdDisplacementMetres.ToString("f1", CultureInfo.InvariantCulture));
			writer.WriteAttributeString("Lighting", runwayEnd.Lighting.Value.ToString(CultureInfo.InvariantCulture));
			writer.WriteEndElement();
		}

		/// <summary>
		/// Reads the aerodromes held in an Xml stream.
		/// </summary>
		/// <param name="stream">Stream containing the aerodrome data. The stream is NOT closed by this method.</param>
		/// <returns>An <see cref="EntityPackage{T}"/> holding all aerodromes read from the source.</returns>
		public static EntityPackage<Aerodrome> LoadAirfieldsFromXml(Stream stream)
		{
			List<Aerodrome> airfieldList = new List<Aerodrome>();

			XmlDocument document = new XmlDocument();
			// Clearing the resolver stops the document from fetching external DTDs or entities
			// while it loads.
			document.XmlResolver = null;
			document.Load(stream);

			// A different root element yields an empty package rather than an error, and child
			// nodes other than Airfield, comments included, are skipped.
			if (document.DocumentElement.Name == "AirfieldsList")
			{
				foreach (XmlNode node in document.DocumentElement)
				{
					if (node.Name == "Airfield")
					{
						Aerodrome airfield = DeserializeAirfield(node);
						airfieldList.Add(airfield);
					}
				}
			}

			return new EntityPackage<Aerodrome>(airfieldList);
		}

		/// <summary>
		/// Required attributes are read through .Value, so a missing one throws
		/// NullReferenceException. The child sections are optional, and a missing section leaves
		/// that Aerodrome property as constructed.
		/// </summary>
		static Aerodrome DeserializeAirfield(XmlNode node)
		{
			string name = node.Attributes["Name"].Value;
			EarthPosition position = EarthPosition.Parse(node.Attributes["Position"].Value);
			IcaoEntity icao = node.Attributes["IcaoIdentifier"].Value.Length == 0 ? null : IcaoEntity.GetIcaoEntity(node.Attributes["IcaoIdentifier"].Value);
			string localIdentifier = node.Attributes["LocalIdentifier"].Value;
			float elevation = SerializationUtilities.ParseFloat(node.Attributes["Elevation"].Value);
			AirfieldPrimaryTrafficType trafficType = ParseTrafficType(node.Attributes["TrafficType"].Value);
			// UsageType accepts both the numeric form the serializer writes and single-letter
			// codes; see ParseOwnershipType.
			AirfieldFacilityType facilityType = ParseOwnershipType(node.Attributes["UsageType"].Value);
			string circuits = node.Attributes["Circuits"].Value;
			string telephone = node.Attributes["PPRContact"].Value;
			AirfieldAvailability availability = (AirfieldAvailability) int.Parse(node.Attributes["Availability"].Value, CultureInfo.InvariantCulture);
			string url = node.Attributes["URL"].Value;
			string email = node.Attributes["Email"].Value;
			string openingHours = node.Attributes["OpeningHours"].Value;
			// Operator, LandingFee, Remarks, Caution
			DateTime lastUpdateTime = DateTime.ParseExact(node.Attributes["LastUpdated"].Value, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
			// ParseExact returns an unspecified kind; SpecifyKind labels it UTC without shifting
			// the time.
			lastUpdateTime = DateTime.SpecifyKind(lastUpdateTime, DateTimeKind.Utc);

			Aerodrome airfield = new Aerodrome(name, position, icao, localIdentifier)
			{
				Availability = availability,
				Circuits = circuits,
				Elevation = elevation,
				Email = email,
				OpeningHours = openingHours,
				Telephone = telephone,
				TrafficType = trafficType,
				Url = url,
				FacilityType = facilityType,
				LastUpdated = lastUpdateTime
			};

			XmlNode runwayList = node["Runways"];
			if (runwayList != null)
			{
				List<Runway> runways = new List<Runway>();
				foreach (XmlNode runwayNode in runwayList)
				{
					if (runwayNode.Name == "Runway")
					{
						// DeserializeRunway receives the airfield only so the runway ends can name
						// it in an exception; the runway's Airfield link is set here.
						Runway runway = DeserializeRunway(runwayNode, airfield);
						runway.Airfield = airfield;
						runways.Add(runway);
					}
				}
				airfield.Runways = runways.ToArray();
			}
			XmlNode frequencyList = node["Frequencies"];
			if (frequencyList != null)
			{
				List<RadioStation> frequencies = new List<RadioStation>();
				foreach (XmlNode frequencyNode in frequencyList)
				{
					if (frequencyNode.Name == "Frequency")
					{
						RadioStation frequency = DeserializeFrequency(frequencyNode, airfield);
						frequencies.Add(frequency);
					}
				}
				airfield.Frequencies = frequencies.ToArray();
			}

			XmlNode fuelList = node["Fuel"];
			if (fuelList != null)
			{
				List<AirfieldFuel> fuels = new List<AirfieldFuel>();
				foreach (XmlNode fuelNode in fuelList)
				{
					if (fuelNode.Name == "Fuel")
					{
						AirfieldFuel fuel = DeserializeAirfieldFuel(fuelNode, airfield);
						fuels.Add(fuel);
					}
				}
				airfield.Fuel = fuels.ToArray();
			}

			XmlNode entitiesList = node["MappedEntities"];
			if (entitiesList != null)
			{
				List<Entity> entities = new List<Entity>();
				foreach (XmlNode entityNode in entitiesList)
				{
					// Elements with unknown names give null and are dropped, but an unknown entity
					// type inside a known element throws and aborts the whole load.
					Entity entity = DeserializeMappedEntity(entityNode, airfield);
					if (entity != null)
						entities.Add(entity);
				}
				airfield.MappedEntities = entities.ToArray();
			}

			// Called last, once every section has been attached to the airfield.
			airfield.UpdateClippingRegion();

			return airfield;
		}

		/// <summary>
		/// Spot entities prefer a Type2 attribute over Type and reject values not defined in
		/// AirfieldSpotEntityType. Unlike the binary reader, reserved spot types fall to the
		/// default branch and become plain AirfieldSpotEntity objects rather than null.
		/// </summary>
		static Entity DeserializeMappedEntity(XmlNode node, Aerodrome airfield)
		{
			AirfieldSpotEntityType spotType;
			if (node.Name == "AirfieldSpotEntity")
			{
				#region Deserialize a spot entity

				if (node.Attributes["Type2"] != null) // Later version
					spotType = (AirfieldSpotEntityType)int.Parse(node.Attributes["Type2"].Value, CultureInfo.InvariantCulture);
				else
					spotType = (AirfieldSpotEntityType)int.Parse(node.Attributes["Type"].Value, CultureInfo.InvariantCulture);
				if (!Enum.IsDefined(typeof(AirfieldSpotEntityType), spotType))
					throw new NotSupportedException("This file contains data from a newer version of SkyDemon so it cannot be loaded.");
				EarthPosition position = EarthPosition.Parse(node.Attributes["Position"].Value);

				switch (spotType)
				{
					case AirfieldSpotEntityType.HelicopterLandingArea:
						// Text is optional for helicopter landing areas but required for
						// businesses.
						string text = node.Attributes["Text"] != null ? node.Attributes["Text"].Value : string.Empty;
						return AirfieldNamedSpotEntity.CreateHelicopterLandingArea(position, text);

					case AirfieldSpotEntityType.Business:
						return new AirfieldBusiness(position, (AirfieldBusinessType)(byte)int.Parse(node.Attributes["BusinessType"].Value), node.Attributes["Text"].Value);

					case AirfieldSpotEntityType.Windsock:
						return new AirfieldWindsock(position);

					default:
						return new AirfieldSpotEntity(position, spotType);
				}
				#endregion
			}
			else if (node.Name == "AirfieldDetail2D")
			{
				return DeserializeAirfieldDetail2D(node);
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Reads the Type attribute, builds the geometry from whichever child is present, then
		/// builds the detail object. If no geometry child is present, the geometry stays null and
		/// is passed on as null. Unknown detail types, including the reserved ones the binary
		/// reader tolerates, throw NotSupportedException.
		/// </summary>
		static Entity DeserializeAirfieldDetail2D(XmlNode node)
		{
			AirfieldDetail2DType type = (AirfieldDetail2DType)(byte)int.Parse(node.Attributes["Type"].Value, CultureInfo.InvariantCulture);

			MultiplePointsGeometry geometry = null;
			XmlNode ply = node["Polygon"];
			XmlNode pdy = node["Polyline"];
			XmlNode holyPly = node["HolyPolygon"];
			XmlNode cly = node["Circle"];
			if (ply != null || pdy != null || holyPly != null)
			{
				string posString = holyPly != null ? holyPly.FirstChild.Value : (ply != null ? ply.FirstChild.Value : pdy.FirstChild.Value);
				// Splitting on both space and comma turns the pairs into a flat list, and each
				// point is rebuilt longitude first. Example: '51.5,-0.12 51.6,-0.13' gives four
				// tokens and two points, the first at longitude -0.12 and latitude 51.5. An odd
				// trailing token is dropped by the integer division.
				string[] strs = posString.Split(new char[] { ' ', ',' });

				EarthPosition[] points = new EarthPosition[strs.Length / 2];
				for (int i = 0; i < points.Length; i++)
				{
					points[i] = new EarthPosition(double.Parse(strs[i * 2 + 1], CultureInfo.InvariantCulture), double.Parse(strs[i * 2], CultureInfo.InvariantCulture));
				}
				if (ply != null)
				{
					geometry = new PolygonGeometry(points);
				}
				else if (pdy != null)
				{
					geometry = new PolylineGeometry(points);
				}
				else if (holyPly != null)
				{
					// StartIndices is a comma list in its own attribute; for example, '0,12' gives
					// two indices.
					string[] strs1 = holyPly.Attributes["StartIndices"].Value.Split(',');
					int[] startIndices = new int[strs1.Length];
					for (int i = 0; i < startIndices.Length; i++)
						startIndices[i] = int.Parse(strs1[i], CultureInfo.InvariantCulture);

					geometry = new HolyPolygonGeometry(points, startIndices);
				}
			}
			else if (cly != null)
			{
				// Centre is latitude and longitude split at the first comma and parsed as floats,
				// so the centre keeps only float precision.
				string posString = cly.Attributes["Centre"].Value;
				EarthPosition position = new EarthPosition(float.Parse(posString.Substring(posString.IndexOf(',') + 1), CultureInfo.InvariantCulture),
					float.Parse(posString.Substring(0, posString.IndexOf(',')), CultureInfo.InvariantCulture));
				float radius = float.Parse(cly.Attributes["Radius"].Value, CultureInfo.InvariantCulture);
				geometry = new CircleGeometry(position, radius);
			}

			switch (type)
			{
				case AirfieldDetail2DType.Surface:
					AirfieldSurfaceType surface = (AirfieldSurfaceType)(byte)int.Parse(node.Attributes["Surface"].Value, CultureInfo.InvariantCulture);
					return new AirfieldSurfaceDetail(geometry, surface);

				case AirfieldDetail2DType.MainPerimeter:
					return AirfieldDetail2D.CreateMainPerimeter(geometry);

				case AirfieldDetail2DType.Building:
					return new AirfieldBuilding(geometry);

				case AirfieldDetail2DType.SignalSquare:
					return AirfieldDetail2D.CreateSignalSquare(geometry);

				case AirfieldDetail2DType.BorderedSurface:
					surface = (AirfieldSurfaceType)(byte)int.Parse(node.Attributes["Surface"].Value, CultureInfo.InvariantCulture);
					AirfieldSurfaceBorderType border = (AirfieldSurfaceBorderType)(byte)int.Parse(node.Attributes["Border"].Value, CultureInfo.InvariantCulture);
					return new AirfieldBorderedSurface(geometry, surface, border);

				case AirfieldDetail2DType.BorderLine:
					border = (AirfieldSurfaceBorderType)(byte)int.Parse(node.Attributes["Border"].Value, CultureInfo.InvariantCulture);
					return new AirfieldBorderLine((PolylineGeometry)geometry, border);

				case AirfieldDetail2DType.LineLabel:
					string noteText = node.Attributes["Text"].Value;
					// LabelType is optional and defaults to Flow.
					LineLabelType labelType = LineLabelType.Flow;
					if (node.Attributes["LabelType"] != null)
						labelType = (LineLabelType)(byte)int.Parse(node.Attributes["LabelType"].Value, CultureInfo.InvariantCulture);
					return new AirfieldLineLabel((PolylineGeometry)geometry, labelType, noteText);

				case AirfieldDetail2DType.Hold:
					noteText = node.Attributes["Text"].Value;
					return new AirfieldHold((PolylineGeometry)geometry, (byte)int.Parse(node.Attributes["HoldType"].Value, CultureInfo.InvariantCulture), noteText);

				case AirfieldDetail2DType.TaxiwayCentreline:
					noteText = node.Attributes["Text"].Value;
					return new AirfieldTaxiwayCentreline((PolylineGeometry)geometry, noteText);

				case AirfieldDetail2DType.NoiseSensitiveArea:
					return new AirfieldNoiseSensitiveArea(geometry);

				// Passes true as the last argument, where the binary reader passes false.
				case AirfieldDetail2DType.TrafficGuidance:
					return new AirfieldTrafficGuidance((PolylineGeometry)geometry,
						node.Attributes["Runways"].Value,
						(AirfieldTrafficGuidanceType)(byte)int.Parse(node.Attributes["GuidanceType"].Value, CultureInfo.InvariantCulture),
						ParseTrafficLevels(node.Attributes["TrafficLevels"].Value), true);

				default:
					throw new NotSupportedException("This file contains data from a newer version of SkyDemon so it cannot be loaded.");
			}
		}

		/// <summary>
		/// Unknown fuel codes become AvGas100LL through ParseFuelType instead of failing.
		/// </summary>
		static AirfieldFuel DeserializeAirfieldFuel(XmlNode node, Aerodrome airfield)
		{
			FuelType type = ParseFuelType(node.Attributes["Type"].Value);
			string comments = node.Attributes["Comments"].Value;

			return new AirfieldFuel(type, comments);
		}

		static RadioStation DeserializeFrequency(XmlNode node, Aerodrome airfield)
		{
			string designation = node.Attributes["Designation"].Value;
			string callsign = node.Attributes["Callsign"].Value;
			decimal frequency = SerializationUtilities.ParseDecimal(node.Attributes["Frequency"].Value);
			float radius = SerializationUtilities.ParseFloat(node.Attributes["Radius"].Value);
			string qualifier = node.Attributes["Qualifier"].Value;

			return new RadioStation(designation, callsign, frequency, radius, qualifier);
		}

		static Runway DeserializeRunway(XmlNode node, Aerodrome airfield)
		{
			float length = SerializationUtilities.ParseFloat(node.Attributes["Length"].Value);
			float width = SerializationUtilities.ParseFloat(node.Attributes["Width"].Value);
			// Active is true only for the exact text '1'.
			bool active = node.Attributes["Active"].Value == "1" ? true : false;
			string notes = node.Attributes["Notes"].Value;
			RunwaySurfaceType surfaceType = ParseSurfaceType(node.Attributes["Surface"].Value);
			RunwayAccuracy accuracy = RunwayAccuracy.Unknown;
			if (node.Attributes["Accuracy"] != null)
				accuracy = (RunwayAccuracy) (byte) int.Parse(node.Attributes["Accuracy"].Value, CultureInfo.InvariantCulture);

			Runway runway = new Runway(length, width, surfaceType)
			{
				Disused = !active,
				Notes = notes,
				Accuracy = accuracy
			};

			// BaseEnd is required, while FarEnd falls back to an empty-identifier end, so both
			// ends are always set.
			runway.BaseEnd = DeserializeRunwayEnd(node["BaseEnd"], airfield, runway);

			XmlNode farEnd = node["FarEnd"];
			if (farEnd != null)
				runway.FarEnd = DeserializeRunwayEnd(farEnd, airfield, runway);
			else
				runway.FarEnd = new RunwayEnd(runway, String.Empty);

			return runway;
		}

		/// <summary>
		/// Builds one end and may update the runway's accuracy. TORA, TODA, LDA and ASDA are read
		/// only to reject files that carry them: if any is present, a NotSupportedException naming
		/// the airfield is thrown.
		/// </summary>
		static RunwayEnd DeserializeRunwayEnd(XmlNode node, Aerodrome airfield, Runway runway)
		{
			string identifier = node.Attributes["Identifier"].Value;
			EarthPosition thresholdPosition = EarthPosition.Parse(node.Attributes["ThresholdPosition"].Value);
			float thresholdElevation = SerializationUtilities.ParseFloat(node.Attributes["ThresholdElevation"].Value);
			RunwayAccuracy accuracy = RunwayAccuracy.Unknown;
			if (node.Attributes["Accuracy"] != null)
				accuracy = (RunwayAccuracy)(byte)int.Parse(node.Attributes["Accuracy"].Value, CultureInfo.InvariantCulture);
			float thresholdDisplacement = 0f;
			if (node.Attributes["ThresholdDisplacement"] != null)
				thresholdDisplacement = float.Parse(node.Attributes["ThresholdDisplacement"].Value, CultureInfo.InvariantCulture);

			RunwayEndLighting lighting = default(RunwayEndLighting);
			if (node.Attributes["Lighting"] != null)
				lighting = new RunwayEndLighting(uint.Parse(node.Attributes["Lighting"].Value, CultureInfo.InvariantCulture));

			float tora = node.Attributes["TORA"] != null ? SerializationUtilities.ParseFloat(node.Attributes["TORA"].Value) : float.NaN;
			float toda = node.Attributes["TODA"] != null ? SerializationUtilities.ParseFloat(node.Attributes["TODA"].Value) : float.NaN;
			float lda = node.Attributes["LDA"] != null ? SerializationUtilities.ParseFloat(node.Attributes["LDA"].Value) : float.NaN;
			float asda = node.Attributes["ASDA"] != null ? SerializationUtilities.ParseFloat(node.Attributes["ASDA"].Value) : float.NaN;

			if (!float.IsNaN(tora) || !float.IsNaN(toda) || !float.IsNaN(lda) || !float.IsNaN(asda))
				throw new NotSupportedException("Unexpected TORA/TODA/LDA/ASDA value for " + airfield.Name);

			// Only a non-zero end-level accuracy overrides the value already set from the runway
			// element.
			if (accuracy != 0)
				runway.Accuracy = accuracy;

			// Displacement is set here through ThresholdDisplacementMetres, whereas the binary
			// reader sets ThresholdDisplacement.
			return new RunwayEnd(runway, identifier)
			{
				Identifier = identifier,
				ThresholdPosition = thresholdPosition,
				ThresholdElevation = thresholdElevation,
				ThresholdDisplacementMetres = thresholdDisplacement,
				Lighting = lighting
			};
		}

		/// <summary>
		/// Installs the calculator that ConvertRunwayIdentifierToAlignment uses for every caller;
		/// passing null turns declination correction off.
		/// </summary>
		internal static void SetMagneticDeclinationCalculator(MagneticDeclination magneticDeclination)
		{
			AerodromeLoader.magneticDeclination = magneticDeclination;
		}

		/// <summary>
		/// These text codes must stay the inverse of ParseSurfaceType; an unlisted surface throws
		/// instead of writing a value the parser would reject.
		/// </summary>
		static string FormatSurfaceType(RunwaySurfaceType surface)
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
		/// Turns a runway designator into a heading in degrees by multiplying its two leading
		/// digits by ten. Example: '09' gives 90 and '27L' gives 270, while '9' or 'H1' gives NaN.
		/// If a calculator is installed and the position is known, the declination at that
		/// position, at zero altitude and the current UTC time, is added, so '27L' with a
		/// declination of -2.5 gives 267.5.
		/// </summary>
		public static double ConvertRunwayIdentifierToAlignment(string baseEndIdentifier, EarthPosition nearbyPosition)
		{
			int headingTimes10;
			// Two-character identifiers must be all digits, and longer ones need a letter in third
			// place, so '270' returns NaN.
			if (baseEndIdentifier.Length == 2 && char.IsNumber(baseEndIdentifier, 0) && char.IsNumber(baseEndIdentifier, 1))
			{
				headingTimes10 = int.Parse(baseEndIdentifier, CultureInfo.InvariantCulture) * 10;
			}
			else if (baseEndIdentifier.Length >= 3 && char.IsNumber(baseEndIdentifier, 0) && char.IsNumber(baseEndIdentifier, 1) && char.IsLetter(baseEndIdentifier, 2))
			{
				headingTimes10 = int.Parse(baseEndIdentifier.Substring(0, 2), CultureInfo.InvariantCulture) * 10;
			}
			else
			{
				return double.NaN;
			}

			if (magneticDeclination != null && nearbyPosition != EarthPosition.Unknown)
			{
				MagneticDeclinationWarning warning;
				float declination = magneticDeclination.CalculateDeclination(DateTime.UtcNow,
					(float)nearbyPosition.LatitudeInDegrees, (float)nearbyPosition.LongitudeInDegrees, 0,
					out warning);
				// A NaN declination falls back to the uncorrected heading rather than returning
				// NaN.
				if (!float.IsNaN(declination))
					return headingTimes10 + declination;
			}

			return headingTimes10;
		}

		/// <summary>
		/// The match is exact and case-sensitive against the codes FormatSurfaceType writes, so
		/// 'grass' in lower case throws.
		/// </summary>
		static RunwaySurfaceType ParseSurfaceType(string surface)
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
		/// Unrecognised codes, lower-case ones included, fall back to AvGas100LL rather than
		/// throwing.
		/// </summary>
		static FuelType ParseFuelType(string fuelType)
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
		/// Must mirror ParseFuelType for a round trip; unlisted types throw.
		/// </summary>
		static string FormatFuelType(FuelType fuelType)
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
		/// Maps availability to two-letter codes, with Unknown as an empty string; any other value
		/// throws.
		/// </summary>
		static string FormatAvailability(AirfieldAvailability availability)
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
		/// Writes the numeric enum value, which ParseOwnershipType reads through its integer
		/// branch.
		/// </summary>
		static string FormatUsageType(AirfieldFacilityType usageType)
		{
			return ((int)usageType).ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// These letters must stay paired with the ones ParseTrafficType accepts.
		/// </summary>
		static string FormatTrafficType(AirfieldPrimaryTrafficType trafficType)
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
		/// A single letter is a code and anything else is parsed as an integer. Example: 'M' gives
		/// Military and '2' gives enum value 2, while 'X' throws InvalidOperationException and 'AB'
		/// throws from int.Parse.
		/// </summary>
		static AirfieldFacilityType ParseOwnershipType(string usageType)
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
			else
			{
				return (AirfieldFacilityType)int.Parse(usageType, CultureInfo.InvariantCulture);
			}
		}

		/// <summary>
		/// Only these seven upper-case letters are accepted; anything else throws
		/// InvalidOperationException.
		/// </summary>
		static AirfieldPrimaryTrafficType ParseTrafficType(string trafficType)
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
		#endregion

		/// <summary>
		/// Reads the relevant section of an airfield/heliport file in order to populate
		/// an <see cref="Aerodrome"/> object which has not had its information populated.
		/// </summary>
		/// <param name="airfield">Airfield to populate</param>
		internal static void DelayLoadAirfieldInformation(Aerodrome airfield, ChartFileEmbeddedFile embeddedFile)
		{
			// Every failure, from a missing file to a corrupt entity block, is swallowed, so the
			// airfield can be left partly populated, for example with contact details set but no
			// entities.
			try
			{
				// An airfield with no source file is left unchanged.
				string filename = airfield.DelayLoadSourceFile?.Chart.Filename;
				if (filename == null)
					return;

				using (FileStream stream = File.OpenRead(filename))
				using (BinaryReader reader = new BinaryReader(stream, Encoding.UTF8))
				{
					// The record offset is relative to the embedded content start, so seeking
					// takes two steps: to ContentOffset, then forward by DelayLoadBaseOffset.
					stream.Seek(embeddedFile.ContentOffset, SeekOrigin.Begin);
					stream.Seek(airfield.DelayLoadBaseOffset, SeekOrigin.Current);

					// These skips must follow the record layout of LoadAirfieldsFromBinary field
					// for field; a single wrong width shifts every later read.
					reader.ReadString(); // unique id
					reader.ReadString(); // name
					reader.ReadDouble(); // position
					reader.ReadDouble();
					reader.ReadString(); // icao id
					reader.ReadString(); // local id
					reader.ReadSingle(); // elevation
					reader.ReadInt32(); // traffic type
					reader.ReadInt32(); // facility type
					reader.ReadString(); // circuits
					reader.ReadString(); // provider
					string telephone = reader.ReadString();
					reader.ReadByte(); // availability
					string url = reader.ReadString();
					string email = reader.ReadString();
					string openingHours = reader.ReadString();
					airfield.Telephone = telephone;
					airfield.Url = url;
					airfield.Email = email;
					airfield.OpeningHours = openingHours;

					// Zero is the no-entities value set by the binary loader.
					if (airfield.DelayLoadMappedEntityOffset != 0)
					{
						List<Entity> entities = new List<Entity>();

						// The binary loader rebased the entity offset onto the same content start,
						// so the same two-step seek applies.
						stream.Seek(embeddedFile.ContentOffset, SeekOrigin.Begin);
						stream.Seek(airfield.DelayLoadMappedEntityOffset, SeekOrigin.Current);

						// The block length excludes its own prefix. Example: a prefix of 200 read
						// so the stream ends up at position 10,004 gives an end of 10,204, and
						// entities are decoded until that position is reached.
						int length = reader.ReadInt32();
						int end = (int)stream.Position + length;
						while (stream.Position < end)
						{
							bool cancelLoading;
							Entity entity = DeserializeMappedEntityFromBinary(reader, out cancelLoading);
							if (cancelLoading)
								break; // This reads past the end of the section and into other stuff, so the entities would be wrong.
							// Null entries are reserved types whose payload has already been
							// skipped.
							if (entity != null)
								entities.Add(entity);
						}

						// Entities decoded before a cancel are kept.
						airfield.MappedEntities = entities.ToArray();
					}
				}
			}
			catch
			{
				// Catch all
			}
		}
	}
}
