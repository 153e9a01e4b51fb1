using System;

namespace Garvelix.PelroZo
{
    /// <summary>
    /// A server query that runs in its turn in the ConnectivityQueue. The outcome, success or
    /// failure, comes back on the UI thread through FinishedUiThread. A query queued while another
    /// of the same JobType still waits takes that one's place.
    /// </summary>
    internal class QueuedServerQuery : ServerQuery
    {
        public QueuedServerQuery(Guid jobType, string url, string friendlyStatus, string expectedMimeType = null)
            : base(url, expectedMimeType)
        {
            this.JobType = jobType;
            this.FriendlyStatus = friendlyStatus;
        }

        public Guid JobType { get; private set; }

        public string FriendlyStatus { get; private set; }

        public event EventHandler<ServerQueryFinishedEventArgs> FinishedUiThread;

        internal void OnFinishedUiThread(ServerQueryFinishedEventArgs e)
        {
            if (FinishedUiThread != null)
            {
                FinishedUiThread(this, e);
            }
        }
    }
}
