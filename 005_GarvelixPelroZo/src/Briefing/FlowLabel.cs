using System;
using System.Linq;
using System.Drawing;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Briefing
{
    /// <summary>
    /// A label with a rounded background which can contain a string
    /// </summary>
    class FlowLabel : FlowInline
    {
        /// <summary>
        /// The background color
        /// </summary>
        public Color BackColor { get; set; } = Color.FromArgb(0xee, 0xee, 0xee);

        /// <summary>
        /// Padding, horizontally and vertically
        /// </summary>
        public SizeF PaddingEm { get; set; } = new SizeF(0.5f, 0.3f);

        /// <summary>
        /// Minimum width
        /// </summary>
        public float MinimumWidthEm { get; set; } = 4f;

        /// <summary>
        /// Create a new FlowLabel
        /// </summary>
        /// <param name="text">The label text</param>
        public FlowLabel(string text)
            : base(text)
        {
        }

        /// <summary>
        /// Measures the flow element.
        /// </summary>
        /// <param name="context">The drawing context.</param>
        /// <param name="baseFont">The base font to use.</param>
        /// <param name="availableWidth">The available width in pixels</param>
        /// <returns>
        /// The desired size of element in pixels
        /// </returns>
        public override Size Measure(DrawingContext context, Font baseFont, int availableWidth)
        {
            using (Font font = CreateFont(baseFont, this.Bold, this.FontSizeMultiplier))
            {
                // Empty text is measured as a sample string so an empty label keeps one line's
                // height instead of collapsing.
                Size result = context.MeasureText(Text.Length == 0 ? "Aa" : Text, font, new Size(availableWidth, Int32.MaxValue));

                result.Width += Em(context, baseFont, PaddingEm.Width) * 2;
                result.Height += Em(context, baseFont, PaddingEm.Height) * 2;

                // A minimum width of 4 em gives short values, such as one digit, the same cell
                // width as their neighbours.
                result.Width = Math.Max(result.Width, Em(context, baseFont, MinimumWidthEm));

                return result;
            }
        }

        public override void Draw(DrawingContext context, Font baseFont, Rectangle bounds)
        {
            using (Font font = CreateFont(baseFont, this.Bold, this.FontSizeMultiplier))
            {
                // Corner radius works out to 0.2 em: one em in pixels, multiplied by 0.2 below.
                int borderRadius = Em(context, baseFont, 1);
                if (BackColor.A != 0)
                {
                    using (var path = ((RectangleF)bounds).CreateRoundedRectangle(borderRadius * 0.2f))
                    {
                        context.DrawPath(path, new SkyDemonSolidBrush(this.BackColor), null);
                    }
                }

                // Text is centred in the whole bounds, padding included, because Measure added
                // padding equally to both sides.
                context.DrawText(Text, font, bounds, TextHAlign.Center, TextVAlign.Middle, true, ForeColor, ColorUtility.Transparent);
            }
        }
    }
}
