/*
 * Reads and writes airspace collections in two forms: a compact binary package and a line-based
 * text format of KEY=value directives. The binary writer emits a header, one float bounding box
 * per airspace, a length-prefixed block of boundary floats, then per-airspace fields, and the
 * binary reader consumes them in that order, pulling boundary floats through a shared position.
 * The text loader works as a state machine: directives fill pending fields and geometry steps, and
 * section or title directives or end of input commit the pending airspace through
 * CommitPendingAirspace and CreateEntity. SaveAirspace writes the same directives back, repeating
 * section lines only when their value changes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Garvelix.Aviation.Loaders
{
	public static class AirspaceLoader
	{
		/// <summary>
		/// Marker that must open every binary package; the reader throws NotSupportedException when
		/// the first Int32 differs from it.
		/// </summary>
		const int BINARYKEY = -1564911227;

		/// <summary>
		/// The UTF-8 BinaryReader is never disposed, so the caller's stream stays open; strings
		/// read with ReadString use this encoding.
		/// </summary>
		public static Mapping.EntityPackage<AirspaceEntity> LoadBinaryData(Stream stream)
		{
			BinaryReader reader = new BinaryReader(stream, Encoding.UTF8);
			return LoadBinaryData7(reader);
		}

		/// <summary>
		/// The header is the key, then either a plain count (version 1) or a negative version
		/// followed by the count. For example, the writer's Int32 sequence key, -2, 3 yields
		/// version 2 and three airspaces. Only version 2 is decoded; any other version passes the
		/// header checks and then throws NotSupportedException.
		/// </summary>
		static Mapping.EntityPackage<AirspaceEntity> LoadBinaryData7(BinaryReader reader)
		{
			if (reader.ReadInt32() != BINARYKEY) throw new NotSupportedException();
			int version = 1;
			int count = reader.ReadInt32();
			if (count < 0)
			{
				version = -count;
				count = reader.ReadInt32();
			}

			// Each airspace needs 16 bytes of bounding box (four floats), so count is capped where
			// count*16 still fits an int, which keeps the count*4 float array and its byte length
			// from overflowing; e.g. count 200,000,000 gives 3.2e9 and is rejected.
			if ((count < 0) || ((long)count * 16 > int.MaxValue))
				throw new InvalidDataException();
			// On a seekable stream this fails before allocating if fewer bytes remain than the
			// bounding boxes alone need.
			EnsureAvailable(reader, (long)count * 16);

			AirspaceEntity[] allEntities = new AirspaceEntity[count];

				// Double-based serialization no longer supported
			if (version == 2)
			{
				// Bounding boxes are stored flat as west, north, east, south per airspace, so
				// airspace i starts at index i*4.
				float[] airspaceLimits = new float[count * 4];
				byte[] data = reader.ReadBytes(airspaceLimits.Length * 4);
				Buffer.BlockCopy(data, 0, airspaceLimits, 0, data.Length);

				// The boundary block is length-prefixed in bytes and converted to floats; e.g. 40
				// bytes becomes 10 floats. All airspaces share this one block.
				int boundariesLength = reader.ReadInt32();
				if (boundariesLength < 0)
					throw new InvalidDataException();
				EnsureAvailable(reader, boundariesLength);

				float[] boundaries = new float[boundariesLength / 4];
				data = reader.ReadBytes(boundaries.Length * 4);
				Buffer.BlockCopy(data, 0, boundaries, 0, data.Length);

				// Read cursor into boundaries, advanced through ref by ReadGeometry7 as each
				// airspace takes its points, so airspaces must be decoded in file order.
				int boundaryPos = 0;
				for (int index = 0; index < count; index++)
				{
					int pos = index * 4;
					var region = Mapping.SphereRegion.FromWNES(airspaceLimits[pos], airspaceLimits[pos + 1], airspaceLimits[pos + 2], airspaceLimits[pos + 3]);
					// Field order must match the per-airspace order in WriteBinaryAirspace7: name,
					// type, classification, active byte, applicability ushort, reserved byte, five
					// strings, then vertical and area geometry.
					string name = reader.ReadString();
					AirspaceType type = (AirspaceType)reader.ReadInt32();
					AirspaceClassification classification = (AirspaceClassification)reader.ReadInt32();
					AirspaceActive active = (AirspaceActive)reader.ReadByte();
					AirspaceApplicability applicability = (AirspaceApplicability)reader.ReadUInt16();
					reader.ReadByte(); // Reserved
					string ident = reader.ReadString();
					string subType = reader.ReadString();
					string radioContact = reader.ReadString();
					string phoneContact = reader.ReadString();
					string notes = reader.ReadString();
					Mapping.VerticalGeometry verticalGeometry = SkgLoader.ReadVerticalGeometry(reader);
					// The geometry is built from the box read above and the shared boundary
					// floats; the cast to AreaGeometry throws InvalidCastException for any other
					// geometry kind.
					var geometry = (Mapping.AreaGeometry)FloatGeometryLoader.ReadGeometry7(reader, region, boundaries, ref boundaryPos, float.NaN, null);
					allEntities[index] = new AirspaceEntity(type, classification, active, applicability, name, ident, subType, radioContact, phoneContact, notes, geometry, verticalGeometry);
				}
			}
			else
			{
				throw new NotSupportedException();
			}

			return new Mapping.EntityPackage<AirspaceEntity>(allEntities);
		}

		/// <summary>
		/// byteCount is a long so callers can pass count*16 without overflow. The check is skipped
		/// entirely on non-seekable streams.
		/// </summary>
		static void EnsureAvailable(BinaryReader reader, long byteCount)
		{
			Stream stream = reader.BaseStream;
			if (stream.CanSeek && (byteCount > stream.Length - stream.Position))
				throw new EndOfStreamException();
		}

		/// <summary>
		/// The BinaryWriter is not disposed, so the caller's stream stays open after writing.
		/// </summary>
		public static void WriteBinaryAirspace(IList<AirspaceEntity> airspaceEntities, Stream stream)
		{
			BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8);

			WriteBinaryAirspace7(writer, airspaceEntities);
		}

		/// <summary>
		/// Writes the layout LoadBinaryData7 expects: key, -version, count, the bounding-box
		/// floats, the boundary byte length and bytes, then the per-airspace data. airspaces is
		/// passed to GetEnumCount and walked by two separate loops, so it must yield the same items
		/// in the same order each time.
		/// </summary>
		static void WriteBinaryAirspace7(BinaryWriter writer, IEnumerable<AirspaceEntity> airspaces)
		{
			writer.Write(BINARYKEY);
			int version = 2;
			int count = SerializationUtilities.GetEnumCount(airspaces);
			if (version >= 2)
			{
				// A negative value in the count slot tells the reader a version number is stored
				// there and the real count follows; e.g. -2 then 3.
				writer.Write(-version);
				writer.Write(count);
			}
			else
				writer.Write(count);

			byte[] airspaceLimitsBinaryData;
			byte[] dataBinaryData;
			byte[] boundariesBinaryData;
			
			if (version == 2)
			{
				float[] airspaceLimits = new float[count * 4];
				int pos = 0;
				foreach (var airspane in airspaces)
				{
					// Every airspace geometry must be a MultiplePointsGeometry, whose
					// ClippingRegion supplies the box; the cast throws otherwise.
					var region = ((Mapping.MultiplePointsGeometry)airspane.Geometry).ClippingRegion;
					// A box crossing the dateline is widened to the full -180..180 longitude range
					// so west stays below east; e.g. a region starting at 170 with span 20 is
					// written as west -180 and east 180.
					airspaceLimits[pos * 4 + 0] = region.CrossesDateline ? -180 : (float)region.LongitudeStart;
					airspaceLimits[pos * 4 + 1] = (float)region.FurthestNorth;
					airspaceLimits[pos * 4 + 2] = region.CrossesDateline ? 180 : (float)(region.LongitudeStart + region.LongitudeSpan);
					airspaceLimits[pos++ * 4 + 3] = (float)region.FurthestSouth;
				}
				airspaceLimitsBinaryData = new byte[airspaceLimits.Length * 4];
				Buffer.BlockCopy(airspaceLimits, 0, airspaceLimitsBinaryData, 0, airspaceLimitsBinaryData.Length);
				writer.Write(airspaceLimitsBinaryData);
			}
			else
			{
				double[] airspaceLimits = new double[count * 4];
				int pos = 0;
				foreach (var airspane in airspaces)
				{
					var region = ((Mapping.MultiplePointsGeometry)airspane.Geometry).ClippingRegion;
					airspaceLimits[pos * 4 + 0] = region.CrossesDateline ? -180 : region.LongitudeStart;
					airspaceLimits[pos * 4 + 1] = region.FurthestNorth;
					airspaceLimits[pos * 4 + 2] = region.CrossesDateline ? 180 : region.LongitudeStart + region.LongitudeSpan;
					airspaceLimits[pos++ * 4 + 3] = region.FurthestSouth;
				}
				airspaceLimitsBinaryData = new byte[airspaceLimits.Length * 8];
				Buffer.BlockCopy(airspaceLimits, 0, airspaceLimitsBinaryData, 0, airspaceLimitsBinaryData.Length);
				writer.Write(airspaceLimitsBinaryData);
			}

			// Build the rest of the data
			using (MemoryStream dataSteam = new MemoryStream())
			using (MemoryStream geometrySteam = new MemoryStream())
			{
				// Fields and boundary floats go to separate memory buffers because the boundary
				// block, with its length, must be written before the field data that the reader
				// reads after it.
				var data = new BinaryWriter(dataSteam);
				var boundary = new BinaryWriter(geometrySteam);
				foreach (var airspace in airspaces)
				{
					data.Write(airspace.Name);
					data.Write((int)airspace.Type);
					data.Write((int)airspace.Classification);
					data.Write((byte)airspace.Active);
					data.Write((ushort)airspace.Applicability);
					data.Write((byte)0); // Reserved
					// Spaces are stripped from the identifier in the binary form only; the text
					// writer keeps it unchanged.
					data.Write(airspace.Identifier.Replace(" ", string.Empty));
					data.Write(airspace.SubType);
					data.Write(airspace.RadioContact);
					data.Write(airspace.PhoneContact);
					data.Write(airspace.Notes);

					// The geometry is passed through MakeClockwise before its points are written,
					// so the binary form stores that result rather than the entity's own geometry
					// object.
					var area = airspace.Geometry.MakeClockwise();
					if (version == 2)
						FloatGeometryLoader.WriteGeometryFloats(data, boundary, area, airspace.VerticalGeometry);
					else
						SkgLoader.WriteGeometryDoubles(data, boundary, area, airspace.VerticalGeometry);
				}

				dataBinaryData = dataSteam.ToArray();
				boundariesBinaryData = geometrySteam.ToArray();
			}

			// Order matches the reader: boundary byte length, boundary bytes, then field data.
			writer.Write(boundariesBinaryData.Length);
			writer.Write(boundariesBinaryData);
			writer.Write(dataBinaryData);
		}

		/// <summary>
		/// Disposing the StreamWriter flushes the text and also closes the caller's stream.
		/// </summary>
		public static void SaveAirspace(Stream stream, IEnumerable<AirspaceEntity> airspaces)
		{
			using (StreamWriter writer = new StreamWriter(stream, Encoding.UTF8))
				SaveAirspace(writer, airspaces);
		}
		
		/// <summary>
		/// Section directives (TYPE, SUBTYPE, CLASS, ACTIVE, APPLICABILITY) are written only when
		/// they differ from the previous airspace, and the loader applies each one to every
		/// following airspace, so grouping airspaces by these values keeps the output short.
		/// </summary>
		public static void SaveAirspace(TextWriter writer, IEnumerable<AirspaceEntity> airspaces)
		{
			// Unless the first airspace carries these exact start values, its TYPE, CLASS and
			// ACTIVE lines are written. Applicability starts at Unspecified, which is also the
			// loader's default, so an Unspecified first airspace needs no APPLICABILITY line.
			AirspaceType lastType = (AirspaceType)(-1);
			string lastSubType = string.Empty;
			AirspaceClassification lastClassification = (AirspaceClassification)255;
			AirspaceActive lastActive = (AirspaceActive)255;
			AirspaceApplicability lastApplicability = AirspaceApplicability.Unspecified;

			foreach (var airspace in airspaces)
			{
				// A change in either type or subtype rewrites both, because the loader's TYPE
				// handler clears the subtype.
				if ((airspace.Type != lastType) || (airspace.SubType != lastSubType))
				{
					writer.WriteLine("#");
					// FormatType throws NotSupportedException for Unknown, so saving stops at any
					// airspace of that type.
					writer.WriteLine("TYPE=" + FormatType(airspace.Type));
					writer.WriteLine("SUBTYPE=" + airspace.SubType);
					writer.WriteLine("#");
					
					lastType = airspace.Type;
					lastSubType = airspace.SubType;
				}

				if (airspace.Classification != lastClassification)
				{
					writer.WriteLine("CLASS=" + FormatClassification(airspace.Classification));
					lastClassification = airspace.Classification;
				}

				if (airspace.Active != lastActive)
				{
					writer.WriteLine("ACTIVE=" + FormatActive(airspace.Active));
					lastActive = airspace.Active;
				}

				if (airspace.Applicability != lastApplicability)
				{
					// Written as the decimal ushort value in invariant culture, e.g.
					// APPLICABILITY=3, matching the numeric parse in LoadData.
					writer.WriteLine("APPLICABILITY=" + ((ushort)airspace.Applicability).ToString(CultureInfo.InvariantCulture));
					lastApplicability = airspace.Applicability;
				}
				
				// TITLE starts each airspace; REF through PHONE and the vertical limits must
				// follow it because the loader's TITLE handler commits and clears the previous
				// airspace's pending fields. Empty strings are skipped since the loader defaults
				// them to empty.
				writer.WriteLine("#");
				writer.WriteLine("TITLE=" + airspace.Name);
				if (airspace.Identifier.Length != 0)
					writer.WriteLine("REF=" + airspace.Identifier);
				if (airspace.Notes.Length != 0)
					writer.WriteLine("NOTES=" + airspace.Notes);
				if (airspace.CreatorNote.Length != 0)
					writer.WriteLine("CREATORNOTE=" + airspace.CreatorNote);
				if (airspace.RadioContact.Length != 0)
					writer.WriteLine("RADIO=" + airspace.RadioContact);
				if (airspace.PhoneContact.Length != 0)
					writer.WriteLine("PHONE=" + airspace.PhoneContact);
				// BASE and TOPS are always written; BASEMAX and TOPSMAX only when set, as the
				// loader leaves them Invalid when absent.
				writer.WriteLine("BASE=" + airspace.VerticalGeometry.Bottom.ToPlainString());
				writer.WriteLine("TOPS=" + airspace.VerticalGeometry.Top.ToPlainString());
				if (airspace.VerticalGeometry.BottomMax != Mapping.VerticalPosition.Invalid)
					writer.WriteLine("BASEMAX=" + airspace.VerticalGeometry.BottomMax.ToPlainString());
				if (airspace.VerticalGeometry.TopMax != Mapping.VerticalPosition.Invalid)
					writer.WriteLine("TOPSMAX=" + airspace.VerticalGeometry.TopMax.ToPlainString());
				
				WriteGeometry(writer, airspace.Geometry);
			}
		}

		/// <summary>
		/// Writes the geometry lines the loader turns back into steps: a CIRCLE line, POINT and
		/// HOLESTART lines, or POINT lines mixed with arc lines. Each type test is separate, and a
		/// geometry matching none of them writes nothing.
		/// </summary>
		public static void WriteGeometry(TextWriter writer, Mapping.Geometry geometry)
		{
			var circle = geometry as Mapping.CircleGeometry;
			if (circle != null)
				writer.WriteLine("CIRCLE RADIUS=" + circle.Radius.ToString(CultureInfo.InvariantCulture) + " CENTRE=" + circle.Centre.ToPlainString());

			var holy = geometry as Mapping.HolyPolygonGeometry;
			if (holy != null)
			{
				// Entry 0 of StartIndices is the outer ring's start, so matching begins at entry
				// 1; e.g. six points with StartIndices {0, 3} write POINT, POINT, POINT,
				// HOLESTART, POINT, POINT.
				int startIndex = 1;
				for (int c = 0;c < holy.Points.Length;c++)
				{
					if ((startIndex < holy.StartIndices.Length) && (c == holy.StartIndices[startIndex]))
					{
						writer.WriteLine("HOLESTART=" + holy.Points[c].ToPlainString());
						startIndex++;
					}
					else
						writer.WriteLine("POINT=" + holy.Points[c].ToPlainString());
				}
			}
			
			var poly = geometry as Mapping.PolygonGeometry;
			if (poly != null)
			{
				foreach (var point in poly.Points)
					writer.WriteLine("POINT=" + point.ToPlainString());
			}

			var complex = geometry as Mapping.ComplexGeometry;
			if (complex != null)
			{
				foreach (var step in complex.Steps)
				{
					var arcStep = step as Mapping.ComplexGeometryArcStep;
					if (arcStep != null)
					{
						// One line per arc in the form LoadData parses: direction word, RADIUS,
						// CENTRE, then TO with the arc's end point.
						writer.Write(arcStep.Clockwise ? "CLOCKWISE " : "ANTI-CLOCKWISE ");
						writer.Write("RADIUS=" + arcStep.Radius.ToString(CultureInfo.InvariantCulture) + " ");
						writer.Write("CENTRE=" + arcStep.Point.ToPlainString() + " ");
						writer.WriteLine("TO=" + arcStep.ToPoint.ToPlainString());
					}
					else
						writer.WriteLine("POINT=" + step.Point.ToPlainString());
				}
			}
		}

		/// <summary>
		/// Geometry kind of the pending airspace in LoadData; it starts as Polygon and is switched
		/// by HOLESTART, CIRCLE and arc directives.
		/// </summary>
		enum GeometryType
		{
			Polygon,
			Circle,
			Complex,
			HolyPolygon
		}

		/// <summary>
		/// Directives that open a section or an airspace (TYPE, SUBTYPE, CLASS, ACTIVE,
		/// APPLICABILITY, TITLE) first commit the pending airspace, so their new value applies only
		/// to airspaces after them; the other directives fill the pending airspace. Bad BASE, TOPS,
		/// point and arc values raise ArgumentNullException with the pending title in the message,
		/// and an unknown directive throws too.
		/// </summary>
		public static Mapping.EntityPackage<AirspaceEntity> LoadData(Stream stream)
		{
			// Parsing code
			List<AirspaceEntity> entities = new List<AirspaceEntity>();
			string namePending = string.Empty;
			string identifierPending = string.Empty;
			string subType = string.Empty;
			string radioContact = string.Empty;
			string phoneContact = string.Empty;
			string notes = string.Empty;
			string creatorNote = string.Empty;
			// Geometry steps of the pending airspace in file order; an empty list means no
			// airspace is pending.
			List<Mapping.ComplexGeometryStep> allSteps = new List<Mapping.ComplexGeometryStep>(500);
			Mapping.VerticalPosition pendingBottom = Mapping.VerticalPosition.Invalid;
			Mapping.VerticalPosition pendingBottomMax = Mapping.VerticalPosition.Invalid;
			Mapping.VerticalPosition pendingTop = Mapping.VerticalPosition.Invalid;
			Mapping.VerticalPosition pendingTopMax = Mapping.VerticalPosition.Invalid;
			GeometryType pendingType = GeometryType.Polygon;
			AirspaceType entityType = AirspaceType.Unknown;
			AirspaceActive active = AirspaceActive.Unspecified;
			AirspaceApplicability applicability = AirspaceApplicability.Unspecified;
			// centre and radius survive commits; they are read only when a CIRCLE line of the same
			// airspace has set the type to Circle.
			Mapping.EarthPosition centre = new Mapping.EarthPosition();
			double radius = 0;
			AirspaceClassification classification = AirspaceClassification.Unknown;
			// True while inside a section whose TYPE word was not recognised.
			bool ignore = false;

			using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
			{
				while (reader.Peek() != -1)
				{
					string line = reader.ReadLine();
					// Blank lines and lines starting with '#' are skipped, a '#' later in the line
					// cuts off the rest, and lines without '=' are ignored.
					if ((line.Length == 0) || (line[0] == '#')) continue;
					int index = line.IndexOf('#');
					if (index != -1) line = line.Substring(0, index).Trim();
					index = line.IndexOf('=');
					if (index == -1) continue;
					// The directive is the text before the first '='; e.g. CIRCLE RADIUS=5
					// CENTRE=X gives directive CIRCLE RADIUS and value 5 CENTRE=X.
					string directive = line.Substring(0, index).Trim();
					string value = line.Substring(index + 1).Trim();
					switch (directive)
					{
						case "TYPE":
							CommitPendingAirspace(entities, entityType, classification, active, applicability, ref namePending,
								ref identifierPending, ref subType, ref radioContact, ref phoneContact, ref notes, ref creatorNote,
								ref pendingBottom, ref pendingBottomMax, ref pendingTop, ref pendingTopMax, allSteps,
								ref pendingType, centre, radius, ref ignore);

							AirspaceClassification impliedClassification;
							AirspaceType newType = ParseType(value, out impliedClassification);
							// With an unknown type, the previous type is kept and the flag drops
							// every airspace committed in that section. The next TYPE line sets
							// the flag again.
							ignore = (newType == AirspaceType.Unknown);
							if (!ignore)
							{
								entityType = newType;
								if (impliedClassification != AirspaceClassification.Unknown)
									classification = impliedClassification;
							}
							// A new TYPE clears the subtype even when the type itself is ignored.
							subType = string.Empty;
							break;
						// INCLUDE lines are accepted and have no effect.
						case "INCLUDE":
							break;
						case "CLASS":
							CommitPendingAirspace(entities, entityType, classification, active, applicability, ref namePending,
								ref identifierPending, ref subType, ref radioContact, ref phoneContact, ref notes, ref creatorNote,
								ref pendingBottom, ref pendingBottomMax, ref pendingTop, ref pendingTopMax, allSteps,
								ref pendingType, centre, radius, ref ignore);
							classification = ParseClassification(value);
							break;
						case "TITLE":
							CommitPendingAirspace(entities, entityType, classification, active, applicability, ref namePending,
								ref identifierPending, ref subType, ref radioContact, ref phoneContact, ref notes, ref creatorNote,
								ref pendingBottom, ref pendingBottomMax, ref pendingTop, ref pendingTopMax, allSteps,
								ref pendingType, centre, radius, ref ignore);
							namePending = value;
							break;
						case "ACTIVE":
							CommitPendingAirspace(entities, entityType, classification, active, applicability, ref namePending,
								ref identifierPending, ref subType, ref radioContact, ref phoneContact, ref notes, ref creatorNote,
								ref pendingBottom, ref pendingBottomMax, ref pendingTop, ref pendingTopMax, allSteps,
								ref pendingType, centre, radius, ref ignore);
							active = ParseActive(value);
							break;
						case "APPLICABILITY":
							CommitPendingAirspace(entities, entityType, classification, active, applicability, ref namePending,
								ref identifierPending, ref subType, ref radioContact, ref phoneContact, ref notes, ref creatorNote,
								ref pendingBottom, ref pendingBottomMax, ref pendingTop, ref pendingTopMax, allSteps,
								ref pendingType, centre, radius, ref ignore);
							// The value is parsed as uint and then cut to 16 bits; e.g. 65537
							// becomes 1.
							applicability = (AirspaceApplicability)(ushort)uint.Parse(value, CultureInfo.InvariantCulture);
							break;
						case "BASE":
							try
							{
								pendingBottom = Mapping.VerticalPosition.Parse(value);
							}
							catch
							{
								throw new ArgumentNullException("Airspace \"" + namePending + "\" contains invalid BASE.");
							}
							break;
						case "BASEMAX":
							try
							{
								pendingBottomMax = Mapping.VerticalPosition.Parse(value);
							}
							catch
							{
								throw new ArgumentNullException("Airspace \"" + namePending + "\" contains invalid BASEMAX.");
							}
							break;
						case "TOPS":
							try
							{
								pendingTop = Mapping.VerticalPosition.Parse(value);
							}
							catch
							{
								throw new ArgumentNullException("Airspace \"" + namePending + "\" contains invalid TOPS.");
							}
							break;
						case "TOPSMAX":
							try
							{
								pendingTopMax = Mapping.VerticalPosition.Parse(value);
							}
							catch
							{
								throw new ArgumentNullException("Airspace \"" + namePending + "\" contains invalid TOPSMAX.");
							}
							break;
						case "POINT":
							try
							{
								Mapping.EarthPosition point = Mapping.EarthPosition.Parse(value);
								allSteps.Add(new Mapping.ComplexGeometryStep(point));
							}
							catch
							{
								throw new ArgumentNullException("Airspace \"" + namePending + "\" contains invalid POINT.");
							}
							break;
						case "HOLESTART":
							try
							{
								Mapping.EarthPosition point = Mapping.EarthPosition.Parse(value);
								allSteps.Add(new Mapping.ComplexGeometryHoleStartStep(point));
								// A single HOLESTART makes the whole pending airspace a holed
								// polygon; CreateEntity later splits rings at each hole-start
								// step.
								pendingType = GeometryType.HolyPolygon;
							}
							catch
							{
								throw new ArgumentNullException("Airspace \"" + namePending + "\" contains invalid HOLESTART.");
							}
							break;
						case "CIRCLE RADIUS":
							// The value is 'radius CENTRE=position': the radius is the text before
							// the first space, the centre the text after '='. The centre is also
							// added as a step so the commit does not skip the airspace as empty.
							radius = double.Parse(value.Substring(0, value.IndexOf(' ')), CultureInfo.InvariantCulture);
							centre = Mapping.EarthPosition.Parse(value.Substring(value.IndexOf('=') + 1));

							allSteps.Add(new Mapping.ComplexGeometryStep(centre));
							pendingType = GeometryType.Circle;
							break;
						case "CLOCKWISE RADIUS":
						case "ANTI-CLOCKWISE RADIUS":
							try
							{
								// The value is 'radius CENTRE=centre TO=end'; e.g. '5 CENTRE=A
								// TO=B' gives radius 5, centre A taken up to the space before TO,
								// and end point B. The directive name decides the direction.
								double finalRadius = double.Parse(value.Substring(0, value.IndexOf(' ')), CultureInfo.InvariantCulture);
								value = value.Substring(value.IndexOf('=') + 1);
								Mapping.EarthPosition finalCentre = Mapping.EarthPosition.Parse(value.Substring(0, value.IndexOf("TO") - 1));
								value = value.Substring(value.IndexOf('=') + 1);
								Mapping.EarthPosition finalPoint = Mapping.EarthPosition.Parse(value);

								allSteps.Add(new Mapping.ComplexGeometryArcStep(finalCentre, finalRadius, finalPoint, directive == "CLOCKWISE RADIUS"));
								// Any arc turns the pending geometry into a ComplexGeometry built
								// from all steps, plain points included.
								pendingType = GeometryType.Complex;
							}
							catch
							{
								throw new ArgumentNullException("Airspace \"" + namePending + "\" contains invalid ARC.");
							}
							break;
						// REF, NOTES, RADIO, PHONE and CREATORNOTE do not commit; they attach to
						// the pending airspace, so they belong after its TITLE.
						case "REF":
							 identifierPending = value;
							break;
						case "SUBTYPE":
							CommitPendingAirspace(entities, entityType, classification, active, applicability, ref namePending,
								ref identifierPending, ref subType, ref radioContact, ref phoneContact, ref notes, ref creatorNote,
								ref pendingBottom, ref pendingBottomMax, ref pendingTop, ref pendingTopMax, allSteps,
								ref pendingType, centre, radius, ref ignore);
							// Commits never clear the subtype, so it carries over to every
							// following airspace until the next TYPE or SUBTYPE.
							subType = value;
							break;
						case "NOTES":
							notes = value;
							break;
						case "RADIO":
							radioContact = value;
							break;
						case "PHONE":
							phoneContact = value;
							break;
						case "CREATORNOTE":
							creatorNote = value;
							break;
						default:
							throw new ArgumentNullException("Unexpected airspace directive encountered: " + directive);
					}
				}

				// Commits the last airspace, which no later directive triggered.
				CommitPendingAirspace(entities, entityType, classification, active, applicability, ref namePending,
					ref identifierPending, ref subType, ref radioContact, ref phoneContact, ref notes, ref creatorNote,
					ref pendingBottom, ref pendingBottomMax, ref pendingTop, ref pendingTopMax, allSteps,
					ref pendingType, centre, radius, ref ignore);
			}

			return new Mapping.EntityPackage<AirspaceEntity>(entities);
		}

		/// <summary>
		/// Maps each value to a word ParseActive reads back; Unspecified becomes UNKNOWN, which
		/// ParseActive maps back to Unspecified. Any other value throws NotSupportedException.
		/// </summary>
		static string FormatActive(AirspaceActive active)
		{
			switch (active)
			{
				case AirspaceActive.EveryDay:
					return "EVERYDAY";
				case AirspaceActive.WeekDay:
					return "WEEKDAY";
				case AirspaceActive.ByNotam:
					return "NOTAM";
				case AirspaceActive.ByAup:
					return "AUP";
				case AirspaceActive.Unspecified:
					return "UNKNOWN";
			}
			throw new NotSupportedException();
		}
		
		/// <summary>
		/// Matching ignores case; any unrecognised word, including UNKNOWN, gives Unspecified.
		/// </summary>
		static AirspaceActive ParseActive(string value)
		{
			if (StringComparer.InvariantCultureIgnoreCase.Compare(value, "EVERYDAY") == 0)
				return AirspaceActive.EveryDay;
			else if (StringComparer.InvariantCultureIgnoreCase.Compare(value, "WEEKDAY") == 0)
				return AirspaceActive.WeekDay;
			else if (StringComparer.InvariantCultureIgnoreCase.Compare(value, "NOTAM") == 0)
				return AirspaceActive.ByNotam;
			else if (StringComparer.InvariantCultureIgnoreCase.Compare(value, "AUP") == 0)
				return AirspaceActive.ByAup;
			else
				return AirspaceActive.Unspecified;
		}
		
		/// <summary>
		/// Inverse of ParseClassification; UNKNOWN matches none of A to G, so it reloads as
		/// Unknown. Other values throw.
		/// </summary>
		static string FormatClassification(AirspaceClassification classification)
		{
			switch (classification)
			{
				case AirspaceClassification.A:
					return "A";
				case AirspaceClassification.B:
					return "B";
				case AirspaceClassification.C:
					return "C";
				case AirspaceClassification.D:
					return "D";
				case AirspaceClassification.E:
					return "E";
				case AirspaceClassification.F:
					return "F";
				case AirspaceClassification.G:
					return "G";
				case AirspaceClassification.Unknown:
					return "UNKNOWN";
			}
			throw new NotSupportedException();
		}
		
		static AirspaceClassification ParseClassification(string value)
		{
			// Matching is case-sensitive and covers A to G only. Any other value becomes Unknown.
			switch (value)
			{
					case "A":
						return AirspaceClassification.A;
					case "B":
						return AirspaceClassification.B;
					case "C":
						return AirspaceClassification.C;
					case "D":
						return AirspaceClassification.D;
					case "E":
						return AirspaceClassification.E;
					case "F":
						return AirspaceClassification.F;
					case "G":
						return AirspaceClassification.G;
					default:
						return AirspaceClassification.Unknown;
			}
		}

		/// <summary>
		/// Gives one word per type that ParseType accepts; Unknown and unlisted values throw, so
		/// airspaces of unknown type can't be saved as text.
		/// </summary>
		static string FormatType(AirspaceType type)
		{
			switch (type)
			{
				case AirspaceType.Fir:
					return "FIR";
				case AirspaceType.DangerArea:
					return "DANGER";
				case AirspaceType.ProhibitedArea:
					return "PROHIBITED";
				case AirspaceType.RestrictedArea:
					return "RESTRICTED";
				case AirspaceType.Sporting:
					return "SPORTING";
				case AirspaceType.Airway:
					return "AIRWAY";
				case AirspaceType.CtrCta:
					return "CONTROLLED";
				case AirspaceType.Atz:
					return "ATZ";
				case AirspaceType.Matz:
					return "MATZ";
				case AirspaceType.Parachuting:
					return "PARACHUTE";
				case AirspaceType.Other:
					return "OTHER";
				case AirspaceType.Radio:
					return "RADIO";
				case AirspaceType.Notam:
					return "NOTAM";
				case AirspaceType.TransponderMandatoryZone:
					return "TMZ";
				case AirspaceType.RadioMandatoryZone:
					return "RMZ";
				case AirspaceType.NatureZone:
					return "NATURE";
				case AirspaceType.Unknown:
				default:
					throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Matching is case-sensitive and several aliases share a type. CLASS A to CLASS F map to
		/// controlled airspace and report the class through overrideClassification, which stays
		/// Unknown for every other word.
		/// </summary>
		static AirspaceType ParseType(string value, out AirspaceClassification overrideClassification)
		{
			overrideClassification = AirspaceClassification.Unknown;
			switch (value)
			{
				case "FIR":
					return AirspaceType.Fir;
				case "DANGER":
				case "D":
					return AirspaceType.DangerArea;
				case "PROHIBITED":
				case "P":
					return AirspaceType.ProhibitedArea;
				case "RESTRICTED":
				case "R":
					return AirspaceType.RestrictedArea;
				case "GSEC":
				case "GLIDING":
				case "SPORTING":
					return AirspaceType.Sporting;
				case "AIRWAYS":
				case "AIRWAY":
					return AirspaceType.Airway;
				case "CTA/CTR":
				case "CTR":
				case "CTA":
				case "TMA":
					return AirspaceType.CtrCta;
				case "CONTROLLED":
					return AirspaceType.CtrCta;
				case "ATZ":
					return AirspaceType.Atz;
				case "MATZ":
					return AirspaceType.Matz;
				case "PARACHUTE":
					return AirspaceType.Parachuting;
				case "CLASS A":
					overrideClassification = AirspaceClassification.A;
					return AirspaceType.CtrCta;
				case "CLASS B":
					overrideClassification = AirspaceClassification.B;
					return AirspaceType.CtrCta;
				case "CLASS C":
					overrideClassification = AirspaceClassification.C;
					return AirspaceType.CtrCta;
				case "CLASS D":
					overrideClassification = AirspaceClassification.D;
					return AirspaceType.CtrCta;
				case "CLASS E":
					overrideClassification = AirspaceClassification.E;
					return AirspaceType.CtrCta;
				case "CLASS F":
					overrideClassification = AirspaceClassification.F;
					return AirspaceType.CtrCta;
				case "OTHER":
					return AirspaceType.Other;
				case "RADIO":
					return AirspaceType.Radio;
				case "NOTAM":
					return AirspaceType.Notam;
				case "TMZ":
					return AirspaceType.TransponderMandatoryZone;
				case "RMZ":
					return AirspaceType.RadioMandatoryZone;
				case "NATURE":
					return AirspaceType.NatureZone;
				default:
					return AirspaceType.Unknown;
			}
		}

		/// <summary>
		/// Turns the pending state into an entity unless nothing is pending or the section is
		/// ignored. With no steps it returns before any reset, so fields set earlier, such as a REF
		/// before a TITLE, stay pending. Otherwise the per-airspace fields return to defaults,
		/// while subtype, the section values, centre and radius are left as they are.
		/// </summary>
		static void CommitPendingAirspace(
			List<AirspaceEntity> entities, AirspaceType entityType, AirspaceClassification classification, AirspaceActive active, AirspaceApplicability applicability,
			ref string title, ref string identifier, ref string subtype, ref string radioContact, ref string phoneContact, ref string notes, ref string creatorNote,
			ref Mapping.VerticalPosition bottom, ref Mapping.VerticalPosition bottomMax, ref Mapping.VerticalPosition top, ref Mapping.VerticalPosition topMax,
			List<Mapping.ComplexGeometryStep> steps, ref GeometryType geometryType,
			Mapping.EarthPosition centre, double radius, ref bool ignore)
		{
			if (steps.Count == 0) return;

			if (!ignore)
			{
				AirspaceEntity airspace = CreateEntity(
					entityType, classification, active, applicability, title, identifier, subtype, radioContact, phoneContact, notes,
					bottom, bottomMax, top, topMax,
					steps, geometryType, centre, radius);
				// CreatorNote is not a constructor argument, so it is assigned after creation.
				airspace.CreatorNote = creatorNote;
				entities.Add(airspace);
			}

			steps.Clear();
			geometryType = GeometryType.Polygon;
			title = string.Empty;
			identifier = string.Empty;
			radioContact = string.Empty;
			phoneContact = string.Empty;
			notes = string.Empty;
			creatorNote = string.Empty;
			bottom = Mapping.VerticalPosition.Invalid;
			bottomMax = Mapping.VerticalPosition.Invalid;
			top = Mapping.VerticalPosition.Invalid;
			topMax = Mapping.VerticalPosition.Invalid;
		}

		/// <summary>
		/// Builds the area from the pending steps by geometryType: a circle from centre and radius
		/// (steps unused), a polygon from the step points, a complex geometry from the steps
		/// themselves, or a holed polygon split at hole-start steps.
		/// </summary>
		static AirspaceEntity CreateEntity(AirspaceType type, AirspaceClassification classification, AirspaceActive active, AirspaceApplicability applicability, 
			string title, string identifier, string subtype, string radioContact, string phoneContact, string notes,
			Mapping.VerticalPosition bottom, Mapping.VerticalPosition bottomMax, Mapping.VerticalPosition top, Mapping.VerticalPosition topMax,
			List<Mapping.ComplexGeometryStep> allSteps, GeometryType geometryType, Mapping.EarthPosition centre, double radius)
		{
			Mapping.VerticalGeometry verticalGeometry = new Mapping.VerticalGeometry(bottom, bottomMax, top, topMax);

			Mapping.AreaGeometry airspaceGeometry;
			if (geometryType == GeometryType.Circle)
			{
				airspaceGeometry = new Mapping.CircleGeometry(centre, radius);
			}
			else if (geometryType == GeometryType.Polygon)
			{
				Mapping.EarthPosition[] points = new Garvelix.Mapping.EarthPosition[allSteps.Count];
				for (int c = 0;c < points.Length;c++)
					points[c] = allSteps[c].Point;
				
				airspaceGeometry = new Mapping.PolygonGeometry(points);
			}
			else if (geometryType == GeometryType.Complex)
			{
				Mapping.ComplexGeometryStep[] directSteps = allSteps.ToArray();
				airspaceGeometry = new Garvelix.Mapping.ComplexGeometry(directSteps);
			}
			else if (geometryType == GeometryType.HolyPolygon)
			{
					// SKG's simple Comma Spearated Values based format doesn't support arcs for holy polygons, so let's first make sure 
					// we aren't processing one
				Mapping.EarthPosition[] allPoints = new Mapping.EarthPosition[allSteps.Count];
				// For example, steps P0 P1 P2 then hole-start H3 and P4 give points P0 to P4 and
				// starts {0, 3}; a hole-start step at index 0 adds no extra entry.
				List<int> startIndices = new List<int>(new int[1]); // Include the index 0, even though there is no holy part in the first part
				for (int c = 0;c < allSteps.Count;c++)
				{
					if (allSteps[c] is Mapping.ComplexGeometryArcStep)
						throw new NotSupportedException();
					allPoints[c] = allSteps[c].Point;
					if ((c != 0) && (allSteps[c] is Mapping.ComplexGeometryHoleStartStep))
						startIndices.Add(c);
				}

				airspaceGeometry = new Mapping.HolyPolygonGeometry(allPoints, startIndices.ToArray());
			}
			else
				throw new NotSupportedException();

			AirspaceEntity entity = new AirspaceEntity(type, classification, active, applicability, title, identifier, subtype, radioContact, phoneContact, notes, airspaceGeometry, verticalGeometry);
			return entity;
		}
	}
}
