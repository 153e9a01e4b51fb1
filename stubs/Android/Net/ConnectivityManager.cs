// Part of the stand-in for the Android platform (Mono.Android): the connectivity service. It answers
// from the host's own network interfaces: an active network exists when the host has one up.
using System.Net.NetworkInformation;

namespace Android.Net
{
	public sealed class ConnectivityManager : Java.Lang.Object
	{
		public const string ConnectivityAction = "android.net.conn.CONNECTIVITY_CHANGE";

		internal ConnectivityManager()
		{
		}

		/// <summary>Null when the host has no network available, as on a device with no connection.</summary>
		public NetworkInfo ActiveNetworkInfo
		{
			get { return NetworkInterface.GetIsNetworkAvailable() ? new NetworkInfo() : null; }
		}
	}

	public sealed class NetworkInfo : Java.Lang.Object
	{
		internal NetworkInfo()
		{
		}

		public bool IsConnected
		{
			get { return true; }
		}
	}
}
