// Part of the stand-in for the Android platform (Mono.Android): android.net.Uri, holding the text of
// the URI it was made from.
namespace Android.Net
{
	public sealed class Uri : Java.Lang.Object, Android.OS.IParcelable
	{
		readonly string text;

		Uri(string text)
		{
			this.text = text;
		}

		public static Uri Parse(string uriString)
		{
			return new Uri(uriString);
		}

		public static Uri FromFile(Java.IO.File file)
		{
			return new Uri(new System.Uri(file.AbsolutePath).AbsoluteUri);
		}

		public override string ToString()
		{
			return text;
		}
	}
}
