/*
 * Gives the UK chart its name and terrain colours on top of PelroZoBaseChartRenderer. A static
 * constructor builds one terrain style that every instance shares, and GetTerrainRendering returns
 * it regardless of scale.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Device.Location;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Mapping
{
    class PelroZoUKChartRenderer : PelroZoBaseChartRenderer
    {
        public PelroZoUKChartRenderer()
        {
        }



        public override TerrainRenderingStyle GetTerrainRendering( double scale )
		{
					return terrainRendering;
		}

		public override string ShortName
		{
					// This renderer's ShortName is an empty string.
					get { return string.Empty; }
		}

		public override string FriendlyName
		{
					get { return "PelroZo UK"; }
		}
	

		/// <summary>
		/// This runs once, before the type is first used. The seven elevation entries are in
		/// ascending key order from 500 to 15000.
		/// </summary>
		static PelroZoUKChartRenderer()
		{
			terrainRendering = new TerrainRenderingStyle();
			terrainRendering.LandFillColor = ColorUtility.FromArgb(240, 244, 215);
			terrainRendering.LandBorderColor = ColorUtility.FromArgb(0, 128, 0);
			terrainRendering.ElevationColors = new KeyValuePair<int, Color>[]
			{
							new KeyValuePair<int,Color>(500,ColorUtility.FromArgb(250,250,250)),
							new KeyValuePair<int,Color>(1000,ColorUtility.FromArgb(251,227,162)),
							new KeyValuePair<int,Color>(2000,ColorUtility.FromArgb(237,198,133)),
							new KeyValuePair<int,Color>(3000,ColorUtility.FromArgb(223,167,102)),
							new KeyValuePair<int,Color>(6000,ColorUtility.FromArgb(208,134,69)),
							new KeyValuePair<int,Color>(10000,ColorUtility.FromArgb(211,211,211)),
							new KeyValuePair<int,Color>(15000,ColorUtility.FromArgb(128,128,128)),
			};

		}

     

		/// <summary>
		/// All instances share this static field, so a change made through GetTerrainRendering's
		/// result is seen by every instance.
		/// </summary>
		private static TerrainRenderingStyle terrainRendering;
    }
}
