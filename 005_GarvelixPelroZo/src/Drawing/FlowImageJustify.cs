/*
 * Lays out an image beside a vertical stack of content elements, with the image on the right
 * unless ImageLeft is set. Measure and Draw both take the image's width plus a fixed separation
 * off the width given to the content, so the content wraps to the same width in both. Draw keeps
 * the image at the top of its bounds and centres the stacked content vertically when the bounds
 * are taller than it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Garvelix.PelroZo.Drawing
{
	class FlowImageJustify : FlowContentElement
	{
		private FlowContentElement image;
		private List<FlowContentElement> contentElements;
		private bool imageLeft;

		public bool ImageLeft
		{
			get { return imageLeft; }
			set { imageLeft = value; }
		}

		public FlowImageJustify(FlowContentElement image, List<FlowContentElement> contentElements)
		{
			this.image = image;
			this.contentElements = contentElements;
		}

		public FlowImageJustify(Image image, Size imageSize, List<FlowContentElement> contentElements)
			: this(new FlowImage(image, imageSize), contentElements)
		{
		}

		public override Size Measure(DrawingContext context, Font baseFont, int availableWidth)
		{
			Size imageSize = Size.Empty;

			if (image != null)
			{
				imageSize = image.Measure(context, baseFont, availableWidth);
				availableWidth -= imageSize.Width;

				// The separation is only taken when the image has width, so a zero-width image
				// leaves the content the full width.
				if (imageSize.Width != 0)
					availableWidth -= imageTextSeparation;
			}

			int totalHeight = 0;;

			foreach (FlowContentElement contentElement in contentElements)
				totalHeight += contentElement.Measure(context, baseFont, availableWidth).Height;

			// Height is the taller of the stacked content and the image, and the width returned is
			// the width left for the content.
			return new Size(availableWidth, Math.Max(totalHeight, image != null ? imageSize.Height : 0));
		}

		public override void Draw(DrawingContext context, Font baseFont, Rectangle bounds)
		{
			if (image != null)
			{
				Size imageSize = image.Measure(context, baseFont, bounds.Width);

				if (ImageLeft)
				{
					image.Draw(context, baseFont, new Rectangle(bounds.X, bounds.Y, imageSize.Width, imageSize.Height));
					bounds.X += imageSize.Width; 
					bounds.Width -= imageSize.Width;

					if (imageSize.Width != 0)
					{
						bounds.X += imageTextSeparation;
						bounds.Width -= imageTextSeparation;
					}

				}
				else
				{
					image.Draw(context, baseFont, new Rectangle(bounds.Right - imageSize.Width, bounds.Y, imageSize.Width, imageSize.Height));
					bounds.Width -= imageSize.Width;

					if (imageSize.Width != 0)
						bounds.Width -= imageTextSeparation;
				}
			}

			Size[] contentSizes = new Size[contentElements.Count];
			int totalHeight = 0;

			for (int index = 0; index < contentElements.Count; index++)
			{
				contentSizes[index] = contentElements[index].Measure(context, baseFont, bounds.Width);
				totalHeight += contentSizes[index].Height;
			}

			int top = bounds.Y;

			// Content shorter than the bounds is centred: with a height of 100 and content 60
			// high, top moves down by 50 - 30 = 20. Taller content starts at the top.
			if (bounds.Height > totalHeight)
				top = top + bounds.Height / 2 - totalHeight / 2;

			for (int index = 0; index < contentElements.Count; index++)
			{
				contentElements[index].Draw(context, baseFont, new Rectangle(bounds.X, top, bounds.Width, contentSizes[index].Height));
				top += contentSizes[index].Height;
			}
		}

		static int imageTextSeparation = (int)ScaledRendering.MM(1);
	}
}
