using System;

namespace Garvelix.PelroZo.Navigation
{
    /// <summary>
    /// Carries the alert that has just become current, or null once alerts have run out.
    /// </summary>
    class AlertEventArgs : EventArgs
    {
        public AlertEventArgs(Alert alert)
        {
            Alert = alert;
        }

        public Alert Alert { get; private set; }
    }
}
