/*
 * Works out a maximum elevation figure for each grid cell and caches it by grid address. For each
 * cell it takes the higher of the SRTM30 terrain maximum and the highest spot elevation, adds a
 * 300 ft margin, and then weighs in the highest obstruction. The obstruction, spot elevation and
 * terrain sources each raise change events that empty the cache, so the next request recomputes.
 * One lock guards the dictionary during lookup, calculation and clearing.
 */
namespace Garvelix.Aviation.Managers
{
	using System;
	using System.Collections.Generic;
	using Garvelix.Mapping;

	public class GridMefService
	{
		private ObstructionManager obstructionManager;
		private SpotElevation2Manager spotElevationManager;
		private TerrainElevationProvider terrainElevation;

		private Dictionary<int, float> maximumObstructions;
		private object sync = new object();

		public GridMefService(ObstructionManager obstructionManager, SpotElevation2Manager spotElevationManager, TerrainElevationProvider terrainElevation)
		{
			this.obstructionManager = obstructionManager;
			this.terrainElevation = terrainElevation;
			this.spotElevationManager = spotElevationManager;

			maximumObstructions = new Dictionary<int, float>();

			this.obstructionManager.EntitiesChanged += this.OnDependentItemChanged;
			this.spotElevationManager.EntitiesChanged += this.OnDependentItemChanged;
			this.terrainElevation.TerrainDataAvailabilityChanged += this.OnDependentItemChanged;
		}

		public float GetMaximumObstruction(float longitudeSWCornerDegrees, float latitudeSWCornerDegrees)
		{
			float result;
			int address = GetGridAddress(longitudeSWCornerDegrees, latitudeSWCornerDegrees);

			// The lock covers the whole calculation, terrain file reads included, so requests for
			// uncached cells run one at a time.
			lock (sync)
			{
				if (!maximumObstructions.TryGetValue(address, out result))
				{
					int time = Environment.TickCount;

					// Calculate the region as a 1 degree longitude across and half a degree latitude down, since the maximum obstruction
					// is stored at 0.5 degree granularity
					SphereRegion region = SphereRegion.FromSpan(longitudeSWCornerDegrees, 1, latitudeSWCornerDegrees, latitudeSWCornerDegrees + 0.5f);

					// NaN when no terrain tile has data for the region.
					result = terrainElevation.Srtm30.GetMaximumElevationFeet(region);

					SpotElevation spotElevation = spotElevationManager.GetHighestSpotElevation(region);

					if (spotElevation != null)
					{
						result = float.IsNaN(result) ? spotElevation.ElevationFeet : Math.Max(result, spotElevation.ElevationFeet);
					}

					// Only the terrain and spot heights get the 300 ft margin; an obstruction
					// altitude is compared against the padded value and is used unpadded.
					if (!float.IsNaN(result))
					{
						result += 300f;
					}

					Obstruction obstruction = obstructionManager.GetHighestObstruction(region);

					if (obstruction != null)
					{
						result = float.IsNaN(result) ? (float)obstruction.Altitude : Math.Max(result, obstruction.Altitude);
						// Whenever an obstruction is found, the stored figure is negated, so its
						// sign tells callers that the cell holds one.
						result = -result;
					}

					// NaN is cached too, so a cell without data is not recomputed until a change
					// event clears the cache.
					maximumObstructions[address] = result;

					time = Environment.TickCount - time;
				}
			}

			return result;
		}

		private int GetGridAddress(float longitudeDegrees, float latitudeDegrees)
		{
			// Rounds the longitude to the nearest integer and the latitude to the nearest half degree
			// to get the grid number of the cell holding the maximum obstruction.
			int longitudeRounded = (int)Math.Round(longitudeDegrees);
			// Example: longitude 3.4 and latitude 51.3 give 3 and 103 (half-degree steps), so (3 +
			// 180) × 360 + (103 + 180) = 66163.
			int latitudeRounded = (int)Math.Round(latitudeDegrees * 2);
			int longitudeNumber = (longitudeRounded + 180) * 360;
			int latitudeNumber = latitudeRounded + 180;
			int result = longitudeNumber + latitudeNumber;

			return result;
		}

		private void OnDependentItemChanged(object sender, EventArgs e)
		{
			lock (sync)
			{
				ClearCache();
			}
		}

		private void ClearCache()
		{
			maximumObstructions.Clear();
		}
	}
}
