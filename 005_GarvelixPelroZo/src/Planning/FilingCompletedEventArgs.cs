/*
 * Carries the error message from a filing attempt to its completion handlers.
 */
using System;

namespace Garvelix.PelroZo.Planning
{
    internal class FilingCompletedEventArgs : EventArgs
    {
        private string errorMessage;

        public FilingCompletedEventArgs(string errorMessage)
        {
            this.errorMessage = errorMessage;
        }

        public string ErrorMessage
        {
            get { return errorMessage; }
        }
    }
}
