/*
 * Finds coordinates, distances, frequencies, altitudes and vertical limits in free text with
 * regular expressions, and turns them into numbers or positions. The main path is
 * GetCoordinateGroupsFromText. It first runs FindCleanCoordinateMatches, which normalises each hit
 * with CleanCoordinate and parses it. It then passes the matches to
 * GetCoordinateGroupsFromMatches, which splits them into closed polygons. Any failure empties the
 * result and adds a warning to the ScrapingParameters passed in.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Scraping
{
	static class ScrapingUtilities
	{
		/// <summary>
		/// These pattern strings are built once by the static constructor and are shared by every
		/// method below. Callers combine them with word boundaries (\b) or separators.
		/// </summary>
		public static string latitudeNumbers;
		public static string longitudeNumbers;
		public static string latitudeMatch;
		public static string longitudeMatch;
		public static string distanceMatch;
		
		static ScrapingUtilities()
		{
			string optionalDegreeSymbol = @"( )?(º|°|°)?( )?";
			string optionalMinuteSymbol = @"( )?(’|'|’)?( )?";
			string optionalSecondSymbol = @"( )?(”|""|''|’’)?( )?";
			// A latitude has two degree digits and two minute digits with an optional decimal
			// part. Two seconds digits, whose decimal part may use '.' or ',', are optional. Each
			// unit symbol and the spaces around it are optional.
			latitudeNumbers = @"([0-9]{2})" + optionalDegreeSymbol + @"([0-9]{2})(\.[0-9]{1,4})?" + 
				optionalMinuteSymbol + @"(([0-9]{2})((\.|,)[0-9]{1,5})?)?" + optionalSecondSymbol;
			// A longitude follows the same layout but allows two or three degree digits.
			longitudeNumbers = @"([0-9]{2,3})" + optionalDegreeSymbol + @"([0-9]{2})(\.[0-9]{1,4})?" + 
				optionalMinuteSymbol + @"(([0-9]{2})((\.|,)[0-9]{1,5})?)?" + optionalSecondSymbol;

			// The hemisphere letter may come before or after the digits. Matching is
			// case-sensitive unless the caller passes IgnoreCase.
			latitudeMatch = @"((N|S)( )?" + latitudeNumbers + @"|" + latitudeNumbers + @"( )?(N|S))";
			longitudeMatch = @"((E|W)( )?" + longitudeNumbers + @"|" + longitudeNumbers + @"( )?(E|W))";

			// A number with an optional decimal part (written with '.' or ','), then an optional
			// space, then a unit.
			distanceMatch = @"([0-9]{1,4}(\.|\,))?([0-9]{1,4})( )?(NM|NMS|NAUTICAL MILES|M|METRES|KM)";
		}
	
		/// <summary>
		/// Returns NaN when no distance is found or it cannot be parsed. Metres and kilometres are
		/// converted to nautical miles. NM, NMS and NAUTICAL MILES values are returned as read.
		/// </summary>
		public static double ScrapeDistance(string p)
		{
			Match m = Regex.Match(p, @"\b" + distanceMatch + @"\b", RegexOptions.IgnoreCase);
			if (m.Success == false)
				return double.NaN;

			// find index of where digits end, and so distance starts
			int digitEnd = m.Value.Length - 1;
			// The scan walks back from the end of the match to the last digit, which splits the
			// number from the unit. For example, "12,5 KM" splits into "12,5" and "KM".
			while (digitEnd > 0 && !Char.IsDigit(m.Value, digitEnd))
				digitEnd--;

			string distance = m.Value.Substring(0, digitEnd + 1);
			string distanceType = m.Value.Substring(digitEnd + 1).Trim();
			distance = distance.Replace(',', '.');

			double d;
			if (double.TryParse(distance, NumberStyles.Float, CultureInfo.InvariantCulture, out d) == false)
				return double.NaN;
			// The unit is compared without regard to case, because the regex ran with IgnoreCase.
			// For example, 3704 M gives 2, and 12.5 KM gives about 6.75.
			if (StringComparer.InvariantCultureIgnoreCase.Compare(distanceType, "M") == 0 ||
				StringComparer.InvariantCultureIgnoreCase.Compare(distanceType, "METRES") == 0)
			{
				d /= 1852;
				return d;
			}
			else if (StringComparer.InvariantCultureIgnoreCase.Compare(distanceType, "KM") == 0)
			{
				d *= 0.539956803;
				return d;
			}
			return d;
		}
		
		public static int[] FindNauticalMileMatches(string data)
		{
			// Matches one to three digits followed by an uppercase "NM", with or without a space
			// between them.
			MatchCollection ms = Regex.Matches(data, @"\b([0-9]{1,3})( )?NM\b");
			int[] numbers = new int[ms.Count];
			for (int i = 0; i != ms.Count; ++i)
			{
				string nmString = ms[i].Value;
				// Dropping the final two characters removes "NM", and Trim removes any space, so
				// "25 NM" yields 25. The regex guarantees that the parse succeeds.
				numbers[i] = int.Parse(nmString.Substring(0, nmString.Length - 2).Trim(), CultureInfo.InvariantCulture);
			}
			return numbers;
		}

		public static decimal[] FindFrequencyMatches(string data)
		{
			// The number needs exactly three whole digits and one to three decimals. For example,
			// "118.75" yields 118.75, while "118" alone is not matched.
			MatchCollection ms = Regex.Matches(data, @"\b([0-9]{3})(\.[0-9]{1,3})\b");
			decimal[] numbers = new decimal[ms.Count];
			for (int i = 0; i != ms.Count; ++i)
			{
				string numberString = ms[i].Value;
				numbers[i] = decimal.Parse(numberString, CultureInfo.InvariantCulture);
			}
			return numbers;
		}

		
		/// <summary>
		/// Finds any matches for altitude (in feet or metres), and returns values in feet.
		/// </summary>
		public static float[] FindAltitudeMatches(string data)
		{
			// The unit must be all uppercase or all lowercase, so "Ft" is not matched.
			MatchCollection ms = Regex.Matches(data, @"\b([0-9]{1,5})(\.[0-9]{1,4})?( )?(FT|ft|M|m)\b");
			float[] numbers = new float[ms.Count];
			for (int i = 0; i != ms.Count; ++i)
			{
				string numberString = ms[i].Value;

				bool isMetre = false;
				// The unit suffix is removed before parsing, because float.Parse rejects letters.
				if (numberString.EndsWith("FT", StringComparison.InvariantCultureIgnoreCase))
					numberString = numberString.Substring(0, numberString.Length - 2).Trim();
				else if (numberString.EndsWith("M", StringComparison.InvariantCultureIgnoreCase))
				{
					numberString = numberString.Substring(0, numberString.Length - 1).Trim();
					isMetre = true;
				}

				numbers[i] = float.Parse(numberString, CultureInfo.InvariantCulture);
				// A metre value is divided by the feet-to-metre factor, so 100 m becomes about
				// 328.08.
				if (isMetre)
					numbers[i] /= 0.3048f;
			}
			return numbers;
		}

		public static EarthPosition[] ConvertCoordinateMatches(CoordinateScrapingMatch[] matches)
		{
			EarthPosition[] positions = new EarthPosition[matches.Length];
			for (int i = 0; i != positions.Length; ++i)
				positions[i] = matches[i].Position;
			return positions;
		}
		
		public static CoordinateScrapingMatch[] FindCleanCoordinateMatches(string data)
		{ 
			return FindCleanCoordinateMatches(data, true); // Default to handling separated latitudes and longitudes
		}

		/// <summary>
		/// The result is empty unless every match parses. Combined latitude-longitude pairs are
		/// tried first. Separate latitudes and longitudes are used only when no pair is found at
		/// all.
		/// </summary>
		public static CoordinateScrapingMatch[] FindCleanCoordinateMatches(string data, bool allowSeparatedLatLons)
		{ 
			MatchCollection ms = FindCoordinateMatches(data);
			// Support the instances of Latitude and Longitude being specified separately
			if (ms.Count == 0)
			{
				MatchCollection latitudeMatches = Regex.Matches (data, @"\b" + latitudeMatch + @"\b");                
				MatchCollection longitudeMatches = Regex.Matches (data, @"\b" + longitudeMatch + @"\b");                
				// Separate latitudes and longitudes are paired by their order in the text. This
				// requires equal, non-zero counts, otherwise the method returns empty.
				bool matchesOkay = latitudeMatches.Count != 0 && longitudeMatches.Count == latitudeMatches.Count;
				if (matchesOkay && allowSeparatedLatLons)
				{
					CoordinateScrapingMatch[] separatedLatLonMatches = new CoordinateScrapingMatch[latitudeMatches.Count];
					for (int i = 0; i != latitudeMatches.Count; ++i)
					{
						int startIndex, length;
						// Check to see where the longitude match is relative to the latitude match
						if (longitudeMatches[i].Index + longitudeMatches[i].Length <= latitudeMatches[i].Index)
						{
							// The stored span covers both parts, whichever comes first. If the two
							// matches overlap, the whole result is empty.
							startIndex = longitudeMatches[i].Index;
							length = latitudeMatches[i].Index + latitudeMatches[i].Value.Length - longitudeMatches[i].Index;
						}
						else if (latitudeMatches[i].Index + latitudeMatches[i].Length <= longitudeMatches[i].Index)
						{
							startIndex = latitudeMatches[i].Index;
							length = longitudeMatches[i].Index + longitudeMatches[i].Value.Length - latitudeMatches[i].Index;
						}
						else
							return new CoordinateScrapingMatch[] { };
				
						// The text is always rebuilt as latitude then longitude, whatever order
						// the source used.
						EarthPosition pos = EarthPosition.ParseForgiving(CleanCoordinate(latitudeMatches[i].Value + " " + longitudeMatches[i].Value));
						separatedLatLonMatches[i] = new CoordinateScrapingMatch(pos, startIndex, length);
						// A value equal to EarthPosition.Unknown counts as a parse failure and
						// discards every match.
						if (pos == EarthPosition.Unknown)
							return new CoordinateScrapingMatch[] { };
					}
					return separatedLatLonMatches;
				}
			}
			
			// This point is reached with no pairs when separation is disallowed or the counts
			// differ, and the method then returns empty.
			if (ms.Count == 0)
				return new CoordinateScrapingMatch[] { };
			
			CoordinateScrapingMatch[] returnMatches = new CoordinateScrapingMatch[ms.Count];
			for (int i = 0; i != ms.Count; ++i)
			{
				EarthPosition pos = EarthPosition.ParseForgiving(CleanCoordinate(ms[i].Value));
				returnMatches[i] = new CoordinateScrapingMatch(pos, ms[i].Index, ms[i].Value.Length);
				if (pos == EarthPosition.Unknown)
					return new CoordinateScrapingMatch[] { };
			}
			return returnMatches;
		}
		
		/// <summary>
		/// Returns any matches for various vertical position types, including any altitudes,
		/// flight levels, or general markings like GND, SFC, MSL, or UNL.
		/// </summary>
		public static MatchCollection FindVerticalPositionMatches(string data)
		{
			// The metre alternative comes before the foot alternative, and bare SFC, GND, UNL and
			// MSL come last.
			string flightLevelMatch	= @"(FL( )?([0-9]{2,3}))";
			string footMatch		= @"(([0-9]{2,5})( )?((FT AGL)|(FT ASFC)|(FT AMSL)|(FT MSL)|FT|AMSL|MSL|AGL))";
			string metreMatch		= @"(([0-9]{2,5})( )?((M AGL)|(M ASFC)|(M AMSL)|(M MSL)|M))";
			
			// The input is upper-cased first, so the case-sensitive unit patterns still match
			// lower-case text. Match values come back in upper case.
			return Regex.Matches(data.ToUpperInvariant(), @"\b(" + flightLevelMatch + @"|" + metreMatch + @"|" + footMatch + @"|SFC|GND|UNL|MSL)\b");
		}

		/// <summary>
		/// Cleans up a vertical position. Changing FT AGL to AGL, specifically, for backwards compatibility,
		/// and removal of spaces for FL's, etc.
		/// </summary>
		public static string CleanVerticalPosition(string data)
		{
			// For example, "fl 125" becomes "FL125".
			if (data.StartsWith("FL", StringComparison.InvariantCultureIgnoreCase))
				return data.ToUpper(CultureInfo.InvariantCulture).Replace(" ", string.Empty);
			
			// For example, "5000 FT AGL" and "5000 FT ASFC" both become "5000 AGL". Other inputs
			// are returned unchanged.
			if (data.EndsWith("FT AGL", StringComparison.InvariantCultureIgnoreCase))
				data = data.Substring(0, data.Length - 6).Trim() + " AGL";
			if (data.EndsWith("FT ASFC", StringComparison.InvariantCultureIgnoreCase))
				data = data.Substring(0, data.Length - 7).Trim() + " AGL";
			return data;
		}
		
		
		public static MatchCollection FindCoordinateMatches(string data)
		{
			// Up to one comma or hyphen, with optional whitespace around it, may separate the
			// latitude from the longitude.
			string fullString = @"\b" + latitudeMatch + @"(\s*)?(,|-)?(\s*)?" + longitudeMatch + @"\b";
			MatchCollection ms = Regex.Matches(data, fullString);
			return ms;
		}
		
		/// <summary>
		/// Reduces a matched coordinate to a compact form: latitude, one space, then longitude. The
		/// input must be at least three characters long.
		/// </summary>
		public static string CleanCoordinate(string originalCoordinate)
		{
			// Remove any comma from the latitude minutes in cleaning
			originalCoordinate = originalCoordinate.Replace("N,", "N^").Replace("S,", "S^").Replace(",", ".").Replace("N^", "N,").Replace("S^", "S,");
			
			// Store whether the input is small (i.e. an L sheet)
			bool originalIsSmall = originalCoordinate[2] == ' ';

			string cleanString = string.Empty;
			for (int i = 0; i != originalCoordinate.Length; ++i)
			{
				// Only digits, the letters N, S, E and W, and '.' are kept. Spaces, unit symbols
				// and commas are removed.
				if (Char.IsDigit(originalCoordinate, i) ||
					originalCoordinate[i] == 'N' ||
					originalCoordinate[i] == 'S' ||
					originalCoordinate[i] == 'E' ||
					originalCoordinate[i] == 'W' ||
					originalCoordinate[i] == '.')
				{
					cleanString = cleanString + originalCoordinate[i];
				}
			}
			
			// If North or South is on the end, it needs to go into the middle
			if (cleanString.EndsWith("E") || cleanString.EndsWith("W"))
			{
				// When the letters come after the digits, the space goes after the N or S. For
				// example, "5130N00120W" becomes "5130N 00120W".
				int nsIndex = cleanString.IndexOfAny(new char[] { 'N', 'S' });
				if (nsIndex != -1)
					cleanString = cleanString.Substring(0, nsIndex + 1) + " " + cleanString.Substring(nsIndex + 1);
			}
			else
			{
				// When the letters come first, the space goes before the E or W. For example,
				// "N5130.5W00120" becomes "N5130.5 W00120".
				int ewIndex = cleanString.IndexOfAny(new char[] { 'E', 'W' });
				if (ewIndex != -1)
					cleanString = cleanString.Substring(0, ewIndex) + " " + cleanString.Substring(ewIndex);
			}
			
			// Pull together columns separated by a dot
			int indexOf = cleanString.IndexOf(' ');
			// A '.' left in front of the space is removed, so the latitude does not end with a
			// dangling decimal point.
			if (indexOf > 0 && cleanString[indexOf - 1] == '.')
			{
				cleanString = cleanString.Substring(0, indexOf - 1) + cleanString.Substring(indexOf);
			}
			indexOf = cleanString.IndexOf(' ');
			
			if (indexOf > 0)
			{
				string longString = cleanString.Substring(indexOf + 1);
				// A seven-character longitude gets a '0' after its leading 'E', or in front when
				// the 'E' is last. For example, "E123456" becomes "E0123456".
				if (longString.Length == 7 && longString[6] == 'E')
					cleanString = cleanString.Substring(0, indexOf + 1) + "0" + longString;
				else if (longString.Length == 7 && longString[0] == 'E')
					cleanString = cleanString.Substring(0, indexOf + 2) + "0" + longString.Substring(1);
			}

			int spaceOne = cleanString.IndexOf(' ');
			int spaceTwo = cleanString.Length - spaceOne - 1;
			// The first two characters are dropped only when the input had a space at index 2 and
			// the latitude part is exactly one character longer than the longitude part.
			if (spaceOne != spaceTwo - 1 && originalIsSmall && (spaceOne - 2) == spaceTwo - 1)
			{
				// Support 1:250K charts' "57 50 N  67 30 W"
				cleanString = cleanString.Substring(2);
			}
			
			return cleanString;
		}
		
		public static bool ContainsStateBoundaries(string text)
		{		
			// Newlines become spaces and runs of spaces are collapsed, so a phrase that is split
			// across lines still matches.
			text = text.Replace("\r\n", " ").Replace("\n", " ");
			while (text.IndexOf("  ") != -1)
				text = text.Replace("  ", " ");
			if (text.IndexOf("STATE BOUNDARY", StringComparison.InvariantCultureIgnoreCase) != -1)
				return true;
			if (text.IndexOf("STATE BORDER", StringComparison.InvariantCultureIgnoreCase) != -1)
				return true;
			return false;
		}
		
		public static bool ContainsArcsOrStateBoundaries(string text)
		{		
			text = text.Replace("\r\n", " ").Replace("\n", " ");
			while (text.IndexOf("  ") != -1)
				text = text.Replace("  ", " ");

			try
			{
				// "ARC" must be an uppercase whole word. The other phrases are matched in any
				// case.
				if (Regex.Matches(text, @"\b(ARC)\b").Count != 0)
					return true;
				if (text.IndexOf("CLOCKWISE", StringComparison.InvariantCultureIgnoreCase) != -1)
					return true;
				if (text.IndexOf("STATE BOUNDARY", StringComparison.InvariantCultureIgnoreCase) != -1)
					return true;
				if (text.IndexOf("STATE BORDER", StringComparison.InvariantCultureIgnoreCase) != -1)
					return true;
			}
			catch(NullReferenceException)
			{
				return true;
			}
			return false;
		}
		

		
		/// <summary>
		/// Walks the matches, starting from the last. The last match is removed when it is a
		/// bracketed circle centre followed by " RADIUS".
		/// </summary>
		public static CoordinateGroup[] GetCoordinateGroupsFromMatches(string originalText, CoordinateScrapingMatch[] matches, ScrapingParameters p)
		{
			List<CoordinateGroup> groups = new List<CoordinateGroup>();
			for (int i = matches.Length - 1; i >= 0; --i)
			{
				string leftText, rightText;
				if (matches[i].IsBracketed(originalText, out leftText, out rightText))
				{
					if (i == matches.Length - 1 && leftText.Length == 0 && rightText.StartsWith(" RADIUS", StringComparison.InvariantCultureIgnoreCase))
					{
						List<CoordinateScrapingMatch> temporary = new List<CoordinateScrapingMatch>(matches);
						temporary.RemoveAt(i);
						matches = temporary.ToArray();
					}
				}
			}
			
			if (matches.Length == 0)
			{
				p.AddWarning("No coordinates found.");
				return new CoordinateGroup[] {};
			}
			int groupBegin = 0;
			// A group closes when a later match repeats the group's first position. For example,
			// the positions A B C A D E F D give [A,B,C,A] and [D,E,F,D].
			for (int i = 1; i < matches.Length; ++i)
			{
				if (matches[i].Position == matches[groupBegin].Position)
				{
					List<CoordinateScrapingMatch> matchesThisGroup = new List<CoordinateScrapingMatch>();
					for (int matchIndex = groupBegin; matchIndex <= i; ++matchIndex)
						matchesThisGroup.Add(matches[matchIndex]);
					
					groups.Add(new CoordinateGroup(originalText, matchesThisGroup.ToArray(), groupBegin == 0));
					
					// The extra ++i, together with the loop's own ++i, makes the next check start
					// one past the new groupBegin. This way a group's first match is never
					// compared with itself.
					groupBegin = i + 1;
					++i;
				}
			}
			
			// When no closing point is found, the whole list becomes one open polygon if that is
			// allowed. A copy of the first position, with zero length, is added after the last
			// match to close it.
			if (groups.Count == 0 && groupBegin == 0 && matches.Length >= 3 && p.AllowOpenPolygons)
			{
				List<CoordinateScrapingMatch> matchesThisGroup = new List<CoordinateScrapingMatch>();
				for (int matchIndex = groupBegin; matchIndex < matches.Length; ++matchIndex)
					matchesThisGroup.Add(matches[matchIndex]);
				matchesThisGroup.Add(new CoordinateScrapingMatch(matches[0].Position, matches[matches.Length - 1].Index + matches[matches.Length - 1].Length, 0));

				groups.Add(new CoordinateGroup(originalText, matchesThisGroup.ToArray(), true));

				groupBegin = matches.Length;

				// A warning can still be added even though this group is returned.
				if (p.WarnAboutOpenPolygons)
					p.AddWarning("Polygon was not closed.");
			}
			
			if (groups.Count == 0)
			{
				// Unclosed polygon
				p.AddWarning("Polygon was not closed.");
				return new CoordinateGroup[] {};
			}
			
			// Only one match may be left over. It is ignored when it repeats the last closing
			// position, or when it lies inside the single closed polygon. Any other leftover fails
			// the whole parse.
			if (groupBegin < matches.Length)
			{
				CoordinateGroup lastGroup = groups[groups.Count - 1];
				if (groupBegin == matches.Length - 1 &&
					matches[groupBegin].Position == lastGroup.CoordinateMatches[lastGroup.CoordinateMatches.Length - 1].Position)
				{
					// do nothing.
				}
				else if (groups.Count == 1 && groupBegin == matches.Length - 1 &&
				         GroupIsPolygonAndContainsPosition(groups[0], matches[groupBegin].Position))
				{
					// If the group is a polygon, and this point is inside the polygon, ignore it.
				}
				else
				{
					// Unclosed polygon
					p.AddWarning("Polygon was not closed.");
					return new CoordinateGroup[] {};
				}
			}
			
			// Each group must hold at least three matches, counting the closing repeat, so [A,B,A]
			// just passes.
			foreach (CoordinateGroup c in groups)
			{
				if (c.CoordinateMatches.Length < 3)
				{
					p.AddWarning("Not enough coordinates in group.");
					return new CoordinateGroup[] {};
				}
			}
				
			return groups.ToArray();
		}
		
		/// <summary>
		/// The group counts as a polygon only when its first and last positions are equal. The
		/// point test is applied only after that.
		/// </summary>
		private static bool GroupIsPolygonAndContainsPosition(CoordinateGroup coordinateGroup, EarthPosition position)
		{
			EarthPosition[] positions = new EarthPosition[coordinateGroup.CoordinateMatches.Length];
			for (int i = 0; i != positions.Length; ++i)
				positions[i] = coordinateGroup.CoordinateMatches[i].Position;
				
			return positions[0] == positions[positions.Length - 1] &&
				GeometryUtilities.PointInPolygon(positions, position);
		}
		
		/// <summary>
		/// Uses FindCleanCoordinateMatches with separate latitudes and longitudes allowed. Warnings
		/// are added to p.
		/// </summary>
		public static CoordinateGroup[] GetCoordinateGroupsFromText(string text, ScrapingParameters p)
		{
			CoordinateScrapingMatch[] matches = FindCleanCoordinateMatches(text);
			return GetCoordinateGroupsFromMatches(text, matches, p);
		}
	}
}
