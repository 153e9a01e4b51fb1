namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// Called for each terrain tile once it has been drawn.
	/// </summary>
	internal delegate void TerrainTileReadyCallback(TerrainTileEntry tile);
}
