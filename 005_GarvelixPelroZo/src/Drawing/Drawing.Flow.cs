/*
 * Building blocks for a printable flow layout: each element reports the size it needs for a given
 * width and is then drawn into a rectangle it is given. Content elements measure and draw
 * themselves whole, while FlowPaginatedTable measures per row and draws page by page. That table
 * shrinks its padding and then its font until it fits the width, and removes its rows as they are
 * drawn. Em turns font-relative gaps into pixels for derived elements, and CompactStack
 * re-measures its children while drawing with the context and font passed to Draw.
 */
using Garvelix.Mapping;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

namespace Garvelix.PelroZo.Drawing
{
    /// <summary>
    /// An element within a Flow or FlowParentElement that measures and draws itself directly.
    /// </summary>
    internal abstract class FlowElementBase
    {
        /// <summary>
        /// Caller-owned value carried with the element; nothing here reads it.
        /// </summary>
        public Object Tag;

        /// <summary>
        /// Converts an em length into pixels from the measured height of a sample string, scaled by
        /// 0.8 and rounded: a height of 20 with em 0.5 gives round(8.0) = 8.
        /// </summary>
        protected int Em(DrawingContext context, Font baseFont, float em)
        {
            return (int)Math.Round((double)context.MeasureText("AaBbCc", baseFont).Height * 0.8 * (double)em);
        }
    }

    /// <summary>
    /// An element within a flow thst measures but doesn't draw itself, instead deferring drawing to its child elements.
    /// </summary>
    internal abstract class FlowParentElement : FlowElementBase
    {
        /// <summary>
        /// Returns one size per separately placed part, in FlowPaginatedTable one per row; an empty
        /// array means there is nothing to place.
        /// </summary>
        public abstract Size[] Measure(DrawingContext context, Font baseFont, int availableWidth);
        /// <summary>
        /// Draws what fits in bounds and moves bounds past it, reporting completion, more pages or
        /// abort; in FlowPaginatedTable skipDrawing makes the same layout and row removal happen
        /// without painting.
        /// </summary>
        public abstract DrawResult DrawPage(DrawingContext context, Font baseFont, ref Rectangle bounds, Rectangle originalBounds, bool skipDrawing);
    }

    /// <summary>
    /// A flow element for use between items in a flow.  Used to insert vertical space, and defaults to being transparent.
    /// </summary>
    internal class FlowSpacer : FlowContentElement
    {
        private int height;
        private Color backColor;

        public FlowSpacer(int height)
        {
            this.height = height;
        }

        public override Size Measure(DrawingContext context, Font baseFont, int availableWidth)
        {
            // Takes no width, so it only adds its height to a vertical flow.
            return new Size(0, height);
        }

        public override void Draw(DrawingContext context, Font baseFont, Rectangle bounds)
        {
            // IsEmpty is true only for the default Color value, so the spacer stays unpainted
            // until BackColor is set; a transparent colour still issues a draw.
            if (!backColor.IsEmpty) {
                context.DrawRectangle(bounds, new SkyDemonSolidBrush(backColor), null);
            }
        }

        public Color BackColor {
            get { return backColor; }
            set { backColor = value; }
        }
    }

    /// <summary>
    /// A horizontal rule element for use within a flow.
    /// </summary>
    internal class FlowRule : FlowContentElement
    {
        private static Color ruleColor = ColorUtility.FromArgb(160, 160, 160);
        /// <summary>
        /// At least one pixel, so the rule stays visible when 0.25 mm scales to under a pixel.
        /// </summary>
        private static int ruleHeight = Math.Max((int)ScaledRendering.MM(0.25f), 1);
        private int marginBottom = (int)ScaledRendering.MM(1);
        private int marginTop = (int)ScaledRendering.MM(1);

        public FlowRule()
        {
        }

        public override Size Measure(DrawingContext context, Font baseFont, int availableWidth)
        {
            // Claims the full width and reserves both margins around the line.
            return new Size(availableWidth, marginTop + ruleHeight + marginBottom);
        }

        public override void Draw(DrawingContext context, Font baseFont, Rectangle bounds)
        {
            // Moves down by the top margin and narrows to ruleHeight; the bottom margin is left as
            // blank space.
            bounds = new Rectangle(bounds.X, bounds.Y + marginTop, bounds.Width, ruleHeight);
            context.DrawRectangle(bounds, new SkyDemonSolidBrush(ruleColor), null);
        }
    }

    /// <summary>
    /// A heading within a flow.  A specialized form of FlowParagraph.
    /// </summary>
    internal class FlowHeading : FlowParagraph
    {
        public FlowHeading(string text) : base(text)
        {
            // Text is one and a half times the base size, with more space below than above.
            this.FontSizeMultiplier = 1.5f;
            this.PaddingTop = (int)ScaledRendering.MM(1);
            this.PaddingBottom = (int)ScaledRendering.MM(3);
        }
    }

    /// <summary>
    /// A very powerful flow element that automatically expands to fill the available table space.  Displays a block of TableRow's with TableColumn's, and supports being paginated.
    /// </summary>
    internal class FlowPaginatedTable : FlowParentElement
    {
        /// <summary>
        /// Rows still to be drawn: DrawPage removes each page's rows from the front and clears the
        /// list once the rest fits. The list is the caller's own, held by reference, so the caller
        /// sees these removals.
        /// </summary>
        private List<TableRow> rows;
        private TableColumn[] columns;

        /// <summary>
        /// Running count of rows drawn on earlier pages; the final page's rows are not added.
        /// </summary>
        private int phase;
        private int idealHPadding = (int)ScaledRendering.MM(1f);
        private int minHPadding = (int)ScaledRendering.MM(0.25f);
        private int vPadding = (int)ScaledRendering.MM(1f);
        private Color rowDividerColor = ColorUtility.Transparent;

        /// <summary>
        /// With autoAlternateRows, each odd-indexed row (the second, fourth and so on) gets the
        /// alternate row colour, replacing any BackColor it had on the caller's TableRow objects.
        /// </summary>
        public FlowPaginatedTable(List<TableRow> rows, TableColumn[] columns, bool autoAlternateRows)
        {
            int rowCount = rows.Count;
            this.rows = rows;
            this.columns = columns;

            if (autoAlternateRows) {
                for (int i = 0; i < rows.Count; ++i) {
                    if ((i % 2) == 1)
                        rows[i].BackColor = Printing.AlternateRowColor;
                }
            }
        }

        public FlowPaginatedTable(List<TableRow> rows, TableColumn[] columns) : this(rows, columns, true)
        {
        }

        /// <summary>
        /// columns is passed as null and reaches GraphicsTable as given.
        /// </summary>
        public FlowPaginatedTable(List<TableRow> rows) : this(rows, null)
        {
        }

        public int IdealHPadding {
            get { return idealHPadding; }
            set { idealHPadding = value; }
        }

        public int MinHPadding {
            get { return minHPadding; }
            set { minHPadding = value; }
        }

        public Color RowDividerColor {
            get { return rowDividerColor; }
            set { rowDividerColor = value; }
        }
        
        /// <summary>
        /// Returns each row's height, with zero width, at the font and padding that fit
        /// availableWidth; if no readable font fits, a single 10 mm square is reported instead.
        /// </summary>
        public override Size[] Measure(DrawingContext context, Font baseFont, int availableWidth)
        {
            if (rows.Count == 0)
                return new Size[] { };

            int hPadding;
            // The fitted font is disposed when measuring ends; hPadding is the padding chosen with
            // it.
            using (Font font = CreateFontToFitSize(context, baseFont, availableWidth, out hPadding)) {
                if (font == null) {
                    return new Size[] { new Size((int)ScaledRendering.MM(10), (int)ScaledRendering.MM(10)) };
                }

                GraphicsTable tableCopy = new GraphicsTable(rows.ToArray(), columns, hPadding, vPadding);
                int[] heights;
                int[] baselines;
                tableCopy.Measure(context, font, availableWidth, out heights, out baselines);
                Size[] rowSizes = new Size[heights.Length];
                for (int i = 0; i < heights.Length; ++i) {
                    rowSizes[i] = new Size(0, heights[i]);
                }
                return rowSizes;
            }
        }

        /// <summary>
        /// Draws the rows from the front that fit the height left in bounds and moves bounds down
        /// by what was drawn. Returns Complete when all remaining rows fit, MorePages after drawing
        /// a prefix, and Aborted when no font fits the width or one row would not fit even on a
        /// full page.
        /// </summary>
        public override DrawResult DrawPage(DrawingContext context, Font baseFont, ref Rectangle bounds, Rectangle originalBounds, bool skipDrawing)
        {
            if (rows.Count == 0)
                return DrawResult.Complete;

            int hPadding;
            using (Font font = CreateFontToFitSize(context, baseFont, bounds.Width, out hPadding)) {
                if (font == null)
                    return DrawResult.Aborted;

                GraphicsTable drawingTable = new GraphicsTable(rows.ToArray(), columns, hPadding, vPadding);
                drawingTable.RowDividerColor = RowDividerColor;
                int[] ignored;
                int[] ignored2 = null;

                // Measured height covers all remaining rows; the out arrays are not used.
                Size currentSize = drawingTable.Measure(context, font, bounds.Width, out ignored, out ignored, ref ignored2);
                if (currentSize.Height <= bounds.Height) {
                    // It all fits!  Draw the whole table, bish bash bosh, and return complete.
                    if (!skipDrawing) {
                        drawingTable.Draw(context, font, new Rectangle(bounds.X, bounds.Y, bounds.Width, currentSize.Height));
                    }
                    bounds.Y += currentSize.Height;
                    bounds.Height -= currentSize.Height;
                    // Emptying rows makes any later call return Complete at once.
                    rows.Clear();
                    return DrawResult.Complete;
                } else {
                    // Oh crap, we need to paginate.  Reduce the table one row at a time until we have a table that can fit on a single page,
                    // render it, and return more pages.
                    for (int i = 1; i <= rows.Count; ++i) {
                        drawingTable = BuildTableWithFirstRows(i, hPadding);
                        currentSize = drawingTable.Measure(context, font, bounds.Width, out ignored, out ignored, ref ignored2);
                        if (currentSize.Height > bounds.Height) {
                            // When even the first row overflows, this aborts only if it would not
                            // fit the full original bounds either; otherwise zero rows are drawn
                            // and MorePages lets the next page retry at full height.
                            if (i == 1 && currentSize.Height > originalBounds.Height)
                                return DrawResult.Aborted;
                            drawingTable = BuildTableWithFirstRows(i - 1, hPadding);
                            currentSize = drawingTable.Measure(context, font, bounds.Width, out ignored, out ignored, ref ignored2);
                            if (!skipDrawing) {
                                drawingTable.Draw(context, font, new Rectangle(bounds.X, bounds.Y, bounds.Width, currentSize.Height));
                            }
                            this.phase += i - 1;
                            bounds.Y += currentSize.Height;
                            bounds.Height -= currentSize.Height;
                            this.rows.RemoveRange(0, i - 1);
                            return DrawResult.MorePages;
                        }
                    }
                    return DrawResult.Aborted;
                }
            }
        }

        private GraphicsTable BuildTableWithFirstRows(int rowCount, int hPadding)
        {
            TableRow[] copy = new TableRow[rowCount];
            rows.CopyTo(0, copy, 0, rowCount);
            return new GraphicsTable(copy, columns, hPadding, vPadding) { RowDividerColor = RowDividerColor };
        }

        /// <summary>
        /// Starting at the base font size and idealHPadding, measures the whole table and returns a
        /// new font once its width fits. Each miss first cuts padding by 10%, floored and held at
        /// minHPadding, e.g. 12, 10, 9, 8; once padding is at the minimum, the font size shrinks by
        /// 10% per step. The caller owns and disposes the returned font.
        /// </summary>
        private Font CreateFontToFitSize(DrawingContext context, Font baseFont, int availableWidth, out int hPadding)
        {
            float size = FontSizing.GetSize(baseFont);
            hPadding = idealHPadding;
            GraphicsTable drawingCopy;
            Size currentSize;
            Font font;
            while (true) {
                drawingCopy = new GraphicsTable(rows.ToArray(), columns, hPadding, vPadding);
                using (Font tmpFont = FontSizing.CreateReadingFont(size)) {
                    currentSize = drawingCopy.Measure(context, tmpFont, availableWidth);
                    if (currentSize.Width <= availableWidth) {
                        // The measuring font is disposed at the end of its using block, so a
                        // second font of the same size is created to return.
                        font = FontSizing.CreateReadingFont(size);
                        break;
                    }
                }
                if (hPadding > minHPadding) {
                    hPadding = Math.Max((int)Math.Floor((double)hPadding * 0.9), minHPadding);
                } else {
                    size = size * 0.9f;
                }
                // Checked after every shrink step, padding steps included, so a base size of 4 or
                // less gives null as soon as the first measure misses.
                if (size <= 4) {
                    font = null;
                    break;
                }
            }
            return font;
        }
    }

    /// <summary>
    /// A table within a flow.
    /// </summary>
    internal class FlowTable : FlowContentElement
    {
        private GraphicsTable table;

        public FlowTable(GraphicsTable table, bool autoStripe) :
                this(table, (autoStripe) ? Printing.AlternateRowColor : ColorUtility.Transparent)
        {
        }

        public FlowTable(GraphicsTable table, Color stripeColor)
        {
            this.table = table;

            // Any colour with nonzero alpha stripes the table through AutoStripe, changing the
            // passed GraphicsTable; autoStripe false passes a transparent colour and so skips
            // striping.
            if (stripeColor.A != 0) {
                table.AutoStripe(stripeColor);
            }
        }

        public override Size Measure(DrawingContext context, Font baseFont, int availableWidth)
        {
            // Measures with the base font unchanged, unlike FlowPaginatedTable, which refits its
            // font to the width.
            return table.Measure(context, baseFont, availableWidth);
        }

        public override void Draw(DrawingContext context, Font baseFont, Rectangle bounds)
        {
            table.Draw(context, baseFont, bounds);
        }
    }

    /// <summary>
    /// An image within a flow.
    /// </summary>
    internal class FlowImage : FlowContentElement
    {
        private CustomDrawImage customDraw;
        private Image image;
        private Size imageSize;

        public FlowImage(Image image, Size imageSize)
        {
            this.image = image;
            this.imageSize = imageSize;
        }

        public FlowImage(CustomDrawImage customDraw, Size imageSize)
        {
            this.customDraw = customDraw;
            this.imageSize = imageSize;
        }

        public override Size Measure(DrawingContext context, Font baseFont, int availableWidth)
        {
            // Reports the fixed imageSize whatever width is available, and an empty size when
            // there is nothing to draw.
            if (this.image != null || this.customDraw != null) {
                return imageSize;
            } else {
                return Size.Empty;
            }
        }

        public override void Draw(DrawingContext context, Font baseFont, Rectangle bounds)
        {
            // Each constructor sets only one source, so at most one of these branches draws.
            if (this.image != null) {
                context.DrawImage(this.image, bounds);
            } else if (this.customDraw != null) {
                customDraw(this, context, bounds, baseFont);
            }
        }
    }

    /// <summary>
    /// A special container that lets you "stack" items horizontally or vertically with a small amount of spacing between them.  It also centers its contents both horizontally and vertically.
    /// </summary>
    internal class CompactStack : FlowContentElement
    {
        private FlowContentElement[] children;

        public CompactStack(FlowContentElement[] children)
        {
            this.children = children;
        }

        /// <summary>
        /// Gap between children in em units, converted with Em: 0.5 em at a sample height of 20
        /// gives 8 pixels.
        /// </summary>
        public float GapEm { get; set; } = 0.5f;

        /// <summary>
        /// Sums children along the stack direction with a gap after each, drops the last gap, and
        /// keeps the largest size across it. Horizontally, widths 30 and 40 with an 8-pixel gap
        /// give (30+8)+(40+8)-8 = 78 wide; the vertical branch fills the same variables with width
        /// and height swapped, and the return swaps them back.
        /// </summary>
        public override Size Measure(DrawingContext context, Font baseFont, int availableWidth)
        {
            int pad = Em(context, baseFont, GapEm);
            int outWidth = 0;
            int outHeight = 0;
            foreach (var child in children) {
                var childSize = child.Measure(context, baseFont, availableWidth);
                if (Direction == CompactStackDirection.Horizontal) {
                    // Each later child is measured against the width left after the earlier
                    // children and their gaps.
                    availableWidth -= (childSize.Width + pad);
                    outWidth += (childSize.Width + pad);
                    outHeight = Math.Max(outHeight, childSize.Height);
                } else if (Direction == CompactStackDirection.Vertical) {
                    outWidth += (childSize.Height + pad);
                    outHeight = Math.Max(outHeight, childSize.Width);
                }
            }
            outWidth -= pad;
            if (this.Direction == CompactStackDirection.Horizontal) {
                return new Size(outWidth, outHeight); 
            } else {
                return new Size(outHeight, outWidth); 
            }
            
        }

        public override void Draw(DrawingContext context, Font baseFont, Rectangle bounds)
        {
            int pad = Em(context, baseFont, GapEm);
            if (Direction == CompactStackDirection.Horizontal) {
                int currX = bounds.X;
                foreach (var child in children) {
                    // Children are measured again with the width remaining from currX, then
                    // centred vertically in bounds at their own height.
                    var childSize = child.Measure(context, baseFont, (bounds.Right - currX));
                    Rectangle childBounds = new Rectangle(currX, bounds.Y + (bounds.Height / 2) - (childSize.Height / 2), childSize.Width, childSize.Height);
                    child.Draw(context, baseFont, childBounds);
                    currX += (childSize.Width + pad);
                }
            } else if (Direction == CompactStackDirection.Vertical) {
                int currY = bounds.Y;
                foreach (var child in children) {
                    var childSize = child.Measure(context, baseFont, bounds.Width);
                    // Centred horizontally in bounds; integer halving can place a child one pixel
                    // left of exact centre when the difference is odd.
                    Rectangle childBounds = new Rectangle(bounds.X + (bounds.Width / 2) - (childSize.Width / 2), currY, childSize.Width, childSize.Height);
                    child.Draw(context, baseFont, childBounds);
                    currY += (childSize.Height + pad);
                }
            }
        }

        public CompactStackDirection Direction { get; set; }
        public FlowContentElement[] Children { get { return children; } }
    }
}
