namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// How terrain is being drawn in the current render.
	/// </summary>
	internal enum TerrainRenderType
	{
		None,
		Flat,
		Primary,
		RenderAhead,
	}
}
