/*
 * Draws a centred heading row for a NOTAM category. The font and paddings are built once in the
 * static constructor and shared by every instance. Measure wraps the text to the width minus side
 * padding and adds vertical padding above and below. Draw insets by the same amounts, so the text
 * lands in the measured space.
 */
using System.Drawing;

using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Briefing
{
	internal class NotamCategoryHeading : BasicView
	{
		private static System.Drawing.Font headingFont;
		private static int sidePadding;
		private static int vPadding;
		private string text;

		static NotamCategoryHeading()
		{
			sidePadding = UIElementSize.StandardPadding;
			vPadding = UIElementSize.StandardPadding * 2;

			using (System.Drawing.Font font = FontSizing.CreateReadingFont(SdFontSize.Medium)) {
				// This is a bold variant at 1.2 times the medium reading font. The base font is
				// disposed, and the variant stays in the static field.
				headingFont = FontSizing.CreateFontVariant(font, true, false, 1.2f);
			}
		}

		public NotamCategoryHeading(string text)
		{
			this.text = text;
			SetBackgroundColor(ColorUtility.White);
		}

		public NotamCategoryHeading(string text, float width) : this(text)
		{
		}

		public string Text
		{
			get
			{
				return this.text;
			}
		}

		public override System.Drawing.SizeF Measure(float originalAvailableWidth, float availableHeight)
		{
			// Null text measures as an empty size, so the row takes no space.
			if (this.text == null)
				return System.Drawing.SizeF.Empty;

			float availableWidth = originalAvailableWidth - (sidePadding * 2);
			Size size = IndependentText.MeasureText(this.text, headingFont, new SizeF(availableWidth, float.MaxValue));
			return new System.Drawing.SizeF(originalAvailableWidth, size.Height + vPadding * 2);
		}

		protected override void Draw(DrawingContext context)
		{
			System.Drawing.Rectangle textBounds = Bounds;
			textBounds.Inflate(-sidePadding, -vPadding);

			context.DrawText(this.text, headingFont, textBounds, TextHAlign.Center, TextVAlign.Middle, true, ColorUtility.Black, ColorUtility.Transparent);
		}
	}
}
