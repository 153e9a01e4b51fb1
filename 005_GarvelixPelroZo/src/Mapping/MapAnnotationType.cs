namespace Garvelix.PelroZo
{
	/// <summary>
	/// The weather drawn over the map: none, the weather downloaded from the internet, or the
	/// weather received over UAT. Weather is the older name of InternetWeather.
	/// </summary>
	internal enum MapAnnotationType
	{
		None,
		InternetWeather,
		UatWeather,
		Weather = InternetWeather,
	}
}
