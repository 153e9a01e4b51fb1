/*
 * Owns the extended feedback agent and decides which aerodromes need fresh data. The constructor
 * registers the agent with the bulletin manager. SetInterestedAirfields replaces the list and asks
 * for an immediate download of entries that are missing or over an hour old, and
 * TriggerIndividualDownload can first mark an entry stale. Deserialize loads the cache file and
 * queues the merge on the bulletin host, while Serialize writes the manager back. File errors are
 * ignored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Garvelix.Aviation;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Briefing
{
	internal class AirfieldExtendedFeedbackDownloader
	{
		private BulletinDownloadManager bulletinDownloadManager;
		private AirfieldLiveExtendedDataManager manager;
        private List<Aerodrome> interestedAirfields;
		private AirfieldExtendedFeedbackDownloadAgent agent;

        public AirfieldExtendedFeedbackDownloader(BulletinDownloadManager bulletinDownloadManager, AirfieldLiveExtendedDataManager manager)
        {
			this.bulletinDownloadManager = bulletinDownloadManager;
			this.manager = manager;
            this.interestedAirfields = new List<Aerodrome>();

            this.agent = new AirfieldExtendedFeedbackDownloadAgent(this);
            // The list is created before the agent is registered, so InterestedAirfields is ready
            // when the agent reads it.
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
            IEnumerable<AirfieldLiveExtendedData> package = null;
            // A missing or unreadable file leaves package null, and nothing is queued.
            if (FileSystem.FileExists(this.CacheFile))
            {
                try
                {
                    using (FileStream stream = File.OpenRead(CacheFile))
                    {
						package = AirfieldLiveExtendedDataManager.DeserializeFromXml(stream);
					}
                }
                catch
                {
                }
            }

			if (package != null)
			{
				// The merge is queued to the bulletin host instead of running on the calling
				// thread.
				bulletinDownloadManager.Host.EnqueueOperation(new Action(delegate()
				{
                    manager.AddReplacementEntries(package);
                }));
			}
        }
        public AirfieldLiveExtendedDataManager Manager
        {
            get { return manager; }
        }


        public void SetInterestedAirfields(IEnumerable<Aerodrome> airfields)
        {
            interestedAirfields.Clear();
            interestedAirfields.AddRange(airfields);

            RequestDownloadForNecessaryAirfields(airfields);
        }

		private void RequestDownloadForNecessaryAirfields(IEnumerable<Aerodrome> airfields)
		{
			List<Aerodrome> toDownload = new List<Aerodrome>();
			foreach (Aerodrome info in airfields)
			{
				if (AirfieldNeedsUpdating(info))
				{
					toDownload.Add(info);
				}
			}

			if (toDownload.Count != 0)
			{
				// The list passed here has the type ProduceRequest accepts as its state.
				agent.RequestImmediateUpdate(toDownload);
			}
		}
        public IEnumerable<Aerodrome> InterestedAirfields
        {
		    get { return interestedAirfields; }
        }
		
		public void TriggerIndividualDownload(Aerodrome airfield, bool force)
        {
			if (force)
				manager.SetEntryStale(airfield.Position);
            RequestDownloadForNecessaryAirfields(new Aerodrome[] { airfield });
        }
        public bool AirfieldNeedsUpdating(Aerodrome airfield)
        {
			AirfieldLiveExtendedData data = manager.FindLiveData(airfield.Position);
			if (null == data)
			{
				return true;
			}
			
			// Example: downloaded 59 minutes ago is 0.98 hours, so not due; at 60 minutes it is
			// due. An airfield with no entry is always due.
			return (DateTime.UtcNow - data.LastDownloaded).TotalHours >= 1;
        }

        /// <summary>
        /// Serializes the current model into persistent storage.
        /// </summary>
        public void Serialize()
        {
            try
            {
                // File.Create replaces any existing cache. Errors are swallowed, so the file can
                // lag behind the model.
                using (FileStream cacheStream = File.Create(CacheFile))
                {
                    this.manager.Serialize(cacheStream);
                }
            }
            catch
            {
            }
        }

        private string CacheFile
        {
            get
            {
                return Path.Combine(StorageServices.Instance.SettingsPath, "airfieldliveextendeddata.dat");
            }
        }

        public void NotifyClientSideNotesRead(Aerodrome airfield)
        {
			// The cache is rewritten only when the manager reports that something changed.
			if (manager.NotifyClientSideNotesRead(airfield))
				Serialize();
        }
    }
}
