using System.Collections.Generic;
using System.Drawing;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Mapping {
	/// <summary>
	/// Provides an implementation of 'chart rendering' that is specific to a PelroZo chart. 
	/// </summary>
	internal class PelroZo4ChartRenderer : PelroZo2ChartRenderer {
	/// <summary>
	/// Each entry pairs a height in feet with a colour, in rising order, so entries must stay
	/// sorted by key. Note that the 14000 band is pure white, the same as the first band.
	/// </summary>
	private static readonly KeyValuePair<int, Color>[] terrainColors = new KeyValuePair<int, Color>[] {
				new KeyValuePair<int, Color>(500, ColorUtility.FromArgb(255, 255, 255)),//Clear ground(125 ft)
				new KeyValuePair<int, Color>(1000, ColorUtility.FromArgb(244, 247, 242)),//1000 ft amsl
				new KeyValuePair<int, Color>(2000, ColorUtility.FromArgb(233, 242, 206)),//2000 ft amsl
				new KeyValuePair<int, Color>(3000, ColorUtility.FromArgb(227, 235, 182)),//3000 ft amsl
				new KeyValuePair<int, Color>(4000, ColorUtility.FromArgb(238, 242, 189)),//4000 ft amsl
				new KeyValuePair<int, Color>(5000, ColorUtility.FromArgb(250, 247, 195)),//5000 ft amsl
				new KeyValuePair<int, Color>(6000, ColorUtility.FromArgb(251, 238, 189)),//6000 ft amsl
				new KeyValuePair<int, Color>(7000, ColorUtility.FromArgb(248, 213, 185)),//7000 ft amsl
				new KeyValuePair<int, Color>(8000, ColorUtility.FromArgb(234, 195, 192)),//8000 ft amsl
				new KeyValuePair<int, Color>(9000, ColorUtility.FromArgb(223, 193, 206)),//9000 ft amsl
				new KeyValuePair<int, Color>(10000, ColorUtility.FromArgb(241, 220, 227)),//10000 ft amsl
				new KeyValuePair<int, Color>(12000, ColorUtility.FromArgb(250, 243, 246)),//12000 ft amsl
				new KeyValuePair<int, Color>(14000, ColorUtility.FromArgb(255, 255, 255)),//14000 ft amsl
				new KeyValuePair<int, Color>(16000, ColorUtility.FromArgb(244, 247, 253)),//16000 ft amsl
				new KeyValuePair<int, Color>(18000, ColorUtility.FromArgb(236, 242, 252)),//18000 ft amsl
				new KeyValuePair<int, Color>(20000, ColorUtility.FromArgb(206, 217, 233)),//20000 ft amsl
				new KeyValuePair<int, Color>(22000, ColorUtility.FromArgb(170, 188, 210)),//22000 ft amsl
				new KeyValuePair<int, Color>(25000, ColorUtility.FromArgb(147, 167, 192)),//24999 ft amsl
			};

	/// <summary>
	/// Initializes a new instance of the PelroZo4ChartRenderer class.
	/// </summary>
	public PelroZo4ChartRenderer() {
 }
	
		/// <summary>
		/// Returns the same table at every scale, and the shared static array itself, so a caller
		/// that changes an entry changes it for every later call.
		/// </summary>
		public override KeyValuePair<int, Color>[] GetTerrainColors(double scale) {
			return terrainColors;
		}

		/// <summary>
		/// Short name "sd4"; it should stay distinct from the "sd2" and "sd3" names of the sibling
		/// renderers.
		/// </summary>
		public override string ShortName => "sd4";
		public override string FriendlyName => "PelroZo Terrain 2";

	}
}
