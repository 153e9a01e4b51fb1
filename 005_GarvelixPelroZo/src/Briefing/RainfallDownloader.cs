using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using Garvelix.Aviation;

namespace Garvelix.PelroZo.Briefing
{
	/// <summary>
	/// Downloads the rainfall radar tiles that the map shows, for the inspected time (or each
	/// 5-minute slot of an animation), into the rainfall cache. It asks only for tiles not held,
	/// or held from a forecast rather than the observed radar, and looks for the next radar
	/// image once it should be out.
	/// The exchange is that of the composite weather images, at Rainfall/Images. Request:
	/// short version 1, ushort tile count, then per tile int timestamp minutes, short lon, short
	/// lat, int minutes of the model held (0 for none). Reply: int signature 952838866, byte
	/// interval and byte delay in minutes, short tile count, int data length, then per tile
	/// byte 'A' (observed) or 'F' (forecast), int timestamp minutes, int model minutes, short
	/// lon, short lat, int length and the PNG image.
	/// </summary>
	class RainfallDownloader
	{
		private const int ResponseSignature = 952838866;
		private const int SlotMinutes = 5;
		private static Guid RainfallDownloadJobGuid = new Guid("{5D0E4E7B-3C39-4E0B-9B0F-6F3A4C2E8A11}"); // for queueing

		private RainfallDataManager rainfallManager;
		private ConnectivityQueue connectivity;
		private WeatherTimeService timeService;

		private List<DateTime> requiredTimestamps;
		private RegisteredEntityCollection<Point> requiredTiles;

		private bool active;
		private bool downloadInProgress;
		private bool pendingDownload;

		/// <summary>
		/// Defaults until the first reply: a radar image every 5 minutes, out 5 minutes later.
		/// </summary>
		private byte modelIntervalMinutes = 5;
		private byte modelDelayMinutes = 5;

		private IndependentTimer updateCheckTimer;
		private DateTime nextUpdateCheckTime = DateTime.MinValue;

		public RainfallDownloader(RainfallDataManager rainfallManager, ConnectivityQueue connectivity, WeatherTimeService timeService)
		{
			this.rainfallManager = rainfallManager;
			this.connectivity = connectivity;
			this.timeService = timeService;

			requiredTimestamps = new List<DateTime>();
			requiredTiles = new RegisteredEntityCollection<Point>();
			requiredTiles.EntitiesAdded += OnRequiredTilesAdded;

			updateCheckTimer = new IndependentTimer(TimeSpan.FromSeconds(30));
			updateCheckTimer.Tick += OnUpdateCheckTimerTick;

			timeService.TimeUpdated += OnInspectionTimeUpdated;
			timeService.BeforeAnimation += OnPrepareForAnimation;
		}

		public bool Active
		{
			get { return active; }
			set
			{
				if (value == active)
					return;
				active = value;
				if (active)
				{
					requiredTimestamps.Clear();
					requiredTimestamps.Add(RainfallDataManager.GetTimestampFromTime(timeService.EffectiveInspectionTime));
					PerformDownload();
				}
				else
				{
					SetNextUpdateCheckTime(DateTime.MinValue);
				}
			}
		}

		public void SetTemporaryTiles(IEnumerable<Point> tiles)
		{
			requiredTiles.SetTemporaryEntities(tiles);
		}

		private void OnRequiredTilesAdded(object sender, EntitiesAddedEventArgs<Point> e)
		{
			if (Active && requiredTimestamps.Count > 0)
				PerformDownload();
		}

		private void OnInspectionTimeUpdated(object sender, EventArgs e)
		{
			if (!Active)
				return;
			DateTime timestamp = RainfallDataManager.GetTimestampFromTime(timeService.EffectiveInspectionTime);
			if (requiredTimestamps.Count == 1 && requiredTimestamps[0] == timestamp)
				return;
			requiredTimestamps.Clear();
			requiredTimestamps.Add(timestamp);
			PerformDownload();
		}

		/// <summary>
		/// An animation needs every 5-minute slot from its start up to (not including) its end.
		/// </summary>
		private void OnPrepareForAnimation(object sender, TimeAnimationEventArgs e)
		{
			if (!Active)
				return;
			requiredTimestamps.Clear();
			for (DateTime i = RainfallDataManager.GetTimestampFromTime(e.FromTime); i < RainfallDataManager.GetTimestampFromTime(e.ToTime); i = i.AddMinutes(SlotMinutes))
				requiredTimestamps.Add(i);
			PerformDownload();
		}

		private void SetNextUpdateCheckTime(DateTime value)
		{
			nextUpdateCheckTime = value;
			if (value == DateTime.MinValue)
			{
				if (updateCheckTimer.IsEnabled)
					updateCheckTimer.Stop();
			}
			else if (!updateCheckTimer.IsEnabled)
			{
				updateCheckTimer.Start();
			}
		}

		private void OnUpdateCheckTimerTick(object sender, EventArgs e)
		{
			if (nextUpdateCheckTime != DateTime.MinValue && DateTime.UtcNow >= nextUpdateCheckTime)
			{
				SetNextUpdateCheckTime(DateTime.MinValue);
				PerformDownload();
			}
		}

		/// <summary>
		/// One download at a time; a request made meanwhile runs once the current one ends.
		/// </summary>
		private void PerformDownload()
		{
			byte[] data = CreateTileRequest();
			if (data == null)
				return;

			if (downloadInProgress)
			{
				pendingDownload = true;
				return;
			}

			downloadInProgress = true;
			pendingDownload = false;
			QueuedServerQuery job = new QueuedServerQuery(RainfallDownloadJobGuid, InternetConnectivity.GetUrlForApi("Rainfall/Images"), "Downloading Rainfall Radar");
			job.UploadBytes = data;
			job.FinishedUiThread += OnFinishedDownload;
			connectivity.EnqueueJob(job);
		}

		private void OnFinishedDownload(object sender, ServerQueryFinishedEventArgs e)
		{
			downloadInProgress = false;
			bool pending = pendingDownload;

			if (e.Success && !ProcessTileDownloadResults(e.DownloadedBytes))
			{
				// A reply that does not read is tried again in two minutes.
				SetNextUpdateCheckTime(DateTime.UtcNow.AddMinutes(2));
				return;
			}

			if (!Active)
				return;
			if (pending)
			{
				PerformDownload();
				return;
			}
			ScheduleNextUpdate();
		}

		private bool ProcessTileDownloadResults(byte[] bytes)
		{
			if (bytes.Length < 12)
				return false;

			using (MemoryStream dataStream = new MemoryStream(bytes))
			{
				BinaryReader reader = new BinaryReader(dataStream, Encoding.UTF8);
				if (reader.ReadInt32() != ResponseSignature)
					return false;

				modelIntervalMinutes = reader.ReadByte();
				modelDelayMinutes = reader.ReadByte();
				short tileCount = reader.ReadInt16();
				if (tileCount == 0)
					return true;

				int dataLength = reader.ReadInt32();
				if (bytes.Length != dataLength + 12)
					return false;

				try
				{
					Directory.CreateDirectory(rainfallManager.CacheFolder);
					for (int i = 0; i < tileCount; i++)
					{
						bool actual = reader.ReadByte() == (byte)'A';
						DateTime timestamp = BulletinDownloadManager.ConvertMinutesToDateTime(reader.ReadInt32());
						DateTime model = BulletinDownloadManager.ConvertMinutesToDateTime(reader.ReadInt32());
						short lon = reader.ReadInt16();
						short lat = reader.ReadInt16();
						byte[] image = reader.ReadBytes(reader.ReadInt32());

						// The name RadarTile.FromFile reads: type, timestamp, model, lon, lat and
						// the tile spans.
						string filename = (actual ? "A" : "F")
							+ "_" + timestamp.ToString("yyyyMMddHHmm", CultureInfo.InvariantCulture)
							+ "_" + model.ToString("yyyyMMddHHmm", CultureInfo.InvariantCulture)
							+ "_" + lon.ToString(CultureInfo.InvariantCulture)
							+ "_" + lat.ToString(CultureInfo.InvariantCulture)
							+ "_" + RainfallDataManager.LONSPAN.ToString(CultureInfo.InvariantCulture)
							+ "_" + RainfallDataManager.LATSPAN.ToString(CultureInfo.InvariantCulture) + ".png";
						File.WriteAllBytes(Path.Combine(rainfallManager.CacheFolder, filename), image);

						// An observed image replaces the forecasts held for its slot.
						if (actual)
							DeleteForecastImages(timestamp, lon, lat);
					}
				}
				catch
				{
					return false;
				}
			}

			rainfallManager.NotifyCacheFolderContentsChanged();
			return true;
		}

		private void DeleteForecastImages(DateTime timestamp, short lon, short lat)
		{
			foreach (RadarTile tile in new List<RadarTile>(rainfallManager.AllTiles))
			{
				if (!tile.Actual && tile.Timestamp == timestamp && tile.Position.X == lon && tile.Position.Y == lat)
					FileSystem.TryDeleteFile(tile.File);
			}
		}

		/// <summary>
		/// The next radar image is due one interval plus the delay after the latest one held;
		/// once that has passed it is looked for every two minutes.
		/// </summary>
		private void ScheduleNextUpdate()
		{
			DateTime latest = DateTime.MinValue;
			foreach (RadarTile tile in rainfallManager.AllTiles)
			{
				if (tile.Actual && tile.Model > latest)
					latest = tile.Model;
			}

			if (latest == DateTime.MinValue)
			{
				SetNextUpdateCheckTime(DateTime.UtcNow.AddMinutes(5));
				return;
			}

			DateTime due = latest.AddMinutes(modelIntervalMinutes + modelDelayMinutes);
			SetNextUpdateCheckTime(DateTime.UtcNow > due ? DateTime.UtcNow.AddMinutes(2) : due);
		}

		/// <summary>
		/// Null when every required tile is held from the observed radar.
		/// </summary>
		private byte[] CreateTileRequest()
		{
			List<KeyValuePair<DateTime, Point>> needed = new List<KeyValuePair<DateTime, Point>>();
			List<DateTime> heldModels = new List<DateTime>();
			foreach (DateTime timestamp in requiredTimestamps)
			{
				foreach (Point position in requiredTiles.AllRegisteredEntities)
				{
					RadarTile tile = rainfallManager.GetTileForTimestamp(timestamp, position);
					if (tile == null || !tile.Actual)
					{
						needed.Add(new KeyValuePair<DateTime, Point>(timestamp, position));
						heldModels.Add(tile == null ? DateTime.MinValue : tile.Model);
					}
				}
			}

			if (needed.Count == 0)
				return null;

			using (MemoryStream data = new MemoryStream())
			{
				BinaryWriter writer = new BinaryWriter(data, Encoding.UTF8);
				writer.Write((short)1);
				writer.Write((ushort)needed.Count);
				for (int i = 0; i < needed.Count; i++)
				{
					writer.Write(BulletinDownloadManager.ConvertDateTimeToMinutes(needed[i].Key));
					writer.Write((short)needed[i].Value.X);
					writer.Write((short)needed[i].Value.Y);
					writer.Write(heldModels[i] != DateTime.MinValue ? BulletinDownloadManager.ConvertDateTimeToMinutes(heldModels[i]) : 0);
				}
				writer.Flush();
				return data.ToArray();
			}
		}
	}
}
