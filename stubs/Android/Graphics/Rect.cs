// Part of the stand-in for the Android platform (Mono.Android): Android.Graphics.Rect, RectF and Point.
namespace Android.Graphics
{
	public sealed class Rect : Java.Lang.Object
	{
		public int Left;
		public int Top;
		public int Right;
		public int Bottom;

		public Rect()
		{
		}

		public Rect(int left, int top, int right, int bottom)
		{
			Set(left, top, right, bottom);
		}

		public int Width()
		{
			return Right - Left;
		}

		public int Height()
		{
			return Bottom - Top;
		}

		public void Set(int left, int top, int right, int bottom)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}

		internal System.Drawing.Rectangle ToDrawing()
		{
			return System.Drawing.Rectangle.FromLTRB(Left, Top, Right, Bottom);
		}
	}

	public class RectF : Java.Lang.Object
	{
		public float Left;
		public float Top;
		public float Right;
		public float Bottom;

		public RectF()
		{
		}

		public RectF(float left, float top, float right, float bottom)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}

		public float Width()
		{
			return Right - Left;
		}

		public float Height()
		{
			return Bottom - Top;
		}

		internal System.Drawing.RectangleF ToDrawing()
		{
			return System.Drawing.RectangleF.FromLTRB(Left, Top, Right, Bottom);
		}
	}

	public class Point : Java.Lang.Object
	{
		public int X;
		public int Y;

		public Point()
		{
		}

		public Point(int x, int y)
		{
			X = x;
			Y = y;
		}
	}
}
