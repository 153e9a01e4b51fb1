namespace Garvelix.PelroZo.IO
{
    /// <summary>
    /// Custom SandGrid row implementation: large, text-orientated row with a gradient underline.
    /// </summary>
    class HeaderGridRow : Garvelix.SandGrid.GridRow
    {
        string header;

        /// <summary>
        /// Creates a new instance of the <see cref="HeaderGridRow"/> class.
        /// </summary>
        /// <param name="header">A header for the row.</param>
        public HeaderGridRow(string header)
        {
            if (header == null)
                throw new System.ArgumentNullException();

            this.header = header;
            // Height is 2.2 times the default font height, so a 13 pixel font gives a row 28
            // pixels tall; the cast truncates.
            base.Height = (int) (System.Windows.Forms.Control.DefaultFont.Height * 2.2);
        }

        /// <summary>
        /// Draws the row background.
        /// </summary>
        /// <param name="context">RenderingContext to use for drawing.</param>
        protected override void DrawRowBackground(Garvelix.SandGrid.Rendering.RenderingContext context)
        {
        }

        /// <summary>
        /// Draws the row foreground.
        /// </summary>
        protected override void DrawRowForeground(Garvelix.SandGrid.Rendering.RenderingContext context, System.Drawing.Rectangle bounds, Garvelix.SandGrid.GridColumn[] columns, Garvelix.SandGrid.Rendering.TextFormattingInformation[] textFormats)
        {
            // The heading font is created per draw at 110% of the grid font in bold and disposed
            // afterwards.
            using (var boldFont = new System.Drawing.Font(this.Grid.SandGrid.Font.FontFamily, this.Grid.SandGrid.Font.Size * 1.1f, System.Drawing.FontStyle.Bold))
            {
                // Text is inset 10 pixels on the left with 4 spare on the right, and uses the top
                // 90% of the row so it sits slightly above centre.
                var textBounds = new System.Drawing.Rectangle(bounds.Left + 10, bounds.Top, bounds.Width - 14, (int) System.Math.Round(bounds.Height * 0.9));
                using (var format = Garvelix.PelroZo.Drawing.TextFormattingInformation.CreateFormattingInformation(false, false, System.Drawing.StringAlignment.Near, System.Drawing.StringAlignment.Center, false))
                    Garvelix.PelroZo.Drawing.IndependentText.DrawText(context.Graphics, this.header, boldFont, textBounds, format, Garvelix.PelroZo.Drawing.PelroZoColorTable.HeadingForegroundColor);

                // The underline is a fixed 300 by 1 pixel strip one pixel below half the bold font
                // height under the row centre, so it tracks the text baseline rather than the row
                // bottom.
                var gradientBounds = new System.Drawing.Rectangle(bounds.Left, bounds.Top + (bounds.Height / 2) + (boldFont.Height / 2) + 1, 300, 1);

                using (var gradient = new System.Drawing.Drawing2D.LinearGradientBrush(gradientBounds, Garvelix.PelroZo.Drawing.PelroZoColorTable.HeadingGradientColor1, Garvelix.PelroZo.Drawing.PelroZoColorTable.HeadingGradientColor2, System.Drawing.Drawing2D.LinearGradientMode.Horizontal))
                    context.Graphics.FillRectangle(gradient, gradientBounds);
            }
        }
    }
}
