namespace Garvelix.PelroZo.Scraping {
	/// <summary>
	/// Struct defining an individual radius match, and its position in the main text.
	/// </summary>
	struct RadiusScrapingMatch {
		/// <summary>
		/// The start index of the match in the text.
		/// </summary>
		public int Index;

		/// <summary>
		/// The length of the match in the text.
		/// </summary>
		public int Length;

		/// <summary>
		/// The radius in nautical miles.
		/// </summary>
		public double RadiusNm;
	}//struct..
}//namespace..
