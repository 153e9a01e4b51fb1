using System;
using System.Diagnostics;
using Android.App;
using Android.Content;
using Android.OS;

namespace Garvelix.PelroZo
{
    /// <summary>
    /// Dialog helpers titled with the product name, shown as alert dialogs of the activity given to
    /// the constructor. The calls return at once; the actions run when the user closes the dialog.
    /// </summary>
    internal class UserInterfaceServices
    {
        private Context context;
        private string closeButtonText;

        public UserInterfaceServices(Context context)
        {
            this.context = context;
            UpdateText();
        }

        /// <summary>
        /// Takes the dialogs' button text from the current language again, after a change of
        /// language.
        /// </summary>
        public void UpdateText()
        {
            closeButtonText = Properties.LanguageStrings.ButtonClose;
        }

        /// <summary>
        /// Stays null until a caller assigns Instance, so reading Instance before then returns
        /// null.
        /// </summary>
        private static UserInterfaceServices instance;

        public void ShowMessage(string message)
        {
            ShowMessage(message, null);
        }

        /// <summary>
        /// okAction, when given, runs only after the user closes the dialog.
        /// </summary>
        public void ShowMessage(string message, Action okAction)
        {
            ShowDialog(message, null, okAction);
        }

        public void ShowWarningMessage(string message)
        {
            ShowDialog(message, null, null);
        }

        public void ShowErrorMessage(string message)
        {
            ShowDialog(message, null, null);
        }

        /// <summary>
        /// Any result other than Yes, including closing the box, runs noAction. Either action may
        /// be null.
        /// </summary>
        public void ShowYesNo(string message, Action yesAction, Action noAction)
        {
            ShowDialog(message, yesAction, noAction);
        }

        /// <summary>
        /// With a yesAction the dialog has Yes and No buttons, otherwise one Close button. Closing the
        /// dialog any way but Yes runs closedAction; either action may be null. The dialog is shown
        /// on the UI thread.
        /// </summary>
        private void ShowDialog(string message, Action yesAction, Action closedAction)
        {
            new Handler(Looper.MainLooper).Post(delegate
            {
                bool yes = false;
                AlertDialog.Builder builder = new AlertDialog.Builder(context);
                builder.SetTitle(ApplicationEnvironment.ProductName);
                if (yesAction != null)
                {
                    builder.SetPositiveButton("Yes", delegate { yes = true; });
                    builder.SetNeutralButton("No", null);
                }
                else
                {
                    builder.SetPositiveButton(closeButtonText, null);
                }
                AlertDialog dialog = builder.Create();
                dialog.SetMessage(message);
                dialog.DismissEvent += delegate
                {
                    if (yes)
                    {
                        yesAction();
                    }
                    else if (closedAction != null)
                    {
                        closedAction();
                    }
                };
                dialog.Show();
            });
        }

        public void OpenUrl(string url)
        {
            try
            {
                // Process.Start with a URL hands it to the shell, so the registered default
                // browser opens it. Any failure is reported to the user instead of being thrown.
                Process.Start(url);
            }
            catch
            {
                ShowWarningMessage("The URL below could not be automatically opened. Check there is a default web browser registered on your system.\r\n\r\n" + url);
            }
        }

        public void ShowYesNo(string message, Action yesAction)
        {
            ShowYesNo(message, yesAction, null);
        }

        public static UserInterfaceServices Instance
        {
            get
            {
                return UserInterfaceServices.instance;
            }
            // Rejects null, so once a value has been assigned Instance can never return to null.
            set
            {
                if (value == null)
                {
                    throw new InvalidOperationException();
                }
                UserInterfaceServices.instance = value;
            }
        }
    }
}
