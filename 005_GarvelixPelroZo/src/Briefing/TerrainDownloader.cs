/*
 * Feeds terrain tile downloads to an idle file downloader, one missing one-degree tile each time
 * it asks for work. Map renders at a scale of 750000 or less, switching automatic download on, and
 * replacing the journey each record what to check and call NotifyChange. OnFishForJobs then scans
 * the last recorded map view before the selected journey. A DownloadTerrainJob fetches one zipped
 * tile, extracts it to the charts folder, checks its size, clears cached low-resolution terrain
 * for that square and reports the new terrain data.
 */
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.PelroZo.IO;
using Garvelix.PelroZo.Mapping;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;

namespace Garvelix.PelroZo.Briefing
{
	internal class TerrainDownloader
	{
		private IdleFileDownloader downloader;
		private TerrainDownloaderOptions options;
		private TerrainElevationProvider terrainElevation;
		private MapView mapView;
		private Trip trip;
		private TerrainTileDiskCache diskCache;
		private PortableProjection checkMapProjection;
		/// <summary>
		/// Set when the journey is replaced, and cleared only once a scan finds no missing tile
		/// near it.
		/// </summary>
		private bool pendingTripCheck;

		public TerrainDownloader(IdleFileDownloader downloader, TerrainDownloaderOptions options, TerrainElevationProvider terrainElevation, MapView mapView, Trip trip, TerrainTileDiskCache diskCache)
		{
			this.downloader = downloader;
			this.options = options;
			this.terrainElevation = terrainElevation;
			this.mapView = mapView;
			this.trip = trip;
			this.diskCache = diskCache;
			downloader.FishForJobs += OnFishForJobs;
			options.OptionsChanged += OnOptionsChanged;
			mapView.Renderer.AfterRender += OnAfterMapRender;
			trip.SelectedJourneyChanged += OnSelectedJourneyChanged;
		}

		/// <summary>
		/// Returns without acting if another handler already supplied a job. Each call rescans from
		/// the start, so installed tiles are skipped and the next missing one is returned; the view
		/// or journey mark is cleared only after a full scan finds nothing.
		/// </summary>
		private void OnFishForJobs(object sender, IdleFileDownloadFishEventArgs e)
		{
			if (e.Job != null)
				return;

			if (!options.AutomaticDownloadEnabled)
				return;

			if (checkMapProjection != null)
			{
				var sample = terrainElevation.Srtm3;
				SphereRegion clippingRegion = checkMapProjection.ClippingRegion;
				// Tiles are whole degrees keyed by the floor of latitude, from the southern to the
				// northern edge of the view, across its longitude spread.
				for (int latitude = (int)Math.Floor(clippingRegion.FurthestSouth); latitude <= Math.Floor(clippingRegion.FurthestNorth); latitude++)
				{
					foreach (int longitude in clippingRegion.GetLongitudeSpread(true, true))
					{
						// Squares for which no tile exists are skipped rather than requested.
						if (!Srtm3Dem.DoesTileExist(longitude, latitude))
							continue;
						if (sample.IsTileInstalled(new EarthPosition(longitude, latitude)))
							continue;
						e.Job = new DownloadTerrainJob(this, longitude, latitude);
						return;
					}
				}
				checkMapProjection = null;
			}

			// The view is handled first, so journey tiles wait until the view has nothing missing.
			if (pendingTripCheck && trip.SelectedJourney.Legs.Count != 0)
			{
				var sample = terrainElevation.Srtm3;
				foreach (Point tileCoords in GetTilesFromJourney(trip.SelectedJourney))
				{
					int longitude = tileCoords.X;
					int latitude = tileCoords.Y;
					if (!Srtm3Dem.DoesTileExist(longitude, latitude))
						continue;
					if (sample.IsTileInstalled(new EarthPosition(longitude, latitude)))
						continue;
					e.Job = new DownloadTerrainJob(this, longitude, latitude);
					return;
				}
				pendingTripCheck = false;
			}
		}

		/// <summary>
		/// Render-ahead jobs, disabled downloading and scales above 750000 are ignored. The
		/// projection must be a MercatorProjection or the cast throws. Its clone is kept for the
		/// next scan, and NotifyChange goes through the host's operation queue rather than being
		/// called here.
		/// </summary>
		private void OnAfterMapRender(object sender, AfterRenderEventArgs e)
		{
			if ((e.Job.Flags & MapRenderJobFlags.RenderAhead) == MapRenderJobFlags.RenderAhead)
				return;

			if (!options.AutomaticDownloadEnabled)
				return;

			if (e.Projection.Scale > 750000)
				return;

			checkMapProjection = ((MercatorProjection)e.Projection).Clone();
			downloader.Host.EnqueueOperation(() =>
			{
				downloader.NotifyChange();
			});
		}

		/// <summary>
		/// Only a full journey replacement starts a journey scan; other route changes are ignored.
		/// </summary>
		private void OnSelectedJourneyChanged(object sender, RouteChangeEventArgs e)
		{
			if (e.ChangeType == RouteChangeType.JourneyReplaced)
			{
				pendingTripCheck = true;
				downloader.NotifyChange();
			}
		}

		/// <summary>
		/// Turning the option on captures the current view, if it is zoomed in enough, and asks for
		/// work. Turning it off does nothing here, since OnFishForJobs checks the flag before
		/// handing out any job.
		/// </summary>
		private void OnOptionsChanged(object sender, EventArgs e)
		{
			if (options.AutomaticDownloadEnabled)
			{
				if (mapView.EffectiveProjection.Scale <= 750000)
					checkMapProjection = mapView.EffectiveProjection.Clone();
				downloader.NotifyChange();
			}
		}

		/// <summary>
		/// Collects the one-degree squares within padding of points sampled along every leg, with
		/// the HashSet keeping each square once; X is longitude and Y is latitude.
		/// </summary>
		private IEnumerable<Point> GetTilesFromJourney(Journey journey)
		{
			HashSet<Point> tiles = new HashSet<Point>();
			foreach (RhumbLineLeg leg in journey.AllLegs)
			{
				// iterate along leg, every 4nm
				double padding = 30;
				foreach (EarthPosition p in leg.GetPositions(4.0 / 60))
				{
					SphereRegion region = new SphereRegion(p, padding);
					for (int lat = (int)Math.Floor(region.FurthestSouth); lat <= Math.Floor(region.FurthestNorth); lat++)
					{
						foreach (int lon in region.GetLongitudeSpread(true, true))
						{
							Point tile = new Point(lon, lat);
							tiles.Add(tile);
						}
					}
				}
			}
			return tiles;
		}

		private class DownloadTerrainJob : IdleJob
		{
			private TerrainDownloader terrainDownloader;
			private int longitude;
			private int latitude;

			public DownloadTerrainJob(TerrainDownloader terrainDownloader, int longitude, int latitude)
			{
				this.terrainDownloader = terrainDownloader;
				this.longitude = longitude;
				this.latitude = latitude;
			}

			/// <summary>
			/// The download must unzip to exactly one entry of exactly 2884802 bytes; otherwise the
			/// extracted file is deleted and the job throws. Extraction overwrites any file of the
			/// same name and runs inside BeginDirectoryChanges.
			/// </summary>
			public override async Task ExecuteJob(object state)
			{
				string tileName = InternetConnectivity.GetUrlForApi("Chart/Terrain/" + Srtm3Dem.GetTileName(longitude, latitude) + ".HGT.ZIP");
				ServerDownloadFileQuery job = new ServerDownloadFileQuery(tileName, "application/x-pelrozo-terrainfile");
				await job.ExecuteAsync(terrainDownloader.downloader.ConnectivityQueue.Connectivity, true);

				string targetFile;
				using (FileStream fileInput = File.OpenRead(job.TempFile))
				using (ZipArchive zipInput = new ZipArchive(fileInput))
				{
					if (zipInput.Entries.Count != 1)
						throw new Exception();

					targetFile = Path.Combine(StorageServices.Instance.ChartsPath, zipInput.Entries[0].Name);
					using (terrainDownloader.terrainElevation.BeginDirectoryChanges())
					{
						zipInput.Entries[0].ExtractToFile(targetFile, true);
						FileInfo targetFileInfo = new FileInfo(targetFile);
						if (targetFileInfo.Length != 2884802)
						{
							FileSystem.TryDeleteFile(targetFile);
							throw new Exception();
						}
					}
				}
				int lon, lat;
				if (Srtm3Dem.ParseFilename(targetFile, out lon, out lat))
				{
					// Erase any caches of low-res terrain in this degree square
					SphereRegion region = SphereRegion.FromSpan((double)lon, 1, (double)lat, (double)(lat + 1));
					terrainDownloader.diskCache.DeleteCachedTiles(region);
				}

				// Raised even when the file name does not parse, once the file is in place.
				terrainDownloader.terrainElevation.NotifyTerrainDataAvailabilityChanged();
			}
		}
	}
}
