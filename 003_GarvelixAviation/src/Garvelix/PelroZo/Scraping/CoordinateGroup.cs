/*
 * Holds one run of coordinate matches that is treated as a closed shape, and records where the run
 * starts in the source text and how many characters it spans. ScrapingUtilities builds these
 * groups from a list of matches.
 */
using System;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Scraping
{
	struct CoordinateGroup
	{
		public CoordinateScrapingMatch[] CoordinateMatches;
		public int Start;
		public int Length;
		public CoordinateGroup(string originalText, CoordinateScrapingMatch[] coordinateMatches, bool firstGroup)
		{
			CoordinateMatches = coordinateMatches;
			Start = coordinateMatches[0].Index;
			
			// Only the first group is stretched back to an earlier "CIRCLE" keyword. For example,
			// in "CIRCLE AT N5130 W00120" the match starts at 10, so Start moves to 0.
			if (firstGroup)
			{
				string textBefore = originalText.Substring(0, coordinateMatches[0].Index);
				int circleIndex = textBefore.IndexOf("CIRCLE", StringComparison.InvariantCultureIgnoreCase);
				if (circleIndex != -1)
					Start = circleIndex;
			}
			
			CoordinateScrapingMatch lastMatch = coordinateMatches[coordinateMatches.Length - 1];
			// The span runs from Start to the end of the last match, so it includes any keyword
			// and any separators between matches.
			Length = lastMatch.Index + lastMatch.Length - Start;
		}
		
		public EarthPosition[] ProducePositions()
		{
			return ScrapingUtilities.ConvertCoordinateMatches(CoordinateMatches);
		}
		
		public string GetTextBefore(string originalText, int matchIndex)
		{
			// matchIndex must be at least 1. The method returns only the text between the end of
			// the previous match and the start of this one.
			int lastIndexCovered = CoordinateMatches[matchIndex - 1].Index + CoordinateMatches[matchIndex - 1].Length;
			
			string textBetween = originalText.Substring(lastIndexCovered, CoordinateMatches[matchIndex].Index - lastIndexCovered);
			return textBetween;
		}
	}
}
