/*
 * Holds one run of coordinate matches and the span of source text it covers, from Start for Length
 * characters. The positions and the text between neighbouring matches are both read back from the
 * stored matches.
 */
namespace Garvelix.PelroZo.Scraping
{
	using Garvelix.Mapping;
	using System;

	internal struct CoordinateGroup
	{
		public CoordinateScrapingMatch[] CoordinateMatches;
		public int Start;
		public int Length;

		public CoordinateGroup(string originalText, CoordinateScrapingMatch[] coordinateMatches, bool firstGroup)
		{
			this.CoordinateMatches = coordinateMatches;
			this.Start = coordinateMatches[0].Index;
			// For the first group only, the span is pulled back to the first "CIRCLE" that comes
			// before its first match, with case ignored. The constructor needs at least one match.
			if (firstGroup)
			{
				String preceding = originalText.Substring(0, coordinateMatches[0].Index);
				int circleIndex = preceding.IndexOf("CIRCLE", StringComparison.InvariantCultureIgnoreCase);
				if (circleIndex != -1)
					this.Start = circleIndex;
			}
			CoordinateScrapingMatch last = coordinateMatches[coordinateMatches.Length - 1];
			this.Length = (last.Index + last.Length) - this.Start;
		}

		public EarthPosition[] ProducePositions()
		{
			return ScrapingUtilities.ConvertCoordinateMatches(this.CoordinateMatches);
		}

		public string GetTextBefore(string originalText, int matchIndex)
		{
			// Needs matchIndex of at least 1. For example, a previous match at 10 with length 15
			// and this match at 30 give the five characters from 25 to 29.
			int textBeforeStart = this.CoordinateMatches[matchIndex - 1].Index + this.CoordinateMatches[matchIndex - 1].Length;
			string textBefore = originalText.Substring(textBeforeStart, this.CoordinateMatches[matchIndex].Index - textBeforeStart);
			return textBefore;
		}
	}
}
