using System.Collections.Generic;
using System.Drawing;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Mapping
{
	class SkyDemon1ChartRenderer : SkyDemonBaseChartRenderer
	{
		/// <summary>
		/// Upper elevation bounds in ascending order, each with a tint; the top band is 15000.
		/// </summary>
		static readonly KeyValuePair<int, Color>[] terrainColors = new[]
			{
				new KeyValuePair<int, Color>(500, ColorUtility.FromArgb(250, 250, 250)),
				new KeyValuePair<int, Color>(1000, ColorUtility.FromArgb(251, 227, 162)),
				new KeyValuePair<int, Color>(2000, ColorUtility.FromArgb(237, 198, 133)),
				new KeyValuePair<int, Color>(3000, ColorUtility.FromArgb(223, 167, 102)),
				new KeyValuePair<int, Color>(6000, ColorUtility.FromArgb(208, 134, 69)),
				new KeyValuePair<int, Color>(10000, ColorUtility.FromArgb(211, 211, 211)),
				new KeyValuePair<int, Color>(15000, ColorUtility.FromArgb(128, 128, 128)),
			};

		public override TerrainRenderingStyle GetTerrainRendering(double scale)
		{
			// The same table is used at every scale and it is shared, so callers must not
			// change it. The land colours are those of its twin, PelroZoUKChartRenderer.
			return new TerrainRenderingStyle { LandFillColor = ColorUtility.FromArgb(240, 244, 215), LandBorderColor = ColorUtility.FromArgb(0, 128, 0), ElevationColors = terrainColors };
		}

		public override string ShortName => string.Empty;

		public override string FriendlyName => "SkyDemon UK";
	}
}
