/*
 * Draws a block of wrapped read-only text as a list entry, with two scaled pixels of padding above
 * and below. Measure records the text height and padding, and Draw relies on them, so Measure must
 * run first.
 */
using System.Drawing;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.UI
{
    internal class TextListItem : SimpleListItem
    {
        private string text;
        /// <summary>
        /// The one-argument constructor keeps these defaults: medium reading size and the system
        /// window-text colour.
        /// </summary>
        private float fontSize = FontSizing.GetNormalFontSize(SdFontSize.Medium);
        private Color foreColor = SystemColors.WindowText;
        private int textHeight;
        private int padding;

        public TextListItem(string text)
        {
            this.text = text;
        }

        public TextListItem(string text, float fontSize, Color foreColor)
            :this(text)
        {
            this.fontSize = fontSize;
            this.foreColor = foreColor;
        }

        Font CreateFont()
        {
            return FontSizing.CreateReadingFont(fontSize, FontStyle.Regular);
        }

        TextFormattingInformation CreateTextFormat()
        {
            return TextFormattingInformation.CreateFormattingInformation(false, true, StringAlignment.Near, StringAlignment.Near, false);
        }

        /// <summary>
        /// Text is measured against availableWidth, so wrapped lines count toward the height;
        /// 30-pixel text at scale 1 gives a height of 34, and width is returned as 0.
        /// </summary>
        public override Size Measure(Graphics graphics, int availableWidth)
        {
            using (var font = CreateFont())
            using (TextFormattingInformation info = CreateTextFormat())
                textHeight = IndependentText.MeasureText(graphics, text, font, availableWidth, info).Height;
            padding = ScaledRendering.ScaleInt(2);
            return new Size(0, textHeight + padding * 2);
        }

        public override void Draw(DrawingContext context, Rectangle bounds)
        {
            // This inset removes the padding that Measure added, so the box drawn into matches
            // the measured text height.
            bounds.Inflate(0, -padding);

            using (var font = CreateFont())
            using (TextFormattingInformation info = CreateTextFormat())
                IndependentText.DrawText(context.Graphics, text, font, bounds, info, foreColor);
        }
    }
}
