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

	/// <summary>The image of a drawable resource (a file of the app's Resources/drawable), stretched to its bounds.</summary>
	sealed class ImageDrawable : Drawable
	{
		readonly System.Drawing.Image image;

		internal ImageDrawable(System.Drawing.Image image)
		{
			this.image = image;
		}

		public override void Draw(Canvas canvas)
		{
			if (image != null)
				canvas.DrawImage(image, new RectF(Bounds.Left, Bounds.Top, Bounds.Right, Bounds.Bottom));
		}
	}
}
