using System;
using System.Collections.Generic;
using System.Drawing;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using Garvelix.PelroZo.UI;
using Garvelix.PelroZo.Drawing;
using Color = System.Drawing.Color;
using Font = System.Drawing.Font;
using PointF = System.Drawing.PointF;
using Bitmap = System.Drawing.Bitmap;


namespace Garvelix.PelroZo.UI
{
	/// <summary>
	/// Represents an information block with a main text/description and subtext, and an imagery to the left.
	/// It can also optionally contain a list of simple info lines underneath this block.
	/// </summary>
	internal class InfoView : BasicView {

		/// <summary>
		/// The constructors overwrite both texts. A null subtext means no subtext line and no text
		/// separation in both Draw and Measure.
		/// </summary>
		private string text = string.Empty;
		private string subtext = string.Empty;
		private Bitmap image;
		private CustomDrawImage imageDelegate;
		private Size mainImageSize;
		private int hPadding = (int)ScaledRendering.MM(2);
		private int vPadding = (int)ScaledRendering.MM(1);
		private Color mainTextColor = ColorUtility.Black;
		private Color subTextColor = ColorUtility.FromArgb(60,60,60);
		private bool showArrow = true;
		private List<InfoViewLine> infoLines;
		
		/// <summary>Occurs when  this view was tapped.</summary>
		public event EventHandler Clicked;

		/// <summary>Occurs when  a line with an associated ActivateObject is tapped.</summary>
		public event EventHandler<InfoViewLineEventArgs> LineClicked;

		/// <summary>
		/// Creates an InfoView with the given thumbnail image, size and text/subtext.
		/// </summary>
		/// <param name="image">Thumbnail image to display on the left.</param>
		/// <param name="mainImageSize">Size of the thumbnail image.</param>
		/// <param name="text">Main text to display on top.</param>
		/// <param name="subtext">Secondary text to display under the main text.</param>
		public InfoView(Bitmap image, Size mainImageSize, string text, string subtext)
		{
			this.image = image;
			this.mainImageSize = mainImageSize;
			this.text = text;
			this.subtext = subtext;
			this.SetBackgroundColor(ColorUtility.FromArgb(245, 245, 245));
		}

		/// <summary>Creates an InfoView with the given custom image drawing callback, size and text/subtext.</summary>
		/// <param name="imageDelegate">Custom callback that displays an image receiving a DrawingContext and a Rectangle as a position.</param>
		/// <param name="mainImageSize">Size of the thumbnail image.</param>
		/// <param name="text">Main text to display on top.</param>
		/// <param name="subtext">Secondary text to display under the main text.</param>
		public InfoView(CustomDrawImage imageDelegate, Size mainImageSize, string text, string subtext)
		{
			this.imageDelegate = imageDelegate;
			this.mainImageSize = mainImageSize;
			this.text = text;
			this.subtext = subtext;
			this.SetBackgroundColor(ColorUtility.FromArgb(245, 245, 245));
		}

		/// <summary>Gets or sets the secondary text to display under the main text.</summary>
		public string Subtext
		{
			get { return subtext; }
			// Setting this does not call Invalidate or re-measure the view.
			set { subtext = value; }
		}

		/// <summary>Gets or sets whether the expandable side arrow is shown.</summary>
		public bool ShowArrow
		{
			get { return showArrow; }
			set { showArrow = value; }
		}
		
		/// <summary>Sets lines to be displayed under the given main text and subtext.</summary>
		public void SetInfoLines(List<InfoViewLine> lines)
		{
			// The list is kept by reference, and null removes the lines. Taps are tested against
			// the bounds each line had when it was last drawn.
			infoLines = lines;
		}

		/// <summary>Raises the Clicked event with the given event arguments.</summary>
		protected virtual void OnClicked(EventArgs e)
		{
			if (Clicked != null) Clicked(this, e);
		}
		
		/// <summary>Raises the LineClicked event with the given event arguments.</summary>
		protected virtual void OnLineClicked(InfoViewLineEventArgs e)
		{
			if (LineClicked != null) LineClicked(this, e);
		}
		
		/// <summary>
		/// The first line that has an ActivateObject and whose last drawn bounds contain the
		/// rounded tap point raises LineClicked alone. Any other tap, including one on a line
		/// without an ActivateObject, raises Clicked.
		/// </summary>
		protected override void OnTap(PointF point)
		{
			// Determine if we clicked a line with an ActivateObject
			if (infoLines != null)
			{
				foreach (InfoViewLine infoLine in infoLines)
				{
					if (infoLine.ActivateObject != null &&
						infoLine.LastDrawBounds.Contains(Garvelix.PelroZo.Drawing.DrawingExtensions.Round(point)))
					{
						OnLineClicked(new InfoViewLineEventArgs(infoLine));
						return;
					}
				}
			}

			OnClicked(EventArgs.Empty);
		}

		/// <summary>Gets or sets the color of the main text.</summary>
		public Color MainTextColor
		{
			get { return mainTextColor; }
			set
			{
				// Redraw only when the colour actually changes.
				if (value != mainTextColor)
				{
					mainTextColor = value;
					Invalidate();
				}
			}
		}

		private Font CreateMainFont()
		{
			return FontSizing.CreateReadingFont(SdFontSize.Large);
		}

		private Font CreateSubFont()
		{
			return FontSizing.CreateReadingFont(SdFontSize.Small);
		}
		
		protected override void Draw(DrawingContext context)
		{
			Rectangle rect = Rectangle.Round(Bounds);
			
			// Reduce padding
			rect.Inflate(-hPadding, -vPadding);
			
			// Draw thumbnail image
			if (image != null || imageDelegate != null)
			{
				Rectangle imageRect = new Rectangle(rect.X, rect.Y, mainImageSize.Width, mainImageSize.Height);
				// A bitmap takes precedence over the drawing callback, which receives null as its
				// last argument.
				if (image != null)
					context.DrawImage(image, imageRect);
				else
					imageDelegate(this, context, imageRect, null);

				// Inset any remaining space
				rect.X += mainImageSize.Width + hPadding;
				rect.Width -= mainImageSize.Width + hPadding;
			}
			
			// Draw right arrow
			if (showArrow)
			{
				// The arrow is vertically centred against the right edge. Its width plus padding
				// is then taken from the text area, matching Measure.
				TwoButtonInfoView.DrawRightArrow(context, new Rectangle(rect.Right - rightArrowSize.Width, rect.Y + rect.Height / 2 - rightArrowSize.Height / 2,
					rightArrowSize.Width, rightArrowSize.Height));
				rect.Width -= rightArrowSize.Width + hPadding;
			}
			
			// Measure text sizes
			using (Font mainFont = CreateMainFont())
			using (Font subFont = CreateSubFont())
			{
				Size mainTextSize = context.MeasureText(text, mainFont, new Size(rect.Width, int.MaxValue));
				Size subTextSize = subtext == null ? Size.Empty : context.MeasureText(subtext, subFont, new Size(rect.Width, int.MaxValue));

				// The separation counts only when a subtext exists.
				int stackHeight = mainTextSize.Height + subTextSize.Height + (subtext != null ? textSeparation : 0);

				// Calculate main text Y offset
				Rectangle mainTextRect = new Rectangle(rect.X, rect.Y, rect.Width, mainTextSize.Height);
				// Without info lines, the main text starts at the offset that centres the whole
				// text stack: height 60 and stack 30 put it at Y+15. With info lines it stays at
				// the top to leave room below.
				if (infoLines == null)
					mainTextRect.Y = rect.Y + rect.Height / 2 - stackHeight / 2;

				// Draw main text
				context.DrawText(text, mainFont, mainTextRect, TextHAlign.Left, TextVAlign.Top, true, MainTextColor, ColorUtility.Transparent);

				// Remove height
				rect.Height -= mainTextRect.Bottom - rect.Y;
				rect.Y = mainTextRect.Bottom;

				// Draw the subtext
				if (subtext != null)
				{
					// Inset
					rect.Y += textSeparation;
					rect.Height -= textSeparation;

					context.DrawText(subtext, subFont, new Rectangle(rect.X, rect.Y, rect.Width, subTextSize.Height), TextHAlign.Left, TextVAlign.Top, true, subTextColor, ColorUtility.Transparent);

					// Move below the text
					rect.Y += subTextSize.Height;
					rect.Height -= subTextSize.Height;
				}
			}
			
			// Draw info lines
			if (infoLines != null)
			{
				// Reduce padding
				rect.Y += vPadding;
				// One vertical padding separates the text from the info lines, matching the extra
				// vPadding in Measure.
				rect.Height -= vPadding;
				InfoViewLine.Draw(context, infoLines, new Rectangle(rect.X, rect.Y, rect.Width, rect.Height));
			}
		}

		/// <summary>
		/// These are static, so they are computed once from ScaledRendering.MM when the type is
		/// first used and shared by all instances.
		/// </summary>
		private static Size rightArrowSize = new Size((int)ScaledRendering.MM(1.2f), (int)ScaledRendering.MM(2.4f));
		private static int textSeparation = (int)ScaledRendering.MM(0.75f);

		/// <summary>
		/// The returned width is availableWidth less both horizontal paddings, and availableHeight
		/// is unused. The height must follow the same layout as Draw.
		/// </summary>
		public override System.Drawing.SizeF Measure(int availableWidth, int availableHeight)
		{
			// Inset padding from available width
			availableWidth -= hPadding * 2;
			float availableTextWidth = availableWidth;

			// Reduce available width for image
			if (image != null || imageDelegate != null)
				availableTextWidth -= mainImageSize.Width + hPadding;

			// Reduce available width for right arrow
			if (showArrow)
				availableTextWidth -= rightArrowSize.Width + hPadding;

			using (Font mainFont = CreateMainFont())
			using (Font subFont = CreateSubFont())
			{
				// Measure text and get max height
				Size textSize = IndependentText.MeasureText(text, mainFont, new System.Drawing.SizeF(availableTextWidth, float.MaxValue));
				Size subtextSize = subtext != null ? IndependentText.MeasureText(subtext, subFont, new System.Drawing.SizeF(availableTextWidth, float.MaxValue)) : Size.Empty;
				float inset = textSize.Height + subtextSize.Height + (subtext != null ? textSeparation : 0);
				// The height is the taller of the thumbnail and the text stack, plus top and
				// bottom padding: a 40-pixel image beside a 53-pixel stack gives 53 + 2 ×
				// vPadding.
				float fullHeight = Math.Max(mainImageSize.Height, inset) + vPadding * 2;
				
				// Measure info lines
				if (infoLines != null)
				{
					fullHeight += vPadding;
					System.Drawing.SizeF infoLinesSize = InfoViewLine.Measure(infoLines, availableTextWidth);
					fullHeight += infoLinesSize.Height;
				}

				return new System.Drawing.SizeF(availableWidth, fullHeight);
			}

		}
	}
}
