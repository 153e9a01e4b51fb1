/*
 * Fills the ETA column with planned arrival times, takeoff time plus the context's cumulative
 * time, in bordered control-column cells tagged "etaata".
 */
using System.Drawing;
using Garvelix.Aviation;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Briefing
{
    internal class PilotLogEtaColumn : PilotLogColumnBase
    {
        private bool populateEta;

        public PilotLogEtaColumn(bool populateEta)
        {
            this.populateEta = populateEta;
        }

        public override string ColumnHeader => "ETA";

        public override TableCell CreateLegCell(PilotLogWaypointsContext context, RhumbLineLeg leg)
        {
            string text = string.Empty;
            // Left blank unless ETA population is enabled and a takeoff time is set, MinValue
            // meaning unset; for example, takeoff 10:00 with cumulative time 0:45 gives 10:45.
            if (populateEta && leg.Journey.TakeoffTime != System.DateTime.MinValue)
            {
                text = FormattingOptions.Default.FormatTime(leg.Journey.TakeoffTime + context.CumulativeTime, false);
            }
            return new TableCell(text)
            {
                MinWidth = (int)ScaledRendering.MM(10f),
                BorderThickness = 1,
                BorderColor = Color.FromArgb(193, 208, 255),
                BackColor = PilotLogWaypoints.ControlColumnBackground,
                Tag = "etaata"
            };
        }
    }
}
