/*
 * Checks that a device login the local server refuses shows the server's message in a dialog, goes
 * busy and back again, and leaves no device login stored. ShownMessages reads the dialogs from a
 * private static list held by the Android library's activity host.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Garvelix.PelroZo;
using Garvelix.PelroZo.Setup;
using Xunit;

namespace GarvelixPelroZo.Tests.Server
{
    public partial class LocalServerTests
    {
        /// <summary>
        /// The messages of the dialogs the Android stand-in shows.
        /// </summary>
        static string[] ShownMessages()
        {
            Assembly android = typeof(Android.App.AlertDialog).Assembly;
            // ToArray copies the messages while the lock is held, so callers can poll without
            // holding it.
            var dialogs = (IEnumerable)android.GetType("Android.App.ActivityHost").GetField("dialogs", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            FieldInfo message = typeof(Android.App.AlertDialog).GetField("message", BindingFlags.NonPublic | BindingFlags.Instance);
            lock (dialogs)
                return dialogs.OfType<Android.App.AlertDialog>().Select(d => (string)message.GetValue(d)).ToArray();
        }

        [Fact]
        public void ADeviceLoginIsRefusedWithTheServersMessageAndNoLicence()
        {
            // UserInterfaceServices is process-wide and is set up here only if no earlier test has
            // done it.
            if (UserInterfaceServices.Instance == null)
                UserInterfaceServices.Instance = new UserInterfaceServices(new Android.App.Activity());
            var licensing = new LicensingService(Path.Combine(settings, PelroZoLicensing.PLANFILENAME));
            var login = new LoginHelper(licensing);
            bool succeeded = false, wasBusy = false;
            login.LoginSucceeded += (s, e) => succeeded = true;
            // OR-ing Busy on every change records that the helper was busy at least once; the
            // later check shows it has since finished.
            login.BusyChanged += (s, e) => wasBusy |= login.Busy;

            login.Login("pilot@example.com", "secret");

            WaitFor(() => ShownMessages().Any(m => m.Contains("does not log devices in")));
            Assert.True(wasBusy);
            Assert.False(login.Busy);
            Assert.False(succeeded);
            Assert.Null(licensing.DeviceLogin);
        }
    }
}
