using System;

namespace Garvelix.PelroZo
{
    /// <summary>
    /// Decides whether the program uses the internet, and sets the connectivity queue offline
    /// whenever it may not: when the options hold a reason to stay offline or, in flight, forbid
    /// internet use (ForcedOffline); when the device has no connection (NoConnectionAvailable); or
    /// after a job failed because the server refused the device's data token or could not be
    /// reached properly (OfflineDueToException, until Retry).
    /// </summary>
    internal class InternetUsageManager
    {
        private ConnectivityQueue queue;
        private CommunicationOptions options;
        private InternetUsageStatus status = InternetUsageStatus.Online;
        private Exception lastException;
        private bool inFlight;

        public event EventHandler StatusChanged;

        public InternetUsageManager(ConnectivityQueue queue, CommunicationOptions options)
        {
            this.queue = queue;
            this.options = options;
            queue.PreviewJobFinished += OnPreviewJobFinished;
            options.OptionsChanged += OnConditionsChanged;
            if (queue.Connectivity.ConnectionMonitor != null)
            {
                queue.Connectivity.ConnectionMonitor.ConnectionAvailabilityChanged += OnConditionsChanged;
            }
            Update();
        }

        public InternetUsageStatus Status
        {
            get { return status; }
        }

        public Exception LastException
        {
            get { return lastException; }
        }

        public bool InFlight
        {
            get { return inFlight; }
            set
            {
                inFlight = value;
                Update();
            }
        }

        public bool CanRetry()
        {
            return status == InternetUsageStatus.OfflineDueToException;
        }

        public void Retry()
        {
            lastException = null;
            Update();
        }

        private void OnPreviewJobFinished(object sender, JobFinishedEventArgs e)
        {
            if (e.Exception is DataTokenInvalidException || e.Exception is GenericInternetAccessException)
            {
                lastException = e.Exception;
                Update();
            }
        }

        private void OnConditionsChanged(object sender, EventArgs e)
        {
            Update();
        }

        private void Update()
        {
            InternetUsageStatus newStatus;
            if (options.TemporarilyOffline || (inFlight && !options.UseInternetWhileFlying))
            {
                newStatus = InternetUsageStatus.ForcedOffline;
            }
            else if (queue.Connectivity.ConnectionMonitor != null && !queue.Connectivity.ConnectionMonitor.IsConnectionAvailable)
            {
                newStatus = InternetUsageStatus.NoConnectionAvailable;
            }
            else if (lastException != null)
            {
                newStatus = InternetUsageStatus.OfflineDueToException;
            }
            else
            {
                newStatus = InternetUsageStatus.Online;
            }

            queue.Offline = newStatus != InternetUsageStatus.Online;
            if (newStatus != status)
            {
                status = newStatus;
                if (StatusChanged != null)
                {
                    StatusChanged(this, EventArgs.Empty);
                }
            }
        }
    }
}
