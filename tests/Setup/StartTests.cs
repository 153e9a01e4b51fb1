/*
 * Starts the splash and main activities the way the launcher does: a plain Activity asks
 * ActivityHost to start a type, and ActivityHost.Current then gives the instance it built. Each
 * test finishes its activity in a finally block, so the static host holds no activity when the
 * next test class runs.
 */
using System.Reflection;
using Android.App;
using Android.Views;
using Garvelix.PelroZo;
using Garvelix.PelroZo.UI;
using Xunit;

// The program's services and the activity host are static: test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GarvelixPelroZo.Tests.Setup
{
    // The program's start, through the Android stand-in's activity host as the launcher drives it.
    public class StartTests
    {
        [Fact]
        public void WithNoLicenceTheSplashScreenAsksForALoginAndGoesNoFurther()
        {
            // StartActivity creates the activity and makes it ActivityHost.Current, so the test
            // never constructs SplashActivity itself.
            new Activity().StartActivity(typeof(SplashActivity));
            var splash = Assert.IsType<SplashActivity>(ActivityHost.Current);
            try
            {
                // The welcome page is the decor's first child, and its second child is the agree
                // button.
                var welcome = (ViewGroup)splash.Decor.GetChildAt(0);
                welcome.GetChildAt(1).PerformClick(); // "I agree"

                // With no licence, agreeing keeps the splash current and opens the login dialog
                // instead of starting another activity.
                Assert.Same(splash, ActivityHost.Current);
                // loginDialog is private, so it is read through reflection; it is dismissed
                // afterwards so no dialog is left showing.
                var login = (Dialog)typeof(SplashActivity).GetField("loginDialog", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(splash);
                Assert.True(login.IsShowing);
                login.Dismiss();
            }
            finally
            {
                splash.Finish();
            }
        }

        [Fact]
        public void TheMainActivityBuildsTheEnvironmentAndShowsThePlanningScreen()
        {
            new Activity().StartActivity(typeof(Activity1));
            var main = Assert.IsType<Activity1>(ActivityHost.Current);
            try
            {
                // The environment's Interface points back at the activity that built it.
                Assert.Same(main, main.Environment.Interface);
                var controller = Assert.IsType<NavigationController>(main.Decor.GetChildAt(0));
                Assert.Same(main.MainScreen, controller.FirstView);
                Assert.NotNull(main.MapController);
            }
            finally
            {
                main.Finish();
            }
        }
    }
}
