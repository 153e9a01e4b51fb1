/*
 * Android broadcast receiver that, on any broadcast it receives, puts the activity given to its
 * constructor into offline mode.
 */
using Android.Content;

namespace Garvelix.PelroZo
{
    [BroadcastReceiver]
    class ConnectivityChangeReceiver : BroadcastReceiver
    {
        private Activity1 activity;

        public ConnectivityChangeReceiver()
        {}

        public ConnectivityChangeReceiver(Activity1 activity)
        {
            this.activity = activity;
        }

        public override void OnReceive(Context context, Intent intent)
        {
            activity.SetOfflineMode();
        }
    }
}
