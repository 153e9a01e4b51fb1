/*
 * Pairs a parsed position with the index and length of the text it was read from. It can also test
 * whether that text sits inside a round bracket that has not yet been closed.
 */
namespace Garvelix.PelroZo.Scraping
{
	using Garvelix.Mapping;

	internal struct CoordinateScrapingMatch
	{
		public EarthPosition Position;

		public int Index;
		public int Length;

		public CoordinateScrapingMatch(EarthPosition position, int index, int length)
		{
			this.Position = position;
			this.Index = index;
			this.Length = length;
		}

		public bool IsBracketed(string originalText, out string leftText, out string rightText)
		{
			leftText = null;
			rightText = null;
			// Searches backward from the match start. A ')' between that '(' and the match means
			// the bracket has already closed, so the match is not bracketed.
			int openBracketIndex = originalText.LastIndexOf('(', this.Index);
			if (openBracketIndex == -1)
				return false;
			int closeBracketIndex = originalText.LastIndexOf(')', this.Index);
			if (closeBracketIndex != -1 && closeBracketIndex > openBracketIndex)
				return false;
			closeBracketIndex = originalText.IndexOf(')', this.Index + this.Length);
			if (closeBracketIndex == -1)
				return false;
			// leftText lies between the '(' and the match, and rightText between the match end and
			// the next ')'. For "(" + coordinate + " RADIUS 5NM)", leftText is empty and rightText
			// is " RADIUS 5NM".
			leftText = originalText.Substring(openBracketIndex + 1, this.Index - (openBracketIndex + 1));
			rightText = originalText.Substring(this.Index + this.Length, closeBracketIndex - (this.Index + this.Length));
			return true;
		}

		public override string ToString()
		{
			return this.Position.ToPlainString();
		}
	}
}
