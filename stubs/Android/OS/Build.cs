// Part of the stand-in for the Android platform (Mono.Android): Android.OS.Build. The stand-in answers as
// the newest platform the app knows of (Android 12, API level 31).
namespace Android.OS
{
	public enum BuildVersionCodes
	{
		Lollipop = 21,
		M = 23,
		N = 24,
		O = 26,
		S = 31,
	}

	public static class Build
	{
		public static class VERSION
		{
			public static BuildVersionCodes SdkInt { get { return BuildVersionCodes.S; } }
		}
	}
}
