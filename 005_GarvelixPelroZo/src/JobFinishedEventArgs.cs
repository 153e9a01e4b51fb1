using System;

namespace Garvelix.PelroZo
{
    /// <summary>
    /// A job of the connectivity queue has finished; Exception is null when it succeeded.
    /// </summary>
    internal class JobFinishedEventArgs : EventArgs
    {
        public JobFinishedEventArgs(object job, Exception exception)
        {
            this.Job = job;
            this.Exception = exception;
        }

        public object Job { get; private set; }

        public Exception Exception { get; private set; }
    }
}
