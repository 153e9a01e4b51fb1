/*
 * Shows the current zoom level as large outlined text floating above a chosen map position.
 * StartDisplay stores the position and turns drawing on, StopDisplay turns it off, and each call
 * invalidates the overlay so the change is redrawn.
 */
using System.Drawing;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Mapping {
	class MapScalePopupOverlay : MapOverlay {
		private EarthPosition displayPosition;
		private bool displaying;

		public MapScalePopupOverlay() {
            Layer = MapRenderingLayers.OverlayMapScalePopup;
			Visibility = MapOverlayVisibility.Visible;
		}

        protected internal override void Draw(OverlayRenderEventArgs e, DrawingContext context, FontCache mapFonts, bool printing) {
			if (!displaying) return;
			string s = MapScaleUtilities.GetShortZoomLevel(Map.EffectiveProjection.Scale);
			// The font is sized so the sample letters fill 10 mm on phones and 15 mm elsewhere,
			// and it is disposed after every draw.
			using (var font = IndependentText.CreateFontToFitHeight(context, FontSizing.ReadingFontFamily, ScaledRendering.MM(ScaledRendering.IsPhone ? 10 : 15), "AaBbCc")) {
				var size = context.MeasureText(s, font);
				var local = e.Projection.WorldToLocalPlatform(displayPosition);
				// Centres the text horizontally on the position, with its bottom edge 10 mm above
				// that point.
				var bounds = new Rectangle(
					(int)(local.X - size.Width / 2), (int)(local.Y - size.Height - ScaledRendering.MM(10)), size.Width, size.Height);
				IndependentText.DrawOutlinedText(context, s, font, bounds, TextHAlign.Center, TextVAlign.Middle, false, ColorUtility.White, ColorUtility.Black);
			}
		}

		public void StartDisplay(EarthPosition displayPosition){
			this.displayPosition = displayPosition;
			this.displaying = true;
			this.Invalidate();
		}

		public void StopDisplay(){
			displaying = false;
			Invalidate();
		}
	}
}
