/*
 * Checks that the login dialog on the welcome screen stops with an alert when the email is
 * missing, both for logging in and for resetting the password. Tree walks a view and all its
 * descendants depth first, and Press clicks the single button with the given caption; the dialog
 * itself is read from a private field of the splash activity.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Views;
using Android.Widget;
using Garvelix.PelroZo;
using Garvelix.PelroZo.Properties;
using GarvelixPelroZo.Tests.UI;
using Xunit;

namespace GarvelixPelroZo.Tests.Setup
{
    // The login dialog of the welcome screen: what it asks for before it goes to the server.
    public class LoginScreenTests
    {
        static IEnumerable<View> Tree(View view)
        {
            yield return view;
            if (view is ViewGroup group)
                for (int i = 0; i < group.ChildCount; i++)
                    foreach (View child in Tree(group.GetChildAt(i)))
                        yield return child;
        }

        static void Press(Dialog dialog, string text)
        {
            // Single throws if no button or more than one carries the caption, so a changed layout
            // makes the test fail.
            Tree(dialog.Decor).OfType<Button>().Single(b => b.Text == text).PerformClick();
        }

        [Fact]
        public void TheLoginDialogAsksForTheMissingDetailsInsteadOfLoggingIn()
        {
            new Activity().StartActivity(typeof(SplashActivity));
            var splash = Assert.IsType<SplashActivity>(ActivityHost.Current);
            var loginField = typeof(SplashActivity).GetField("loginDialog", BindingFlags.Instance | BindingFlags.NonPublic);
            try
            {
                ((ViewGroup)splash.Decor.GetChildAt(0)).GetChildAt(1).PerformClick(); // "I agree"
                // The dialog exists only after the agree button has been clicked, so the field is
                // read again after each click.
                var login = (Dialog)loginField.GetValue(splash);

                // Only the password is given.
                ((EditText)login.FindViewById(Resource.Id.textPassword)).Text = "secret";
                Press(login, LanguageStrings.ButtonLogIn);
                var asked = HelpTests.WaitForAlert(m => m == "You must enter your email address and PelroZo password to continue.");
                Assert.NotNull(asked);
                asked.Dismiss();
                // No login was tried, so nothing is busy.
                Assert.Null(typeof(SplashActivity).GetField("loginHelper", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(splash));

                ((ViewGroup)splash.Decor.GetChildAt(0)).GetChildAt(1).PerformClick();
                login = (Dialog)loginField.GetValue(splash);
                Assert.True(login.IsShowing);
                ((EditText)login.FindViewById(Resource.Id.dialogLogin)).Text = "   ";
                Press(login, "Reset Password");
                asked = HelpTests.WaitForAlert(m => m == "You must enter your email address to reset your password.");
                Assert.NotNull(asked);
                asked.Dismiss();
            }
            finally
            {
                // Any dialog still showing is dismissed before the activity finishes.
                var login = (Dialog)loginField.GetValue(splash);
                if (login != null && login.IsShowing)
                    login.Dismiss();
                splash.Finish();
            }
        }
    }
}
