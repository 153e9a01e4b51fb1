namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// How drawing the terrain layer ended: cancelled, drawn with some tiles still missing, or
	/// drawn with every tile.
	/// </summary>
	internal enum DrawTerrainLayerResult
	{
		Cancelled,
		Completed,
		CompletedWithAllTiles,
	}
}
