/*
 * Shows one radar tile's bitmap on the Mercator map. The bitmap is set once in the constructor,
 * and its pixel size is kept as the native size. GetProjectionParameters pins the bitmap to a
 * square cell anchored at tile.Position.
 */
using System.Drawing;
using Android.Content;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Briefing
{
	internal class TacticalRainTileLayer : ProjectionLayer
	{
		public TacticalRainTileLayer (Context context, TacticalRadarTile tile)
		: base (context)
		{
			this.tile = tile;
			
			tileSize = new Size (tile.Bitmap.Width, tile.Bitmap.Height);
			SetImageBitmap (tile.Bitmap);
		}
		TacticalRadarTile tile;
		Size tileSize;

		public override void GetProjectionParameters (MercatorProjection projection, out PointF topLeft, out PointF topRight, out PointF bottomLeft, out PointF bottomRight, out SizeF nativeSize)
		{
			// Position is the bottom-left corner: the right edge is X plus precision and the top
			// edge is Y plus precision. For example, position (10, 50) spans to (15, 55).
			const double precision = 5;

			topLeft     = projection.WorldToLocal (new EarthPosition (tile.Position.X,               tile.Position.Y + precision));
			topRight    = projection.WorldToLocal (new EarthPosition (tile.Position.X + precision,   tile.Position.Y + precision));
			bottomLeft  = projection.WorldToLocal (new EarthPosition (tile.Position.X,               tile.Position.Y));
			bottomRight = projection.WorldToLocal (new EarthPosition (tile.Position.X + precision,   tile.Position.Y));

			nativeSize = tileSize;
		}
	}
}
