using System;
using System.Drawing;

namespace Garvelix.PelroZo.Drawing
{
	/// <summary>
	/// Implements a column layout table
	/// </summary>
	class ColumnFlow : FlowParentElement
	{
		private StackFlow child;
		private int columnSize;
		private int columnSpacing;
		private int marginBottom;	// In pixels

		public ColumnFlow(StackFlow child, int columnSize, int columnSpacing)
		{
			this.child = child;
			this.columnSize = columnSize;
			this.columnSpacing = columnSpacing;
		}

		public int MarginBottom
		{
			get { return marginBottom; }
			set { marginBottom = value; }
		}

		/// <summary>
		/// Tests whether all items fit into the given number of columns of the given height,
		/// filling each column in turn from the top, and gives the height of the tallest column
		/// </summary>
		private bool TestColumnLayout(Size[] childSizes, int columns, int columnHeight, out int tallestColumnHeight)
		{
			tallestColumnHeight = 0;

			int index = 0;

			for (int column = 0; column < columns; column++)
			{
				int thisColumnHeight = 0;

				while (index < childSizes.Length)
				{
					if (thisColumnHeight + childSizes[index].Height > columnHeight)
						break;

					thisColumnHeight += childSizes[index++].Height;
				}

				tallestColumnHeight = Math.Max(tallestColumnHeight, thisColumnHeight);
			}

			return index == childSizes.Length;
		}

		public override DrawResult DrawPage(DrawingContext context, Font baseFont, ref Rectangle bounds, Rectangle originalBounds, bool skipDrawing)
		{
			// At least one column; e.g. width 1000, column 300, spacing 20 gives 3 columns of
			// (1000 - 40) / 3 = 320.
			int columns = Math.Max((int)Math.Floor(bounds.Width / (float)(columnSize + columnSpacing)), 1);
			int columnWidth = (bounds.Width - (columns - 1) * columnSpacing) / columns;

			Size[] childSizes = child.Measure(context, baseFont, columnWidth);

			int totalChildHeight = 0;

			foreach (Size childSize in childSizes)
			{
				totalChildHeight += childSize.Height;
			}

			// Starts from an even split of the total height, the shortest height that could
			// possibly hold everything.
			int columnHeight = totalChildHeight / columns;

			int tallestColumnHeight;
			TestColumnLayout(childSizes, columns, columnHeight, out tallestColumnHeight);

			// Increase until all items fit on the page and measure that total height as the optimum
			// so that the layout distributes the content across maximally short columns
			for (int testColumnHeight = columnHeight + (int)ScaledRendering.MM(1); testColumnHeight <= bounds.Height; testColumnHeight += (int)ScaledRendering.MM(1))
			{
				int testTallestColumnHeight;
				bool fitsOnPage = TestColumnLayout(childSizes, columns, columnHeight, out testTallestColumnHeight);

				if (testTallestColumnHeight < tallestColumnHeight || !fitsOnPage)
				{
					columnHeight = testColumnHeight;
					tallestColumnHeight = testTallestColumnHeight;
				}
				else if (testTallestColumnHeight > tallestColumnHeight)
				{
					// The page would start to break so stop trying
					break;
				}
			}

			// Columns never exceed the remaining page height; what does not fit flows into the
			// next column or page.
			columnHeight = Math.Min(columnHeight, bounds.Height);

			int maxClientY = 0;

			for (int column = 0; column < columns; column++)
			{
				int x = bounds.X + (column * (columnWidth + columnSpacing));
				Rectangle columnBounds = new Rectangle(x, bounds.Y, columnWidth, columnHeight);
				// The same stack is drawn into each column in turn; each call removes what it
				// drew, so the next column continues with the rest.
				DrawResult drawResult = child.DrawPage(context, baseFont, ref columnBounds, originalBounds, skipDrawing);

				// The space used is that of the tallest column drawn so far, so the bounds move
				// down past every column.
				int clientY = columnBounds.Y - bounds.Y;
				maxClientY = Math.Max(maxClientY, clientY);

				if (drawResult == DrawResult.Complete || drawResult == DrawResult.Aborted)
				{
					bounds.Y += maxClientY + MarginBottom;
					bounds.Height -= maxClientY + MarginBottom;
					return drawResult;
				}
			}

			// Every column was filled and content remains, so the rest of the page is used up and
			// the flow continues on the next page.
			bounds.Height = 0;

			return DrawResult.MorePages;
		}

		// Not used
		public override Size[] Measure(DrawingContext context, Font baseFont, int availableWidth)
		{
			throw new NotSupportedException();
		}
	}
}
