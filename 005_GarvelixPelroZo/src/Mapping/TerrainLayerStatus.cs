namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// The state of the cached terrain layer: to be redrawn, drawn with some tiles still missing, or drawn with every tile.
	/// </summary>
	internal enum TerrainLayerStatus
	{
		Invalid,
		Valid,
		ValidAndComplete,
	}
}
