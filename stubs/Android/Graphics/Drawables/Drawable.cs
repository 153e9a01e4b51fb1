// Part of the stand-in for the Android platform (Mono.Android): Android.Graphics.Drawables, things that draw
// themselves into given bounds (a view's background).
namespace Android.Graphics.Drawables
{
	public abstract class Drawable : Java.Lang.Object
	{
		internal Rect Bounds = new Rect();

		public void SetBounds(int left, int top, int right, int bottom)
		{
			Bounds.Set(left, top, right, bottom);
		}

		public abstract void Draw(Canvas canvas);
	}

	public class ColorDrawable : Drawable
	{
		public ColorDrawable(Color color)
		{
			Color = color;
		}

		public Color Color { get; set; }

		public override void Draw(Canvas canvas)
		{
			if (Color.A == 0)
				return;
			using (var paint = new Paint { Color = Color })
				canvas.DrawRect(Bounds, paint);
		}
	}
}
