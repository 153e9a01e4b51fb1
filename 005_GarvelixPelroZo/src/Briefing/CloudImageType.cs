namespace Garvelix.PelroZo.Briefing
{
	/// <summary>
	/// The cloud pictures that WeatherDrawing.DrawCloud draws. Each numbered family holds three
	/// consecutive variants, which the virtual radar picks between at random.
	/// </summary>
	enum CloudImageType
	{
		CumuloNimbus,
		ToweringCumulous,
		Stratus1,
		Stratus2,
		Stratus3,
		Broken1,
		Broken2,
		Broken3,
		Cumulus1,
		Cumulus2,
		Cumulus3,
		Few1,
		Few2,
		Few3,
		/// <summary>
		/// The older virtual radar's name for a cumulus picture.
		/// </summary>
		Cumulous = Cumulus1,
		/// <summary>
		/// The older virtual radar's name for a layer of overcast cloud.
		/// </summary>
		Overcast = Stratus1,
	}
}
