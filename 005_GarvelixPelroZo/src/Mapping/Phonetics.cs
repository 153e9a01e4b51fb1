namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// The ICAO spelling alphabet, by which single letters are written out on the chart (a
	/// reporting point "W" becomes "Whiskey").
	/// </summary>
	internal static class Phonetics
	{
		static readonly string[] words =
		{
			"Alpha", "Bravo", "Charlie", "Delta", "Echo", "Foxtrot", "Golf", "Hotel", "India", "Juliett", "Kilo", "Lima", "Mike",
			"November", "Oscar", "Papa", "Quebec", "Romeo", "Sierra", "Tango", "Uniform", "Victor", "Whiskey", "X-ray", "Yankee", "Zulu",
		};

		/// <summary>
		/// The spelling word of a letter in either case; any other character is returned as it is.
		/// </summary>
		public static string GetPhoneticString(char c)
		{
			char upper = char.ToUpperInvariant(c);
			if (upper >= 'A' && upper <= 'Z')
				return words[upper - 'A'];
			return c.ToString();
		}
	}
}
