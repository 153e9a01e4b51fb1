using System;
using System.Drawing;

namespace Garvelix.PelroZo.Drawing
{
	/// <summary>
	/// Which lines a table draws between its cells.
	/// </summary>
	internal enum TableDividerType
	{
		None = 0,
		Rows = 1,
		Columns = 2,
		RowsAndColumns = 3,
	}

	/// <summary>
	/// Draws a cell's content in place of, or over, the cell's text.
	/// </summary>
	internal delegate void TableCellCustomDrawDelegate(TableCell sender, DrawingContext context, Rectangle bounds, Font font, int horizontalPadding, int verticalPadding);

	/// <summary>
	/// Draws a cell's content, given everything about the cell in one object.
	/// </summary>
	internal delegate void TableCellCustomDrawDelegate2(TableCellCustomDrawContext context);

	/// <summary>
	/// Gives the size a cell's content needs; CellBounds holds the width it is given.
	/// </summary>
	internal delegate Size TableCellCustomMeasureDelegate(TableCellCustomDrawContext context);

	/// <summary>
	/// Draws an image of a view or a flowed document in the rectangle.
	/// </summary>
	internal delegate void CustomDrawImage(object sender, DrawingContext context, Rectangle bounds, Font baseFont);

	/// <summary>
	/// A cell being measured or drawn: the cell, its row, their rectangles, the surface and the
	/// font of the table.
	/// </summary>
	internal class TableCellCustomDrawContext
	{
		public TableCell Cell { get; set; }
		public TableRow Row { get; set; }
		public Rectangle CellBounds { get; set; }
		public Rectangle RowBounds { get; set; }
		public DrawingContext DrawingContext { get; set; }
		public Font Font { get; set; }
	}

	/// <summary>
	/// A table of text cells laid out in columns: each column as wide as its widest cell (or its
	/// fixed width), narrowed to fit the width available, with the text wrapping in its cell; each
	/// row as tall as its tallest cell. Cells may span columns, be bold or larger, be drawn by a
	/// callback, and carry their own colours and borders.
	/// </summary>
	internal class GraphicsTable
	{
		private readonly TableRow[] rows;
		private readonly TableColumn[] columns;
		private readonly int horizontalPadding;
		private readonly int verticalPadding;

		/// <summary>
		/// A table of the rows in the columns given; null columns give as many plain columns as its
		/// widest row spans.
		/// </summary>
		public GraphicsTable(TableRow[] rows, TableColumn[] columns, int horizontalPadding, int verticalPadding)
		{
			this.rows = rows;
			this.columns = columns ?? CreateColumns(rows);
			this.horizontalPadding = horizontalPadding;
			this.verticalPadding = verticalPadding;
			BorderColor = Color.Transparent;
			RowDividerColor = Color.Transparent;
			ColumnDividerColor = Color.Transparent;
		}

		/// <summary>
		/// A table of the rows, with as many plain columns as its widest row spans, undivided.
		/// </summary>
		public GraphicsTable(TableRow[] rows, int horizontalPadding, int verticalPadding)
			: this(rows, CreateColumns(rows), horizontalPadding, verticalPadding)
		{
		}

		/// <summary>
		/// A table of the rows of cells, with as many plain columns as its widest row spans,
		/// divided as the type says in the colour given.
		/// </summary>
		public GraphicsTable(TableCell[][] cells, int horizontalPadding, int verticalPadding, TableDividerType dividerType, Color dividerColor)
			: this(Array.ConvertAll(cells, rowCells => new TableRow(rowCells)), horizontalPadding, verticalPadding, dividerType, dividerColor)
		{
		}

		GraphicsTable(TableRow[] rows, int horizontalPadding, int verticalPadding, TableDividerType dividerType, Color dividerColor)
			: this(rows, CreateColumns(rows), horizontalPadding, verticalPadding)
		{
			if ((dividerType & TableDividerType.Rows) != 0)
				RowDividerColor = dividerColor;
			if ((dividerType & TableDividerType.Columns) != 0)
				ColumnDividerColor = dividerColor;
		}

		static TableColumn[] CreateColumns(TableRow[] rows)
		{
			int count = 0;
			foreach (TableRow row in rows)
			{
				int span = 0;
				foreach (TableCell cell in row.Cells)
					span += Math.Max(cell.ColumnSpan, 1);
				count = Math.Max(count, span);
			}
			TableColumn[] columns = new TableColumn[count];
			for (int i = 0; i < count; i++)
				columns[i] = new TableColumn();
			return columns;
		}

		public TableRow[] Rows
		{
			get { return rows; }
		}

		/// <summary>
		/// Colour of the line around the table; transparent draws none.
		/// </summary>
		public Color BorderColor { get; set; }

		/// <summary>
		/// Colour of the lines between rows; transparent draws none.
		/// </summary>
		public Color RowDividerColor { get; set; }

		/// <summary>
		/// Colour of the lines between columns; transparent draws none.
		/// </summary>
		public Color ColumnDividerColor { get; set; }

		/// <summary>
		/// Gives every other row, from the second, the stripe colour as its background.
		/// </summary>
		public void AutoStripe(Color stripeColor)
		{
			for (int i = 1; i < rows.Length; i += 2)
				rows[i].BackColor = stripeColor;
		}

		/// <summary>
		/// The sizes scaled so that they add up to the total, keeping their proportions; whole
		/// pixels left over go to the first sizes. Sizes that are all zero share the total equally.
		/// </summary>
		public static int[] ExpandProportionally(int[] sizes, int total)
		{
			int[] result = new int[sizes.Length];
			if (sizes.Length == 0)
				return result;
			long sum = 0;
			foreach (int size in sizes)
				sum += size;
			int assigned = 0;
			for (int i = 0; i < sizes.Length; i++)
			{
				result[i] = sum == 0 ? total / sizes.Length : (int)((long)sizes[i] * total / sum);
				assigned += result[i];
			}
			for (int i = 0; assigned < total; i = (i + 1) % sizes.Length)
			{
				result[i]++;
				assigned++;
			}
			return result;
		}

		#region Measuring

		public Size Measure(DrawingContext context, Font font, int availableWidth)
		{
			int[] heights, baselines;
			int[] columnWidths = null;
			return Measure(context, font, availableWidth, out heights, out baselines, ref columnWidths);
		}

		public Size Measure(DrawingContext context, Font font, int availableWidth, out int[] rowHeights, out int[] baselines)
		{
			int[] columnWidths = null;
			return Measure(context, font, availableWidth, out rowHeights, out baselines, ref columnWidths);
		}

		/// <summary>
		/// Lays the table out in the width: gives the height of each row and the distance from its
		/// top to the baseline of its first line of text, and the column widths. Column widths
		/// passed in (one for each column) are used as they are, so tables drawn in parts line up.
		/// </summary>
		public Size Measure(DrawingContext context, Font font, int availableWidth, out int[] rowHeights, out int[] baselines, ref int[] columnWidths)
		{
			if (columnWidths == null || columnWidths.Length != columns.Length)
				columnWidths = MeasureColumns(context, font, availableWidth);

			// The heights are kept in an array of their own: a caller may pass one variable for both
			// out arrays, as FlowPaginatedTable does.
			int[] heights = new int[rows.Length];
			baselines = new int[rows.Length];
			for (int r = 0; r < rows.Length; r++)
			{
				TableRow row = rows[r];
				int height = row.MinHeight;
				int column = 0;
				foreach (TableCell cell in row.Cells)
				{
					int width = SpanWidth(columnWidths, column, cell.ColumnSpan);
					height = Math.Max(height, MeasureCell(context, font, row, cell, width).Height);
					column += Math.Max(cell.ColumnSpan, 1);
				}
				heights[r] = height;
				baselines[r] = verticalPadding + (int)Math.Round(IndependentText.GetAscent(font));
			}
			rowHeights = heights;

			int totalWidth = 0, totalHeight = 0;
			foreach (int width in columnWidths)
				totalWidth += width;
			foreach (int height in heights)
				totalHeight += height;
			return new Size(totalWidth, totalHeight);
		}

		/// <summary>
		/// Each column as wide as its widest single-column cell, or its fixed width; when they add
		/// up to more than the width available, the columns that may shrink (all of them when none
		/// says so) give up the difference in proportion to their widths beyond their widest words,
		/// as far as those allow.
		/// </summary>
		int[] MeasureColumns(DrawingContext context, Font font, int availableWidth)
		{
			int[] widths = new int[columns.Length];
			for (int c = 0; c < columns.Length; c++)
				widths[c] = Math.Max(columns[c].FixedWidth, 0);

			foreach (TableRow row in rows)
			{
				int column = 0;
				foreach (TableCell cell in row.Cells)
				{
					if (column < columns.Length && columns[column].FixedWidth < 0 && Math.Max(cell.ColumnSpan, 1) == 1)
						widths[column] = Math.Max(widths[column], MeasureCell(context, font, row, cell, int.MaxValue).Width);
					column += Math.Max(cell.ColumnSpan, 1);
				}
			}

			int total = 0;
			foreach (int width in widths)
				total += width;
			if (total <= availableWidth)
				return widths;

			bool anyShrinks = false;
			foreach (TableColumn column in columns)
				anyShrinks |= column.AllowShrink && column.FixedWidth < 0;
			// A column gives up width only down to its widest word, so that its text still fits.
			int[] shrinking = new int[columns.Length];
			foreach (TableRow row in rows)
			{
				int column = 0;
				foreach (TableCell cell in row.Cells)
				{
					if (column < columns.Length && Shrinks(column, anyShrinks) && Math.Max(cell.ColumnSpan, 1) == 1)
						shrinking[column] = Math.Max(shrinking[column], MeasureCell(context, font, row, cell, 1).Width);
					column += Math.Max(cell.ColumnSpan, 1);
				}
			}
			int shrinkable = 0;
			for (int c = 0; c < columns.Length; c++)
			{
				shrinking[c] = Shrinks(c, anyShrinks) ? Math.Max(widths[c] - shrinking[c], 0) : 0;
				shrinkable += shrinking[c];
			}
			int excess = total - availableWidth;
			if (shrinkable == 0)
				return widths;

			int[] cuts = ExpandProportionally(shrinking, Math.Min(excess, shrinkable));
			for (int c = 0; c < columns.Length; c++)
				widths[c] -= Math.Min(cuts[c], shrinking[c]);
			return widths;
		}

		bool Shrinks(int column, bool anyShrinks)
		{
			return columns[column].FixedWidth < 0 && (!anyShrinks || columns[column].AllowShrink);
		}

		static int SpanWidth(int[] columnWidths, int column, int span)
		{
			int width = 0;
			for (int c = column; c < Math.Min(column + Math.Max(span, 1), columnWidths.Length); c++)
				width += columnWidths[c];
			return width;
		}

		/// <summary>
		/// The size a cell needs, its text wrapped to the width given (int.MaxValue: unwrapped).
		/// </summary>
		Size MeasureCell(DrawingContext context, Font font, TableRow row, TableCell cell, int width)
		{
			Size content;
			if (cell.CustomMeasure != null)
			{
				content = cell.CustomMeasure(new TableCellCustomDrawContext { Cell = cell, Row = row, CellBounds = new Rectangle(0, 0, width, 0), DrawingContext = context, Font = font });
				return new Size(Math.Max(content.Width, cell.MinWidth), content.Height);
			}
			using (Font cellFont = CreateCellFont(font, cell))
			{
				int textWidth = width == int.MaxValue ? 0 : Math.Max(width - horizontalPadding * 2 - cell.ExtraWidth, 1);
				content = string.IsNullOrEmpty(cell.Text) ? new Size(0, (int)Math.Ceiling(IndependentText.GetLineHeight(cellFont)))
					: IndependentText.MeasureText(context, cell.Text, cellFont, textWidth);
			}
			return new Size(Math.Max(content.Width + horizontalPadding * 2 + cell.ExtraWidth, cell.MinWidth), content.Height + verticalPadding * 2);
		}

		/// <summary>
		/// The table's font, bold and resized as the cell asks; the caller disposes it.
		/// </summary>
		static Font CreateCellFont(Font font, TableCell cell)
		{
			return FontSizing.CreateFontVariant(font, cell.Bold || (font.Style & FontStyle.Bold) != 0, (font.Style & FontStyle.Italic) != 0, cell.FontSizeMultiplier);
		}

		#endregion

		#region Drawing

		/// <summary>
		/// Draws the table from the top left of the rectangle, laid out in its width.
		/// </summary>
		public void Draw(DrawingContext context, Font font, Rectangle bounds)
		{
			int[] rowHeights, baselines;
			int[] columnWidths = null;
			Size size = Measure(context, font, bounds.Width, out rowHeights, out baselines, ref columnWidths);

			int y = bounds.Y;
			for (int r = 0; r < rows.Length; r++)
			{
				TableRow row = rows[r];
				Rectangle rowBounds = new Rectangle(bounds.X, y, size.Width, rowHeights[r]);
				if (row.BackColor.A != 0)
					context.DrawRectangle(rowBounds, new SkyDemonSolidBrush(row.BackColor), null);

				int x = bounds.X;
				int column = 0;
				foreach (TableCell cell in row.Cells)
				{
					int width = SpanWidth(columnWidths, column, cell.ColumnSpan);
					Rectangle cellBounds = new Rectangle(x, y, width, rowHeights[r]);
					DrawCell(context, font, row, rowBounds, cell, cellBounds);
					x += width;
					column += Math.Max(cell.ColumnSpan, 1);
				}

				if (r > 0 && RowDividerColor.A != 0)
					context.DrawLine(new PelroZoPen(RowDividerColor), new PointF(bounds.X, y), new PointF(bounds.X + size.Width, y));
				y += rowHeights[r];
			}

			if (ColumnDividerColor.A != 0)
			{
				int x = bounds.X;
				for (int c = 0; c < columnWidths.Length - 1; c++)
				{
					x += columnWidths[c];
					context.DrawLine(new PelroZoPen(ColumnDividerColor), new PointF(x, bounds.Y), new PointF(x, bounds.Y + size.Height));
				}
			}

			if (BorderColor.A != 0)
				context.DrawRectangle(new RectangleF(bounds.X, bounds.Y, size.Width, size.Height), null, new PelroZoPen(BorderColor));
		}

		/// <summary>
		/// The cell's background and text (unless a callback draws it and does not want them),
		/// then the callbacks, then its border.
		/// </summary>
		void DrawCell(DrawingContext context, Font font, TableRow row, Rectangle rowBounds, TableCell cell, Rectangle cellBounds)
		{
			bool custom = cell.CustomDraw != null || cell.CustomDraw2 != null;
			if (!custom || cell.CustomDrawDefaults)
			{
				if (cell.BackColor.A != 0)
					context.DrawRectangle(cellBounds, new SkyDemonSolidBrush(cell.BackColor), null);
				if (!string.IsNullOrEmpty(cell.Text))
				{
					Rectangle textBounds = new Rectangle(cellBounds.X + horizontalPadding, cellBounds.Y + verticalPadding,
						Math.Max(cellBounds.Width - horizontalPadding * 2 - cell.ExtraWidth, 1), Math.Max(cellBounds.Height - verticalPadding * 2, 1));
					using (Font cellFont = CreateCellFont(font, cell))
						context.DrawText(cell.Text, cellFont, textBounds, cell.HorizontalAlignment, TextVAlign.Top, true, cell.ForeColor);
				}
			}
			if (cell.CustomDraw != null)
				cell.CustomDraw(cell, context, cellBounds, font, horizontalPadding, verticalPadding);
			if (cell.CustomDraw2 != null)
				cell.CustomDraw2(new TableCellCustomDrawContext { Cell = cell, Row = row, CellBounds = cellBounds, RowBounds = rowBounds, DrawingContext = context, Font = font });
			if (cell.BorderThickness > 0 && cell.BorderColor.A != 0)
			{
				float inset = cell.BorderThickness / 2f;
				context.DrawRectangle(new RectangleF(cellBounds.X + inset, cellBounds.Y + inset, cellBounds.Width - cell.BorderThickness, cellBounds.Height - cell.BorderThickness), null, new PelroZoPen(cell.BorderColor, cell.BorderThickness));
			}
		}

		#endregion
	}
}
