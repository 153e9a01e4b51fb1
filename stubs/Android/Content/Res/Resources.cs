// Part of the stand-in for the Android platform (Mono.Android): Android.Content.Res.Resources, which here gives
// only the display's metrics (the launcher's window).
namespace Android.Content.Res
{
	public class Resources : Java.Lang.Object
	{
		public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
	}
}
