/*
 * Checks two guards around the settings while the main activity runs. Without a device login, the
 * planning options screen refuses to open. A truncated settings.xml is reported by an alert and is
 * not half applied. WithMain starts Activity1 and finishes it however the test ends, and the real
 * settings file is saved first and then put back or deleted.
 */
using System;
using System.IO;
using Android.App;
using Garvelix.PelroZo;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;
using Xunit;

namespace GarvelixPelroZo.Tests.UI
{
    public class SettingsRuleTests
    {
        static void WithMain(Action<Activity1> test)
        {
            new Activity().StartActivity(typeof(Activity1));
            var main = Assert.IsType<Activity1>(ActivityHost.Current);
            try
            {
                test(main);
            }
            finally
            {
                main.Finish();
            }
        }

        [Fact]
        public void WithoutALoginThePlanningOptionsStayShutAndABrokenSettingsFileIsReported()
        {
            WithMain(main =>
            {
                var settings = new SettingsScreen(main.Environment, main.MainScreen);
                settings.Populate();
                Assert.Null(main.Environment.Licensing.DeviceLogin);
                HelpTests.Tap(SettingsTests.Item<TableViewItem>(settings, LanguageStrings.WindowPlanningOptions));
                // The refusal arrives as a posted alert carrying this exact message.
                var refused = HelpTests.WaitForAlert(m => m == "You are not logged in.");
                Assert.NotNull(refused);
                refused.Dismiss();

                // A settings file cut short is reported, and the options stay as they were.
                string settingsFile = Path.Combine(StorageServices.Instance.SettingsPath, "settings.xml");
                byte[] savedBefore = File.Exists(settingsFile) ? File.ReadAllBytes(settingsFile) : null;
                var navigation = main.Environment.Options.NavigationOptions;
                bool radar = navigation.EnableRadar;
                try
                {
                    // The XML stops before the element closes, and reading it would flip
                    // EnableRadar.
                    File.WriteAllText(settingsFile, "<Options><NavigationOptions EnableRadar=\"" + !radar + "\"");
                    main.Environment.StateSerialization.LoadSettingsFromSettingsFile();
                    // Only the notice's text before its first '{' placeholder is compared, because
                    // the rest is filled in; the message must also mention XML.
                    var reported = HelpTests.WaitForAlert(m => m.StartsWith(LanguageStrings.NoticeErrorReadingSettingsFile.Split('{')[0]) && m.Contains("XML"));
                    Assert.NotNull(reported);
                    reported.Dismiss();
                    // The option keeps its earlier value, so nothing from the broken file was
                    // applied.
                    Assert.Equal(radar, navigation.EnableRadar);
                }
                finally
                {
                    if (savedBefore != null)
                        File.WriteAllBytes(settingsFile, savedBefore);
                    else
                        File.Delete(settingsFile);
                }
            });
        }
    }
}
