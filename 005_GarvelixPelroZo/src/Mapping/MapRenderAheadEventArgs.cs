using System;
using System.Drawing;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// Offers a handler the chance to have the map drawn ahead of the user's panning: it sets
	/// AheadProjection, the area to draw, and PixelSize. Nothing is drawn when AheadProjection
	/// stays null.
	/// </summary>
	internal class MapRenderAheadEventArgs : EventArgs
	{
		public MapRenderAheadEventArgs(MercatorProjection projection)
		{
			Projection = projection;
		}

		/// <summary>
		/// The projection the map is showing.
		/// </summary>
		public MercatorProjection Projection { get; private set; }

		public MercatorProjection AheadProjection { get; set; }

		public Size PixelSize { get; set; }
	}
}
