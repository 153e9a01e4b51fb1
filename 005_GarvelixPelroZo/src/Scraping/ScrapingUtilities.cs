using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Scraping {
	/// <summary>
	/// Utility methods and properties for scraping airspace descriptions.
	/// </summary>
	static class ScrapingUtilities {
		//The following match strings should be used to build regular expressions when you want to include a number of 'or' options for matches.
		//They have no 'anchors' built in because adding multiple anchors causes the regex library to throw
		//Note there are three different representations of minute and seconds; the first occurrence is the correct one
		/// <summary>
		/// A string to use for matching latitudes in regex.
		/// </summary>
		public static string latitudeMatch;

		/// <summary>
		/// A string to use for matching longitudes in regex.
		/// </summary>
		public static string longitudeMatch;

		/// <summary>
		/// A string to use for matching distances in regex. Includes NM, NMS, METRES, M and KM.
		/// </summary>
		public static string distanceMatch;

		private static Regex coordinateRegex;
		private static Regex latitudeRegex;
		private static Regex longitudeRegex;

		/// <summary>
		/// Empty coordinate match array.
		/// </summary>
		private static CoordinateScrapingMatch[] emptyCoordinateMatches = new CoordinateScrapingMatch[0];

		/// <summary>
		/// Static constructor for ScrapingUtilities. Initialises all static values.
		/// </summary>
		static ScrapingUtilities() {
			//Build matches string for coordinates:
			const string nonBacktrackingWhitespace = @"(\s*)?";

			//Minutes can be followed by one or more degree symbol
			const string degreeMatch = nonBacktrackingWhitespace + @"(º|°|°)?" + nonBacktrackingWhitespace; //n.b. non-breaking spaces!
			// Optional and surrounded by optional whitespace, so coordinates written without
			// minute or second marks still match.
			const string minuteMatch = nonBacktrackingWhitespace + @"(’|'|’|′)?" + nonBacktrackingWhitespace;
			const string secondMatch = nonBacktrackingWhitespace + @"(”|""|''|’’|″)?" + nonBacktrackingWhitespace;

			//Latitudes are two digits followed by optional decimal point and minutes
			//Everything can be followed by an option fraction of a minute indicated with fractional minute marker, minute marker, seconds, fractional second marker, two digits of seconds, optional decimal point and one or more decimal places
			const string latitudeBaseMatch = @"([0-9]{2})" + degreeMatch + @"([0-9]{2})(\.[0-9]{1,4})?" + minuteMatch + @"(([0-9]{2})((\.|,)[0-9]{1,5})?)?" + secondMatch;
			//Longitudes are two or three digits followed by optional decimal point and minutes
			const string longitudeBaseMatch = @"([0-9]{2,3})" + degreeMatch + @"([0-9]{2})(\.[0-9]{1,4})?" + minuteMatch + @"(([0-9]{2})((\.|,)[0-9]{1,5})?)?" + secondMatch;

			//Combine latitudes with hemisphere markers on either the left or the right with an optional space in the middle
			latitudeMatch = @"((N|S)( )?" + latitudeBaseMatch + @"|" + latitudeBaseMatch + @"( )?(N|S))";
			//Combine longitudes with hemisphere markers on either the left or the right with an optional space in the middle
			longitudeMatch = @"((E|W)( )?" + longitudeBaseMatch + @"|" + longitudeBaseMatch + @"( )?(E|W))";

			//Distances have optional integer digits, optional decimal fraction, optional single space, and M, NM, NMS, METRES, M or KM unit - any case accepted
			distanceMatch = @"([0-9]{1,4}(\.|\,))?([0-9]{1,4})( )?(NM|NMS|NAUTICAL MILES|M|METRES|KM)";

			//Build combined regular expression matching the whole coordinates set with a space or a comma in the middle
			string coordinatesMatch = @"\b" + latitudeMatch + @"(\s*)?(,|-)?(\s*)?" + longitudeMatch + @"\b";

			//Initialise all static regular expressions to the compiled version to save time later
			RegexOptions regexOptions = RegexOptions.None;
			// Compiled regexes cost more to build once but run faster. They are built a single
			// time here in the static constructor and reused for every scrape.
			regexOptions |= RegexOptions.Compiled;
			// Each of these has a 50 ms match timeout. The method that uses them catches
			// RegexMatchTimeoutException.
			coordinateRegex = new Regex(coordinatesMatch, regexOptions, TimeSpan.FromMilliseconds(50));
			latitudeRegex = new Regex(@"\b" + latitudeMatch + @"\b", regexOptions, TimeSpan.FromMilliseconds(50));
			longitudeRegex = new Regex(@"\b" + longitudeMatch + @"\b", regexOptions, TimeSpan.FromMilliseconds(50));
		}

		/// <summary>
		/// Scrape a distance in nautical miles from a string.
		/// </summary>
		/// <param name="p">String to scrape.</param>
		/// <returns>Distance in Nm or NaN if the match could not be parsed, e.g. because the string doesn't contain one.</returns>
		public static Double ScrapeDistance(string p) {
			//Find first distance match
			Match distanceMatch = Regex.Match(p, @"\b" + ScrapingUtilities.distanceMatch + @"\b", RegexOptions.IgnoreCase);
			// A string with no recognisable distance yields NaN rather than zero. Callers test
			// with Double.IsNaN, since NaN never compares equal to itself.
			if (!distanceMatch.Success) {
				return Double.NaN;
			}
			//Find the split between the digits and the two extra characters for the unit
			int indexOfDecimalPoint = distanceMatch.Value.Length - 1;
			// Walks back from the end of the match to the last digit. Everything after it is the
			// unit. For "5.5 NM" the number is "5.5" and the unit is "NM". For "1,5KM" the number
			// is "1,5" and the unit is "KM".
			while (indexOfDecimalPoint > 0 && !Char.IsDigit(distanceMatch.Value, indexOfDecimalPoint)) {
				indexOfDecimalPoint--;
			}
			string theDistanceVal=distanceMatch.Value.Substring(0, indexOfDecimalPoint + 1);
			string theUnits=distanceMatch.Value.Substring(indexOfDecimalPoint + 1).Trim();
			
			Double thenewVal;
			// A comma used as the decimal separator is turned into a dot, and parsing uses the
			// invariant culture, so "1,5" reads as 1.5 whatever the machine locale is.
			if (!Double.TryParse(theDistanceVal.Replace(',','.'), NumberStyles.Float, CultureInfo.InvariantCulture,out thenewVal)) {
				return Double.NaN;
			}
			// Unit names are compared without regard to case because the match itself was made
			// case-insensitively. M and METRES divide by 1852 metres per nautical mile, so 926 M
			// gives 0.5 NM.
			if (StringComparer.InvariantCultureIgnoreCase.Compare(theUnits, "M")==0 || StringComparer.InvariantCultureIgnoreCase.Compare(theUnits, "METRES") == 0) {
				//Convert from meters to nautical miles
				thenewVal /= 1852.0;
				return thenewVal;
			} else if (StringComparer.InvariantCultureIgnoreCase.Compare(theUnits, "KM") == 0) {
				//Convert from Km to nautical miles
				thenewVal *= 0.539956803; //1km=0.539956803nmi
				// With this factor, 10 KM gives about 5.40 NM.
				return thenewVal;
			} else {
				//Unknown unit... return value without conversion
				return thenewVal;
			} //if..
		}

		/// <summary>
		/// Find nautical mile match rings
		/// </summary>
		/// <param name="data">Text to find in.</param>
		/// <returns>Arary of nautical miles.</returns>
		public static int[] FindNauticalMileMatches(string data) {
			// This search is case-sensitive and integer-only, unlike distanceMatch. Lower-case
			// "nm" and decimal distances are not found here.
			MatchCollection matches = Regex.Matches(data, @"\b([0-9]{1,3})( )?NM\b");
			int[] retval = new int[matches.Count];
			for (int i = 0; i < matches.Count; i++) {
				string matchValue = matches[i].Value;
				// The regex guarantees the match ends with "NM", so removing the last two
				// characters leaves only 1 to 3 digits plus an optional space. Parse therefore
				// cannot see a sign or an overflowing value; "25 NM" gives 25.
				retval[i] = Int32.Parse(matchValue.Substring(0, matchValue.Length - 2).Trim(), CultureInfo.InvariantCulture);
			}
			return retval;
		}

		/// <summary>
		/// Find 8.33/25.00 kHz VHF frequency matches.
		/// </summary>
		/// <param name="data">Text to find in.</param>
		/// <returns>Frequency matches to nearest kHz.</returns>
		public static decimal[] FindFrequencyMatches(string data) {
			// Requires three integer digits and one to three decimal places, such as "118.5" or
			// "121.775". Values are kept as decimal so the digits are stored exactly as written.
			MatchCollection matches = Regex.Matches(data, @"\b([0-9]{3})(\.[0-9]{1,3})\b");
			decimal[] retval = new decimal[matches.Count];
			for (int i = 0; i < matches.Count; i++) {
				string matchValue = matches[i].Value;
				retval[i] = decimal.Parse(matchValue, CultureInfo.InvariantCulture);
			}//for
			return retval;
		}

		/// <summary>
		/// Find altitude/elevation matches in feet or meters.
		/// </summary>
		/// <param name="data">The data to find in.</param>
		/// <returns></returns>
		public static float[] FindAltitudeMatches(string data) {
			MatchCollection matches = Regex.Matches(data, @"\b([0-9]{1,5})(\.[0-9]{1,4})?( )?(FT|ft|M|m)\b");
			float[] retval = new float[matches.Count];
			for (int i = 0; i < matches.Count; i++) {
				String matchValue = matches[i].Value;
				bool metricAltitude = false;
				// The regex only allows FT, ft, M or m after the number, so exactly one branch
				// applies. The unit is stripped before parsing.
				if (matchValue.EndsWith("FT", StringComparison.InvariantCultureIgnoreCase)) {
					matchValue = matchValue.Substring(0, matchValue.Length - 2).Trim();
				} else if (matchValue.EndsWith("M", StringComparison.InvariantCultureIgnoreCase)) {
					matchValue = matchValue.Substring(0, matchValue.Length - 1).Trim();
					metricAltitude = true;
				}
				// Any decimal part must use a dot. The regex does not accept commas here, so
				// parsing with the invariant culture matches it.
				retval[i] = Single.Parse(matchValue, CultureInfo.InvariantCulture);
				if (metricAltitude) {
					//Convert from metres to feet
					retval[i] /= 0.3048f;
				}
			} //for
			return retval;
		}

		//Convert a set of coordinate matches to a set of coordinates.


		/// <summary>
		/// Convert a set of <see cref="CoordinateScrapingMatch"/> to <see cref="EarthPosition"/>s by returning their <see cref="CoordinateScrapingMatch.Position"/> properties.
		/// </summary>
		/// <param name="matches">Coordindate matches to convert.</param>
		/// <returns>Converted <see cref="EarthPosition"/> objects.</returns>
		public static EarthPosition[] ConvertCoordinateMatches(CoordinateScrapingMatch[] matches) {
			// The output keeps the same order and length as the input. An empty input gives an
			// empty array.
			EarthPosition[] theseCoords = new EarthPosition[matches.Length];
			for (int i = 0; i < theseCoords.Length; i++) {
				theseCoords[i] = matches[i].Position;
			}//for
			return theseCoords;
		}

		/// <summary>
		/// Find strings in text that match the NATS coordinate syntax and attempt to correct any broken coordinates before returning them with associated position and length data.
		/// </summary>
		/// <param name="data">Airspace text to search in</param>
		/// <returns>An array of coordinate matches</returns>
		public static CoordinateScrapingMatch[] FindCleanCoordinateMatches(string data) {
			return FindCleanCoordinateMatches(data, true);
		}

		/// <summary>
		/// Find strings in text that match the NATS coordinate syntax and attempt to correct any broken coordinates before returning them with associated position and length data.
		/// </summary>
		/// <param name="data">Airspace text to search in</param>
		/// <param name="allowSeparatedLatLons">True to allow separated lat/lon coordinate pairs.</param>
		/// <returns>An array of coordinate matches</returns>
		public static CoordinateScrapingMatch[] FindCleanCoordinateMatches(string data, bool allowSeparatedLatLons) {
			// Results are all-or-nothing. If any single coordinate fails to parse, or a regex
			// times out, the caller receives the shared empty array and never a partial list.
			try {
				//Initially test the format of the coordinates in the text to see whether they are grouped or split
				MatchCollection groupedCoordinateMatches = FindCoordinateMatches(data);
				if (groupedCoordinateMatches.Count != 0) {
					//Found some coordinate groups
					//Clean up coordinate groups, correcting any known errors
					CoordinateScrapingMatch[] retval = new CoordinateScrapingMatch[groupedCoordinateMatches.Count];
					for (int i = 0; i < groupedCoordinateMatches.Count; i++) {
						EarthPosition pos = EarthPosition.ParseForgiving(CleanCoordinate(groupedCoordinateMatches[i].Value));
						retval[i] = new CoordinateScrapingMatch(pos, groupedCoordinateMatches[i].Index, groupedCoordinateMatches[i].Value.Length);
						// EarthPosition.Unknown marks a coordinate that could not be parsed even
						// after cleaning.
						if (pos == EarthPosition.Unknown) {
							//Cleaning failed - return no matches 
							return emptyCoordinateMatches;
						} //if ..
					}//if ..
					return retval;
				} else if(allowSeparatedLatLons) {
					//Try to find separated coordinate pairs instead
					MatchCollection latitudeMatches = latitudeRegex.Matches(data), longitudeMatches = longitudeRegex.Matches(data);
					// Separate matches are paired by position in their lists: the i-th latitude
					// goes with the i-th longitude. This only works when the counts are equal, so
					// any mismatch falls through to the empty result.
					if (latitudeMatches.Count != 0 && longitudeMatches.Count == latitudeMatches.Count) {
						//Have found groups... now find the first index, length and item for each group...
						CoordinateScrapingMatch[] retval = new CoordinateScrapingMatch[latitudeMatches.Count];
						for (int i = 0; i < latitudeMatches.Count; i++) {
							int firstIndex, length;
							// The span covers whichever of the two comes first through to the end
							// of the other. Because of this, Index/Length still point into the
							// original text even when the longitude is written before the
							// latitude.
							if (longitudeMatches[i].Index + longitudeMatches[i].Length <= latitudeMatches[i].Index) {
								//Longitude is first
								firstIndex = longitudeMatches[i].Index;
								length = latitudeMatches[i].Index + latitudeMatches[i].Value.Length - longitudeMatches[i].Index;
							} else if (latitudeMatches[i].Index + latitudeMatches[i].Length <= longitudeMatches[i].Index) {
								//Latitude is first
								firstIndex = latitudeMatches[i].Index;
								length = longitudeMatches[i].Index + longitudeMatches[i].Value.Length - latitudeMatches[i].Index;
							} else {
								//The groups of coordinates overlap - skip this one and return no matches
								return emptyCoordinateMatches;
							}//if..else..else..
							// Joined with a space so CleanCoordinate sees latitude first, whatever
							// order the text used.
							EarthPosition pos = EarthPosition.ParseForgiving(CleanCoordinate(latitudeMatches[i].Value + " " + longitudeMatches[i].Value));
							retval[i] = new CoordinateScrapingMatch(pos, firstIndex, length);
							if (pos == EarthPosition.Unknown) {
								//Cleaning failed - return no matches 
								return emptyCoordinateMatches;
							} //if ..
						}//for
						return retval;
					}//if..
				}//if..
			} catch (RegexMatchTimeoutException) {
				//Do nothing - leave 'not found' matches to be returned
			} //try..
			// The same static empty array is returned every time. Callers must not write into it.
			return emptyCoordinateMatches;
		}

		/// <summary>
		/// Scrape altitude matches.
		/// </summary>
		/// <param name="data">Text to look in.</param>
		/// <returns></returns>
		public static MatchCollection FindVerticalPositionMatches(string data) {
			string FLMatch = @"(FL( )?([0-9]{2,3}))";
			// The second alternative accepts thousands separators such as "1,500" or "1.500".
			// CleanVerticalPosition strips those separators again.
			string amslAltitude = @"((([0-9]{2,5})|([0-9]{1,2}[\,\.]{1}[0-9]{3}))( )?((FT AGL)|(FT ASFC)|(FT AMSL)|(FT MSL)|FT|AMSL|MSL|AGL))";
			string metricAltitude = @"(([0-9]{2,5})( )?((M AGL)|(M ASFC)|(M AMSL)|(M MSL)|M))";
			// The input is upper-cased first so the upper-case-only pattern also finds "ft", "fl"
			// and so on. Match indexes still line up with the original text only when upper-casing
			// does not change the string length.
			return Regex.Matches(data.ToUpperInvariant(), @"\b(" + FLMatch + "|" + metricAltitude + "|" + amslAltitude + "|SFC|GND|UNL|MSL)\\b");
		}

		/// <summary>
		/// Cleanup vertical position strings for later conversion to <see cref="VerticalPosition"/>.
		/// Strips out separators, for example.
		/// </summary>
		/// <param name="data">String to clean.</param>
		/// <returns>Cleaned up string.</returns>
		public static string CleanVerticalPosition(string data) {
			//Delete decimal points and other separators from foot heights
			if (data.Contains(".") || data.Contains(",")) {
				// Removes all dots and commas, so "1,500 FT" becomes "1500 FT". A real decimal
				// fraction would be merged into the integer in the same way.
				data = data.Replace(".", String.Empty).Replace(",", String.Empty);
			}
			if (data.StartsWith("FL", StringComparison.InvariantCultureIgnoreCase)) {
				// Flight levels are normalised to upper case with no spaces, so "fl 65" becomes
				// "FL65".
				return data.ToUpper(CultureInfo.InvariantCulture).Replace(" ", String.Empty);
			}
			// "FT AGL" and "FT ASFC" both reduce to "<number> AGL", so height above surface always
			// has one spelling.
			if (data.EndsWith("FT AGL", StringComparison.InvariantCultureIgnoreCase)) {
				data = data.Substring(0, data.Length - 6).Trim() + " AGL";
			} else if (data.EndsWith("FT ASFC", StringComparison.InvariantCultureIgnoreCase)) {
				data = data.Substring(0, data.Length - 7).Trim() + " AGL";
			}
			return data;
		}

		//Find anything that matches both latitutde and longitude groups with an optional space or comma in the middle
		private static MatchCollection FindCoordinateMatches(string data) {
			return coordinateRegex.Matches(data);
		}

		/// <summary>
		/// Cleans coordinates and corrects a number of known errors with trailing and/or leading hemisphere symbols, missing zeroes (38751.23 instead of 038751.23 and incorrect order.
		/// </summary>
		/// <param name="originalCoordinate">The coordinate to clean.</param>
		/// <returns>The corrected coordinate.</returns>
		public static string CleanCoordinate(string originalCoordinate) {
			// Commas become decimal points, but a comma straight after N separates latitude from
			// longitude, so it is parked as "N^" and restored afterwards. Without this, "N,E"
			// input would turn into "N.E" and the pair would no longer split.
			originalCoordinate = originalCoordinate.Replace("N,", "N^").Replace(",", ".").Replace("N^", "N,");
			// Checked before the filtering below removes spaces. For a leading-hemisphere latitude
			// such as "N 51..." the hemisphere and a space sit at the front, and the last step
			// uses this flag to decide whether to drop that front.
			bool aLeadingNSpace = originalCoordinate[2] == ' ';
			//Strip out all non-numeric characters that the library doesn't understand, such as brackets, symbols, spaces around dots, etc.
			//To do this we simply construct a new string containing only the characters from the original that are digits or N, S, E, W or . and discard the rest
			string retval = String.Empty;
			// Keeps only digits, the four hemisphere letters and '.', so degree, minute and second
			// marks, brackets and spaces all disappear. For example "51°30'N 000°10'W" becomes
			// "5130N00010W" before a space is put back.
			for (int i = 0; i < originalCoordinate.Length; i++) {
				if (Char.IsDigit(originalCoordinate, i) || originalCoordinate[i] == 'N' || originalCoordinate[i] == 'S' || originalCoordinate[i] == 'E' || originalCoordinate[i] == 'W' || originalCoordinate[i] == '.') {
					retval += originalCoordinate[i];
				} //if ..
			} //for ..
			//EarthPosition.TryParse gets upset if there is no space between latitude and longitude, even though EarthPosition.ParseForgiving will cope
			//To solve this we insert a space after the first alternating hemisphere descriptor or before the latter descriptor
			if (retval.EndsWith("E") || retval.EndsWith("W")) {
				int firstDescriptor = retval.IndexOfAny(new char[] { 'N', 'S' });
				if (firstDescriptor != -1) {
					retval = retval.Substring(0, firstDescriptor + 1) + " " + retval.Substring(firstDescriptor + 1);
				}
			} else {
				int firstDescriptor = retval.IndexOfAny(new char[] { 'E', 'W' });
				if (firstDescriptor != -1) {
					retval = retval.Substring(0, firstDescriptor) + " " + retval.Substring(firstDescriptor);
				}
			}
			//Next fix up cases where the longitude or latitude has a missing integer digit as these aren't handled by ParseForgiving
			int spaceIndex = retval.IndexOf(' ');
			// A decimal point left next to the new space has no digits after it or before it. It
			// is dropped on whichever side it sits so the parser sees a plain number.
			if (spaceIndex > 0 && retval[spaceIndex - 1] == '.') {
				retval = retval.Substring(0, spaceIndex - 1) + retval.Substring(spaceIndex);
			} else if (spaceIndex != 0 && spaceIndex < retval.Length - 1 && retval[spaceIndex + 1] == '.') {
				retval = retval.Substring(0, spaceIndex + 1) + retval.Substring(spaceIndex + 2);
			}
			// This pads a longitude written without its leading zero to three degree digits. A
			// trailing-hemisphere longitude of 7 characters, such as "38751E", gains a zero in
			// front ("038751E"). A leading-hemisphere one gains the zero after the letter
			// ("E038751"). A 10-character trailing form with '.' at position 6 is padded the same
			// way.
			if (spaceIndex > 0) {
				string secondPart = retval.Substring(spaceIndex + 1);
				if (secondPart.Length == 7 && (secondPart[6] == 'E' || secondPart[6] == 'W')) {
					retval = retval.Substring(0, spaceIndex + 1) + "0" + secondPart;
				} else if (secondPart.Length == 7 && (secondPart[0] == 'E' || secondPart[0] == 'W')) {
					retval = retval.Substring(0, spaceIndex + 2) + "0" + secondPart.Substring(1);
				} else if (secondPart.Length == 10 && (secondPart.EndsWith("E") || secondPart.EndsWith("W"))) {
					// A dot at position 6 of a 10-character longitude marks the two-digit-degree
					// form, for example "38751.23E" plus its hemisphere. Other 10-character shapes
					// are left as they are.
					if (secondPart[6] == '.') {
						retval = retval.Substring(0, spaceIndex + 1) + "0" + retval.Substring(spaceIndex + 1);
					} //if ..
				} //if ..
			}//if..
			//Next strip the extra leading space which was inserted when we added the space between the latitude and the longitude.
			//The library doesn't seem to mind this for hemisphere descriptors at the end but chokes when it's a leading space at the beginning
			int indexOfSpace = retval.IndexOf(' ');
			int frontLength = retval.Length - indexOfSpace - 1;

			// Drops the first two characters only when the string started as "N "/"S " style
			// (aLeadingNSpace) and the two halves differ in length by exactly the two leading
			// characters.
			if (!(indexOfSpace == frontLength - 1) & aLeadingNSpace && indexOfSpace - 2 == frontLength - 1) {
				retval = retval.Substring(2);
			}
			return retval;
		}

		/// <summary>
		/// Returns true if the text contains statements indicating country border lines that the parser may not be able to detect AND which will break parsing.
		/// These currently include the string "State boundary".
		/// </summary>
		/// <param name="text"></param>
		/// <returns></returns>
		public static bool ContainsStateBoundaries(string text) {
			// Line breaks are turned into spaces and runs of spaces are collapsed to one, so a
			// phrase split across lines still matches as "STATE BOUNDARY".
			text = text.Replace("\r\n", " ").Replace("\n", " ");
			while (text.IndexOf("  ") != -1) {
				text = text.Replace("  ", " ");
			}
			if (text.IndexOf("STATE BOUNDARY", StringComparison.InvariantCultureIgnoreCase) != -1) {
				return true;
			} else if (text.IndexOf("STATE BORDER", StringComparison.InvariantCultureIgnoreCase) != -1) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns true if the text contains statements indicating the polygons are arc-based AND which will break parsing. 
		/// These currently include the words "Arc" but are generic so can be expanded if there are more
		/// </summary>
		/// <param name="text"></param>
		/// <returns></returns>
		public static bool ContainsArcsOrStateBoundaries(string text) {
			text = text.Replace("\r\n", " ").Replace("\n", " ");
			while (text.IndexOf("  ") != -1) {
				text = text.Replace("  ", " ");
			}
			try {
				// The \b anchors stop words that merely contain ARC from counting. This regex
				// search is case-sensitive, unlike the searches that follow it.
				if (Regex.Matches(text, (@"\b(ARC)\b")).Count!=0) {
					return true;
				} else if (text.IndexOf("CLOCKWISE", StringComparison.InvariantCultureIgnoreCase) != -1) {
					return true;
				} else if (text.IndexOf("STATE BOUNDARY", StringComparison.InvariantCultureIgnoreCase) != -1) {
					return true;
				} else if (text.IndexOf("STATE BORDER", StringComparison.InvariantCultureIgnoreCase) != -1) {
					return true;
				} //if..else..
			} catch (NullReferenceException) {
				return true; //Cannot scrape these properly in CVFR and King's sections
			}
			return false;
		}

		/// <summary>
		/// Process a set of matches, look for any coordinate pairs which are identical, and if the text between them doesn't contain arc descriptions, break the polygon at this point.
		/// </summary>
		/// <param name="originalText">Original text of the airspace definition.</param>
		/// <param name="matches">List of matches to search.</param>
		/// <param name="p">Scraping parameters.</param>
		/// <returns>An array of arrays of coordinate matches.</returns>
		public static CoordinateGroup[] GetCoordinateGroupsFromMatches(string originalText, CoordinateScrapingMatch[] matches, ScrapingParameters p) {
			List<CoordinateGroup> retval = new List<CoordinateGroup>();
			// Only the final match can be removed here, and only when it is alone inside brackets
			// and immediately followed by " RADIUS". That is a centre point given in brackets,
			// which is not a polygon vertex.
			for (int i = matches.Length - 1; i >= 0; i--) {
				string leftText, rightText;
				if (matches[i].IsBracketed(originalText, out leftText, out rightText) && i == matches.Length - 1 && leftText.Length == 0 && rightText.StartsWith(" RADIUS", StringComparison.InvariantCultureIgnoreCase)) {
					List<CoordinateScrapingMatch> m = new List<CoordinateScrapingMatch>(matches);
					m.RemoveAt(i);
					matches = m.ToArray();
				}
			}
			// A warning is recorded every time an empty result is returned, so the caller can tell
			// why nothing was produced.
			if (matches.Length == 0) {
				p.AddWarning("No coordinates found.");
				return new CoordinateGroup[0];
			}
			int previousIndex = 0;
			for (int i = 1; i < matches.Length; i++) {
				//Does this pair match?
				if (matches[i].Position == matches[previousIndex].Position) {
					string text = originalText.Substring(matches[i - 1].Index + matches[i - 1].Length, matches[i].Index - matches[i - 1].Index - matches[i - 1].Length);
					if (i == matches.Length - 1 || !TextMentionsArc(text)) {
						List<CoordinateScrapingMatch> coordinates = new List<CoordinateScrapingMatch>();
						for (int j = previousIndex; j <= i; j++) {
							coordinates.Add(matches[j]);
						}
						retval.Add(new CoordinateGroup(originalText, coordinates.ToArray(), previousIndex == 0));
						// The next group starts after the closing point. The extra i++ skips the
						// candidate that would be compared with itself, because previousIndex now
						// equals i.
						previousIndex = i + 1;
						i++;
					}
				}
			}
			// Handles a single polygon whose first point is never repeated. It needs at least
			// three points to be meaningful.
			if (retval.Count == 0 && previousIndex == 0 && matches.Length >= 3) {
				//EARG EC38C2
				bool follwedByPointOfOrigin = false;
				if (!p.AllowOpenPolygons) {
					CoordinateScrapingMatch m = matches[matches.Length - 1];
					string afterText = originalText.Substring(m.Index + m.Length);
					// Only the 25 characters after the last coordinate are searched for "POINT OF
					// ORIGIN", the wording that closes a polygon back to its start.
					afterText = afterText.Substring(0, Math.Min(afterText.Length, 25));
					if (afterText.IndexOf("POINT OF ORIGIN", StringComparison.InvariantCultureIgnoreCase) != -1) {
						follwedByPointOfOrigin = true;
					}
				}
				if (p.AllowOpenPolygons || follwedByPointOfOrigin) {
					List<CoordinateScrapingMatch> coordinates = new List<CoordinateScrapingMatch>();
					for (int i = previousIndex; i < matches.Length; i++) {
						coordinates.Add(matches[i]);
					}
					// Closing is done by appending a copy of the first position. It has zero
					// length and sits at the end of the last match, so text spans stay inside the
					// original coordinates.
					coordinates.Add(new CoordinateScrapingMatch(matches[0].Position, matches[matches.Length - 1].Index + matches[matches.Length - 1].Length, 0));
					retval.Add(new CoordinateGroup(originalText, coordinates.ToArray(), true));
					previousIndex = matches.Length;
					if (p.WarnAboutOpenPolygons && !follwedByPointOfOrigin) {
						p.AddWarning("Polygon was not closed.");
					}
				}
			}
			if (retval.Count == 0) {
				p.AddWarning("Polygon was not closed.");
				return new CoordinateGroup[0];
			}
			// Matches left over after the last closed group make the whole result invalid. There
			// are two exceptions: a single trailing point that repeats the last closing point, and
			// a single trailing point lying inside the only polygon.
			if (previousIndex < matches.Length) {
				//Ends with unclear coordinates.. or unfinished polygon
				CoordinateGroup lastGroup = retval[retval.Count - 1];
				//So last coordinate is same as penultimate and previousIndex is set at last coordinate
				if (previousIndex == matches.Length - 1 && matches[previousIndex].Position == lastGroup.CoordinateMatches[lastGroup.CoordinateMatches.Length - 1].Position) {
					//OK do nothing as we want to allow polygons that end with matching coordinates... ..
				} else if (retval.Count == 1 && previousIndex == matches.Length - 1 && GroupIsPolygonAndContainsPosition(retval[0], matches[previousIndex].Position)) {
					//This is ok because the tail lies within the polygon - for example in French Polynesia NOTAMS
				} else {
					p.AddWarning("Polygon was not closed.");
					return new CoordinateGroup[0];
				}
			}
			//Check validity of groups
			foreach (CoordinateGroup group in retval) {
				//Polygon must have at least three points
				if (group.CoordinateMatches.Length < 3) {
					p.AddWarning("Not enough coordinates in group.");
					return new CoordinateGroup[0];
				}
			} //foreach ..
			return retval.ToArray();
		}
		
		/// <summary>
		/// Check that a coordinate group is a closed polygon that contains the specified position.
		/// </summary>
		/// <param name="coordinateGroup"></param>
		/// <param name="position"></param>
		/// <returns></returns>
		private static bool GroupIsPolygonAndContainsPosition(CoordinateGroup coordinateGroup, EarthPosition position) {
			EarthPosition[] poly = new EarthPosition[coordinateGroup.CoordinateMatches.Length];
			for (int i = 0; i < poly.Length; i++) {
				poly[i] = coordinateGroup.CoordinateMatches[i].Position;
			}
			// The first and last positions must be equal, which means the polygon was closed,
			// before the point-in-polygon test is used.
			return poly[0] == poly[poly.Length - 1] && GeometryUtilities.PointInPolygon(poly, position);
		}

		/// <summary>
		/// Find all the match arrays for the specified text.
		/// </summary>
		/// <param name="text">Text to find matches in.</param>
		/// <returns>An array of arrays of <see cref="CoordinateGroup"/>s, which themselves consist of individiual coordinates that are either latitude or longitude coordinates.</returns>
		public static CoordinateGroup[] GetCoordinateGroupsFromText(string text, ScrapingParameters p) {
			return GetCoordinateGroupsFromMatches(text, FindCleanCoordinateMatches(text), p);
		}

		/// <summary>
		/// Returns whether text mentions an arc in any of the well-known ways.
		/// </summary>
		/// <param name="text">Text to search.</param>
		/// <returns>True if the text mentions an arc, false otherwise.</returns>
		public static bool TextMentionsArc(string text) {
			// The check is made without regard to case. "ARC " needs a trailing space, so "ARC" at
			// the very end of the text is not counted.
			return text.IndexOf("ANTICLOCKWISE", StringComparison.InvariantCultureIgnoreCase) != -1 || text.IndexOf("CLOCKWISE", StringComparison.InvariantCultureIgnoreCase) != -1 || text.IndexOf("ARC ", StringComparison.InvariantCultureIgnoreCase) != -1;
		}

		/// <summary>
		/// Finds radius matches in <paramref name="text"/> and processes them.
		/// </summary>
		/// <param name="text">Text to search.</param>
		/// <returns>Matches, or an empty array if there are no matches.</returns>
		public static RadiusScrapingMatch[] FindCleanRadiusMatches(string text) {
			List<Match> rawMatches = new List<Match>();
			// Both word orders, "RADIUS [OF] 5 NM" and "5 NM RADIUS", are collected. Results are
			// listed with all of the first form before all of the second, not in text order.
			foreach (Match m in Regex.Matches(text, @"\b(RADIUS)\s+(OF\s+)?" + distanceMatch + @"\b", RegexOptions.IgnoreCase)) {
				rawMatches.Add(m);
			}
			foreach (Match m in Regex.Matches(text, @"\b" + distanceMatch + @"\s+(RADIUS)\b", RegexOptions.IgnoreCase)) {
				rawMatches.Add(m);
			}
			List<RadiusScrapingMatch> matches = new List<RadiusScrapingMatch>();
			foreach (Match m in rawMatches) {
				string t = m.Value.Trim();
				if (t.StartsWith("RADIUS", StringComparison.InvariantCultureIgnoreCase)) {
					t = t.Substring(6).Trim();
					if (t.StartsWith("OF", StringComparison.InvariantCultureIgnoreCase)) {
						t = t.Substring(2).Trim();
					}//if..
				} //if..
				// This comparison is case-sensitive, unlike the matching. A lower-case trailing
				// "radius" stays in t, but ScrapeDistance ignores text after the first distance
				// anyway.
				if (t.EndsWith("RADIUS")) {
					t = t.Substring(0, t.Length - 6).Trim();
				}
				double distance = ScrapeDistance(t);
				// Matches whose number cannot be parsed are dropped instead of being added as NaN.
				if (!Double.IsNaN(distance)) {
					matches.Add(new RadiusScrapingMatch() {
						Index = m.Index,
						Length = m.Length,
						RadiusNm = distance,
					});
				} //if..
			} //foreach..
			return matches.ToArray();
		}
	}
}
namespace Garvelix.PelroZo.Scraping {
	/// <summary>
	/// Class defining airspace scraping parameters.
	/// </summary>
	class ScrapingParameters {
		/// <summary>
		/// Default constructor with default value assignment.
		/// </summary>
		public ScrapingParameters() {
			// Open-polygon warnings are on by default. AllowOpenPolygons is off by default, so
			// open polygons are rejected unless a caller opts in.
			WarnAboutOpenPolygons = true; //Only turned off when scraped by a child scraper because defragment will fail anyway
		}

		/// <summary>
		/// Gets or sets a value of whether open polygons are allowed.
		/// </summary>
		public bool AllowOpenPolygons { get; set; }

		/// <summary>
		/// Gets or sets a value of whether a warning should be added if polygons aren't closed.
		/// </summary>
		public bool WarnAboutOpenPolygons { get; set; }

		/// <summary>
		/// Gets or sets a value of whether ambiguous border follow directions are allowed.
		/// </summary>
		public bool AllowAmbiguousBorderFollowDirections { get; set; }

		private string warnings;

		/// <summary>
		/// Gets all the warnings as a single string.
		/// </summary>
		public string Warnings {
			get { return warnings; }
		}

		/// <summary>
		/// Gets a value indicating whether any warnings have been recorded.
		/// </summary>
		public bool HasWarnings {
			// A null value and an empty string both count as no warnings.
			get { return warnings != null && warnings.Length > 0; }
		}

		/// <summary>
		/// Adds a warning to the list of warnings.
		/// </summary>
		/// <param name="warning">Warning to add.</param>
		public void AddWarning(string warning) {
			if (warnings == null || warnings.Length == 0) {
				warnings = warning;
			} else {
				// Warnings are joined into one space-separated string in the order they were
				// added.
				warnings = warnings.Trim() + " " + warning;
			}
		}
	}//class..
}//namespace..
namespace Garvelix.PelroZo.Scraping {
	/// <summary>
	/// Struct defining an array of coordinate matches.
	/// </summary>
	struct CoordinateGroup {
		/// <summary>
		/// The coordinate matches in the group.
		/// </summary>
		public CoordinateScrapingMatch[] CoordinateMatches;

		/// <summary>
		/// Index of the first coordinate match in the group.
		/// </summary>
		public int Start;

		/// <summary>
		/// Length of the coordinate text.
		/// </summary>
		public int Length;

		/// <summary>
		/// Constructor based on coordinate matches and state flags.
		/// </summary>
		/// <param name="originalText"></param>
		/// <param name="coordinateMatches">Coordinate matches array.</param>
		/// <param name="firstGroup">True if this is the first group in the text.</param>
		public CoordinateGroup(string originalText, CoordinateScrapingMatch[] coordinateMatches, bool firstGroup) {
			this.CoordinateMatches = coordinateMatches;
			Start=coordinateMatches[0].Index;
			if (firstGroup) {
				// This searches all text before the first coordinate and finds the first "CIRCLE"
				// in it, not the last. The start is moved only for the first group, so a circle
				// description becomes part of that group's span.
				int lastCircleIndex = originalText.Substring(0, coordinateMatches[0].Index).IndexOf("CIRCLE", StringComparison.InvariantCultureIgnoreCase);
				if (lastCircleIndex != -1) {
					this.Start = lastCircleIndex;
				}
			}
			CoordinateScrapingMatch match=coordinateMatches[coordinateMatches.Length - 1];
			// The span runs from Start to the end of the last match. For a closing point of zero
			// length, that is the end of the preceding coordinate text.
			Length = match.Index + match.Length - Start;
		}

		/// <summary>
		/// Turn the group of coordinate matches into an array of positions.
		/// </summary>
		/// <returns></returns>
		public EarthPosition[] ProducePositions() {
			return ScrapingUtilities.ConvertCoordinateMatches(this.CoordinateMatches);
		}

		/// <summary>
		/// Return the text immediately preceding the specified coordinate
		/// </summary>
		/// <param name="originalText">Original text of the airspace definition.</param>
		/// <param name="matchIndex">Index into the CoordinateMatches array.</param>
		/// <returns></returns>
		public string GetTextBefore(string originalText, int matchIndex) {
			// matchIndex must be at least 1. The text returned is the gap between the previous
			// match and this one.
			int precedingTextStart = CoordinateMatches[matchIndex - 1].Index + CoordinateMatches[matchIndex - 1].Length;
			return originalText.Substring(precedingTextStart, CoordinateMatches[matchIndex].Index - precedingTextStart);
		}
	}
}
namespace Garvelix.PelroZo.Scraping {
	/// <summary>
	/// Struct defining an individual coordinate match, and its position in the main text.
	/// </summary>
	struct CoordinateScrapingMatch {
		/// <summary>
		/// The position of the coordinate match.
		/// </summary>
		public EarthPosition Position;

		/// <summary>
		/// The start index of the match in the text.
		/// </summary>
		public int Index;

		/// <summary>
		/// The length of the match in the text.
		/// </summary>
		public int Length;

		/// <summary>
		/// Constructor based on a new position, an index, and a length.
		/// </summary>
		/// <param name="position">The position of the coordinate match.</param>
		/// <param name="index">The start index of the match in the text.</param>
		/// <param name="length">The length of the match in the text.</param>
		public CoordinateScrapingMatch(EarthPosition position, int index, int length) {
			this.Position = position;
			this.Index = index;
			this.Length = length;
		}

		/// <summary>
		/// Returns whether the coordinate group is encased in brackets, and whether the text to the left or right of the coordinate also contains a bracket.
		/// </summary>
		/// <param name="originalText">Original text of the airspace definition.</param>
		/// <param name="leftText"></param>
		/// <param name="rightText"></param>
		/// <returns></returns>
		public bool IsBracketed(string originalText, out string leftText, out string rightText) {
			leftText = null;
			rightText = null;
			// Finds the nearest '(' before the match. If a ')' lies between that bracket and the
			// match, the bracket is already closed and the match is not inside it.
			int leftIndex = originalText.LastIndexOf('(', this.Index);
			if (leftIndex == -1) {
				return false;
			}
			int rightIndex = originalText.LastIndexOf(')', this.Index);
			if (rightIndex != -1 && rightIndex > leftIndex) {
				return false;
			}
			// The closing ')' is looked for only after the end of the match. leftText and
			// rightText are the text inside the brackets on either side of the coordinate, and
			// both stay null when false is returned.
			rightIndex = originalText.IndexOf(')', this.Index + this.Length);
			if (rightIndex == -1) {
				return false;
			}
			leftText = originalText.Substring(leftIndex + 1, this.Index - leftIndex - 1);
			rightText = originalText.Substring(this.Index + this.Length, rightIndex - this.Index - this.Length);
			return true;
		}

		/// <summary>
		/// Return the text descriptor of the position as a string.
		/// </summary>
		/// <returns>The string descriptor of the position.</returns>
		public override string ToString() {
			return this.Position.ToPlainString();
		}
	}//struct..
}//namespace..
namespace ClipperLib
{
    using System;

    /// <summary>Specifies the clipping operation to be performed.</summary>
    public enum ClipType
    {
        /// <summary>Intersection</summary>
        ctIntersection,
        /// <summary>Union</summary>
        ctUnion,
        /// <summary>Difference</summary>
        ctDifference,
        /// <summary>XOR</summary>
        ctXor
    }

    /// <summary>
    /// The values are ordinal, so inserting a member renumbers the members that follow it.
    /// </summary>
    internal enum Direction
    {
        dRightToLeft,
        dLeftToRight
    }

    internal enum EdgeSide
    {
        esLeft,
        esRight
    }

    /// <summary>Specifies end type of offset operation. </summary>
    public enum EndType
    {
        /// <summary>Ends are joined using the join style specified</summary>
        etClosedPolygon,
        /// <summary>Ends are joined using the standard join style and the first vertex replaces the last </summary>
        etClosedLine,
        /// <summary>Ends are squared off with no extension</summary>
        etOpenButt,
        /// <summary>Ends are squared off and extended by delta units</summary>
        etOpenSquare,
        /// <summary>Ends are rounded off and extended by delta units</summary>
        etOpenRound
    }

    /// <summary>Specifies join type of offset operation </summary>
    public enum JoinType
    {
        /// <summary>Joins are squared off</summary>
        jtSquare,
        /// <summary>Joins are rounded using arc tolerance</summary>
        jtRound,
        /// <summary>Joins are squared off at a distance that factors in the length of the joining lines</summary>
        jtMiter
    }

    /// <summary>Specifies how closed figures are filled.</summary>
    public enum PolyFillType
    {
        /// <summary>
        /// "is filled if the number of edges that intersects a line extending from the point to the right is odd"
        /// </summary>
        pftEvenOdd,
        /// <summary>
        /// "is filled if the number of edges that intersects a line extending from the point to the right is non-zero"
        /// </summary>
        pftNonZero,
        /// <summary>
        /// "is filled if the sum of all edge directions of edges that intersects a line extending from the point to the right is >= 1"
        /// </summary>
        pftPositive,
        /// <summary>
        /// "is filled if the sum of all edge directions of edges that intersects a line extending from the point to the right is &lt;= -1"
        /// </summary>
        pftNegative
    }

    /// <summary>Specifies clip-visibility of a polyon.</summary>
    public enum PolyType
    {
        /// <summary>
        /// Polygon is a clipping candidate.
        /// </summary>
        ptSubject,
        /// <summary>
        /// Polygon is a clipping region candidate. Clipping regions intersect
        /// clipping candidates but have no effect on interect clipping candidates.
        /// </summary>
        ptClip
    }
}
namespace Garvelix.PelroZo
{
    using System;

    /// <summary>
    /// Defines the type of autopilot to enable
    /// </summary>
    public enum AutopilotType
    {
        /// <summary>
        /// No autopilot
        /// </summary>
        None, 
        ///<summary>
        /// NMEA-compliant autopilot
        ///</summary>
        Nmea
    }

    /// <summary>
    /// A supported hardware device that can easily transfer a route to the device.
    /// </summary>
    public enum CompatibleHandheldDevice
    {
        /// <summary>
        /// SkyDemon Mobile - the system will install the correct application on the device
        /// </summary>
        SkyDemonMobile,
        /// <summary>
        /// Garmin 496, 396, 296, 96, 95, etc. Everything Garmin except the 295 (identical screen size to 296). 
        /// </summary>
        Garmin,
        /// <summary>
        /// Skyforce - the format can be imported by Skyforce Compute but SkyDemon does not install any support files into the device folder.
        /// </summary>
        Skyforce,

        // Members the application uses that had none here.
        None = 3,
    }//enum..

    /// <summary>
    /// Begin and End are paired calls that bracket the loading of options.
    /// </summary>
    internal interface IDeserializationAwareOptions {
        void BeginDeserialization();
        void EndDeserialization();
    }

    internal interface IFeatureLauncher {
        void LaunchFeature(MajorFeature feature);
        void LaunchFeature(MajorFeature feature, object parameters);
    }

    internal enum InternetUsageStatus {
        /// <summary>
        /// The user has requested offline mode
        /// </summary>
        ForcedOffline,
        /// <summary>
        /// The user has requested online mode
        /// </summary>
        Online,
        /// <summary>
        /// We've discovered that there is no means to get online
        /// </summary>
        NoConnectionAvailable,
        /// <summary>
        /// We're trying to get online.. .and have failed because of an internal error
        /// </summary>
        OfflineDueToException
    }

    /// <summary>
    /// Major features in the system that you can jump to with a keypress or button shortcut on the Welcome Screen.
    /// </summary>
    internal enum MajorFeature {
        /// <summary>
        /// Values are implicit from zero, so reordering changes the value passed to
        /// IFeatureLauncher.
        /// </summary>
        CreateRoute,
        FindDestination,
        ShowAirfieldPage,
        FindSup,
        FindAic,
        AddFavouriteAirfield,
        LogOutCore,
        FindInFlight,
        BackToWelcomeScreen,
        Find,
        ShowAipSection,
        Checklists
    }//enum..

    internal enum ProductType {
        Unspecified,
        Plates
    }

    /// <summary>
    /// Which frequency slot to populate
    /// </summary>
    public enum RadioFrequencySlot
    {
        /// <summary>
        /// Populate standby frequency
        /// </summary>
        Standby,
        /// <summary>
        /// Populate active frequency
        /// </summary>
        Active
    }

    /// <summary>
    /// Defines which type of handheld radio is being used
    /// </summary>
    public enum RadioType
    {
        /// <summary>
        /// No radio
        /// </summary>
        None,
        /// <summary>
        /// Garmin GTR225
        /// </summary>
        GarminGtr225,
        /// <summary>
        /// Funkegerate Atr833
        /// </summary>
        FunkeAtr833,
        /// <summary>
        /// TQK RT-2X 
        /// </summary>
        TQKrt2,
        /// <summary>
        /// Becker 
        /// </summary>
        Becker
    }

    /// <summary>
    /// Defines the license type in use.
    /// </summary>
    public enum SkyDemonLicenseType
    {
        /// <summary>
        /// A personal license
        /// </summary>
        Personal = 1,
        /// <summary>
        /// A device bound license
        /// </summary>
        Device = 2,
        /// <summary>
        /// An evaluation license
        /// </summary>
        Evaluation = 3,
        /// <summary>
        /// A corporate license
        /// </summary>
        Corporate = 4,
        /// <summary>
        /// A license purchased on iOS
        /// </summary>
        iOS = 5
    }

    /// <summary>
    /// Implicit values start at None = 0, which is also the default of an uninitialised field.
    /// </summary>
    internal enum SkyDemonSound {
        None,
        ExitAirspaceNormal,
        EnterAirspaceNormal,
        ExitAirspaceDanger,
        EnterAirspaceDanger,
        AlarmUrgent,
        AlarmNonUrgent,
        Information,
        Click
    }

    /// <summary>
    /// Declared from most to least urgent. The numeric order matches the priority order.
    /// </summary>
    internal enum SpeechPriority {
        /// <summary>
        /// Cancel whatever is being said or has been said already, and speak this text asap
        /// </summary>
        High,
        /// <summary>
        /// Speak this text after whatever has been spoken already
        /// </summary>
        Normal,
        /// <summary>
        /// Speak this text after everything regardless of whether we've stopped speaking for a while or not
        /// </summary>
        Low
    }//enum..

    /// <summary>
    /// Implicit values start at zero.
    /// </summary>
    internal enum TransitionToOfflineReason {
        DeviceDisconnected,
        NoConnection
    }

    /// <summary>
    /// Used to flag up some aspects of SkyDemon as being widely used by a page. Used when posting feature usage.
    /// </summary>
    public enum UsageFeature
    {
        /// <summary>
        /// A planned route is shown on the map
        /// </summary>
        PlannedRouteOnMap=0,
        /// <summary>
        /// A planned route was created by entering in and waypoints manually
        /// </summary>
        PlannedRouteCreateRouteLinear,
        /// <summary>
        /// A planned route was created by tapping on the map
        /// </summary>
        PlannedRouteCreateRouteLocal,
        /// <summary>
        /// The user tapped Start Again
        /// </summary>
        StartAgain,
        /// <summary>
        /// The user opened a new Forecast/Weather tab.
        /// </summary>
        OpenedWeatherTab,
        /// <summary>
        /// The user has opened a new NOTAM tab for a location.
        /// </summary>
        OpenedNotamTab,
        /// <summary>
        /// The user has opened a new AirfieldInfo tab for a location.
        /// </summary>
        OpenedAirfieldsTab,
        /// <summary>
        /// The user has opened a new airspaces tab for a location.
        /// </summary>
        OpenedWarningsTab,
        /// <summary>
        /// The user has opened a new radio tab for a location.
        /// </summary>
        OpenedRadioTab,
        /// <summary>
        /// The user pressed 'What's here?' for any feature.
        /// </summary>
        OpenedWhatsHere,
        /// <summary>
        /// The user created a briefing pack
        /// </summary>
        CreatedBriefingPack,
        /// <summary>
        /// The user created a debriefing pack
        /// </summary>
        CreatedDebriefingPack,
        /// <summary>
        /// The user opened the Pilot Log
        /// </summary>
        OpenedPilotLog,
        /// <summary>
        /// The user opened the flight details (e.g. altitudes, speeds, fuel usage, cloudbase) of the selected leg
        /// </summary>
        OpenedFlightDetails,
        /// <summary>
        /// The user flew with GPS enabled in SkyDemon
        /// </summary>
        WentFlying,
        /// <summary>
        /// The user ran SkyDemon in Simulator mode and pressed the "Play" button within the ribbon bar. This replaces usage of iPhone Slide2sim.
        /// </summary>
        RanSimulator,
        /// <summary>
        /// The user opened at least one SkyDemon format plate on the Route, Nav or Plate tab
        /// </summary>
        OpenedSkyDemonPlate,
        /// <summary>
        /// The user opened the Mapping menu and used at least one menu item.
        /// </summary>
        OpenedMappingMenu,
        /// <summary>
        /// The user opened the Aerial hotspot window and viewed an image to 4x Zoom
        /// </summary>
        OpenedAerialPhotography,
        /// <summary>
        /// User saved route
        /// </summary>
        SavedRoute,
        /// <summary>
        /// The user tapped home button
        /// </summary>
        PressedHome,
        /// <summary>
        /// The users searched for anything without using wildcards
        /// </summary>
        OpenedSearch,
        /// <summary>
        /// The user opened approach information
        /// </summary>
        OpenedApproachInformation,
        /// <summary>
        /// The user opened admin information
        /// </summary>
        OpenedAdminInformation,
        /// <summary>
        /// The user received traffic or weather information straight from avidyne (via SDTrafficConnection)
        /// </summary>
        UatReceived,
        /// <summary>
        /// The user did something in SkyDemon that we haven't measured
        /// </summary>
        UsedSkyDemon,
        /// <summary>
        /// The user tapped the Flyable Conditions menu item
        /// </summary>
        FlyableConditions,
        /// <summary>
        /// The user tapped the Rainfall Forecast menu item
        /// </summary>
        RainfallForecast,
        /// <summary>
        /// The user collected all 34 creatures
        /// </summary>
        FoundMonster,
        /// <summary>
        /// The user has unlocked fast jet mode
        /// </summary>
        UnlockedFastJet,
        /// <summary>
        /// The used opened a georeferenced plate
        /// </summary>
        OpenedGeoreferencedPlate,
        /// <summary>
        /// The user viewed an AIP plate
        /// </summary>
        ViewedAipPlate,
        /// <summary>
        /// The user used a third party plate
        /// </summary>
        ViewedThirdPartyPlate,
        /// <summary>
        /// User animated weather and reviewed both the rain shading and the satellite
        /// </summary>
        AnimatedWeather,
        /// <summary>
        /// User used the menu item for setting the takeoff time and actually set it (and moved to the dialog so the time was different)
        /// </summary>
        SetTakeoffTime,
        /// <summary>
        /// User opened the cloud log summary tab and pressed the map, table or journey link
        /// </summary>
        OpenedCloudLogSummary,
        /// <summary>
        /// The user opened the user guide
        /// </summary>
        OpenedUserGuide,
        /// <summary>
        /// The user received traffic from someone
        /// </summary>
        ReceivedTraffic,
        /// <summary>
        /// The user reversed a route
        /// </summary>
        ReversedRoute,
        /// <summary>
        /// The user opened the find destination dialog and got a usable destination, whether or not it assigned it to be a destination at the end
        /// </summary>
        FindDestination,
        /// <summary>
        /// The user opened the "airfield brief" menu item and chose a package, pact or pilot log
        /// </summary>
        OpenedAirfieldBriefMenu,
        /// <summary>
        /// The user selected one of the visual approaches on the airfield info page
        /// </summary>
        SelectedVisualApproach,
        /// <summary>
        /// The user undid something
        /// </summary>
        Undo,
        /// <summary>
        /// The user redid something
        /// </summary>
        Redo,
        /// <summary>
        /// The user made a change to their route after unlocking it
        /// </summary>
        ChangedRouteAfterUnlocking,
        /// <summary>
        /// User used a keyboard shortcut
        /// </summary>
        TakeShortcut,
        /// <summary>
        /// User used the direct to function on the Route tab
        /// </summary>
        DirectTo,
        /// <summary>
        /// User opened the pilot notes tab
        /// </summary>
        PilotNotes,
        /// <summary>
        /// User pressed 'send feedback'
        /// </summary>
        SendFeedback,
        /// <summary>
        /// User opened the 3D aerial photo window (but for this restricted numbers, we're not interested in opening the link twice)
        /// </summary>
        OpenedAerialPhotography3D,
        /// <summary>
        /// The user opened the fees/fuel/facilities screen
        /// </summary>
        OpenedFeesFuelFacilities,
        /// <summary>
        /// The user has specified to use the French language option at startup
        /// </summary>
        UsedFrenchTranslation,
        /// <summary>
        /// The user has specified to use the German language option at startup
        /// </summary>
        UsedGermanTranslation,
        /// <summary>
        /// The user has specified to use the Italian language option at startup
        /// </summary>
        UsedItalianTranslation,
        /// <summary>
        /// The user has specified to use the Swedish language option at startup
        /// </summary>
        UsedSwedishTranslation,
        /// <summary>
        /// The user has specified to use the Hungarian language option at startup
        /// </summary>
        UsedHungarianTranslation,
        /// <summary>
        /// The user has just entered the zoom levels where their selected airspace set is able to download the right airspace
        /// </summary>
        ZoomedInFromAfar,
        /// <summary>
        /// The user sent a frequency to a radio device
        /// </summary>
        SentFrequencyToRadio,
        /// <summary>
        /// SkyDemon was allowed to send autopilot commands via NMEA to the autopilot
        /// </summary>
        SendAutopilotCommands,
        /// <summary>
        /// User viewed a bubble published by a third party
        /// </summary>
        UsedInformationBubble,
        /// <summary>
        /// User used the transitive timer
        /// </summary>
        ShowedTransitiveTimer,
        /// <summary>
        /// User used the persistent timer
        /// </summary>
        ShowedPersistentTimer,
        /// <summary>
        /// User has just completed a flight and chosen to stamp international flight onto their log
        /// </summary>
        LoggedInternationalFlight,
        /// <summary>
        /// User asked to open the Find Best Altitude window
        /// </summary>
        FindBestAltitudeForFlight,
        /// <summary>
        /// The user sent a frequency to a radio device
        /// </summary>
        SentFrequencyToRadio2,
        /// <summary>
        /// Occurs when a turning point is renamed.
        /// </summary>
        RenamedTurningpoint,
        /// <summary>
        /// Occurs when a new reminder is added at a turning point.
        /// </summary>
        AddedReminderAtTurningpoint,
        /// <summary>
        /// Occurs when airways mode is enabled.
        /// </summary>
        UsedAirwaysMode,
        /// <summary>
        /// Occurs after the pilot changes the orientation say from course up to north up.
        /// </summary>
        MapOrientationNorthUp,
        /// <summary>
        /// Occurs after the pilot changes the orientation say from course up to heading up.
        /// </summary>
        MapOrientationHeadingUp,
        /// <summary>
        /// Occurs after the pilot changes the orientation say from north up to course up.
        /// </summary>
        MapOrientationCourseUp,
        /// <summary>
        /// Occurs after the pilot performs a "synchronise now" command.
        /// </summary>
        SyncWithMobileMd,
        /// <summary>
        /// Occurs after the pilot opens the in-flight log summary.
        /// </summary>
        OpenedFlightLog,
        /// <summary>
        /// Occurs after the pilot opens the in-flight log summary and interacts with it (e.g. moves the cross hair).
        /// </summary>
        ExploredFlightLog,
        /// <summary>
        /// Occurs after the pilot has entered airways mode and completed a significant distance in that mode.
        /// </summary>
        WaypointsAhead,
        /// <summary>
        /// The user has specified to use the Spanish language option at startup
        /// </summary>
        UsedSpanishTranslation,
        /// <summary>
        /// The user opened the checklists feature in SkyDemon.
        /// </summary>
        OpenedChecklists,
        /// <summary>
        /// The user used the fixed zoom controls introduced in SkyDemon 4.2.
        /// </summary>
        UsedFixedZoomControls,
        /// <summary>
        /// The user flew with a simple aircraft profile.
        /// </summary>
        UsedSimpleAircraft,
        /// <summary>
        /// The user flew with a custom aircraft profile.
        /// </summary>
        UsedAircraftProfile,
        /// <summary>
        /// The user used internet in-flight not for weather purposes.
        /// </summary>
        UsedInternetWhileFlying,
        /// <summary>
        /// The user flew with a route that had more than three waypoints.
        /// </summary>
        WentFlyingWithABRoute,
        /// <summary>
        /// The user flew with a route that consisted of a single zero-distance segment.
        /// </summary>
        WentFlyingWithLocalRoute,
        /// <summary>
        /// The user flew with a their trail and no route.
        /// </summary>
        WentFlyingWithNoRoute,
        /// <summary>
        /// The user asked to print the pilot log.
        /// </summary>
        PrintedPilotLog,
        /// <summary>
        /// The user opened the pilot log in the in-flight log summary page.
        /// </summary>
        OpenedPilotLogInFlight,
        /// <summary>
        /// The user wrote a note in their log.
        /// </summary>
        WroteNoteInLog,
        /// <summary>
        /// The user opened the Country display.
        /// </summary>
        ViewedCountryScreen,
        /// <summary>
        /// The user used an NMEA 0183-compliant GPS receiver or autopilot connected via the serial port.
        /// </summary>
        UsedNmeaDeviceViaSerialPort,
        /// <summary>
        /// The user used an NMEA 0183-compliant GPS receiver or autopilot connected via Bluetooth.
        /// </summary>
        UsedNmeaDeviceViaBluetooth,
        /// <summary>
        /// The user used a network Pilot Aware device connected by UDP.
        /// </summary>
        UsedPilotAwareDeviceViaUdp,
        /// <summary>
        /// The user used a network SkyEcho device connected by UDP.
        /// </summary>
        UsedSkyEchoViaUdp,
        /// <summary>
        /// The user used a network Generic GDL90 device connected by UDP.
        /// </summary>
        UsedGenericGdl90ViaUdp,
        /// <summary>
        /// The user used an active USB Air Avionics AT1.
        /// </summary>
        UsedAirAvionicsAT1,
        /// <summary>
        /// The user used an active PowerFLARM Fusion.
        /// </summary>
        UsedPowerFlarmFusion,
        /// <summary>
        /// The user used an FLARM AirConnect connected by UDP.
        /// </summary>
        UsedFlarmViaAirConnect,
        /// <summary>
        /// The user used an Avidyne IFD device, connected either by serial or over the network.
        /// </summary>
        UsedAvidyneIfd,
        /// <summary>
        /// The user used a GalsavexAvionics SkyView device, connected either by serial or over the network.
        /// </summary>
        UsedGalsavexSkyview,
        /// <summary>
        /// The user used the X-Plane simulator.
        /// </summary>
        UsedXPlaneSimulator,
        /// <summary>
        /// The user used a SDR Flyboxor APEmaster as the GPS device.
        /// </summary>
        UsedFlybox,
        /// <summary>
        /// The user used a Levil as the GPS device.
        /// </summary>
        UsedLevil,
        /// <summary>
        /// The user used location services as the GPS device.
        /// </summary>
        UsedLocationServices,
        /// <summary>
        /// The user used the Send route to Garmin Pilot menu item.
        /// </summary>
        SentRouteToGarminPilot,
        /// <summary>
        /// The user used the "airspace above" column in the pilot log printout.
        /// </summary>
        PilotLogAirspaceAboveColumn,
        /// <summary>
        /// The user used the "minimum fuel" column in the pilot log printout.
        /// </summary>
        PilotLogMinimumFuelColumn,
        /// <summary>
        /// The user used the "fuel remaining" column in the pilot log printout.
        /// </summary>
        PilotLogFuelRemainingColumn,
        /// <summary>
        /// The user used the "RNAV" column in the pilot log printout.
        /// </summary>
        PilotLogRNavColumn,
        /// <summary>
        /// The user opened the local log summary.
        /// </summary>
        OpenedLocalLogSummary,
        /// <summary>
        /// The user filed a SkyDemon-generated route in the UK Integrated Flight Plan system.
        /// </summary>
        FiledFlightplan,
        /// <summary>
        /// The user displayed the 'grid maximum elevation' figures instead of terrain heights.
        /// </summary>
        UsedGridMaximumElevationFigures,
        /// <summary>
        /// The user opened a recent log in the grid elevation log section.
        /// </summary>
        OpenedRecentLog,
        /// <summary>
        /// The user opened SkyDemon in Polish.
        /// </summary>
        UsedPolishTranslation,
        /// <summary>
        /// The user changed a leg level by dragging it.
        /// </summary>
        ChangedLegLevelByDragging,
        /// <summary>
        /// The user changed a leg level by typing it in.
        /// </summary>
        ChangedLegLevelByTyping,
        /// <summary>
        /// The user edited their route by typing in the table.
        /// </summary>
        EditedRouteByTyping
    }//enum..
}
namespace Garvelix.PelroZo.Analysis {
	/// <summary>
	/// Defines the type of an event from the family <see cref="FlightLogEvent"/>.
	/// </summary>
	enum FlightLogEventType : byte {
		/// <summary>
		/// Stored as a byte with implicit values from zero, so new event types must be appended at
		/// the end to keep existing numbers.
		/// </summary>
		None,
		TakeOff,
		Landing,
		EngineOn,
		EngineOff,
		OffBlocks,
		OnBlocks,
		EnteredAirspace,
		LeftAirspace,
		FuelRecorded,
		Text,
		CourseChanged,
		AutomaticStartWhenTakeoffDetected
	}//enum..

	/// <summary>
	/// Defines general properties of a flight log that can't be applied per position.
	/// </summary>
	[Flags]
	public enum FlightLogFlags : byte {
		/// <summary>
		/// No flags set.
		/// </summary>
		None=0,

		/// <summary>
		/// Set when this is a simulated flight.
		/// </summary>
		Simulated=1,

		/// <summary>
		/// Set when this was a flight that has roasted and merged two older flight logs on the device.
		/// </summary>
		Merged=2
	}//enum..

	/// <summary>
	/// The explicit values keep each marker's number fixed even if the members are reordered.
	/// </summary>
	enum FlightLogSerializationMarkerType : byte {
		SerializedRoute=0,
		Snapshots=1,
		Event=2
	}//enum..
}//namespace..
