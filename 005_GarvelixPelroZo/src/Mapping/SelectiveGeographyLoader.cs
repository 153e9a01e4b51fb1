/*
 * Keeps one background loader of regional geography running for an enlarged area around the
 * current map view, and swaps its results into the data manager's shape and point geography
 * managers when it finishes. Map view requests arrive through AdviseMapClippingRegion, while chart
 * changes and the end of background loading also start reloads. Each reload runs under syncObject:
 * it cancels and unsubscribes the previous loader, then starts a new one on the thread pool.
 * Reloads are dropped until the data manager first reports background loading finished, and while
 * a print job is active. LoadSync instead runs a loader on the calling thread.
 */
namespace Garvelix.PelroZo.Mapping
{
	using System;
	using System.Collections.Generic;

	using System.Web;

	using Garvelix.Aviation;
	using Garvelix.Aviation.Loaders;
	using Garvelix.Mapping;

	internal class SelectiveGeographyLoader
	{
		private DataManager dataManager;

		private SphereRegion clippingRegion;
		/// <summary>
		/// NaN means no scale chosen yet, so the reuse check in AdviseMapClippingRegion fails and
		/// the first request always stores a region and reloads.
		/// </summary>
		private float scale = float.NaN;
		private object syncObject;

		/// <summary>
		/// Stays false until background loading is reported stopped; TriggerReload does nothing
		/// before then, and nothing here clears it again.
		/// </summary>
		private bool ready;
		/// <summary>
		/// True between BeginPrintJob and EndPrintJob; TriggerReload returns early while it is set.
		/// </summary>
		private bool printing;

		/// <summary>
		/// The in-flight background loader, or null; it is replaced or cleared only while
		/// syncObject is held.
		/// </summary>
		private RegionalGeographyLoader loader;

		/// <summary>
		/// Packages from the last finished load, kept so PushNewGeography can remove them from the
		/// managers before adding the next result.
		/// </summary>
		private EntityPackage<GeographyEntity> loadedShapeGeography;
		private EntityPackage<PointGeography> loadedPointGeography;

		public SelectiveGeographyLoader(DataManager dataManager)
		{
			this.dataManager = dataManager;
			dataManager.BackgroundLoadingStatusChanged += OnBackgroundLoadingStatusChanged;
			dataManager.ChartsChanged += OnChartsChanged;

			this.syncObject = new object();
		}

		private void OnChartsChanged(object sender, EventArgs e)
		{
			if (!this.clippingRegion.IsEmpty)
				this.TriggerReload();
		}

		private void OnBackgroundLoadingStatusChanged(object sender, EventArgs e)
		{
			// Only the first report of loading having stopped matters; after ready is set, later
			// status changes fall through.
			if (!this.ready && !this.dataManager.IsBackgroundLoading)
			{
				this.ready = true;

				if (!clippingRegion.IsEmpty)
					this.TriggerReload();
			}
		}

		/// <summary>
		/// The requested scale is snapped to a fixed zoom step before comparison, so pans inside
		/// the buffered region at the same step cost no reload. The region and scale are stored
		/// even if TriggerReload then returns early, so the later ready or end-of-print reload uses
		/// them.
		/// </summary>
		public void AdviseMapClippingRegion(SphereRegion mapClippingRegion, double scale)
		{
			// If the clipping region buffer already covers this request - do nothing...
			if (!this.clippingRegion.IsEmpty && !float.IsNaN(this.scale) && this.clippingRegion.Contains(mapClippingRegion) && this.GetNextLargestScale(scale) == this.scale)
				return;

			this.clippingRegion = this.MakeEnlargedClippingRegion(mapClippingRegion);
			this.scale = this.GetNextLargestScale(scale);
			this.TriggerReload();
		}

		/// <summary>
		/// Scans FixedZoomSizes from the last entry backwards and returns the first entry that is
		/// at most the scale or at most 50000. With entries ending 50000, 100000, 250000: scale
		/// 120000 gives 100000, and scale 20000 reaches 50000 and returns it, because entries at or
		/// below 50000 act as a floor.
		/// </summary>
		private float GetNextLargestScale(double scale)
		{
			double[] fixedZoomValues = MapScaleUtilities.FixedZoomSizes;

			for (int i = fixedZoomValues.Length - 1; i >= 0; --i)
			{
				if ((fixedZoomValues[i] <= scale) || (fixedZoomValues[i] <= 50000))
					return (float)fixedZoomValues[i];
			}

			// Reached only when every entry exceeds both the scale and 50000.
			return (float)fixedZoomValues[0];
		}

		private void TriggerReload(bool raiseMapDataChangedEvent = true)
		{
			if (!this.ready || this.printing)
				return;

			// Cancel-and-replace happens under the same lock as BeginPrintJob, so a print job
			// cannot interleave with a loader being swapped.
			lock (this.syncObject)
			{
				this.CancelCurrentLoad();

				this.loader = this.CreateGeographyLoader(this.clippingRegion, this.scale, raiseMapDataChangedEvent);

				// Null when no charts are loaded; then nothing loads and the geography already
				// pushed stays in place.
				if (this.loader != null)
					System.Threading.Tasks.Task.Run(this.loader.Go);
			}
		}

		private void CancelCurrentLoad()
		{
			if (this.loader != null)
			{
				// Unsubscribing before Cancel stops a cancelled loader that still completes from
				// pushing its stale geography.
				this.loader.FinishedLoading -= OnLoaderFinished;
				this.loader.Cancel();
				this.loader = null;
			}
		}

		public void BeginPrintJob()
		{
			// Set before taking the lock, so any TriggerReload that starts afterwards returns
			// early instead of launching a new loader.
			this.printing = true;

			lock (this.syncObject)
			{
				this.CancelCurrentLoad();
			}
		}

		/// <summary>
		/// The loader is not stored in this.loader, so it cannot be cancelled, but it is subscribed
		/// through CreateGeographyLoader, so its result replaces the pushed packages like a
		/// background load, without raising the map data changed event.
		/// </summary>
		public void LoadSync(SphereRegion clippingRegion, float scale)
		{
			RegionalGeographyLoader loader = this.CreateGeographyLoader(clippingRegion, scale, false);

			if (loader != null)
				loader.Go();
		}

		public void EndPrintJob()
		{
			this.printing = false;

			if (!this.clippingRegion.IsEmpty)
				this.TriggerReload(false);
		}

		private RegionalGeographyLoader CreateGeographyLoader(SphereRegion clippingRegion, float scale, bool raiseMapDataChangedEvent)
		{
			// Takes a list copy of the currently loaded charts for the loader.
			List<LoadedChartFile> activeCharts = new List<LoadedChartFile>(this.dataManager.ChartLoader.GetLoadedCharts());
			if (activeCharts.Count == 0)
				return null;

			ChartLoadingEnvironment chartLoadingEnvironment = new ChartLoadingEnvironment();
			RegionalGeographyLoader loader = new RegionalGeographyLoader(clippingRegion, activeCharts, scale, chartLoadingEnvironment, raiseMapDataChangedEvent);
			loader.FinishedLoading += this.OnLoaderFinished;
			return loader;
		}

		/// <summary>
		/// Runs on the loader's thread. Old packages are removed before new ones are added, and
		/// either package may be null. The post-load tasks are queued to the host so they run on
		/// the foreground thread.
		/// </summary>
		private void PushNewGeography(GeographyEntityEventArgs e)
		{
			if (this.loadedShapeGeography != null)
				this.dataManager.GeographyManager.RemovePackage(this.loadedShapeGeography, true);

			if (this.loadedPointGeography != null)
				this.dataManager.PointGeographyManager.RemovePackage(this.loadedPointGeography, true);

			this.loadedShapeGeography = e.ShapeGeography;
			this.loadedPointGeography = e.PointGeography;

			if (this.loadedShapeGeography != null)
				this.dataManager.GeographyManager.AddPackage(this.loadedShapeGeography, true);

			if (this.loadedPointGeography != null)
				this.dataManager.PointGeographyManager.AddPackage(this.loadedPointGeography, true);

			this.dataManager.Host.EnqueueOperation(new Action(delegate()
			{
				// Must be run on the foreground thread
				this.dataManager.GeographyManager.PerformPostPackageLoadTasksForegroundThread();
				this.dataManager.PointGeographyManager.PerformPostPackageLoadTasksForegroundThread();
				this.dataManager.WaypointManager.TownManager.PerformPostPackageLoadTasksForegroundThread();

				if (e.RaiseMapDataChangedEvent)
					this.dataManager.MapData.RaiseMappedEntitiesChanged();
			}));
		}

		private void OnLoaderFinished(object sender, GeographyEntityEventArgs e)
		{
			this.PushNewGeography(e);
		}

		/// <summary>
		/// Example: longitude start 10, span 5 becomes start 5, span 15; latitude 40 to 50 becomes
		/// 30 to 60. Latitude is clamped to plus or minus 90, longitude is not wrapped.
		/// </summary>
		private SphereRegion MakeEnlargedClippingRegion(SphereRegion region)
		{
			// Triple the window region in longitude
			SphereRegion sr = region;
			sr.LongitudeStart -= sr.LongitudeSpan;
			sr.LongitudeSpan *= 3;

			double latitudeStep = sr.LatitudeSpan;
			sr.FurthestSouth = Math.Max(sr.FurthestSouth - latitudeStep, -90);
			sr.FurthestNorth = Math.Min(sr.FurthestNorth + latitudeStep, 90);

			return sr;
		}

		/// <summary>
		/// Determines whether the file can be loaded selectively.
		/// </summary>
		public static bool CanBeLoadedSelectively(string filename)
		{
			// Case-insensitive match on the ".SKG" suffix only.
			return filename.EndsWith(".SKG", StringComparison.InvariantCultureIgnoreCase);
		}
	}
}
