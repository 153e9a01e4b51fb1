namespace Garvelix.PelroZo.Briefing
{
	/// <summary>
	/// Which composite weather layer (personal minima or cloud tops) is shown on the map.
	/// </summary>
	public enum CompositeWeatherType
	{
		None,
		/// <summary>
		/// The overlay's name for None.
		/// </summary>
		Off = None,
		FlyableConditions,
		FlyableAboveCloud,
	}
}
