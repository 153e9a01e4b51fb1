using System;
using Garvelix.Mapping;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Garvelix.Aviation.Data.Scraping {
	
	/// <summary>
	/// Provides helper functions for scraping.
	/// </summary>
	internal static class ScrapingUtilities {
		
		/// <summary>
		/// Regular expression pattern for latitude numbers. These will not mach
		/// starting or ending cardinal letters (N, S).
		/// </summary>
		public static string latitudeNumbers;
		
		/// <summary>
		/// Regular expression pattern for longitude numbers. These will not mach
		/// starting or ending cardinal letters (E, W).
		/// </summary>
		public static string longitudeNumbers;
		
		/// <summary>
		/// Regular expression pettern to match latitude.
		/// </summary>
		public static string latitudeMatch;
		
		/// <summary>
		/// Regular expression pattern to match longitude.
		/// </summary>
		public static string longitudeMatch;
		
		
		static ScrapingUtilities() {
			// A space or any of the listed degree signs is accepted between degrees and minutes.
			string wsymbol = "(( )|º|°|°)?";			
			string quotes = "(( )|’|')?";
			string dblquotes = "(( )|”|\"|'')?";
			
			// Latitude takes exactly two degree digits and longitude three. Minutes and seconds
			// may carry up to four decimals, and each symbol or space between fields is optional.
			latitudeNumbers = "([0-9]{2})" + wsymbol + "([0-9]{2})(\\.[0-9]{1,4})?" + quotes + "(([0-9]{2})((\\.|,)[0-9]{1,4})?)?" + dblquotes;
			longitudeNumbers = "([0-9]{3})" + wsymbol + "([0-9]{2})(\\.[0-9]{1,4})?" + quotes + "(([0-9]{2})((\\.|,)[0-9]{1,4})?)?" + dblquotes;
			
			// The cardinal letter may come before the digits, with an optional space, or directly
			// after them.
			latitudeMatch = "((N|S)( )?" + latitudeNumbers + "|" + latitudeNumbers + "(N|S))";
			longitudeMatch = "((E|W)( )?" + longitudeNumbers + "|" + longitudeNumbers + "(E|W))";
		}

		public static double ScrapeDistance(string p) {
			double result;
			
			//Nautical Miles

			Match m = Regex.Match(p, @"\b([0-9]{1,4}(\.|\,))?([0-9]{1,4})( )?(NM|NAUTICAL MILES)\b");
			if (m.Success) {
				if (m.Value.EndsWith("NM", StringComparison.InvariantCultureIgnoreCase)) {
					string num = m.Value.Substring(0, m.Value.Length - 2).Trim();
					num = num.Replace(",", ".");
					if (!Double.TryParse(num, NumberStyles.Float,
					                     CultureInfo.InvariantCulture, out result)) {
						return double.NaN;
					}
					
					return result;
				} else if (m.Value.EndsWith("NAUTICAL MILES", StringComparison.InvariantCultureIgnoreCase)) {
					// 14 is the length of "NAUTICAL MILES".
					string num = m.Value.Substring(0, m.Value.Length - 14).Trim();
					num = num.Replace(",", ".");
					if (!Double.TryParse(num, NumberStyles.Float,
					                     CultureInfo.InvariantCulture, out result)) {
						return double.NaN;
					}
					
					return result;
				} else {
					throw new NotSupportedException();
				}
			}
			
			//Metres
			
			m = Regex.Match(p, @"\b([0-9]{3,4})( )?(M|METRES)\b");
			if (m.Success) {
				// "METRES" is collapsed to "M" so that both spellings lose a single trailing
				// character.
				string metres = m.Value.Replace("METRES", "M");
				if (!Double.TryParse(metres.Substring(0, metres.Length - 1).Trim(),
				                     NumberStyles.Float,
				                     CultureInfo.InvariantCulture, out result)) {
					return double.NaN;
				}
				
				// 1852 metres make one nautical mile, so 1852 M gives 1.0.
				result /= 1852.0;
				return result;
			}
			
			//Kilometres
			
			m = Regex.Match(p, @"\b([0-9]{1,3}(\.|\,))?([0-9]{1,2})( )?KM\b");
			if (m.Success) {
				// Like the NM branch, a comma decimal mark is turned into a point before parsing
				// with the invariant culture.
				if (!Double.TryParse(m.Value.Substring(0, m.Value.Length - 2).Trim().Replace(",", "."),
				                     NumberStyles.Float,
				                     CultureInfo.InvariantCulture, out result)) {
					return double.NaN;
				}
				
				// Kilometres to nautical miles, 1 / 1.852. For example, 10 KM gives about 5.4.
				result *= 0.539956803;
				return result;
			}
			
			//No Match
			
			return double.NaN;
		}
		
		/// <summary>
		/// Finds pieces of data (eg distance measurements) which contain
		/// nautical miles.
		/// </summary>
		/// <param name="data">Data to search through</param>
		/// <returns>Array of nautical mile descriptions</returns>
		public static int[] FindNauticalMileMatches(string data){
			MatchCollection ms = Regex.Matches(data, @"\b([0-9]{1,3})( )?NM\b");
			int[] ints = new int[ms.Count];
			
			for(int i = 0; i < ms.Count; i++){
				string str = ms[i].Value;
				// At most three digits are matched, so the value always fits in an int.
				ints[i] = int.Parse(str.Substring(0, str.Length - 2).Trim(), CultureInfo.InvariantCulture);
			}
			
			return ints;
		}
		
		/// <summary>
		/// Finds pieces of matching text that represent frequencies. Frequencies
		/// are expected to be matches before processing.
		/// </summary>
		/// <param name="data">String to search for matches in</param>
		/// <returns></returns>
		public static decimal[] FindFrequencyMatches(string data){
			MatchCollection m = Regex.Matches(data,
											  @"\b([0-9]{3})(\.[0-9]{1,3})\b");
			decimal[] result = new decimal[m.Count];
			for(int i = 0; i < m.Count; i++){
				string val = m[i].Value;
				result[i] = decimal.Parse(val, CultureInfo.InvariantCulture);
			}
			
			return result;
		}
		
		/// <summary>
		/// Finds pieces of matching text that represent bearings. Bearings are in the form
		/// of "115.3°".
		/// </summary>
		/// <param name="data">String to search for matches in</param>
		/// <returns></returns>
		public static float[] FindAngleMatches(string data){
			MatchCollection m = Regex.Matches(data, @"\b([0-9]{3})(\.[0-9]{1,3})(º|°)( )\b");
			float[] result = new float[m.Count];
			for(int i = 0; i < m.Count; i++){
				string val = m[i].Value.Trim();
				// After trimming the trailing space, the last character is the degree sign, which
				// is dropped before parsing.
				result[i] = float.Parse(val.Substring(0, val.Length - 1), CultureInfo.InvariantCulture);
			}
			
			return result;
		}

		/// <summary>
		/// Finds pieces of matching text that represent vertical positions in altitude (not flight levels).
		/// </summary>
		/// <param name="data">Data to search through</param>
		/// <returns>Array of altitudes in feet</returns>
		public static float[] FindAltitudeMatches(string data){
			MatchCollection m = Regex.Matches(data, @"\b([0-9]{1,5})(\.[0-9]{1,4})?( )?(FT|ft|M|m)\b");
			float[] ints = new float[m.Count];
			
			for(int i = 0; i < m.Count; i++){
				string str = m[i].Value;
				bool convert = false;
				// The FT check comes first because "FT" and "M" are the only suffixes the pattern
				// allows.
				if (str.EndsWith("FT", StringComparison.InvariantCultureIgnoreCase)) {
					str = str.Substring(0, str.Length - 2).Trim();
				} else if (str.EndsWith("M", StringComparison.InvariantCultureIgnoreCase)) {
					str = str.Substring(0, str.Length - 1).Trim();
					convert = true;
				}
				
				ints[i] = float.Parse(str, CultureInfo.InvariantCulture);
				if (convert) {
					// One foot is 0.3048 m, so 100 M gives about 328 feet.
					ints[i] /= 0.3048f;
				}
			}
			
			return ints;
		}

		/// <summary>
		/// Finds pieces of matching text that represent locations on the surface.
		/// </summary>
		/// <param name="data">Data to search through</param>
		/// <returns>Locations</returns>
		public static EarthPosition[] FindCleanCoordinateMatches(string data) {
			MatchCollection m = FindCoordinateMatches(data);
			if (m.Count != 0) {
				EarthPosition[] eps = new EarthPosition[m.Count];
				for(int i = 0; i < m.Count; i++){
					eps[i] = EarthPosition.ParseForgiving(CleanCoordinate(m[i].Value));
					// One unparsable coordinate empties the whole result, so callers get all
					// positions or none.
					if (eps[i] == EarthPosition.Unknown) {
						return new EarthPosition[0];
					}
				}
				
				return eps;
			}

			//Latitudes and longitudes listed separately, paired by order
			
			MatchCollection mLat = Regex.Matches(data, @"\b" + latitudeMatch + @"\b");
			MatchCollection mLon = Regex.Matches(data, @"\b" + longitudeMatch + @"\b");
			// Separate latitude and longitude lists are paired by position only when their counts
			// agree. Otherwise nothing is returned.
			if (mLat.Count != 0 && mLon.Count == mLat.Count) {
				EarthPosition[] eps = new EarthPosition[mLat.Count];
				for(int i = 0; i < mLat.Count; i++){
					eps[i] = EarthPosition.ParseForgiving(CleanCoordinate(mLat[i].Value + @" " + mLon[i].Value));
					if (eps[i] == EarthPosition.Unknown) {
						return new EarthPosition[0];
					}
				}
				
				return eps;
			}
			
			
			
			return new EarthPosition[0];
		}

		/// <summary>
		/// Matches all pieces matching possible representations of
		/// vertical positions.
		/// </summary>
		/// <param name="data">Data to search through</param>
		/// <returns>Matches</returns>
		public static MatchCollection FindVerticalPositionMatches(string data) {
			//Flight Level
			
			string levelMatchString = @"(FL( )?([0-9]{2,3}))";
			
			//Altitude
			
			string altMatchString = @"(([0-9]{2,5})( )?((FT AGL)|(FT ASFC)|FT|AMSL|MSL|AGL))";
			
			
			// The input is uppercased, so match values come back in capitals whatever the source
			// case.
			return Regex.Matches(data.ToUpperInvariant(), @"\b(" + levelMatchString + @"|" + altMatchString + @"|SFC|GND|UNL|MSL)\b");
		}
		
		/// <summary>
		/// Trims data down to conform to expected formats
		/// for vertical positions.
		/// </summary>
		/// <param name="data">Vertical position to clean</param>
		/// <returns>Cleaned version</returns>
		public static string CleanVerticalPosition(string data) {
			if (data.StartsWith(@"FL", StringComparison.InvariantCultureIgnoreCase)) {
				// Flight levels lose all spaces, so "fl 95" becomes "FL95".
				return data.ToUpper(CultureInfo.InvariantCulture).Replace(" ", string.Empty);
			} else {
				// Both "FT AGL" and "FT ASFC" end up as "<number> AGL".
				if (data.EndsWith("FT AGL", StringComparison.InvariantCultureIgnoreCase)) {
					data = data.Substring(0, (data.Length - 6)).Trim() + " AGL";
				}
				if (data.EndsWith("FT ASFC", StringComparison.InvariantCultureIgnoreCase)) {
					data = data.Substring(0, (data.Length - 7)).Trim() + " AGL";
				}
				return data;
			}
		}
		
		
		/// <summary>
		/// Matches all pieces matching posibble representations of
		/// coordinates. This method does NOT perform any cleaning.
		/// </summary>
		/// <param name="data">Data to search through</param>
		/// <returns>Matches</returns>
		public static MatchCollection FindCoordinateMatches(string data) {
			// A comma, space and slash may each appear once, optionally, between latitude and
			// longitude.
			string coordPatternString = @"\b" + latitudeMatch + @"(,)?( )?(/)?" + longitudeMatch + @"\b";
			
			return Regex.Matches(data, coordPatternString);
		}

		/// <summary>
		/// Cleans up a coordinate following the hiearachy:
		/// <list type="bullet">
		/// 	<item><term>only digits</term></item>
		/// 	<item><term>one cardinal direction seperator</term></item>
		/// 	<item><term>one cardinal direction at the end</term></item>
		/// </list>
		/// </summary>
		/// <param name="originalCoordinate"></param>
		/// <returns></returns>
		public static string CleanCoordinate(string originalCoordinate) {
			// Commas become decimal points, but a comma straight after N or S is held back with a
			// placeholder first so a separator such as "4401N,02130E" is not read as a decimal
			// mark.
			string coord = originalCoordinate.Replace("N,","N^").Replace("S,","S^").Replace(",",".").Replace("N^","N,").Replace("S^","S,");
			// Taken before any stripping: true when the third character is a space, as in "44 01
			// 30N ...". Input shorter than three characters throws here.
			bool startsFullDeg = coord[2] == ' ';
			

			string tempCoord = string.Empty;
			for(int i = 0; i < coord.Length; i++){
				if (char.IsDigit(coord, i) || coord[i] == 'N' || coord[i] == 'S' || coord[i] == 'E' || coord[i] == 'W' || coord[i] == '.'){
					tempCoord += coord[i];
				}
			}
			
			// Inserts exactly one space between the latitude and longitude parts. When the
			// cardinal letters trail, the split goes after N or S ("4401N02130E" becomes "4401N
			// 02130E"); when they lead, it goes before E or W ("N4401E02130" becomes "N4401
			// E02130").
			if (tempCoord.EndsWith("E") || tempCoord.EndsWith("W")) {
				int index = tempCoord.IndexOfAny(new char[]{'N', 'S'});
				if (index != -1) {
					tempCoord = tempCoord.Substring(0, index + 1) + " " + tempCoord.Substring(index + 1);
				}
			} else {
				int index = tempCoord.IndexOfAny(new char[]{'E', 'W'});
				if (index != -1) {
					tempCoord = tempCoord.Substring(0, index) + " " + tempCoord.Substring(index);
				}
			}

			// Remove . before a seperator eg 440N0210.W "." before the "W".
			
			int k = tempCoord.IndexOf(' ');
			// Assumes the space is never the first character, since k - 1 is read.
			if (k != -1 && tempCoord[k - 1] == '.') {
				tempCoord = tempCoord.Substring(0, k - 1) + tempCoord.Substring(k);
			}
			
			// Drop the first two characters when the first part is too long for the second
			
			int fl1 = tempCoord.IndexOf(' ');
			// fl1 is the length of the latitude part and fl2 the length of the longitude part, not
			// counting the space.
			int fl2 = tempCoord.Length - fl1 - 1;
			
			// Trims only when the text began with a spaced degree field, the latitude is not
			// already one character shorter than the longitude, and dropping two characters would
			// make it so. For example, with fl1 = 7 and fl2 = 6, the result is 5 against 6.
			if (!(fl1 == (fl2 - 1)) && startsFullDeg && ((fl1 - 2) == (fl2 - 1))) {
				tempCoord = tempCoord.Substring(2);
			}
			
			return tempCoord;
		}
	}
}
