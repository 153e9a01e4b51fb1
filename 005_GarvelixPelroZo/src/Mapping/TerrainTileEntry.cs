/*
 * Holds one rendered terrain tile: its bitmap, whether the data is complete, the renderer that
 * drew it and its address. The disk cache creates entries with complete data set to true.
 */
namespace Garvelix.PelroZo.Mapping
{
	using System.Drawing;
	using System.Windows.Forms;
	using Garvelix.PelroZo.Drawing;

	internal class TerrainTileEntry
	{
		private Bitmap image;
		private bool completeData;
		/// <summary>
		/// Public and writable, and never set by this class.
		/// </summary>
		public int CacheToken;
		private ChartRenderer chartRenderer;
		private TerrainTileAddress address;

		public TerrainTileEntry( Bitmap image, bool completeData, ChartRenderer chartRenderer, TerrainTileAddress address )
		{
			this.image = image;
			this.completeData = completeData;
			this.chartRenderer = chartRenderer;
			this.address = address;
		}

		public Bitmap Image { get { return this.image; } }

		public bool CompleteData { get { return this.completeData; } }

		public ChartRenderer ChartRenderer { get { return this.chartRenderer; } }

		public TerrainTileAddress Address { get { return this.address; } }
	}
}
