/*
 * Draws text inside a filled, bordered rounded box, with inner padding and top and bottom margins.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Garvelix.PelroZo.Drawing
{
	class FlowInfoBubble : FlowContentElement
	{
		private string text;
		private int padding = (int)ScaledRendering.MM(1);
		private int marginBottom = (int)ScaledRendering.MM(1);
		private int marginTop = (int)ScaledRendering.MM(1);

		public FlowInfoBubble(string text)
		{
			this.text = text;
		}

		private static Color backColor = ColorUtility.FromArgb(255, 255, 170);
		private static Color borderColor = ColorUtility.FromArgb(255, 173, 51);

		public override Size Measure(DrawingContext context, Font baseFont, int availableWidth)
		{
			availableWidth -= padding * 2;

			Size size = context.MeasureText(text, baseFont, new Size(availableWidth, int.MaxValue));

			// The height adds padding on both sides of the text and both margins, which Draw then
			// takes back out of its bounds.
			size.Height += padding * 2 + marginBottom + marginTop;

			return new Size(availableWidth, size.Height);
		}

		public override void Draw(DrawingContext context, Font baseFont, Rectangle bounds)
		{
			bounds.Y += marginTop;
			bounds.Height -= marginTop + marginBottom;

			using (var path = DrawingExtensions.CreateRoundedRectangle(new PointF(bounds.X + bounds.Width / 2f, bounds.Y + bounds.Height / 2f), 0, bounds.Width, bounds.Height, ScaledRendering.MM(1)))
			{
				// The path is disposed right after drawing; it is filled with backColor and
				// outlined with a pen of width 1 in borderColor.
				context.DrawPath(path, new PelroZoSolidBrush(backColor), new PelroZoPen(borderColor, 1));
			}

			// The box fills the bounds left after the margins; the text is then inset by the
			// padding on every side, left-aligned and centred vertically.
			bounds.Inflate(-padding, -padding);

			context.DrawText(text, baseFont, bounds, TextHAlign.Left, TextVAlign.Middle, true, ColorUtility.Black, ColorUtility.Transparent);
		}
	}
}
