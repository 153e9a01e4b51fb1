/*
 * Shows a progress screen that runs a cloud sync of the aircraft directory's files with the
 * aircraft extension while the screen is visible. Appearing starts a new CloudStorageSync and
 * status updates feed the screen's Status. Success, failure and leaving the screen all go through
 * DestroySync, which cancels the sync, detaches the handlers and, if the sync changed local files,
 * calls the supplied delegate. DestroySync does nothing once sync is null, so the disappearing
 * call after a finished sync has no effect.
 */
using Garvelix.PelroZo.IO;
using Garvelix.PelroZo.UI;
using Garvelix.PelroZo.Properties;
using System;

namespace Garvelix.PelroZo.Planning
{
    class AircraftSyncScreen : ProgressViewController
    {
        private ApplicationEnvironment environment;
        private Action notifyChangesDelegate;

        private CloudStorageSync sync;

        public AircraftSyncScreen(ApplicationEnvironment environment, Action notifyChangesDelegate)
        {
            this.environment = environment;
            this.notifyChangesDelegate = notifyChangesDelegate;

            Title = LanguageStrings.ButtonSyncWithCloud;
        }

        public override void OnDisappearing()
        {
            DestroySync();
            base.OnDisappearing();
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
            StartSyncOperation();
        }

        private void StartSyncOperation()
        {
            sync = new CloudStorageSync(environment.InternetConnectivity, new ExtensionLocalDirectoryMapping(AircraftManager.Extension, StorageServices.Instance.AircraftPath));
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
            DestroySync();
            ShowFinishedWithSuccess("Done");
        }

        private void OnSyncFailed(object sender, ExceptionEventArgs e)
        {
            DestroySync();
            ShowFinishedWithError(e.Exception.Message);
        }

        private void DestroySync()
        {
            if (sync != null)
            {
                // Read before the sync is cancelled and released, so the delegate runs after
                // cleanup and at most once per sync.
                bool changesMade = sync.LocalChanges;
                sync.Cancel();
                sync.Failed -= OnSyncFailed;
                sync.Succeeded -= OnSyncSucceeded;
                sync.StatusUpdated -= OnStatusUpdated;
                sync = null;

                if (changesMade)
                    notifyChangesDelegate();
            }
        }
    }
}
