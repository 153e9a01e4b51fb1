// Part of the stand-in for the Android platform (Mono.Android): Android.OS.Environment. The shared storage
// of this host is the user's home folder.
namespace Android.OS
{
	public static class Environment
	{
		public static Java.IO.File ExternalStorageDirectory
		{
			get { return new Java.IO.File(null, System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal)); }
		}
	}
}
