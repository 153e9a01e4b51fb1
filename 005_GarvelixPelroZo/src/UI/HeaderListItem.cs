using System.Drawing;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.UI
{
    /// <summary>
    /// Describes a specialized ListItem that display a header.
    /// </summary>
    class HeaderListItem : SimpleListItem
    {
        /// <summary>
        /// Shared by all header items and built on first draw; never disposed.
        /// </summary>
        private static Bitmap gradientBitmap;

        private string text;
        private Color backgroundColor;

        /// <summary>
        /// Cached by Measure for Draw, so Measure must run first.
        /// </summary>
        private int textHeight;

        /// <summary>
        /// Creates a new instance of HeaderListItem.
        /// </summary>
        /// <param name="text">The text to display in the header.</param>
        public HeaderListItem(string text)
        {
            this.text = text;
        }

        /// <summary>
        /// Gets or sets the background colour to use for the item.
        /// </summary>
        public Color BackgroundColor
        {
            get
            {
                return this.backgroundColor;
            }
            set
            {
                // Only redraws on a real change, so setting the same colour costs nothing.
                if (value != this.backgroundColor)
                {
                    this.backgroundColor = value;
                    this.Redraw();
                }
            }
        }

        private Font CreateFont()
        {
            return FontSizing.CreateReadingFont(SdFontSize.Large, FontStyle.Bold);
        }

        private TextFormattingInformation CreateTextFormat()
        {
            return TextFormattingInformation.CreateFormattingInformation(false, true, StringAlignment.Near, StringAlignment.Near, false);
        }

        /// <summary>
        /// Measures the size required by the list item.
        /// </summary>
        /// <param name="graphics">The Graphics instance to use for measuring.</param>
        /// <param name="availableWidth">The width available in which to fit the list item.</param>
        /// <returns>The required size.</returns>
        public override Size Measure(Graphics graphics, int availableWidth)
        {
            using (Font font = CreateFont())
            {
                using (TextFormattingInformation format = CreateTextFormat())
                {
                    // Reserves a 0.1 inch margin on each side, matching the inset Draw applies
                    // before drawing text; e.g. at 96 DPI, 9 pixels each side, 18 in all.
                    availableWidth -= (int)((float)ScaledRendering.DotsPerInch * 0.1f) * 2;
                    Size desiredSize = IndependentText.MeasureText(graphics, text, font, availableWidth, format);
                    textHeight = desiredSize.Height; // Save for drawing

                    // Width 0 leaves the width to the list; height is text plus half again, e.g.
                    // 20 pixels of text gives a 30 pixel row.
                    return new Size(0, (int)((float)textHeight * 1.5f));
                }
            }
        }

        /// <summary>
        /// Draws the background of the list item.
        /// </summary>
        /// <param name="graphics">The Graphics instance to draw with.</param>
        /// <param name="bounds">The bounds into which the item should be drawn.</param>
        public override void DrawBackground(System.Drawing.Graphics graphics, Rectangle bounds)
        {
            base.DrawBackground(graphics, bounds);

            // A fully transparent colour, including the default, skips the fill.
            if (this.backgroundColor.A != 0)
            {
                // Widens across the list's horizontal padding so the fill spans the full row.
                bounds.Inflate(parent.HorizontalPadding, 0);
                graphics.DrawRectangle(bounds, new SkyDemonSolidBrush(this.backgroundColor), null);
            }
        }

        /// <summary>
        /// Draws the list item content.
        /// </summary>
        /// <param name="context">The DrawingContext to use for drawing.</param>
        /// <param name="bounds">The bounds into which the item should be drawn.</param>
        public override void Draw(DrawingContext context, Rectangle bounds)
        {
            // Widens the underline across the list's padding; the padding is removed again before
            // the text is placed.
            bounds.Inflate(parent.HorizontalPadding, 0);

            if (gradientBitmap == null)
            {
                gradientBitmap = ColorUtility.CreateLinearGradientBitmap(30, true, SkyDemonColorTable.HeadingGradientColor1, Color.White);
            }

            int padding = ScaledRendering.ScaleInt(2);
            int textHeightWithPadding = textHeight + (padding * 2);

            // Centres a band of text height plus padding vertically in the row; the gradient
            // underline fills its bottom padding strip.
            bounds = new Rectangle(bounds.X, bounds.Y + bounds.Height / 2 - textHeightWithPadding / 2, bounds.Width, textHeightWithPadding);
            ColorUtility.DrawGradient(context.Graphics, gradientBitmap, new Rectangle(bounds.X, bounds.Bottom - padding, bounds.Width, padding));
            bounds.Inflate(-parent.HorizontalPadding, 0);

            // Same 0.1 inch inset that Measure subtracted, so text wraps at the width it was
            // measured for.
            bounds.Inflate(-(int)((float)ScaledRendering.DotsPerInch * 0.1f), 0);

            using (Font font = CreateFont())
            {
                using (TextFormattingInformation format = CreateTextFormat())
                {
                    IndependentText.DrawText(context.Graphics, text, font, bounds, format, SkyDemonColorTable.HeadingForegroundColor);
                }
            }
        }
    }
}
