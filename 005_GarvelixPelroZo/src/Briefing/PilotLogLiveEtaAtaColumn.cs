/*
 * Fills the live ETA/ATA column by asking LivePilotLog for the time at each point, using the
 * navigation services given at construction. The takeoff row uses the takeoff point and is
 * centred, and each leg row uses the leg's finish point. A null answer becomes an empty cell.
 */
using Garvelix.Aviation;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Navigation;

namespace Garvelix.PelroZo.Briefing
{
    internal class PilotLogLiveEtaAtaColumn : PilotLogColumnBase
    {
        private NavigationServices navigationServices;

        public PilotLogLiveEtaAtaColumn(NavigationServices navigationServices)
        {
            this.navigationServices = navigationServices;
        }

        public override string ColumnHeader => "ETA/ATA";

        public override TableCell CreateTakeoffCell(PilotLogWaypointsContext context, Turningpoint takeoff)
        {
            return new TableCell(LivePilotLog.GetEtaOrAta(takeoff, navigationServices) ?? string.Empty)
            {
                HorizontalAlignment = TextHAlign.Center
            };
        }

        public override TableCell CreateLegCell(PilotLogWaypointsContext context, RhumbLineLeg leg)
        {
            string etaOrAta = LivePilotLog.GetEtaOrAta(leg.Finish, navigationServices);
            if (etaOrAta == null)
            {
                return new TableCell(string.Empty);
            }
            return new TableCell(etaOrAta);
        }
    }
}
