namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// The chart style the map is drawn in; MappingOptions.CreateChartRenderer makes its renderer.
	/// The PelroZo names are the same styles under the newer prefix.
	/// </summary>
	public enum ChartStyle
	{
		SkyDemon,
		SkyDemon2,
		SkyDemon3,
		SkyDemonHighContrast,
		UKCaa,
		GermanDfs,
		FrenchSia,
		Italian,
		PelroZo = SkyDemon,
		PelroZo2 = SkyDemon2,
		PelroZo3 = SkyDemon3,
		PelroZoHighContrast = SkyDemonHighContrast,
	}
}
