/*
 * Turns a planned journey into penetration inputs. The route is padded with a short buffer leg
 * before the start, running back along the first leg's reversed track, and one after the final leg
 * or alternate, extending its track. Routes therefore holds the lead-in buffer, each journey leg,
 * the alternate if there is one, then the lead-out buffer. Planned levels are stored one per
 * journey leg and alternate, so route index i maps to level i - 1. GetAltitude uses the journey's
 * flight model where it reaches and falls back to those planned levels.
 */
using Garvelix.Mapping;
using System;
using System.Collections.Generic;

namespace Garvelix.Aviation
{
    public class PlannedRouteParameters : PenetrationCalculationParameters
    {
        public PlannedRouteParameters(Journey journey, IEnumerable<AirspaceEntity> inputAirspace, DataManager dataManager)
            : base(GetRhumbLineRoutes(journey))
        {
            this.inputAirspace = inputAirspace;
            this.dataManager = dataManager;
            // Sized for the legs plus one slot for the alternate, and filled from AllLegs in
            // order.
            this.plannedVerticalPositions = new VerticalPosition[journey.Legs.Count + (journey.HasAlternate ? 1 : 0)];
            int count = 0;
            foreach (RhumbLineLeg leg in journey.AllLegs)
            {
                this.plannedVerticalPositions[count++] = leg.EffectiveLevel;
            }
            this.hasAlternate = journey.HasAlternate;
            this.verticalNavigation = journey.Model;
            if (Routes.Length > 0)
            {
                // Read from the first and last routes, which are the buffer legs. The lead-in
                // length is later used to shift distances between route measure and journey
                // measure.
                this.startBufferDistance = Routes[0].Distance;
                this.finishBufferDistance = Routes[Routes.Length - 1].Distance;
            }
        }

        public override IEnumerable<SpotEntity> InputSpotEntities
        {
            get { return GetAllSpotEntities(this.dataManager); }
        }

        /// <summary>
        /// Route distances start at the lead-in buffer, so they are shifted to journey distance
        /// before the flight model is asked. With a buffer of 2, route distance 12 is journey
        /// distance 10, and route distance 1 gives 0. Past the model's end, the leg is found in
        /// route measure and its planned level's GetAltitude(0) is used. The lead-out buffer's
        /// index falls outside the level range, so it also gives 0.
        /// </summary>
        public override float GetAltitude(double distance)
        {
            if (distance < this.StartBufferDistance)
                return 0;

            distance = distance - this.StartBufferDistance;

            if (verticalNavigation != null && distance <= verticalNavigation.TotalDistance)
            {
                return (float)verticalNavigation.GetAltitudeFromDistance(distance);
            }

            double distanceAlongLeg;
            CourseBase leg = GetLegFromDistance(distance + StartBufferDistance, out distanceAlongLeg);
            if (leg == null)
                return 0;

            int legIndex = Array.IndexOf(Routes, leg);
            if (legIndex >= 1 && legIndex < plannedVerticalPositions.Length + 1)
                return plannedVerticalPositions[legIndex - 1].GetAltitude(0);

            return 0;
        }

        public override IEnumerable<AirspaceEntity> InputAirspace
        {
            get { return this.inputAirspace; }
        }

        /// <summary>
        /// Takes 2% of the journey's total distance, limited to the range 1..5. For example, 100
        /// gives 2, 20 gives 0.4 raised to 1, and 400 gives 8 cut to 5.
        /// </summary>
        public static double GetBufferDistance(double totalDistance)
        {
            double distance = totalDistance * 0.02;
            distance = Math.Min(distance, 5);
            distance = Math.Max(distance, 1);

            return distance;
        }

        /// <summary>
        /// A journey with no legs or zero total distance gives no routes. Each buffer uses the same
        /// course type as the leg it attaches to, so a great-circle leg gets a great-circle buffer.
        /// </summary>
        private static CourseBase[] GetRhumbLineRoutes(Journey journey)
        {
            if (journey.Legs.Count == 0 || journey.TotalDistance == 0)
                return new RhumbLine[0];

            var distance = GetBufferDistance(journey.TotalDistance);

            var referenceLines = new List<CourseBase>(journey.Legs.Count + 3);
            if (journey.Legs[0].CourseType == CourseType.RhumbLine)
                referenceLines.Add(new RhumbLine(RhumbLine.CalculatePosition(journey.Start.Position, journey.Legs[0].Track - 180, distance),
                    journey.Start.Position));
            else
                referenceLines.Add(new GreatCircle(GreatCircle.CalculatePosition(journey.Start.Position, journey.Legs[0].Track - 180, distance),
                    journey.Start.Position));

            foreach (var leg in journey.Legs)
                referenceLines.Add(leg.CreateCourse());

            if (journey.HasAlternate)
                referenceLines.Add(journey.Alternate.CreateCourse());

            var lastLeg = journey.HasAlternate ? journey.Alternate : journey.Legs[journey.Legs.Count - 1];
            if (lastLeg.CourseType == CourseType.RhumbLine)
                referenceLines.Add(new RhumbLine(lastLeg.Finish.Position, RhumbLine.CalculatePosition(lastLeg.Finish.Position, lastLeg.Track, distance)));
            else
                referenceLines.Add(new GreatCircle(lastLeg.Finish.Position, GreatCircle.CalculatePosition(lastLeg.Finish.Position, lastLeg.Track, distance)));

            return referenceLines.ToArray();
        }

        /// <summary>
        /// Uses the same index shift as GetAltitude. The buffer legs, and any course not found in
        /// Routes, give VerticalPosition.Invalid.
        /// </summary>
        public VerticalPosition GetVerticalPosition(CourseBase leg)
        {
            var index = Array.IndexOf(Routes, leg);
            if (index >= 1 && index < plannedVerticalPositions.Length + 1)
                return this.plannedVerticalPositions[index - 1];

            return VerticalPosition.Invalid;
        }

        public double StartBufferDistance
        {
            get { return this.startBufferDistance; }
        }

        public double FinishBufferDistance
        {
            get { return this.finishBufferDistance; }
        }

        public bool HasAlternate
        {
            get { return this.hasAlternate; }
        }

        public VerticalPosition[] Levels
        {
            get { return this.plannedVerticalPositions; }
        }

        public FlightModel VerticalNavigation
        {
            get { return this.verticalNavigation; }
        }

        private DataManager dataManager;
        private IEnumerable<AirspaceEntity> inputAirspace;
        private VerticalPosition[] plannedVerticalPositions;
        private bool hasAlternate;
        private FlightModel verticalNavigation;
        private double startBufferDistance;
        private double finishBufferDistance;

    }
}
