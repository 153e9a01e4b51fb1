using System;
using System.Drawing;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.UI
{
    /// <summary>
    /// Describes a ListItem implementation that renders a GraphicsTable.
    /// </summary>
    class TableListItem : SimpleListItem
    {
        private GraphicsTable table;
        private SdFontSize preferredFontSize;

        /// <summary>
        /// Font size chosen by the last Measure call; Draw uses it, so Measure must run before Draw
        /// for the table to fit.
        /// </summary>
        private SdFontSize actualFontSize;

        /// <summary>
        /// Creates a table list item.
        /// </summary>
        /// <param name="table">The graphics table to include.</param>
        /// <param name="fontSize">Preferred font size to use, which may be reduced if necessary.</param>
        public TableListItem(GraphicsTable table, SdFontSize fontSize)
        {
            this.table = table;
            this.preferredFontSize = fontSize;
        }

        /// <summary>
        /// Measures the table and returns the preferred size.
        /// </summary>
        /// <param name="graphics">The <see cref="Graphics"/> instance to use for measuring.</param>
        /// <param name="availableWidth">The available width.</param>
        /// <returns>The preferred size.</returns>
        public override Size Measure(Graphics graphics, int availableWidth)
        {
            // Starts from the preferred size on every measure, so a wider width can grow the font
            // back up.
            actualFontSize = preferredFontSize;
            while (true)
            {
                using (Font font = FontSizing.CreateReadingFont(actualFontSize, FontStyle.Regular))
                {
                    Size size = table.Measure(new DrawingContext(graphics), font, availableWidth);

                    // Stops at the first size whose table width fits, stepping down one size at a
                    // time.
                    if (size.Width <= availableWidth)
                        return size;

                    // ExtraSmall is the floor: the oversized result is returned rather than
                    // shrinking further, so the table may overflow.
                    if (actualFontSize == SdFontSize.ExtraSmall)
                        return size;

                    // Each font is disposed at the end of the iteration before the next, smaller
                    // size is tried.
                    actualFontSize = ReduceFontSize(actualFontSize);
                }
            }
        }

        /// <summary>
        /// Steps one size down. ExtraSmall and any size not listed throw, so the caller must stop
        /// at ExtraSmall before calling this.
        /// </summary>
        private SdFontSize ReduceFontSize(SdFontSize fontSize)
        {
            switch (fontSize)
            {
                case SdFontSize.ExtraHuge:
                    return SdFontSize.Huge;

                case SdFontSize.Huge:
                    return SdFontSize.ExtraLarge;

                case SdFontSize.ExtraLarge:
                    return SdFontSize.Large;

                case SdFontSize.Large:
                    return SdFontSize.Medium;

                case SdFontSize.Medium:
                    return SdFontSize.Small;

                case SdFontSize.Small:
                    return SdFontSize.ExtraSmall;

                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Draws the table.
        /// </summary>
        /// <param name="context">The DrawingContext to use.</param>
        /// <param name="bounds">The bounds to fit the drawing into.</param>
        public override void Draw(DrawingContext context, Rectangle bounds)
        {
            using (Font font = FontSizing.CreateReadingFont(actualFontSize, FontStyle.Regular))
            {
                table.Draw(context, font, bounds);
            }
        }
    }
}
