using System;
using System.IO;
using System.Linq;
using System.Reflection;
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

        // A row bound to an option by name does nothing when the name is wrong, so each name must be
        // a property of the options object it is bound to.
        static void AssertEveryBindingNamesAProperty(SimpleTableViewController screen)
        {
            screen.Populate();
            var source = (TableViewItemSource)typeof(SimpleTableViewController).GetProperty("Source", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(screen);
            int bound = 0;
            foreach (TableViewItem item in source.Categories.SelectMany(c => c.Items))
            {
                for (Type type = item.GetType(); type != null; type = type.BaseType)
                {
                    var instance = type.GetField("classInstance", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                    var name = type.GetField("propertyName", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                    if (instance == null || name == null)
                        continue;
                    // Only the switch also finds non-public properties.
                    var flags = BindingFlags.Instance | BindingFlags.Public | (type == typeof(TableViewBoundSwitchItem) ? BindingFlags.NonPublic : 0);
                    object target = instance.GetValue(item);
                    string property = (string)name.GetValue(item);
                    Assert.True(target.GetType().GetProperty(property, flags) != null, item.Text + ": " + target.GetType().Name + " has no property " + property);
                    bound++;
                }
            }
            Assert.NotEqual(0, bound);
        }

        [Fact]
        public void EveryOptionTheOptionsScreensBindIsARealProperty()
        {
            WithMain(main =>
            {
                var environment = main.Environment;
                AssertEveryBindingNamesAProperty(new NavigationOptionsScreen(environment, environment.Options, environment.InFlightServices));
                // The corporate licence type lists every row (the pilot name too); no licence is made.
                AssertEveryBindingNamesAProperty(new PlanningOptionsScreen(environment.Options, environment.DataManager, SkyDemonLicenseType.Corporate));
            });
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
                    File.WriteAllText(settingsFile, "<Options><NavigationOptions EnableRadar=\"" + !radar + "\"");
                    main.Environment.StateSerialization.LoadSettingsFromSettingsFile();
                    var reported = HelpTests.WaitForAlert(m => m.StartsWith(LanguageStrings.NoticeErrorReadingSettingsFile.Split('{')[0]) && m.Contains("XML"));
                    Assert.NotNull(reported);
                    reported.Dismiss();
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
