/*
 * Places a heatmap bitmap on a Mercator map by projecting the four corners of its sphere region to
 * local coordinates. The east edge is LongitudeStart plus LongitudeSpan, and the north and south
 * edges are the region's furthest latitudes. The bitmap's pixel size is reported as the native
 * size, which lets the base projection layer map the image onto that quadrilateral.
 */
using Android.OS;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.UI;
using System.Drawing;
using Color = System.Drawing.Color;

namespace Garvelix.PelroZo.Analysis
{
	class HeatmapLayer : ProjectionLayer
	{
		private SphereRegion region;
		private Size bitmapSize;

		public HeatmapLayer(SphereRegion region, Size bitmapSize)
		{
			this.region = region;
			this.bitmapSize = bitmapSize;
		}

		public override void GetProjectionParameters(MercatorProjection projection,
			out PointF topLeft, out PointF topRight, out PointF bottomLeft, out PointF bottomRight, out SizeF nativeSize)
		{
			topLeft = projection.WorldToLocal(new EarthPosition(region.LongitudeStart, region.FurthestNorth));
			topRight = projection.WorldToLocal(new EarthPosition(region.LongitudeStart + region.LongitudeSpan, region.FurthestNorth));
			bottomLeft = projection.WorldToLocal(new EarthPosition(region.LongitudeStart, region.FurthestSouth));
			bottomRight = projection.WorldToLocal(new EarthPosition(region.LongitudeStart + region.LongitudeSpan, region.FurthestSouth));
			nativeSize = bitmapSize;
		}
	}
}
