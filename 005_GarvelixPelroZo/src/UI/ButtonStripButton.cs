/*
 * Lays out and paints one strip button made of optional text above, an optional image and optional
 * text below. The parts are either stacked and centred, or the image sits on the left with both
 * texts stacked beside it. Measure and Draw take the same StandardPadding inset, use the same
 * medium reading font and branch the same way on imageSideAlign, so a size from Measure fits what
 * Draw paints. Clicked is raised only through OnClicked, which code in the same assembly can call.
 */
using System;
using System.Drawing;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Garvelix.PelroZo.Drawing;
using PointF = System.Drawing.PointF;
using Bitmap = System.Drawing.Bitmap;

namespace Garvelix.PelroZo.UI
{
	internal class ButtonStripButton
	{
		private string textAbove;
		private string textBelow;
		private string textTag;
		private Bitmap image;
		/// <summary>
		/// A zero Width means no image slot in either layout; Draw and Measure test this rather
		/// than whether image is null.
		/// </summary>
		private Size imageSize;
		internal Rectangle buttonBounds;
		private System.Drawing.Color backColor = Garvelix.PelroZo.Drawing.ColorUtility.FromArgb(245, 245, 245);
		private System.Drawing.Color borderColor = Garvelix.PelroZo.Drawing.ColorUtility.FromArgb(210, 210, 210);
		
		public event EventHandler Clicked;

		public ButtonStripButton(string textAbove, string textBelow, Bitmap image, Size imageSize)
		{
			this.textAbove = textAbove;
			this.textBelow = textBelow;
			this.image = image;
			this.imageSize = imageSize;
		}

		protected internal virtual void OnClicked(EventArgs e)
		{
			if (Clicked != null) Clicked(this, e);
		}

		private Font CreateFont()
		{
			return FontSizing.CreateReadingFont(SdFontSize.Medium);
		}
		
		public System.Drawing.Color BackColor
		{
			get { return backColor; }
			set { backColor = value; }
		}

		public System.Drawing.Color BorderColor
		{
			get { return borderColor; }
			set { borderColor = value; }
		}

		public String TextTag
		{
			get { return textTag; }
			set { textTag = value; }
		}
		
		/// <summary>
		/// bounds is a struct passed by value, so the insets and shifts below only move a local
		/// layout cursor and never change the caller's rectangle.
		/// </summary>
		public void Draw(DrawingContext context, Rectangle bounds, bool imageSideAlign)
		{
			// Apply an inset
			bounds.Inflate(-UIElementSize.StandardPadding, -UIElementSize.StandardPadding);

			// Determine text fonts
			using (Font font = CreateFont())
			{
				// Determine the alignment
				if (imageSideAlign)
				{
					// Draw the image
					if (imageSize.Width != 0)
					{
						context.DrawImage(image, new Rectangle(
							bounds.X,
							bounds.Y + bounds.Height / 2 - imageSize.Height / 2,
							imageSize.Width, imageSize.Height));
						// The text column starts after the image plus one padding; e.g. X 10 and
						// Width 200 with a 40-wide image and padding 5 give X 55 and Width 155.
						bounds.X += imageSize.Width + UIElementSize.StandardPadding;
						bounds.Width -= imageSize.Width + UIElementSize.StandardPadding;
					}

					// Measure text sizes
					Size sizeAboveText = (textAbove != null) ? IndependentText.MeasureText(textAbove, font, bounds.Width) : Size.Empty;
					Size sizeBelowText = (textBelow != null) ? IndependentText.MeasureText(textBelow, font, bounds.Width) : Size.Empty;

					// Measure the text part height
					int textPartHeight = sizeAboveText.Height + sizeBelowText.Height;
					// A gap is added only when both texts take up height, matching Measure.
					if (sizeAboveText.Height != 0 && sizeBelowText.Height != 0)
						textPartHeight += UIElementSize.StandardPadding;

					// Draw the text
					if (textAbove != null)
					{
						// The two texts form one block centred on the middle of bounds: above text
						// is top-aligned to it and below text is bottom-aligned. E.g. Y 0, Height
						// 100, heights 20 and 30, padding 5 give a block of 55, so above text
						// starts at 23 and below text at 47.
						context.DrawText(textAbove, font, new Rectangle(bounds.X,
							bounds.Y + bounds.Height / 2 - textPartHeight / 2,
							bounds.Width, sizeAboveText.Height),
							TextHAlign.Left, TextVAlign.Middle, true, Garvelix.PelroZo.Drawing.ColorUtility.Black);
					}
					if (textBelow != null)
					{
						context.DrawText(textBelow, font, new Rectangle(bounds.X,
							bounds.Y + bounds.Height / 2 + textPartHeight / 2 - sizeBelowText.Height,
							bounds.Width, sizeBelowText.Height),
							TextHAlign.Left, TextVAlign.Middle, true, Garvelix.PelroZo.Drawing.ColorUtility.Black);
					}
				}
				else
				{
					// Draw above text
					if (textAbove != null)
					{
						Size textSize = context.MeasureText(textAbove, font, bounds.Width);
						// When the above text is the only content, it is centred in the whole
						// inset area rather than placed at the top.
						if (textBelow == null && image == null)
							context.DrawText(textAbove, font, bounds,
								TextHAlign.Center, TextVAlign.Middle, true, Garvelix.PelroZo.Drawing.ColorUtility.Black);
						else
							context.DrawText(textAbove, font, new Rectangle(bounds.X, bounds.Y, bounds.Width, textSize.Height),
								TextHAlign.Center, TextVAlign.Middle, true, Garvelix.PelroZo.Drawing.ColorUtility.Black);
						// Each drawn part moves the cursor down by its height plus one padding for
						// the next part.
						bounds.Y += textSize.Height + UIElementSize.StandardPadding;
					}

					// Draw image
					if (imageSize.Width != 0)
					{
						Rectangle imageRect = new Rectangle(
							bounds.X + (bounds.Width / 2 - imageSize.Width / 2), bounds.Y,
							imageSize.Width, imageSize.Height);
						context.DrawImage(image, imageRect);

						// Draw the accompanying tag
						if (TextTag != null)
						{
							using (Font tagFont = FontSizing.ReadingFontFamily.CreateFontToFitHeight(ScaledRendering.MM(3), "Aa"))
							{
								Size tagSize = context.MeasureText(TextTag, tagFont);
								// Width is never less than height, so the red ellipse is at least
								// a circle.
								tagSize.Width = Math.Max(tagSize.Width, tagSize.Height);
								// The badge is centred just past the image's bottom-right corner;
								// a 40×40 image at (100,50) puts it at (104,86).
								PointF tagCenter = new PointF(imageRect.Right + (int)(imageRect.Width * 0.1f), imageRect.Bottom - (int)(imageRect.Height * 0.1f));
								Rectangle tagRect = new Rectangle(
									(int)tagCenter.X - tagSize.Width / 2, (int)tagCenter.Y - tagSize.Height / 2,
									tagSize.Width, tagSize.Height);
								context.DrawEllipse(tagRect, new SkyDemonSolidBrush(Garvelix.PelroZo.Drawing.ColorUtility.Red), null);
								context.DrawText(TextTag, tagFont, tagRect, TextHAlign.Center, TextVAlign.Middle, false, Garvelix.PelroZo.Drawing.ColorUtility.White);
							}
						}

						bounds.Y += imageSize.Height + UIElementSize.StandardPadding;
					}
					else
					{
						// With no image this takes back the padding added after the above text, so
						// the below text sits directly under it with no gap.
						bounds.Y -= UIElementSize.StandardPadding;
					}

					// Draw below text
					if (textBelow != null)
					{
						Size textSize = context.MeasureText(textBelow, font, bounds.Width);
						context.DrawText(textBelow, font, new Rectangle(bounds.X, bounds.Y, bounds.Width, textSize.Height),
							TextHAlign.Center, TextVAlign.Middle, true, Garvelix.PelroZo.Drawing.ColorUtility.Black);
						bounds.Y += textSize.Height + UIElementSize.StandardPadding;
					}
				}
			}
		}

		/// <summary>
		/// Returns the outer size of the button for a given width, mirroring Draw's layout.
		/// </summary>
		public Size Measure(float availableWidth, bool imageSideAlign)
		{
			// Apply insets
			availableWidth -= UIElementSize.StandardPadding * 2;

			// Determine text fonts
			using (Font font = CreateFont())
			{
				// Determine the alignment
				if (imageSideAlign && imageSize.Width != 0)
				{
					// Reduce available width by the image size
					availableWidth -= imageSize.Width + UIElementSize.StandardPadding;
				}
				// Text is wrapped to the inset width with unbounded height, so the height grows
				// with the number of wrapped lines.
				Size sizeAboveText = (textAbove != null) ? IndependentText.MeasureText(textAbove, font, new System.Drawing.SizeF(availableWidth, float.MaxValue)) : Size.Empty;
				Size sizeBelowText = (textBelow != null) ? IndependentText.MeasureText(textBelow, font, new System.Drawing.SizeF(availableWidth, float.MaxValue)) : Size.Empty;
				
				Size size;
				if (imageSideAlign)
				{
					size = new Size(
						Math.Max(sizeAboveText.Width, sizeBelowText.Width),
						sizeAboveText.Height + sizeBelowText.Height);
					
					// Ensure height is at least as big as the image, and include a padding if not
					size.Height = Math.Max(size.Height, imageSize.Height);
					// The padding is added after taking the image height into account, so it
					// counts even when the image is the taller part; texts of 20 and 30 beside a
					// 60-high image and padding 5 give 65.
					if (sizeAboveText.Height != 0 && sizeBelowText.Height != 0)
						size.Height += UIElementSize.StandardPadding;
					
					// Include image with
					if (imageSize.Width != 0)
						size.Width += imageSize.Width + UIElementSize.StandardPadding;
				}
				else
				{
					size = new Size(
						Math.Max(sizeAboveText.Width, sizeBelowText.Width),
						sizeAboveText.Height + sizeBelowText.Height + imageSize.Height);

					// Ensure width is at least as wide as the image
					size.Width = Math.Max(size.Width, imageSize.Width);
					
					// Increase as necessary for paddings
					if (sizeAboveText.Height != 0 && imageSize.Height != 0)
						size.Height += UIElementSize.StandardPadding;
					// In the stacked layout a gap is added only between adjacent parts that both
					// exist, so two texts with no image get no gap, as in Draw.
					if (imageSize.Height != 0 && sizeBelowText.Height != 0)
						size.Height += UIElementSize.StandardPadding;
				}
				
				// Add inset sizes
				size.Width += UIElementSize.StandardPadding * 2;
				// The minimum of 8 mm applies after the insets are added, so it bounds the full
				// outer height.
				size.Height += UIElementSize.StandardPadding * 2;
				
				// Honour minimum height
				size.Height = Math.Max(size.Height, (int)ScaledRendering.MM(8));
				return size;
			}
		}
	}
}
