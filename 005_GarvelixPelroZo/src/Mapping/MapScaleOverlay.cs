/*
 * Draws a distance scale bar in the bottom-left corner of the map, labelled with the short zoom
 * level and a rounded distance, using MapScaleUtilities to size the bar and then draw it.
 */
using System;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Mapping {
	class MapScaleOverlay : MapOverlay {
		private int offsetScaleAmount = 0;

        public MapScaleOverlay() {
            Layer = MapRenderingLayers.OverlayMapScale;
        }

        /// <summary>
        /// Horizontal shift of the bar in platform units; only a changed value invalidates the
        /// overlay, so setting the same value again does not trigger a redraw.
        /// </summary>
        public int OffsetScaleAmount {
			get{ return offsetScaleAmount; }
			set{
				if (value != offsetScaleAmount){
					offsetScaleAmount = value;
					Invalidate();
				}
			}
		}

        protected internal override void Draw(OverlayRenderEventArgs e, DrawingContext context, FontCache mapFonts, bool printing) {
			float height = ScaledRendering.MM(3f);
			var boundsLogical = e.Projection.GetClientBoundsInPlatformCoordinates();
			// A 50 mm by 3 mm box inset 1 mm from the client area's left and bottom edges.
			var bounds = new System.Drawing.RectangleF(
				boundsLogical.X + ScaledRendering.MM(1f),
				boundsLogical.Bottom - height - ScaledRendering.MM(1f), ScaledRendering.MM(50f), height);
			if (OffsetScaleAmount != 0) bounds.X += OffsetScaleAmount;
			double unitsWidth;
			string formattedDistance;
			int pixelWidth = MapScaleUtilities.GetScalePixelWidth(e.Projection, (int)Math.Round(bounds.Width), out unitsWidth, out formattedDistance);

			MapScaleUtilities.DrawScale(context, bounds, mapFonts.SmallFont, e.Projection.Scale, pixelWidth, formattedDistance, true);
		}
	}
}
