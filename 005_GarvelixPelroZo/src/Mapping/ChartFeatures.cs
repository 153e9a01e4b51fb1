namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// The set of features a chart shows: VFR, IFR or radio.
	/// </summary>
	public enum ChartFeatures
	{
		Vfr,
		Ifr,
		Radio,
	}
}
