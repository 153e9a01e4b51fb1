namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// Named layers of map overlays. The TAF and METAR bubbles sit over the weather and GAFOR
	/// overlays (15, 16) and under the plates (19) and the route (20).
	/// </summary>
	internal static class MapLayer
	{
		public const int TafMetar = 17;
	}
}
