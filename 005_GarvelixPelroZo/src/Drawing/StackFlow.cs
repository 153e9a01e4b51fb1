/*
 * Holds an ordered list of child elements and draws them down the page one after another, removing
 * each once drawn, so repeated DrawPage calls continue where the last page or column stopped.
 * ColumnFlow measures it to balance its columns and then calls DrawPage once per column.
 */
using System.Collections.Generic;
using System.Drawing;

namespace Garvelix.PelroZo.Drawing
{
	class StackFlow : FlowParentElement
	{
		private List<FlowElementBase> children;

		public StackFlow()
			: base()
		{
			this.children = new List<FlowElementBase>();
		}

		public StackFlow(FlowElementBase child)
			: this()
		{
			Children.Add(child);
		}

		public List<FlowElementBase> Children
		{
			get { return children; }
		}

		public override Size[] Measure(DrawingContext context, Font baseFont, int availableWidth)
		{
			List<Size> sizes = new List<Size>();

			for (int index = 0; index < Children.Count; index++)
			{
				FlowParentElement parent = Children[index] as FlowParentElement;
				FlowContentElement element = Children[index] as FlowContentElement;

				// Nested parents contribute all their sizes, so the array is flat and in drawing
				// order.
				if (parent != null)
					sizes.AddRange(parent.Measure(context, baseFont, availableWidth));
				else
					sizes.Add(element.Measure(context, baseFont, availableWidth));
			}

			return sizes.ToArray();
		}

		public override DrawResult DrawPage(DrawingContext context, Font baseFont, ref Rectangle bounds, Rectangle originalBounds, bool skipDrawing)
		{
			while (Children.Count != 0)
			{
				FlowElementBase child = Children[0];
				FlowParentElement parent = child as FlowParentElement;
				FlowContentElement element = child as FlowContentElement;

				if (parent != null)
				{
					DrawResult drawResult = parent.DrawPage(context, baseFont, ref bounds, originalBounds, skipDrawing);

					if (drawResult == DrawResult.Complete)
						Children.RemoveAt(0);
					else if (drawResult == DrawResult.MorePages || drawResult == DrawResult.Aborted)
						return drawResult;
				}
				else if (element != null)
				{
					Size size = element.Measure(context, baseFont, bounds.Width);

					// A content element that does not fit the remaining height stays in the list:
					// MorePages when it would fit the full originalBounds height, Aborted when it
					// is taller than that.
					if (size.Height > bounds.Height)
					{
						if (size.Height > originalBounds.Height)
							return DrawResult.Aborted; // won't fit any page
						else
							return DrawResult.MorePages; // could fit another page
					}

					// With skipDrawing the element is still removed and the bounds still advance,
					// so pages can be laid out without painting.
					if (!skipDrawing)
						element.Draw(context, baseFont, new Rectangle(bounds.X, bounds.Y, bounds.Width, size.Height));

					Children.RemoveAt(0);

					bounds.Y += size.Height;
					bounds.Height -= size.Height;
				}
			}

			return DrawResult.Complete;
		}
	}
}
