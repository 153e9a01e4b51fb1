/*
 * Shows the warning service's current warning as a banner, with an optional information button on
 * the left and a dismiss button on the right. Measure, Draw and the change handler each ask
 * WarningService.GetWarningParameters for the title, detail, colors and button flags of the
 * current warning, so size and drawing follow the same data. A null title gives a zero size and
 * draws nothing. When the service's warning changes, the view raises DisplayChanged and runs a
 * five-second redraw timer only while a warning exists. It also moves its WarningUpdated
 * subscription to the shown airspace or obstruction warning. Draw records the button hit areas
 * that OnTap tests, and Dispose unhooks the service and disposes the timer.
 */
using System;
using System.Drawing;
using Android.Views;
using Android.Widget;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Navigation;

namespace Garvelix.PelroZo.UI
{
	internal class WarningView : BasicView
	{
		private WarningService warningService;
		private Aviation.DataManager dataManager;
		private NavigationData navigationData;
		public event EventHandler DisplayChanged;

		private Rectangle dismissButtonBounds;
		private Rectangle informationButtonBounds;

		private AirspaceWarning displayingAirspaceWarning;
		private ObstructionWarning displayingObstructionWarning;

		/// <summary>
		/// Its ticks only invalidate, and each redraw fetches the warning's text again.
		/// </summary>
		private IndependentTimer updateTimer;

		public WarningView(WarningService warningService, Aviation.DataManager dataManager, NavigationData navigationData)
		{
			this.warningService = warningService;
			this.dataManager = dataManager;
			this.navigationData = navigationData;
			updateTimer = new IndependentTimer(TimeSpan.FromSeconds(5));
			updateTimer.Tick += OnUpdateTimerTick;

			// Subscribing here keeps the view attached to the service until Dispose removes the
			// handler.
			warningService.WarningChanged += OnWarningChanged;
		}

		public NavigationData NavigationData
		{
			get
			{
				return navigationData;
			}
		}

		protected virtual void OnDisplayChanged(EventArgs e)
		{
			if (DisplayChanged != null)
			{
				DisplayChanged(this, e);
			}
		}

		public bool ShouldDisplay
		{
			get
			{
				// True for any warning object, even one for which GetWarningParameters returns no
				// title.
				return warningService.Warning != null;
			}
		}

		private void OnUpdateTimerTick(object sender, EventArgs e)
		{
			Invalidate();
		}

		protected override void OnTap(PointF point)
		{
			// The information area is tested first; it is built at the left edge and the dismiss
			// area at the right.
			if (informationButtonBounds.Contains(Point.Round(point)))
			{
				OnInformationButtonClick();
				return;
			}
			if (dismissButtonBounds.Contains(Point.Round(point)))
			{
				OnDismissButtonClick();
				return;
			}
		}

		private void OnDismissButtonClick()
		{
			// A timer warning resets its timer's counter instead of being dismissed. Airspace and
			// obstruction warnings are dismissed one by one, GPS, off-course and terrain warnings
			// through their own calls, and any other kind is left alone.
			TimerWarning timerWarning = warningService.Warning as TimerWarning;
			if (timerWarning != null)
			{
				timerWarning.Timer.ResetCounter();
				return;
			}

			AirspaceWarning airspaceWarning = warningService.Warning as AirspaceWarning;
			if (airspaceWarning != null)
			{
				warningService.DismissWarning(airspaceWarning);
				return;
			}

			ObstructionWarning obstructionWarning = warningService.Warning as ObstructionWarning;
			if (obstructionWarning != null)
			{
				warningService.DismissWarning(obstructionWarning);
				return;
			}

			if (warningService.Warning is GpsWarning)
			{
				warningService.DismissGpsWarning();
			}
			else if (warningService.Warning is OffCourseWarning)
			{
				warningService.DismissOffCourseWarning();
			}
			else if (warningService.Warning is TerrainWarning)
			{
				warningService.DismissTerrainWarning();
			}
		}

		private void OnInformationButtonClick()
		{
			// Only airspace and obstruction warnings carry an entity to describe; for other kinds
			// the button does nothing.
			AirspaceWarning airspaceWarning = warningService.Warning as AirspaceWarning;
			if (airspaceWarning != null)
			{
				ShowInformationMessage(airspaceWarning.PassedAirspace.Airspace);
				return;
			}

			ObstructionWarning obstructionWarning = warningService.Warning as ObstructionWarning;
			if (obstructionWarning != null)
			{
				ShowInformationMessage(obstructionWarning.PassedEntity.Entity);
			}
		}

		private void ShowInformationMessage(Garvelix.Mapping.Entity entity)
		{
			// Assumes the data manager's host is an ApplicationEnvironment. The popup is anchored
			// to the widened information hit area from the last draw.
			EntityInformationScreen informationScreen = new EntityInformationScreen((ApplicationEnvironment)dataManager.Host, dataManager, entity);
			UserInterfaceHelpers.LaunchInPopup(informationScreen, this, informationButtonBounds, false);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				warningService.WarningChanged -= OnWarningChanged;
				updateTimer.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Both are static, so they are computed once when the class is first used.
		/// </summary>
		private static int padding = UIElementSize.StandardPadding * 2;
		private static int buttonSize = (int)ScaledRendering.HitTestSize;

		private Font CreateHeaderFont()
		{
			int titleSize = (int)ScaledRendering.MM(ScaledRendering.IsPhone ? 4f : 5f);
			// Sizes the font so the sample text fits the title height, then returns a variant from
			// CreateFontVariant and disposes the intermediate font. Callers own the returned font.
			using (Font font = IndependentText.CreateFontToFitHeight(FontSizing.ReadingFontFamily, titleSize, "AaBbCc"))
			{
				return FontSizing.CreateFontVariant(font, true, 1f);
			}
		}

		private Font CreateDetailFont()
		{
			int detailSize = (int)ScaledRendering.MM(ScaledRendering.IsPhone ? 3f : 4f);
			return IndependentText.CreateFontToFitHeight(FontSizing.ReadingFontFamily, detailSize, "AaBbCc");
		}

		public override SizeF Measure(float originalAvailableWidth, float availableHeight)
		{
			if (warningService == null)
			{
				return SizeF.Empty;
			}

			string title, detail;
			SkyDemonWarningColors colors;
			bool hasDismissButton, hasInformationButton;

			// Uses the same parameters Draw uses, so the measured size matches what is drawn.
			WarningService.GetWarningParameters(warningService.Warning, navigationData, out title, out detail, out colors, out hasDismissButton, out hasInformationButton);

			if (title == null)
			{
				return SizeF.Empty;
			}

			// The text width budget loses the outer padding on both sides and one button plus
			// padding per button: width 400, padding 10, button 40 and both buttons give 400 - 20
			// - 50 - 50 = 280.
			float availableWidth = originalAvailableWidth - padding * 2;

			using (Font titleFont = CreateHeaderFont())
			{
				using (Font detailFont = CreateDetailFont())
				{
					if (hasDismissButton)
					{
						availableWidth -= buttonSize + padding;
					}
					if (hasInformationButton)
					{
						availableWidth -= buttonSize + padding;
					}

					SizeF titleSize = IndependentText.MeasureText(title, titleFont, new SizeF(availableWidth, float.MaxValue));
					SizeF detailSize = detail == null ? SizeF.Empty : IndependentText.MeasureText(detail, detailFont, new SizeF(availableWidth, float.MaxValue));

					// Height is the taller of the stacked text and one button, plus padding above
					// and below. In the example, text heights 30 and 20 give max(50, 40) + 20 =
					// 70. Width adds the buttons and side padding back to the wider text, so 280
					// returns to 400.
					SizeF value = new SizeF(Math.Max(titleSize.Width, detailSize.Width), Math.Max(titleSize.Height + detailSize.Height, buttonSize) + padding * 2);
					if (hasDismissButton)
					{
						value.Width += buttonSize + padding;
					}
					if (hasInformationButton)
					{
						value.Width += buttonSize + padding;
					}
					value.Width += padding * 2;

					return value;
				}
			}
		}

		private void OnWarningChanged(object sender, EventArgs e)
		{
			string title, detail;
			SkyDemonWarningColors colors;
			bool hasDismissButton, hasInformationButton;

			WarningService.GetWarningParameters(warningService.Warning, navigationData, out title, out detail, out colors, out hasDismissButton, out hasInformationButton);
			// The timer runs only while some warning exists.
			updateTimer.IsEnabled = warningService.Warning != null;

			// DisplayChanged is raised on every service notification, even if the warning object
			// is unchanged.
			OnDisplayChanged(EventArgs.Empty);
			Invalidate();

			// Both tracked warnings are reassigned each time; the one whose type doesn't match
			// becomes null and drops its subscription.
			DisplayingAirspaceWarning = warningService.Warning as AirspaceWarning;
			DisplayingObstructionWarning = warningService.Warning as ObstructionWarning;
		}

		private ObstructionWarning DisplayingObstructionWarning
		{
			get
			{
				return displayingObstructionWarning;
			}
			set
			{
				if (value != displayingObstructionWarning)
				{
					// The old warning is unhooked before the new one is hooked, so at most one
					// WarningUpdated subscription is held per tracked slot.
					if (displayingObstructionWarning != null)
					{
						displayingObstructionWarning.WarningUpdated -= OnDrawingDependentItemChanged;
					}
					displayingObstructionWarning = value;
					if (displayingObstructionWarning != null)
					{
						displayingObstructionWarning.WarningUpdated += OnDrawingDependentItemChanged;
					}

					Invalidate();
				}
			}
		}

		private AirspaceWarning DisplayingAirspaceWarning
		{
			get
			{
				return displayingAirspaceWarning;
			}
			set
			{
				if (value != displayingAirspaceWarning)
				{
					if (displayingAirspaceWarning != null)
					{
						displayingAirspaceWarning.WarningUpdated -= OnDrawingDependentItemChanged;
					}
					displayingAirspaceWarning = value;
					if (displayingAirspaceWarning != null)
					{
						displayingAirspaceWarning.WarningUpdated += OnDrawingDependentItemChanged;
					}

					Invalidate();
				}
			}
		}

		private void OnDrawingDependentItemChanged(object sender, EventArgs e)
		{
			Invalidate();
		}

		#region Drawing

		protected override void Draw(DrawingContext context)
		{
			string title, detail;
			SkyDemonWarningColors colors;
			bool hasDismissButton, hasInformationButton;

			WarningService.GetWarningParameters(warningService.Warning, navigationData, out title, out detail, out colors, out hasDismissButton, out hasInformationButton);
			if (title == null)
			{
				return;
			}

			Rectangle bounds = Bounds;
			Color[] backgroundColors = new Color[]{colors.Background1, colors.Background2, colors.Background3, colors.Background4};
			// Stops at 0.4999 and 0.5001 make an abrupt change at mid-height, so the upper and
			// lower halves are separate gradients.
			context.DrawVerticalGradient(bounds, backgroundColors, new float[] { 0, 0.4999f, 0.5001f, 1 });

			float borderSize = ScaledRendering.MM(0.5f);
			SkyDemonBrush borderBrush = new SkyDemonSolidBrush(colors.Border);
			// Border strips are drawn only along the top and bottom edges.
			context.DrawRectangle(new RectangleF(bounds.X, bounds.Y, bounds.Width, borderSize), borderBrush, null);
			context.DrawRectangle(new RectangleF(bounds.X, bounds.Bottom - borderSize, bounds.Width, borderSize), borderBrush, null);

			bounds.Inflate(-padding, -padding);

			// Hit areas are cleared on every draw, so a button that is no longer shown stops
			// responding.
			informationButtonBounds = Rectangle.Empty;
			if (hasInformationButton)
			{
				informationButtonBounds = new Rectangle(bounds.X, bounds.Y + bounds.Height / 2 - buttonSize / 2, buttonSize, buttonSize);
				DrawButton(context, informationButtonBounds, "?", Color.FromArgb(9, 96, 202), Color.FromArgb(6, 73, 160), ColorUtility.White);
				// The text area moves right past the information button and its padding.
				bounds.X += buttonSize + padding;
				bounds.Width -= buttonSize + padding;
				// The hit area is widened by padding on both sides and stretched to the full view
				// height using Bounds rather than the inset bounds.
				informationButtonBounds = new Rectangle(informationButtonBounds.X - padding, Bounds.Y, informationButtonBounds.Width + padding * 2, Bounds.Height);
			}

			dismissButtonBounds = Rectangle.Empty;
			if (hasDismissButton)
			{
				dismissButtonBounds = new Rectangle(bounds.Right - buttonSize, bounds.Y + bounds.Height / 2 - buttonSize / 2, buttonSize, buttonSize);
				DrawButton(context, dismissButtonBounds, "X", Color.FromArgb(208, 20, 21), Color.FromArgb(150, 34, 36), ColorUtility.White);
				// Only the width shrinks, because the dismiss button sits at the right end.
				bounds.Width -= buttonSize + padding;
				dismissButtonBounds = new Rectangle(dismissButtonBounds.X - padding, Bounds.Y, dismissButtonBounds.Width + padding * 2, Bounds.Height);
			}

			using (Font titleFont = CreateHeaderFont())
			{
				using (Font detailFont = CreateDetailFont())
				{
					Size titleSize = context.MeasureText(title, titleFont, new Size(bounds.Width, int.MaxValue));
					Size detailSize = detail == null ? Size.Empty : context.MeasureText(detail, detailFont, new Size(bounds.Width, int.MaxValue));
					int totalHeight = titleSize.Height + detailSize.Height;

					// Title and detail are centered as one block: an area at top 10 with height 60
					// and text heights 20 and 16 give a total of 36 and a title top of 10 + 30 -
					// 18 = 22.
					Rectangle titleBounds = new Rectangle(bounds.X, bounds.Y + bounds.Height / 2 - totalHeight / 2, bounds.Width, titleSize.Height);
					context.DrawText(title, titleFont, titleBounds, TextHAlign.Center, TextVAlign.Top, true, colors.Text, colors.TextShadow);

					if (detail != null)
					{
						// The detail is placed directly below the title by moving the same
						// rectangle down by the title height.
						titleBounds.Offset(0, titleBounds.Height);
						titleBounds.Height = detailSize.Height;
						context.DrawText(detail, detailFont, titleBounds, TextHAlign.Center, TextVAlign.Top, true, colors.Text, colors.TextShadow);
					}
				}
			}
		}

		private static void DrawButton(DrawingContext context, Rectangle bounds, string text, Color backgroundColor, Color borderColor, Color textColor)
		{
			// The path and label font are disposed after drawing; the label font is sized to 75%
			// of the button height.
			using (Android.Graphics.Path path = DrawingExtensions.CreateRoundedRectangle(bounds, UIElementSize.StandardPadding))
			{
				context.DrawPath(path, new SkyDemonSolidBrush(backgroundColor), new SkyDemonPen(borderColor, ScaledRendering.MM(0.25f)));
				using (Font font = IndependentText.CreateFontToFitHeight(context, FontSizing.ReadingFontFamily, bounds.Height * 0.75f, "AaBbCc"))
				{
					context.DrawText(text, font, bounds, TextHAlign.Center, TextVAlign.Middle, false, textColor, ColorUtility.Transparent);
				}
			}
		}

		#endregion
	}
}
