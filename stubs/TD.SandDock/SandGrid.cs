// A small replacement for the SandGrid grid control (from the SandDock maker, here under the name
// Garvelix.SandGrid): a plain WinForms control with the members the program calls. It draws its rows one
// under another, the cells side by side in the columns (an image, then the text), and a click selects a row
// and raises SelectionChanged. A row class can draw its own background and foreground.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;
using Garvelix.SandGrid.Rendering;

namespace Garvelix.SandGrid
{
	public enum RowHighlightType
	{
		Full
	}

	public enum ColumnAutoSizeMode
	{
		None,
		Spring
	}

	public class SelectionChangedEventArgs : EventArgs
	{
	}

	public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

	public class SandGrid : Control
	{
		public SandGrid()
		{
			Rows = new GridRowCollection(this);
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
			BackColor = SystemColors.Window;
		}

		public event SelectionChangedEventHandler SelectionChanged;

		public bool AllowMultipleSelection { get; set; }

		public List<GridColumn> Columns { get; } = new List<GridColumn>();

		public GridRowCollection Rows { get; }

		public List<GridRow> SelectedElements { get; } = new List<GridRow>();

		/// <summary>
		/// The text shown for a cell whose text is null.
		/// </summary>
		public string NullRepresentation { get; set; }

		public WindowsXPRenderer Renderer { get; set; }

		public RowHighlightType RowHighlightType { get; set; }

		public bool ShowColumnHeaders { get; set; } = true;

		int HeaderHeight => ShowColumnHeaders ? Font.Height + 6 : 0;

		/// <summary>
		/// Columns keep their Width; Spring columns share what is left in proportion to theirs.
		/// </summary>
		Rectangle[] ColumnBounds(Rectangle bounds)
		{
			int fixedWidth = 0, springWidth = 0;
			foreach (GridColumn column in Columns)
			{
				if (column.AutoSize == ColumnAutoSizeMode.Spring)
					springWidth += column.Width;
				else
					fixedWidth += column.Width;
			}
			int spare = Math.Max(0, bounds.Width - fixedWidth);
			var result = new Rectangle[Columns.Count];
			int x = bounds.Left;
			for (int i = 0; i < Columns.Count; i++)
			{
				int width = Columns[i].AutoSize == ColumnAutoSizeMode.Spring && springWidth > 0 ? spare * Columns[i].Width / springWidth : Columns[i].Width;
				result[i] = new Rectangle(x, bounds.Top, width, bounds.Height);
				x += width;
			}
			return result;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			var context = new RenderingContext(e.Graphics);
			if (ShowColumnHeaders)
			{
				Rectangle[] headers = ColumnBounds(new Rectangle(0, 0, ClientSize.Width, HeaderHeight));
				e.Graphics.FillRectangle(SystemBrushes.Control, 0, 0, ClientSize.Width, HeaderHeight);
				for (int i = 0; i < headers.Length; i++)
					TextRenderer.DrawText(e.Graphics, Columns[i].HeaderText, Font, headers[i], SystemColors.ControlText, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
			}
			int y = HeaderHeight;
			foreach (GridRow row in Rows)
			{
				row.Paint(context, new Rectangle(0, y, ClientSize.Width, row.Height), Columns.ToArray());
				y += row.Height;
			}
		}

		internal Rectangle[] CellBounds(Rectangle rowBounds)
		{
			return ColumnBounds(rowBounds);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			Focus();
			int y = HeaderHeight;
			foreach (GridRow row in Rows)
			{
				if (e.Y >= y && e.Y < y + row.Height)
				{
					if (AllowMultipleSelection && (ModifierKeys & Keys.Control) != 0)
					{
						if (!SelectedElements.Remove(row))
							SelectedElements.Add(row);
					}
					else
					{
						if (SelectedElements.Count == 1 && SelectedElements[0] == row)
							return;
						SelectedElements.Clear();
						SelectedElements.Add(row);
					}
					Invalidate();
					SelectionChanged?.Invoke(this, new SelectionChangedEventArgs());
					return;
				}
				y += row.Height;
			}
		}
	}

	public class GridColumn
	{
		public ColumnAutoSizeMode AutoSize { get; set; }

		public string HeaderText { get; set; }

		public int Width { get; set; } = 100;
	}

	public class GridRowCollection : Collection<GridRow>
	{
		internal GridRowCollection(SandGrid sandGrid)
		{
			SandGrid = sandGrid;
		}

		public SandGrid SandGrid { get; }

		protected override void InsertItem(int index, GridRow item)
		{
			base.InsertItem(index, item);
			item.Grid = this;
			SandGrid.Invalidate();
		}
	}

	public class GridCell
	{
		public GridCell(string text)
		{
			Text = text;
		}

		public string Text { get; set; }

		public Image Image { get; set; }
	}

	public class GridRow
	{
		Rectangle bounds;

		public List<GridCell> Cells { get; } = new List<GridCell>();

		public int Height { get; set; } = 20;

		/// <summary>
		/// The rows of the grid that holds this row; null until it is added.
		/// </summary>
		public GridRowCollection Grid { get; internal set; }

		bool Selected => Grid != null && Grid.SandGrid.SelectedElements.Contains(this);

		internal void Paint(RenderingContext context, Rectangle bounds, GridColumn[] columns)
		{
			this.bounds = bounds;
			DrawRowBackground(context);
			var textFormats = new TextFormattingInformation[columns.Length];
			for (int i = 0; i < textFormats.Length; i++)
				textFormats[i] = new TextFormattingInformation(TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
			DrawRowForeground(context, bounds, columns, textFormats);
		}

		/// <summary>
		/// A selected row is filled with the highlight colour.
		/// </summary>
		protected virtual void DrawRowBackground(RenderingContext context)
		{
			if (Selected)
				context.Graphics.FillRectangle(SystemBrushes.Highlight, bounds);
		}

		/// <summary>
		/// Each cell shows its image, vertically centred, then its text.
		/// </summary>
		protected virtual void DrawRowForeground(RenderingContext context, Rectangle bounds, GridColumn[] columns, TextFormattingInformation[] textFormats)
		{
			SandGrid grid = Grid.SandGrid;
			Rectangle[] cellBounds = grid.CellBounds(bounds);
			for (int i = 0; i < cellBounds.Length && i < Cells.Count; i++)
			{
				Rectangle cell = cellBounds[i];
				if (Cells[i].Image != null)
				{
					Image image = Cells[i].Image;
					context.Graphics.DrawImage(image, cell.Left + 2, cell.Top + (cell.Height - image.Height) / 2, image.Width, image.Height);
					cell = new Rectangle(cell.Left + image.Width + 6, cell.Top, Math.Max(0, cell.Width - image.Width - 6), cell.Height);
				}
				TextRenderer.DrawText(context.Graphics, Cells[i].Text ?? grid.NullRepresentation, grid.Font, cell, Selected ? SystemColors.HighlightText : grid.ForeColor, textFormats[i].Flags);
			}
		}
	}
}

namespace Garvelix.SandGrid.Rendering
{
	/// <summary>
	/// The look of the grid; this replacement draws one look only.
	/// </summary>
	public class WindowsXPRenderer
	{
	}

	public class RenderingContext
	{
		public RenderingContext(Graphics graphics)
		{
			Graphics = graphics;
		}

		public Graphics Graphics { get; }
	}

	public class TextFormattingInformation
	{
		public TextFormattingInformation(TextFormatFlags flags)
		{
			Flags = flags;
		}

		public TextFormatFlags Flags { get; }
	}
}
