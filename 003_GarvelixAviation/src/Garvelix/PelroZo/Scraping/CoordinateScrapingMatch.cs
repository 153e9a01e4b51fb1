/*
 * Records one coordinate found in the text: the position it parsed to and where it sits in the
 * source string. It can also test whether that coordinate sits inside parentheses.
 */
using System;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Scraping
{
	struct CoordinateScrapingMatch
	{
		public EarthPosition Position;
		public int Index, Length;
		
		public CoordinateScrapingMatch(EarthPosition position, int index, int length)
		{
			Position = position;
			Index = index;
			Length = length;
		}

		public bool IsBracketed(string originalText, out string leftText, out string rightText)
		{
			leftText = null;
			rightText = null;

			// Searches backward from the match for the nearest '('. A ')' found after that '(' but
			// before the match means the bracket is already closed.
			int lastLeft = originalText.LastIndexOf('(', Index);
			if (lastLeft == -1) 
				return false;
			int lastRight = originalText.LastIndexOf(')', Index);
			if (lastRight != -1 && lastRight > lastLeft) 
				return false;

			int nextRight = originalText.IndexOf(')', Index + Length);

			if (nextRight == -1) 
				return false;

			// For "(N5130 W00120 RADIUS 5NM)", leftText is empty and rightText is " RADIUS 5NM".
			// The grouping code uses this to drop a circle's centre point.
			leftText = originalText.Substring(lastLeft + 1, Index - lastLeft - 1);
			rightText = originalText.Substring(Index + Length, nextRight - Index - Length);

			return true;
		}

		public override string ToString()
		{
			return Position.ToPlainString();
		}
	}
}
