// Part of the stand-in for the Android platform (Mono.Android): Android.Widget.ImageView, which draws its
// bitmap, or the image file of a drawable resource (Resources/drawable/<name>.png of the app), in its box.
using System;
using System.IO;
using Path = System.IO.Path;
using Android.Content;
using Android.Graphics;
using Android.Views;

namespace Android.Widget
{
	public class ImageView : View
	{
		Bitmap bitmap;
		System.Drawing.Image resourceImage;

		public ImageView(Context context) : base(context)
		{
		}

		public void SetImageBitmap(Bitmap bm)
		{
			bitmap = bm;
			resourceImage = null;
			RequestLayout();
			Invalidate();
		}

		public void SetImageResource(int resId)
		{
			bitmap = null;
			resourceImage = DrawableResources.Load(resId);
			RequestLayout();
			Invalidate();
		}

		int ImageWidth { get { return bitmap != null ? bitmap.Width : resourceImage != null ? resourceImage.Width : 0; } }
		int ImageHeight { get { return bitmap != null ? bitmap.Height : resourceImage != null ? resourceImage.Height : 0; } }

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			SetMeasuredDimension(ResolveSize(ImageWidth + PaddingLeft + PaddingRight, widthMeasureSpec),
				ResolveSize(ImageHeight + PaddingTop + PaddingBottom, heightMeasureSpec));
		}

		/// <summary>Draws the image scaled to fit the box, keeping its shape, centred (FIT_CENTER).</summary>
		protected override void OnDraw(Canvas canvas)
		{
			int w = ImageWidth, h = ImageHeight;
			int boxW = Width - PaddingLeft - PaddingRight, boxH = Height - PaddingTop - PaddingBottom;
			if (w <= 0 || h <= 0 || boxW <= 0 || boxH <= 0)
				return;
			float scale = Math.Min((float)boxW / w, (float)boxH / h);
			float dw = w * scale, dh = h * scale;
			var dst = new RectF(PaddingLeft + (boxW - dw) / 2, PaddingTop + (boxH - dh) / 2, PaddingLeft + (boxW + dw) / 2, PaddingTop + (boxH + dh) / 2);
			if (bitmap != null)
				canvas.DrawBitmap(bitmap, null, dst, null);
			else
				canvas.DrawImage(resourceImage, dst);
		}
	}

	/// <summary>The image files of the app's drawable resources, found by their Resource.Drawable names.</summary>
	static class DrawableResources
	{
		internal static System.Drawing.Image Load(int resId)
		{
			string name = LayoutInflater.ResourceName("Drawable", resId);
			if (name == null)
				return null;
			Type resource = LayoutInflater.ResourceClass("Drawable");
			for (var dir = new DirectoryInfo(Path.GetDirectoryName(resource.Assembly.Location)); dir != null; dir = dir.Parent)
				foreach (string folder in new[] { Path.Combine(dir.FullName, "Resources", "drawable"), Path.Combine(dir.FullName, "005_GarvelixPelroZo", "Resources", "drawable") })
					foreach (string ext in new[] { ".png", ".jpg", ".gif" })
					{
						string file = Path.Combine(folder, name + ext);
						if (File.Exists(file))
							using (var image = System.Drawing.Image.FromFile(file))
								return new System.Drawing.Bitmap(image);
					}
			return null;
		}
	}
}
