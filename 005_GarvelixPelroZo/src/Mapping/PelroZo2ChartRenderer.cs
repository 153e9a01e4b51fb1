using System;
using System.Collections.Generic;
using System.Drawing;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Mapping {

	/// <summary>
	/// Provides an implementation of 'chart rendering' that is specific to a PelroZo chart. 
	/// </summary>
	internal class PelroZo2ChartRenderer : PelroZoBaseChartRenderer {
		/// <summary>
		/// Keys are heights in feet in rising order and must stay sorted. The first band is white,
		/// and the table tops out at 15000.
		/// </summary>
		private static readonly KeyValuePair<int, Color>[] terrainColors = new KeyValuePair<int, Color>[] {
				new KeyValuePair<int, Color>(250, ColorUtility.FromArgb(255, 255, 255)),//Clear ground(125 ft)
				new KeyValuePair<int, Color>(500, ColorUtility.FromArgb(244, 242, 240)),
				new KeyValuePair<int, Color>(1000, ColorUtility.FromArgb(225, 235, 180)),// 1000 ft AMSL
				new KeyValuePair<int, Color>(3000, ColorUtility.FromArgb(210, 220, 140)),// 3000 ft AMSL
					new KeyValuePair<int, Color>(5000, ColorUtility.FromArgb(204, 211, 107)),//This is thee green level (4999 ft AMSL)
				new KeyValuePair<int, Color>(7500, ColorUtility.FromArgb(234, 194, 145)),// 7500ft AMSL
				new KeyValuePair<int, Color>(10000, ColorUtility.FromArgb(226, 186, 124)),// 10000 ft AMSL
				new KeyValuePair<int, Color>(12500, ColorUtility.FromArgb(225, 225, 255)),// 12500 ft AMSL
					new KeyValuePair<int, Color>(15000, ColorUtility.FromArgb(201, 201, 255)),//14999 ft AMSL
			};

		/// <summary>
		/// Initializes a new instance of the PelroZo2ChartRenderer class.
		/// </summary>
		public PelroZo2ChartRenderer() {
		}

		/// <summary>
		/// Creates brush for drawing given terrain color.
		/// </summary>
		/// <param name="projection">
		/// Projection being used for current chart rendering.
		/// </param>
		/// <param name="type">
		/// Type of terrain color to create brush for.
		/// </param>
		/// <param name="largestDimensionNm">
		/// Largest dimension of the area, in nautical miles.
		/// </param>
		/// <param name="borderPen">
		/// Receives the pen for drawing the border, or null.
		/// </param>
		/// <returns>
		/// New brush to use for drawing line with requested color.
		/// </returns>
		public override Garvelix.PelroZo.Drawing.PelroZoBrush CreateGroundCoverBrush(PortableProjection projection,
				GroundCoverType type, double largestDimensionNm, out PelroZoPen borderPen) {
							// Assigned first so every return path, including the null tree case,
							// satisfies the out parameter.
							borderPen = null;

			// Returning null means no fill is drawn for forest types in this style.
			if (type == GroundCoverType.Broadleaf || type == GroundCoverType.Mixed || type == GroundCoverType.Coniferous)
				// Trees
				return null;

			// Below 250000 or at 1000000 and above, a flat fill with no border is returned. Only
			// scales in [250000, 1000000) get the bordered airport style.
			if (type == GroundCoverType.AirportBufferZone) {
				
				// some countires DT for Airport size is too small, therefore we only show Airport Buffers for winthin 1000000 scale
				if (projection.Scale < 250000 || projection.Scale >= 1000000)
					return new Garvelix.PelroZo.Drawing.PelroZoSolidBrush(ColorUtility.FromArgb(192, 243, 227, 184));

				// Airport ground
				float interpol = 0;
				// Because interpol is fixed at 1.0, InterpolateColors gives the second colour, so
				// the pen is (201,172,100) and the fill is alpha 120 (242,207,121).
				interpol = 1.0f;
				borderPen = new Garvelix.PelroZo.Drawing.PelroZoPen(ColorUtility.InterpolateColors(	ColorUtility.FromArgb(168, 168, 0),
																					ColorUtility.FromArgb(201, 172, 100), interpol));
				return new Garvelix.PelroZo.Drawing.PelroZoSolidBrush(ColorUtility.InterpolateColors(	ColorUtility.FromArgb(100, 255, 255, 0),
																												ColorUtility.FromArgb(120, 242, 207, 121), interpol));
			}
			// BroadleafCultivated is used here for restricted ground.
			if (type == GroundCoverType.BroadleafCultivated) {
				// Restricted area.
				return new Garvelix.PelroZo.Drawing.PelroZoSolidBrush(ColorUtility.FromArgb(120, 201, 157, 100));
			}
			// ConiferousCultivated is used here for heliports.
			if (type == GroundCoverType.ConiferousCultivated) {
				// Heliport
				return new Garvelix.PelroZo.Drawing.PelroZoSolidBrush(ColorUtility.FromArgb(120, 173, 122, 60));
			}

			// Any other type is left to the base renderer.
			return base.CreateGroundCoverBrush(projection, type, largestDimensionNm, out borderPen);
		}

		public override string ShortName => "sd2";
		public override string FriendlyName => "PelroZo Terrain";

		public override KeyValuePair<int, Color>[] GetTerrainColors(double scale) {
			return terrainColors;
		}
	}
}
