using System;
using System.Collections.Generic;
using Garvelix.Mapping;
using System.Text.RegularExpressions;

namespace Garvelix.Aviation.Managers
{
	/// <summary>
	/// Represents a NOTAM that references a military training area, but which does not give its identifier 
	/// explicitly.
	/// <para/>
	/// The notam must be "strong", by defintion, in that in in an RD, RP or RR NOTAM which whould otherwise 
	/// appear without context. Other NOTAMS (e.g. RM, RT) would normally be lost without this.
	/// </summary>
	public class NotamLooseReferenceToExistingAirspace : NotamReferenceToExistingAirspace
	{
		/// <summary>
		/// Stores no identifiers. They are worked out from the item E text each time MatchCore
		/// runs.
		/// </summary>
		public NotamLooseReferenceToExistingAirspace(Notam notam)
			: base(notam, GraphicalNotamOriginalAction.HideOriginal)
		{ }

		/// <summary>
		/// Explicitly resolves the correct airspace entity
		/// </summary>
		protected override AirspaceEntity[] MatchCore(AirspaceManager airspaceManager)
		{
			AirspaceType airspaceType;
			string subType;

			// Get the airspace type we search for
			airspaceType = GetAirspaceTypeFromNotam(Notam, out subType);

			// If the subtype was not set, set it to empty string
			if (subType == null)
				subType = string.Empty;

			// Get the referring state identifier
			string stateCode = Notam.Fir.Identifier.Substring(0, 2);

			// Select identifier match and military textual match
			string identifierMatch = null;
			string militaryTextMatch = null;

			if (airspaceType == AirspaceType.RestrictedArea && Notam.ItemE.StartsWith("TEMPORARY RESERVED AREA", StringComparison.InvariantCultureIgnoreCase))
			{
				// This may be a TRA as referred to by an RR notam
				identifierMatch = "TRA";
				militaryTextMatch = "TEMPORARY RESERVED AREA";
			}
			else if (airspaceType == AirspaceType.Unknown && Notam.ItemE.StartsWith("MILITARY OPERATING AREA", StringComparison.InvariantCultureIgnoreCase))
			{
				// Military operating area, which might be referring to a TRA or TSA (fall back prefered)
				militaryTextMatch = "MILITARY OPERATING AREA";
				identifierMatch = "(TSA|TRA)";
			}
			else
			{
				switch (airspaceType)
				{
					case AirspaceType.DangerArea:
						identifierMatch = "D";
						militaryTextMatch = "DANGER AREA";
						break;
					case AirspaceType.RestrictedArea:
						identifierMatch = "(R|TSA)";
						militaryTextMatch = "RESTRICTED AREA";
						break;
					case AirspaceType.ProhibitedArea:
						identifierMatch = "P";
						militaryTextMatch = "PROHIBITED AREA";
						break;
					default:
						// Cannot be resolved
						return null;
				}
			}

			// Identifier sections can be separated by particular characters or not separated at all.
			// Create a subexression for these optional alternatives.
			char[] separators = new char[] { ' ', '-' };
			// This builds "( |-)?", an optional single space or hyphen between identifier parts.
			string sspec = "(";
			foreach (char c in separators)
				sspec += (sspec.Length != 1 ? "|" : string.Empty) + c;
			sspec += ")?";

			bool identifierHadMilitaryTextPrefix = false;
			bool identifierHadMilitaryTextPostfix = false;

			// Search the item E for matches
			string pattern = @"\b" + stateCode + sspec + identifierMatch + sspec + @"([0-9]{1,4})([0-9A-Z]+)?\b";
			MatchCollection matches = Regex.Matches(Notam.ItemE, pattern);

			if (matches.Count == 0)
			{
				// Try prefixing it with "DANGER AREA" etc. and separating it out further
				pattern = @"\b" + militaryTextMatch + @" " + identifierMatch + sspec + @"([0-9]{1,4})([0-9A-Z]+)?\b";
				matches = Regex.Matches(Notam.ItemE, pattern);
				if (matches.Count != 0)
					identifierHadMilitaryTextPrefix = true;
			}
			if (matches.Count == 0)
			{
				// Try suffixing it with quote marks
				pattern = @"\b" + militaryTextMatch + @"\s('|"")([0-9A-Z]+)('|"")";
				matches = Regex.Matches(Notam.ItemE, pattern);
				if (matches.Count != 0)
					identifierHadMilitaryTextPostfix = true;
			}

			if (matches.Count == 0)
				return null;

			// Map the matches down to their identifier value contents
			List<string> identifierList = new List<string>();
			foreach (Match m in matches)
			{
				string m2 = m.Value;

				// Strip any preceding text
				if (m2.StartsWith(militaryTextMatch + " ", StringComparison.InvariantCultureIgnoreCase))
					m2 = m2.Substring(militaryTextMatch.Length + 1);

				// Strip any quotation marks
				if (identifierHadMilitaryTextPostfix)
					m2 = m2.Substring(1, m2.Length - 2);

				// Remove any separators
				foreach (char c in separators)
					m2 = m2.Replace(c.ToString(), string.Empty);

				// Add the state code prefix if it was missing
				if (identifierHadMilitaryTextPrefix)
				{
					// It was "DANGER AREA D146", giving D146, so the state code is put in front of it
					if (!m2.StartsWith(stateCode))
						m2 = stateCode + m2;
				}

				identifierList.Add(m2);
			}

			if (identifierList.Count < 1)
				return null;

			// Big margin to account for NOTAMs being specified for circular things off-region
			// Allow airspaces up to 10 NM outside the NOTAM (diameter of 20)
			SphereRegion searchRegion = Notam.ClippingRegion.InflateNauticalMiles(10);

			// SubType is null, so IsMatch never compares subtypes for loose references.
			NotamAirspaceTypeSearchHint typeHint = new NotamAirspaceTypeSearchHint(airspaceType, null);
			NotamAirspaceSearchHint hint = new NotamAirspaceSearchHint(
				typeHint,
				identifierList.ToArray(),
				null);
			return NotamHintedReferenceToExistingAirspace.PerformSearch(airspaceManager,
				searchRegion, new NotamAirspaceSearchHint[] { hint });
		}

		public override string Description
		{
			get { return "Loose Reference"; }
		}
	}
}
