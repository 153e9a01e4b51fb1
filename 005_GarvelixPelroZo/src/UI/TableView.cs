using System.Drawing;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.UI
{
	/// <summary>Basic view that shows a <see cref="GraphicsTable"/>.</summary>
	internal class TableView : BasicView
	{
		#region Private fields

		private GraphicsTable table;
		/// <summary>
		/// Both paddings are 0 mm, so the inset in Draw and the additions in Measure have no
		/// effect. They are held in scaled units so a non-zero value follows screen density.
		/// </summary>
		private int vPadding = (int)ScaledRendering.MM(0);
		private int hPadding = (int)ScaledRendering.MM(0);

		#endregion

		#region Constructor

		/// <summary>Initializes a new instance of the <see cref="TableView"/> class with the specified
		/// table.</summary>
		/// <param name="table">Table to display.</param>
		public TableView(GraphicsTable table)
		{
			this.table = table;
			SetBackgroundColor(ColorUtility.White);
		}

		#endregion

		#region Implementation

		/// <summary>Creates a new <see cref="Font"/> object for drawing text in the table.</summary>
		/// <returns>A new <see cref="Font"/>.</returns>
		private Font CreateFont()
		{
			return FontSizing.CreateReadingFont(SdFontSize.Medium);
		}

		/// <summary>Draws the view.</summary>
		/// <param name="context">Context in which the drawing is being performed.</param>
		protected override void Draw(DrawingContext context)
		{
			Rectangle insetBounds = this.Bounds;
			// A negative inflate shrinks each side by the padding, removing 2 × padding per axis,
			// which matches what Measure adds back.
			insetBounds.Inflate(-hPadding, -vPadding);

			// The font is created for each draw and disposed as soon as the table has drawn.
			using (Font font = CreateFont())
			{
				this.table.Draw(context, font, insetBounds);
			}
		}

		/// <summary>Measures the size of the view if it is given the specified amount of space.</summary>
		/// <param name="availableWidth">Width available to the view.</param>
		/// <param name="availableHeight">Height available to the view.</param>
		/// <returns>Measured size of the view.</returns>
		public override SizeF Measure(int availableWidth, int availableHeight)
		{
			// A null table measures as empty. Draw has no such check.
			if (this.table == null)
				return SizeF.Empty;

			// Allow for padding
			availableWidth -= this.hPadding * 2;

			Size measured = new();

			using (Font font = CreateFont())
			{
				// Only the width constrains the table; availableHeight is not used.
				measured = this.table.Measure(new DrawingContext((Android.Graphics.Canvas)null), font, availableWidth);
			}

			measured.Width += this.hPadding * 2;
			measured.Height += this.vPadding * 2;

			return measured;
		}

		#endregion
	}
}
