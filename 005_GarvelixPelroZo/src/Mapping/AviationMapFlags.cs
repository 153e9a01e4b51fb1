namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// Flags of an aviation map render session.
	/// </summary>
	[System.Flags]
	internal enum AviationMapFlags
	{
		None = 0,
		NativeMap = 1,
	}
}
