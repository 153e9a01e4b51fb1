/*
 * Starts listening for operating-system network availability changes after the application's first
 * idle event, capturing the synchronization context current at that point. It then posts each
 * change back through that context to raise ConnectionAvailabilityChanged.
 */
using System;
using System.Windows.Forms;
using System.Net.NetworkInformation;
using System.Threading;

namespace Garvelix.PelroZo
{
    /// <summary>
    /// Desktop allows us to just listen for changes in network
    /// availability.
    /// </summary>
    internal class DesktopInternetConnectionMonitor : InternetConnectionMonitor
    {
        public DesktopInternetConnectionMonitor()
        {
            Application.Idle += this.OnApplicationIdle;
        }

        private SynchronizationContext sync;

        private void OnApplicationIdle(object sender, EventArgs e)
        {
            // Unhooks at once, so the subscription and context capture happen only on the first
            // idle event.
            Application.Idle -= this.OnApplicationIdle;
            this.sync = SynchronizationContext.Current;
            try
            {
                // If subscribing throws, the exception is swallowed and no change events are ever
                // raised.
                NetworkChange.NetworkAvailabilityChanged += this.OnNetworkAvailabilityChanged;
            }
            catch
            {
                //Not supported
            }
        }

        private void OnNetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            if (sync != null)
            {
                // Post queues the handler call without blocking the network notification thread.
                sync.Post((a) =>
                {
                    if (ConnectionAvailabilityChanged != null)
                        ConnectionAvailabilityChanged(this, e);
                }, null);
            }
        }

        public override bool IsConnectionAvailable
        {
            get
            {
                return true;
            }
        }

        public override event EventHandler ConnectionAvailabilityChanged;
    }
}
