/*
 * Splits a chart or plate title into runway identifiers and a cleaned place name. Parse builds the
 * instance. For approach, SID and STAR charts it first pulls the runway identifiers out of the
 * text. GeneralClean then strips a leading numeric code and a trailing ICAO marker, a
 * type-specific remover deletes the chart-type wording, and GeneralClean runs once more. If any
 * step throws, processing stops and the name keeps the value from the last step that finished.
 * Callers read the results through the properties and AppliesToRunway.
 */
using System;
using System.Collections.Generic;
using Garvelix.Aviation;
using System.Text.RegularExpressions;

namespace Garvelix.PelroZo.Briefing
{
	/// <summary>
	/// Manages looking at the name (e.g. "Waikyville RWY 34") and extracting out runway identifiers
	/// from it, and extracting a clean name e.g. "Waikyville".
	/// </summary>
	internal class AirfieldDocumentName
	{
		#region Private Fields
		
		private string originalName;
		private string cleanedName;
		/// <summary>
		/// Filled only by ApplyRunwayIdentifiers during Parse, so it stays empty for other document
		/// types or when extraction returns null.
		/// </summary>
		private List<string> appliesToRunwayIdentifiers;

		#endregion Private Fields

		#region Constructor

		private AirfieldDocumentName(string originalName)
		{
            this.originalName = originalName;
			appliesToRunwayIdentifiers = new List<string>();
		}

        #endregion Constructor

        #region Public Methods

        public bool AppliesToRunway(string runwayIdentifier)
		{
			// Exact, case-sensitive comparison, so "09L" does not match "09l" or "9L".
			return appliesToRunwayIdentifiers.Contains(runwayIdentifier);
		}

        #endregion Public Methods

        /// <summary>
		/// Parses the specified name and returns an object containing the parsing information.
		/// </summary>
		public static AirfieldDocumentName Parse(AirfieldDocumentType type, string name)
		{
			AirfieldDocumentName plateName = new AirfieldDocumentName(name);
			try
			{
				if (type == AirfieldDocumentType.InstrumentApproachChart ||
					type == AirfieldDocumentType.SidChart ||
					type == AirfieldDocumentType.StarChart)
				{
					// ExtractRunwayIdentifiers reassigns name to the text with the runway part
					// removed, so the cleaning below works on the remainder.
					plateName.ApplyRunwayIdentifiers(ExtractRunwayIdentifiers(name, out name));
				}

				name = GeneralClean(name);

				if (type == AirfieldDocumentType.InstrumentApproachChart)
				{
					name = RemoveInstrumentApproachChartText(name);
				}
				else if (type == AirfieldDocumentType.SidChart)
				{
					name = RemoveSidChartText(name);
				}
				else if (type == AirfieldDocumentType.StarChart)
				{
					name = RemoveStarChartText(name);
				}

				// Second pass, because removing chart wording can leave a new leading code or
				// trailing ICAO marker.
				name = GeneralClean(name);
			}
			catch
			{
			}

			// After a swallowed exception this is the partly cleaned title rather than null.
			plateName.cleanedName = name;

			return plateName;
		}
		public string OriginalName
		{
			get { return originalName; }
		}
		public string CleanedName
		{
			get { return cleanedName; }
		}
		public List<string> RunwayIdentifiers
		{
			get { return appliesToRunwayIdentifiers; }
		}

		private void ApplyRunwayIdentifiers(string[] strings)
		{
			if (strings != null)
				appliesToRunwayIdentifiers.AddRange(strings);
		}

		/// <summary>
		/// Dropped between words in the chart patterns, so "STAR-ICAO", "STAR ICAO" and "STAR -
		/// ICAO" all match.
		/// </summary>
		private static string DelimitersRegex = @"(( )|( - )|(-))";

		private static string GeneralClean(string title)
		{
			// Sometimes it's in the form "01-1 AERODROME NAME STUFF"
			if (title.IndexOf(' ') != -1)
			{
				// Example: "01-1 WAIKYVILLE" gives "01-1", which is all digits and punctuation, so
				// the title becomes "WAIKYVILLE". A leading space gives an empty first word, which
				// also passes the loop, so that one space is dropped.
				string possibleId = title.Substring(0, title.IndexOf(' '));
				bool allDigitsPunctuation = true;
				for (int i = 0; i < possibleId.Length; i++)
				{
					if (!char.IsDigit(possibleId, i) && !char.IsPunctuation(possibleId, i))
					{
						allDigitsPunctuation = false;
						break;
					}
				}
				if (allDigitsPunctuation)
				{
					title = title.Substring(possibleId.Length + 1);
				}
			}

			// And sometimes it ends with -ICAO or " ICAO"
			if (title.EndsWith("-ICAO"))
			{
				// 5 is the length of both "-ICAO" and " ICAO". The EndsWith checks are
				// case-sensitive.
				title = title.Substring(0, title.Length - 5).Trim();
			}
			else if (title.EndsWith(" ICAO"))
			{
				title = title.Substring(0, title.Length - 5).Trim();
			}

			return title;
		}
		public static string RemoveStarChartText(string title)
		{
			// "(STAR)" is 6 characters long, hence idx + 6.
			int idx = title.IndexOf("(STAR)");
			if (idx != -1)
			{
				title = ReassembleUnmatchedParts(title.Substring(0, idx), title.Substring(idx + 6));
			}

			// Matches "arrival routes instrument" wording, plural "STARS", or "STAR" with an
			// optional ICAO suffix. Only the first match is removed, and a title that ends up
			// empty becomes the generic chart name.
			MatchCollection collection1 = Regex.Matches(title, @"\b(ICAO" + DelimitersRegex + ")?((Standard" + DelimitersRegex + ")?arrival routes instrument(" + DelimitersRegex + "ICAO)?)|\\b(STARS)\\b|\\b(STAR(" + DelimitersRegex + "ICAO)?)\\b", RegexOptions.IgnoreCase);
			if (collection1.Count >= 1)
			{
				string newTitle = ReassembleUnmatchedParts(title, collection1[0]);
				if (newTitle.Length == 0)
					return "Instrument Arrival Routes Chart";

				return newTitle;
			}

			// Fallback for "arrival Chart instrument" wording, tried only when the first pattern
			// found nothing.
			MatchCollection collection2 = Regex.Matches(title, @"\b(ICAO" + DelimitersRegex + ")?((Standard" + DelimitersRegex + ")?arrival Chart" + DelimitersRegex + "instrument(" + DelimitersRegex + "ICAO)?)|\\b(STAR(" + DelimitersRegex + "ICAO)?)\\b", RegexOptions.IgnoreCase);
			if (collection2.Count >= 1)
			{
				string newTitle = ReassembleUnmatchedParts(title, collection2[0]);
				if (newTitle.Length == 0)
					return "Instrument Arrival Routes Chart";

				return newTitle;
			}

			return title;
		}
		public static string RemoveSidChartText(string title)
		{
			// "(SID)" is 5 characters long, hence idx + 5.
			int idx = title.IndexOf("(SID)");
			if (idx != -1)
			{
				title = ReassembleUnmatchedParts(title.Substring(0, idx), title.Substring(idx + 5));
			}

			MatchCollection collection1 = Regex.Matches(title, @"\b(ICAO" + DelimitersRegex + ")?((Standard" + DelimitersRegex + ")?instrument Departure Chart(" + DelimitersRegex + "ICAO)?)|(SID(" + DelimitersRegex + "ICAO)?)\\b", RegexOptions.IgnoreCase);
			if (collection1.Count >= 1)
			{
				string newTitle = ReassembleUnmatchedParts(title, collection1[0]);
				if (newTitle.Length == 0)
					return "Instrument Departure Chart";

				return newTitle;
			}

			MatchCollection collection2 = Regex.Matches(title, @"\b(ICAO" + DelimitersRegex + ")?((Standard" + DelimitersRegex + ")?Departure Chart" + DelimitersRegex + "instrument(" + DelimitersRegex + "ICAO)?)|(SID(" + DelimitersRegex + "ICAO)?)\\b", RegexOptions.IgnoreCase);
			if (collection2.Count >= 1)
			{
				string newTitle = ReassembleUnmatchedParts(title, collection2[0]);
				if (newTitle.Length == 0)
					return "Instrument Departure Chart";

				return newTitle;
			}

			return title;
		}
        public static string RemoveInstrumentApproachChartText(string title)
        {
	        // Example: "WAIKYVILLE INSTRUMENT APPROACH CHART" becomes "WAIKYVILLE", while a title
	        // of just "IAC" becomes "Instrument Approach Chart".
	        MatchCollection collection1 = Regex.Matches(title, @"\b(ICAO" + DelimitersRegex + ")?(INSTRUMENT APPROACH CHART(" + DelimitersRegex + "ICAO)?)|(IAC(" + DelimitersRegex + "ICAO)?)\\b", RegexOptions.IgnoreCase);
			if (collection1.Count >= 1)
			{
				string newTitle = ReassembleUnmatchedParts(title, collection1[0]);
				if (newTitle.Length == 0)
					return "Instrument Approach Chart";

				return newTitle;
			}
			
			return title;
        }		
		private static string ReassembleUnmatchedParts(string text, Match m)
		{
            string partBefore = text.Substring(0, m.Index);
            string partAfter = text.Substring(m.Index + m.Length);
			return ReassembleUnmatchedParts(partBefore, partAfter);
		}
		private static string ReassembleUnmatchedParts(string partBefore, string partAfter)
		{
			bool addGap = true;
			// The punctuation check runs on the untrimmed part. ", NORTH" joins as "WAIKYVILLE,
			// NORTH", but " , NORTH" starts with a space and so gets a gap.
			if (partAfter.Length == 0 || char.IsPunctuation(partAfter, 0))
			{
				addGap = false;
			}

			return (partBefore.Trim() + (addGap ? " " : string.Empty) + partAfter.Trim()).Trim();
		}

		/// <summary>
		/// Extracts runway identifiers from the specified text, and writes the remainder (i.e. where
		/// identifiers are removed) into remainingText. Identifiers prefixed with "RWY" or "RUNWAY"
		/// are looked for first; failing that, a single bare runway number such as 09L is detected.
		/// </summary>
		public static string[] ExtractRunwayIdentifiers(string text, out string remainingText)
		{
			remainingText = text;
			
			// Exactly one prefixed match is required. Two or more return null and leave
			// remainingText as the input.
			MatchCollection collection1 = Regex.Matches(text, @"\b((RWY)|(RUNWAY))( )?([0-9]{2})(R|L|C)?(/([0-9]{2})(R|L|C)?)?\b", RegexOptions.IgnoreCase);
			if (collection1.Count == 1)
			{
				remainingText = ReassembleUnmatchedParts(text, collection1[0]);
				string matched = collection1[0].Value;
				// Example: "RWY 16L/34R" keeps "16L/34R" after the space, which the slash check
				// then splits into "16L" and "34R".
				if (matched.IndexOf(' ') != -1)
				{
					matched = matched.Substring(matched.IndexOf(' ') + 1);
				}
				else if (matched.StartsWith("RWY", StringComparison.InvariantCultureIgnoreCase))
				{
					matched = matched.Substring("RWY".Length);
				}

				if (matched.IndexOf('/') != -1)
				{
					return new string[] { matched.Substring(0, matched.IndexOf('/')), matched.Substring(matched.IndexOf('/') +1)};
				}
				else
				{
					return new string[] { matched };
				}
			}
			else if (collection1.Count > 1)
			{
				return null;
			}

			// Used only when no prefixed match exists. This pattern is case-sensitive, so "09l" is
			// ignored. Example: "WAIKYVILLE 09L" returns ["09L"] with remainder "WAIKYVILLE". No
			// bare number, or several, returns null.
			MatchCollection collection2 = Regex.Matches(text, @"\b([0-9]{2})(R|L|C)?\b");
			if (collection2.Count == 1)
			{
				remainingText = ReassembleUnmatchedParts(text, collection2[0]);
				return new string[] { collection2[0].Value };
			}

			return null;
		}
	}
}
