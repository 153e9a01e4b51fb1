// Part of the stand-in for the AndroidX Core binding: the sizes of window insets. The launcher's window
// has no system bars or cut-outs, so every inset is zero.
namespace AndroidX.Core.Graphics
{
	public sealed class Insets : Java.Lang.Object
	{
		public static readonly Insets None = new Insets();

		Insets()
		{
		}

		public int Left { get { return 0; } }
		public int Top { get { return 0; } }
		public int Right { get { return 0; } }
		public int Bottom { get { return 0; } }
	}
}
