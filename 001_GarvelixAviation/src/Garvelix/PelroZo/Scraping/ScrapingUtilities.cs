/*
 * Scrapes aeronautical text for distances, altitudes, frequencies, vertical limits and
 * latitude/longitude pairs. The static constructor builds regex fragments once and keeps them in
 * public static fields, which the coordinate and distance searches read. Coordinate text goes from
 * FindCoordinateMatches, or from separate latitude and longitude scans, through CleanCoordinate
 * into EarthPosition.ParseForgiving. The result is CoordinateScrapingMatch values that keep their
 * source offsets. GetCoordinateGroupsFromMatches then splits those matches into rings, each
 * normally ending where the ring's first position recurs. It reports each failure as a warning on
 * the ScrapingParameters and returns an empty array, and GetCoordinateGroupsFromText chains both
 * steps.
 */
namespace Garvelix.PelroZo.Scraping
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Text.RegularExpressions;

	using Garvelix.Mapping;

	static class ScrapingUtilities
	{
		#region Public Member Variables

		/// <summary>
		/// These fragments are set once in the static constructor; changing them alters every later
		/// coordinate or distance search.
		/// </summary>
		public static string latitudeNumbers;
		public static string longitudeNumbers;
		public static string latitudeMatch;
		public static string longitudeMatch;
		public static string distanceMatch;

		#endregion

		#region Construction

		static ScrapingUtilities()
		{
			string withDegreeSigns1 = @"( )?(º|°|°)?( )?";
			string withMinuteSigns1 = @"( )?(’|'|’)?( )?";
			string withSecondSigns1 = @"( )?(”|""|''|’’)?( )?";
			// A latitude is two degree digits, then two minute digits with up to four decimals,
			// then optional two second digits whose decimals may follow a point or a comma. Each
			// part may carry an optional mark and spaces. A longitude allows two or three degree
			// digits.
			latitudeNumbers = @"([0-9]{2})" + withDegreeSigns1 + "([0-9]{2})" + @"(\.[0-9]{1,4})?" + withMinuteSigns1 + @"(([0-9]{2})((\.|,)[0-9]{1,5})?)?" + withSecondSigns1;
			longitudeNumbers = @"([0-9]{2,3})" + withDegreeSigns1 + "([0-9]{2})" + @"(\.[0-9]{1,4})?" + withMinuteSigns1 + @"(([0-9]{2})((\.|,)[0-9]{1,5})?)?" + withSecondSigns1;
			// The hemisphere letter may come before the numbers or after them, with an optional
			// space.
			latitudeMatch = @"((N|S)( )?" + latitudeNumbers + "|" + latitudeNumbers + @"( )?(N|S))";
			longitudeMatch = @"((E|W)( )?" + longitudeNumbers + "|" + longitudeNumbers + @"( )?(E|W))";
			// An optional whole part ending in a point or comma, up to four more digits, an
			// optional space and a unit, as in "2,5 NM" or "926 M".
			distanceMatch = @"([0-9]{1,4}(\.|\,))?([0-9]{1,4})( )?(NM|NMS|NAUTICAL MILES|M|METRES|KM)";
		}

		#endregion

		#region Public Members

		public static double ScrapeDistance(string p)
		{
			// Only the first distance in the text is read, with case ignored. No match gives NaN.
			Match match = Regex.Match(p, @"\b" + distanceMatch + @"\b", RegexOptions.IgnoreCase);
			if (!match.Success)
				return double.NaN;
			// Walks back from the end to the last digit so that the number and unit split there.
			// For example, "5.5 KM" gives "5.5" and "KM".
			int numberEnd = match.Value.Length - 1;
			for (; numberEnd > 0 && !char.IsDigit(match.Value, numberEnd); numberEnd--)
			{
			}
			string numberPart = match.Value.Substring(0, numberEnd + 1);
			string unitPart = match.Value.Substring(numberEnd + 1).Trim();
			numberPart = numberPart.Replace(',', '.');
			double distance;
			if (!double.TryParse(numberPart, NumberStyles.Float, CultureInfo.InvariantCulture, out distance))
				return double.NaN;
			// Metres become nautical miles by dividing by 1852, so 926 M gives 0.5. Kilometres are
			// multiplied by 0.539956803. NM, NMS and NAUTICAL MILES values are returned as
			// written.
			if (StringComparer.InvariantCultureIgnoreCase.Compare(unitPart, "M") == 0 || StringComparer.InvariantCultureIgnoreCase.Compare(unitPart, "METRES") == 0)
			{
				distance = distance / ((double)1.8520e3);
				return distance;
			}
			else if (StringComparer.InvariantCultureIgnoreCase.Compare(unitPart, "KM") == 0)
			{
				distance = distance * 0.539956803;
				return distance;
			}
			return distance;
		}

		public static int[] FindNauticalMileMatches(string data)
		{
			// NM is case-sensitive here. The two unit letters are cut off and the rest trimmed, so
			// "25 NM" gives 25. At most three digits keep int.Parse in range.
			MatchCollection matchCollection = Regex.Matches(data, @"\b([0-9]{1,3})( )?NM\b");
			int[] matches = new int[matchCollection.Count];
			for (int matchIndex = 0; matchIndex < matchCollection.Count; matchIndex++)
			{
				string match = matchCollection[matchIndex].Value;
				matches[matchIndex] = int.Parse(match.Substring(0, match.Length - 2).Trim(), CultureInfo.InvariantCulture);
			}
			return matches;
		}

		public static decimal[] FindFrequencyMatches(string data)
		{
			// Exactly three whole digits and one to three decimals, as in "118.7" or "121.500".
			// The decimal type keeps the digits as written.
			MatchCollection matchCollection = Regex.Matches(data, @"\b([0-9]{3})(\.[0-9]{1,3})\b");
			decimal[] matches = new decimal[matchCollection.Count];
			for (int matchIndex = 0; matchIndex < matchCollection.Count; matchIndex++)
			{
				string match = matchCollection[matchIndex].Value;
				matches[matchIndex] = decimal.Parse(match, CultureInfo.InvariantCulture);
			}
			return matches;
		}

		public static float[] FindAltitudeMatches(string data)
		{
			// Units match only all upper or all lower case, so "Ft" is not found. Every result
			// comes out in feet.
			MatchCollection matchCollection = Regex.Matches(data, @"\b([0-9]{1,5})(\.[0-9]{1,4})?( )?(FT|ft|M|m)\b");
			float[] matches = new float[matchCollection.Count];
			for (int matchIndex = 0; matchIndex < matchCollection.Count; matchIndex++)
			{
				string match = matchCollection[matchIndex].Value;
				bool feet = false;
				// FT values stay as written. The M branch sets the flag, so metres are divided by
				// 0.3048; "300 m" gives about 984.25.
				if (match.EndsWith("FT", StringComparison.InvariantCultureIgnoreCase))
					match = match.Substring(0, match.Length - 2).Trim();
				else if (match.EndsWith("M", StringComparison.InvariantCultureIgnoreCase))
				{
					match = match.Substring(0, match.Length - 1).Trim();
					feet = true;
				}
				matches[matchIndex] = float.Parse(match, CultureInfo.InvariantCulture);
				if (feet)
					matches[matchIndex] = matches[matchIndex] / ((float)0.3048);
			}
			return matches;
		}

		public static EarthPosition[] ConvertCoordinateMatches(CoordinateScrapingMatch[] matches)
		{
			EarthPosition[] positions = new EarthPosition[matches.Length];
			for (int matchIndex = 0; matchIndex < positions.Length; matchIndex++)
				positions[matchIndex] = matches[matchIndex].Position;
			return positions;
		}

		public static CoordinateScrapingMatch[] FindCleanCoordinateMatches(string data)
		{
			return FindCleanCoordinateMatches(data, true);
		}

		public static CoordinateScrapingMatch[] FindCleanCoordinateMatches(string data, bool allowSeparatedLatLons)
		{
			MatchCollection cMatches = FindCoordinateMatches(data);
			if (cMatches.Count != 0)
			{
				CoordinateScrapingMatch[] outputMatches = new CoordinateScrapingMatch[cMatches.Count];
				for (int matchIndex = 0; matchIndex < cMatches.Count; matchIndex++)
				{
					// All or nothing: any match that cleans to an unparseable position makes the
					// whole result empty.
					EarthPosition position = EarthPosition.ParseForgiving(CleanCoordinate(cMatches[matchIndex].Value));
					outputMatches[matchIndex] = new CoordinateScrapingMatch(position, cMatches[matchIndex].Index, cMatches[matchIndex].Value.Length);
					if (position == EarthPosition.Unknown)
						return new CoordinateScrapingMatch[0];
				}
				return outputMatches;
			}
			else
			{
				// Reached only when no latitude is directly followed by a longitude. The two kinds
				// are then found separately and paired by order of appearance.
				MatchCollection latMatches = Regex.Matches(data, @"\b" + latitudeMatch + @"\b");
				MatchCollection lonMatches = Regex.Matches(data, @"\b" + longitudeMatch + @"\b");
				// Pairing needs equal, non-zero counts, so one extra latitude or longitude rejects
				// the whole text.
				if (latMatches.Count > 0 && lonMatches.Count == latMatches.Count && allowSeparatedLatLons)
				{
					CoordinateScrapingMatch[] outputMatches = new CoordinateScrapingMatch[latMatches.Count];
					for (int matchIndex = 0; matchIndex < latMatches.Count; matchIndex++)
					{
						int index;
						int length;
						// The span runs from whichever of the pair comes first to the end of the
						// other. A latitude at 10 with length 9 and a longitude at 40 with length
						// 10 give index 10 and length 40. Overlapping pairs empty the result.
						if (lonMatches[matchIndex].Index + lonMatches[matchIndex].Length <= latMatches[matchIndex].Index)
						{
							index = lonMatches[matchIndex].Index;
							length = latMatches[matchIndex].Index + latMatches[matchIndex].Value.Length - lonMatches[matchIndex].Index;
						}
						else if (latMatches[matchIndex].Index + latMatches[matchIndex].Length <= lonMatches[matchIndex].Index)
						{
							index = latMatches[matchIndex].Index;
							length = lonMatches[matchIndex].Index + lonMatches[matchIndex].Value.Length - latMatches[matchIndex].Index;
						}
						else
							return new CoordinateScrapingMatch[0];
						// The latitude text is always joined before the longitude, whichever came
						// first in the source.
						EarthPosition position = EarthPosition.ParseForgiving(CleanCoordinate(latMatches[matchIndex].Value + " " + lonMatches[matchIndex].Value));
						outputMatches[matchIndex] = new CoordinateScrapingMatch(position, index, length);
						if (position == EarthPosition.Unknown)
							return new CoordinateScrapingMatch[0];
					}
					return outputMatches;
				}
			}

			return new CoordinateScrapingMatch[0];
		}

		public static MatchCollection FindVerticalPositionMatches(string data)
		{
			string flightLevel = @"(FL( )?([0-9]{2,3}))";
			string height1 = @"(([0-9]{2,5})( )?((FT AGL)|(FT ASFC)|(FT AMSL)|(FT MSL)|FT|AMSL|MSL|AGL))";
			string height2 = @"(([0-9]{2,5})( )?((M AGL)|(M ASFC)|(M AMSL)|(M MSL)|M))";
			// The text is upper-cased before matching, so each returned Value is upper case.
			// Qualified units are listed before bare FT and M because the first alternative that
			// fits wins. This keeps "1500 FT AGL" whole instead of stopping at "1500 FT".
			return Regex.Matches(data.ToUpperInvariant(), @"\b(" + flightLevel + "|" + height2 + "|" + height1 + @"|SFC|GND|UNL|MSL)\b");
		}

		public static string CleanVerticalPosition(string data)
		{
			// Flight levels are upper-cased with spaces removed, so "fl 95" gives "FL95". FT AGL
			// and FT ASFC heights both end in " AGL", so "1500 FT ASFC" gives "1500 AGL". Other
			// text is returned as given.
			if (data.StartsWith("FL", StringComparison.InvariantCultureIgnoreCase))
				return data.ToUpper(CultureInfo.InvariantCulture).Replace(" ", String.Empty);
			if (data.EndsWith("FT AGL", StringComparison.InvariantCultureIgnoreCase))
				data = data.Substring(0, data.Length - 6).Trim() + " AGL";
			if (data.EndsWith("FT ASFC", StringComparison.InvariantCultureIgnoreCase))
				data = data.Substring(0, data.Length - 7).Trim() + " AGL";
			return data;
		}

		public static MatchCollection FindCoordinateMatches(string data)
		{
			// The latitude must come first, optionally followed by whitespace and a comma or
			// hyphen, then the longitude. Reversed pairs are left to the separate search in
			// FindCleanCoordinateMatches.
			string latLonMatch = @"\b" + latitudeMatch + @"(\s*)?(,|-)?(\s*)?" + longitudeMatch + @"\b";

			MatchCollection latLonMatches = Regex.Matches(data, latLonMatch);
			return latLonMatches;
		}

		public static string CleanCoordinate(string originalCoordinate)
		{
			// Commas become decimal points, except one straight after N or S, which separates latitude
			// from longitude and is protected through the swap.
			originalCoordinate = originalCoordinate.Replace("N,", "N^").Replace("S,", "S^").Replace(",", ".").Replace("N^", "N,").Replace("S^", "S,");
			// True when the text starts with two characters and a space, as in "50 503015N
			// 0013045W". It is used below to spot a repeated leading pair.
			bool unsigned = originalCoordinate[2] == ' ';

			string finalCoordinate = string.Empty;
			// Keeps only digits, points and the upper-case letters N, S, E and W, dropping spaces,
			// marks and commas.
			for (int offset = 0; offset < originalCoordinate.Length; offset++)
				if (char.IsDigit(originalCoordinate, offset) || originalCoordinate[offset] == 'N' || originalCoordinate[offset] == 'S' || originalCoordinate[offset] == 'E' || originalCoordinate[offset] == 'W' || originalCoordinate[offset] == '.')
					finalCoordinate += originalCoordinate[offset];
			// Suffix style gets a space after the first N or S: "503015N0013045W" becomes "503015N
			// 0013045W". Prefix style gets a space before the first E or W: "N503015W0013045"
			// becomes "N503015 W0013045".
			if (finalCoordinate.EndsWith("E") || finalCoordinate.EndsWith("W"))
			{
				int lastHemisphereInitial = finalCoordinate.IndexOfAny(new char[] { 'N', 'S' });
				if (lastHemisphereInitial != -1)
					finalCoordinate = finalCoordinate.Substring(0, lastHemisphereInitial + 1) + " " + finalCoordinate.Substring(lastHemisphereInitial + 1);
			}
			else
			{
				int firstHemisphereInitial = finalCoordinate.IndexOfAny(new char[] { 'E', 'W' });
				if (firstHemisphereInitial != -1)
					finalCoordinate = finalCoordinate.Substring(0, firstHemisphereInitial) + " " + finalCoordinate.Substring(firstHemisphereInitial);
			}

			int spaceIndex = finalCoordinate.IndexOf(' ');
			// Removes a point left by a comma separator. For example, "N5030, W00130" passes
			// through "N5030. W00130" and ends as "N5030 W00130".
			if (spaceIndex > 0 && finalCoordinate[spaceIndex - 1] == '.')
				finalCoordinate = finalCoordinate.Substring(0, spaceIndex - 1) + finalCoordinate.Substring(spaceIndex);
			spaceIndex = finalCoordinate.IndexOf(' ');
			//Every component of a Lat or Lon must have at two digits, eg 071190.31018E needs to be 0711 90.31018E
			if (spaceIndex > 0)
			{
				string latComponent = finalCoordinate.Substring(spaceIndex + 1);
				// A seven-character longitude marked E, in suffix or prefix form, gets a leading
				// zero on its degrees. So "013045E" becomes "0013045E" and "E013045" becomes
				// "E0013045".
				if (latComponent.Length == 7 && latComponent[6] == 'E')
					finalCoordinate = finalCoordinate.Substring(0, spaceIndex + 1) + "0" + latComponent;
				else if (latComponent.Length == 7 && latComponent[0] == 'E')
					finalCoordinate = finalCoordinate.Substring(0, spaceIndex + 2) + "0" + latComponent.Substring(1);
			}

			//Remove duplicated lats (dodgy charts)
			int firstSpaceIndex = finalCoordinate.IndexOf(' ');
			// This holds the length of the part after the space. A leading pair is dropped only
			// when the text began with two characters and a space and the first part is one
			// character longer than the second. For example, "50 503015N 0013045W" cleans to
			// "50503015N 0013045W", with parts of 9 and 8, and then to "503015N 0013045W".
			int secondSpaceIndex = finalCoordinate.Length - firstSpaceIndex - 1;
			if (firstSpaceIndex != secondSpaceIndex - 1 && unsigned && firstSpaceIndex - 2 == secondSpaceIndex - 1)
			{
				finalCoordinate = finalCoordinate.Substring(2);
			}

			return finalCoordinate;
		}

		public static bool ContainsStateBoundaries(string text)
		{
			// Line breaks become spaces and runs of spaces collapse, so a phrase split across
			// lines or padded with spaces is still found. Case is ignored.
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
				// ARC must be a whole upper-case word, while CLOCKWISE is found anywhere with case
				// ignored, so ANTICLOCKWISE also counts.
				if (Regex.Matches(text, @"\b(ARC)\b").Count != 0)
					return true;
				if (text.IndexOf("CLOCKWISE", StringComparison.InvariantCultureIgnoreCase) != -1)
					return true;
				if (text.IndexOf("STATE BOUNDARY", StringComparison.InvariantCultureIgnoreCase) != -1)
					return true;
				if (text.IndexOf("STATE BORDER", StringComparison.InvariantCultureIgnoreCase) != -1)
					return true;
			}
			catch (NullReferenceException)
			{
				return true;
			}

			return false;
		}

		public static CoordinateGroup[] GetCoordinateGroupsFromMatches(string originalText, CoordinateScrapingMatch[] matches, ScrapingParameters p)
		{
			List<CoordinateGroup> groupsAccumulator = new List<CoordinateGroup>();

			for (int matchIndex = matches.Length - 1; matchIndex >= 0; matchIndex--)
			{
				string leftText, rightText;
				// Walks from the end. The last match is dropped when it sits directly after a '('
				// and the bracketed text goes on with " RADIUS". Because the array shrinks, the
				// next match back becomes the last, so a trailing run of such matches is removed.
				if (matches[matchIndex].IsBracketed(originalText, out leftText, out rightText))
				{
					if (matchIndex == matches.Length - 1 && leftText.Length == 0 && rightText.StartsWith(" RADIUS", StringComparison.InvariantCultureIgnoreCase))
					{
						List<CoordinateScrapingMatch> matchesAccumulator = new List<CoordinateScrapingMatch>(matches);
						matchesAccumulator.RemoveAt(matchIndex);
						matches = matchesAccumulator.ToArray();
					}
				}
			}

			// Each failure adds one warning and returns an empty array instead of throwing.
			if (matches.Length == 0)
			{
				p.AddWarning("No coordinates found.");
				return new CoordinateGroup[0];
			}

			int startGroupIndex = 0;
			// loop starts at 1 so that first values can be compared to other values - the first point has advanced until it meets the second point.
			for (int matchIndex = 1; matchIndex < matches.Length; matchIndex++)
			{
				// A group closes when a later match repeats the position of its first match, and
				// the repeat is kept as the group's last point. The extra increment makes the next
				// comparison begin one past the new start. For example, A B C A D E F D yields A B
				// C A and D E F D.
				if (matches[matchIndex].Position == matches[startGroupIndex].Position)
				{
					List<CoordinateScrapingMatch> thisGroup = new List<CoordinateScrapingMatch>();
					for (int groupMatchIndex = startGroupIndex; groupMatchIndex <= matchIndex; groupMatchIndex++)
						thisGroup.Add(matches[groupMatchIndex]);

					// Only a group starting at the first match may extend its span back to a
					// preceding CIRCLE.
					groupsAccumulator.Add(new CoordinateGroup(originalText, thisGroup.ToArray(), startGroupIndex == 0));
					startGroupIndex = matchIndex + 1; // The next group can't start where i is, so advance once more.
					matchIndex++;
				}
			}

			// With no closed ring, at least three matches and open polygons allowed, all matches
			// form one ring. A copy of the first position closes it, placed at the end of the last
			// match with zero length so the span is unchanged. Moving startGroupIndex past the end
			// skips the leftover check.
			if (groupsAccumulator.Count == 0 && startGroupIndex == 0 && matches.Length >= 3 && p.AllowOpenPolygons)
			{
				List<CoordinateScrapingMatch> thisGroup = new List<CoordinateScrapingMatch>();
				for (int groupMatchIndex = startGroupIndex; groupMatchIndex < matches.Length; groupMatchIndex++)
					thisGroup.Add(matches[groupMatchIndex]);
				thisGroup.Add(new CoordinateScrapingMatch(matches[0].Position, matches[matches.Length - 1].Index + matches[matches.Length - 1].Length, 0));
				groupsAccumulator.Add(new CoordinateGroup(originalText, thisGroup.ToArray(), true));
				startGroupIndex = matches.Length;
				if (p.WarnAboutOpenPolygons)
					p.AddWarning("Polygon was not closed.");
			}

			if (groupsAccumulator.Count == 0)
			{
				p.AddWarning("Polygon was not closed.");
				return new CoordinateGroup[0];
			}
			else if (startGroupIndex < matches.Length)
			{
				// Leftover matches are accepted only when there is exactly one. It must either
				// repeat the last ring's final position or, with a single closed ring, lie inside
				// it; A B C A X passes when X is inside A B C. The leftover never joins a group.
				CoordinateGroup lastGroup = groupsAccumulator[groupsAccumulator.Count - 1];
				if (startGroupIndex != matches.Length - 1 || !(matches[startGroupIndex].Position == lastGroup.CoordinateMatches[lastGroup.CoordinateMatches.Length - 1].Position))
				{
					if (groupsAccumulator.Count != 1 || startGroupIndex != matches.Length - 1 || !GroupIsPolygonAndContainsPosition(groupsAccumulator[0], matches[startGroupIndex].Position))
					{
						p.AddWarning("Polygon was not closed.");
						return new CoordinateGroup[0];
					}
				}
			}

			foreach (CoordinateGroup coordinateGroup in groupsAccumulator)
			{
				// A group needs at least three matches counting the closing repeat, so A A is
				// rejected while A B A passes.
				if (coordinateGroup.CoordinateMatches.Length < 3)
				{
					p.AddWarning("Not enough coordinates in group.");
					return new CoordinateGroup[0];
				}
			}

			return groupsAccumulator.ToArray();
		}

		static bool GroupIsPolygonAndContainsPosition(CoordinateGroup coordinateGroup, EarthPosition position)
		{
			EarthPosition[] points = new EarthPosition[coordinateGroup.CoordinateMatches.Length];
			for (int matchIndex = 0; matchIndex < points.Length; matchIndex++)
				points[matchIndex] = coordinateGroup.CoordinateMatches[matchIndex].Position;
			// True only when the first and last positions match and
			// GeometryUtilities.PointInPolygon puts the position inside. The point test is skipped
			// for an unclosed group.
			return points[0] == points[points.Length - 1] && GeometryUtilities.PointInPolygon(points, position);
		}

		public static CoordinateGroup[] GetCoordinateGroupsFromText(string text, ScrapingParameters p)
		{
			// The single-argument overload allows separately found latitudes and longitudes to be
			// paired.
			return GetCoordinateGroupsFromMatches(text, FindCleanCoordinateMatches(text), p);
		}

		#endregion
	}
}
