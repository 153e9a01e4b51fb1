/*
 * Keeps composite weather tiles current by working out which pairs of required timestamp and tile
 * position are missing or come from an older model. It sends a binary request for them through the
 * connectivity queue and writes the returned images into the tile manager's cache folder.
 * Timestamps come from the time service: one inspection time, or quarter-hour steps before an
 * animation. Tile positions come from a registered-entity collection. While Active, requirement
 * changes call PerformDownload, which allows one job at a time and folds extra requests into one
 * follow-up. After each download, the next check is scheduled from the latest cached model time,
 * and a timer fires it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using Garvelix.Aviation;

namespace Garvelix.PelroZo.Briefing
{
	// Downloads required composite weather tiles.
	class CompositeDownloader
	{
		private CompositeTileManager compositeManager;
		private ConnectivityQueue connectivity;
		private WeatherTimeService timeService;

                /// <summary>
                /// Each request is built from every timestamp in this list crossed with every
                /// registered tile position, so an empty list or an empty tile set produces no
                /// request.
                /// </summary>
                private List<DateTime> requiredTimestamps;
                /// <summary>
                /// Holds both temporary and permanent tile positions; AllRegisteredEntities is read
                /// as one set when requests are built.
                /// </summary>
                private RegisteredEntityCollection<Point> requiredTilesNew;

                private bool active;

		/// <summary>
		/// downloadInProgress keeps a single job in flight, and pendingDownload records that
		/// requirements changed meanwhile so OnFinishedDownload issues one more request.
		/// </summary>
		private bool downloadInProgress;
		private bool pendingDownload;

		/// <summary>
		/// Runs only while NextUpdateCheckTime holds a real time; the property setter starts and
		/// stops it.
		/// </summary>
		private IndependentTimer updateCheckTimer;
                /// <summary>
                /// Started in the constructor and never stopped, so pruning happens whether or not
                /// the downloader is Active.
                /// </summary>
                private IndependentTimer requirementPruneTimer;
		
		public CompositeDownloader(CompositeTileManager compositeManager, ConnectivityQueue connectivity, WeatherTimeService timeService)
		{
			this.compositeManager = compositeManager;
			this.connectivity = connectivity;
			this.timeService = timeService;

			requiredTimestamps = new List<DateTime>();
			requiredTilesNew = new RegisteredEntityCollection<Point>();

			// Tile additions only lead to a download once a timestamp exists, so setting tiles
			// before activation sends nothing.
			requiredTilesNew.EntitiesAdded += OnRequiredTilesAdded;
                        updateCheckTimer = new IndependentTimer(TimeSpan.FromSeconds(30));
			updateCheckTimer.Tick += OnUpdateCheckTimerTick;

                        requirementPruneTimer = new IndependentTimer(TimeSpan.FromMinutes(1));
                        requirementPruneTimer.Tick += OnRequirementPruneTimerTick;
			requirementPruneTimer.Start();			

			timeService.TimeUpdated += OnInspectionTimeUpdated;
			timeService.BeforeAnimation += OnPrepareForAnimation;
		}
		
		void OnRequiredTilesAdded(object sender, EntitiesAddedEventArgs<Point> e)
		{			
			// Only request downloads once there are timestamps to request tiles for.
			if (requiredTimestamps.Count > 0) 
				NotifyRequirementsChange();
		}
		
		void OnPrepareForAnimation(object sender, TimeAnimationEventArgs e)
		{
                        if (Active)
                        {
                                // The list is rebuilt rather than extended. Steps are 900 / 60 =
                                // 15 minutes from the start timestamp up to but excluding the end
                                // timestamp. For example, 10:00 to 11:00 yields 10:00, 10:15,
                                // 10:30 and 10:45. Equal endpoints leave the list empty, and the
                                // request is then skipped.
                                requiredTimestamps.Clear();
                                for (DateTime i = CompositeTileManager.GetTimestampFromTime(e.FromTime); i < CompositeTileManager.GetTimestampFromTime(e.ToTime); i = i.AddMinutes(CompositeQuarterHourSeconds / 60))
                                        requiredTimestamps.Add(i);
                                PerformDownload();
                        }
		}

		/// <summary>
		/// DateTime.MinValue means no check is scheduled.
		/// </summary>
		DateTime nextUpdateCheckTime = DateTime.MinValue;
		DateTime NextUpdateCheckTime
		{
			get { return nextUpdateCheckTime; }
			set
			{
				// Only a changed value has an effect. MinValue stops the timer, and any other
				// value makes sure it is running.
				if (value != nextUpdateCheckTime)
				{
					nextUpdateCheckTime = value;
					if (nextUpdateCheckTime == DateTime.MinValue)
					{
						if (updateCheckTimer.IsEnabled)
							updateCheckTimer.Stop();
						return;
					}
					if (nextUpdateCheckTime != DateTime.MinValue) 
					{
						if (! updateCheckTimer.IsEnabled)
							updateCheckTimer.Start();
					}
				}
			}
		}

		void OnUpdateCheckTimerTick(object sender, EventArgs e)
		{
			if (NextUpdateCheckTime == DateTime.MinValue)
				return;
			
			// Scheduled times are set from DateTime.UtcNow, so the comparison uses the UTC clock
			// too.
			if (DateTime.UtcNow >= NextUpdateCheckTime) 
			{
				// Clear this since "no-updates" response will take us down a path that might cause us to never download.
				// The next update will be scheduled again once the download finishes.
				NextUpdateCheckTime = DateTime.MinValue;
				PerformDownload();
			}
		}

		/// <summary>
		/// Both values are replaced by the header of every valid response. Their sum is how long
		/// after a model time the next model is expected; with these values, 15 + 13 = 28 minutes.
		/// </summary>
		byte modelIntervalMinutes = 15;
		byte modelDelayMinutes = 13;
		
		/// <summary>
		/// Divided by 60 where it is used, giving the 15-minute step between animation timestamps.
		/// </summary>
		const int CompositeQuarterHourSeconds = 60 * 15;

		void OnInspectionTimeUpdated(object sender, EventArgs e)
		{
                        // Get the requirements for the time that was inspected
                        if (Active) {
                                // SetTimestamp throws on a timestamp that is not quarter-hour
                                // aligned, so this depends on GetTimestampFromTime returning an
                                // aligned value.
                                DateTime timestamp = CompositeTileManager.GetTimestampFromTime(timeService.EffectiveInspectionTime);
                                SetTimestamp(timestamp);
                        }
		}

                void OnRequirementPruneTimerTick(object sender, EventArgs e)
                {
                        // Clean up old timeframes
                        for (int i=requiredTimestamps.Count-1; i >= 0; i--) {
                                if (!IsAcceptableTimestamp(requiredTimestamps[i])) 
                                        requiredTimestamps.RemoveAt(i);
                        }
                }

		static bool IsAcceptableTimestamp(DateTime time)
		{
                        // The window runs from five hours before now (inclusive) to two hours
                        // after (exclusive), measured on the UTC clock.
                        return (time >= DateTime.UtcNow.AddHours(-5) && time < DateTime.UtcNow.AddHours(2));
		}

		public void ClearRequirements()
		{
                        // Only the permanent set is emptied; temporary tiles stay registered.
                        requiredTilesNew.SetPermanentEntities(new Point[0]);
                        requiredTimestamps.Clear();
                        // Because the list was just cleared, SetTimestamp always adds the current
                        // timestamp here and downloads if any tiles remain.
                        if (active)
                                SetTimestamp(CompositeTileManager.GetTimestampFromTime(timeService.EffectiveInspectionTime));
		}

		public void SetTemporaryTiles(IEnumerable<Point> tiles) {
			requiredTilesNew.SetTemporaryEntities(tiles);
		}

		public void SetPermanentTiles(IEnumerable<Point> tiles) {
			requiredTilesNew.SetPermanentEntities(tiles);
		}

		public void SetTimestamp(DateTime timestamp)
		{
			// Accepts only exact quarter hours: 10:30:00.000 passes, while 10:31 or 10:30:05
			// throws.
			if ((timestamp).Millisecond != 0 || 
				timestamp.Second != 0 || 
				(timestamp.Minute % 15) != 0)
			{
				throw new InvalidOperationException();
			}
			// already required
			if (requiredTimestamps.Count == 1 && requiredTimestamps[0] == timestamp)
				return;
			
			requiredTimestamps.Clear();
			requiredTimestamps.Add(timestamp);
			// With no tiles registered nothing is sent; a later tile addition triggers the
			// download instead.
			if (requiredTilesNew.HasEntities)
				NotifyRequirementsChange();
		}

		void NotifyRequirementsChange()
		{
			if (Active)
				PerformDownload();
		}

		public bool Active
		{
			get { return active; }
                        set
                        {
                                if (value != active)
                                {
                                        active = value;
                                        if (active)
                                        {
                                                // If the current timestamp is already required,
                                                // ScheduleInitialUpdate decides from the cache
                                                // whether a download is due now or later. Otherwise
                                                // SetTimestamp replaces the list and requests at
                                                // once.
                                                DateTime timestamp = CompositeTileManager.GetTimestampFromTime(timeService.EffectiveInspectionTime);
                                                if (!requiredTimestamps.Contains(timestamp))
                                                        SetTimestamp(timestamp);
                                                else 
                                                        ScheduleInitialUpdate();
                                        }
                                        else if (!active)
                                        {
                                                // Clearing the check time stops the timer. A job
                                                // already queued still finishes, but
                                                // OnFinishedDownload schedules nothing while
                                                // inactive.
                                                NextUpdateCheckTime = DateTime.MinValue;
                                        }
                                }
                        }
		}
		
		static Guid CompositeDownloadJobGuid = new Guid("{B0C47B3F-54CD-4466-8ABE-1A70683BFEDD}"); // for queueing
		
		void PerformDownload()
		{
                        // Every download job carries the same identifier for the queue.
                        QueuedServerQuery job = new QueuedServerQuery(CompositeDownloadJobGuid, InternetConnectivity.GetUrlForApi("CompositeWeather/Images"),
                                                                      "Downloading Composite Weather");
			
                        // The request is built before the in-flight check. When nothing is needed,
                        // neither flag changes.
                        byte[] data = CreateTileRequest();
			
			if (data == null)
				return;

			if (downloadInProgress)
			{ 
				// The deferred request is rebuilt from the requirements current at completion, not
				// from this moment.
				pendingDownload = true; 
				return;
			}

			downloadInProgress = true;
			pendingDownload = false;
			job.UploadBytes = data;
			job.FinishedUiThread += OnFinishedDownload;
			connectivity.EnqueueJob(job);
		}

		void OnFinishedDownload(object sender, ServerQueryFinishedEventArgs e)
		{
			downloadInProgress = false;
			// The flag is read before the results are processed. It is reset only by the next
			// PerformDownload call that actually enqueues a job.
			bool pending = pendingDownload;

			// A failed query skips processing but still goes on to rescheduling below.
			if (e.Success)
			{
				if (!ProcessTileDownloadResults(e)) 
				{
					// Error - reschedule
					NextUpdateCheckTime = DateTime.UtcNow.AddMinutes(2);
					// Returning here skips the pending follow-up; the retry in two minutes calls
					// PerformDownload, which also covers pending changes.
					return;
				}
			}

			if (Active)
			{
				if (pending)
				{
					PerformDownload();
					return;
				}
				// Just finished a download and there's nothing pending, so schedule the next one.
				ScheduleNextUpdate();
			}
		}

		/// <summary>
		/// Layout: a 12-byte header (int signature, byte interval, byte delay, short tile count,
		/// int data length), then for each tile: int timestamp minutes, int model minutes, short
		/// lon, short lat, int image length and the image bytes. The method returns false on any
		/// mismatch, which makes the caller retry in two minutes.
		/// </summary>
		bool ProcessTileDownloadResults(ServerQueryFinishedEventArgs e)
		{
			// Process Download
			if (e.DownloadedBytes.Length < 12)	// header size
				return false;

			using (MemoryStream dataStream = new MemoryStream(e.DownloadedBytes))
			{
				BinaryReader bin = new BinaryReader(dataStream, Encoding.UTF8);

				int sig = bin.ReadInt32();
				// Responses with any other leading value are rejected before any field is used.
				if (sig != 952838865)	// header is valid and bytes available
					return false;

				// Read header
                                modelIntervalMinutes = bin.ReadByte();
                                modelDelayMinutes = bin.ReadByte();
                                short ntiles = bin.ReadInt16();

                                // A zero count still updates the interval and delay, and it
                                // returns before the length field is read.
                                if (ntiles == 0)
                                    return true;

				int dataLen = bin.ReadInt32();
				// The length field must cover everything after the 12-byte header exactly.
				if (e.DownloadedBytes.Length != dataLen + 12)
					return false;

                                // Each tile
				try
				{
					for (int i = 0; i < ntiles; ++i)
					{
						DateTime timestamp = BulletinDownloadManager.ConvertMinutesToDateTime(bin.ReadInt32());
						DateTime model = BulletinDownloadManager.ConvertMinutesToDateTime(bin.ReadInt32());
						short lonLl = bin.ReadInt16();
						short latLl = bin.ReadInt16();
						int imgLen = bin.ReadInt32();
						byte[] img = bin.ReadBytes(imgLen);

						// Names follow timestamp_model_lon_lat_5_5.bin, with times as
						// yyyyMMddHHmm; for example, lon -10 and lat 45 give "..._-10_45_5_5.bin".
						string filename = timestamp.ToString("yyyyMMddHHmm", CultureInfo.InvariantCulture) +
						                  "_" + model.ToString("yyyyMMddHHmm", CultureInfo.InvariantCulture)
						                  + "_" + lonLl.ToString(CultureInfo.InvariantCulture)
						                  + "_" + latLl.ToString(CultureInfo.InvariantCulture)
						                  + "_5_5.bin";
						// A failed write is ignored for that tile alone, and the loop goes on with
						// the next record.
						try
						{
							Directory.CreateDirectory(compositeManager.CacheFolder);
							File.WriteAllBytes(Path.Combine(compositeManager.CacheFolder, filename), img);
						}
						catch (Exception)
						{
							// just silently fail
						}

						// Delete old cached images when we download a new model.
						if (model == timestamp)
							DeleteOldCachedImages(timestamp, lonLl, latLl);
					}
				}
				catch
				{
					// A reader exception part way through returns false, so the cache-changed
					// notice is skipped even when earlier files were written.
					return false;
				}

				compositeManager.NotifyCacheFolderContentsChanged();
			}
			return true;
		}

                /// <summary>
                /// Returns the newest Model among all cached tiles, or MinValue when the cache is
                /// empty.
                /// </summary>
                DateTime FindLatestModel()
                {
                        DateTime v = DateTime.MinValue;
                        foreach (CompositeWeatherInputTile tile in compositeManager.AllTiles) {
                                if (tile.Model > v)
                                        v = tile.Model;
                        }
                        return v;
                }

                /// <summary>
                /// Checks run in this order: no requirements means nothing to do; an empty cache or
                /// any missing required tile downloads now; a model overdue past interval plus
                /// delay downloads now; otherwise a check is scheduled. For example, a latest model
                /// at 10:00 with the default values gives a check at 10:28.
                /// </summary>
                void ScheduleInitialUpdate()
                {
                        if (!requiredTilesNew.HasEntities || requiredTimestamps.Count == 0)
                                return;
                        
                        DateTime modelTime = FindLatestModel();

                        if (modelTime == DateTime.MinValue) {
                                // No tiles - we need data!
                                PerformDownload();
                                return;
                        }
                        
                        // If we have data - check for required tiles that we don't have yet
                        foreach (DateTime timestamp in requiredTimestamps) {
                                foreach (Point tileXy in requiredTilesNew.AllRegisteredEntities) {
                                        if (compositeManager.GetTileForTimestamp(timestamp, tileXy) == null) {
                                                PerformDownload();
                                                return;
                                        }
                                }
                        }
                        
                        DateTime modelPlusDelay = modelTime.AddMinutes(modelIntervalMinutes + modelDelayMinutes);
                        if (DateTime.UtcNow > modelPlusDelay) {
                                PerformDownload();
                                return;
                        }
                        
                        // Schedule an update to find the next model once it should be available
                        
                        NextUpdateCheckTime = modelPlusDelay;
                }

                /// <summary>
                /// Runs after a completed download. When the expected model time has already
                /// passed, a model that has not appeared yet is polled every two minutes instead of
                /// being requested immediately.
                /// </summary>
                void ScheduleNextUpdate()
                {
                        DateTime modelTime = FindLatestModel();
                        if (modelTime == DateTime.MinValue) {
                                // No model - this really shouldn't happen
                                NextUpdateCheckTime = DateTime.UtcNow.AddMinutes(5);
                                return;
                        }

                        // Schedule a check for the next model
                        
                        DateTime modelPlusDelay = modelTime.AddMinutes(modelIntervalMinutes + modelDelayMinutes);
                        if (DateTime.UtcNow > modelPlusDelay) {
                                NextUpdateCheckTime = DateTime.UtcNow.AddMinutes(2);
                                return;
                        }
                        NextUpdateCheckTime = modelPlusDelay;
                }

		/// <summary>
		/// Only files for the same timestamp and position whose model differs are deleted; AllTiles
		/// does not yet reflect the file just written.
		/// </summary>
		void DeleteOldCachedImages(DateTime timestamp, short lonLL, short latLl)
		{
			foreach (CompositeWeatherInputTile tile in compositeManager.AllTiles) {
				if (tile.Timestamp == timestamp && tile.Model != timestamp) {
					if (tile.Position.X == lonLL && tile.Position.Y == latLl) {
						FileSystem.TryDeleteFile(tile.File);
					}
				}
			}
		}

		// Format, starting header:
		//	short version					(=1)
		//	ushort ntiles
		// Followed by ntiles:
		//	int timestampMinutes
		//	short lonLl
		//	short latLl
		//	int modelMinutes				(or 0, if MinDate)
                struct TileRequest {
                        /// <summary>
                        /// OnlyIfNewerThanModel is MinValue for a tile that must be sent
                        /// unconditionally.
                        /// </summary>
                        public DateTime Timestamp;
                        public int LonLL;
                        public int LatLL;
                        public DateTime OnlyIfNewerThanModel;

                        public TileRequest(DateTime timestamp, int lonLl, int latLl, DateTime onlyIfNewerThanModel) 
                        {
                                Timestamp = timestamp;
                                LonLL = lonLl;
                                LatLL = latLl;
                                OnlyIfNewerThanModel = onlyIfNewerThanModel;
                        }
                }

		/// <summary>
		/// Missing tiles are requested unconditionally, and tiles from an older model are requested
		/// with their cached model. Tiles whose model equals their timestamp are final and skipped.
		/// For example, 2 timestamps × 3 missing positions give 6 entries: 4 header bytes + 6 × 12
		/// = 76 bytes.
		/// </summary>
		byte[] CreateTileRequest()
		{
			List<TileRequest> neededTiles = new List<TileRequest>();

			foreach (DateTime timestamp in requiredTimestamps)
			{
                                foreach (Point tileXy in requiredTilesNew.AllRegisteredEntities)
                                {
                                        CompositeWeatherInputTile tile = compositeManager.GetTileForTimestamp(timestamp, new Point(tileXy.X, tileXy.Y));

                                        // No tile at all
                                        if (tile == null)
                                                neededTiles.Add(new TileRequest(timestamp, tileXy.X, tileXy.Y, DateTime.MinValue)); // need
                                        // Tile is from an older model - request it only if a newer model is available
                                        else if (tile != null && tile.Timestamp != tile.Model) 
                                                neededTiles.Add(new TileRequest(timestamp, tileXy.X, tileXy.Y, tile.Model));
                                }
			}

			// Null tells PerformDownload that there is nothing to send.
			if (neededTiles.Count == 0)
				return null;

			using (MemoryStream data = new MemoryStream())
			{
				BinaryWriter w = new BinaryWriter(data, Encoding.UTF8);

				w.Write((short)1);	// version
				w.Write((ushort)neededTiles.Count);	// number of tiles
                                
				foreach (TileRequest tile in neededTiles)
				{
                                        w.Write(BulletinDownloadManager.ConvertDateTimeToMinutes(tile.Timestamp));
                                        // Positions are narrowed to short on the wire.
                                        w.Write((short)tile.LonLL);
                                        w.Write((short)tile.LatLL);
                                        // A model of MinValue is sent as 0.
                                        w.Write(tile.OnlyIfNewerThanModel != DateTime.MinValue ? BulletinDownloadManager.ConvertDateTimeToMinutes(tile.OnlyIfNewerThanModel) : 0);
				}

				w.Flush();

				return data.ToArray();
			}
		}
	}
}
