// Part of the stand-in for the Android platform (Mono.Android): java.io.File, as far as the app uses it.
namespace Java.IO
{
	public class File : Java.Lang.Object
	{
		readonly string path;

		public File(string parent, string child)
		{
			path = parent == null ? child : System.IO.Path.Combine(parent, child);
		}

		public string Path
		{
			get { return path; }
		}

		public string AbsolutePath
		{
			get { return System.IO.Path.GetFullPath(path); }
		}
	}
}
