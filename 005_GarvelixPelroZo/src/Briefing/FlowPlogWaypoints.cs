/*
 * Paginates a waypoint table across pages, treating the first row as a header that repeats on
 * every page. DrawPage finds how many leading rows fit in the remaining height, draws them (unless
 * skipDrawing), moves the top of the ref bounds down, and removes the drawn data rows so the next
 * call continues from there. CreateAndMeasureTable builds the GraphicsTable and attaches custom
 * measure and draw callbacks to reminder cells and waypoint cells. Those callbacks read the
 * FlowWrap or Waypoint stored in cell and image Tag properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using Garvelix.PelroZo.Drawing;
using System.Drawing.Drawing2D;
using Garvelix.PelroZo.Mapping;
using Garvelix.Aviation;

namespace Garvelix.PelroZo.Briefing
{
	class FlowPlogWaypoints : FlowParentElement
	{
		List<TableRow> rows;

		public FlowPlogWaypoints(PilotLogWaypoints waypoints)
		{
			// Copies the rows into a new list, because DrawPage removes drawn rows from it as
			// pages are produced.
			this.rows = new List<TableRow>(waypoints.Rows);
		}
		
		public override Size[] Measure(DrawingContext context, Font baseFont, int availableWidth)
		{
			return null;
		}

		public override DrawResult DrawPage(DrawingContext context, Font baseFont, ref Rectangle bounds, Rectangle originalBounds, bool skipDrawing)
		{
			// After a complete draw the list is cleared, so any later call returns Complete at
			// once.
			if (this.rows.Count == 0)
				return DrawResult.Complete;

			// Find the maximum number of rows that can be displayed.
			for ( int i = 1; i <= this.rows.Count; ++i)
			{
				// The table is rebuilt for each candidate count i (rows 0 to i-1). The first i
				// that overflows ends the search.
				GraphicsTable table = this.CreateAndMeasureTable(context, baseFont, bounds.Width, SelectFirstRows(this.rows, i));
				Size size = table.Measure(context, baseFont, bounds.Width, out _, out _);
				if (size.Height <= bounds.Height)
				{
					if (i == this.rows.Count)
					{
						// Entire thing fits.
						if (!skipDrawing)
							CommitTableDrawingInBounds(table, context, baseFont, new Rectangle(bounds.X, bounds.Y, bounds.Width, size.Height), size);

						// Uses the ref bounds to hand the remaining space on the page back to the
						// caller.
						bounds.Y += size.Height;
						bounds.Height -= size.Height;
						rows.Clear();
						return DrawResult.Complete;
					}
					continue;
				}
				
				// i is now the largest count that fit. For example, with 10 rows where 7 overflow,
				// i becomes 6: the header plus five data rows.
				--i;
				// Two rows are the header plus at least one data row. A lone header, or nothing at
				// all (i == 0), is not drawn.
				if (i >= 2)
				{
					// We only have a couple extra rows to spare, so just finish the page now, and
					// start a header and stuff like that on the next page.
					table = CreateAndMeasureTable(context, baseFont, bounds.Width, SelectFirstRows(this.rows, i));
					size = table.Measure(context, baseFont, bounds.Width, out _, out _);

					if (!skipDrawing)
						CommitTableDrawingInBounds(table, context, baseFont, new Rectangle(bounds.X, bounds.Y, bounds.Width, size.Height), size);

					bounds.Y += size.Height;
					bounds.Height -= size.Height;
					// Removes the i - 1 drawn data rows at index 1 and keeps the header. In the
					// 10-row example, 5 rows go, leaving the header and original rows 6 to 9.
					for (int j = 0; j < i - 1; ++j)
						rows.RemoveAt(1);		// Skip header row.
					return DrawResult.MorePages;
				}
				else
				{
					// We can do better: We have too little space, and we need enough room to
					// show a couple rows at least before moving to the next page.
					if (bounds == originalBounds)
						return DrawResult.Aborted;					// There is no point in going to the next page.
					// Space on this page was already used, so the rows are retried on a fresh
					// page.
					return DrawResult.MorePages;
				}
			}

			return DrawResult.Aborted;
		}

		void CommitTableDrawingInBounds(GraphicsTable table, DrawingContext context, Font baseFont, Rectangle bounds, Size size)
		{
			table.Draw(context, baseFont, new Rectangle(bounds.X, bounds.Y, bounds.Width, size.Height));

			// Draw a warning if there are too many columns for the table
			if (size.Width > bounds.Width)
			{
				string warning = "Too many columns. Turn some off under Settings.";
				Size warningSize = context.MeasureText(warning, baseFont, bounds.Width);
				// Pads the warning box by half an em on each side horizontally and a quarter em
				// vertically.
				warningSize.Width += Em(context, baseFont, 0.5f) * 2;
				warningSize.Height += Em(context, baseFont, 0.25f) * 2;
				// Centres the warning box in the drawn table area.
				Rectangle warningBounds = new Rectangle(bounds.X + bounds.Width / 2 - warningSize.Width / 2, bounds.Y + bounds.Height / 2 - warningSize.Height / 2, warningSize.Width, warningSize.Height);
				using (var p = ((RectangleF) warningBounds).CreateRoundedRectangle(Em(context, baseFont, 0.2f)))
					context.DrawPath(p, new SkyDemonSolidBrush(System.Drawing.Color.DarkRed), null);
				context.DrawText(warning, baseFont, warningBounds, TextHAlign.Center, TextVAlign.Middle, true, System.Drawing.Color.White);
			}
		}

		/// <summary>
		/// Returns the first includeRowCount rows. The count must not exceed rows.Count.
		/// </summary>
		static List<TableRow> SelectFirstRows(List<TableRow> rows, int includeRowCount)
		{
			List<TableRow> firstHalf = new List<TableRow>();
			for (int i = 0; i < includeRowCount; ++i)
				firstHalf.Add(rows[i]);
			return firstHalf;
		}

		GraphicsTable CreateAndMeasureTable(DrawingContext context, Font baseFont, int width, List<TableRow> rows)
		{
			// For example, a width of 800 gives 200, which is then capped at 60 mm.
			int waypointsColumnWidth = (int)(width * 0.25);		// May take up at most a quarter of the space.
			waypointsColumnWidth = Math.Min(waypointsColumnWidth, (int)ScaledRendering.MM(60));
	
			List<TableColumn> columns = new List<TableColumn>();
			// The column count is taken from the first (header) row's cells.
			foreach (var _ in rows[0].Cells)
				columns.Add(new TableColumn());

			columns[0].FixedWidth = waypointsColumnWidth;

			int horzPadding = Em(context, baseFont, 0.3f);
			int vertPadding = Em(context, baseFont, 0.3f);

			// Reduce the horizontal padding until the table fits.
			GraphicsTable table;
			// Lowers horizontal padding by one unit per pass until the table fits the width or the
			// padding reaches zero. Vertical padding stays unchanged.
			while (true)
			{
				table = new GraphicsTable(rows.ToArray(), columns.ToArray(), horzPadding, vertPadding);
				table.RowDividerColor = System.Drawing.Color.FromArgb(193, 208, 255);
				int[] columnWidths = null;
				Size size = table.Measure(context, baseFont, width, out _, out _, ref columnWidths);
				if (size.Width <= width || horzPadding == 0)
					break;

				--horzPadding;
			}

			// Setup fancy rendering for the 'last time to take off' column.
			foreach (var row in rows)
			{
				foreach (var cell in row.Cells)
				{
					// Cells tagged with the string "reminder" are drawn as bubbles by
					// CustomDrawReminderCell instead of by the default drawing.
					if (cell.Tag is string && (string) cell.Tag == "reminder")
					{
						cell.CustomDraw2 = CustomDrawReminderCell;
						cell.CustomDrawDefaults = false;
					}
				}
			}

			// Setup fancy rendering for the turningpoints column.
			foreach (var row in rows)
			{
				// Only waypoint rows get the wrapped first cell, so header rows keep their plain
				// text.
				WaypointTableRow wrow = row as WaypointTableRow;
				if (wrow == null)
					continue;

				FlowWrap wrap = new FlowWrap();
				wrap.GapEm = new SizeF(0.75f, 0);
				wrap.BottomMargin = 0;
				wrap.MarginEm = new SizeF(0.3f, 0.3f);

				FlowInline location = new FlowInline(wrow.WaypointText);

				location.ForeColor = wrow.WaypointStyle.ForeColor;
				location.HorizontalAlignment = TextHAlign.Left;
				location.FontSizeMultiplier = wrow.WaypointStyle.FontSizeMultiplier;

				// A waypoint symbol is stacked beside the text only when a Waypoint object exists.
				// Otherwise only the text goes in.
				if (wrow.Waypoint != null)
				{
					wrap.Add(new CompactStack(new FlowContentElement[] {
						new FlowImage(DrawWaypointSymbol, new Size((int) ScaledRendering.MM(5), (int) ScaledRendering.MM(5))) { Tag = wrow.Waypoint },
						location,
					}) { GapEm = 0.4f });
				}
				else
				{
					wrap.Add(location);
				}

				foreach (var info in wrow.ExtraWaypointInformation)
					wrap.Add(new FlowInline(info.Text) { ForeColor = System.Drawing.Color.FromArgb(136, 136, 136), FontSizeMultiplier = 0.8f });

				// Replaces the cell's Tag with the FlowWrap, which MeasureTurningpointCell and
				// DrawTurningpointCell later cast back.
				row.Cells[0].Tag = wrap;
				row.Cells[0].CustomMeasure = MeasureTurningpointCell;
				row.Cells[0].CustomDraw2 = DrawTurningpointCell;
			}
			
			return table;
		}

		private void CustomDrawReminderCell(TableCellCustomDrawContext context)
		{
			// The measured text height sets the scale of the bubble's padding and corner radius.
			Size bubbleSize = context.DrawingContext.MeasureText(context.Cell.Text, context.Font, context.CellBounds.Width);
			float lineHeight = bubbleSize.Height;

			// Draw a bubble around the text.
			int horzPadding = (int) (lineHeight * 0.4f);
			// For example, a line height of 20 gives 8 horizontal and 2 vertical padding.
			int vertPadding = (int) (lineHeight * 0.1f);
			bubbleSize.Width += horzPadding * 2;
			bubbleSize.Height += vertPadding * 2;
			Rectangle bubbleBounds = new Rectangle(context.CellBounds.X, context.CellBounds.Y + context.CellBounds.Height / 2 - bubbleSize.Height / 2, bubbleSize.Width, bubbleSize.Height);
			using (var p = ((RectangleF) bubbleBounds).CreateRoundedRectangle(lineHeight * 0.2f))
				context.DrawingContext.DrawPath(p, new SkyDemonSolidBrush(ColorUtility.InterpolateColors(System.Drawing.Color.Red, System.Drawing.Color.White, 0.8f)), null);

			// Shrinks the bubble back to the text area so the text sits inside the padding.
			bubbleBounds.Inflate(-horzPadding, -vertPadding);
			context.DrawingContext.DrawText(context.Cell.Text, context.Font, bubbleBounds, TextHAlign.Left, TextVAlign.Middle, true, System.Drawing.Color.Black);
		}

		private Size MeasureTurningpointCell(TableCellCustomDrawContext context)
		{
			// Measures with the cell width, while DrawTurningpointCell may use the full row width
			// for the start point.
			return ((FlowWrap) context.Cell.Tag).Measure(context.DrawingContext, context.Font, context.CellBounds.Width);
		}

		private void DrawWaypointSymbol(object sender, DrawingContext context, Rectangle bounds, Font baseFont)
		{
			// The FlowImage's Tag holds the Waypoint, set when the image was created in
			// CreateAndMeasureTable.
			Waypoint waypoint = (Waypoint) ((FlowImage) sender).Tag;
			SpotEntityRendering.DrawScaledWaypointIconInsideBounds(context, waypoint, bounds, PilotLogWaypoints.PlogChartRenderer);
		}

		private void DrawTurningpointCell(TableCellCustomDrawContext context)
		{
			FlowWrap wrap = (FlowWrap) context.Cell.Tag;
			WaypointTableRow wrow = (WaypointTableRow) context.Row;

			int maxSize = context.CellBounds.Width;
			if (wrow.Turningpoint == wrow.Turningpoint.Journey.Start)
			{
				// The starting point may use any number of extra lines to describe itself. It may even take up the entire row.
				maxSize = context.RowBounds.Width;
			}

			Size size = wrap.Measure(context.DrawingContext, context.Font, maxSize);
			// The wrap is left-aligned and centred vertically within the cell.
			Rectangle bounds = new Rectangle(context.CellBounds.X, context.CellBounds.Y + context.CellBounds.Height / 2 - size.Height / 2, size.Width, size.Height);
			wrap.Draw(context.DrawingContext, context.Font, bounds);
		}
	}
}
