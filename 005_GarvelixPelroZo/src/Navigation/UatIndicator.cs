/*
 * Shows as text how long ago the receiver's last UAT packet arrived, redrawing when the receiver
 * reports a new packet and on a five-second timer so the age keeps counting up between packets.
 */
using System;
using System.Drawing;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Navigation
{
	/// <summary>
	/// Hosted in the weather tab while a UAT receiver is in use: shows how long ago the last UAT
	/// packet arrived, refreshed every few seconds.
	/// </summary>
	internal class UatIndicator : BasicView
	{
		private IGpsProviderWithUat gps;
		private IndependentTimer updateTimer;

		public UatIndicator(IGpsProviderWithUat gps)
		{
			this.gps = gps;
			gps.LastUatPacketReceivedChanged += OnLastUatPacketReceivedChanged;

			// Without this timer the text would stay frozen while no packets arrive.
			updateTimer = new IndependentTimer(TimeSpan.FromSeconds(5));
			updateTimer.Tick += OnLastUatPacketReceivedChanged;
			updateTimer.Start();
		}

		private void OnLastUatPacketReceivedChanged(object sender, EventArgs e)
		{
			Invalidate();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				gps.LastUatPacketReceivedChanged -= OnLastUatPacketReceivedChanged;
				updateTimer.Dispose();
			}
			base.Dispose(disposing);
		}

		private string GetText()
		{
			// DateTime.MinValue stands for no packet received since the receiver started.
			if (gps.LastUatPacketReceived == DateTime.MinValue)
				return "UAT: no data";

			// Whole seconds below a minute, then whole minutes.
			TimeSpan age = DateTime.UtcNow - gps.LastUatPacketReceived;
			if (age.TotalSeconds < 60)
				return "UAT: " + Math.Max(0, (int)age.TotalSeconds) + "s ago";
			// From one minute on, whole minutes: 90 seconds reads "1m ago".
			return "UAT: " + (int)age.TotalMinutes + "m ago";
		}

		private Font CreateFont()
		{
			return IndependentText.CreateFontToFitHeight(FontSizing.ReadingFontFamily, ScaledRendering.MM(3f), "AaBbCc");
		}

		public override SizeF Measure(float availableWidth, float availableHeight)
		{
			using (Font font = CreateFont())
			{
				SizeF size = IndependentText.MeasureText(GetText(), font, new SizeF(availableWidth, float.MaxValue));
				// The text is measured at the available width with no height limit, then given
				// standard padding on each side.
				return new SizeF(size.Width + UIElementSize.StandardPadding * 2, size.Height + UIElementSize.StandardPadding * 2);
			}
		}

		protected override void Draw(DrawingContext context)
		{
			using (Font font = CreateFont())
			{
				context.DrawText(GetText(), font, Bounds, TextHAlign.Center, TextVAlign.Middle, false, ColorUtility.White, ColorUtility.Transparent);
			}
		}
	}
}
