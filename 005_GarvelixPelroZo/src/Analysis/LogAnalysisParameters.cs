/*
 * Turns a flight log into input for the airspace penetration calculation: the track becomes
 * rhumb-line legs between distinct positions, airspace comes from the data manager, no spot
 * entities are supplied, and the altitude at a distance along the route is read from the log.
 */
using System;
using System.Collections.Generic;
using Garvelix.Aviation;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Analysis
{
    class LogAnalysisParameters : PenetrationCalculationParameters
    {
        FlightLog flightLog;
        DataManager dataManager;

        public LogAnalysisParameters(FlightLog flightLog, DataManager dataManager)
            : base(GetFlightLogRoutes(flightLog))
        {
            this.flightLog = flightLog;
            this.dataManager = dataManager;
        }

        public override IEnumerable<AirspaceEntity> InputAirspace
        {
            get { return dataManager.AirspaceManager; }
        }

        /// <summary>
        /// Only airspace is checked along a flown track.
        /// </summary>
        public override IEnumerable<SpotEntity> InputSpotEntities
        {
            get { return new SpotEntity[0]; }
        }

        /// <summary>
        /// Skips any position whose great-circle distance from the previous snapshot is zero, so no
        /// leg has zero length. Example: positions A, A, B, C give legs A–B and B–C. Needs at least
        /// one snapshot; if every position is the same, the result is an empty array.
        /// </summary>
        static RhumbLine[] GetFlightLogRoutes(FlightLog flightLog)
        {
            // we only really want to use the positions, and since the rhumb lines end up 
            // addressed by distance - delta 0 distances can be removed

            List<EarthPosition> positions = new List<EarthPosition>(flightLog.Snapshots.Count);
            positions.Add(flightLog.Snapshots[0].Position);
            for (int i = 1; i < flightLog.Snapshots.Count; i++)
            {
                if (GreatCircle.CalculateDistance(flightLog.Snapshots[i - 1].Position, flightLog.Snapshots[i].Position) > 0)
                {
                    positions.Add(flightLog.Snapshots[i].Position);
                }
            }

            EarthPosition[] positionsArray = positions.ToArray();
            RhumbLine[] lines = new RhumbLine[positionsArray.Length-1];
            for (int i = 0; i < positionsArray.Length - 1; i++)
            {
                lines[i] = new RhumbLine(positionsArray[i], positionsArray[i + 1]);
            }

            return lines;
        }

        /// <summary>
        /// The distance is looked up against the log's great-circle cumulative distances; a NaN
        /// result, whether from a failed lookup or from unrecorded altitudes, is reported as 0.
        /// </summary>
        public override float GetAltitude(double distance)
        {
            double altitude = flightLog.GetAltitudeSnapshot(distance);
            if (Double.IsNaN(altitude)) { altitude = 0; }
            return (float)altitude;
        }
    }
}
