/*
 * Holds one NOTAM's decoded fields (FIR, Q-line codes, traffic, purpose and scope, flight-level
 * band, centre and radius, item A locations, validity window and free-text items D to G) and
 * converts them to and from a versioned binary form, a Q-line string and display text. Deserialize
 * reads fields in the same order Serialize writes them, then builds the Notam before it reads an
 * optional tagged override block, because the airspaces and references in that block are bound to
 * the new instance. Equality, hashing, FIR membership and dismissal rules all work on the stored
 * fields directly. Static helpers turn item F/G limits into vertical geometry and turn
 * single-letter codes into enums and back.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Collections.Generic;

using Garvelix.Mapping;
using Garvelix.Aviation.Managers;
using Garvelix.Aviation.Loaders;

namespace Garvelix.Aviation
{

	/// <summary>
	/// Represents a Notam.
	/// </summary>
	public class Notam
	{
		// ======================================================================
		#region //-------------------------------------- Constructre     ----------
		// ======================================================================

		internal NotamManager manager;

		int lowerFlightLevel;
		int upperFlightLevel;
		IcaoEntity fir;
		NotamTraffic2 traffic2;
		NotamScope2 scope2;
		NotamPurpose purpose;
		EarthPosition position;
		double radius;
		/// <summary>
		/// Holds a single IcaoEntity when item A lists exactly one location, and the
		/// List&lt;IcaoEntity&gt; itself otherwise, including an empty list. ItemA, SingleItemA and
		/// GetItemACount each branch on which form is stored.
		/// </summary>
		object itemA;
		DateTime effectiveDate;
		bool untilEstimated;
		/// <summary>
		/// Exposed as Code1 and Code2 and written directly after the "Q" in GenerateQLine, so codes
		/// "AB" and "CD" give "QABCD".
		/// </summary>
		string code23;
		string code45;
		string itemE = string.Empty;
		string itemD = string.Empty;
		string itemF = string.Empty;
		string itemG = string.Empty;
		/// <summary>
		/// DateTime.MinValue marks a Notam with no end date and DateTime.MaxValue a permanent one.
		/// HasUntilDate tests both, Serialize tests MinValue and GetFriendlyEffective tests
		/// MaxValue.
		/// </summary>
		DateTime untilDate = DateTime.MinValue;

		public Notam(NotamIdentifier identifier,IcaoEntity fir,string code23,string code45,NotamTraffic2 traffic,
			NotamPurpose purpose,NotamScope2 scope,
			int lowerFlightLevel,int upperFlightLevel,
			EarthPosition position,double radius,
			List<IcaoEntity> itemA,
			DateTime effectiveDate,
			DateTime untilDate,bool untilEstimated,
			string itemD,string itemE,string itemF,string itemG)
		{
			this.identifier = identifier;

			this.fir = fir;
			this.code23 = code23;
			this.code45 = code45;
			this.traffic2 = traffic;
			this.purpose = purpose;
			this.scope2 = scope;
			this.lowerFlightLevel = lowerFlightLevel;
			this.upperFlightLevel = upperFlightLevel;
			this.position = position;
			this.radius = radius;
			// Collapses a one-element list to the entity itself. For zero or several entries the
			// caller's list object is stored as given, so later changes to that list show through
			// ItemA.
			this.itemA = itemA.Count == 1 ? (object)itemA[0] : (object)itemA;
			this.effectiveDate = effectiveDate;
			this.untilDate = untilDate;
			this.untilEstimated = untilEstimated;
			this.itemD = itemD;
			this.itemE = itemE;
			this.itemF = itemF;
			this.itemG = itemG;
		}

		#endregion // Constructre

		#region //-------------------------------------- ClippingRegion  ----------

		SphereRegion clippingRegion;

		public SphereRegion ClippingRegion
		{
			get
			{
				// Built lazily from Position and Radius on first read and then cached; the cached
				// value is rebuilt only while it reports IsEmpty.
				if (clippingRegion.IsEmpty)
				{
					clippingRegion = new SphereRegion(Position,Radius);
				}
				return clippingRegion;
			}
		}

		#endregion // ClippingRegion

		// ======================================================================
		#region //-------------------------------------- Hashcode & Equals ----------
		// ======================================================================

		public override int GetHashCode()
		{
			// Combines only fields that both Equals and AreSameNotam compare, so Notams equal
			// under either method produce the same hash.
			return position.GetHashCode()^radius.GetHashCode()^effectiveDate.GetHashCode();
		}

		/// <summary>
		/// Stricter than Equals because it also requires UntilEstimated to match. Fir and every
		/// item A entry are compared by reference, so distinct IcaoEntity objects with the same
		/// identifier count as different. Identifier, OverrideRepresentation and ParentBriefing are
		/// not compared.
		/// </summary>
		public static bool AreSameNotam(Notam n1,Notam n2)
		{
			
			bool ret =	n1.effectiveDate == n2.effectiveDate && 
						n1.itemD == n2.itemD && 
						n1.itemF == n2.itemF && 
						n1.itemG == n2.itemG && 
						n1.lowerFlightLevel == n2.lowerFlightLevel && 
						n1.upperFlightLevel == n2.upperFlightLevel &&
						(object)n1.fir == (object)n2.fir && 
						n1.traffic2 == n2.traffic2 && 
						n1.scope2 == n2.scope2 && 
						n1.purpose == n2.purpose && 
						n1.position == n2.position && 
						n1.radius == n2.radius && 
						n1.itemE == n2.itemE && 
						n1.untilDate == n2.untilDate &&
						n1.code23 == n2.code23 && 
						n1.code45 == n2.code45 &&
						GetItemACount(n1) == GetItemACount(n2) &&
						n1.untilEstimated == n2.untilEstimated;

			// Item A entries are compared position by position, so the same locations in a
			// different order do not match. The counts were already found equal, so indexing
			// ItemA2 stays in range.
			if (ret)
			{
				List<IcaoEntity> ItemA1 = new List<IcaoEntity>(n1.ItemA);
				List<IcaoEntity> ItemA2 = new List<IcaoEntity>(n2.ItemA);
				
				for (int i=0;i<ItemA1.Count;i++)
				{
					if ((object)ItemA1[i] != (object)ItemA2[i])
						ret=false;
				}

				
			}
		      return ret;
		}
		/// <summary>
		/// Returns 1 when a single entity is stored and the list length otherwise, so an empty item
		/// A gives 0.
		/// </summary>
		static int GetItemACount(Notam n)
		{
			List<IcaoEntity> l = n.itemA as List<IcaoEntity>;
			if (l != null)
				return l.Count;
			else
				return 1;
		}
		/// <summary>
		/// Uses the same field comparison as AreSameNotam except that UntilEstimated is not
		/// checked. A Notam with an estimated end therefore equals one with a firm end when
		/// everything else matches.
		/// </summary>
		public override bool Equals(object obj)
		{
			Notam n2 = obj as Notam;
			if (n2 == null)
				return false;

			bool ret=	itemE == n2.itemE && 
						itemD == n2.itemD && 
						itemF == n2.itemF && 
						itemG == n2.itemG && 
						lowerFlightLevel == n2.lowerFlightLevel && 
						upperFlightLevel == n2.upperFlightLevel &&
						(object)fir == (object)n2.fir && 
						traffic2 == n2.traffic2 && 
						scope2 == n2.scope2 && 
						purpose == n2.purpose && 
						position == n2.position && 
						radius == n2.radius && 
						effectiveDate == n2.effectiveDate && 
						untilDate == n2.untilDate &&
						code23 == n2.code23 && 
						code45 == n2.code45 &&
						GetItemACount(this) == GetItemACount(n2);

			if (ret)
			{
				List<IcaoEntity> ItemA1 = new List<IcaoEntity>(ItemA);
				List<IcaoEntity> ItemA2 = new List<IcaoEntity>(n2.ItemA);
				
				for (int i=0;i<ItemA1.Count;i++)
				{
					if ((object)ItemA1[i] != (object)ItemA2[i])
						ret=false;
				}
			}
			return ret;
		}

		#endregion // Hashcode & Equals

		#region //-------------------------------------- ParentBriefing  ----------

		FirBriefing parentBriefing;

		public FirBriefing ParentBriefing
		{
			get
			{ 
				return parentBriefing;
			}
			internal set
			{ 
				parentBriefing = value; 
			}
		}

		#endregion // ParentBriefing

		#region //-------------------------------------- OverrideRepresentation  ----------

		NotamRepresentation overrideRepresentation;

		public NotamRepresentation OverrideRepresentation
		{
			get
			{
				return overrideRepresentation;
			}
			set
			{
				overrideRepresentation = value;
			}
		}

		#endregion // OverrideRepresentation

		// ======================================================================
		#region //-------------------------------------- AppliesTo       ----------
		// ======================================================================

		public bool AppliesTo(IcaoEntity entity)
		{
			// Membership is by reference identity, not by identifier text.
			foreach (IcaoEntity a in ItemA)
				if ((object)entity == (object)a)
					return true;
			return false;
		}

		#endregion // AppliesTo

		// ======================================================================
		#region //-------------------------------------- IO              ----------
		// ======================================================================

		public static void ParseIdentifier(string identifier,out string nof,out string series,out int number,out int year)
		{
			// Expects the layout CreateIdentifier produces: four characters, a separator, one
			// series character, four digits, a separator and two digits. "WXYZ-A0123/24" gives nof
			// "WXYZ", series "A", number 123 and year 24. Shorter input makes Substring throw, and
			// non-digits make int.Parse throw.
			nof = identifier.Substring(0,4);
			series = identifier.Substring(5,1);
			number = int.Parse(identifier.Substring(6,4),CultureInfo.InvariantCulture);
			year = int.Parse(identifier.Substring(11,2),CultureInfo.InvariantCulture);
		}

		public static string CreateIdentifier(string nof,string series,int number,int year)
		{
			if (nof == null || nof.Length != 4 || series == null || series.Length != 1)
				throw new ArgumentException();
			else
				return nof+"-"+series+number.ToString("0000",CultureInfo.InvariantCulture)+"/"+year.ToString("00",CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Reads fields in exactly the order Serialize writes them for the same version. Version 3
		/// adds the leading identifier and version 2 adds the trailing override-representation
		/// block.
		/// </summary>
		public static Notam Deserialize(BinaryReader reader,int version)
		{
			NotamIdentifier identifier = NotamIdentifier.Empty;
			// Streams before version 3 carry no identifier, so the Notam keeps
			// NotamIdentifier.Empty.
			if (version >= 3)
				identifier = NotamIdentifier.Deserialize(reader);


			IcaoEntity fir = IcaoEntity.GetIcaoEntity(reader.ReadString());
			string code23 = reader.ReadString();
			string code45 = reader.ReadString();
			NotamTraffic2 traffic = (NotamTraffic2)reader.ReadByte();
			NotamPurpose purpose = (NotamPurpose)reader.ReadByte();
			NotamScope2 scope = (NotamScope2)reader.ReadByte();
			int lowerFlightLevel = reader.ReadInt32();
			int upperFlightLevel = reader.ReadInt32();
			float lat = reader.ReadSingle();
			float lon = reader.ReadSingle();
			// Latitude is stored before longitude, while the EarthPosition constructor used here
			// takes longitude first.
			EarthPosition position = new EarthPosition(lon,lat);
			double radius = reader.ReadDouble();

			string itemA = reader.ReadString();
			List<IcaoEntity> ItemA = new List<IcaoEntity>();
			// Item A is stored as concatenated identifiers and split every four characters, so
			// "ABCDEFGH" becomes two entities. This relies on each identifier being exactly four
			// characters long.
			for (int i=0;i<itemA.Length;i+=4)
			{
				ItemA.Add(IcaoEntity.GetIcaoEntity(itemA.Substring(i,4)));
			}
			
			DateTime effectiveDate = DateTime.SpecifyKind(DateTime.FromFileTimeUtc(reader.ReadInt64()),DateTimeKind.Utc);
			
			DateTime untilDate = DateTime.SpecifyKind(DateTime.FromFileTimeUtc(reader.ReadInt64()),DateTimeKind.Utc);
			
			bool untilEstimated = false;

			// An end time whose millisecond part is 1 carries the estimated flag that Serialize
			// packs in. The extra millisecond is removed so the stored end time matches the one
			// that was written.
			if (untilDate.Millisecond == 1)
			{
				untilEstimated=true;
				untilDate=untilDate.AddMilliseconds(-1);
			}
			// File time zero is how Serialize stores a missing end date, because DateTime.MinValue
			// lies before the file-time epoch; here it is mapped back to MinValue.
			if (untilDate == DateTime.FromFileTimeUtc(0))
				untilDate = DateTime.MinValue;
			
			string itemD = reader.ReadString();
			string itemE = reader.ReadString();
			string itemF = reader.ReadString();
			string itemG = reader.ReadString();
			
			// The Notam is created before the override block is read because the airspace and
			// reference objects built from that block take it as their owner.
			Notam ret = new Notam(identifier,fir,code23,code45,traffic,purpose,scope,lowerFlightLevel,upperFlightLevel,position,radius,ItemA,effectiveDate,untilDate,untilEstimated,itemD,itemE,itemF,itemG);
			
			
			if (version >= 2)
			{
				// The tag byte means: 0 no override, 1 airspaces, 2 one list of acceptable
				// identifiers, 3 runway identifiers, 4 full search hints. Every nonzero tag is
				// followed by an Int32 payload size, which lets an unrecognised tag be skipped by
				// seeking past it.
				byte b = reader.ReadByte();
				if (b != 0)
				{
					int size = reader.ReadInt32();
					if (b == 1)
					{
						// Load as airspaces
						
						EntityPackage<AirspaceEntity> package =  AirspaceLoader.LoadBinaryData(reader.BaseStream);
						// Each loaded airspace is replaced by a wrapper bound to this Notam.
						// Notam-type airspaces keep only geometry, vertical geometry and notes,
						// while all other types copy every listed property.
						List<AirspaceEntity> airspaces = new List<AirspaceEntity>(package.Entities);
						for (int i=0;i<airspaces.Count;i++)
						{
							if (airspaces[i].Type == AirspaceType.Notam)
							{
								airspaces[i] = NotamDefaultAirspace.CreateWithExplicitGeometry(ret,airspaces[i].Geometry,airspaces[i].VerticalGeometry,airspaces[i].Notes);
							}
							else 
							{
								airspaces[i] = new NotamExplicitAirspace(ret,airspaces[i].Type,airspaces[i].Classification,
									airspaces[i].Active,airspaces[i].Applicability,
									airspaces[i].Name,airspaces[i].Identifier,airspaces[i].SubType,
									airspaces[i].RadioContact,
									airspaces[i].PhoneContact,airspaces[i].Notes,
									airspaces[i].Geometry,airspaces[i].VerticalGeometry);
							}
						}

						ret.OverrideRepresentation = new NotamAirspaceRepresentation(ret,airspaces);
					}
					else if (b == 2)
					{
						byte number = reader.ReadByte();
						string[] identifiers = new string[number];
						for (int i=0;i<number;i++)
							identifiers[i] = reader.ReadString();
						// With zero identifiers nothing is set and the Notam has no override.
						// Otherwise the airspace type and hint string are derived from the Notam's
						// own codes and wrapped into a single search hint.
						if (number >= 1)
						// Load as reference
						{
							string hs;
							AirspaceType type = NotamReferenceToExistingAirspace.GetAirspaceTypeFromNotam(ret,out hs);
							// A null hint string is replaced by an empty string before it goes
							// into the type search hint.
							if (hs == null)
								hs = string.Empty;
							ret.OverrideRepresentation = new NotamHintedReferenceToExistingAirspace(ret,new NotamAirspaceSearchHint[]{new NotamAirspaceSearchHint(new NotamAirspaceTypeSearchHint(type,hs),identifiers,null)});
						}
						
					}
					else if (b == 3)
					{
						byte number = reader.ReadByte();
						string[] identifiers = new string[number];
						for (int i=0;i<number;i++)
							identifiers[i] = reader.ReadString();
						if (number >= 1)
						{
							// Runway identifiers are kept as plain strings, and a count of zero
							// leaves the Notam without an override.
							ret.OverrideRepresentation = new NotamRunwayReferenceRepresentation(ret,identifiers);
						}
					}
					else if (b == 4)
					{
						byte number = reader.ReadByte();
						NotamAirspaceSearchHint[] hints = new NotamAirspaceSearchHint[number];
						for (int i=0;i<hints.Length;i++)
						{
							hints[i] = NotamAirspaceSearchHint.Deserialize(reader);
						}
						

						// A count of zero leaves the Notam without an override even though the tag
						// was nonzero.
						if (hints.Length >= 1)
						{
							ret.OverrideRepresentation = new NotamHintedReferenceToExistingAirspace(ret,hints);
						}
					}
					else 
						reader.BaseStream.Seek(size,SeekOrigin.Current);
				}
			}
			return ret;
		}
		/// <summary>
		/// Writes fields in the order Deserialize reads them. From version 3 on, the Notam must
		/// have a non-empty Identifier, otherwise InvalidOperationException is thrown before
		/// anything is written.
		/// </summary>
		public void Serialize(BinaryWriter writer,int version)
		{
			if (version >= 3)
			{
				if (Identifier.IsEmpty)
					throw new InvalidOperationException();
				Identifier.Serialize(writer);
			}

			writer.Write(Fir.Identifier);
			writer.Write(this.Code1);
			writer.Write(this.Code2);
			writer.Write((byte)this.Traffic2);
			writer.Write((byte)this.Purpose);
			writer.Write((byte)this.Scope2);
			writer.Write(this.LowerFlightLevel);
			writer.Write(this.UpperFlightLevel);
			writer.Write((float)this.Position.LatitudeInDegrees);
			writer.Write((float)this.Position.LongitudeInDegrees);
			writer.Write(this.Radius);
			StringBuilder sb = new StringBuilder();
			// Identifiers are joined without separators, and Deserialize splits them back every
			// four characters.
			foreach (IcaoEntity e in this.ItemA)
				sb.Append(e.Identifier);
			writer.Write(sb.ToString());

			writer.Write(this.EffectiveDate.ToFileTimeUtc());
			
			DateTime until = this.UntilDate;
			// MinValue cannot be converted to file time, so a missing end date is written as file
			// time zero.
			if (until == DateTime.MinValue)
				until = DateTime.FromFileTimeUtc(0);
			// The estimated flag travels as one extra millisecond, which Deserialize detects and
			// strips. The round trip is therefore exact only for end times whose millisecond part
			// is zero.
			if (this.UntilEstimated)
			{
				// Misuse of the msec bit
				until = until.AddMilliseconds(1);
			}
			writer.Write(until.ToFileTimeUtc());

			writer.Write(this.ItemD);
			writer.Write(this.ItemE);
			writer.Write(this.ItemF);
			writer.Write(this.ItemG);

			if (version >= 2)
			{
				// Each override is written as a tag byte, an Int32 byte length and a payload
				// buffered through a MemoryStream, matching the tags Deserialize reads. A
				// representation of any other type is written as tag 0 and is not persisted.
				if (OverrideRepresentation != null)
				{
					// Method 1 Airspaces
					NotamAirspaceRepresentation repAir = OverrideRepresentation as NotamAirspaceRepresentation;
					NotamHintedReferenceToExistingAirspace repRef = OverrideRepresentation as NotamHintedReferenceToExistingAirspace;
					NotamRunwayReferenceRepresentation repRw = OverrideRepresentation as NotamRunwayReferenceRepresentation;
					if (repAir != null)
					{
						writer.Write((byte)1);
						using(MemoryStream stream = new MemoryStream())
						{
							AirspaceLoader.WriteBinaryAirspace(repAir.Airspace,stream);
							writer.Write((int)stream.Length);
							writer.Write(stream.ToArray());
						}
					}
					else if (repRef != null && repRef.IsLegacy)
					{
						// Legacy references keep only the first hint's acceptable identifiers,
						// with the count stored in a single byte. On reading, the hint's airspace
						// type and hint string are rebuilt from the Notam's codes rather than read
						// from the stream.
						writer.Write((byte)2);
						using(MemoryStream stream = new MemoryStream())
						{
							BinaryWriter sw = new BinaryWriter(stream,Encoding.UTF8);
							sw.Write((byte)repRef.SearchHints[0].AcceptableIdentifiers.Length);
							foreach (string id in repRef.SearchHints[0].AcceptableIdentifiers)
							{
								sw.Write(id);
							}
							sw.Flush();
							writer.Write((int)stream.Length);
							writer.Write(stream.ToArray());
						}
					}
					else if (repRef != null)
					{
						// Non-legacy references are written with every hint serialized in full,
						// matching tag 4 in Deserialize; the hint count is a single byte.
						writer.Write((byte)4);
						using(MemoryStream stream = new MemoryStream())
						{
							BinaryWriter sw = new BinaryWriter(stream,Encoding.UTF8);
							sw.Write((byte)repRef.SearchHints.Length);
							foreach (NotamAirspaceSearchHint id in repRef.SearchHints)
							{
								id.Serialize(sw);
							}
							sw.Flush();
							writer.Write((int)stream.Length);
							writer.Write(stream.ToArray());
						}
					}
					else if (repRw != null)
					{
						writer.Write((byte)3);
						using(MemoryStream stream = new MemoryStream())
						{
							BinaryWriter sw = new BinaryWriter(stream,Encoding.UTF8);
							sw.Write((byte)repRw.RunwayIdentifiers.Length);
							foreach (string id in repRw.RunwayIdentifiers)
							{
								sw.Write(id);
							}
							sw.Flush();
							writer.Write((int)stream.Length);
							writer.Write(stream.ToArray());
						}
					}
					else 
						writer.Write((byte)0);
				}
				else
					writer.Write((byte)0);
			}

		}

		#endregion // IO

		// ======================================================================
		#region //--------------------------------------  Geometry generators ----------
		// ======================================================================

		public static AreaGeometry CreateNotamLateralGeometry(EarthPosition center,double radius)
		{
			return new CircleGeometry(center,radius);
		}

		/// <summary>
		/// Starts from the numeric flight levels and lets items F and G replace the lower and upper
		/// limits when ParseNotamUpperLowerLimit recognises them. If VerticalGeometry rejects the
		/// resulting pair, the plain flight levels are used instead.
		/// </summary>
		public static VerticalGeometry CreateNotamVerticalGeometry(int lowerLevel,int upperLevel,string itemF,string itemG)
		{
			VerticalPosition lower = VerticalPosition.FlightLevel(lowerLevel);

			if (itemF.Length != 0)
				lower = ParseNotamUpperLowerLimit(lower,itemF);

			VerticalPosition upper = VerticalPosition.FlightLevel(upperLevel);

			if (itemG.Length != 0)
				upper =ParseNotamUpperLowerLimit(upper,itemG);

			try
			{
				VerticalGeometry geometry = new VerticalGeometry(lower,upper);
				return geometry;

			}
			catch
			{
				return new VerticalGeometry(VerticalPosition.FlightLevel(lowerLevel),VerticalPosition.FlightLevel(upperLevel));
			}
		}

		static VerticalPosition ParseNotamUpperLowerLimit(VerticalPosition @default,string limit)
		{
			
			// Matching ignores case throughout. Text that fits no pattern returns the given
			// default, so an unreadable item F or G leaves the flight-level limit in place.
			if (string.Compare(limit,"SFC",StringComparison.InvariantCultureIgnoreCase) == 0 || string.Compare(limit,"GND",StringComparison.InvariantCultureIgnoreCase) == 0)
			{
				return VerticalPosition.Surface;
			}
			if (string.Compare(limit,"UNL",StringComparison.InvariantCultureIgnoreCase) == 0)
			{
				return VerticalPosition.Unlimited;
			}
			int value;
			// "FL 095" and "FL95" both give flight level 95, because the remainder after "FL" is
			// trimmed before parsing.
			if (limit.StartsWith("FL",StringComparison.InvariantCultureIgnoreCase) && TryParseInt(limit.Substring(2).Trim(),NumberStyles.Integer,CultureInfo.InvariantCulture,out value))
			{
				return VerticalPosition.FlightLevel(value);
			}

			if (limit.EndsWith("FT AMSL",StringComparison.InvariantCultureIgnoreCase) && TryParseInt(limit.Substring(0,limit.Length-7).Trim(),NumberStyles.Integer,CultureInfo.InvariantCulture,out value))
			{
				return VerticalPosition.Altitude(value);
			}

			if (limit.EndsWith("FT AGL",StringComparison.InvariantCultureIgnoreCase) && TryParseInt(limit.Substring(0,limit.Length-6).Trim(),NumberStyles.Integer,CultureInfo.InvariantCulture,out value))
			{
				return VerticalPosition.Height(value);
			}

			if (limit.EndsWith("M AMSL",StringComparison.InvariantCultureIgnoreCase) && TryParseInt(limit.Substring(0,limit.Length-6).Trim(),NumberStyles.Integer,CultureInfo.InvariantCulture,out value))
			{
				// Metres are converted to feet and rounded: "300M AMSL" gives 300 × 3.2808399 =
				// 984.25, stored as 984.
				return VerticalPosition.Altitude((int)Math.Round(value*3.2808399));
			}

			if (limit.EndsWith("M AGL",StringComparison.InvariantCultureIgnoreCase) && TryParseInt(limit.Substring(0,limit.Length-5).Trim(),NumberStyles.Integer,CultureInfo.InvariantCulture,out value))
			{
				return VerticalPosition.Height((int)Math.Round(value*3.2808399));
			}

			return @default;
		}

		static bool TryParseInt(string text,NumberStyles numberStyles,IFormatProvider cultureinfo,out int result)
		{
			return int.TryParse(text,numberStyles,cultureinfo,out result);
		}

		#endregion // Geometry generators

		// ======================================================================
		#region //-------------------------------------- Formatting      ----------
		// ======================================================================

		public static string DecodeItemD(string itemD)
		{
			// Returns item D unchanged; GetFriendlyEffective still routes the text through this
			// method.
			return itemD;
		}

		public string GetFriendlyEffective()
		{
			return GetFriendlyEffective(" ");
		}

		/// <summary>
		/// Builds "start - end". The end is shown as time only when it falls on the same calendar
		/// date as the start, and as "Permanent" for DateTime.MaxValue. An "(EST)" suffix marks an
		/// estimated end, and item D follows in parentheses after the delimiter when it is
		/// non-empty.
		/// </summary>
		public string GetFriendlyEffective(string delimiter)
		{


			string ret = FormattingOptions.Default.FormatDateTime(EffectiveDate);
			ret+=" - ";
			
			string into;
			if (UntilDate == DateTime.MaxValue)
				into = "Permanent";
			else if (UntilDate.Date == EffectiveDate.Date)
				into = FormattingOptions.Default.FormatTime(UntilDate);
			else
				into = FormattingOptions.Default.FormatDateTime(UntilDate);
			if (UntilEstimated)
				into+=" (EST)";
			
			ret+=into;
			if (ItemD.Length != 0)
				ret+=delimiter+"("+DecodeItemD(ItemD)+")";

			return ret;
		}
		#endregion // Formatting

		// ======================================================================
		#region //-------------------------------------- Properties      ----------
		// ======================================================================

		public string Code1 { get { return code23; } }
		public string Code2 { get { return code45; } }
		public int LowerFlightLevel
		{
			get
			{ 
				return lowerFlightLevel;
			}
		}
		public int UpperFlightLevel
		{
			get
			{ 
				return upperFlightLevel;
			}
		}

		public DateTime EffectiveDate
		{
			get
			{ 
				return effectiveDate; 
			} 
		}

		public DateTime UntilDate
		{
			get
			{ 
				return untilDate;
			}
		}

		/// <summary>
		/// False both when there is no end date (MinValue) and when the Notam is permanent
		/// (MaxValue).
		/// </summary>
		public bool HasUntilDate
		{
			get
			{
				return UntilDate != DateTime.MinValue && UntilDate != DateTime.MaxValue;
			}
		}

		public bool UntilEstimated
		{
			get
			{ 
				return untilEstimated;
			}
		}

		/// <summary>
		/// Only a firm end date can expire. The Notam counts as expired five minutes after that
		/// time on the current UTC clock, so an end at 10:00 UTC reports expired from just after
		/// 10:05.
		/// </summary>
		public bool HasExpired
		{
			get
			{
				if (!HasUntilDate)
					return false;

				if (UntilDate == DateTime.MaxValue)
					return false;

				if (UntilEstimated)
					return false;
				
				return UntilDate.AddMinutes(5) < DateTime.UtcNow;
			}
		}

		// Deprecated
		[Obsolete("Use the ItemE property instead.")]
		public string Description { get { return itemE; } }

		/// <summary>
		/// Returns null when item A holds zero or several entries.
		/// </summary>
		public IcaoEntity SingleItemA
		{
			get
			{
				return itemA as IcaoEntity;
			}
		}
		
		/// <summary>
		/// Returns the stored list itself when there are zero or several entries, and otherwise a
		/// new one-element array.
		/// </summary>
		public IEnumerable<IcaoEntity> ItemA
		{
			get
			{
				List<IcaoEntity> l = itemA as List<IcaoEntity>;
				if (l != null)
					return l;
				else
					return new IcaoEntity[]{(IcaoEntity)itemA};
			}
		}

		public string ItemD
		{
			get
			{ 
				return itemD; 
			}
		}

		public string ItemE
		{
			get
			{
				return itemE;
			}
			set
			{
				itemE=value;
			}
		}

		public string ItemF
		{
			get
			{
				return itemF;
			}
		}
		public string ItemG
		{
			get
			{
				return itemG;
			}
		}

		// Deprecated
		[Obsolete("Use the ItemD property instead.",true)]
		public string DLine { get { return itemD; } }

		/// <summary>
		/// True for the three scopes that include aerodrome, which ParseScope produces from A, AE
		/// and AW.
		/// </summary>
		public bool IsAerodrome
		{
			get
			{
				return Scope2 == NotamScope2.Aerodrome || 
						Scope2 == NotamScope2.AerodromeEnroute || 
						Scope2 == NotamScope2.AerodromeWarning;
			}
		}

		public EarthPosition Position
		{
			get
			{ 
				return position;
			}
		}

		public double Radius
		{
			get
			{
				return radius;
			}
		}

		public IcaoEntity Fir
		{
			get
			{ 
				return fir;
			}
		}

		NotamIdentifier identifier;

		public NotamIdentifier Identifier
		{
			get
			{ 
				return identifier; 
			}
			set
			{
				identifier = value;
			}
		}

		public NotamTraffic2 Traffic2 { get { return traffic2; } }
		public NotamScope2 Scope2 { get { return scope2; } }
		public NotamPurpose Purpose { get { return purpose; } }

		#endregion // Properties

		// ======================================================================
		#region //-------------------------------------- Misc            ----------
		// ======================================================================
		static DateTime ParseDateTime(string s)
		{
			// A trailing "UTC" is stripped, then three exact formats are tried in order:
			// slash-separated two-digit date with time, twelve digits with a four-digit year, and
			// ten digits with a two-digit year. Anything else throws ArgumentException.
			if (s.EndsWith("UTC"))
				s=s.Substring(0,s.Length-3).Trim();

			DateTime tmp;

			if (TryParseDateTime(s,"yy/MM/dd HH:mm",out tmp))
				return tmp;

			if (TryParseDateTime(s,"yyyyMMddHHmm",out tmp))
				return tmp;

			if (TryParseDateTime(s,"yyMMddHHmm",out tmp))
				return tmp;

			throw new ArgumentException("s");
		}

		static bool TryParseDateTime(string data,string format,out DateTime date)
		{
			// The parse uses the invariant culture, so the "/" and ":" separators are taken
			// literally. The result is then stamped as UTC without any conversion.
			bool ret = DateTime.TryParseExact(data,format,CultureInfo.InvariantCulture,DateTimeStyles.None,out date);
			if (ret)
				date=DateTime.SpecifyKind(date,DateTimeKind.Utc);
			return ret;
		}

		/// <summary>
		/// Accepts the whole item A text if it is a valid identifier, otherwise the text before the
		/// first space if that is valid, and returns null when neither is.
		/// </summary>
		static IcaoEntity GetIcaoEntityFromALine(string aLine)
		{
			if (IcaoEntity.IsValidIdentifier(aLine))
				return IcaoEntity.GetIcaoEntity(aLine);

			int index = aLine.IndexOf(' ');
			if (index != -1)
			{
				string possibility = aLine.Substring(0,index);
				if (IcaoEntity.IsValidIdentifier(possibility))
					return IcaoEntity.GetIcaoEntity(possibility);
			}

			return null;
		}

		/// <summary>
		/// Unknown codes throw only while a debugger is attached and otherwise map to
		/// NotamTraffic2.Unknown, which FormatTraffic in turn rejects with NotSupportedException.
		/// </summary>
		public static NotamTraffic2 ParseTraffic(string traffic)
		{
			switch (traffic)
			{
				case "I":
					return NotamTraffic2.Ifr;
				case "V":
					return NotamTraffic2.Vfr;
				case "IV":
					return NotamTraffic2.IfrVfr;
				case "K":
					return NotamTraffic2.Checklist;
				default:
					if (Debugger.IsAttached)
						throw new NotSupportedException();
					return NotamTraffic2.Unknown;
			}
		}
		/// <summary>
		/// Inverse of ParseTraffic for the four known values; Unknown or any other value throws,
		/// which also makes GenerateQLine throw.
		/// </summary>
		public static string FormatTraffic(NotamTraffic2 traffic)
		{
			switch (traffic)
			{
				case NotamTraffic2.Ifr:
					return "I";
				case NotamTraffic2.Vfr:
					return "V";
				case NotamTraffic2.IfrVfr:
					return "IV";
				case NotamTraffic2.Checklist:
					return "K";
				default:
					throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Unknown codes behave as in ParseTraffic: they throw under a debugger and map to
		/// NotamPurpose.Unknown otherwise.
		/// </summary>
		public static NotamPurpose ParsePurpose(string purpose)
		{
			switch (purpose)
			{
				case "N":
					return NotamPurpose.N;
				case "B":
					return NotamPurpose.B;
				case "O":
					return NotamPurpose.O;
				case "M":
					return NotamPurpose.M;
				case "K":
					return NotamPurpose.Checklist;
				case "BO":
					return NotamPurpose.BO;
				case "NB":
					return NotamPurpose.NB;
				case "NBO":
					return NotamPurpose.NBO;
				default:
					if (Debugger.IsAttached)
						throw new NotSupportedException();
					else
						return NotamPurpose.Unknown;
			}
		}

		public static string FormatPurpose(NotamPurpose purpose)
		{
			switch (purpose)
			{
				case NotamPurpose.N:
					return "N";
				case NotamPurpose.B:
					return "B";
				case NotamPurpose.O:
					return "O";
				case NotamPurpose.M:
					return "M";
				case NotamPurpose.Checklist:
					return "K";
				case NotamPurpose.BO:
					return "BO";
				case NotamPurpose.NB:
					return "NB";
				case NotamPurpose.NBO:
					return "NBO";
				default:
					throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Unknown codes throw under a debugger and map to NotamScope2.Unknown otherwise, which
		/// FormatScope then rejects.
		/// </summary>
		public static NotamScope2 ParseScope(string scope)
		{
			switch (scope)
			{
				case "A":
					return NotamScope2.Aerodrome;
				case "E":
					return NotamScope2.Enroute;
				case "W":
					return NotamScope2.Warning;
				case "AE":
					return NotamScope2.AerodromeEnroute;
				case "AW":
					return NotamScope2.AerodromeWarning;
				case "K":
					return NotamScope2.Checklist;
				default:
					if (Debugger.IsAttached)
						throw new NotSupportedException();
					else
						return NotamScope2.Unknown;
			}
		}

		public static string FormatScope(NotamScope2 scope)
		{
			switch (scope)
			{
				case NotamScope2.Aerodrome:
					return "A";
				case NotamScope2.Enroute:
					return "E";
				case NotamScope2.Warning:
					return "W";
				case NotamScope2.AerodromeEnroute:
					return "AE";
				case NotamScope2.AerodromeWarning:
					return "AW";
				case NotamScope2.Checklist:
					return "K";
				default:
					throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Assembles FIR/Q+codes/traffic/purpose/scope/lower/upper/position+radius, with both
		/// levels and the radius padded to three digits; lower 0, upper 50 and radius 5 give
		/// "000/050/" and a position ending in "005".
		/// </summary>
		public string GenerateQLine()
		{
			string pos = this.Position.ToStringDm(CultureInfo.InvariantCulture,0);
			// Rearranges the degree-minute text by character position: characters 1 to 4 then 0,
			// followed by 7 to 11 then 6, with character 5 dropped.
			pos = pos.Substring(1,4)+pos.Substring(0,1)+pos.Substring(7,5)+pos.Substring(6,1);
			return Fir.Identifier+"/Q"+this.Code1+this.Code2+"/"+Notam.FormatTraffic(Traffic2)+"/"+Notam.FormatPurpose(Purpose)+"/"+Notam.FormatScope(Scope2)+"/"+
				this.LowerFlightLevel.ToString("000")+"/"+this.UpperFlightLevel.ToString("000")+"/"+pos+Radius.ToString("000");
		}

		/// <summary>
		/// Airspace overrides are never dismissible. R-codes are dismissible only for RO with XX
		/// and radius 999, W-codes never, A-codes when Code2 is XX or Code1 is AF, AU or AR, and
		/// any other code always. For example, RO/XX with radius 25 returns false.
		/// </summary>
		public static bool CanBeDismissed(Notam notam)
		{
			if (notam.OverrideRepresentation is NotamAirspaceRepresentation)
				return false;
			if (notam.Code1.StartsWith("R"))
			{
				if (notam.Code1 == "RO" && notam.Code2 == "XX" && notam.Radius == 999)
					return true; //obstacle
				else
					return false;
			}
			else if (notam.Code1.StartsWith("W"))
			{
				return false;
			}
			else if (notam.Code1.StartsWith("A"))
			{
				if (notam.Code2 == "XX")
				{
					return true;
				}

				switch (notam.Code1)
				{
					case "AF":
					case "AU":
					case "AR":
						return true;
					default:
						return false;

				}
			}
			return true;
		}

		public bool BelongsToFir(IcaoEntity fir)
		{
			// When the FIR identifier from index 2 on is "XX", membership is decided by item A;
			// otherwise the FIR itself must be the same object. Both paths compare by reference.
			if (Fir.Identifier.Substring(2) == "XX")
			{
				foreach (IcaoEntity e in ItemA)
				{
					if ((object)e == (object)fir)
						return true;
				}
				return false;
			}
			else
				return (object)Fir == (object)fir;
		}

		/// <summary>
		/// Rejoins item E lines after trimming each line's end. A line gets a newline after it if
		/// it is shorter than 55 characters and not the first line; otherwise it gets a space, so
		/// long wrapped lines run together. Lines "X", "AB" and a 60-character line give "X AB\n",
		/// that line and a trailing space, since a separator follows the last line too.
		/// </summary>
		public static string FixNewlines(string itemE)
		{
			// Remove carriege return first
			itemE=itemE.Replace("\r\n","\n");


			string[] lines = itemE.Split(new char[]{'\n'});
			for (int i=0;i<lines.Length;i++)
				lines[i]=lines[i].TrimEnd();


			StringBuilder ret = new StringBuilder();
			for (int i=0;i<lines.Length;i++)
			{
				ret.Append(lines[i]);
				if (lines[i].Length < 55 && i > 0)
					ret.Append('\n');
				else
					ret.Append(' ');
			}

			return ret.ToString();
		}

		/// <summary>
		/// Scans backward from start down to index 0 and returns the first index holding c, or -1
		/// if there is none; start must be below the builder's length.
		/// </summary>
		static int LastIndexOf(StringBuilder s,char c,int start)
		{
			for (int i=start;i >= 0;i--)
			{
				if (s[i] == c)
					return i;
			}
			return -1;
		}

		#endregion // Misc
	}
}
