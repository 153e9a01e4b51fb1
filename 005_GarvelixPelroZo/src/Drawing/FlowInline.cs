/*
 * Draws a single run of text in a bold or size-scaled variant of the base font, centred
 * horizontally by default and always centred vertically.
 */
using System.Drawing;

namespace Garvelix.PelroZo.Drawing
{
	class FlowInline : FlowContentElement
	{
		private string text;
		private bool bold;
		private Color foreColor = ColorUtility.Black;
		private float fontSizeMultiplier = 1;

		public TextHAlign HorizontalAlignment { get; set; } = TextHAlign.Center;

		public FlowInline(string text)
		{
			this.text = text;
		}

		public string Text
		{
			get { return text; }
			set { text = value; }
		}
		public bool Bold
		{
			get { return bold; }
			set { bold = value; }
		}

		public Color ForeColor
		{
			get { return foreColor; }
			set { foreColor = value; }
		}

		public float FontSizeMultiplier
		{
			get { return fontSizeMultiplier; }
			set { fontSizeMultiplier = value; }
		}

		public override Size Measure(DrawingContext context, Font baseFont, int availableWidth)
		{
			// A font variant is created and disposed on every call, so Measure and Draw use the
			// same font; the width limits wrapping and the height is unbounded.
			using (Font font = CreateFont(baseFont, Bold, FontSizeMultiplier))
				return context.MeasureText(text, font, new Size(availableWidth, int.MaxValue));
		}

		public override void Draw(DrawingContext context, Font baseFont, Rectangle bounds)
		{
			using (Font font = CreateFont(baseFont, Bold, FontSizeMultiplier))
				context.DrawText(text, font, bounds, HorizontalAlignment, TextVAlign.Middle, true, foreColor, ColorUtility.Transparent);
		}
	}
}
