using System;

namespace Garvelix.PelroZo
{
    /// <summary>
    /// The outcome of a server query: on success the reply's bytes and headers, otherwise the
    /// exception that ended it.
    /// </summary>
    internal class ServerQueryFinishedEventArgs : EventArgs
    {
        public ServerQueryFinishedEventArgs(Exception exception, byte[] downloadedBytes, ServerQueryHeaders headers)
        {
            this.Exception = exception;
            this.DownloadedBytes = downloadedBytes;
            this.Headers = headers;
        }

        public bool Success
        {
            get { return Exception == null; }
        }

        public Exception Exception { get; private set; }

        public byte[] DownloadedBytes { get; private set; }

        public ServerQueryHeaders Headers { get; private set; }
    }
}
