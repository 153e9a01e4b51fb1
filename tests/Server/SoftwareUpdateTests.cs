/*
 * Checks that the main activity offers a software update only when the server names a version
 * above its own. It starts the activity twice, first with the server reporting the program's own
 * version and then one major version higher, and watches both the alert text and the time of the
 * last upgrade prompt.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Android.App;
using Garvelix.PelroZo;
using Garvelix.PelroZo.Properties;
using Xunit;

namespace GarvelixPelroZo.Tests.Server
{
    public partial class LocalServerTests
    {
        [Fact]
        public void TheProgramOffersTheNewerVersionTheServerNamesAndNotItsOwn()
        {
            // The newer version is the next major with minor and build at zero, so 3.4.1 gives
            // 4.0.0.
            Version own = ApplicationEnvironment.ProductVersion, newer = new Version(own.Major + 1, 0, 0);
            string offer = string.Format(LanguageStrings.NoticeNewSoftwareAvailablePC, newer, own.ToString(3));
            Func<AlertDialog> prompt = () => UI.HelpTests.ShownAlert(m => m == offer);
            try
            {
                // The main activity's status service asks for the chart list 20 seconds after the start.
                server.Write("software/version.txt", own.ToString(3));
                new Activity().StartActivity(typeof(Activity1));
                var same = Assert.IsType<Activity1>(ActivityHost.Current);
                // Waiting past the 20 seconds lets the check happen; the unchanged prompt time
                // then shows that no offer was made.
                Thread.Sleep(25000);
                Assert.Equal(DateTime.MinValue, same.Environment.Options.LastDisplayOptions.LastPromptedForSoftwareUpgrade);
                same.Finish();

                server.Write("software/version.txt", newer.ToString());
                new Activity().StartActivity(typeof(Activity1));
                var main = Assert.IsType<Activity1>(ActivityHost.Current);
                // Up to 400 polls of 100 ms, about 40 seconds, for the alert to appear.
                for (int i = 0; i < 400 && prompt() == null; i++)
                    Thread.Sleep(100);
                Assert.NotNull(prompt());
                Assert.NotEqual(DateTime.MinValue, main.Environment.Options.LastDisplayOptions.LastPromptedForSoftwareUpgrade);
                prompt().Dismiss();
                main.Finish();
            }
            finally
            {
                File.Delete(Path.Combine(server.Data, "software", "version.txt"));
            }
        }
    }
}
