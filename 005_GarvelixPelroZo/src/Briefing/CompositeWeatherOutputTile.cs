/*
 * Holds one rendered weather tile: the input tile it came from, the parameters used, the decoded
 * bitmap, and the sampling spacing. The tile owns the bitmap and frees it on Dispose.
 */
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Briefing
{
	#region Composite Weather Output Tile

	internal class CompositeWeatherOutputTile : OnscreenTileResult
	{
		private CompositeWeatherInputTile inputTile;
		private CompositeWeatherParameters parameters;
		private MemoryBitmap bitmap;

		public CompositeWeatherOutputTile(CompositeWeatherInputTile inputTile, CompositeWeatherParameters parameters, MemoryBitmap bitmap, int pixelSpacing)
		{
			this.inputTile = inputTile;
			this.parameters = parameters;
			this.bitmap = bitmap;
			this.PixelSpacing = pixelSpacing;
		}

		public CompositeWeatherInputTile InputTile
		{
			get { return this.inputTile; }
		}

		public CompositeWeatherParameters Parameters
		{
			get { return this.parameters; }
		}

		public override MemoryBitmap Bitmap
		{
			get { return this.bitmap; }
		}

		public int PixelSpacing
		{
			get;
			private set;
		}

		/// <summary>
		/// Nulling the field makes repeated Dispose calls harmless. Bitmap returns null afterwards.
		/// </summary>
		public override void Dispose()
		{
			if (bitmap != null)
			{
				bitmap.Dispose();
				bitmap = null;
			}
		}
	}

	#endregion
}
