/*
 * Fills the pilot log's "AA" column with, for each leg, the lowest bottom of an in-scope airspace
 * at or above the leg's effective level. CreateHeaderCell must run before the leg cells, because
 * it caches the route's penetration results in a field that every CreateLegCell reads. The results
 * are cached only when their parameters match the journey being printed. For a leg, the route
 * distance span is summed from the preceding parameter legs. Overlapping airspaces are then
 * filtered by type and class, and each bottom is resolved to an altitude, using terrain along the
 * leg for height-based bottoms.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Planning;
using PlannedRouteParameters = Garvelix.PelroZo.Planning.PlannedRouteParameters;

namespace Garvelix.PelroZo.Briefing
{
    internal class PilotLogAirspaceAboveColumn : PilotLogColumnBase
    {
        /// <summary>
        /// Set afresh by every CreateHeaderCell call; null means the results were missing or
        /// computed for another route, and then each leg cell becomes an ERR warning.
        /// </summary>
        private PenetrationCalculationResults penetrationResults;

        public override string ColumnHeader => "AA";

        public override TableCell CreateHeaderCell(PilotLogWaypointsContext context)
        {
            // Cleared first so results cached for an earlier table never carry over when the new
            // context has none or they don't match.
            penetrationResults = null;
            if (context.PenetrationResults != null && ((PlannedRouteParameters)context.PenetrationResults.Parameters).MatchesJourney(context.Journey))
            {
                penetrationResults = context.PenetrationResults;
            }
            return base.CreateHeaderCell(context);
        }

        public override TableCell CreateLegCell(PilotLogWaypointsContext context, RhumbLineLeg leg)
        {
            // Reached when CreateHeaderCell found no matching results, or was not called before
            // the leg cells.
            if (penetrationResults == null)
            {
                return CreateWarningCell("ERR");
            }
            bool penetrated;
            // Gives VerticalPosition.Unlimited when no in-scope airspace lies above the leg, or
            // Invalid when the leg is not found in the penetration parameters; penetrated is
            // reported separately from the returned bottom.
            VerticalPosition lowestAirspaceAbove = GetLowestPassedAirspaceAbove(penetrationResults, leg, context.Parameters.DataManager.TerrainElevation, context.Parameters.PlanningServices.Options.PlanningWarningThresholdOptions, out penetrated);
            // Bottoms at or above 19500 leave the text blank, though the penetration tint still
            // applies.
            if (lowestAirspaceAbove.GetAltitude(0) >= 19500)
            {
                return CreateCell(string.Empty, penetrated);
            }
            var text = FormattingOptions.Default.FormatLevel(lowestAirspaceAbove, false, true, false);
            // The search accepts a bottom equal to the leg level, so a leg flown exactly at a
            // bottom is flagged: a leg at 4500 under a bottom of 4500 gives a warning cell without
            // the tint.
            if (leg.EffectiveLevel.GetAltitude(0) == lowestAirspaceAbove.GetAltitude(0))
            {
                return CreateWarningCell(text);
            }
            return CreateCell(text, penetrated);
        }

        /// <summary>
        /// Plain leg cell, given the fixed tinted background when the leg overlaps an airspace
        /// penetration.
        /// </summary>
        private static TableCell CreateCell(string text, bool penetrated)
        {
            TableCell cell = new TableCell(text);
            if (penetrated)
            {
                cell.BackColor = Color.FromArgb(198, 211, 255);
            }
            return cell;
        }

        /// <summary>
        /// Scans the airspaces this leg passes and keeps the one with the lowest bottom that is not
        /// below the leg's effective level, and sets penetrated when any of them has a penetration
        /// overlapping the leg.
        /// </summary>
        private static VerticalPosition GetLowestPassedAirspaceAbove(PenetrationCalculationResults penetrationResults, RhumbLineLeg leg, TerrainElevationProvider terrainElevation, WarningThresholdOptions thresholdOptions, out bool penetrated)
        {
            penetrated = false;
            // A negative index returns Invalid; the start distance of leg N is the sum of parameter
            // legs 0 to N-1 along the route.
            int legIndex = PlannedRouteParameters.GetLegIndexInParameters((PlannedRouteParameters)penetrationResults.Parameters, leg);
            if (legIndex < 0)
            {
                return VerticalPosition.Invalid;
            }
            double startDistance = 0.0;
            for (int i = 0; i < legIndex; i++)
            {
                startDistance += penetrationResults.Parameters.Legs[i].Distance;
            }
            // Example: with parameter legs of 10, 20 and 15 and legIndex 2, startDistance is 30
            // and finishDistance 30 plus this leg's distance, 45.
            double finishDistance = startDistance + leg.Distance;
            VerticalPosition bottomAltitude = VerticalPosition.Unlimited;
            // Loaded lazily by GetPassedAirspaceBottomAltitude for the first height-based
            // airspace, then reused for the rest of this leg's airspaces through the ref
            // parameter.
            EnrouteElevationEntry[] legTerrainElevations = null;
            foreach (PassedGeometryEntity<AirspaceEntity> passedAirspace in GetPassedAirspaces(penetrationResults, leg, startDistance, finishDistance))
            {
                float passedBottomAltitude = GetPassedAirspaceBottomAltitude(passedAirspace, leg, startDistance, terrainElevation, thresholdOptions, ref legTerrainElevations);
                // Bottoms below the leg level are skipped and equal ones kept; the Unlimited start
                // value means the first qualifying bottom always replaces it.
                if (passedBottomAltitude >= leg.EffectiveLevel.GetAltitude(0) && passedBottomAltitude < bottomAltitude.GetAltitude(0))
                {
                    // Ranged or height-based bottoms are stored as the plain altitude computed
                    // above; a fixed bottom keeps its own VerticalPosition, so its original kind
                    // is what gets formatted.
                    bottomAltitude = ((passedAirspace.Airspace.VerticalGeometry.BottomMax != VerticalPosition.Invalid || passedAirspace.Airspace.VerticalGeometry.Bottom.Type == VerticalPositionType.Height) ? VerticalPosition.Altitude((int)passedBottomAltitude) : passedAirspace.Airspace.VerticalGeometry.Bottom);
                }
                if (passedAirspace.Penetrations == null)
                {
                    continue;
                }
                // Overlap uses strict bounds: with the leg spanning 30 to 45, a penetration from
                // 44 to 50 counts, while one ending exactly at 30 does not. This applies to every
                // passed in-scope airspace, including ones whose bottom was skipped above.
                foreach (PassedEntityPenetration penetration in passedAirspace.Penetrations)
                {
                    if (penetration.ExitedDistance > startDistance && penetration.EnteredDistance < finishDistance)
                    {
                        penetrated = true;
                    }
                }
            }
            return bottomAltitude;
        }

        /// <summary>
        /// Resolves an airspace's bottom to an altitude: when neither Bottom nor BottomMax is a
        /// height it is evaluated with 0, otherwise with terrain sampled along the leg.
        /// </summary>
        private static float GetPassedAirspaceBottomAltitude(PassedGeometryEntity<AirspaceEntity> passedAirspace, RhumbLineLeg leg, double startDistance, TerrainElevationProvider terrainElevation, WarningThresholdOptions thresholdOptions, ref EnrouteElevationEntry[] legTerrainElevations)
        {
            VerticalPosition bottom = passedAirspace.Airspace.VerticalGeometry.Bottom;
            if (bottom.Type != VerticalPositionType.Height && passedAirspace.Airspace.VerticalGeometry.BottomMax.Type != VerticalPositionType.Height)
            {
                return passedAirspace.Airspace.VerticalGeometry.GetBottomAltitude(0f);
            }
            if (legTerrainElevations == null)
            {
                // Fetched once per leg and shared with later airspaces of the same leg through the
                // ref parameter.
                legTerrainElevations = terrainElevation.GetTerrainElevationsAlongLeg(leg.CreateCourse(), thresholdOptions.HorizontalTerrainClearance, true);
            }
            float maxElevation = float.MaxValue;
            EnrouteElevationEntry[] array = legTerrainElevations;
            foreach (EnrouteElevationEntry elevation in array)
            {
                // Sample distances are relative to the leg start, so adding startDistance moves
                // them onto the route scale of BeginsDistance and EndsDistance; only samples
                // inside the airspace's span count, and the lowest MaximumElevation among them is
                // kept.
                if (elevation.Distance + startDistance >= passedAirspace.BeginsDistance && elevation.Distance + startDistance <= passedAirspace.EndsDistance)
                {
                    maxElevation = Math.Min(maxElevation, elevation.MaximumElevation);
                }
            }
            return passedAirspace.Airspace.VerticalGeometry.GetBottomAltitude(maxElevation);
        }

        /// <summary>
        /// Lazy filter over all penetration results, yielding airspaces whose span overlaps the
        /// leg's open distance range and whose type and class are in scope.
        /// </summary>
        private static IEnumerable<PassedGeometryEntity<AirspaceEntity>> GetPassedAirspaces(PenetrationCalculationResults penetrationResults, RhumbLineLeg leg, double startDistance, double finishDistance)
        {
            foreach (PassedGeometryEntity<AirspaceEntity> item in penetrationResults.GeometryEntityResults)
            {
                if (item.EndsDistance > startDistance && item.BeginsDistance < finishDistance && IsAirspaceInScope(item.Airspace))
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// Prohibited, restricted and danger areas always count; CTR/CTA and control zones count
        /// only when their classification is known and not after D in the enum order; every other
        /// type is excluded.
        /// </summary>
        private static bool IsAirspaceInScope(AirspaceEntity airspace)
        {
            switch (airspace.Type)
            {
                case AirspaceType.ProhibitedArea:
                case AirspaceType.RestrictedArea:
                case AirspaceType.DangerArea:
                    return true;
                case AirspaceType.CtrCta:
                case AirspaceType.ControlZone:
                    return airspace.Classification != AirspaceClassification.Unknown && airspace.Classification <= AirspaceClassification.D;
                default:
                    return false;
            }
        }
    }
}
