/*
 * Pairs a radar tile with the memory bitmap drawn for it, so the result can be shown on screen and
 * then freed. RadarTileResult owns that bitmap; RadarWhatsHereData carries only a single
 * timestamp.
 */
using System;
using Garvelix.Aviation;
using Garvelix.Aviation.Weather;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using System.Net.Http;
using System.Collections.Concurrent;
using System.Windows.Forms;
using System.Drawing;

namespace Garvelix.PelroZo.Briefing
{
	#region "RadarWhatsHereData"
	class RadarWhatsHereData
	{
		public DateTime Model;
	}
	#endregion

	class RadarTileResult : OnscreenTileResult
	{
		RadarTile inputTile;
		MemoryBitmap bitmap;

		public RadarTileResult(RadarTile inputTile, MemoryBitmap bitmap)
		{
			this.inputTile = inputTile;
			this.bitmap = bitmap;
		}

		public RadarTile InputTile
		{
			get
			{
				return inputTile;
			}
		}

		public override MemoryBitmap Bitmap
		{
			get
			{
				return bitmap;
			}
		}

		/// <summary>
		/// Disposes the bitmap and clears the field, so a second Dispose call does nothing and
		/// Bitmap returns null afterwards.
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
}
