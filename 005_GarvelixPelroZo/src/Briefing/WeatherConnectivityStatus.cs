namespace Garvelix.PelroZo.Briefing
{
	/// <summary>
	/// Whether the atmospheric model downloader has a forecast request outstanding.
	/// </summary>
	enum WeatherConnectivityStatus
	{
		Idle,
		WaitingForForecasts,
	}
}
