using System;
using System.IO;
using System.Runtime.InteropServices;
using Garvelix.Aviation;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Briefing
{
	internal class AirfieldFeedbackService
	{
		private ConnectivityQueue connectivity;
		private BulletinDownloadManager bulletinDownloadManager;
		private AirfieldLiveDataManager liveDataManager;

		private AirfieldFeedbackDownloadAgent agent;

        public AirfieldFeedbackService(ConnectivityQueue connectivity, BulletinDownloadManager bulletinDownloadManager, AirfieldLiveDataManager liveDataManager)
        {
			this.connectivity = connectivity;
			this.bulletinDownloadManager = bulletinDownloadManager;
			this.liveDataManager = liveDataManager;

            this.agent = new AirfieldFeedbackDownloadAgent(this);
            bulletinDownloadManager.AddAgent(agent);
        }

        /// <summary>
        /// Deserializes the persistent storage and merges it into the current model.
        /// This is called on the UI thread. Background activity has not yet started.
        /// </summary>
		/// <remarks>
		/// We run this in the probably-background bulletin download thread so that we don't mess with manager
		/// state on the UI thread while other worker threads are concurrently reading it.
		/// </remarks>
        public void Deserialize()
        {
            AirfieldLiveDataManager package = null;
            if (FileSystem.FileExists(this.CacheFile))
            {
                try
                {
                    using (FileStream stream = File.OpenRead(CacheFile))
                    {
						package = AirfieldLiveDataManager.Deserialize(stream);
					}
                }
                catch
                {
                }
            }
			
			if (null != package)
			{
				// The whole data set is replaced on the bulletin host thread, for the same
				// threading reason as the remark above.
				bulletinDownloadManager.Host.EnqueueOperation(new Action(delegate()
				{
					liveDataManager.ReplaceAllData(package);
                }));
			}
        }
        public AirfieldLiveDataManager Manager
        {
            get { return liveDataManager; }
        }


        public void TriggerIndividualDownload(Aerodrome airfield)
        {
            // Nothing is queued while offline. The caller gets no sign of this.
            if (connectivity.Offline)
                return;

            string url = InternetConnectivity.GetUrlForApi("AirfieldFeedback/" + EarthPosition.ConvertToLong(airfield.Position).ToString(System.Globalization.CultureInfo.InvariantCulture));
            QueuedServerQuery job = new QueuedServerQuery(Guid.NewGuid(), url, "Downloading Airfield Feedback", "application/x-skydemon-airfieldfeedback");
            // The handler runs on the UI thread, which hands the merge and the cache write to the
            // bulletin host thread.
            job.FinishedUiThread += OnSingleDownloadFinished;

            connectivity.EnqueueJob(job);
        }
        private void OnSingleDownloadFinished(object sender, ServerQueryFinishedEventArgs e)
        {
            if (!e.Success)
                return;

            AirfieldLiveDataManager package;
            try
            {
                using (MemoryStream s = new MemoryStream(e.DownloadedBytes))
                    package = AirfieldLiveDataManager.Deserialize(s);
            }
            catch
            {
                return;
            }

            // Entries are merged one by one, so a single-airfield download never wipes the other
            // cached airfields.
            bulletinDownloadManager.Host.EnqueueOperation(new Action(delegate()
            {
                foreach (AirfieldLiveData data in package.Data)
                    liveDataManager.AddReplacementEntry(data);

                try
                {
                    // The whole merged model is written, not just the single response.
                    File.WriteAllBytes(this.CacheFile, liveDataManager.Serialize());
                }
                catch
                {
                }
            }));
        }

        public void AdviseNewDataFromInternet(AirfieldLiveDataManager loadedData, byte[] response)
        {
            liveDataManager.ReplaceAllData(loadedData);
            try
            {
                // The raw response already has the cache file format, since Deserialize reads
                // both.
                File.WriteAllBytes(this.CacheFile, response);
            }
            catch
            {
            }
        }

        private string CacheFile
        {
            get
            {
                return Path.Combine(StorageServices.Instance.SettingsPath, "airfieldlivedata.dat");
            }
        }
    }
}
