/*
 * Draws a rounded push button by hand from a text and seven colours. SetColors and the Text setter
 * store their values and call Invalidate, so the next Draw uses them. Draw fills the outline from
 * CreateRoundedRectangle, darkening it while pressed, then centres the text in the bold medium
 * button font. Measure fits the button to that text plus padding, never below MinimumSize.
 */
using System;
using System.Drawing;
using Android.Content;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.UI
{
	/// <summary>
	/// The coloured, rounded push button of the Android screens (SplashActivity,
	/// AnalysisVirtualRadar, DateTimePickerScreen, the table cells' delete button and
	/// PelroZoStepper's SkdStepperButton); the Android form of the desktop
	/// Primitives.SkdColorButton.
	/// </summary>
	internal class SkdColorButton : BasicButton
	{
		private Color color1, color2, color3, color4, borderColorLight, borderColorDark, textColor;
		private string text = string.Empty;

		public SkdColorButton()
		{
			// Red, as the desktop button.
			SetColors(Color.FromArgb(184, 67, 44), Color.FromArgb(230, 120, 100), Color.FromArgb(120, 40, 25));
		}

		public static Size MinimumButtonSize
		{
			// Scales with screen density: at 160 dots per inch this is about 96 by 72 pixels,
			// truncated to whole pixels.
			get { return new Size((int)(ScaledRendering.DotsPerInch * 0.6f), (int)(ScaledRendering.DotsPerInch * 0.45f)); }
		}

		/// <summary>
		/// The smallest size the button measures to; MinimumButtonSize by default.
		/// </summary>
		public Size MinimumSize { get; set; } = MinimumButtonSize;

		public string Text
		{
			get { return text; }
			set { text = value ?? string.Empty; Invalidate(); }
		}

		public void SetColors(Color backColor, Color lightColor, Color darkColor)
		{
			// Derives all seven colours from three: color1 mixes back and light at 0.3, color2 and
			// color3 are the back colour, color4 mixes back and dark at 0.2, the borders take
			// light and dark, and the text is white.
			SetColors(ColorUtility.InterpolateColors(backColor, lightColor, 0.3f), backColor, backColor,
				ColorUtility.InterpolateColors(backColor, darkColor, 0.2f), lightColor, darkColor, Color.White);
		}

		public void SetColors(Color color1, Color color2, Color color3, Color color4, Color borderColorLight, Color borderColorDark, Color textColor)
		{
			this.color1 = color1;
			this.color2 = color2;
			this.color3 = color3;
			this.color4 = color4;
			this.borderColorLight = borderColorLight;
			this.borderColorDark = borderColorDark;
			this.textColor = textColor;
			Invalidate();
		}

		/// <summary>
		/// The outline of the button; all four corners rounded by default.
		/// </summary>
		protected virtual Android.Graphics.Path CreateRoundedRectangle(RectangleF bounds)
		{
			// Draw disposes the returned path, so an override must build a new path on each call.
			return bounds.CreateRoundedRectangle(UIElementSize.StandardPadding);
		}

		protected override void Draw(DrawingContext context)
		{
			RectangleF bounds = new RectangleF(0, 0, Width, Height);
			// Shrinks by one pixel on each side so the one-pixel border stays inside the view: a
			// 100 by 40 button gets a rectangle at (1, 1) of 98 by 38.
			bounds.Inflate(-1, -1);
			// The upper half shows the first gradient, the lower half the second; pressed darkens both.
			int adjust = IsPressed ? -40 : 0;
			using (Android.Graphics.Path path = CreateRoundedRectangle(bounds))
			{
				// Fills with the halfway blend of color1 and color4; while pressed, fill and
				// border are both passed to AdjustColorBrightness with -40.
				context.DrawPath(path, new PelroZoSolidBrush(ColorUtility.AdjustColorBrightness(ColorUtility.InterpolateColors(color1, color4, 0.5f), adjust)), new PelroZoPen(ColorUtility.AdjustColorBrightness(borderColorDark, adjust), 1));
			}
			Color foreColor = Enabled ? textColor : ColorUtility.FromArgb(128, textColor);
			using (Font font = FontSizing.CreateButtonFont(SdFontSize.Medium, FontStyle.Bold))
				IndependentText.DrawText(context, text, font, bounds, TextHAlign.Center, TextVAlign.Middle, false, foreColor);
		}

		public override SizeF Measure(int availableWidth, int availableHeight)
		{
			using (Font font = FontSizing.CreateButtonFont(SdFontSize.Medium, FontStyle.Bold))
			{
				Size size = IndependentText.MeasureText(text, font, new SizeF(float.MaxValue, float.MaxValue));
				// Adds 4 plus the scaled 4 on each axis; the text is measured with no size limit,
				// so availableWidth and availableHeight do not change the result.
				size.Width += 4 + ScaledRendering.ScaleInt(4);
				size.Height += 4 + ScaledRendering.ScaleInt(4);
				// Example: text of 50 by 20, with ScaleInt(4) giving 8, becomes 62 by 32; the
				// default minimum of about 96 by 72 at 160 dpi then wins on both axes.
				return new SizeF(Math.Max(size.Width, MinimumSize.Width), Math.Max(size.Height, MinimumSize.Height));
			}
		}

		public static SkdColorButton CreateRedButton(string text)
		{
			var button = new SkdColorButton { Text = text };
			button.SetColors(Color.FromArgb(184, 67, 44), Color.FromArgb(230, 120, 100), Color.FromArgb(120, 40, 25));
			return button;
		}

		public static SkdColorButton CreateRedButton(Context context, string text)
		{
			return CreateRedButton(text);
		}

		public static SkdColorButton CreateBlueButton(Context context, string text)
		{
			var button = new SkdColorButton { Text = text };
			button.SetColors(Color.FromArgb(56, 124, 209), Color.FromArgb(183, 197, 223), Color.FromArgb(6, 73, 160));
			return button;
		}

		public static SkdColorButton CreateGreenButton(Context context, string text)
		{
			var button = new SkdColorButton { Text = text };
			button.SetColors(Color.FromArgb(41, 170, 24), Color.FromArgb(140, 207, 115), Color.FromArgb(20, 110, 10));
			return button;
		}
	}
}
