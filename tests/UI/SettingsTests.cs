/*
 * Tests the navigation options screen and the XML options serializer. Item finds a row by its text
 * in the TableViewItemSource that SimpleTableViewController keeps in a private Source property, so
 * the screen must be populated first; other test classes use it too. Tests that write settings.xml
 * save its bytes beforehand and restore or delete the file in finally, and they put the changed
 * option back, so the environment and the file end as they began.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Android.App;
using Garvelix.PelroZo;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;
using Xunit;

namespace GarvelixPelroZo.Tests.UI
{
    public class SettingsTests
    {
        // The rows a table screen built on its last Populate.
        internal static T Item<T>(SimpleTableViewController screen, string text) where T : TableViewItem
        {
            var source = (TableViewItemSource)typeof(SimpleTableViewController).GetProperty("Source", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(screen);
            // First throws when no row of type T has exactly this text.
            return source.Categories.SelectMany(c => c.Items).OfType<T>().First(i => i.Text == text);
        }

        [Fact]
        public void ASwitchOnTheNavigationOptionsScreenChangesTheOptionAndTheSettingsFileKeepsIt()
        {
            new Activity().StartActivity(typeof(Activity1));
            var main = Assert.IsType<Activity1>(ActivityHost.Current);
            var options = main.Environment.Options.NavigationOptions;
            bool before = options.ProduceSpeechForWarnings;
            string settingsFile = Path.Combine(StorageServices.Instance.SettingsPath, "settings.xml");
            byte[] savedBefore = File.Exists(settingsFile) ? File.ReadAllBytes(settingsFile) : null;
            try
            {
                // The settings screen opens this screen on the environment's own options.
                var screen = new NavigationOptionsScreen(main.Environment, main.Environment.Options, main.Environment.InFlightServices);
                screen.Populate();
                var speech = Item<TableViewBoundSwitchItem>(screen, LanguageStrings.CheckProduceSpeechForWarnings);
                Assert.Equal(before, speech.Switch.Checked);
                // The bound switch writes straight through to the options object.
                speech.Switch.Checked = !before;
                Assert.Equal(!before, options.ProduceSpeechForWarnings);

                // Saved to settings.xml, then read back over a changed value.
                main.Environment.StateSerialization.SaveState();
                options.ProduceSpeechForWarnings = before;
                main.Environment.StateSerialization.LoadSettingsFromSettingsFile();
                Assert.Equal(!before, options.ProduceSpeechForWarnings);
            }
            finally
            {
                options.ProduceSpeechForWarnings = before;
                if (savedBefore != null)
                    File.WriteAllBytes(settingsFile, savedBefore);
                else
                    File.Delete(settingsFile);
                main.Finish();
            }
        }

        [Fact]
        public void VoiceOnTheNavigationOptionsScreenSaysNoVoicesWereFoundWhereSpeechIsUnavailable()
        {
            new Activity().StartActivity(typeof(Activity1));
            var main = Assert.IsType<Activity1>(ActivityHost.Current);
            try
            {
                // No speech engine here: the Voice row offers no list, only the message.
                Assert.False(SpeechQueue.Instance.IsSpeechReady);
                var screen = new NavigationOptionsScreen(main.Environment, main.Environment.Options, main.Environment.InFlightServices);
                main.NavigationController.Push(screen);
                screen.Populate();
                HelpTests.Tap(Item<TableViewDetailItem>(screen, "Voice"));
                var none = HelpTests.WaitForAlert(m => m == "No compatible voices were found on this device.");
                Assert.NotNull(none);
                none.Dismiss();
                // Dismissing the alert leaves the options screen on top of the stack.
                Assert.Same(screen, main.NavigationController.DisplayingView);
            }
            finally
            {
                main.Finish();
            }
        }

        static void Load(Options options, string xml, bool fromCloud)
        {
            // Wraps the string as UTF-8 bytes in a stream for DeserializeOptions; fromCloud marks
            // the settings as coming from the cloud.
            XmlOptionsSerializer.DeserializeOptions(options, new MemoryStream(Encoding.UTF8.GetBytes(xml)), null, fromCloud);
        }

        [Fact]
        public void SettingsFromTheCloudKeepThisDevicesOwnValuesAndABadValueSkipsOnlyItself()
        {
            // The unknown element is skipped, and EnableRadar's value is not a bool, so only that
            // attribute is ignored while ProduceSpeechForWarnings after it still loads.
            const string xml = "<Options><Unknown A=\"1\"/>"
                + "<LastDisplayOptions LastUsedVersionString=\"9.9\" PreferLastModifiedSorting=\"True\"/>"
                + "<NavigationOptions EnableRadar=\"not a bool\" ProduceSpeechForWarnings=\"False\"/></Options>";

            var local = new Options();
            local.LastDisplayOptions.LastUsedVersionString = "1.0";
            local.NavigationOptions.ProduceSpeechForWarnings = true;
            local.NavigationOptions.EnableRadar = true;
            // Loaded as local settings, every readable value is taken, the version string
            // included.
            Load(local, xml, false);
            Assert.Equal("9.9", local.LastDisplayOptions.LastUsedVersionString);
            Assert.False(local.NavigationOptions.ProduceSpeechForWarnings);
            Assert.True(local.NavigationOptions.EnableRadar);

            // From the cloud, a [NoCloud] property keeps this device's value; the others load.
            var cloud = new Options();
            cloud.LastDisplayOptions.LastUsedVersionString = "1.0";
            Load(cloud, xml, true);
            // LastUsedVersionString stays at 1.0, while PreferLastModifiedSorting in the same
            // element loads.
            Assert.Equal("1.0", cloud.LastDisplayOptions.LastUsedVersionString);
            Assert.True(cloud.LastDisplayOptions.PreferLastModifiedSorting);
        }
    }
}
