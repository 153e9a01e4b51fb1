/*
 * Describes how a NOTAM points at airspace that already exists, and how that airspace is found. A
 * search hint pairs an acceptable type (major type plus optional subtype) with acceptable
 * identifiers. IsMatch filters a candidate by type, then requires a case-insensitive identifier
 * match. The hinted reference carries fixed hints. The loose reference builds one hint at match
 * time by scraping identifiers out of the NOTAM's item E text with regular expressions. Both pass
 * their hints to the base class PerformSearch, limited to the NOTAM's clipping region grown by a
 * fixed number of nautical miles.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Garvelix.Mapping;

namespace Garvelix.Aviation.Managers
{
	/// <summary>
	/// Type filter for a search hint. A MajorType of Unknown turns off the type check in IsMatch,
	/// and a null SubType turns off the subtype check.
	/// </summary>
	public class NotamAirspaceTypeSearchHint
	{
		public NotamAirspaceTypeSearchHint(AirspaceType majorType, string subType)
		{
			MajorType = majorType;
			SubType = subType;
		}

		public AirspaceType MajorType;
		public string SubType;

		public override string ToString()
		{
			string returnValue = MajorType.ToString();

			if (SubType != null && SubType.Length > 0)
				returnValue += " (" + SubType + ")";

			return returnValue;
		}
	}

	public class NotamAirspaceSearchHint
	{
		/// <summary>
		/// AcceptableNames is written by Serialize, but IsMatch never reads it and Deserialize
		/// drops it.
		/// </summary>
		public NotamAirspaceTypeSearchHint AcceptableType;
		public string[] AcceptableIdentifiers;
		public string[] AcceptableNames;

		public NotamAirspaceSearchHint(NotamAirspaceTypeSearchHint acceptableType, string[] acceptableIdentifiers, string[] acceptableNames)
		{
			if (acceptableType == null)
				throw new System.ArgumentNullException("acceptableType");

			AcceptableType = acceptableType;
			AcceptableIdentifiers = acceptableIdentifiers;
			AcceptableNames = acceptableNames;
		}

		public override string ToString()
		{
			return "Search Hint " + AcceptableType.ToString() + ", " + string.Join(", ", AcceptableIdentifiers);
		}

		/// <summary>
		/// Checks only the shape of the first four characters: three letters then a digit, with
		/// anything allowed after. "EGD249" passes; "R205" fails because its second character is a
		/// digit; "EGD" fails on length.
		/// </summary>
		private static bool IsAirspaceIdentifierValidIcaoIdentifier(string identifier)
		{
			if (identifier.Length < 4)
				return false;

			if (!char.IsLetter(identifier, 0) || !char.IsLetter(identifier, 1) || !char.IsLetter(identifier, 2) || !char.IsDigit(identifier, 3))
				return false;

			return true;
		}

		/// <summary>
		/// An empty array gives true, since no element can fail the check.
		/// </summary>
		private static bool AreAirspaceIdentifersAllIcaoIdentifiers(string[] identifiers)
		{
			foreach (string s in identifiers)
			{
				if (!IsAirspaceIdentifierValidIcaoIdentifier(s))
					return false;
			}

			return true;
		}

		/// <summary>
		/// True only when the candidate passes the type filter (where one applies) and its
		/// identifier equals one of AcceptableIdentifiers under an invariant-culture,
		/// case-insensitive comparison. An empty identifier list always gives false.
		/// </summary>
		public bool IsMatch(AirspaceEntity airspace)
		{
			if (AcceptableType != null && AcceptableType.MajorType != AirspaceType.Unknown)
			{
				// A single identifier that IcaoEntity.IsValidIdentifier rejects skips the whole
				// type and subtype check, so such a hint matches on identifier alone.
				bool isSearchForNonIcaoIdentifier = AcceptableIdentifiers.Length == 1 && !IcaoEntity.IsValidIdentifier(AcceptableIdentifiers[0]);

				if (!isSearchForNonIcaoIdentifier)
				{
					bool specifySubtype = AcceptableType.SubType != null;

					// We can't be absolutely sure we know the subtype: must be ICAO identifier

					if (AcceptableType.MajorType == AirspaceType.DangerArea && AreAirspaceIdentifersAllIcaoIdentifiers(AcceptableIdentifiers))
						specifySubtype = false;

					if (AcceptableType.MajorType == AirspaceType.RestrictedArea && AreAirspaceIdentifersAllIcaoIdentifiers(AcceptableIdentifiers))
						specifySubtype = false;

					// Example: a RestrictedArea hint meeting a DangerArea candidate returns false
					// here, before any identifier is compared.
					if (airspace.Type != AcceptableType.MajorType || (specifySubtype && airspace.SubType != AcceptableType.SubType))
						return false;
				}
			}

			if (AcceptableIdentifiers.Length > 0)
			{
				bool isMatch = false;

				foreach (string identifier in AcceptableIdentifiers)
				{
					if (System.StringComparer.InvariantCultureIgnoreCase.Compare(airspace.Identifier, identifier) == 0)
					{
						isMatch = true;
						break;
					}
				}

				if (isMatch)
					return true;
			}

			return false;
		}

		/// <summary>
		/// Layout is a type byte, the subtype string, an identifier count byte and the identifiers,
		/// then a name count byte and the names (0 when AcceptableNames is null). Each count is a
		/// single byte, so the layout holds at most 255 entries of each kind. Deserialize must read
		/// in the same order.
		/// </summary>
		public void Serialize(BinaryWriter writer)
		{
			writer.Write((byte)AcceptableType.MajorType);
			writer.Write(AcceptableType.SubType);

			writer.Write((byte)AcceptableIdentifiers.Length);

			foreach (string identifier in AcceptableIdentifiers)
				writer.Write(identifier);

			if (AcceptableNames != null)
			{
				writer.Write((byte)AcceptableNames.Length);

				foreach (string name in AcceptableNames)
					writer.Write(name);
			}
			else
				writer.Write((byte)0);
		}

		/// <summary>
		/// Reads the Serialize layout. Names are read past so the reader is left just after this
		/// hint, but the result always has null AcceptableNames.
		/// </summary>
		public static NotamAirspaceSearchHint Deserialize(BinaryReader reader)
		{
			AirspaceType acceptableTypeTypeValue = (AirspaceType)reader.ReadByte();
			string subType = reader.ReadString();

			byte numIdentifiers = reader.ReadByte();
			string[] identifiers = new string[numIdentifiers];

			for (int i = 0; i < identifiers.Length; i++)
				identifiers[i] = reader.ReadString();

			byte numNames = reader.ReadByte();

			for (int i = 0; i < numNames; i++)
				reader.ReadString();

			// Don't deserialize the names for now

			return new NotamAirspaceSearchHint(new NotamAirspaceTypeSearchHint(acceptableTypeTypeValue, subType), identifiers, null);
		}
	}

	public class NotamHintedReferenceToExistingAirspace : NotamReferenceToExistingAirspace
	{
		/// <summary>
		/// Builds one hint with type Unknown, which IsMatch treats as no type filter, so matching
		/// is by identifier alone. IsLegacy recognises this shape.
		/// </summary>
		public static NotamHintedReferenceToExistingAirspace LegacyFromIdentifersOnly(Notam notam, string[] identifiers)
		{
			var hint = new NotamAirspaceSearchHint(
				new NotamAirspaceTypeSearchHint(AirspaceType.Unknown, string.Empty),
				identifiers,
				null
			);

			return new NotamHintedReferenceToExistingAirspace(notam, new NotamAirspaceSearchHint[] { hint });
		}

		public bool IsLegacy
		{
			get { return searchHints.Length == 1 && searchHints[0].AcceptableType.MajorType == AirspaceType.Unknown; }
		}

		public NotamHintedReferenceToExistingAirspace(Notam notam, NotamAirspaceSearchHint[] searchHints)
			: base(notam, GraphicalNotamOriginalAction.HideOriginal)
		{
			if (searchHints == null || searchHints.Length < 1)
				throw new ArgumentException();

			this.searchHints = searchHints;
		}

		/// <summary>
		/// Searches only airspace whose clipping region lies inside the NOTAM's clipping region
		/// grown by 20 nautical miles; the loose reference uses 10.
		/// </summary>
		protected override AirspaceEntity[] MatchCore(AirspaceManager airspaceManager)
		{
			SphereRegion NotamClipping = Notam.ClippingRegion.InflateNauticalMiles(20);
			return PerformSearch(airspaceManager, NotamClipping, searchHints);
		}

		public NotamAirspaceSearchHint[] SearchHints
		{
			get { return searchHints; }
		}

		public override string Description
		{
			get
			{
				string[] stringsarray = new string[searchHints.Length];

				for (int i = 0; i < stringsarray.Length; i++)
					stringsarray[i] = searchHints[i].ToString();

				return "Reference to " + string.Join(", ", stringsarray);
			}
		}

		private NotamAirspaceSearchHint[] searchHints;

	}

	public class NotamLooseReferenceToExistingAirspace : NotamReferenceToExistingAirspace
	{
		public NotamLooseReferenceToExistingAirspace(Notam notam)
			: base(notam, GraphicalNotamOriginalAction.HideOriginal)
		{
		}

		/// <summary>
		/// Tries three patterns in turn, each only when the previous one found nothing: FIR prefix
		/// plus type code plus number, then type text plus code plus number, then type text plus a
		/// quoted identifier. Returns null when the type has no code, when nothing matches, or when
		/// PerformSearch finds nothing.
		/// </summary>
		protected override AirspaceEntity[] MatchCore(AirspaceManager airspaceManager)
		{
			string subtype;
			var airspaceType = GetAirspaceTypeFromNotam(Notam, out subtype);

			if (subtype == null)
				subtype = string.Empty;

			// We don't use the subtype yet because so much of it is obviously mischievous

			string firIdentifier = Notam.Fir.Identifier.Substring(0, 2);

			string airspaceTypeCode = null;
			string airspaceTypeText = null;


			// SPECIAL HACKS TO RECOGNISED THIRD-PARTY IMPLIED AIRSPACE TYPES
			// THAT SHOULD BE MADE EXPLICIT

			// Level could be any R or Q, e.g. LFQ11036A, LFR10458AAA
			if (airspaceType == AirspaceType.RestrictedArea && Notam.ItemE.StartsWith("TEMPORARY RESERVED AREA", System.StringComparison.InvariantCultureIgnoreCase))
			{
				airspaceTypeCode = "TRA";
				airspaceTypeText = "TEMPORARY RESERVED AREA";
			}
			else if (airspaceType == AirspaceType.Unknown && Notam.ItemE.StartsWith("MILITARY OPERATING AREA", System.StringComparison.InvariantCultureIgnoreCase))
			{
				// The derived type here is Unknown, so the final hint carries Unknown and IsMatch
				// accepts any identifier hit without a type filter.
				airspaceTypeText = "MILITARY OPERATING AREA";
				airspaceTypeCode = "(TSA|TRA)";
			}
			else
			{
				// Any other type ends the match with null, including the CtrCta type returned for
				// AC, AT and AE.
				switch (airspaceType)
				{
					case AirspaceType.DangerArea:
						airspaceTypeCode = "D";
						airspaceTypeText = "DANGER AREA";
						break;

					case AirspaceType.RestrictedArea:
						airspaceTypeCode = "(R|TSA)";
						airspaceTypeText = "RESTRICTED AREA";
						break;

					case AirspaceType.ProhibitedArea:
						airspaceTypeCode = "P";
						airspaceTypeText = "PROHIBITED AREA";
						break;

					default:
						return null;
				}
			}

			// Builds the optional separator "( |-)?". The first character is appended without a
			// bar and later ones with one, so a single space or hyphen is allowed between parts.
			char[] charsHere = new char[] { ' ', '-' };
			string betweenText = "(";

			foreach (char c in charsHere)
				betweenText += (betweenText.Length != 1 ? "|" : string.Empty) + c;

			betweenText += ")?";

			// Tested so far on:
			// 24/11/06 16:30 "RESTRICTED AREA (TEMPORARY) R205 FLIGHTS OVER THIS"
			// 4/10/07 08:57 "TEMPORARY RESERVED AREA - TRA8064 ACTIVITY WITHIN AREA"
			// 26/10/12 AND 26/10/12 18:09: "TEMPORARY RESERVED AREA - TRA67 ACTIVITY WITHIN AREA" <-- only works with case insensitivity in algorithm

			bool attachTypeText = false;
			bool attachFirIdPrefix = false;

			// Example with FIR "EG" and code "D": this matches "EGD249", "EG D249" or "EG-D-249".
			// These patterns run without RegexOptions.IgnoreCase, so case matters here, unlike the
			// prefix check below.
			string options = @"\b" + firIdentifier + betweenText + airspaceTypeCode + betweenText + @"([0-9]{1,4})([0-9A-Z]+)?\b";
			var matches = System.Text.RegularExpressions.Regex.Matches(Notam.ItemE, options);

			if (matches.Count == 0)
			{
				// Example: with text "RESTRICTED AREA" and code "(R|TSA)", "RESTRICTED AREA R205"
				// matches. The loop strips the text to "R205" and, because attachTypeText is set,
				// prefixes FIR "EG" to give "EGR205".
				options = @"\b" + airspaceTypeText + " " + airspaceTypeCode + betweenText + @"([0-9]{1,4})([0-9A-Z]+)?\b";

				matches = System.Text.RegularExpressions.Regex.Matches(Notam.ItemE, options);

				if (matches.Count > 0)
					attachTypeText = true;
			}


			// HERE THE UK FORMAT:
			// Also EGD249 in Case : 22/12/09 15:29 "Low level corridor for flint castle exercise EGD249"
			// Another: EGD239 in Case: 08/03/10 13:38 "TEMPORARY DANGER AREA EGD239 MINOR RNAV STAR CHARTS AMENDED"
			// i.e. RESERVED WORD [SPACE] QUOTED IDENTIFIER

			if (matches.Count == 0)
			{
				// Example: "DANGER AREA 'D249'" matches. After the prefix is stripped,
				// attachFirIdPrefix only makes the loop drop the surrounding quotes, giving "D249"
				// with no FIR prefix added.
				options = @"\b" + airspaceTypeText + @"\s('|"")([0-9A-Z]+)('|"")";
				matches = System.Text.RegularExpressions.Regex.Matches(Notam.ItemE, options);

				if (matches.Count > 0)
					attachFirIdPrefix = true;
			}

			if (matches.Count == 0)
			{
				return null;
			}
			else
			{
				var lookFor = new System.Collections.Generic.List<string>();

				foreach (Match match in matches)
				{
					string idValue = match.Value;

					if (idValue.StartsWith(airspaceTypeText + " ", System.StringComparison.InvariantCultureIgnoreCase))
						idValue = idValue.Substring(airspaceTypeText.Length + 1);

					if (attachFirIdPrefix)
						idValue = idValue.Substring(1, idValue.Length - 2);

					// Spaces and hyphens are removed, so "EG-D 249" becomes "EGD249".
					foreach (char c in charsHere)
						idValue = idValue.Replace(c.ToString(), string.Empty);

					// Only identifiers found by the type-text pattern get the FIR prefix, and only
					// when they do not already start with it.
					if (attachTypeText && !idValue.StartsWith(firIdentifier))
						idValue = firIdentifier + idValue;

					lookFor.Add(idValue);
				}

				if (lookFor.Count < 1)
					return null;

				SphereRegion NotamClipping = Notam.ClippingRegion.InflateNauticalMiles(10);

				// A null subtype means IsMatch never compares subtypes for this hint.
				var searchHintType = new NotamAirspaceTypeSearchHint(airspaceType, null);
				var searchHint = new NotamAirspaceSearchHint(searchHintType, lookFor.ToArray(), null);

				return PerformSearch(airspaceManager, NotamClipping, new NotamAirspaceSearchHint[] { searchHint });
			}
		}

		public override string Description
		{
			get { return "Loose Reference"; }
		}
	}
}
