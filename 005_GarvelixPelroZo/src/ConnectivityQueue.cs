/*
 * Jobs enter through EnqueueJob, wait in pendingJobs, and RunNextJob takes them one by one into
 * runningJob. A QueuedServerQuery is awaited in place, while a DownloadDataJob calls back into
 * NotifyJobFinished when its request ends. Both paths end in FinishJob, which clears runningJob
 * and calls RunNextJob, so each finished job starts the next. pendingJobs and runningJob are
 * shared across threads and are read and written only under the lock on pendingJobs.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Garvelix.Aviation;

namespace Garvelix.PelroZo
{
    /// <summary>
    /// Runs the program's background server jobs (QueuedServerQuery and DownloadDataJob) one at a
    /// time, in the order they were queued. A job queued while another of the same job type still
    /// waits takes that one's place. While Offline a queued job is not run: it finishes at once
    /// with a failure. Every outcome is first shown to PreviewJobFinished, then handed to the job's
    /// own handler on the UI thread; failures are also logged to MessageLog unless
    /// SuppressErrorMessages is set.
    /// </summary>
    internal class ConnectivityQueue
    {
        private IDataManagerHost host;
        private InternetConnectivity connectivity;
        private MessageLog messageLog = new MessageLog();
        private LinkedList<object> pendingJobs = new LinkedList<object>();
        /// <summary>
        /// The job taken off the list and not yet finished; null means no job is running.
        /// </summary>
        private object runningJob;
        private bool offline;

        public event EventHandler OfflineChanged;
        public event EventHandler<JobFinishedEventArgs> PreviewJobFinished;

        public ConnectivityQueue(IDataManagerHost host, InternetConnectivity connectivity)
        {
            this.host = host;
            this.connectivity = connectivity;
        }

        public IDataManagerHost Host
        {
            get { return host; }
        }

        public InternetConnectivity Connectivity
        {
            get { return connectivity; }
        }

        public LicensingService LicensingService
        {
            get { return connectivity.Licensing; }
        }

        public MessageLog MessageLog
        {
            get { return messageLog; }
        }

        public bool SuppressErrorMessages { get; set; }

        public bool Offline
        {
            get { return offline; }
            set
            {
                if (value != offline)
                {
                    offline = value;
                    // Raised only when the value actually changes.
                    if (OfflineChanged != null)
                    {
                        OfflineChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        public void EnqueueJob(QueuedServerQuery job)
        {
            Enqueue(job, job.JobType);
        }

        public void EnqueueJob(DownloadDataJob job)
        {
            // Set so the job can call NotifyJobFinished on this queue when its request ends.
            job.Queue = this;
            Enqueue(job, job.JobType);
        }

        private void Enqueue(object job, Guid jobType)
        {
            lock (pendingJobs)
            {
                // The running job is not in the list, so only a waiting job can be replaced. The
                // new job keeps the old one's place: with [A(type 1), B(type 2)] waiting, queuing
                // C(type 1) gives [C, B].
                for (LinkedListNode<object> node = pendingJobs.First; node != null; node = node.Next)
                {
                    if (GetJobType(node.Value) == jobType)
                    {
                        node.Value = job;
                        return;
                    }
                }
                pendingJobs.AddLast(job);
                // A running job will start the next one through FinishJob, so the new job just
                // waits.
                if (runningJob != null)
                {
                    return;
                }
            }
            // Called outside the lock; RunNextJob checks runningJob again under its own lock, so
            // at most one job is taken even if two callers race.
            RunNextJob();
        }

        private static Guid GetJobType(object job)
        {
            QueuedServerQuery query = job as QueuedServerQuery;
            // Only the two EnqueueJob overloads add to the list, so anything that is not a query
            // is a DownloadDataJob.
            return query != null ? query.JobType : ((DownloadDataJob)job).JobType;
        }

        /// <summary>
        /// Being async void, this returns to the caller at the first await while the query is still
        /// running.
        /// </summary>
        private async void RunNextJob()
        {
            object job;
            lock (pendingJobs)
            {
                if (runningJob != null || pendingJobs.Count == 0)
                {
                    return;
                }
                job = pendingJobs.First.Value;
                pendingJobs.RemoveFirst();
                runningJob = job;
            }

            QueuedServerQuery query = job as QueuedServerQuery;
            if (query == null)
            {
                DownloadDataJob dataJob = (DownloadDataJob)job;
                // Reported through NotifyJobFinished like any other ending, so runningJob is
                // cleared and the queue moves on.
                if (Offline)
                {
                    NotifyJobFinished(dataJob, new InvalidOperationException(Properties.LanguageStrings.NoticeOfflineMode), null, null, false, null, -1);
                    return;
                }
                try
                {
                    // The job reports back through NotifyJobFinished, which runs the next job.
                    dataJob.Execute();
                }
                catch (Exception ex)
                {
                    // Without this, a job that throws before reporting back would leave runningJob
                    // set and stall the queue.
                    NotifyJobFinished(dataJob, ex, null, null, false, null, -1);
                }
                return;
            }

            ServerQueryFinishedEventArgs result;
            try
            {
                if (Offline)
                {
                    // Thrown inside the try so the offline case takes the same failure path as a
                    // failed query.
                    throw new InvalidOperationException(Properties.LanguageStrings.NoticeOfflineMode);
                }
                result = await query.ExecuteAsync(connectivity, true);
            }
            catch (Exception ex)
            {
                result = new ServerQueryFinishedEventArgs(ex, null, null);
            }
            FinishJob(query, result.Exception, delegate { query.OnFinishedUiThread(result); });
        }

        /// <summary>
        /// Called by a DownloadDataJob when its request has ended. A reply that marks the data
        /// token invalid counts as a failure.
        /// </summary>
        internal void NotifyJobFinished(DownloadDataJob job, Exception exception, WebHeaderCollection headers, byte[] downloadedBytes, bool dataInvalid, string dataInvalidMessage, long subscriptionToken)
        {
            // An exception the job already has takes precedence over the invalid-token failure.
            if (exception == null && dataInvalid)
            {
                exception = new DataTokenInvalidException(dataInvalidMessage);
            }
            DownloadDataFinishedEventArgs e = new DownloadDataFinishedEventArgs(job.Data, exception == null, exception, downloadedBytes, headers, dataInvalid);
            FinishJob(job, exception, delegate { job.OnDownloadFinished(e); });
        }

        private void FinishJob(object job, Exception exception, Action notifyJob)
        {
            if (PreviewJobFinished != null)
            {
                PreviewJobFinished(this, new JobFinishedEventArgs(job, exception));
            }
            if (exception != null && !SuppressErrorMessages)
            {
                messageLog.ShowMessage(new Message(exception.Message, MessageSeverity.Severe));
            }
            // The job's handler is handed to the UI thread after the preview event and the log
            // entry.
            host.RunOnUIThread(notifyJob);
            // runningJob is cleared only after the handler is handed over, so the next job starts
            // after that.
            lock (pendingJobs)
            {
                runningJob = null;
            }
            RunNextJob();
        }
    }
}
