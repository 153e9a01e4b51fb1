/*
 * Carries the text reason given when a position source reports that its connection was lost.
 */
using System;

namespace Garvelix.PelroZo.Navigation
{
    class ConnectionLostEventArgs : EventArgs
    {
        private string reason;

        public ConnectionLostEventArgs(string reason)
        {
            this.reason = reason;
        }

        public string Reason
        {
            get { return reason; }
        }
    }
}
