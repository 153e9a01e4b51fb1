/*
 * Runs cloud file operations one at a time. Each public operation first calls EnsureReady, which
 * requires the ConnectivityQueue to be online and no job to be in progress. It then creates the
 * matching job, stores it as CurrentJob and calls Go with this storage. Assigning CurrentJob
 * raises BusyChanged. Setting it back to null makes the storage ready again, and only code in this
 * assembly can do that through the internal setter. Callers should check IsReady first, because
 * any call made while busy or offline throws InvalidOperationException.
 */
using System;
using Garvelix.PelroZo.Properties;

namespace Garvelix.PelroZo.IO
{
    // Offers basic asynchronous operations to a cloud storage file service.
    internal class CloudStorage
    {
        private ConnectivityQueue connectivityQueue;
        private CloudStorageJob currentJob;

        public event EventHandler BusyChanged;

        public CloudStorage(ConnectivityQueue connectivityQueue)
        {
            this.connectivityQueue = connectivityQueue;
        }

        protected virtual void OnBusyChanged(EventArgs e)
        {
            if (this.BusyChanged != null)
            {
                BusyChanged(this, e);
            }
        }

        public void PutFile(string filename, byte[] contents,
            CloudStorageDelegate<CloudStoragePutFileJob> finishedDelegate)
        {
            // This overload stamps the file with the current UTC time as its last-modified value.
            this.PutFile(filename, contents, DateTime.UtcNow, finishedDelegate);
        }

        public void PutFile(string filename, byte[] contents, DateTime lastModified,
            CloudStorageDelegate<CloudStoragePutFileJob> finishedDelegate)
        {
            // The check must come before the assignment, because storing the job makes IsReady
            // false. The job is stored before Go runs, so BusyChanged handlers already see the
            // storage as busy when work begins.
            this.EnsureReady();
            this.CurrentJob = new CloudStoragePutFileJob(filename, contents, lastModified, finishedDelegate);
            this.CurrentJob.Go(this);
        }

        public void ListFiles(CloudStorageRoot root, string directory, string pattern,
            CloudStorageDelegate<CloudStorageListFilesJob> finishedDelegate)
        {
            this.EnsureReady();
            this.CurrentJob = new CloudStorageListFilesJob(root, directory, pattern, finishedDelegate);
            this.CurrentJob.Go(this);
        }

        public void GetFiles(CloudStorageRoot root, string[] filenames,
            CloudStorageDelegate<CloudStorageGetFilesJob> finishedDelegate)
        {
            this.EnsureReady();
            this.CurrentJob = new CloudStorageGetFilesJob(root, filenames, finishedDelegate);
            this.CurrentJob.Go(this);
        }

        public void GetFile(CloudStorageRoot root, string filename,
            CloudStorageDelegate<CloudStorageGetFileJob> finishedDelegate)
        {
            this.EnsureReady();
            this.CurrentJob = new CloudStorageGetFileJob(root, filename, finishedDelegate);
            this.CurrentJob.Go(this);
        }

        public void MoveFile(string oldFilename, string newFilename,
            CloudStorageDelegate<CloudStorageMoveFileJob> finishedDelegate)
        {
            this.EnsureReady();
            this.CurrentJob = new CloudStorageMoveFileJob(oldFilename, newFilename, finishedDelegate);
            this.CurrentJob.Go(this);
        }

        public void DeleteFile(string filename,
            CloudStorageDelegate<CloudStorageDeleteFileJob> finishedDelegate)
        {
            this.EnsureReady();
            this.CurrentJob = new CloudStorageDeleteFileJob(filename, finishedDelegate);
            this.CurrentJob.Go(this);
        }

        public ConnectivityQueue ConnectivityQueue
        {
            get { return this.connectivityQueue; }
        }

        public CloudStorageJob CurrentJob
        {
            get { return this.currentJob; }
            internal set
            {
                // The event fires only on a real change, so assigning the same job again raises
                // nothing.
                if (value != this.currentJob)
                {
                    this.currentJob = value;
                    this.OnBusyChanged(EventArgs.Empty);
                }
            }
        }

        public bool IsBusy
        {
            // Busy depends only on there being a job and ignores connectivity. An idle storage
            // that is offline is therefore neither busy nor ready.
            get { return (this.currentJob != null); }
        }

        public bool IsReady
        {
            get
            {
                // Ready requires both conditions: online and no current job.
                return !this.connectivityQueue.Offline &&
                    this.currentJob == null;
            }
        }

        private void EnsureReady()
        {
            if (!this.IsReady)
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Three statuses map to specific messages. Every other value, including success or any
        /// status added later, falls through to the generic I/O error text.
        /// </summary>
        public static string GetCloudStorageErrorMessage(CloudStorageResponseType status)
        {
            switch (status)
            {
                case CloudStorageResponseType.FilenameMalformedError:
                    return LanguageStrings.NoticeMalformedFilename;

                case CloudStorageResponseType.FileSizeError:
                    return LanguageStrings.NoticeFileSizeTooBig;

                case CloudStorageResponseType.NotFoundError:
                    return LanguageStrings.NoticeFileNotFound;

                default:
                    return LanguageStrings.NoticeCloudStorageIOError;
            }
        }
    }
}
