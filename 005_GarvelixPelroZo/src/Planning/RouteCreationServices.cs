/*
 * Builds and extends the selected journey of a trip from user input. A land-away flight either
 * parses a route string into legs or makes direct legs to the destination. A local flight is a
 * circle around a position, and extending adds one turning point at a time. Geometry changes are
 * wrapped between BeginBulkChanges and EndBulkChanges on the journey. Each leg added by
 * ExtendRoute then has its level raised, if needed, to clear the highest terrain, spot elevation
 * and obstruction near it.
 */
using System;

using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.Mapping;

namespace Garvelix.PelroZo.Planning
{
    internal static class RouteCreationServices
    {
        /// <summary>
        /// Requires non-null waypoints and a non-null route; an empty route string builds direct
        /// legs instead of parsing. With editing false, the document is started again and the whole
        /// journey cleared; with editing true, only the geography is cleared, so the journey's
        /// other settings stay.
        /// </summary>
        public static void CreateLandAwayFlight(DocumentManagement documentManagement, Trip trip, DataManager dataManager, NotamBriefingOptions notamBriefingOptions,
            Waypoint fromWaypoint, Waypoint toWaypoint, EarthPosition alternatePosition, Aircraft aircraft, 
            FlightPlanParseParameters parameters, string route, bool editing)
        {
            if (fromWaypoint == null)
            {
                throw new ArgumentNullException("fromWaypoint");
            }

            if (toWaypoint == null)
            {
                throw new ArgumentNullException("toWaypoint");
            }

            if (!editing)
            {
                documentManagement.StartAgain();
            }

            trip.Aircraft = aircraft;
                        
            var journey = trip.SelectedJourney;
            // Bulk changes group the clearing, the start, the legs and the alternate into one
            // update, closed by EndBulkChanges below.
            journey.BeginBulkChanges();
            if (editing)
            {
                journey.ClearGeography();
            }
            else
            {
                journey.Clear();
            }
            journey.Start.SetPosition(fromWaypoint);

            if (route.Length != 0)
            {
                int altitude;
                string err;
                string warn;
                var legs = FlightPlanImporter.ParseFlightPlan(route, dataManager, fromWaypoint.Position, toWaypoint.Position, parameters, out altitude, out err, out warn);

                foreach (var leg in legs)
                {
                    journey.Legs.Add(leg);
                }

                // The parsed altitude only ever raises the journey level: a level of 3000 with a
                // parsed 4500 becomes 4500, while a parsed 2000 leaves 3000.
                if (altitude > journey.Level.GetAltitude(0))
                {
                    journey.Level = VerticalPosition.Altitude(altitude);
                }
            }
            else
            {
                // create easy legs
                if(GreatCircle.CalculateDistance(fromWaypoint.Position, toWaypoint.Position) < 0.1)
                {
                    // When departure and destination are closer than 0.1 by CalculateDistance, two
                    // coordinate turning points 10 from the start on bearings 315 and 45 are
                    // inserted, so the route goes out and back as a triangle rather than a
                    // zero-length leg.
                    journey.Legs.Add(new RhumbLineLeg(new Turningpoint(GreatCircle.CalculatePosition(fromWaypoint.Position, 315, 10), ResolvedWaypointType.Coordinates)));
                    journey.Legs.Add(new RhumbLineLeg(new Turningpoint(GreatCircle.CalculatePosition(fromWaypoint.Position, 45, 10), ResolvedWaypointType.Coordinates)));
                }
                // The destination is always the final leg, whether or not the two extra points
                // were added.
                journey.Legs.Add(new RhumbLineLeg(new Turningpoint(toWaypoint)));
            }

            // An unknown alternate position leaves the alternate untouched here.
            if (alternatePosition != EarthPosition.Unknown)
            {
                journey.Alternate = new RhumbLineLeg(new Turningpoint(alternatePosition, ResolvedWaypointType.Coordinates));
            }
            
            // A failure while ending bulk changes is logged with the departure, destination and
            // route text, then rethrown with throw; so its stack trace is kept.
            try
            {
                journey.EndBulkChanges();
            }
            catch(Exception ex)
            {
                CrashReporter.LogException(ex, "Creating New Route " + fromWaypoint.Position.ToPlainString() + ", " + toWaypoint.Position.ToPlainString() + ", " + route);
                throw;
            }

            // Only reached when the journey was built without an exception.
            documentManagement.NotifyRouteImported();
            ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.PlannedRouteCreateRouteLinear);
        }

        /// <summary>
        /// Starts a new document, sets the local flight around fromPosition, and highlights the
        /// same circle on the map; the radius is passed unchanged to both.
        /// </summary>
        public static void CreateLocalFlight(DocumentManagement documentManagement, PlanningServices planningServices, 
            MapHighlightingService highlightingService, EarthPosition fromPosition, double flyingWithinRadius)
        {
            documentManagement.StartAgain();
            planningServices.SetLocalFlight(fromPosition, flyingWithinRadius);
            highlightingService.RequestHighlight(null, new CircleGeometry(fromPosition, flyingWithinRadius));
            ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.PlannedRouteCreateRouteLocal);
        }

        /// <summary>
        /// Adds waypoint at the end of the journey and returns what changed: the Start when no
        /// start position is set yet, the new Turningpoint when a leg is added, or null when the
        /// waypoint sits at the current end (the start with no legs, else the last leg's finish),
        /// so consecutive duplicates are ignored.
        /// </summary>
        public static object ExtendRoute(Journey journey, DataManager dataManager, Waypoint waypoint, WarningThresholdOptions thresholdOptions, bool copyPreviousLeg)
        {
            if (waypoint == null)
            {
                throw new ArgumentNullException("waypoint");
            }

            if (journey.Start.Position == EarthPosition.Unknown)
            {
                journey.Start.SetPosition(waypoint);
                return journey.Start;
            }

            if (journey.Legs.Count == 0)
            {
                if (waypoint.Position != journey.Start.Position)
                {
                    journey.BeginBulkChanges();
                    var turningpoint = new Turningpoint(waypoint);
                    journey.Legs.Add(new RhumbLineLeg(turningpoint));
                    ApplySensibleCruisingLevels(journey.LastLeg, dataManager, thresholdOptions);
                    journey.EndBulkChanges();

                    return turningpoint;
                }
            }
            else
            {
                if (waypoint.Position != journey.LastLeg.Finish.Position)
                {
                    var turningpoint = new Turningpoint(waypoint);
                    journey.BeginBulkChanges();
                    // With copyPreviousLeg, the new leg is also built from the current last leg,
                    // read before the new leg is added.
                    if (copyPreviousLeg)
                    {
                        journey.Legs.Add(new RhumbLineLeg(turningpoint, journey.LastLeg));
                    }
                    else
                    {
                        journey.Legs.Add(new RhumbLineLeg(turningpoint));
                    }
                    // LastLeg is now the leg just added, so only its level is checked.
                    ApplySensibleCruisingLevels(journey.LastLeg, dataManager, thresholdOptions);
                    // If the route now reaches the alternate's position, the alternate is removed.
                    if (journey.Alternate != null && journey.Alternate.Finish.Position == waypoint.Position)
                    {
                        journey.Alternate = null;
                    }
                    journey.EndBulkChanges();

                    return turningpoint;
                }
            }
            return null;
        }

        /// <summary>
        /// Raises the leg's level to clear the highest ground and obstruction near its course; it
        /// never lowers it.
        /// </summary>
        private static void ApplySensibleCruisingLevels(RhumbLineLeg leg, DataManager dataManager, WarningThresholdOptions thresholdOptions)
        {
            var course = leg.CreateCourse();

            // Always start with enroute elevations because they are indexed - polygons takes a while
            var tes = dataManager.TerrainElevation.GetTerrainElevationsAlongLeg(course, thresholdOptions.HorizontalTerrainClearance);

            // First calculate the highest terrain elevation
            float highestTerrain = 0;
            // Starts at 0, so with no elevation data the terrain term is just the vertical
            // clearance.
            foreach (var t in tes)
            {
                highestTerrain = Math.Max(highestTerrain, t.MaximumElevation);
            }

            // The polygon is built with twice the horizontal terrain clearance and limits which
            // spot elevations and obstructions count.
            var polygon = PenetrationCalculation.CreateRoutePolygon(course, thresholdOptions.HorizontalTerrainClearance * 2, false);

            // Then the highest spot elevations
            foreach (var spot in dataManager.SpotElevationManager)
            {
                // The cheap height comparison runs first, so the containment test runs only for
                // spots that would raise the maximum.
                if (spot.ElevationFeet > highestTerrain && polygon.ContainsPosition(spot.Position))
                {
                    highestTerrain = Math.Max(highestTerrain, (float) spot.ElevationFeet);
                }
            }

            // Next check obstructions
            float highestObstruction = 0;
            foreach (var o in dataManager.ObstructionManager)
            {
                if (o.AltitudeFeet > highestObstruction && polygon.ContainsPosition(o.Position))
                {
                    highestObstruction = o.AltitudeFeet;
                }
            }

            // Apply some rounding to both then the clearance
            float terrainElevation = (float)Math.Ceiling(highestTerrain / 100) * 100 + (float)thresholdOptions.VerticalTerrainClearance;
            // Both values round up to the next 100 before clearance is added: terrain 1234 gives
            // ceil(12.34) = 13, so 1300 plus a clearance of 1000 is 2300. No obstruction gives 0
            // plus the obstacle clearance.
            float obstructionElevation = (float)Math.Ceiling(highestObstruction / 100) * 100 + (float)thresholdOptions.VerticalObstacleClearance;

            // And finally take the highest and see if we're lower
            float maxElevation = Math.Max(terrainElevation, obstructionElevation);
            // Only raises: in that example a leg at 2000 becomes 2300, while a leg at 3000 stays.
            if (leg.EffectiveLevel.GetAltitude(0) < maxElevation)
            {
                leg.Level = VerticalPosition.Altitude((int)maxElevation);
            }
        }
    }
}
