namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// The set of features a chart shows: VFR, IFR or radio.
	/// </summary>
	internal enum ChartFeatures
	{
		Vfr,
		Ifr,
		Radio,
	}
}
