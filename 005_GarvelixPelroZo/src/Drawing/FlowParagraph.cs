/*
 * Draws a block of wrapped text with an optional background fill, rounded corners and padding.
 * Measure and Draw both wrap the text to the width less the side padding, so the height Measure
 * reports is the height Draw lays the block out in.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Garvelix.PelroZo.Drawing
{
	class FlowParagraph : FlowContentElement
	{
		private string text;
		private Color foreColor = ColorUtility.Black;
		private Color backColor = ColorUtility.Transparent;
		private TextHAlign hAlign;
		private bool bold;
		private float fontSizeMultiplier = 1;
		private bool roundCorners;
		private int paddingTop;
		private int paddingBottom;
		private int paddingSides;

		public FlowParagraph(string text)
		{
			this.text = text;
			this.paddingTop = 0;
			// Top and side padding start at zero, so by default only bottom padding is added.
			this.paddingBottom = (int)ScaledRendering.MM(1);
		}

		public bool Bold
		{
			get { return bold; }
			set { bold = value; }
		}

		public bool RoundCorners
		{
			get { return roundCorners; }
			set	{ roundCorners = value;	}
		}

		public Color BackColor
		{
			get { return backColor; }
			set { backColor = value;  }
		}

		public Color ForeColor
		{
			get { return foreColor; }
			set { foreColor = value; }
		}

		public int PaddingTop
		{
			get { return paddingTop; }
			set { paddingTop = value; }
		}

		public int PaddingBottom
		{
			get { return paddingBottom; }
			set { paddingBottom = value; }
		}

		public int PaddingSides
		{
			get { return paddingSides; }
			set { paddingSides = value; }
		}

		public float FontSizeMultiplier
		{
			get { return fontSizeMultiplier; }
			set { fontSizeMultiplier = value; }
		}

		public TextHAlign HAlign
		{
			get { return hAlign; }
			set { hAlign = value; }
		}

		public override Size Measure(DrawingContext context, Font baseFont, int availableWidth)
		{
			using (Font font = CreateFont(baseFont, Bold, FontSizeMultiplier))
			{
				// The text is wrapped at the width less both side paddings; the side, top and
				// bottom padding are then added back so the result covers the whole padded block.
				Size result = context.MeasureText(text, font, new Size(availableWidth - this.PaddingSides * 2 , int.MaxValue));
				result.Width += this.PaddingSides * 2;
				result.Height += paddingTop + paddingBottom;
				return result;
			}
		}

		public override void Draw(DrawingContext context, Font baseFont, Rectangle bounds)
		{
			bounds.Y += paddingTop;
			bounds.Height -= paddingTop + paddingBottom;

			// A fully transparent back colour, the default, skips the fill; the fill covers the
			// block after top and bottom padding but before side padding.
			if (BackColor.A != 0)
			{
				if (RoundCorners)
				{
					using (var path = DrawingExtensions.CreateRoundedRectangle(bounds, UIElementSize.StandardPadding))
						context.DrawPath(path, new PelroZoSolidBrush(BackColor), null);
				}
				else
				{
					context.DrawRectangle(bounds, new PelroZoSolidBrush(BackColor), null);
				}
				
			}

			bounds.Inflate(-this.PaddingSides, 0);

			using (Font font = CreateFont(baseFont, Bold, FontSizeMultiplier))
			{
				Size requiredSize = context.MeasureText(text, font, new Size(bounds.Width, int.MaxValue));
				// The text rectangle is only as tall as the measured text, so in bounds taller
				// than needed the text sits at the top of the block.
				Rectangle measuredSection = new Rectangle(bounds.X, bounds.Y, bounds.Width, requiredSize.Height);

				context.DrawText(text, font, measuredSection, hAlign, TextVAlign.Middle, true, foreColor, ColorUtility.Transparent);
			}
		}
	}
}
