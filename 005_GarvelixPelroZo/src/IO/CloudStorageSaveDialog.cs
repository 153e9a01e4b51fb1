/*
 * Shows a cloud file picker in save mode and uploads a file under the chosen name. SaveFileShell
 * is the entry point: it refuses to open when offline, strips a matching extension from the
 * default name, records the screen in the selector's static field and pushes it onto the
 * navigation stack. When a name is picked, or Save is pressed while nothing is uploading, the
 * saveFile callback produces the bytes and a put job uploads them. The finished callback then
 * clears the job and either runs finishedAction or reports an error.
 */
using System;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.PelroZo.UI;
using Garvelix.PelroZo.Properties;

namespace Garvelix.PelroZo.IO
{
    internal class CloudStorageSaveDialog : CloudStorageFileSelector
    {
        private SaveFileDelegate saveFile;
        private SkyDemonAction finishedAction;
        private TableViewButton saveButton;

        public CloudStorageSaveDialog(
            ConnectivityQueue connectivity,
            string extension,
            SaveFileDelegate saveFile,
            SkyDemonAction finishedAction)
            : base(connectivity, extension, true)
        {
            this.saveFile = saveFile;
            this.finishedAction = finishedAction;
            this.Title = LanguageStrings.ButtonSaveToCloud;
            this.saveButton = new TableViewButton(LanguageStrings.ButtonSave, OnSaveButtonClick);
            this.RightButton = saveButton;
        }

        private void OnSaveButtonClick(object sender, EventArgs e)
        {
            // A non-null CurrentCloudJob means an upload is still in progress, so further presses
            // are ignored until FinishedDelegate clears it.
            if (CurrentCloudJob == null)
            {
                OnFilePicked();
            }
        }

        protected override void OnFilePicked()
        {
            base.OnFilePicked();
            
            // The caller's callback builds the file contents for the chosen name at the moment of
            // upload. The upload is stamped with the current UTC time.
            byte[] data = saveFile(this.Filename);
            CurrentCloudJob = new CloudStoragePutFileJob(
                Filename, data, DateTime.UtcNow, FinishedDelegate);
            CurrentCloudJob.Go(Connectivity);
        }

        private void FinishedDelegate(CloudStoragePutFileJob job, CloudStorageResponseType status)
        {
            // The upload has ended, so the button can start another.
            CurrentCloudJob = null;
            switch (status)
            {
                case CloudStorageResponseType.OK:
                    finishedAction();
                    break;

                // Connection and subscription failures get no warning from this dialog.
                case CloudStorageResponseType.ConnectionOrSubscriptionError:
                    break;

                // Every other non-OK status is turned into a readable warning.
                default:
                    string message = CloudStorageJob.GetCloudStorageErrorMessage(status);
                    UserInterfaceServices.Instance.ShowWarningMessage(message);
                    break;
            }
        }

        public static void SaveFileShell(ConnectivityQueue connectivity,
            string extension,
            string defaultFilename,
            SaveFileDelegate saveFile,
            SkyDemonAction finishedAction)
        {
            if (connectivity.Offline)
            {
                UserInterfaceServices.Instance.ShowWarningMessage(LanguageStrings.NoticeOfflineMode);
                return;
            }

            var screen = new CloudStorageSaveDialog(connectivity, extension, saveFile, finishedAction);
            // The match ignores case, so a default name of "Trip.ABC" with extension ".abc"
            // becomes "Trip".
            if (defaultFilename.EndsWith(extension, StringComparison.InvariantCultureIgnoreCase))
            {
                defaultFilename = defaultFilename.Substring(
                    0, defaultFilename.Length - extension.Length);
            }
            screen.Filename = defaultFilename;

            CloudStorageFileSelector.staticFileSelector = screen;

            UserInterfaceHelpers.PushOnStack(screen);
        }
    }
}
