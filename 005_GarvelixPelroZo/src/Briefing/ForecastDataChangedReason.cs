namespace Garvelix.PelroZo.Briefing
{
	/// <summary>
	/// Why the atmospheric model's forecast data changed: read from disk at start, or newly
	/// downloaded.
	/// </summary>
	public enum ForecastDataChangedReason
	{
		InitialDeserialization,
		DataUpdate,
	}
}
