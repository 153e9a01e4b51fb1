namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// The animation the wind overlay is running.
	/// </summary>
	internal enum WindAnimationType
	{
		None,
		Point,
	}
}
