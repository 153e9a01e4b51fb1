using System.Drawing;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Briefing
{
    /// <summary>
    /// A flow border that can contain another flow 
    /// </summary>
    class FlowBorder : FlowContentElement
    {
        /// <summary>
        /// Border Radius
        /// </summary>
        public float BorderRadiusEm { get; set; } = 0.2f;

        /// <summary>
        /// Create a new FlowBorder
        /// </summary>
        /// <param name="content">The contained content.</param>
        public FlowBorder(FlowContentElement content)
        {
            Content = content;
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
            if (this.PaddingEm.Width != 0)
            {
                // Horizontal padding is removed on both sides before measuring, so the content
                // wraps inside the padded area.
                availableWidth -= (Em(context, baseFont, PaddingEm.Width) * 2);
            }

            Size result = Content.Measure(context, baseFont, availableWidth);

            if (PaddingEm.Width != 0 || PaddingEm.Height != 0)
            {
                result.Width += Em(context, baseFont, PaddingEm.Width) * 2;
                result.Height += Em(context, baseFont, PaddingEm.Height) * 2;
            }

            if (this.BottomMarginEm != 0)
            {
                // The bottom margin is counted in the measured height but not drawn on; Draw takes
                // it off again before painting.
                result.Height += Em(context, baseFont, BottomMarginEm);
            }

            return result;
        }

        public override void Draw(DrawingContext context, Font baseFont, Rectangle bounds)
        {
            if (this.BottomMarginEm != 0)
            {
                // Removing the margin first keeps the background from covering the gap below the
                // element.
                bounds.Height -= Em(context, baseFont, BottomMarginEm);
            }

            // A fully transparent colour, the default, skips painting the background altogether.
            if (this.BackgroundColor.A != 0)
            {
                using (var path = ((RectangleF)bounds).CreateRoundedRectangle(Em(context, baseFont, this.BorderRadiusEm)))
                {
                    context.DrawPath(path, new SkyDemonSolidBrush(this.BackgroundColor), null);
                }
            }

            if (this.PaddingEm.Width != 0 || this.PaddingEm.Height != 0)
            {
                // Negative inflate trims the padding from every side, mirroring the doubled
                // padding added in Measure.
                bounds.Inflate(-Em(context, baseFont, PaddingEm.Width), -Em(context, baseFont, PaddingEm.Height));
            }

            this.Content.Draw(context, baseFont, bounds);
        }

        /// <summary>
        /// Contained content
        /// </summary>
        public FlowContentElement Content { get; private set; }

        /// <summary>
        /// Background color
        /// </summary>
        public Color BackgroundColor { get; set; }

        /// <summary>
        /// Padding, horizontally and vertically
        /// </summary>
        public SizeF PaddingEm { get; set; }

        public float BottomMarginEm { get; set; }
    }
}
