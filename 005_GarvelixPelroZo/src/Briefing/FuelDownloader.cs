/*
 * Keeps a shared fuel price table filled from the server and cached on disk. The constructor loads
 * the cached copy into the table. After that, a one-minute timer, the Enabled setter and a return
 * from offline mode can each start a bulk download, but one goes out at most once an hour. Single
 * airfields can also be fetched on demand, and their replies are merged into the table. A bulk
 * reply is deserialized straight into the table and, if that succeeds, saved as the new cache; all
 * network work goes through the connectivity queue and finishes in callbacks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.IO;

namespace Garvelix.PelroZo.Briefing
{
	internal class FuelDownloader
	{
		private ConnectivityQueue connectivity;
		private FuelPriceManager fuelPriceManager;
		private IndependentTimer checkTimer;
		/// <summary>
		/// Environment.TickCount of the last bulk request; starting at int.MinValue normally lets
		/// the first hourly check pass at once.
		/// </summary>
		private int lastCheckTime = int.MinValue;
		/// <summary>
		/// Time of the last single-airfield request for each position, used to allow one request
		/// per airfield per hour.
		/// </summary>
		private Dictionary<EarthPosition, DateTime> lastIndividualDownload;

		public FuelDownloader(ConnectivityQueue connectivity, FuelPriceManager fuelPriceManager)
		{
			this.connectivity = connectivity;
			this.fuelPriceManager = fuelPriceManager;
			this.connectivity.OfflineChanged += this.OnOfflineChanged;

			this.lastIndividualDownload = new Dictionary<EarthPosition, DateTime>();

			this.checkTimer = new IndependentTimer(TimeSpan.FromMinutes(1));
			this.checkTimer.Tick += this.OnCheckTimerTick;

			// A missing cache is skipped and any error while reading it is swallowed, so a bad
			// file cannot stop construction.
			if (File.Exists(this.CacheFile))
			{
				try
				{
					using (Stream file = new FileStream(this.CacheFile, FileMode.Open, FileAccess.Read))
					{
						fuelPriceManager.Deserialize(file);
					}
				}
				catch
				{ }
			}
		}

		public void TriggerIndividualDownload(Aerodrome airfield)
		{
			DateTime lastAttempt;
			// A request for the same position less than an hour after the last one, e.g. 40
			// minutes later, returns without doing anything.
			if (this.lastIndividualDownload.TryGetValue(airfield.Position, out lastAttempt))
			{
				if ((DateTime.UtcNow - lastAttempt).TotalHours < 1)
					return;
			}
			
			// Returning here before the timestamp is recorded means an attempt made while offline
			// does not start the hour's wait.
			if (this.connectivity.Offline)
				return;
			
			// The position is encoded with EarthPosition.ConvertToLong and written in the
			// invariant culture, so the query string does not depend on the device locale.
			string url = InternetConnectivity.ServerScheme+"://"+InternetConnectivity.ServerAddress+"/fuel.aspx?action=getdata&position=" +
				EarthPosition.ConvertToLong(airfield.Position).ToString(CultureInfo.InvariantCulture);
			DownloadDataJob job = new DownloadDataJob(Guid.NewGuid(), url, string.Empty);
			job.DownloadFinished += this.OnSingleDownloadFinished;
			this.connectivity.EnqueueJob(job);
			// Stamped when the job is queued, not when it finishes, so a failed download is still
			// throttled for an hour.
			this.lastIndividualDownload[airfield.Position] = DateTime.UtcNow;
		}
		
		private void OnSingleDownloadFinished(object sender, DownloadDataFinishedEventArgs e)
		{
			if (e.Success)
			{
				using (MemoryStream reader = new MemoryStream(e.DownloadedBytes))
				{
					try
					{
						// The reply is parsed into a separate manager and merged, so one
						// airfield's data adds to the table; a malformed reply is dropped
						// silently.
						FuelPriceManager newData = new FuelPriceManager();
						newData.Deserialize(reader);
						this.fuelPriceManager.MergeNewFuelPrices(newData);
					}
					catch
					{ }
				}
			}
		}


		public bool Enabled
		{
			get { return this.checkTimer.IsEnabled; }
			set
			{
				// Turning on starts the timer and, if online and due, downloads at once instead of
				// waiting up to a minute for the first tick.
				if (value) this.checkTimer.Start(); else this.checkTimer.Stop();

				if (value && !this.connectivity.Offline)
				{
					if (this.ReadyForNextDownload())
						this.PerformBulkDownload();
				}
			}
		}
		
		private bool ReadyForNextDownload()
		{
			// Due once more than an hour (3,600,000 ms) has passed since the last bulk request;
			// e.g. a request at 1,000,000 ticks makes the next one due only after 4,600,000.
			return Environment.TickCount > this.lastCheckTime + 60*60*1000;
		}

		private void OnCheckTimerTick(object sender, EventArgs e)
		{
			if (!connectivity.Offline)
			{
				if (this.ReadyForNextDownload())
					this.PerformBulkDownload();
			}
		}

		/// <summary>
		/// Coming back online starts a download only if the downloader is enabled and an hour has
		/// passed.
		/// </summary>
		private void OnOfflineChanged(object sender, EventArgs e)
		{
			if (!connectivity.Offline && this.Enabled && this.ReadyForNextDownload())
				this.PerformBulkDownload();
		}
		
		private void PerformBulkDownload()
		{
			// Stamped before queuing, so a failed request also waits an hour and the timer cannot
			// start a second one meanwhile.
			this.lastCheckTime = Environment.TickCount;

			string url = InternetConnectivity.ServerScheme+"://"+InternetConnectivity.ServerAddress+"/fuel.aspx?action=getdata";
			DownloadDataJob job = new DownloadDataJob(Guid.NewGuid(), url, string.Empty);
			job.DownloadFinished += this.OnBulkDownloadFinished;
			this.connectivity.EnqueueJob(job);
		}


		private string CacheFile
		{
			get { return Path.Combine(StorageServices.Instance.SettingsPath, "fuel.dat"); }
		}


		private void OnBulkDownloadFinished(object sender, DownloadDataFinishedEventArgs e)
		{
			if (e.Success)
			{
				using (MemoryStream reader = new MemoryStream(e.DownloadedBytes))
				{
					try
					{
						fuelPriceManager.Deserialize(reader);
						// The cache is written only after the bytes deserialize without error, so
						// a corrupt reply never overwrites the file; instead a warning naming fuel
						// price data is shown.
						File.WriteAllBytes(this.CacheFile, e.DownloadedBytes);
					}
					catch
					{
						connectivity.MessageLog.ShowMessage(new Message(
							string.Format(Properties.LanguageStrings.NoticeWebDataCorruption, "Fuel Price"),
						     MessageSeverity.Warning));
					}
				}
			}
		}		
	}
}
