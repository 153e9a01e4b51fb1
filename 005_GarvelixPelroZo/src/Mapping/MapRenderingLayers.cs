namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// Layers of map overlays that are named rather than numbered. Overlays are drawn in rising
	/// layer order: the scale bar sits over the aircraft (40) and under the instruments (50), and
	/// its pop-up over everything but the weather animation controls (110).
	/// </summary>
	internal static class MapRenderingLayers
	{
		public const int OverlayMapScale = 45;

		public const int OverlayMapScalePopup = 105;
	}
}
