/*
 * Fetches one named file from cloud storage and reports the outcome to a callback given at
 * construction. CreateDownloadDataJob builds a query against the shared service URL with a getfile
 * action and the URL-encoded filename. JobFinished turns the query result into a
 * CloudStorageResponseType. The bytes are kept only for an OK response, so the DownloadedBytes
 * property stays null in every other case.
 */
using System;
using Garvelix.PelroZo;

namespace Garvelix.PelroZo.IO
{
    internal delegate void CloudStorageDelegate<T>(T job, CloudStorageResponseType status);

    internal class CloudStorageGetFileJob : CloudStorageJob
    {
        private String filename;
        private CloudStorageDelegate<CloudStorageGetFileJob> finishedDelegate;
        private byte[] downloadedBytes = null;

        public CloudStorageGetFileJob(CloudStorageRoot root, string filename, CloudStorageDelegate<CloudStorageGetFileJob> finishedDelegate)
            : base(root)
        {
            this.filename = filename;
            this.finishedDelegate = finishedDelegate;
        }

        protected override ServerQuery CreateDownloadDataJob()
        {
            // A fresh Guid identifies each query. Encoding the filename keeps characters such as
            // '&' or spaces from breaking the query string.
            return new QueuedServerQuery(
                Guid.NewGuid(),
                ServiceUrl + "&action=getfile" + 
                    "&filename=" + InternetConnectivity.UrlEncode(filename),
                "Loading File",
                "application/x-skydemon-cloud");
        }

        protected override void JobFinished(ServerQueryFinishedEventArgs e)
        {
            // Without a callback nothing is reported and the downloaded bytes are not stored.
            if (finishedDelegate != null)
            {
                if (e.Success)
                {
                    // A successful transport can still carry a storage-level error, which is read
                    // from the response headers.
                    CloudStorageResponseType responseType = CloudStorageJob.GetResponseType(e.Headers);
                    if (responseType == CloudStorageResponseType.OK)
                    {
                        this.downloadedBytes = e.DownloadedBytes;
                    }
                    finishedDelegate(this, responseType);
                }
                else
                {
                    // Any transport failure is reported as ConnectionOrSubscriptionError, without
                    // reading the headers.
                    finishedDelegate(this, CloudStorageResponseType.ConnectionOrSubscriptionError);
                }
            }
        }

        public string Filename
        {
            get { return filename; }
        }

        public byte[] DownloadedBytes
        {
            get { return downloadedBytes; }
        }
    }
}
