/*
 * Syncs the waypoint and aircraft directories with cloud storage, running at most one
 * CloudStorageSync at a time. Instance stays null until Initialize is called, and each call to
 * Initialize replaces it. Saving a file, or being told of a different cloud timestamp, starts a
 * sync. On success the sync's timestamp is kept, so a repeated notification with the same
 * timestamp does not sync again. On either outcome the finished sync is dropped, which allows the
 * next one to start.
 */
#region Using directives

using System;
using System.Collections.Generic;
using Garvelix.Aviation.Managers;
using Garvelix.PelroZo.IO;

#endregion

namespace Garvelix.PelroZo.IO
{
	internal class CloudStorageSyncManager
	{
		private static CloudStorageSyncManager instance;
		private InternetConnectivity connectivity;
		private DateTime cloudTimestamp;

		private CloudStorageSyncManager(InternetConnectivity connectivity)
		{
			this.connectivity = connectivity;
		}

		public static CloudStorageSyncManager Instance
		{
			get { return instance; }
		}

		public static void Initialize(InternetConnectivity connectivity)
		{
			instance = new CloudStorageSyncManager(connectivity);
		}

		private void StartSync()
		{
			// Only one sync may run at a time, so a second start while workingSync is set throws.
			if (workingSync != null)
				throw new InvalidOperationException();

			// Go go go
			List<ExtensionLocalDirectoryMapping> mappings = new List<ExtensionLocalDirectoryMapping>();
			// Each mapping ties a file extension to the local directory that holds those files.
			mappings.Add(new ExtensionLocalDirectoryMapping(UserWaypointManager.Extension, StorageServices.Instance.WaypointsPath));
			mappings.Add(new ExtensionLocalDirectoryMapping(".aircraft", StorageServices.Instance.AircraftPath));

			workingSync = new CloudStorageSync(connectivity, mappings.ToArray());
			workingSync.Succeeded += OnWorkingSyncSucceeded;
			workingSync.Failed += OnWorkingSyncFailed;
			workingSync.Go();
		}

		private void OnWorkingSyncSucceeded(object sender, EventArgs e)
		{
			dirty = false;
			// MinValue means the sync reported no timestamp, so the previously known one is kept.
			if (workingSync.CloudTimestamp != DateTime.MinValue)
				cloudTimestamp = workingSync.CloudTimestamp;
			DestroySync();
		}

		private void OnWorkingSyncFailed(object sender, ExceptionEventArgs e)
		{
			DestroySync();
		}

		private void DestroySync()
		{
			if (workingSync != null)
			{
				// Handlers are detached so that late events from the discarded sync no longer
				// reach this manager.
				workingSync.Succeeded -= OnWorkingSyncSucceeded;
				workingSync.Failed -= OnWorkingSyncFailed;
				workingSync = null;
			}
		}

		/// <summary>
		/// A sync uploads every local file newer than its cloud copy, the saved file with them; a
		/// file saved while one runs goes up with the next.
		/// </summary>
		public void NotifyFileSavedForImmediateUpload(string file)
		{
			dirty = true;
			// If a sync is already running, no second one is started here.
			if (workingSync == null)
				StartSync();
		}

		public bool IsSyncing { get { return workingSync != null; } }

		public void NotifyCloudTimestamp(DateTime cloudTimestamp)
		{
			// The timestamp is stored before syncing, so the same value reported again does not
			// restart a sync.
			if (cloudTimestamp != this.cloudTimestamp)
			{
				this.cloudTimestamp = cloudTimestamp;
				dirty = true;
				StartSync();
			}
		}

		private bool dirty;
		private CloudStorageSync workingSync;
	}
}
