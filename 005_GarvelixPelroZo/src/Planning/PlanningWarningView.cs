/*
 * Draws one tappable warning row: wrapped text on a coloured background, with border strips at top
 * and bottom and an optional round action icon at the right. Measure and Draw use the same padding
 * and button reservations, so the measured height fits the drawn layout. A tap anywhere on the
 * view raises Click.
 */
using System;
using System.Drawing;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.UI;
using Bitmap = Android.Graphics.Bitmap;
using Font = System.Drawing.Font;
using Rect = System.Drawing.Rectangle;

namespace Garvelix.PelroZo.Planning
{
	internal class PlanningWarningView : BasicView
	{
		string text;
		SimpleWarningColors colors;
		WarningActionType actionType;
		Image actionButtonImage;

		public event EventHandler Click;

		/// <summary>
		/// The font and pixel sizes are computed once, when the type is first used, and shared by
		/// all instances.
		/// </summary>
		static Font mediumFont = FontSizing.CreateReadingFont(SdFontSize.Medium);

		static int buttonSize = (int)ScaledRendering.MM(7);
		static int edgePadding = (int)(UIElementSize.StandardPadding * 1.5);
		static int borderSize = (int)ScaledRendering.MM(0.66f);

		/// <summary>
		/// Recomputed on each Draw, where it is used to place the icon.
		/// </summary>
		Rect actionButtonBounds = new Rect();

		public PlanningWarningView(string text, SimpleWarningColors colors, WarningActionType actionType)
		{
			this.text = text;
			this.colors = colors;
			this.actionType = actionType;

			SetBackgroundColor(ColorUtility.White);

			if (ShouldDrawButton)
			{
				// Only CloserLook and Fix assign an icon here.
				if (actionType == WarningActionType.CloserLook)
				{
					actionButtonImage = PelroZoGraphicResources.BinocularsIcon;
				}
				else if (actionType == WarningActionType.Fix)
				{
					actionButtonImage = PelroZoGraphicResources.WrenchIcon;
				}
			}
		}

		public PlanningWarningView(string text, SimpleWarningColors colors, WarningActionType actionType, float width) :
			this(text, colors, actionType)
		{}

		protected virtual void OnClick(EventArgs e)
		{
			if (Click != null)
				Click(this, e);
		}

		Font Font
		{
			get { return mediumFont; }
		}

		bool ShouldDrawButton
		{
			get { return actionType != WarningActionType.None; }
		}
		
		protected override void OnTap (PointF point)
		{
			// The tap point is ignored, so taps on the text fire Click just as taps on the icon
			// do.
			OnClick(EventArgs.Empty);
		}

		/// <summary>
		/// Text width is the available width minus padding on both sides, and minus the button and
		/// one more gap when an icon is shown. The height is the larger of text and button, plus
		/// two paddings and two border strips. For example, text 40, button 28, padding 12 and
		/// border 3 give 40 + 24 + 6 = 70. A null text measures as empty.
		/// </summary>
		public override SizeF Measure(int originalAvailableWidth, int availableHeight)
		{
			if (text == null)
				return SizeF.Empty;

			float availableWidth = originalAvailableWidth - edgePadding * 2;
			if (ShouldDrawButton)
				availableWidth -= buttonSize + edgePadding;

			Size textSize = IndependentText.MeasureText(text, Font, new SizeF(availableWidth, float.MaxValue));
			int height = textSize.Height;

			if (ShouldDrawButton)
			{
				height = Math.Max(height, buttonSize);
			}

			height += edgePadding * 2;
			height += borderSize * 2;
			return new SizeF(originalAvailableWidth, height);
		}

		protected override void Draw(DrawingContext context)
		{
			Rect bounds = this.Bounds;

			// Fills the background first, then paints the top and bottom border strips over it.
			context.DrawRectangle(bounds, new PelroZoSolidBrush(colors.Background));
			context.DrawRectangle(new RectangleF(bounds.X, bounds.Y, bounds.Width, borderSize), new PelroZoSolidBrush(colors.Border));
			context.DrawRectangle(new RectangleF(bounds.X, bounds.Bottom - borderSize, bounds.Width, borderSize), new PelroZoSolidBrush(colors.Border));
			// The content area starts below the top strip and is then inset by edgePadding on
			// every side.
			bounds.Y += borderSize;
			bounds.Height -= borderSize;
			bounds.Inflate(-edgePadding, -edgePadding);

			if (ShouldDrawButton)
			{
				// The icon is right-aligned in the content area and centred vertically.
				actionButtonBounds = new Rect(bounds.Right - buttonSize, bounds.Y + (bounds.Height / 2) - (buttonSize / 2), buttonSize, buttonSize);

				// The shadow is set just for the white circle and cleared at once, so the icon and
				// text are drawn without it.
				context.Paint.SetShadowLayer(ScaledRendering.MM(1), 0, 0, Android.Graphics.Color.Gray);
 				context.DrawEllipse(actionButtonBounds, new PelroZoSolidBrush(Color.White));
				context.Paint.ClearShadowLayer();

				// Shrinking by a quarter on each side leaves the icon at half the circle's size,
				// centred inside it.
				actionButtonBounds.Inflate(-actionButtonBounds.Width / 4, -actionButtonBounds.Height / 4);
				context.DrawImage(actionButtonImage, actionButtonBounds);

				// Narrowing the text area by the button plus a gap matches the width Measure
				// reserved.
				bounds.Width -= buttonSize + edgePadding;
			}

			context.DrawText(text, Font, bounds, TextHAlign.Left, TextVAlign.Middle, true, colors.Text, ColorUtility.Transparent);
		}
	}
}
