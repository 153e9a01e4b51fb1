using System;
using System.Collections.Generic;
using System.Linq;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Analysis;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// Represents the parameters for an analysis of a <see cref="SavedFlightLog"/>.
	/// </summary>
	internal class LogAnalysisParameters : PenetrationCalculationParameters
	{
		private DataManager dataManager;
		private SavedFlightLog flightLog;
		
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="flightLog">The flight log to calculate.</param>
		/// <param name="dataManager">The data manager to use to calculate obstacles/airspace.</param>
		public LogAnalysisParameters(SavedFlightLog flightLog, DataManager dataManager)
		{
			this.flightLog = flightLog;
			this.dataManager = dataManager;
			
			RhumbLine[] lines = GetFlightLogRoutes(flightLog);
			this.Legs = lines;
		}
		
		/// <summary>
		/// Gets the airspace which form input to the calculation.
		/// </summary>
		public override IEnumerable<AirspaceEntity> InputAirspace
		{
			get { return this.dataManager.AirspaceManager; }
		}
		
		/// <summary>
		/// Gets the spot entities which form input to the calculation.
		/// </summary>
		public override IEnumerable<SpotEntity> InputSpotEntities
		{
			get
			{
				return GetAllSpotEntities(this.dataManager);
			}
		}
		
		/// <summary>
		/// Whether to expand terrain elevations.
		/// </summary>
		public override bool ExpandTerrainElevations
		{
			get { return false; }
		}

		/// <summary>
		/// Gets the altitude along the flight log at the specified distance.
		/// </summary>
		/// <param name="distance">The distance.</param>
		/// <returns>The altitude at that distance.</returns>
		public override float GetAltitude(double distance)
		{
			int startIndex;
			int endIndex;
			NewFlightLogSnapshot start;
			NewFlightLogSnapshot end;
			double interpolationAmount;

			bool result = this.flightLog.GetSnapshotFromDistance(distance, out startIndex, out endIndex, out start, out end, out interpolationAmount);

			if(!result)
			{
				// Distances outside the log give an altitude of 0.
				return 0;
			}

			double value = (end.Altitude - start.Altitude) * interpolationAmount + start.Altitude;

			// If either end altitude is NaN, the nearest earlier snapshot with a known altitude is
			// used, otherwise 0.
			if(double.IsNaN(value))
			{
				for(int i = startIndex; i >= 0; i--)
				{
					if(!float.IsNaN(this.flightLog.Snapshots[i].Altitude))
					{
						return this.flightLog.Snapshots[i].Altitude;
					}
				}
				return 0;
			}

			return (float)value;

		}
		
		/// <summary>
		/// Consecutive positions that are the same (zero distance apart) are dropped, so no leg has
		/// zero length. The log must have at least one snapshot.
		/// </summary>
		private static RhumbLine[] GetFlightLogRoutes(SavedFlightLog flightLog)
		{
			List<EarthPosition> positions = new List<EarthPosition>(flightLog.Snapshots.Count);
			positions.Add(flightLog.Snapshots[0].Position);

			for(int i = 1; i < flightLog.Snapshots.Count; i++)
			{
				if(GreatCircle.CalculateDistance(flightLog.Snapshots[i - 1].Position, flightLog.Snapshots[i].Position) > 0)
				{
					positions.Add(flightLog.Snapshots[i].Position);
				}
			}
			
			EarthPosition[] positionsArray = positions.ToArray();
			// N distinct positions give N - 1 legs, so a log that never moves gives an empty
			// array.
			RhumbLine[] lines = new RhumbLine[positionsArray.Length - 1];
			for(int i = 0; i < positionsArray.Length - 1; i++)
			{
				lines[i] = new RhumbLine(positionsArray[i], positionsArray[i + 1]);
			}
			return lines;
		}
	}
}
