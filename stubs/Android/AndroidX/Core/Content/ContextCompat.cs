// Part of the stand-in for the AndroidX Core binding: ContextCompat. The host has no runtime
// permission prompts; the app holds the permissions its manifest asks for, as Android grants them at
// install time.
using Android.Content;
using Android.Content.PM;

namespace AndroidX.Core.Content
{
	public static class ContextCompat
	{
		public static Permission CheckSelfPermission(Context context, string permission)
		{
			return Permission.Granted;
		}
	}
}
