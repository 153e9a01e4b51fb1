// Part of the stand-in for the Android platform (Mono.Android): the base of the app's broadcast
// receiver. This host sends no system broadcasts (such as connectivity changes), so OnReceive is
// never called by the stand-in.
namespace Android.Content
{
	public abstract class BroadcastReceiver : Java.Lang.Object
	{
		public abstract void OnReceive(Context context, Intent intent);
	}
}
