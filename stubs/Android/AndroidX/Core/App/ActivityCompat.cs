// Part of the stand-in for the AndroidX Core binding: ActivityCompat's permission requests. The host
// has no permission prompt (ContextCompat reports every permission granted), so a request asks nothing.
namespace AndroidX.Core.App
{
	public static class ActivityCompat
	{
		public static void RequestPermissions(global::Android.App.Activity activity, string[] permissions, int requestCode)
		{
		}

		public static bool ShouldShowRequestPermissionRationale(global::Android.App.Activity activity, string permission)
		{
			return false;
		}
	}
}
