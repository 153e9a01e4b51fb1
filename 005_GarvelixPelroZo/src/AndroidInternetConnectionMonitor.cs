using System;
using Android.Content;
using Android.Net;

namespace Garvelix.PelroZo
{
    /// <summary>
    /// Asks Android's connectivity service whether a network is connected. The activity that owns
    /// the monitor passes on the system's broadcasts: a change of network connectivity, and
    /// Bluetooth being turned off (which the Bluetooth devices listen for).
    /// </summary>
    internal class AndroidInternetConnectionMonitor : InternetConnectionMonitor
    {
        private ConnectivityManager connectivityManager;

        public AndroidInternetConnectionMonitor(Context context)
        {
            this.connectivityManager = (ConnectivityManager)context.GetSystemService(Context.ConnectivityService);
        }

        public override bool IsConnectionAvailable
        {
            get
            {
                NetworkInfo networkInfo = connectivityManager.ActiveNetworkInfo;
                return networkInfo != null && networkInfo.IsConnected;
            }
        }

        public override event EventHandler ConnectionAvailabilityChanged;

        public event EventHandler BluetoothTurningOff;

        public void NotifyConnectionAvailabilityChanged()
        {
            if (ConnectionAvailabilityChanged != null)
            {
                ConnectionAvailabilityChanged(this, EventArgs.Empty);
            }
        }

        public void NotifyBluetoothTurningOff()
        {
            if (BluetoothTurningOff != null)
            {
                BluetoothTurningOff(this, EventArgs.Empty);
            }
        }
    }
}
