/*
 * Holds the colours for the virtual radar view's sky, wind, text, and foreground and background
 * land; ChartRenderer's static constructor fills one shared instance.
 */
using System.Drawing;

namespace Garvelix.PelroZo.Mapping
{
	class VirtualRadarRenderingStyle
	{
		public Color SkyColor1;
		public Color SkyColor2;
		public Color WindColor;
		public Color TextColor;
		public Color ForegroundLandColor1;
		public Color ForegroundLandColor2;
		public Color ForegroundLandOutlineColor;
		public Color BackgroundLandColor1;
		public Color BackgroundLandColor2;
		public Color BackgroundLandOutlineColor;

		
	}
}
