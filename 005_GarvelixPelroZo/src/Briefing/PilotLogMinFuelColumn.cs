/*
 * Fills the FuelM column with the fuel that must remain at each leg's finish: final reserve plus
 * landing fuel plus the burn of every later leg, found by following RouteStartingFrom from finish
 * to finish.
 */
using Garvelix.Aviation;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Briefing
{
    internal class PilotLogMinFuelColumn : PilotLogColumnBase
    {
        public override string ColumnHeader => "FuelM";

        public override TableCell CreateLegCell(PilotLogWaypointsContext context, RhumbLineLeg leg)
        {
            // Blank when the aircraft has no fuel tanks or when no leg starts at this leg's
            // finish.
            if (!leg.Journey.Trip.Aircraft.HasFuelTanks || leg.Finish.RouteStartingFrom == null)
            {
                return new TableCell(string.Empty);
            }
            FuelCalculationResults lastResult = leg.Journey.WeightBalanceFuel.FuelResults;
            double fuelRequired = lastResult.FinalReserveFuel + lastResult.LandingFuel;
            // Example: reserve 30, landing fuel 2 and later legs burning 5 and 7 give 44.
            for (RhumbLineLeg current = leg.Finish.RouteStartingFrom; current != null; current = current.Finish.RouteStartingFrom)
            {
                LegModelBase legModel = current.Journey.GetLegModel(current);
                fuelRequired += legModel.FuelBurn;
            }
            return new TableCell(leg.Journey.Trip.Aircraft.FormatFuel(fuelRequired, false));
        }

        public override TableCell CreateTakeoffCell(PilotLogWaypointsContext context, Turningpoint takeoff)
        {
            // The takeoff row holds the fuel units, or stays blank for an aircraft without tanks.
            return CreateUnitsCell(context.Journey.Trip.Aircraft.HasFuelTanks ? context.Journey.Trip.Aircraft.GetFuelUnits() : string.Empty);
        }
    }
}
