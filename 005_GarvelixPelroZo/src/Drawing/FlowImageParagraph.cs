/*
 * Draws a paragraph with an image to the left of its text, the text wrapped to the width left
 * after the image and padding.
 */
using System;
using System.Drawing;

namespace Garvelix.PelroZo.Drawing
{
	class FlowImageParagraph : FlowParagraph
	{
		private Image image;
		private Size imageSize;
		private int imageTextPadding;

		public FlowImageParagraph(Image image, Size imageSize, int imageTextPadding, string text)
			: base(text)
		{
			this.image = image;
			this.imageSize = imageSize;
			this.imageTextPadding = imageTextPadding;
		}

		public override Size Measure(DrawingContext context, Font baseFont, int availableWidth)
		{
			int textAvailableWidth = availableWidth;

			if (image != null)
				textAvailableWidth -= imageSize.Width + imageTextPadding;

			Size size = base.Measure(context, baseFont, textAvailableWidth);
			// The padding is taken off the measured text height so it is counted once around the
			// taller of text and image: text 30 high with padding 0 and 4 and an image 40 high
			// gives 40 + 4 = 44.
			return new Size(availableWidth, Math.Max(size.Height - PaddingTop - PaddingBottom, imageSize.Height) + PaddingTop + PaddingBottom);
		}

		public override void Draw(DrawingContext context, Font baseFont, Rectangle bounds)
		{
			if (image != null)
			{
				context.DrawImage(image, new Rectangle(bounds.X, bounds.Y + PaddingTop, imageSize.Width, imageSize.Height));

				bounds.X += imageSize.Width + imageTextPadding;
				bounds.Width -= imageSize.Width + imageTextPadding;
			}

			base.Draw(context, baseFont, bounds);
		}
	}
}
