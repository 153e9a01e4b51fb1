/*
 * Supplies a pilot log column with a caller-chosen header whose leg cells are empty bordered boxes
 * at least 10 mm wide, drawn in the same control-column style as the ETA column.
 */
using System.Drawing;
using Garvelix.Aviation;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Briefing
{
    internal class PilotLogBlankColumn : PilotLogColumnBase
    {
        /// <summary>
        /// Fixed at construction and returned unchanged as the column header.
        /// </summary>
        private string header;

        public PilotLogBlankColumn(string header)
        {
            this.header = header;
        }

        public override string ColumnHeader => header;

        public override TableCell CreateLegCell(PilotLogWaypointsContext context, RhumbLineLeg leg)
        {
            return new TableCell(string.Empty)
            {
                MinWidth = (int)ScaledRendering.MM(10f),
                BorderThickness = 1,
                BorderColor = Color.FromArgb(193, 208, 255),
                BackColor = PilotLogWaypoints.ControlColumnBackground
            };
        }
    }
}
