/*
 * Drives the welcome screen of the splash activity: its first child button opens the language list
 * in a floating view host, and tapping a language sets the culture, relabels the button and closes
 * the host. The previous culture is restored and any popover dismissed even when an assertion
 * fails.
 */
using System.Globalization;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Views;
using Garvelix.PelroZo;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;
using GarvelixPelroZo.Tests.UI;
using Xunit;

namespace GarvelixPelroZo.Tests.Setup
{
    public class LanguageSelectionTests
    {
        [Fact]
        public void ChoosingALanguageOnTheWelcomeScreenChangesTheStringsAndItsButtons()
        {
            CultureInfo previous = LanguageStrings.Culture;
            new Activity().StartActivity(typeof(SplashActivity));
            var splash = Assert.IsType<SplashActivity>(ActivityHost.Current);
            try
            {
                var welcome = (ViewGroup)splash.Decor.GetChildAt(0);
                var languageButton = (SkdColorButton)welcome.GetChildAt(0);
                languageButton.PerformClick();

                // The list pops up over the welcome screen, each language by its own name.
                var host = (FloatingViewHost)typeof(UserInterfaceHelpers).GetField("currentFloatingViewHost", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
                var screen = (LanguageSelectionScreen)((NavigationController)host.HostedView).FirstView;
                var german = SettingsTests.Item<TableViewItem>(screen, "Deutsch");
                Assert.NotNull(SettingsTests.Item<TableViewItem>(screen, "Français"));

                HelpTests.Tap(german);
                Assert.Equal("de-DE", LanguageStrings.Culture.Name);
                Assert.Equal("Deutsch", languageButton.Text);
                // A null host shows that the tap closed the list.
                Assert.Null(typeof(UserInterfaceHelpers).GetField("currentFloatingViewHost", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null));
            }
            finally
            {
                LanguageStrings.Culture = previous;
                UserInterfaceHelpers.DismissPopovers();
                splash.Finish();
            }
        }
    }
}
