/*
 * Polls a server for GAFOR forecast updates while the downloader is marked as interested, and
 * loads the replies into a GaforForecastManager. Turning Interested on starts a five-minute timer,
 * and each tick enqueues a download job on the shared connectivity queue. The request tells the
 * server which data the manager already holds. When a job finishes, an empty successful reply
 * means nothing changed; any other successful reply is deserialized into the manager. A reply that
 * fails to deserialize is reported as a severe message in the queue's message log.
 */
using System;
using Garvelix.Aviation.Managers;
using Garvelix.Aviation.Weather;
using Garvelix.PelroZo.Properties;
using System.Globalization;
using System.IO;

namespace Garvelix.PelroZo.Briefing
{
    class GaforForecastDownloader
    {
        /// <summary>
        /// Every download job built by this class is given this same fixed Guid.
        /// </summary>
        private static readonly Guid gaforDownloadJobGuid = new Guid("{C17F6EF6-15AC-4483-A5F8-B35C16C7D059}");

        private DateTime lastUpdated = DateTime.MinValue;

        private ConnectivityQueue connectivityQueue;
        private GaforForecastManager forecastManager;
        private bool interested;
        private IndependentTimer refreshTimer;

        public GaforForecastDownloader(ConnectivityQueue connectivityQueue, AirwayManager airwayManager, AirspaceManager airspaceManager)
        {
            this.connectivityQueue = connectivityQueue;
            forecastManager = new GaforForecastManager(airwayManager, airspaceManager);
            refreshTimer = new IndependentTimer(TimeSpan.FromMinutes(5.0));
            refreshTimer.Tick += new EventHandler(OnRefreshTimerTick);
        }

        private void OnRefreshTimerTick(object sender, EventArgs e)
        {
            CheckForUpdates();
        }

        private void OnDownloadJobFinished(object sender, DownloadDataFinishedEventArgs e)
        {
            // Failed downloads are dropped silently and leave the manager's data as it was.
            if (e.Success)
            {
                if (e.DownloadedBytes.Length == 0)
                {
                    // No updates
                    return;
                }

                try
                {
                    using (MemoryStream ms = new MemoryStream(e.DownloadedBytes))
                    {
                        forecastManager.Deserialize(ms);
                    }
                }
                catch
                {
                    connectivityQueue.MessageLog.ShowMessage(new Aviation.Message(String.Format(LanguageStrings.NoticeWebDataCorruption, "GAFOR"), Aviation.MessageSeverity.Severe));
                }
            }
        }

        public GaforForecastManager ForecastManager
        {
            get { return forecastManager; }
        }

        public bool Interested
        {
            get { return interested; }
            set
            {
                // Assigning the current value again does nothing, so the timer is neither
                // restarted nor a duplicate check queued.
                if (value != interested)
                {
                    interested = value;
                    if (value) refreshTimer.Start(); else refreshTimer.Stop();

                    // This runs on a change in either direction, including when interest is
                    // switched off, if five minutes have passed since lastUpdated.
                    if ((DateTime.UtcNow - lastUpdated).TotalMinutes >= 5.0)
                    {
                        CheckForUpdates();
                    }
                }
            }
        }

        private void CheckForUpdates()
        {
            // With no data yet the valid parameter is empty. Otherwise it is the last change as a
            // Windows file time, formatted with the invariant culture so the digits are never
            // localized.
            string validParam = forecastManager.LastDataChange == DateTime.MinValue ? string.Empty : forecastManager.LastDataChange.ToFileTimeUtc().ToString(CultureInfo.InvariantCulture);
            DownloadDataJob job = new DownloadDataJob(gaforDownloadJobGuid, string.Format("{0}://{1}/gafor.aspx?action=updates&valid={2}", InternetConnectivity.ServerScheme, InternetConnectivity.ServerAddress, validParam), "Downloading GAFOR");
            job.DownloadFinished += new EventHandler<DownloadDataFinishedEventArgs>(OnDownloadJobFinished);
            connectivityQueue.EnqueueJob(job);
        }
    }
}
