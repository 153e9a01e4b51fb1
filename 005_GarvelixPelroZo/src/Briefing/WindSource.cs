namespace Garvelix.PelroZo.Briefing
{
	/// <summary>
	/// Where an airfield's surface wind came from: its METAR, the forecast model, or nowhere.
	/// </summary>
	enum WindSource
	{
		None,
		Metar,
		Gfs,
	}
}
