using System.Drawing;

namespace Garvelix.PelroZo.Drawing
{
	/// <summary>
	/// Flow element that can layout its child atom instances across a number of pages.
	/// </summary>
	abstract class FlowParentElement : FlowElementBase
	{
		/// <summary>
		/// Returns one size per flowed content item, flattening nested parents, so a caller can sum
		/// heights before laying the items out.
		/// </summary>
		public abstract Size[] Measure(DrawingContext context, Font baseFont, int availableWidth);

		/// <summary>
		/// Height will be the remaining height on the page, X-Y will be the origin, initially this will be
		/// the top bounds of the page
		/// </summary>
		public abstract DrawResult DrawPage(DrawingContext context, Font baseFont, ref Rectangle bounds, Rectangle originalBounds,  bool skipDrawing);
	}
}
