using System;

namespace Garvelix.PelroZo
{
    /// <summary>
    /// How far a file download has got. TotalBytes is 0 while the server has not said the size.
    /// </summary>
    internal class ServerDownloadProgressEventArgs : EventArgs
    {
        public ServerDownloadProgressEventArgs(ServerDownloadFileQuery job, int bytesDownloaded, int totalBytes)
        {
            this.Job = job;
            this.BytesDownloaded = bytesDownloaded;
            this.TotalBytes = totalBytes;
        }

        public ServerDownloadFileQuery Job { get; private set; }

        public int BytesDownloaded { get; private set; }

        public int TotalBytes { get; private set; }
    }
}
