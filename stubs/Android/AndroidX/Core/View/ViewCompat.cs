// Part of the stand-in for the AndroidX Core binding: window insets. The launcher's window has no
// system bars or cut-outs, so there are no insets and no listener is ever called.
namespace AndroidX.Core.View
{
	public interface IOnApplyWindowInsetsListener
	{
		WindowInsetsCompat OnApplyWindowInsets(Android.Views.View v, WindowInsetsCompat insets);
	}

	public sealed class WindowInsetsCompat : Java.Lang.Object
	{
		public static readonly WindowInsetsCompat Consumed = new WindowInsetsCompat();

		WindowInsetsCompat()
		{
		}

		public AndroidX.Core.Graphics.Insets GetInsets(int typeMask)
		{
			return AndroidX.Core.Graphics.Insets.None;
		}

		public static class Type
		{
			public static int SystemBars() { return 1 | 2 | 4; }
			public static int DisplayCutout() { return 128; }
		}
	}

	public static class ViewCompat
	{
		public static void SetOnApplyWindowInsetsListener(Android.Views.View v, IOnApplyWindowInsetsListener listener)
		{
		}
	}
}
