/*
 * Computes and caches a maximum elevation figure for each grid cell by combining the cell's
 * maximum terrain elevation, its highest spot elevation and its highest obstruction.
 * GetMaximumObstruction turns the cell's south-west corner into an integer key, computes the value
 * on a cache miss and stores it. Change events from the obstruction, spot elevation and terrain
 * sources clear the cache under the same lock that lookups use.
 */
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.Mapping.Managers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garvelix.Aviation.Managers
{
    public class GridMefService
    {
        private readonly ObstructionManager obstructionManager;
        private readonly SpotElevation2Manager spotElevationManager;
        private readonly TerrainElevationProvider terrainElevation;

        /// <summary>
        /// Keyed by GetGridAddress; a cell where no source gave a value holds NaN.
        /// </summary>
        private Dictionary<int, float> maximumObstructions;

        /// <summary>
        /// Guards maximumObstructions against concurrent lookups and clears triggered by change
        /// events.
        /// </summary>
        private object sync = new object();

        public GridMefService(ObstructionManager obstructionManager,
            SpotElevation2Manager spotElevationManager,
            TerrainElevationProvider terrainElevation)
        {
            this.obstructionManager = obstructionManager;
            this.terrainElevation = terrainElevation;
            this.spotElevationManager = spotElevationManager;

            maximumObstructions = new Dictionary<int, float>();

            // A change in any one source empties the whole cache, because every cell's value may
            // depend on all three sources.
            this.obstructionManager.EntitiesChanged += OnDependentItemChanged;
            this.spotElevationManager.EntitiesChanged += OnDependentItemChanged;
            this.terrainElevation.TerrainDataAvailabilityChanged += OnDependentItemChanged;

        }

        public float GetMaximumObstruction(float longitudeSWCornerDegrees, float latitudeSWCornerDegrees)
        {
            float obstruction;
            int address = GetGridAddress(longitudeSWCornerDegrees, latitudeSWCornerDegrees);

            lock (sync)
            {
                if (!maximumObstructions.TryGetValue(address, out obstruction))
                {
                    int t = Environment.TickCount;

                    // The cell spans 1 degree of longitude and 0.5 degree of latitude, starting at
                    // the south-west corner.
                    SphereRegion region = SphereRegion.FromSpan(longitudeSWCornerDegrees, 1.0f,
                        latitudeSWCornerDegrees, latitudeSWCornerDegrees + 0.5f);

                    obstruction = terrainElevation.Srtm30.GetMaximumElevationFeet(region);

                    SpotElevation spotElevation = spotElevationManager.GetHighestSpotElevation(region);

                    // NaN terrain means there is no data, so the spot elevation replaces it;
                    // Math.Max with NaN would return NaN and lose the spot height.
                    if (spotElevation != null)
                        obstruction = float.IsNaN(obstruction) ?
                            spotElevation.ElevationFeet : Math.Max(obstruction, (float)spotElevation.ElevationFeet);

                    // The 300 ft margin is added only to terrain and spot heights, before
                    // obstructions are merged; for example, terrain 1200 and spot 1350 give 1650.
                    if (!float.IsNaN(obstruction))
                        obstruction += 300;

                    Obstruction highestObstruction = obstructionManager.GetHighestObstruction(region);

                    if (highestObstruction != null)
                    {
                        // Obstruction altitude is compared without a margin: 1650 against an 1800
                        // obstruction gives 1800, which is stored as -1800. A cell with no
                        // obstruction keeps a positive value.
                        obstruction = float.IsNaN(obstruction) ?
                            highestObstruction.Altitude : Math.Max(obstruction, highestObstruction.Altitude);

                        // Negative values represent heights above MSL (including terrain)
                        obstruction = -obstruction;
                    }

                    maximumObstructions[address] = obstruction;

                    t = Environment.TickCount - t;
                }
            }

            return obstruction;
        }

        private int GetGridAddress(float longitudeDegrees, float latitudeDegrees)
        {
            // Longitude is rounded to whole degrees and latitude to half degrees, so (-1.0, 51.5)
            // gives (179 * 360) + (103 + 180) = 64723.
            int longitudeInDegrees = (int)Math.Round(longitudeDegrees);
            int latitudeInDegrees2 = (int)Math.Round(latitudeDegrees * 2.0f);

            // This produces a number from 0 to (360 * 360) - 1
            int answer = (longitudeInDegrees + 180) * 360 + (latitudeInDegrees2 + 180);
            return answer;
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
