/*
 * Holds helpers that the other UI test classes share, and two tests of the help screen. Tap lays a
 * cell out and sends a down and then an up touch 50 ms apart. Dialogs copies ActivityHost's
 * private static dialog list under a lock. ShownAlert and WaitForAlert pick a showing AlertDialog
 * by its private message text, and WaitForAlert polls because alerts reach the UI thread later.
 * The tests start Activity1, open screens against its environment and finish it in finally.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Views;
using Garvelix.PelroZo;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;
using Xunit;

namespace GarvelixPelroZo.Tests.UI
{
    public class HelpTests
    {
        // A finger pressed and lifted on the row's cell.
        internal static void Tap(TableViewItem item)
        {
            // Without a layout the cell has no bounds, and a touch at 10,10 would fall outside it.
            item.Cell.Layout(0, 0, 300, 40);
            item.Cell.DispatchTouchEvent(new MotionEvent(MotionEventActions.Down, 10, 10, 10, 10, 0));
            item.Cell.DispatchTouchEvent(new MotionEvent(MotionEventActions.Up, 10, 10, 10, 10, 50));
        }

        internal static List<Dialog> Dialogs()
        {
            var dialogs = (List<Dialog>)typeof(ActivityHost).GetField("dialogs", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            // The list is copied under a lock on itself, so callers enumerate a snapshot while
            // dialogs come and go.
            lock (dialogs)
                return dialogs.ToList();
        }

        /// <summary>
        /// Walks depth first, yielding each parent before its children and recursing into every
        /// ViewGroup.
        /// </summary>
        static IEnumerable<View> Tree(View view)
        {
            yield return view;
            if (view is ViewGroup group)
                for (int i = 0; i < group.ChildCount; i++)
                    foreach (View child in Tree(group.GetChildAt(i)))
                        yield return child;
        }

        // The first alert showing whose message passes the test, or null.
        internal static AlertDialog ShownAlert(Func<string, bool> test)
        {
            var field = typeof(AlertDialog).GetField("message", BindingFlags.Instance | BindingFlags.NonPublic);
            // Alerts whose message field is null or not a string fail the pattern match and are
            // skipped.
            return Dialogs().OfType<AlertDialog>().FirstOrDefault(d => d.IsShowing && field.GetValue(d) is string m && test(m));
        }

        // The first alert shown that passes the test; alerts are posted to the UI thread.
        internal static AlertDialog WaitForAlert(Func<string, bool> test)
        {
            var watch = Stopwatch.StartNew();
            // Polls every 20 ms for up to 10 seconds and then returns null, so the caller's
            // Assert.NotNull fails instead of the test hanging.
            while (watch.ElapsedMilliseconds < 10000)
            {
                var found = ShownAlert(test);
                if (found != null)
                    return found;
                System.Threading.Thread.Sleep(20);
            }
            return null;
        }

        [Fact]
        public void BackOverAPopoverOnAPushedScreenClosesThePopoverAndKeepsTheScreen()
        {
            new Activity().StartActivity(typeof(Activity1));
            var main = Assert.IsType<Activity1>(ActivityHost.Current);
            try
            {
                var page = new HelpScreen(main.Environment, main.MainScreen);
                main.NavigationController.Push(page);
                // A second help screen opens in a popover over the pushed page.
                UserInterfaceHelpers.LaunchInPopup(new HelpScreen(main.Environment, main.MainScreen), page, true);
                // Back comes up on the focused screen, which leaves it to the activity, as Android does.
                Assert.False(page.OnKeyUp(Keycode.Back, new KeyEvent(KeyEventActions.Up, Keycode.Back)));
                // Back goes to the activity, which closes the floating host and leaves the
                // navigation stack as it was.
                main.OnBackPressed();
                Assert.Null(UserInterfaceHelpers.CurrentFloatingViewHost);
                Assert.Same(page, main.NavigationController.DisplayingView);
            }
            finally
            {
                // Popovers are also dismissed in finally, so a failed assertion leaves nothing in
                // UserInterfaceHelpers' static state for later tests.
                UserInterfaceHelpers.DismissPopovers();
                main.Finish();
            }
        }

        [Fact]
        public void TheHelpScreenOpensTheVersionHistoryOfThisVersionAndTellsWhatIsRunning()
        {
            new Activity().StartActivity(typeof(Activity1));
            var main = Assert.IsType<Activity1>(ActivityHost.Current);
            try
            {
                var help = new HelpScreen(main.Environment, main.MainScreen);
                help.Populate();

                Tap(SettingsTests.Item<TableViewItem>(help, LanguageStrings.ButtonVersionHistory));
                // The version history page is found by walking every dialog's view tree; Single
                // also fails if an earlier page is still open.
                var page = Dialogs().SelectMany(d => Tree(d.Decor)).OfType<WhatsNewScreen>().Single();
                string version = ApplicationEnvironment.ProductVersion.ToString();
                Assert.Equal(ApplicationEnvironment.ProductName + " version " + version, page.Title);
                // The WebView's private url field shows which page was requested.
                string url = (string)typeof(Android.Webkit.WebView).GetField("url", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(page.WebView);
                Assert.EndsWith("version=" + version, url);
                UserInterfaceHelpers.CloseModal();
                // CloseModal takes the page out of every dialog tree.
                Assert.Empty(Dialogs().SelectMany(d => Tree(d.Decor)).OfType<WhatsNewScreen>());

                // Not logged in (the login always refuses here): About says so.
                Assert.Null(main.Environment.Licensing.DeviceLogin);
                Tap(SettingsTests.Item<TableViewItem>(help, LanguageStrings.ButtonAboutPelroZo));
                // About's alert is posted, hence the wait; its message starts with the product
                // name and version.
                var about = WaitForAlert(m => m.StartsWith(ApplicationEnvironment.ProductName + " version " + version));
                Assert.NotNull(about);
                // With no device login, the About message ends with the login help text.
                Assert.EndsWith(LanguageStrings.HelpLogin, (string)typeof(AlertDialog).GetField("message", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(about));
                about.Dismiss();
            }
            finally
            {
                main.Finish();
            }
        }
    }
}
