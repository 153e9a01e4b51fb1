using System;
using System.Collections.Generic;
using System.Drawing;
using Android.Graphics;
using Garvelix.PelroZo.Drawing;
using Color = System.Drawing.Color;
using PointF = System.Drawing.PointF;
using Bitmap = System.Drawing.Bitmap;

namespace Garvelix.PelroZo.UI
{
	/// <summary>
	/// Screen to display information with two options from a menu screen item
	/// </summary>
	internal class TwoButtonInfoView : BasicView
	{
			
		private Bitmap image;
		private CustomDrawImage imageDelegate;
		private Size mainImageSize;
		private Size smallImageSize;
		private List<InfoViewLine> infoLines;
		private Bitmap button1image;
		private Bitmap button2image;
		private Rectangle button1bounds;
		private Rectangle button2bounds;
		private int buttonHPadding = (int)ScaledRendering.MM(1.2f);
		private int buttonVPadding = (int)ScaledRendering.MM(1.0f);
		private string text = string.Empty;
		private string subtext = string.Empty;
		private string button1text = string.Empty;
		private string button2text = string.Empty;
		private int hPadding = (int)ScaledRendering.MM(2.0f);
		private int vPadding = (int)ScaledRendering.MM(1.0f);
		private Color mainTextColor = ColorUtility.Black;
		private Color subTextColor = ColorUtility.FromArgb(60, 60, 60);
		private Color buttonTextColor = ColorUtility.Black;
		private static Size rightArrowSize = new Size((int)ScaledRendering.MM(1.2f), (int)ScaledRendering.MM(2.4f));
		private bool button2arrow = true;

		/// <summary>
		/// Fires when button 1 is clicked
		/// </summary>
		public event EventHandler Button1Clicked;

		/// <summary>
		/// Fires when button 2 is clicked
		/// </summary>
		public event EventHandler Button2Clicked;

		/// <summary>
		/// Fires when info view line is clicked
		/// </summary>
		public event EventHandler<InfoViewLineEventArgs> LineClicked;

		/// <summary>
		/// Construtor
		/// </summary>
		/// <param name="image">Main image</param>
		/// <param name="mainImageSize">Main Image size</param>
		/// <param name="text">Tile text</param>
		/// <param name="subtext">Tile subtext</param>
		/// <param name="smallImageSize">Small image size</param>
		/// <param name="button1text">Button 1 text</param>
		/// <param name="button2text">Button 2 text</param>
		/// <param name="button1image">Button 1 image</param>
		/// <param name="button2image">Button 2 image</param>
		public TwoButtonInfoView(Bitmap image, Size mainImageSize, string text, string subtext, Size smallImageSize, string button1text, string button2text, Bitmap button1image, Bitmap button2image)
		{
			this.image = image;
			this.mainImageSize = mainImageSize;
			this.text = text;
			this.subtext = subtext;
			this.smallImageSize = smallImageSize;
			this.button1text = button1text;
			this.button2text = button2text;
			this.button1image = button1image;
			this.button2image = button2image;
			this.SetBackgroundColor(ColorUtility.White);
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="imageDelegate">CusotmDrawImageDelegate for main image</param>
		/// <param name="mainImageSize">Main Image size</param>
		/// <param name="text">Tile text</param>
		/// <param name="subtext">Tile subtext</param>
		/// <param name="smallImageSize">Small image size</param>
		/// <param name="button1text">Button 1 text</param>
		/// <param name="button2text">Button 2 text</param>
		/// <param name="button1image">Button 1 image</param>
		/// <param name="button2image">Button 2 image</param>
		public TwoButtonInfoView(CustomDrawImage imageDelegate, Size mainImageSize, string text, string subtext, Size smallImageSize, string button1text, string button2text, Bitmap button1image, Bitmap button2image)
		{
			this.imageDelegate = imageDelegate;
			this.mainImageSize = mainImageSize;
			this.text = text;
			this.subtext = subtext;
			this.smallImageSize = smallImageSize;
			this.button1text = button1text;
			this.button2text = button2text;
			this.button1image = button1image;
			this.button2image = button2image;
			this.SetBackgroundColor(ColorUtility.White);
		}

		/// <summary>
		/// Sets information view to use
		/// </summary>
		/// <param name="lines">Line information</param>
		public void SetInfoLines(List<InfoViewLine> lines)
		{
			this.infoLines = lines;
		}

		/// <summary>
		/// Button 1 Clicked event
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnButton1Clicked(EventArgs e)
		{
			if (this.Button1Clicked != null)
			{
				this.Button1Clicked(this, e);
			}
		}

		/// <summary>
		/// Button 2 clicked event
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnButton2Clicked(EventArgs e)
		{
			if (this.Button2Clicked != null)
			{
				this.Button2Clicked(this, e);
			}
		}

		/// <summary>
		/// Line clicked event
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnLineClicked(InfoViewLineEventArgs e)
		{
			if (this.LineClicked != null)
			{
				this.LineClicked(this, e);
			}
		}

		/// <summary>
		/// Handles OnTap event
		/// </summary>
		/// <param name="point">
		/// A <see cref="PointF"/>
		/// </param>
		protected override void OnTap(PointF point)
		{
			// Check information lines with an ActivateObject
			if (this.infoLines != null)
			{
				foreach (InfoViewLine line in this.infoLines)
				{
					// Only lines with an ActivateObject take taps. The bounds are from the last
					// Draw, so a tap before the first draw sees an empty rectangle and falls
					// through to the buttons.
					if (line.ActivateObject != null && line.LastDrawBounds.Contains(point.Round()))
					{
						this.OnLineClicked(new InfoViewLineEventArgs(line));
						return;
					}
				}
			}
			// Check button clicks
			Rectangle button2Column = new Rectangle(this.button2bounds.X, 0, this.button2bounds.Width, this.Bounds.Height);
			// When there is no second button, button2bounds is still its default empty rectangle,
			// so this column is zero width and every tap goes to button 1.
			if (button2Column.Contains(point.Round()))
			{
				this.OnButton2Clicked(EventArgs.Empty);
			}
			else
			{
				this.OnButton1Clicked(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Returns the items main text color
		/// </summary>
		public Color MainTextColor
		{
			get { return this.mainTextColor; }
			set
			{
				if (value != this.mainTextColor)
				{
					this.mainTextColor = value;
					this.Invalidate();
				}
			}
		}

		/// <summary>
		/// Creates Main font
		/// </summary>
		/// <returns>Font measured</returns>
		private Font CreateMainFont()
		{
			return FontSizing.CreateReadingFont(SdFontSize.Large);
		}

		/// <summary>
		/// Creates Sub Font
		/// </summary>
		/// <returns>Font measured</returns>
		private Font CreateSubFont()
		{
			return FontSizing.CreateReadingFont(SdFontSize.Small);
		}

		/// <summary>
		/// Creates Button font
		/// </summary>
		/// <returns>Font measured</returns>
		private Font CreateButtonFont()
		{
			return FontSizing.CreateReadingFont(SdFontSize.Medium);
		}

		/// <summary>
		/// Returns button height
		/// </summary>
		/// <returns>integer height</returns>
		private int GetButtonHeight()
		{
			// Minimum is 6mm
			using (Font buttonFont = CreateButtonFont())
			{
				Size textHeight = IndependentText.MeasureText("AaBbCc", buttonFont, new SizeF(float.MaxValue, float.MaxValue));
				// The height is measured from a fixed sample string, so it does not depend on the
				// button's own text. It is the taller of the text and the small image plus
				// vertical padding, with a floor of 6mm.
				return Math.Max(Math.Max(textHeight.Height, smallImageSize.Height) + this.buttonVPadding * 2, (int)ScaledRendering.MM(6.0f));
			}
		}

		/// <summary>
		/// Drawing method
		/// </summary>
		/// <param name="context">
		/// A <see cref="DrawingContext"/>
		/// </param>
		protected override void Draw(DrawingContext context)
		{
			Rectangle workArea = Rectangle.Round(this.Bounds);

			// Background
			context.DrawRectangle(workArea, new Drawing.SkyDemonSolidBrush(ColorUtility.FromArgb(245,245,245)), null);
			workArea.Inflate(-hPadding, -vPadding);

			// Arrow
			if (button2text == null)
			{
				DrawRightArrow(context, new Rectangle(workArea.Right - rightArrowSize.Width, workArea.Y + workArea.Height / 2 - rightArrowSize.Height / 2, rightArrowSize.Width, rightArrowSize.Height));
				workArea.Width -= rightArrowSize.Width + this.hPadding;
			}

			// Image
			Rectangle imageArea = new Rectangle(
				workArea.X,
				workArea.Y + workArea.Height / 2 - this.mainImageSize.Height / 2,
				this.mainImageSize.Width,
				this.mainImageSize.Height);

			// One of the two constructors sets either image or imageDelegate. With a null image
			// the delegate is called unguarded, so it must not be null too.
			if (this.image != null)
			{
				context.DrawImage(this.image, imageArea);
			}
			else
			{
				this.imageDelegate(this, context, imageArea, null);
			}

			// The titles start to the right of the picture. Their height is not tied to the
			// picture's height, which is centred vertically in the padded area.
			workArea.X += this.mainImageSize.Width + this.hPadding;
			workArea.Width -= this.mainImageSize.Width + this.hPadding;

			// Main text
			using (Font font = this.CreateMainFont())
			{
				Size measured = context.MeasureText(
					this.text,
					font,
					new Size(workArea.Width, int.MaxValue));
				context.DrawText(
					this.text,
					font,
					new Rectangle(
						workArea.X,
						workArea.Y,
						workArea.Width,
						measured.Height),
					TextHAlign.Left,
					TextVAlign.Top,
					true,
					this.MainTextColor,
					ColorUtility.Transparent);

				workArea.Y += measured.Height;
				workArea.Height -= measured.Height;
			}

			// Sub text
			using (Font font = this.CreateSubFont())
			{
				Size measured = context.MeasureText(
					this.subtext,
					font,
					new Size(workArea.Width, int.MaxValue));
				context.DrawText(
					this.subtext,
					font,
					new Rectangle(
						workArea.X,
						workArea.Y,
						workArea.Width,
						measured.Height),
					TextHAlign.Left,
					TextVAlign.Top,
					true,
					this.subTextColor,
					ColorUtility.Transparent);

				// Only the subtitle adds vPadding below it, which separates the text block from
				// the buttons. Measure counts this same single vPadding.
				workArea.Y += measured.Height + this.vPadding;
				workArea.Height -= (measured.Height + this.vPadding);
			}

			// Buttons
			Rectangle buttonArea = new Rectangle(workArea.X, workArea.Y, workArea.Width, this.GetButtonHeight());

			this.DrawButtons(context, buttonArea);

			// This consumes the button row and its gap so that the info lines start below it.
			// Measure adds an extra vPadding for this only when lines exist.
			workArea.Y += buttonArea.Height + this.vPadding;
			workArea.Height -= (buttonArea.Height + this.vPadding);

			// Optional lines
			if (this.infoLines != null)
			{
				InfoViewLine.Draw(context, this.infoLines, new Rectangle(workArea.X, workArea.Y, workArea.Width, workArea.Height));
			}
		}

		/// <summary>
		/// Helper method to draw buttons
		/// </summary>
		/// <param name="context">
		/// A <see cref="DrawingContext"/>
		/// </param>
		/// <param name="bounds">
		/// A <see cref="Rectangle"/>
		/// </param>
		private void DrawButtons(DrawingContext context, Rectangle bounds)
		{
			using (Font font = this.CreateButtonFont())
			{
				// Measurement of both buttons
				Size buttonSize1 = this.MeasureButton(context, font, this.button1text, this.button1image, false);

				Size buttonSize2 = this.MeasureButton(context, font, this.button2text, this.button2image, this.button2arrow);

				// Reconciling sizes
				if (this.button2text != null)
				{
					// The two natural widths are scaled to fill the row, less one buttonHPadding
					// for the gap between them. For example, natural widths of 100 and 50 in a 300
					// row with padding 10 share 290.
					int[] reconciledWidths = GraphicsTable.ExpandProportionally(
						new int[]
						{
							buttonSize1.Width,
							buttonSize2.Width,
						},
						bounds.Width - this.buttonHPadding);

					buttonSize1.Width = reconciledWidths[0];
					buttonSize2.Width = reconciledWidths[1];
				}

				// Drawing of both buttons
				if (this.button2text != null)
				{
					// Button 2 sits flush right and button 1 flush left. The tap test in OnTap
					// relies on button2bounds, so it must be recomputed on every draw.
					this.button2bounds = new Rectangle(
							bounds.Right - buttonSize2.Width,
							bounds.Y + bounds.Height / 2 - buttonSize2.Height / 2,
							buttonSize2.Width,
							buttonSize2.Height);

					using (global::Android.Graphics.Path path = Drawing.DrawingExtensions.CreateRoundedRectangle(
						this.button2bounds, (float)UIElementSize.StandardPadding, (float)UIElementSize.StandardPadding, (float)UIElementSize.StandardPadding, (float)UIElementSize.StandardPadding))
					{
						context.DrawPath(path,
							new SkyDemonSolidBrush(SkyDemonColorTable.NotamItemEBackgroundColor1),
							new SkyDemonPen(SkyDemonColorTable.NotamItemEBorderColor));
					}

					this.DrawButtonForeground(context, this.button2bounds, this.button2image, smallImageSize, font, this.button2text, this.button2arrow);
				}

				this.button1bounds = new Rectangle(
						bounds.X,
						bounds.Y + bounds.Height / 2 - buttonSize1.Height / 2,
						buttonSize1.Width,
						buttonSize1.Height);

				using (Android.Graphics.Path path = Drawing.DrawingExtensions.CreateRoundedRectangle(
					this.button1bounds, (float)UIElementSize.StandardPadding, (float)UIElementSize.StandardPadding, (float)UIElementSize.StandardPadding, (float)UIElementSize.StandardPadding))
				{
					context.DrawPath(path,
						new SkyDemonSolidBrush(SkyDemonColorTable.NotamItemEBackgroundColor1),
						new SkyDemonPen(SkyDemonColorTable.NotamItemEBorderColor));
				}

				this.DrawButtonForeground(context, this.button1bounds, this.button1image, smallImageSize, font, this.button1text, false);
			}
		}

		/// <summary>
		/// Measures a given button
		/// </summary>
		/// <param name="context">
		/// A <see cref="DrawingContext"/>
		/// </param>
		/// <param name="font">
		/// A <see cref="Font"/>
		/// </param>
		/// <param name="text">
		/// A <see cref="System.String"/>
		/// </param>
		/// <param name="image">
		/// A <see cref="Bitmap"/>
		/// </param>
		/// <param name="rightArrow">
		/// A <see cref="System.Boolean"/>
		/// </param>
		/// <returns>
		/// A <see cref="Size"/>
		/// </returns>
		private Size MeasureButton(DrawingContext context, Font font, string text, Bitmap image, bool rightArrow)
		{
			// A null text yields an empty size. This lets button 2 be absent, and the proportional
			// expansion is skipped in that case.
			if (text == null)
			{
				return Size.Empty;
			}

			Size measured = context.MeasureText(text, font);

			if (image != null)
			{
				measured.Width += smallImageSize.Width + this.buttonHPadding;
			}

			if (rightArrow)
			{
				measured.Width += this.buttonHPadding + rightArrowSize.Width;
			}

			measured.Height = Math.Max(smallImageSize.Height, measured.Height);
			measured.Width += this.buttonHPadding * 2;
			measured.Height += this.buttonVPadding * 2;
			// This overrides the height computed just above with the shared button height. The
			// effect is that both buttons always match the row height used in Draw and Measure.
			measured.Height = GetButtonHeight();

			return measured;
		}

		/// <summary>
		/// Helper method to draw foreground of the button
		/// </summary>
		/// <param name="context">
		/// A <see cref="DrawingContext"/>
		/// </param>
		/// <param name="buttonBounds">
		/// A <see cref="Rectangle"/>
		/// </param>
		/// <param name="image">
		/// A <see cref="Bitmap"/>
		/// </param>
		/// <param name="imageSize">
		/// A <see cref="Size"/>
		/// </param>
		/// <param name="font">
		/// A <see cref="Font"/>
		/// </param>
		/// <param name="text">
		/// A <see cref="System.String"/>
		/// </param>
		/// <param name="rightArrow">
		/// A <see cref="System.Boolean"/>
		/// </param>
		private void DrawButtonForeground(DrawingContext context, Rectangle buttonBounds, Bitmap image, Size imageSize, Font font, string text, bool rightArrow)
		{
			buttonBounds.Inflate(-this.buttonHPadding, -this.buttonVPadding);

			Size measured = context.MeasureText(text, font);

			// The icon is dropped when it won't fit alongside the text, which can happen after
			// proportional shrinking. This keeps the label readable rather than clipped.
			if (image != null && buttonBounds.Width >= measured.Width + imageSize.Width + this.buttonHPadding)
			{
				context.DrawImage(image,
					new RectangleF(
						buttonBounds.X,
						buttonBounds.Y + buttonBounds.Height / 2 - imageSize.Height / 2,
						imageSize.Width,
						imageSize.Height));
				buttonBounds.X += imageSize.Width + this.buttonHPadding;
				buttonBounds.Width -= imageSize.Width + this.buttonHPadding;
			}

			if (rightArrow)
			{
				Rectangle arrowBounds = new Rectangle(
					buttonBounds.Right - rightArrowSize.Width,
					buttonBounds.Y + buttonBounds.Height / 2 - rightArrowSize.Height / 2,
					rightArrowSize.Width, rightArrowSize.Height);

				DrawRightArrow(context, arrowBounds);
				// The arrow is drawn at the right edge and its space is then removed from the text
				// rectangle. This stops the text from overlapping it.
				buttonBounds.Width -= rightArrowSize.Width + this.buttonHPadding;
			}

			context.DrawText(text, font, buttonBounds, TextHAlign.Left, TextVAlign.Middle, false, this.buttonTextColor, ColorUtility.Transparent);
		}

		/// <summary>
		/// Helper method to paint a right arrow.
		/// </summary>
		/// <param name="context">Drawing Context</param>
		/// <param name="bounds">Bounds inside which to paint the arrow.</param>
		public static void DrawRightArrow(DrawingContext context, Rectangle bounds)
		{
			// The stroke width is a quarter of the arrow width. The three points make a ">"
			// chevron from the top-left corner to the middle-right edge and down to the
			// bottom-left corner.
			float penWidth = bounds.Width * 0.25f;
			// Line
			SkyDemonPen pen = new SkyDemonPen(ColorUtility.FromArgb(50, 0, 0, 0), penWidth);
			context.DrawLines(pen, new[]
			{
				new PointF(bounds.X, bounds.Y),
				new PointF(bounds.Right, bounds.Y + bounds.Height / 2),
				new PointF(bounds.X, bounds.Bottom),
			});
		}

		/// <summary>
		/// Method to measure width and height
		/// </summary>
		/// <param name="availableWidth">int</param>
		/// <param name="availableHeight">int</param>
		/// <returns>SizeF measured height and width</returns>
		public override SizeF Measure(int availableWidth, int availableHeight)
		{
			// The returned width is the available width less the outer horizontal padding on both
			// sides. This matches the Inflate done in Draw.
			availableWidth -= this.hPadding * 2;
			// The text column width mirrors Draw: it subtracts the picture and its gap, and also
			// the arrow and its gap in single-button mode. If this drifts from Draw, the wrapped
			// heights disagree.
			float imageSpace = availableWidth - this.mainImageSize.Width - this.hPadding;

			// Make space for right arrow if present
			if (this.button2text == null)
			{
				imageSpace -= rightArrowSize.Width + this.hPadding;
			}

			using (Font mainFont = this.CreateMainFont())
			{
				using (Font subFont = this.CreateSubFont())
				{
					using (Font buttonFont = this.CreateButtonFont())
					{
						Size mainTextHeight = IndependentText.MeasureText(
							this.text, mainFont, new SizeF(imageSpace, float.MaxValue));
						Size subTextHeight = IndependentText.MeasureText(
							this.subtext, subFont, new SizeF(imageSpace, float.MaxValue));

						// This adds the heights of the title, the subtitle, the gap below the
						// subtitle and the button row. The total is then compared with the picture
						// height, because the picture sits beside the stack.
						float requiredHeight = mainTextHeight.Height + subTextHeight.Height + this.vPadding + GetButtonHeight();
						float requiredHeightWithImage = Math.Max(this.mainImageSize.Height, requiredHeight) + this.vPadding * 2;

						if (this.infoLines != null)
						{
							requiredHeightWithImage += this.vPadding;
							// Measure must run before Draw. It stores each line's constraints,
							// requiredHeight and gapAfter, which Draw reads back.
							SizeF infoSize = InfoViewLine.Measure(this.infoLines, imageSpace);
							requiredHeightWithImage += infoSize.Height;
						}
						return new SizeF(availableWidth, requiredHeightWithImage);
					}
				}
			}
		}
	}
}
