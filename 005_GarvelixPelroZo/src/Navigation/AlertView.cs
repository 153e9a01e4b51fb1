/*
 * Shows the warning service's current alert and keeps in step with it. Each AlertActivated resets
 * the flash phase, starts the half-second flash timer only for a flashing alert, tells
 * DisplayChanged listeners and invalidates the view. Measure and Draw both read CurrentAlert
 * afresh, and both create their fonts on each call and dispose them. They size and lay out the
 * message above the optional description inside a padded, gradient card whose colours swap between
 * white and yellow on each timer tick.
 */
using System;
using System.Drawing;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Navigation
{
	/// <summary>
	/// Shows the warning service's current alert as a card over the in-flight display: the
	/// message in large text with its description below. An alert with Flash alternates its
	/// colours while it shows.
	/// </summary>
	internal class AlertView : BasicView
	{
		private WarningService warningService;
		private IndependentTimer flashTimer;
		/// <summary>
		/// False draws the white colour set and true the yellow; it is reset to false for each new
		/// alert, so a flash always begins white.
		/// </summary>
		private bool flashOn;

		public event EventHandler DisplayChanged;

		public AlertView(WarningService warningService)
		{
			this.warningService = warningService;

			// Each tick flips flashOn, so a flashing alert changes colour every half second.
			flashTimer = new IndependentTimer(TimeSpan.FromMilliseconds(500));
			flashTimer.Tick += OnFlashTimerTick;

			warningService.AlertActivated += OnAlertActivated;
		}

		public bool ShouldDisplay
		{
			get { return warningService.CurrentAlert != null; }
		}

		protected virtual void OnDisplayChanged(EventArgs e)
		{
			if (DisplayChanged != null)
				DisplayChanged(this, e);
		}

		private void OnAlertActivated(object sender, AlertEventArgs e)
		{
			flashOn = false;
			// A null alert, meaning alerts have run out, or an alert without Flash stops the
			// timer.
			flashTimer.IsEnabled = e.Alert != null && e.Alert.Flash;

			OnDisplayChanged(EventArgs.Empty);
			Invalidate();
		}

		private void OnFlashTimerTick(object sender, EventArgs e)
		{
			flashOn = !flashOn;
			Invalidate();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Unsubscribing stops the service from calling into a disposed view, and the timer
				// is disposed along with it.
				warningService.AlertActivated -= OnAlertActivated;
				flashTimer.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Space kept on each side of the text inside the card, so it is added twice to both the
		/// measured width and the measured height.
		/// </summary>
		private static int padding = UIElementSize.StandardPadding * 2;

		private Font CreateMessageFont()
		{
			int titleSize = (int)ScaledRendering.MM(ScaledRendering.IsPhone ? 4f : 5f);
			// The font is sized so that the sample text fits the given height, 4 mm on a phone and
			// 5 mm otherwise; the variant is returned and the sized font is disposed.
			using (Font font = IndependentText.CreateFontToFitHeight(FontSizing.ReadingFontFamily, titleSize, "AaBbCc"))
			{
				return FontSizing.CreateFontVariant(font, true, 1f);
			}
		}

		private Font CreateDescriptionFont()
		{
			int detailSize = (int)ScaledRendering.MM(ScaledRendering.IsPhone ? 3f : 4f);
			return IndependentText.CreateFontToFitHeight(FontSizing.ReadingFontFamily, detailSize, "AaBbCc");
		}

		public override SizeF Measure(float availableWidth, float availableHeight)
		{
			Alert alert = warningService.CurrentAlert;
			if (alert == null)
				return SizeF.Empty;

			// Text wraps to the width left after padding. The card is as wide as the wider of the
			// two texts plus padding, and as tall as both texts stacked. With no description, only
			// the message counts.
			float textWidth = availableWidth - padding * 2;
			using (Font messageFont = CreateMessageFont())
			{
				using (Font descriptionFont = CreateDescriptionFont())
				{
					SizeF messageSize = IndependentText.MeasureText(alert.Message, messageFont, new SizeF(textWidth, float.MaxValue));
					SizeF descriptionSize = string.IsNullOrEmpty(alert.Description) ? SizeF.Empty : IndependentText.MeasureText(alert.Description, descriptionFont, new SizeF(textWidth, float.MaxValue));

					return new SizeF(Math.Max(messageSize.Width, descriptionSize.Width) + padding * 2, messageSize.Height + descriptionSize.Height + padding * 2);
				}
			}
		}

		protected override void Draw(DrawingContext context)
		{
			Alert alert = warningService.CurrentAlert;
			if (alert == null)
				return;

			SkyDemonWarningColors colors = flashOn ? SkyDemonColorTable.YellowPlanningWarningColors : SkyDemonColorTable.WhitePlanningWarningColors;

			Rectangle bounds = Bounds;
			Color[] backgroundColors = new Color[] { colors.Background1, colors.Background2, colors.Background3, colors.Background4 };
			// The stops just either side of 0.5 make a hard break at the middle: the top half
			// blends Background1 into Background2, and the bottom half blends Background3 into
			// Background4.
			context.DrawVerticalGradient(bounds, backgroundColors, new float[] { 0, 0.4999f, 0.5001f, 1 });
			context.DrawRectangle(bounds, null, new SkyDemonPen(colors.Border, ScaledRendering.MM(0.5f)));

			bounds.Inflate(-padding, -padding);
			using (Font messageFont = CreateMessageFont())
			{
				using (Font descriptionFont = CreateDescriptionFont())
				{
					// Both texts are measured again against the drawn bounds, so the layout
					// follows the actual card width rather than the width given to Measure.
					Size messageSize = context.MeasureText(alert.Message, messageFont, new Size(bounds.Width, int.MaxValue));
					Size descriptionSize = string.IsNullOrEmpty(alert.Description) ? Size.Empty : context.MeasureText(alert.Description, descriptionFont, new Size(bounds.Width, int.MaxValue));

					// Message and description are centred together as one block.
					Rectangle textBounds = new Rectangle(bounds.X, bounds.Y + bounds.Height / 2 - (messageSize.Height + descriptionSize.Height) / 2, bounds.Width, messageSize.Height);
					context.DrawText(alert.Message, messageFont, textBounds, TextHAlign.Center, TextVAlign.Top, true, colors.Text, colors.TextShadow);

					if (!string.IsNullOrEmpty(alert.Description))
					{
						// The description sits directly below the message. For example, a
						// 100-pixel inner height with a 30-pixel message and a 20-pixel
						// description puts the message at 25 and the description at 55 from the
						// top.
						textBounds.Offset(0, textBounds.Height);
						textBounds.Height = descriptionSize.Height;
						context.DrawText(alert.Description, descriptionFont, textBounds, TextHAlign.Center, TextVAlign.Top, true, colors.Text, colors.TextShadow);
					}
				}
			}
		}
	}
}
