/*
 * Gives access to two elevation models, Srtm3 and Srtm30, built around one data path and sharing
 * one Int16 array cache. BeginDirectoryChanges and NotifyTerrainDataAvailabilityChanged both close
 * every open tile of both models, and the latter also raises TerrainDataAvailabilityChanged.
 * BeginInterpolatedData builds a per-region InterpolatedTerrainElevationProvider. The point
 * queries read a model directly, and precise values fall back from Srtm3 to Srtm30.
 */
using System;
using Garvelix.Mapping;
using System.IO;
using System.Threading;
using Garvelix.Mapping.Managers;

namespace Garvelix.Aviation.Managers
{
    public class TerrainElevationProvider
    {
        public event EventHandler TerrainDataAvailabilityChanged;

        private string path;
        private Srtm3Dem srtm3;
        private Srtm30Dem srtm30;
        /// <summary>
        /// Passed to both models so they draw their arrays from the same cache.
        /// </summary>
        private ArrayCache<Int16> shortArrayCache;

        public TerrainElevationProvider(string path)
        {
            this.path = path;
            shortArrayCache = new ArrayCache<Int16>();
            srtm3 = new Srtm3Dem(this, shortArrayCache);
            srtm30 = new Srtm30Dem(this, shortArrayCache);
        }

        public string Path
        {
            get { return path; }
        }
        public IDisposable BeginDirectoryChanges()
        {
            var o1 = srtm3.CloseAllTilesAndSuspend();
            var o2 = srtm30.CloseAllTilesAndSuspend();
            // Disposing the returned object disposes the Srtm3 suspension first, then the Srtm30
            // one.
            return new DisposableDirectoryChanges(o1, o2);
        }

        public InterpolatedTerrainElevationProvider BeginInterpolatedData(SphereRegion region, double pixelSpacingNm)
        {
            // Grows the region by one pixel spacing before the blocks are cached.
            var bigger = region.InflateNauticalMiles(pixelSpacingNm);
            return new InterpolatedTerrainElevationProvider(this, bigger, pixelSpacingNm);
        }

        protected virtual void OnTerrainDataAvailabilityChanged(EventArgs e)
        {
            if (TerrainDataAvailabilityChanged != null)
                TerrainDataAvailabilityChanged(this, e);
        }

        public virtual void NotifyTerrainDataAvailabilityChanged()
        {
            // Each empty using closes all tiles and ends the suspension at once, before listeners
            // hear of the change.
            using (srtm3.CloseAllTilesAndSuspend())
            {
            }

            using (srtm30.CloseAllTilesAndSuspend())
            {
            }

            OnTerrainDataAvailabilityChanged(EventArgs.Empty);
        }

        public static int SimplifyElevation(float elevation)
        {
            // NaN maps to 0, and Math.Round rounds halves to even, so 2.5 gives 2 and 3.5 gives 4.
            if (Single.IsNaN(elevation))
                return 0;
            else
                return (int)Math.Round(elevation);
        }

        public float GetMaximumElevationFeet(EarthPosition position)
        {
            // Uses the uninterpolated Srtm30 value.
            return (float)srtm30.GetElevationFeet(position);
        }

        public float GetPreciseElevationFeet(EarthPosition position)
        {
            // NaN from Srtm3 falls back to Srtm30, and the result is still NaN if both lack data.
            float f = (float)srtm3.GetElevationFeet(position);
            if (Single.IsNaN(f))
                f = (float)srtm30.GetElevationFeet(position);
            return f;
        }

        /// <summary>
        /// The terrain elevations sampled along a leg, with the highest terrain within
        /// horizontalClearance either side (see PenetrationCalculation.GetMaximumTerrainElevation).
        /// </summary>
        public EnrouteElevationEntry[] GetTerrainElevationsAlongLeg(CourseBase course, double horizontalClearance, bool precise = false)
        {
            return PenetrationCalculation.GetMaximumTerrainElevation(this, course, 0, horizontalClearance, precise);
        }

        public Srtm3Dem Srtm3
        {
            get { return srtm3; }
        }

        public Srtm30Dem Srtm30
        {
            get { return srtm30; }
        }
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

        #region IDisposable Members

        public void Dispose()
        {
            object1.Dispose();
            object2.Dispose();
        }

        #endregion
    }

    /// <summary>
    /// Holds the monitor on sync from construction until Dispose; Monitor.Exit requires Dispose to
    /// run on the thread that constructed the lock.
    /// </summary>
    class DisposableLock : IDisposable
    {
        private object sync;

        public DisposableLock(object sync)
        {
            this.sync = sync;
            Monitor.Enter(sync);
        }

        public void Dispose()
        {
            Monitor.Exit(sync);
        }
    }
}
