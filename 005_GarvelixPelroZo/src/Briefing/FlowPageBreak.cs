/*
 * Asks for a new page unless the page's bounds are still unchanged, and measures as taking no
 * space.
 */
using System.Drawing;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Briefing
{
    class FlowPageBreak : FlowParentElement
    {
        public override DrawResult DrawPage(DrawingContext context, Font baseFont, ref Rectangle bounds, Rectangle originalBounds, bool skipDrawing)
        {
            return bounds == originalBounds ? DrawResult.Complete : DrawResult.MorePages;
        }

        public override Size[] Measure(DrawingContext context, Font baseFont, int availableWidth)
        {
            // An empty array adds no height to the layout.
            return new Size[0];
        }
    }
}
