/*
 * Places a bitmap covering a longitude/latitude region onto a Mercator map view. It reports the
 * local positions of the region's four corners and the bitmap's pixel size, so the base layer can
 * stretch the image between them. The image arrives later through SetResult, and a null result
 * passes a null bitmap on.
 */
using System.Drawing;
using Android.Content;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Briefing
{
	internal class OnscreenTileLayer : ProjectionLayer
	{
		public OnscreenTileLayer (Garvelix.Mapping.SphereRegion region, Size tileSize)
		: base (UserInterfaceHelpers.CurrentActivity)
		{
			this.region = region;
			this.tileSize = tileSize;
		}
		Garvelix.Mapping.SphereRegion region;
		Size tileSize;

		public void SetResult (MemoryBitmap bitmap)
		{
			SetImageBitmap (bitmap?.Bitmap);
		}

		/// <summary>
		/// The west edge is LongitudeStart and the east edge is LongitudeStart plus LongitudeSpan.
		/// FurthestNorth gives the top corners and FurthestSouth the bottom ones.
		/// </summary>
		public override void GetProjectionParameters (MercatorProjection projection, out PointF topLeft, out PointF topRight, out PointF bottomLeft, out PointF bottomRight, out SizeF nativeSize)
		{
			topLeft     = projection.WorldToLocal (new Garvelix.Mapping.EarthPosition (region.LongitudeStart,                   region.FurthestNorth));
			topRight    = projection.WorldToLocal (new Garvelix.Mapping.EarthPosition (region.LongitudeStart + region.LongitudeSpan,   region.FurthestNorth));
			bottomLeft  = projection.WorldToLocal (new Garvelix.Mapping.EarthPosition (region.LongitudeStart,                   region.FurthestSouth));
			bottomRight = projection.WorldToLocal (new Garvelix.Mapping.EarthPosition (region.LongitudeStart + region.LongitudeSpan,   region.FurthestSouth));
			
			nativeSize = tileSize;
		}
	}
}
