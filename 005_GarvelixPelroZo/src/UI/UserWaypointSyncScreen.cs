using System;
using System.Collections.Generic;
using System.IO;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.PelroZo.IO;
using Garvelix.PelroZo.Properties;

namespace Garvelix.PelroZo.UI
{
    /// <summary>
    /// A progress view controller that handles synchronising user waypoints with the cloud.
    /// </summary>
    internal class UserWaypointSyncScreen : ProgressViewController
    {
        #region Fields

        private ApplicationEnvironment environment;
        private Action notifyChangesDelegate;

        /// <summary>
        /// Set when the screen disappears and checked after every await, so a dismissed screen
        /// never shows a result or starts a sync.
        /// </summary>
        private bool closed;

        /// <summary>
        /// Incremented each time the screen appears, so a run started by an earlier appearance
        /// stops after its next await.
        /// </summary>
        private int generation;

        CloudStorageSync sync; // sync in progress

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="UserWaypointSyncScreen"/> class.
        /// </summary>
        /// <param name="environment">The application environment.</param>
        /// <param name="notifyChangesDelegate">Called when changes have been downloaded and need to be shown on the map.</param>
        public UserWaypointSyncScreen(ApplicationEnvironment environment, Action notifyChangesDelegate)
        {
            this.environment = environment;
            this.notifyChangesDelegate = notifyChangesDelegate;

            Title = LanguageStrings.ButtonSyncWithCloud;
        }

        #endregion

        #region Event Sinks

        /// <summary>
        /// Occurs when the owner picture box is disappearing from view.
        /// </summary>
        public override void OnDisappearing()
        {
            // Set before the sync is torn down so that any pending download or delete step returns
            // without touching the screen.
            closed = true;
            DestroySync();
            
            base.OnDisappearing();
        }

        /// <summary>
        /// Called when the owner has just appeared.
        /// </summary>
        public override async void OnAppeared()
        {
            base.OnAppeared();

            closed = false;
            int run = ++generation;
            // Only the legacy file is requested, so a successful job is read as DownloadedFiles[0]
            // below.
            CloudStorageGetFilesJob currentCloudJob = new CloudStorageGetFilesJob(CloudStorageRoot.User, new string[] { "default.waypoints.gpx" });
            try
            {
                await currentCloudJob.ExecuteAsync(environment.InternetConnectivity);

                if (closed || run != generation) // the downloads step was cancelled
                {
                    return;
                }
            }
            catch (CloudException ex)
            {
                if (closed || run != generation) // the downloads step was cancelled
                {
                    return;
                }

                // A missing legacy file means there is nothing to migrate, so the sync starts
                // straight away.
                if (ex.ResponseType == CloudStorageResponseType.NotFoundError) // the file doesn't exist, which isn't a big deal
                {
                    StartSyncOperation();
                }
                else // any other failure means the sync would fail anyway, so tell the user
                {
                    ShowFinishedWithError(ex.Message);
                }

                return;
            }
            catch (Exception ex)
            {
                if (!closed && run == generation) // the downloads step was cancelled
                {
                    ShowFinishedWithError(ex.Message);
                }

                return;
            }

            // If we've downloaded default.waypoints.gpx then migrate its waypoints into a LegacyCloud user file
            if (MigrateLegacyCloudWaypoints(currentCloudJob.DownloadedFiles[0].Contents))
            {
                // The cloud copy is deleted only after its waypoints exist locally (or were
                // migrated before), so they are never lost. The sync starts only if the delete
                // succeeds.
                await DeleteLegacyCloudWaypoints();
            }    
        }

        #endregion

        /// <summary>
        /// Deletes the legacy cloud file and then starts the sync. On failure it shows the error
        /// and does not sync.
        /// </summary>
        private async System.Threading.Tasks.Task DeleteLegacyCloudWaypoints()
        {
            int run = generation;
            CloudStorageDeleteFileJob currentCloudJob = new CloudStorageDeleteFileJob("default.waypoints.gpx");
            try
            {
                await currentCloudJob.ExecuteAsync(environment.InternetConnectivity);

                if (closed || run != generation) // the downloads step was cancelled
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                if (!closed && run == generation) // the downloads step was cancelled
                {
                    ShowFinishedWithError(ex.Message);
                }

                return;
            }

            StartSyncOperation();
        }

        /// <summary>
        /// Returns true when the migration is already done, when every waypoint was a duplicate, or
        /// when the new file was saved. Returns false only after showing an error.
        /// </summary>
        private bool MigrateLegacyCloudWaypoints(byte[] downloadedBytes)
        {
            const string legacyCloudAirspaceFileName = "LegacyCloud";

            // Already migrated?
            if (FileSystem.FileExists(System.IO.Path.Combine(StorageServices.Instance.WaypointsPath, legacyCloudAirspaceFileName + UserWaypointManager.Extension)))
            {
                // An existing LegacyCloud file counts as proof of an earlier migration, and the
                // downloaded contents are ignored.
                return true;
            }

            // Import
            List<UserWaypoint> waypoints = null;
            using (MemoryStream ms = new MemoryStream(downloadedBytes))
            {
                try
                {
                    waypoints = UserWaypointManager.ImportFromGpx(ms);

                    if (waypoints == null)
                    {
                        throw new Exception("No waypoints were found.");
                    }
                }
                catch (Exception ex)
                {
                    ShowFinishedWithError(ex.Message);
                    return false;
                }
            }

            // Weed out existing waypoints with same name and id (one must be able to move a waypoint from user to the cloud without duplicating it)
            for (int j = waypoints.Count - 1; j >= 0; j--)
            {
                // Walking from the end lets RemoveAt(j) drop an entry without shifting entries not
                // yet visited.
                UserWaypoint wpt = waypoints[j];

                // Only the single nearest user waypoint within 0.01 is compared. It counts as a
                // duplicate only if both name and identifier also match.
                UserWaypoint existing = environment.DataManager.WaypointManager.UserWaypointManager.FindNearest(wpt.Position, 0.01);
                if (existing != null)
                {
                    if (existing.Name == wpt.Name && existing.Identifier == wpt.Identifier)
                    {
                        waypoints.RemoveAt(j);
                    }
                }
            }

            // Save new waypoints to disk
            if (waypoints.Count > 0)
            {
                try
                {
                    UserWaypointFile file = environment.DataManager.WaypointManager.UserWaypointManager.AddNewFolder(StorageServices.Instance.WaypointsPath, legacyCloudAirspaceFileName);
                    environment.DataManager.WaypointManager.UserWaypointManager.SaveChanges(StorageServices.Instance.WaypointsPath, file, waypoints);
                    notifyChangesDelegate();
                }
                catch (Exception ex)
                {
                    ShowFinishedWithError(ex.Message);
                    return false;
                }
            }

            // If every waypoint was a duplicate, no file is written, yet the result is still true
            // so the legacy cloud file gets deleted.
            return true;
        }

        #region Handle Sync

        private void StartSyncOperation()
        {
            sync = new CloudStorageSync(environment.InternetConnectivity, new ExtensionLocalDirectoryMapping[] { new ExtensionLocalDirectoryMapping(UserWaypointManager.Extension, StorageServices.Instance.WaypointsPath) });
            sync.Failed += OnSyncFailed;
            sync.Succeeded += OnSyncSucceeded;
            sync.StatusUpdated += OnStatusUpdated;

            sync.Go();
        }

        private void OnStatusUpdated(object sender, SyncStatusEventArgs e)
        {
            Status = e.Status;
        }

        private void OnSyncSucceeded(object sender, EventArgs e)
        {
            // Torn down first so the handlers are detached and the map is refreshed if the sync
            // changed local files.
            DestroySync();
            environment.Options.UserWaypointVisibilityOptions.CloudFilesDirty = false;
            ShowFinishedWithSuccess("Done");
        }

        private void OnSyncFailed(object sender, ExceptionEventArgs e)
        {
            DestroySync();
            ShowFinishedWithError(e.Exception.Message);
        }

        #endregion

        #region Helpers

        private void DestroySync()
        {
            if (sync != null)
            {
                // Read before the sync is cancelled and released, so local changes already made
                // still trigger a map refresh.
                bool localChanges = sync.LocalChanges;
                sync.Cancel();
                // Handlers are removed so no later event from this instance reaches the screen.
                sync.Failed -= OnSyncFailed;
                sync.Succeeded -= OnSyncSucceeded;
                sync.StatusUpdated -= OnStatusUpdated;
                sync = null;

                if (localChanges)
                {
                    notifyChangesDelegate();
                }
            }    
        }

        #endregion
    }
}
