using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using Garvelix.Mapping;
using Garvelix.Aviation.Managers;
using Garvelix.Aviation.Loaders;

namespace Garvelix.Aviation
{
	/// <summary>Represents a whole NOTAM, including data about its type, effective dates, vertical and lateral scopes, and the free-form notes in parts A-G.</summary>
	/// <remarks>A NOTAM may carry with it an override representation (a piece of well-known
	/// airspace that defines its dimensions in three-dimensional space). This will only exist
	/// if the NOTAM was NOT briefed, but was instead hand-made (via the Polygon Editor) or
	/// imported from EAD/EAD Europe.</remarks>
	public class Notam
	{
		internal NotamManager manager;

		DiskFirBriefing parentBriefing;
		int briefingOffset;

		NotamIdentifier identifier;
		IcaoEntity fir;

		NotamDelayLoadedParts stringParts;

		uint data;
		uint flightLevels;

		EarthPosition position;

		DateTime effectiveDate;
		DateTime untilDate;

		string code23, code45, itemA, itemF, itemG;

		NotamRepresentation overrideRepresentation;
		NotamTimesheetBase timesheet;

		private static readonly NotamTimesheetBase DecodeFailureTimesheet =
			new TimesOfDayTimesheet(SimpleDateTimePeriod.Empty, new System.Collections.BitArray(32), TimeSpan.Zero, TimeSpan.Zero);

		/// <summary>Creates a new Notam instance.</summary>
		public Notam(
			NotamIdentifier identifier,
			IcaoEntity fir,
			string code23,
			string code45,
			NotamTraffic traffic,
			NotamPurpose purpose,
			NotamScope scope,
			ushort lowerFlightLevel,
			ushort upperFlightLevel,
			EarthPosition position,
			ushort radius,
			string itemA,
			DateTime effectiveDate,
			DateTime untilDate,
			bool untilEstimated,
			string itemD,
			string itemE,
			string itemF,
			string itemG)
		{
			this.identifier = identifier;
			this.fir = fir;
			this.code23 = code23;
			this.code45 = code45;
			this.Traffic = traffic;
			this.Purpose = purpose;
			this.Scope2 = scope;
			this.LowerFlightLevel = lowerFlightLevel;
			this.UpperFlightLevel = upperFlightLevel;
			this.position = position;
			this.Radius = radius;
			this.itemA = itemA;
			this.effectiveDate = effectiveDate;
			this.untilDate = untilDate;
			this.UntilEstimated = untilEstimated;
            this.stringParts = new NotamDelayLoadedParts {
                ItemD = itemD,
                ItemE = itemE,
            };
            this.itemF = itemF;
            this.itemG = itemG;
        }

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        internal Notam(
			NotamIdentifier identifier,
			IcaoEntity fir,
			string code23,
			string code45,
			NotamTraffic traffic,
			NotamPurpose purpose,
			NotamScope scope,
			ushort lowerFlightLevel,
			ushort upperFlightLevel,
			EarthPosition position,
			ushort radius,
			string itemA,
			DateTime effectiveDate,
			DateTime untilDate,
			bool untilEstimated,
			string itemF,
			string itemG,
			DiskFirBriefing parentBriefing,
			int briefingOffset,
			NotamTimesheetBase timesheet
	)
		{
			this.identifier = identifier;
			this.fir = fir;
			this.code23 = code23;
			this.code45 = code45;
			this.Traffic = traffic;
			this.Purpose = purpose;
			this.Scope2 = scope;
			this.LowerFlightLevel = lowerFlightLevel;
			this.UpperFlightLevel = upperFlightLevel;
			this.position = position;
			this.Radius = radius;
			this.itemA = itemA;
			this.effectiveDate = effectiveDate;
			this.untilDate = untilDate;
			this.UntilEstimated = untilEstimated;
			this.itemF = itemF;
			this.itemG = itemG;
			this.parentBriefing = parentBriefing;
			this.briefingOffset = briefingOffset;
			this.timesheet = timesheet;
		}

		#region Simple data getters and setters backed by a bitfield for compactness
		// Bit layout:
		// 0xF0000000 purpose
		// 0x0F000000 scope
		// 0x00E00000 traffic
		// 0x00100000 untilEstimated
		// 0x000FFF00 radius
		// 0x000000FF (unused)

		/// <summary>NOTAM's purpose.</summary>
		public NotamPurpose Purpose {
			// Purpose sits in the top four bits; for example, a purpose value 3 is stored as
			// 0x30000000.
			get { return (NotamPurpose)((this.data & 0xF0000000) >> 0x1C); }
			// The value is cast to byte before shifting, so only values 0-15 fit the four-bit
			// field.
			private set { this.data = (this.data & ~0xF0000000u) | (((uint)(byte)value) << 0x1C); }
		}
		/// <summary>NOTAM's scope.</summary>
		public NotamScope Scope2 {
			get { return (NotamScope)((this.data & 0x0F000000) >> 0x18); }
			private set { this.data = (this.data & ~0x0F000000u) | (((uint)(byte)value) << 0x18); }
		}
		/// <summary>NOTAM's traffic.</summary>
		public NotamTraffic Traffic {
			get { return (NotamTraffic)((this.data & 0x00E00000) >> 0x15); }
			// Traffic has three bits, so values above 7 spill into the untilEstimated bit.
			private set { this.data = (this.data & ~0x00E00000u) | (((uint)(byte)value) << 0x15); }
		}
		/// <summary>True if the "until" time is an estimate.</summary>
		public bool UntilEstimated {
			get { return (this.data & 0x00100000) == 0x00100000; }
			private set { this.data = (this.data & ~0x00100000u) | (uint)(((value ? 1 : 0) << 0x14)); }
		}
		/// <summary>The NOTAM's radius.</summary>
		public ushort Radius {
			// Radius has twelve bits, range 0-4095; for example 999 is stored as 0x0003E700.
			get { return (ushort)((this.data & 0x000FFF00) >> 0x8); }
			// A radius above 4095 spills into the untilEstimated and traffic bits.
			private set { this.data = (this.data & ~0x000FFF00u) | (((uint)value) << 0x8); }
		}
		/// <summary>Lower flight level limit of the NOTAM expressed in 100's feet.</summary>
		public ushort LowerFlightLevel {
			// Lower level uses bits 12-23 and upper level bits 0-11; each holds 0-4095.
			get { return (ushort)((this.flightLevels & 0x00FFF000) >> 0x0C); }
			private set { this.flightLevels = (this.flightLevels & ~0x00FFF000u) | (((uint)value) << 0x0C); }
		}
		/// <summary>Upper flight level limit of the NOTAM expressed in 100's feet.</summary>
		public ushort UpperFlightLevel {
			get { return (ushort)(this.flightLevels & 0x00000FFF); }
			// A value above 4095 overwrites bits of the lower flight level.
			private set { this.flightLevels = (this.flightLevels & ~0x00000FFFu) | value; }
		}

		/// <summary>Gets the briefing ("disk") that this NOTAM originated from. This may be null.</summary>
		public DiskFirBriefing ParentBriefing { get { return this.parentBriefing; } }
		#endregion

		#region Delay loading

		void EnsureStringParts()
		{
			if (stringParts != null)
				return;

			// A NOTAM built without items D and E and without a parent briefing has no way to load
			// them.
			if (parentBriefing == null)
				throw new NotSupportedException();

			stringParts = parentBriefing.CreateStringParts(briefingOffset);
		}

		#endregion

		/// <summary>Returns a clipping region that corresponds to the NOTAM's radial area.</summary>
		public SphereRegion ClippingRegion {
			get {
				return new SphereRegion(Position, Radius);
			}
		}

		#region Identity and updating

		/// <summary>Checks whether two NOTAMS refer to the same NOTAM.</summary>
		public static bool AreSameNotam(Notam n1, Notam n2)
		{
			// Identity is the identifier plus the effective date, so a reissue with a new start
			// date counts as a different NOTAM.
			return n1.identifier == n2.identifier
				&& n1.effectiveDate == n2.effectiveDate;
		}
		#endregion

		#region Notam representation
		/// <summary>Gets a representation of the NOTAM in three-dimensional space. It may
		/// well be null.</summary>
		/// <remarks>This is generally only available if the NOTAM has been imported from
		/// HiQoC.</remarks>
		public NotamRepresentation OverrideRepresentation {
			get { return this.overrideRepresentation; }
			set { this.overrideRepresentation = value; }
		}
		#endregion

		/// <summary>Tells whether the NOTAM explicitly applies to the given entity.</summary>
		public bool AppliesTo(IcaoEntity entity)
		{
			foreach (IcaoEntity e in this.ItemA)
				if (entity == e)
					return true;

			return false;
		}

		/// <summary>Split an identifier into its constituent parts.</summary>
		public static void ParseIdentifier(string identifier, out string nof, out string series, out int number, out int year)
		{
			// Expects a layout like "ABCD-A1234/21": four-character NOF, one series character at
			// index 5, four digits, a separator, then a two-digit year.
			nof = identifier.Substring(0, 4);
			series = identifier.Substring(5, 1);
			number = int.Parse(identifier.Substring(6, 4), CultureInfo.InvariantCulture);
			year = int.Parse(identifier.Substring(11, 2), CultureInfo.InvariantCulture);
		}
		/// <summary>Joins an identifier out of its constituent parts.</summary>
		public static string CreateIdentifier(string nof, string series, int number, int year)
		{
			if (nof == null || nof.Length != 4 || series == null || series.Length != 1)
				throw new ArgumentException();

			return nof + "-" + series + number.ToString("0000", CultureInfo.InvariantCulture)
				+ "/" + year.ToString("00", CultureInfo.InvariantCulture);
		}

		#region Load and save
		/// <summary>Reads a representation of this instance from a binary reader.</summary>
		public static Notam Deserialize(BinaryReader reader, int version, DiskFirBriefing parentBriefing)
		{
			NotamIdentifier nid = NotamIdentifier.Empty;
			if (version >= 3)
				nid = NotamIdentifier.Deserialize(reader);

			IcaoEntity fir = IcaoEntity.GetIcaoEntity(reader.ReadString());

			string code23 = reader.ReadString();
			string code45 = reader.ReadString();
			NotamTraffic traffic = (NotamTraffic)(reader.ReadByte());
			NotamPurpose purpose = (NotamPurpose)(reader.ReadByte());
			NotamScope scope = (NotamScope)(reader.ReadByte());
			ushort lowerFlightLevel = (ushort)reader.ReadInt32();
			ushort upperFlightLevel = (ushort)reader.ReadInt32();
			float lon = reader.ReadSingle();
			float lat = reader.ReadSingle();
			EarthPosition position = new EarthPosition(lat, lon);
			ushort radius = (ushort)Math.Round(reader.ReadDouble());

			string itemA = reader.ReadString();

			DateTime effectiveDate = DateTime.SpecifyKind(DateTime.FromFileTimeUtc(reader.ReadInt64()), DateTimeKind.Utc);
			DateTime untilDate = DateTime.SpecifyKind(DateTime.FromFileTimeUtc(reader.ReadInt64()), DateTimeKind.Utc);

			bool untilEstimated = false;
			// A whole millisecond of 1 marks an estimated until date; Serialize adds that
			// millisecond, so it is stripped here to restore the real time. This only round-trips
			// because file times are written at whole-second precision upstream of the flag.
			if (untilDate.Millisecond == 1)
			{
				untilEstimated = true;
				untilDate = untilDate.AddMilliseconds(-1);
			}

			// read what had the potential of being item D
			int dataPos = (int)reader.BaseStream.Position;
			string itemD = reader.ReadString();

			string itemE = reader.ReadString();
			string itemF = reader.ReadString();
			string itemG = reader.ReadString();

			Notam notam;

			// Without a parent briefing there is nothing to reload from, so items D and E are kept
			// in the instance and the timesheet is decoded lazily by Timesheet.
			if (parentBriefing == null)
				notam = new Notam(
					nid,
					fir,
					code23,
					code45,
					traffic,
					purpose,
					scope,
					lowerFlightLevel,
					upperFlightLevel,
					position,
					radius,
					itemA,
					effectiveDate,
					untilDate,
					untilEstimated,
					itemD,
					itemE,
					itemF,
					itemG);
			else
			{
				// Parse timesheet
				NotamTimesheetBase timesheet = DecodeFailureTimesheet;
				// An empty item D leaves the failure sentinel in place, which Timesheet reports as
				// null, so no decode is attempted again later.
				if (itemD.Length != 0)
				{
					try
					{
						timesheet = NotamTimesheetBase.DecodeItemD(itemD, effectiveDate, untilDate);
						if (timesheet == null)
							timesheet = DecodeFailureTimesheet;
					}
					catch
					{
						// Decode errors surface under a debugger for diagnosis; otherwise the
						// sentinel is stored so a bad schedule never stops the briefing from
						// loading.
						if (Debugger.IsAttached)
							throw;
						else
							timesheet = DecodeFailureTimesheet;
					}
				}

				// create instance
				notam = new Notam(
					nid,
					fir,
					code23,
					code45,
					traffic,
					purpose,
					scope,
					lowerFlightLevel,
					upperFlightLevel,
					position,
					radius,
					itemA,
					effectiveDate,
					untilDate,
					untilEstimated,
					itemF,
					itemG,
					parentBriefing,
					dataPos,
					timesheet
				);
			}

			// backwards-compatible part of format starts here
			if (version >= 2)
			{
				// Representation
				byte representationType = reader.ReadByte();
				if (representationType != 0)
				{
					// The length covers only the representation payload after the type byte; it is
					// needed to skip types this reader does not know.
					int length = reader.ReadInt32();

					if (representationType == 1)
					{
						// explicit airspace representation
						EntityPackage<AirspaceEntity> package = AirspaceLoader.LoadBinaryData(reader.BaseStream);
						var airspace = new List<AirspaceEntity>(package.Entities);

						// Upgrade airspace if necessary
						for (int i = 0; i < airspace.Count; i++)
						{
							// Stored airspace is rebuilt so each entity is bound to this NOTAM;
							// NOTAM-typed airspace gets default NOTAM airspace with the stored
							// geometry, any other type keeps its own attributes.
							if (airspace[i].Type == AirspaceType.Notam)
								airspace[i] = NotamDefaultAirspace.CreateWithExplicitGeometry(notam, airspace[i].Geometry, airspace[i].VerticalGeometry, airspace[i].Notes);
							else
								airspace[i] = new NotamExplicitAirspace(notam, airspace[i].Type, airspace[i].Classification,
									airspace[i].Active, airspace[i].Applicability, airspace[i].Name, airspace[i].Identifier,
									airspace[i].SubType,
									airspace[i].RadioContact, airspace[i].PhoneContact,
									airspace[i].Notes, airspace[i].Geometry, airspace[i].VerticalGeometry);
						}

						notam.OverrideRepresentation = new NotamAirspaceRepresentation(notam, airspace);
					}
					else if (representationType == 2)
					{
						// reference to existing airspace
						int hintsPartLength = reader.ReadByte();
						string[] acceptableIdentifiers = new string[hintsPartLength];
						for (int hintIndex = 0; hintIndex < hintsPartLength; hintIndex++)
							acceptableIdentifiers[hintIndex] = reader.ReadString();

						// A zero count leaves no override representation even though the hints
						// part was read.
						if (hintsPartLength >= 1)
						{
							string ident;
							// The legacy format stores only identifiers, so the type hint is
							// derived from the NOTAM itself; a null ident becomes empty.
							var type = NotamReferenceToExistingAirspace.GetAirspaceTypeFromNotam(notam, out ident);
							if (ident == null)
								ident = string.Empty;
							NotamAirspaceTypeSearchHint typeHint = new NotamAirspaceTypeSearchHint(type, ident);
							NotamAirspaceSearchHint hint = new NotamAirspaceSearchHint(typeHint, acceptableIdentifiers, null);

							notam.OverrideRepresentation = new NotamHintedReferenceToExistingAirspace(notam, new NotamAirspaceSearchHint[] { hint });
						}
					}
					else if (representationType == 3)
					{
						// reference to runways
						int hintsPartLength = reader.ReadByte();
						string[] runwayIdentifiers = new string[hintsPartLength];
						for (int hintIndex = 0; hintIndex < hintsPartLength; hintIndex++)
							runwayIdentifiers[hintIndex] = reader.ReadString();

						if (hintsPartLength >= 1)
							notam.OverrideRepresentation = new NotamRunwayReferenceRepresentation(notam, runwayIdentifiers);
					}
					else if (representationType == 4)
					{
						// reference to existing airspace based on new extended hinting
						int hintsPartLength = reader.ReadByte();
						NotamAirspaceSearchHint[] hints = new NotamAirspaceSearchHint[hintsPartLength];
						for (int hintIndex = 0; hintIndex < hints.Length; hintIndex++)
							hints[hintIndex] = NotamAirspaceSearchHint.Deserialize(reader);

						if (hints.Length >= 1)
							notam.OverrideRepresentation = new NotamHintedReferenceToExistingAirspace(notam, hints);
					}
					else
					{
						// seek over unknown stuff
						reader.BaseStream.Seek(length, SeekOrigin.Current);
					}
				}
			}

			return notam;
		}

		/// <summary>Writes a representation of this instance to a binary writer.</summary>
		public void Serialize(BinaryWriter writer, int version)
		{
			if (version >= 3)
			{
				// Version 3 and later store the identifier, and an empty one could not be told
				// apart on reading.
				if (this.Identifier.IsEmpty)
					throw new InvalidOperationException();
				this.Identifier.Serialize(writer);
			}

			writer.Write(Fir.Identifier);

			writer.Write(Code1);
			writer.Write(Code2);
			writer.Write((byte)Traffic);
			writer.Write((byte)Purpose);
			writer.Write((byte)Scope2);
			writer.Write((int)LowerFlightLevel);
			writer.Write((int)UpperFlightLevel);
			// Latitude is written before longitude, but Deserialize reads the first float as lon
			// and the second as lat.
			writer.Write((float)Position.LatitudeInDegrees);
			writer.Write((float)Position.LongitudeInDegrees);
			// Radius is written as a double for format compatibility; Deserialize rounds it back
			// to a ushort.
			writer.Write((double)Radius);

			writer.Write(itemA);

			writer.Write(EffectiveDate.ToFileTimeUtc());

			DateTime until = UntilDate;
			if (UntilEstimated)
				until = until.AddMilliseconds(1);
			writer.Write(until.ToFileTimeUtc());

			writer.Write(ItemD);
			writer.Write(ItemE);
			writer.Write(ItemF);
			writer.Write(ItemG);

			if (version >= 2)
			{
				// write explicit airspace as additional information, if available
				if (OverrideRepresentation != null)
				{
					var airspaceRep = OverrideRepresentation as NotamAirspaceRepresentation;
					var hintedRep = OverrideRepresentation as NotamHintedReferenceToExistingAirspace;
					var rwyRep = OverrideRepresentation as NotamRunwayReferenceRepresentation;
					if (airspaceRep != null)
					{
						writer.Write((byte)1);

						using (MemoryStream ms = new MemoryStream())
						{
							AirspaceLoader.WriteBinaryAirspace(airspaceRep.Airspace, ms);

							// Each representation is prefixed with its byte length so older
							// readers can seek over it.
							writer.Write((int)ms.Length);
							writer.Write(ms.ToArray());
						}
					}
					else if (hintedRep != null && hintedRep.IsLegacy)
					{
						// legacy
						writer.Write((byte)2);

						using (MemoryStream ms = new MemoryStream())
						{
							BinaryWriter bw = new BinaryWriter(ms);
							// Counts are written as a single byte, so more than 255 entries would
							// be truncated in the count.
							bw.Write((byte)hintedRep.SearchHints[0].AcceptableIdentifiers.Length);
							foreach (string ident in hintedRep.SearchHints[0].AcceptableIdentifiers)
								bw.Write(ident);
							bw.Flush();

							writer.Write((int)ms.Length);
							writer.Write(ms.ToArray());
						}
					}
					else if (hintedRep != null)
					{
						writer.Write((byte)4);

						using (MemoryStream ms = new MemoryStream())
						{
							BinaryWriter bw = new BinaryWriter(ms);
							bw.Write((byte)hintedRep.SearchHints.Length);
							foreach (NotamAirspaceSearchHint hint in hintedRep.SearchHints)
								hint.Serialize(bw);
							bw.Flush();

							writer.Write((int)ms.Length);
							writer.Write(ms.ToArray());
						}
					}
					else if (rwyRep != null)
					{
						writer.Write((byte)3);

						using (MemoryStream ms = new MemoryStream())
						{
							BinaryWriter bw = new BinaryWriter(ms);
							bw.Write((byte)rwyRep.RunwayIdentifiers.Length);
							foreach (string ident in rwyRep.RunwayIdentifiers)
								bw.Write(ident);
							bw.Flush();

							writer.Write((int)ms.Length);
							writer.Write(ms.ToArray());
						}
					}
					else
						writer.Write((byte)0);
				}
				else
					writer.Write((byte)0);
			}
		}
		#endregion

		#region Vertical and lateral geometry helpers

		/// <summary>Creates lateral geometry (e.g. for an airspace represented by a NOTAM).</summary>
		public static AreaGeometry CreateNotamLateralGeometry(EarthPosition center, double radius)
		{
			return new CircleGeometry(center, radius);
		}

		/// <summary>Creates vertical geometry (e.g. for an airspace represented by a NOTAM).</summary>
		public static VerticalGeometry CreateNotamVerticalGeometry(int lowerLevel, int upperLevel,
			string itemF, string itemG)
		{
			VerticalPosition lower = VerticalPosition.FlightLevel(lowerLevel);
			VerticalPosition upper = VerticalPosition.FlightLevel(upperLevel);

			// Items F and G, when present, override the numeric flight levels from the Q line.
			if (itemF.Length != 0)
				lower = ParseNotamUpperLowerLimit(lower, itemF);

			if (itemG.Length != 0)
				upper = ParseNotamUpperLowerLimit(upper, itemG);

			try
			{
				return new VerticalGeometry(lower, upper);
			}
			catch
			{
				// If the parsed limits are rejected, for example lower above upper, the plain
				// flight levels are used instead.
				return new VerticalGeometry(VerticalPosition.FlightLevel(lowerLevel), VerticalPosition.FlightLevel(upperLevel));
			}
		}

		static VerticalPosition ParseNotamUpperLowerLimit(VerticalPosition @default, string limit)
		{
			if (StringComparer.InvariantCultureIgnoreCase.Compare(limit, "SFC") == 0 || StringComparer.InvariantCultureIgnoreCase.Compare(limit, "GND") == 0)
				return VerticalPosition.Surface;

			if (StringComparer.InvariantCultureIgnoreCase.Compare(limit, "UNL") == 0)
				return VerticalPosition.Unlimited;

			if (limit.StartsWith("FL", StringComparison.InvariantCultureIgnoreCase))
			{
				int level;
				if (TryParseInt(limit.Substring(2).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out level))
					return VerticalPosition.FlightLevel(level);
			}

			if (limit.EndsWith("FT AMSL", StringComparison.InvariantCultureIgnoreCase))
			{
				int alt;
				// Strips the seven-character "FT AMSL" suffix before parsing the number.
				if (TryParseInt(limit.Substring(0, limit.Length - 7).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out alt))
					return VerticalPosition.Altitude(alt);
			}

			if (limit.EndsWith("FT AGL", StringComparison.InvariantCultureIgnoreCase))
			{
				int alt;
				if (TryParseInt(limit.Substring(0, limit.Length - 6).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out alt))
					return VerticalPosition.Height(alt);
			}

			if (limit.EndsWith("M AMSL", StringComparison.InvariantCultureIgnoreCase))
			{
				int alt;
				// Converts metres to feet; for example 100 M AMSL becomes 328 ft.
				if (TryParseInt(limit.Substring(0, limit.Length - 6).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out alt))
					return VerticalPosition.Altitude((int)Math.Round(alt * 3.2808399));
			}

			if (limit.EndsWith("M AGL", StringComparison.InvariantCultureIgnoreCase))
			{
				int alt;
				if (TryParseInt(limit.Substring(0, limit.Length - 5).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out alt))
					return VerticalPosition.Height((int)Math.Round(alt * 3.2808399));
			}

			// Unrecognised text keeps the flight level from the Q line.
			return @default;
		}
		static bool TryParseInt(string text, NumberStyles numberStyles, IFormatProvider cultureinfo, out int result)
		{
			return int.TryParse(text, numberStyles, cultureinfo, out result);
		}
		#endregion

		#region Time parsing, delaying and formatting
		/// <summary>Decodes free-form "item D" contents into a relatively neat format.</summary>
		public static string DecodeItemD(string itemD)
		{
			return itemD;
		}

		/// <summary>Gets a user readable formatting of the "effective until" dates.</summary>
		public string GetFriendlyEffective()
		{
			return GetFriendlyEffective(" ");
		}
		/// <summary>Gets a user readable formatting of the "effective until" dates.</summary>
		public string GetFriendlyEffective(string delimiter)
		{
			string result = FormattingOptions.Default.FormatDateTime(EffectiveDate);
			string untilText;
			// MaxValue marks a permanent NOTAM; an until date on the same day shows only the time.
			if (UntilDate == DateTime.MaxValue)
				untilText = "Permanent";
			else if (UntilDate.Date == EffectiveDate.Date)
				untilText = FormattingOptions.Default.FormatTime(UntilDate);
			else
				untilText = FormattingOptions.Default.FormatDateTime(UntilDate);
			if (UntilEstimated)
				untilText += " (EST)";

			result += " - " + untilText;

			if (ItemD.Length != 0)
				result += delimiter + '(' + DecodeItemD(ItemD) + ')';

			return result;
		}

		#endregion

		/// <summary>Gets the first subject code.</summary>
		public string Code1 { get { return this.code23; } }
		/// <summary>Gets the second subject code.</summary>
		public string Code2 { get { return this.code45; } }
		/// <summary>Gets the effective start date.</summary>
		public DateTime EffectiveDate { get { return effectiveDate; } }
		/// <summary>Gets the effective end date.</summary>
		public DateTime UntilDate { get { return untilDate; } }

		/// <summary>True if the NOTAM has an "until" date. An alternative way of testing
		/// is using the expression <c>this.UntilDate != DateTime.MaxValue</c>.</summary>
		public bool HasUntilDate { get { return UntilDate != DateTime.MinValue && UntilDate != DateTime.MaxValue; } }
		/// <summary>Tells whether the NOTAM has passed the <see cref="UntilDate"/> moment.</summary>
		/// <remarks>Always false if there is no end date. Also always false for notams that don't claim to have en end date
		/// and where the end date is estimated.</remarks>
		public bool HasExpired
		{
			get
			{
				// Five minutes of grace is allowed after the until date before a NOTAM counts as
				// expired.
				return this.HasUntilDate && UntilDate != DateTime.MaxValue && !UntilEstimated && UntilDate.AddMinutes(5) < DateTime.UtcNow;
			}
		}

		/// <summary>Gets item A as a raw string representing one or more ICAO locations.</summary>
		public string RawItemA { get { return itemA; } }

		/// <summary>Gets item A as a single <see cref="IcaoEntity"/> instance, or null if Item A actually contains multiple destinations.</summary>
		public IcaoEntity SingleItemA { get { return itemA.Length == 4 ? IcaoEntity.GetIcaoEntity(itemA) : null; } }

		/// <summary>Iterates over all distinct ICAO locations mentioned in Item A.</summary>
		public IEnumerable<IcaoEntity> ItemA {
			get {
				// Item A is read as concatenated four-letter codes; a length that is not a
				// multiple of four makes Substring throw on the last block.
				for (int i = 0; i < itemA.Length; i += 4)
					yield return IcaoEntity.GetIcaoEntity(itemA.Substring(i, 4));
			}
		}

		/// <summary>Gets the NOTAM's parsed timesheet (i.e. parsed "schedule"). Might be null if the
		/// NOTAM does not define a timesheet.</summary>
		public NotamTimesheetBase Timesheet {
			get {
				if (timesheet == null)
				{
					if (string.IsNullOrEmpty(ItemD))
						return null;

					try
					{
						timesheet = NotamTimesheetBase.DecodeItemD(ItemD, EffectiveDate, UntilDate);
						if (timesheet == null)
							timesheet = DecodeFailureTimesheet;
					}
					catch
					{
						if (Debugger.IsAttached)
							throw;
						else
							timesheet = DecodeFailureTimesheet;
					}
				}

				// The shared sentinel caches a failed decode so it is not retried, and is reported
				// as null.
				return timesheet == DecodeFailureTimesheet ? null : timesheet;
			}
		}
		/// <summary>
		/// Tests whether this NOTAM intersects in time with a specified time span.
		/// </summary>
		/// <remarks>This method is not more accurate than its documentation. While it can
		/// tell up to a minute exactly whether or not the NOTAM is in effect, it can't tell
		/// anything about the positions that it occupies.</remarks>
		public bool EffectiveDatesIntersectWith(SimpleDateTimePeriod period)
		{
			if (EffectiveDate >= period.Finish)
				return false;

			// An estimated end may run on, so an estimated NOTAM is never excluded for ending
			// before the period.
			if (UntilDate < period.Start && !UntilEstimated)
				return false;

			// A timesheet narrows the check to the scheduled active windows.
			if (Timesheet != null)
				return Timesheet.IntersectsWith(period, Position);

			return true;
		}

		/// <summary>
		/// Gets the raw "effective when" item of the NOTAM.
		/// </summary>
		public string ItemD {
			get {
				EnsureStringParts();
				return stringParts.ItemD;
			}
		}

		/// <summary>
		/// Gets the frist of two free-text comment areas for the NOTAM.
		/// </summary>
		public string ItemE {
			get {
				EnsureStringParts();
				return stringParts.ItemE;
			}
		}

		/// <summary>
		/// Gets the raw text or a lower vertical limit of a spherical airspace block. May be defined only if <see cref="NotamDefaultAirspace.LowerLimit"/> is <see cref="AirspaceL.Unspecified"/>.
		/// </summary>
		public string ItemF {
			get {
				return itemF;
			}
		}

		/// <summary>
		/// Gets the raw text or a higher vertical limit of a spherical airspace block. May be defined only if <see cref="NotamDefaultAirspace.UpperLimit"/> is <see cref="AirspaceL.Unspecified"/>.
		/// </summary>
		public string ItemG {
			get {
				return itemG;
			}
		}

		/// <summary>Gets the vertical limits of the NOTAM: its Q-line flight levels, overridden by items F and G where given.</summary>
		public VerticalGeometry VerticalGeometry {
			get {
				return CreateNotamVerticalGeometry(LowerFlightLevel, UpperFlightLevel, ItemF, ItemG);
			}
		}

		/// <summary>Tells whether the NOTAM's subject code indicates that this NOTAM does not relate to airspace, but rather an aerodrome.</summary>
		public bool IsAerodrome { get { return Scope2 == NotamScope.Aerodrome || Scope2 == NotamScope.AerodromeEnroute || Scope2 == NotamScope.AerodromeWarning; } }

		/// <summary>
		/// Gets the position of the notam on the surface of the earth. <c>Position</c> is exactly as it was specified in the NOTAM.
		/// </summary>
		public EarthPosition Position { get { return position; } }

		/// <summary>Gets the source of this NOTAM at FIR level. If the NOTAM was imported from
		/// HiQoC, this normally is one of the "Y" blocks, because NOTAMs from HiQoC have no FIR prefix.</summary>
		public IcaoEntity Fir { get { return fir; } }

		/// <summary>Gets a unique identifier of this NOTAM at australasian NOF level.</summary>
		public NotamIdentifier Identifier { get { return identifier; } }

		/// <summary>Tells whether this NOTAM is of the kind that can be disimissed in the system. For instance,
		/// R permanent NOTAMs cannot be dismissed.</summary>
		public static bool CanBeDismissed(Notam notam)
		{
			if (notam.OverrideRepresentation is NotamAirspaceRepresentation)
			{
				return false;
			}
			else if (notam.Code1.StartsWith("R"))
			{
				// An RO/XX NOTAM with radius 999 is the one R-code case that can be dismissed.
				if (notam.Code1 == "RO" && notam.Code2 == "XX" && notam.Radius == 999)
					return true;
				return false;
			}
			else if (notam.Code1.StartsWith("W"))
			{
				return false;
			}
			else if (notam.Code1.StartsWith("A"))
			{
				if (notam.Code2 == "XX")
					return true;

				switch (notam.Code1)
				{
					case "AF":   // Limited intensity light out
					case "AR":   // Bright light out / general
					case "AU":   // Displaced threshold
						return true;
					default:
						return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Gets a list of FIRs/UIRs of which this NOTAM is "known". Includes the value of <see cref="Fir"/>.
		/// </summary>
		public IEnumerable<IcaoEntity> ApplicableFirs {
			get {
				// A FIR identifier with "XX" in the third and fourth characters marks a multi-FIR
				// block, whose FIRs are then taken from item A.
				if (Fir.Identifier[2] == 'X' && Fir.Identifier[3] == 'X')
				{
					// It's a 'Y' block
					foreach (IcaoEntity entity in this.ItemA)
						yield return entity;
				}
				else
				{
					yield return Fir;
				}
			}
		}
		/// <summary>
		/// Checks whether this NOTAM is relevant to a given FIR/UIR.
		/// </summary>
		public bool AppliesToFir(IcaoEntity fir)
		{
			foreach (IcaoEntity f in ApplicableFirs)
				if (fir == f)
					return true;

			return false;
		}

		/// <summary>Applies the standard newline and layout rules from the document found at
		/// http://www.airservicesaustralia.com/fns/fnsHowDoINetwork.htm to a given string.</summary>
		public static string FixNewlines(string itemE)
		{
			// replace to have "\n" linebreaks only
			itemE = itemE.Replace("\r\n", "\n");

			// get rid of trailing spaces
			string[] lines = itemE.Split('\n');
			for (int i = 0; i < lines.Length; i++)
				lines[i] = lines[i].TrimEnd();

			// assemble the lines together one by one
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < lines.Length; i++)
			{
				sb.Append(lines[i]);
				// A line shorter than 55 characters ends a paragraph; longer lines are joined to
				// the next with a space, and the first line is always followed by a space.
				if (lines[i].Length < 55 && i > 0)
					sb.Append('\n');
				else
					sb.Append(' ');
			}
			return sb.ToString();
		}
	}
}
