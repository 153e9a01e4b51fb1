// Part of the stand-in for the Android platform (Mono.Android): Android.Util.DisplayMetrics for the launcher's
// 1280x800 window at Android's baseline density (160 dpi), where one dip is one pixel.
namespace Android.Util
{
	public class DisplayMetrics : Java.Lang.Object
	{
		public int WidthPixels { get; set; } = 1280;
		public int HeightPixels { get; set; } = 800;
		public float Xdpi { get; set; } = 160;
		public float Ydpi { get; set; } = 160;
	}
}
