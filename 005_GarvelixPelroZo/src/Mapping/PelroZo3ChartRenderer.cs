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
	internal class PelroZo3ChartRenderer : PelroZo2ChartRenderer {
		/// <summary>
		/// Only two bands: white up to 10000 and one tan band up to 15000. The tan matches the 7500
		/// band of the parent table.
		/// </summary>
		private static readonly KeyValuePair<int, Color>[] terrainColors = new KeyValuePair<int, Color>[] {
				new KeyValuePair<int, Color>(10000, ColorUtility.FromArgb(255, 255, 255)),//Clear ground(125 ft)
				new KeyValuePair<int, Color>(15000, ColorUtility.FromArgb(234, 194, 145)),//10000 ft AMSL
			};

		/// <summary>
		/// Initializes a new instance of the PelroZo3ChartRenderer class.
		/// </summary>
		public PelroZo3ChartRenderer() {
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
							// The out parameter must be assigned on every path. None of the types
							// handled here draws a border.
							borderPen = null;

			// Broadleaf, mixed and coniferous all get the same alpha of 100 and step down in
			// green. The parent returns null for these, so here trees are drawn rather than
			// skipped.
			if (type == GroundCoverType.Broadleaf)
				return new PelroZoSolidBrush(ColorUtility.FromArgb(100, 160, 225, 50));
			if (type == GroundCoverType.Mixed)
				return new PelroZoSolidBrush(ColorUtility.FromArgb(100, 144, 205, 39));
			if (type == GroundCoverType.Coniferous)
				return new PelroZoSolidBrush(ColorUtility.FromArgb(100, 128, 186, 29));
			// Sparse low coniferous uses a lower alpha of 80, so it shows fainter than denser
			// forest.
			if (type == GroundCoverType.ConiferousSparseLow) {
				return new Garvelix.PelroZo.Drawing.PelroZoSolidBrush(ColorUtility.FromArgb(80, 224, 224, 51));}

			// Any other type falls through to the parent, which may set its own border pen.
			return base.CreateGroundCoverBrush(projection, type, largestDimensionNm, out borderPen);
		}

		public override string ShortName => "sd3";
		public override string FriendlyName => "PelroZo Ground Cover";

		public override KeyValuePair<int, Color>[] GetTerrainColors(double scale) {
			return terrainColors;
		}

		/// <summary>
		/// Off-white land fill, used together with the two-band terrain table above.
		/// </summary>
		public override Color LandFillColor => ColorUtility.FromArgb(250, 250, 250);
	}
}
