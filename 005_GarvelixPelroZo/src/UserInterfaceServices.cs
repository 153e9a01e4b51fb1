using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace Garvelix.PelroZo
{
    /// <summary>
    /// Dialog helpers titled with the product name. Every call blocks until the user closes the
    /// box.
    /// </summary>
    internal class UserInterfaceServices
    {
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
            MessageBox.Show(message, ApplicationEnvironment.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
            if (okAction != null)
            {
                okAction();
            }
        }

        public void ShowWarningMessage(string message)
        {
            MessageBox.Show(message, ApplicationEnvironment.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        public void ShowErrorMessage(string message)
        {
            MessageBox.Show(message, ApplicationEnvironment.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Any result other than Yes, including closing the box, runs noAction. Either action may
        /// be null.
        /// </summary>
        public void ShowYesNo(string message, Action yesAction, Action noAction)
        {
            DialogResult result = MessageBox.Show(message, ApplicationEnvironment.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Question);

            if (result == DialogResult.Yes)
            {
                if (yesAction != null)
                {
                    yesAction();
                }
                return;
            }

            if (noAction != null)
            {
                noAction();
            }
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
