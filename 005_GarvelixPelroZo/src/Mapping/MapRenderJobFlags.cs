namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// The kind of a map render job: a normal render, one ahead of the user's panning, or one for printing.
	/// </summary>
	[System.Flags]
	internal enum MapRenderJobFlags
	{
		None = 0,
		RenderAhead = 1,
		Printing = 2,
	}
}
