/*
 * Draws a fixed image stretched over a longitude/latitude rectangle of the map. It hands the
 * rectangle's four corners and the current projection to MapDrawingUtilities.OverlayImage at full
 * opacity.
 */
namespace Garvelix.PelroZo.Mapping
{
	using System.Drawing;
	using Garvelix.Mapping;
	using Garvelix.PelroZo.Drawing;
	using Garvelix.PelroZo.Navigation;

	internal class MercatorImageOverlay : MapOverlay
	{
		private Image image;

		private SphereRegion region;

		public MercatorImageOverlay( Image image, SphereRegion region )
		{
			this.image = image;
			this.region = region;
		}

		internal protected override void Draw( OverlayRenderEventArgs e, DrawingContext context, FontCache mapFonts, bool printing )
		{
			// Corners go clockwise from north-west: NW, NE, SE, SW. The cast means the stored
			// image must be a Bitmap.
			MapDrawingUtilities.OverlayImage( context, (Bitmap) this.image, new EarthPosition[]
			{
				new EarthPosition( this.region.LongitudeStart, this.region.FurthestNorth ),
				new EarthPosition( this.region.LongitudeStart + this.region.LongitudeSpan, this.region.FurthestNorth ),
				new EarthPosition( this.region.LongitudeStart + this.region.LongitudeSpan, this.region.FurthestSouth ),
				new EarthPosition( this.region.LongitudeStart, this.region.FurthestSouth )
			}, e.Projection, 1.0f );
		}
	}
}
