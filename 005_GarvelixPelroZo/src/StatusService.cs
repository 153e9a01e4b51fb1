/*
 * Polls every 20 seconds after Start. While the logged-in subscription has expired, it asks for a
 * license refresh at most hourly when a connection is available, and otherwise shows an expiry
 * reminder more often the longer the license has been expired. Otherwise it fetches the server's
 * chart list, at most once every 6 hours. It compares the list's produced dates with the loaded
 * charts and raises ShowChartUpdate if the user accepts an update prompt. When no chart is newer,
 * it may offer a software upgrade, at most once a week.
 */
using System;
using System.Collections.Generic;
using Garvelix.Aviation;
using Garvelix.Aviation.Loaders;
using Garvelix.Aviation.Managers;
using Garvelix.PelroZo.IO;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.Setup;
using System.Windows.Forms;
using System.IO;
using Garvelix.PelroZo.Planning;

namespace Garvelix.PelroZo
{
	/// <summary>
	/// Checks periodically for chart updates and other things.
	/// </summary>
	class StatusService
	{
		private DataManager dataManager;
		private InternetConnectivity connectivity;

        private GpsServices gps;
		private LastDisplayOptions lastDisplayOptions;
        private LicensingService licensing;

		/// <summary>
		/// Set only after a chart list has been parsed into a non-null result, so failed checks are
		/// retried on later ticks.
		/// </summary>
		private DateTime lastSuccessfulChartCheckTime;
		/// <summary>
		/// Together with the 24-hour gate, this keeps a declined chart prompt from reappearing for
		/// a day.
		/// </summary>
		private DateTime lastChartPromptTime;

        /// <summary>
        /// Start of the current reminder interval; it is parked far in the future while a reminder
        /// is on screen.
        /// </summary>
        private DateTime lastExpiryPromptTime;
        private DateTime lastExpiryCheckTime;

		private IndependentTimer checkTimer;
		/// <summary>
		/// Keeps a second chart query from starting while one is still awaited across later ticks.
		/// </summary>
		private bool checkInProgress;

		public event EventHandler ShowChartUpdate;

		public StatusService(DataManager dataManager, InternetConnectivity connectivity, GpsServices gps, LastDisplayOptions lastDisplayOptions, LicensingService licensing)
		{
			this.dataManager = dataManager;
			this.connectivity = connectivity;
            this.gps = gps;
            this.lastDisplayOptions = lastDisplayOptions;
            this.licensing = licensing;

			this.checkTimer = new IndependentTimer(TimeSpan.FromSeconds(20));
			this.checkTimer.Tick += OnCheckTimerTick;
		}

		protected virtual void OnShowChartUpdate(EventArgs e)
		{
			if (ShowChartUpdate != null)
			{
				ShowChartUpdate(this, e);
			}
		}

		public void Start()
		{
			this.checkTimer.Start();
		}
        
		// Careful - async void calls can bring the app down
		private async void OnCheckTimerTick(object sender, EventArgs e)
		{
            ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.UsedSkyDemon);
            // The expiry path and the chart-check path are exclusive, so no chart checks run while
            // the subscription is expired.
            if ((licensing.DeviceLogin != null) && (DateTime.UtcNow > licensing.DeviceLogin.SubscriptionLicense.ValidTo))
            {
                // A license refresh and a reminder never happen on the same tick; the reminder is
                // only considered when a refresh is not due or no connection is available.
                if (DateTime.UtcNow >= lastExpiryCheckTime.AddMinutes(60) && connectivity.ConnectionMonitor.IsConnectionAvailable)
                {
                    lastExpiryCheckTime = DateTime.UtcNow;
                    licensing.TriggerLicenseUpdate(connectivity);
                }
                else
                {
                    TimeSpan timeSinceExpiry = DateTime.UtcNow - licensing.DeviceLogin.SubscriptionLicense.ValidTo;
                    // For example, 10 days after expiry the interval is 10 minutes, so the next
                    // reminder is due 10 minutes after the last one was closed.
                    DateTime sp = lastExpiryPromptTime.AddMinutes(GetExpiryNoticeFrequencyMinutes(timeSinceExpiry));
                    if (DateTime.UtcNow >= sp)
                    {
                        // The far-future value blocks further reminders while this one is open;
                        // the close callback then restarts the interval from the moment of
                        // closing.
                        lastExpiryPromptTime = new DateTime(2100, 1, 1);

                        string bodyText = string.Format(licensing.DeviceLogin.LicenseType == SkyDemonLicenseType.Evaluation ? Properties.LanguageStrings.NoticeTrialExpired : Properties.LanguageStrings.NoticeSubscriptionExpired, FormattingOptions.Default.FormatDate(licensing.DeviceLogin.SubscriptionLicense.ValidTo, false));
                        UserInterfaceServices.Instance.ShowMessage(bodyText, delegate { lastExpiryPromptTime = DateTime.UtcNow; });
                    }
                } 
            }
            else
            {
                // Every gate must pass: 6 hours since the last good check, 24 hours since the last
                // chart prompt, no query in flight, a connection available, no background data
                // load, and the GPS device closed.
                if (DateTime.UtcNow > lastSuccessfulChartCheckTime.AddHours(6) &&
                    DateTime.UtcNow > lastChartPromptTime.AddHours(24) &&
                    !checkInProgress &&
                    connectivity.ConnectionMonitor.IsConnectionAvailable &&
                    !dataManager.IsBackgroundLoading &&
                    !gps.IsDeviceOpen)
                {
                    checkInProgress = true;

                    ServerQueryFinishedEventArgs e2;
                    ServerQuery query = new ServerQuery(InternetConnectivity.GetUrlForApi("Chart/List"), "application/x-skydemon-chartslist");
                    // Any exception from the query ends the handler here, so none escapes the
                    // async void method.
                    try
                    {
                        e2 = await query.ExecuteAsync(connectivity, true);
                    }
                    catch
                    {
                        return;
                    }
                    finally
                    {
                        // Runs on both success and failure, so a failed query never leaves checks
                        // blocked.
                        checkInProgress = false;
                    }

                    ProcessChartUpdateCheckResults(e2);
                }
            }
		}

        /// <summary>
        /// Under 7 days since expiry gives 30 minutes, under 14 days gives 10, and after that 5.
        /// </summary>
        private int GetExpiryNoticeFrequencyMinutes(TimeSpan timeSinceExpiry)
        {
            if (timeSinceExpiry.TotalDays < 7)
                return 30;
            if (timeSinceExpiry.TotalDays < 14)
                return 10;
            return 5;
        }

		private void ProcessChartUpdateCheckResults(ServerQueryFinishedEventArgs result)
		{
            Version latestSoftwareVersion;
            DateTime minimumCompatiblePastSoftwareReleaseDate;
            int overallResultCode;
            List<AvailableCountry> availableCountryCharts = null;
			try
			{
				// A parse failure or a null list returns before lastSuccessfulChartCheckTime is
				// updated.
				availableCountryCharts = AvailableData.InterpretChartAvailability(new MemoryStream(result.DownloadedBytes),
                    out latestSoftwareVersion, out minimumCompatiblePastSoftwareReleaseDate, out overallResultCode);
			}
			catch
			{
				return;
			}

			if (availableCountryCharts == null)
			{
				return;
			}

			lastSuccessfulChartCheckTime = DateTime.UtcNow;

			List<ChartFile> availableCharts = new List<ChartFile>();

			foreach (AvailableCountry country in availableCountryCharts)
			{
				foreach (ChartFile chart in country.Charts)
				{
					availableCharts.Add(chart);
				}
			}

			// At most one prompt is shown per check: the software upgrade is offered only when no
			// chart update was prompted.
			if (!CheckForUpdatedCharts(availableCharts))
			{
                PromptForSoftwareUpdateIfNecessary(latestSoftwareVersion);
			}
		}

        private bool PromptForSoftwareUpdateIfNecessary(Version latestSoftwareVersion)
        {
            // Only Major.Minor.Build of the running product are compared; for example, a server
            // version of 4.2.1 against a local 4.2.0 prompts when the last upgrade prompt was more
            // than 7 days ago.
            Version local = new Version(ApplicationEnvironment.ProductVersion.Major, ApplicationEnvironment.ProductVersion.Minor, ApplicationEnvironment.ProductVersion.Build);
            if (latestSoftwareVersion > local && DateTime.UtcNow > lastDisplayOptions.LastPromptedForSoftwareUpgrade.AddDays(7))
            {
                lastDisplayOptions.LastPromptedForSoftwareUpgrade = DateTime.UtcNow;
                // Show prompt
                string str = (string)Properties.LanguageStrings.NoticeNewSoftwareAvailablePC;
                str = string.Format(str, latestSoftwareVersion.ToString(), local.ToString());

                UserInterfaceServices.Instance.ShowYesNo(str, LaunchSoftwareUpdate);
                return true;
            }

            return false;
        }

        private void LaunchSoftwareUpdate()
        {
            ApplicationEnvironment environment = (ApplicationEnvironment)dataManager.Host;
            // The flag is set before Finish, so it is already in place while the interface shuts
            // down.
            Program.ShowUpgradeUI = true;
            environment.Interface.Finish();
        }

		private bool CheckForUpdatedCharts(List<ChartFile> availableCharts)
		{
			List<ChartFile> updatedCharts = new List<ChartFile>();

			foreach (LoadedChartFile loaded in dataManager.ChartLoader.GetLoadedCharts())
			{
				if (loaded.Chart != null)
				{
					ChartFile available = DataSetup.FindInstalledChart(availableCharts, loaded.Chart);
					if (available != null)
					{
						// Dates coming out of the server are only accurate to the nearest 10 seconds or so
						if (available.Produced > loaded.Chart.Produced.AddSeconds(10))
						{
							updatedCharts.Add(loaded.Chart);
						}
					}
				}
			}

			if (updatedCharts.Count == 0)
			{
				return false;
			}

			string message;
			if (updatedCharts.Count == 1)
			{
				message = string.Format(Properties.LanguageStrings.NoticeChartUpdateAvailableSingle, updatedCharts[0].Name);
			}
			else
			{
				message = Properties.LanguageStrings.NoticeChartUpdateAvailableMultiple;
			}

			// Stamped before the prompt is shown, so the 24-hour gate applies whatever the user
			// answers.
			lastChartPromptTime = DateTime.UtcNow;

			UserInterfaceServices.Instance.ShowYesNo(message, delegate
			{
				// Clearing the stamp lifts the 24-hour gate, so later checks can prompt again
				// without waiting a day.
				lastChartPromptTime = DateTime.MinValue;
				OnShowChartUpdate(EventArgs.Empty);
			});

			return true;
		}
	}
}
