/*
 * Answers terrain elevation queries in feet from two models, Srtm3Dem and Srtm30Dem, each
 * constructed with this provider. Point lookups try Srtm3 first and fall back to Srtm30 on NaN.
 * Region work goes through InterpolatedTerrainElevationProvider, which picks a detail level from
 * the pixel spacing and caches a block of one or both models up front. Directory changes are
 * bracketed by suspending both models at once.
 */
using System;
using Garvelix.Mapping;

namespace Garvelix.Aviation.Managers
{
	public class TerrainElevationProvider
	{
		private string path;
		private Srtm3Dem srtm3;
		private Srtm30Dem srtm30;

		public event EventHandler TerrainDataAvailabilityChanged;

		public TerrainElevationProvider(string path)
		{
			this.path = path;
			this.srtm3 = new Srtm3Dem(this);
			this.srtm30 = new Srtm30Dem(this);
		}

		public string Path { get { return path; } }

		/// <summary>
		/// Both models close their tiles before this returns. The caller must dispose the result
		/// when finished, which disposes the Srtm3 suspension and then the Srtm30 one.
		/// </summary>
		public IDisposable BeginDirectoryChanges()
		{
			var d1 = srtm3.CloseAllTilesAndSuspend();
			var d2 = srtm30.CloseAllTilesAndSuspend();
			return new DisposableDirectoryChanges(d1, d2);
		}

		public InterpolatedTerrainElevationProvider BeginInterpolatedData(SphereRegion region, double pixelSpacingNm)
		{
			// The region handed to the caches is widened by pixelSpacingNm, so the cached blocks
			// cover more than the requested area.
			region = region.InflateNauticalMiles(pixelSpacingNm);
			return new InterpolatedTerrainElevationProvider(this, region, pixelSpacingNm);
		}

		protected virtual void OnTerrainDataAvailabilityChanged(EventArgs e)
		{
			if (TerrainDataAvailabilityChanged != null)
				TerrainDataAvailabilityChanged(this, e);
		}

		public virtual void NotifyTerrainDataAvailabilityChanged()
		{
			// Each using block takes a model's suspension handle and disposes it at once, so both
			// models have dropped their open tiles before subscribers hear of the change; the
			// counter only gives each using statement a body.
			int dumb = 0;
			using (srtm3.CloseAllTilesAndSuspend()) dumb += 1;
			using (srtm30.CloseAllTilesAndSuspend()) dumb += 1;
			OnTerrainDataAvailabilityChanged(EventArgs.Empty);
		}

		/// <summary>
		/// NaN becomes 0, and other values round with Math.Round's default round-half-to-even, so
		/// 12.5 gives 12 and 13.5 gives 14.
		/// </summary>
		public static int SimplifyElevation(float elevation)
		{
			if (float.IsNaN(elevation))
				return 0;
			else
				return (int)Math.Round(elevation);
		}

		public float GetMaximumElevationFeet(EarthPosition position)
        {
			return (float)srtm30.GetElevationFeet(position);
        }

		public float GetPreciseElevationFeet(EarthPosition position)
		{
            float elevation = (float)srtm3.GetElevationFeet(position);
            if (float.IsNaN(elevation))
				elevation = (float)srtm30.GetElevationFeet(position);
			return elevation;
		}

		public Srtm3Dem Srtm3 { get { return srtm3; } }
		public Srtm30Dem Srtm30 { get { return srtm30; } }
	}

    class DisposableDirectoryChanges : IDisposable
    {
        public IDisposable object1;
        public IDisposable object2;

        public DisposableDirectoryChanges(IDisposable object1, IDisposable object2)
        {
            this.object1 = object1;
            this.object2 = object2;
        }

        public void Dispose()
        {
            object1.Dispose();
            object2.Dispose();
        }
    }

    class DisposableLock : IDisposable
    {
        private object sync;

        public DisposableLock(object sync)
        {
            this.sync = sync;
            System.Threading.Monitor.Enter(sync);
        }

        public void Dispose()
        {
            System.Threading.Monitor.Exit(sync);
        }
    }

    public class InterpolatedTerrainElevationProvider
	{
		private TerrainElevationProvider provider;
		private int detailLevel;
		private Srtm30CachedBlock srtm30cache;
		private Srtm3CachedBlock srtm3cache;

		/// <summary>
		/// Level 3 needs a spacing under 0.2 nm and an installed Srtm3 tile at the region centre;
		/// otherwise a spacing under 0.5 gives level 2 and the rest give level 1. For example, 0.1
		/// with the tile gives 3, 0.1 without it gives 2, and 0.6 gives 1. Only level 3 caches an
		/// Srtm3 block, while the Srtm30 block is cached at every level.
		/// </summary>
		internal InterpolatedTerrainElevationProvider(TerrainElevationProvider provider, SphereRegion region, double pixelSpacingNm)
		{
			this.provider = provider;

			if (pixelSpacingNm < 0.2 && provider.Srtm3.IsTileInstalled(region.Centre))
                detailLevel = 3;
            else if (pixelSpacingNm < 0.5)
                detailLevel = 2;
            else
                detailLevel = 1;

			if (detailLevel == 3)
				srtm3cache = provider.Srtm3.CacheBlock(region);
			
			srtm30cache = provider.Srtm30.CacheBlock(region);
		}

		public int DetailLevel { get { return detailLevel; } }

		public float GetTerrainElevation(EarthPosition position)
		{
			// At level 3 a NaN from Srtm3 is returned as is when the Srtm3 tile at that position
			// is installed. If the tile is missing, the method falls through to interpolated
			// Srtm30. Level 1 reads uninterpolated Srtm30 values.
			if (detailLevel >= 3)
			{
				//Convert to feet

				float interpolated = (float)srtm3cache.GetInterpolatedElevationFeet(position);

                //Check if it's of use
                if (!float.IsNaN(interpolated))
                    return interpolated;

                //If the interpolated value is NaN, check if the tile is installed
                if (provider.Srtm3.IsTileInstalled(position))
                    return interpolated; //if it is, the interpolated value is of use
			}

            if (detailLevel >= 2)
            {
                return (float)srtm30cache.GetInterpolatedElevationFeet(position);

            }
            else
                return (float)srtm30cache.GetElevationFeet(position);
		}
	}
}
