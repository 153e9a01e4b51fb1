/*
 * Picks how fine the terrain data for one map region and pixel spacing should be, and keeps cached
 * Srtm3 and Srtm30 blocks for that region until it is disposed. GetTerrainElevation reads the
 * finest cached level and falls back to Srtm30.
 */
using System;
using Garvelix.Mapping;

namespace Garvelix.Aviation.Managers
{
    public class InterpolatedTerrainElevationProvider : IDisposable
    {
        private TerrainElevationProvider provider;
        private int detailLevel;
        private Srtm30CachedBlock srtm30cache;
        private Srtm3CachedBlock srtm3cache;

        internal InterpolatedTerrainElevationProvider(TerrainElevationProvider provider, SphereRegion region, double pixelSpacingNm)
        {
            this.provider = provider;

            // Level 3 needs a spacing under 0.2 NM and an Srtm3 tile at the region centre; 0.1
            // with no tile gives level 2, and 0.7 gives level 1.
            if (pixelSpacingNm < 0.2 && provider.Srtm3.IsTileInstalled(region.Centre))
                detailLevel = 3;
            else if (pixelSpacingNm < 0.5)
                detailLevel = 2;
            else
                detailLevel = 1;

            // srtm3cache stays null below level 3, hence the null check in Dispose.
            if (detailLevel == 3)
                srtm3cache = provider.Srtm3.CacheBlock(region);

            srtm30cache = provider.Srtm30.CacheBlock(region);
        }

        public int DetailLevel
        {
            get { return detailLevel; }
        }

        #region IDisposable Members

        public void Dispose()
        {
            if (srtm3cache != null)
                srtm3cache.Dispose();

            if (srtm30cache != null)
                srtm30cache.Dispose();
        }

        #endregion

        public float GetTerrainElevation(EarthPosition position)
        {
            if (detailLevel >= 3)
            {
                float srtm = (float)srtm3cache.GetInterpolatedElevationFeet(position);

                if (!Single.IsNaN(srtm))
                    return srtm;

                // Where the Srtm3 tile exists, its NaN is returned as is; only positions without a
                // tile fall back to Srtm30.
                if (provider.Srtm3.IsTileInstalled(position))
                    return srtm;
            }

            if (detailLevel >= 2)
                return (float)srtm30cache.GetInterpolatedElevationFeet(position);
            else
                return (float)srtm30cache.GetElevationFeet(position);
        }
    }
}
