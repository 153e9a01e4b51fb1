/*
 * Defines what every pilot log column must provide: a header text and one cell per leg. The header
 * cell defaults to bold centred text, and the takeoff and footer cells default to empty. Two
 * static helpers build the grey units cell and the warning-coloured cell that subclasses share.
 */
using System.Drawing;
using Garvelix.Aviation;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Briefing
{
	abstract class PilotLogColumnBase
	{
		public abstract string ColumnHeader
		{
			get;
		}

		public abstract TableCell CreateLegCell(PilotLogWaypointsContext context, RhumbLineLeg leg);

		public virtual TableCell CreateHeaderCell(PilotLogWaypointsContext context)
		{
			return new TableCell(ColumnHeader) { Bold = true, HorizontalAlignment = TextHAlign.Center };
		}

		/// <summary>
		/// The takeoff row stays blank unless a column overrides this; several columns put their
		/// unit label in it.
		/// </summary>
		public virtual TableCell CreateTakeoffCell(PilotLogWaypointsContext context, Turningpoint takeoff)
		{
			return new TableCell(string.Empty);
		}

		public virtual TableCell CreateFooterCell(PilotLogWaypointsContext context)
		{
			return new TableCell(string.Empty);
		}

		public static TableCell CreateUnitsCell(string text)
		{
			return new TableCell(text) { HorizontalAlignment = TextHAlign.Center, ForeColor = Color.FromArgb(0x88, 0x88, 0x88) };
		}

		public static TableCell CreateWarningCell(string text)
		{
			return new TableCell(text) { BackColor = SkyDemonColorTable.WarningCellBackColor, ForeColor = SkyDemonColorTable.WarningCellForeColor };
		}
	}
}
