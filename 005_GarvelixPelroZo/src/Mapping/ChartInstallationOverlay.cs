using System;
using System.Drawing;
using Garvelix.Aviation;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// While charts are being installed and loaded in the background, shows what is being loaded
	/// in a box at the top of the map; the box goes once loading has finished.
	/// </summary>
	internal class ChartInstallationOverlay : MapOverlay
	{
		private ApplicationEnvironment environment;

		public ChartInstallationOverlay(ApplicationEnvironment environment)
		{
			this.environment = environment;
			environment.DataManager.BackgroundLoadingStatusChanged += OnBackgroundLoadingStatusChanged;
			Layer = 100;
		}

		/// <summary>
		/// The status changes on the loading thread, so the redraw is asked for on the UI thread.
		/// </summary>
		private void OnBackgroundLoadingStatusChanged(object sender, EventArgs e)
		{
			environment.EnqueueOperation(delegate { Invalidate(); });
		}

		protected override internal void Draw(OverlayRenderEventArgs e, DrawingContext context, FontCache mapFonts, bool printing)
		{
			DataManager dataManager = environment.DataManager;
			if (printing || !dataManager.IsBackgroundLoading || string.IsNullOrEmpty(dataManager.BackgroundLoadingStatus))
				return;

			RectangleF bounds = e.Projection.GetClientBoundsInPlatformCoordinates();
			Size size = context.MeasureText(dataManager.BackgroundLoadingStatus, mapFonts.SmallFont, (int)bounds.Width - UIElementSize.StandardPadding * 2);
			size.Width = Math.Min(size.Width + UIElementSize.StandardPadding * 2, (int)bounds.Width);
			size.Height += UIElementSize.StandardPadding;

			Rectangle rect = new RectangleF(bounds.X + bounds.Width / 2 - size.Width / 2, bounds.Y + UIElementSize.StandardPadding, size.Width, size.Height).Round();
			context.DrawRectangle(rect, new PelroZoSolidBrush(ColorUtility.FromArgb(96, 0, 0, 0)), null);
			context.DrawText(dataManager.BackgroundLoadingStatus, mapFonts.SmallFont, rect, TextHAlign.Center, TextVAlign.Middle, true, ColorUtility.White, ColorUtility.Black);
		}
	}
}
