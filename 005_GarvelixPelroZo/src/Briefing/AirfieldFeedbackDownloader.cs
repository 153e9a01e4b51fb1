/*
 * Keeps airfield live data current by downloading the full data set from the server and by merging
 * results fetched for one airfield. The constructor first loads any cached file into the shared
 * manager. After that, a one-minute timer, a change of licenses, coming back online and enabling
 * the downloader can each start a bulk download. A bulk result replaces all data and is cached as
 * the raw bytes. A single-airfield result is merged in, and the whole manager is then
 * re-serialized to the cache. The nextCheckTime field throttles all of these triggers.
 */
#region Using directives

using System;
using System.Globalization;
using System.IO;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.IO;

#endregion

namespace Garvelix.PelroZo.Briefing
{
	internal class AirfieldFeedbackDownloader
	{
		public AirfieldFeedbackDownloader(ConnectivityQueue connectivity, AirfieldLiveDataManager liveDataManager)
		{
			this.connectivity = connectivity;
			this.liveDataManager = liveDataManager;
			
			checkTimer = new IndependentTimer(TimeSpan.FromMinutes(1));
			checkTimer.Tick += OnCheckTimerTick;

			connectivity.LicensingService.LicensesChanged += OnLicensesChanged;
			connectivity.OfflineChanged += OnOfflineChanged;

			// A missing, unreadable or corrupt cache is ignored, so the manager keeps whatever
			// data it was given.
			if (System.IO.File.Exists(CacheFile))
			{
				try
				{
					using (Stream stream = new FileStream(CacheFile, FileMode.Open, FileAccess.Read))
					{
						AirfieldLiveDataManager deserialized = AirfieldLiveDataManager.Deserialize(stream);
						liveDataManager.ReplaceAllData(deserialized);
					}
				}
				catch
				{
				}
			}
		}

		private void OnOfflineChanged(object sender, EventArgs e)
		{
			// This runs only on the change to online, and only when the throttle allows it.
			if (!connectivity.Offline && ReadyForNextDownload())
				PerformBulkDownload();
		}

		private void OnLicensesChanged(object sender, EventArgs e)
		{
			nextCheckTime = DateTime.MinValue;
			// This bypasses ReadyForNextDownload, so a license change always downloads, even when
			// the data is under six hours old.
			PerformBulkDownload();
		}

		public void TriggerIndividualDownload(Aerodrome airfield)
		{
			if (connectivity.Offline)
				return;

			// The airfield position is sent as a single integer, formatted with the invariant
			// culture.
			string url = InternetConnectivity.ServerScheme + "://" + InternetConnectivity.ServerAddress + "/ui/airfieldfeedback.aspx?action=getdata&position=" + EarthPosition.ConvertToLong(airfield.Position).ToString(CultureInfo.InvariantCulture);
			
			// Each single request gets a fresh Guid, while every bulk request uses the fixed
			// regularCheckGuid.
			QueuedServerQuery query = new QueuedServerQuery(Guid.NewGuid(), url, "Downloading Airfield Feedback", "application/x-pelrozo-airfieldfeedback");

			query.FinishedUiThread += OnSingleDownloadFinished;
			connectivity.EnqueueJob(query);
		}

		private void OnSingleDownloadFinished(object sender, ServerQueryFinishedEventArgs e)
		{
			if (e.Success)
			{
				using (MemoryStream stream = new MemoryStream(e.DownloadedBytes))
				{
					try
					{
						// Entries are merged one at a time rather than replacing everything, so
						// data for other airfields is kept.
						foreach (AirfieldLiveData data in AirfieldLiveDataManager.Deserialize(stream).Data)
							liveDataManager.AddReplacementEntry(data);
						System.IO.File.WriteAllBytes(CacheFile, liveDataManager.Serialize());
					}
					catch
					{
					}
				}
			}
		}

		public bool Enabled
		{
			get { return checkTimer.IsEnabled; }
			set
			{
				if (value) checkTimer.Start(); else checkTimer.Stop();
				
				// Enabling also downloads straight away if the data is due, instead of waiting up
				// to a minute for the first tick.
				if (value && ReadyForNextDownload())
					PerformBulkDownload();
			}
		}

		private bool ReadyForNextDownload()
		{
			// Both conditions must hold. For example, with LastUpdated at 08:00 UTC the data is
			// due from 14:00. If a bulk download started at 13:30, nextCheckTime is 14:30, which
			// holds it until then.
			return DateTime.UtcNow >= liveDataManager.LastUpdated.AddHours(6) && DateTime.UtcNow >= nextCheckTime;
		}

		private void OnCheckTimerTick(object sender, EventArgs e)
		{
			if (ReadyForNextDownload())
				PerformBulkDownload();
		}

		private void PerformBulkDownload()
		{
			// This is set before enqueueing, so timer ticks during the next hour do not queue more
			// bulk requests.
			nextCheckTime = DateTime.UtcNow.AddHours(1);

			string url = InternetConnectivity.ServerScheme + "://" + InternetConnectivity.ServerAddress + "/ui/airfieldfeedback.aspx?action=getdata";
			QueuedServerQuery query = new QueuedServerQuery(regularCheckGuid, url, "Downloading Airfield Feedback", "application/x-pelrozo-airfieldfeedback");

			query.FinishedUiThread += OnBulkDownloadFinished;
			connectivity.EnqueueJob(query);
		}

		private string CacheFile
		{
			get { return System.IO.Path.Combine(StorageServices.Instance.SettingsPath, "airfieldlivedata.dat"); }
		}

		private void OnBulkDownloadFinished(object sender, ServerQueryFinishedEventArgs e)
		{
			if (e.Success)
			{
				using (MemoryStream stream = new MemoryStream(e.DownloadedBytes))
				{
					try
					{
						AirfieldLiveDataManager deserialized = AirfieldLiveDataManager.Deserialize(stream);
						liveDataManager.ReplaceAllData(deserialized);
						// The raw downloaded bytes are written, which is the same format the
						// constructor deserializes.
						System.IO.File.WriteAllBytes(CacheFile, e.DownloadedBytes);
					}
					catch
					{
						// This might just be a case of the server dishing out funny data sometimes.
						nextCheckTime = DateTime.UtcNow.AddMinutes(5);
					}
				}
			}
			else
			{
				// Check again in a few minutes
				nextCheckTime = DateTime.UtcNow.AddMinutes(5);
			}
		}

		private ConnectivityQueue connectivity;
		private AirfieldLiveDataManager liveDataManager;
		/// <summary>
		/// MinValue lets the first readiness check pass.
		/// </summary>
		DateTime nextCheckTime = DateTime.MinValue;
		IndependentTimer checkTimer;
		static Guid regularCheckGuid = new Guid("{6D87325F-6037-4EC4-9C68-A0664472DA6E}");
	}
}
