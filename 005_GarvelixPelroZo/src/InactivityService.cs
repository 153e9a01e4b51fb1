/*
 * Takes the app offline after 25 minutes without activity and brings it back once activity
 * resumes. After Start, a one-minute timer measures the Environment.TickCount gap since the last
 * NotifyActivity call or GPS device state change. If the gap reaches the limit, the service is not
 * Paused and the user qualifies, it sets the "inactive" offline reason and shows a notice. Closing
 * the notice or the next NotifyActivity call runs ExitOfflineMode, which clears that reason and
 * restarts the count.
 */
using System;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.IO;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.Properties;
using System.Windows.Forms;

namespace Garvelix.PelroZo
{
    class InactivityService
    {
        private const int InactiveAfterMinutes = 25;

        private ApplicationEnvironment environment;
        private IndependentTimer updateTimer;
        /// <summary>
        /// Environment.TickCount value in milliseconds at the last activity; Start, NotifyActivity
        /// and ExitOfflineMode set it.
        /// </summary>
        private int lastActivity;
        /// <summary>
        /// True from entering offline mode until ExitOfflineMode runs.
        /// </summary>
        private bool showing;

        public InactivityService(ApplicationEnvironment environment)
        {
            this.environment = environment;
            this.updateTimer = new IndependentTimer(TimeSpan.FromMinutes(1));
            this.updateTimer.Tick += OnUpdateTimerTick;

            environment.InFlightServices.GpsServices.DeviceStateChanged += (o, e) => NotifyActivity();
        }

        /// <summary>
        /// Only blocks entering offline mode; an offline period already under way is not ended by
        /// setting it.
        /// </summary>
        public bool Paused { get; set; }

        public void NotifyActivity()
        {
            lastActivity = Environment.TickCount;

            if (showing)
            {
                ExitOfflineMode();
            }
        }

        private void ExitOfflineMode()
        {
            showing = false;
            lastActivity = Environment.TickCount;

            environment.Options.CommunicationOptions.ClearOfflineReason("inactive");
        }

        private void OnUpdateTimerTick(object sender, EventArgs e)
        {
            // Environment.TickCount is a signed int that wraps to negative after about 24.9 days
            // of uptime, so a value below the stored one restarts the count instead of giving a
            // negative span.
            if (Environment.TickCount < lastActivity)
            {
                lastActivity = Environment.TickCount;
                return;
            }

            if (!showing && !Paused)
            {
                // For example, activity at tick 1,000,000 and a timer tick at 2,560,000 give
                // 1,560,000 ms, which is 26 minutes and reaches the limit.
                TimeSpan activeFor = TimeSpan.FromMilliseconds(Environment.TickCount - lastActivity);
                if (activeFor.TotalMinutes >= InactiveAfterMinutes && EligibleForInactivity())
                {
                    showing = true;
                    // showing is set first: while the notice is open this timer shows no second
                    // one, and any activity (NotifyActivity) or closing the notice ends offline mode.
                    EnterOfflineModeAndShowWarning();
                }
            }
        }

        /// <summary>
        /// Inactivity applies only with no plate download running, the GPS device closed and a
        /// logged-in device whose license type qualifies.
        /// </summary>
        private bool EligibleForInactivity()
        {
            if (PlateDownloadAllScreen.InProgress)
            {
                return false;
            }

            if (environment.InFlightServices.GpsServices.IsDeviceOpen)
            {
                return false;
            }

            if (environment.Licensing.DeviceLogin == null)
            {
                return false;
            }

            if (!IsEligibleLicenseType(environment.Licensing.DeviceLogin.LicenseType))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Personal, Evaluation and iOS qualify; Device, Corporate and any unlisted value do not.
        /// </summary>
        private bool IsEligibleLicenseType(SkyDemonLicenseType licenseType)
        {
            switch (licenseType)
            {
                case SkyDemonLicenseType.Personal:
                case SkyDemonLicenseType.Evaluation:
                case SkyDemonLicenseType.iOS:
                    return true;

                case SkyDemonLicenseType.Device:
                case SkyDemonLicenseType.Corporate:
                    return false;

                default:
                    return false;
            }
        }

        private void EnterOfflineModeAndShowWarning()
        {
            environment.Options.CommunicationOptions.SetOfflineReason("inactive");

            // The app stays offline until the user closes the notice.
            UserInterfaceServices.Instance.ShowMessage(LanguageStrings.NoticeInactiveOffline, ExitOfflineMode);
        }

        public void Start()
        {
            lastActivity = Environment.TickCount;
            updateTimer.Start();
        }

        public void Stop()
        {
            updateTimer.Stop();
        }
    }
}
