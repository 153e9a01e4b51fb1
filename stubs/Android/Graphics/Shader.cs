// Part of the stand-in for the Android platform (Mono.Android): Android.Graphics shaders, handed on to
// System.Drawing brushes (a bitmap shader tiles as a TextureBrush, a linear gradient as a LinearGradientBrush).
using System.Drawing.Drawing2D;

namespace Android.Graphics
{
	public class Shader : Java.Lang.Object
	{
		public enum TileMode
		{
			Clamp = 0,
			Repeat = 1,
			Mirror = 2,
		}

		internal virtual System.Drawing.Brush CreateBrush()
		{
			return null;
		}
	}

	public class BitmapShader : Shader
	{
		readonly Bitmap bitmap;
		readonly TileMode tileX, tileY;

		public BitmapShader(Bitmap bitmap, TileMode tileX, TileMode tileY)
		{
			this.bitmap = bitmap;
			this.tileX = tileX;
			this.tileY = tileY;
		}

		/// <summary>
		/// One wrap mode serves both axes here, where Android tiles each axis by its own mode. GDI+
		/// Clamp leaves the area outside the bitmap unpainted, where Android's Clamp stretches the
		/// edge pixels.
		/// </summary>
		internal override System.Drawing.Brush CreateBrush()
		{
			WrapMode mode = tileX == TileMode.Mirror || tileY == TileMode.Mirror ? WrapMode.TileFlipXY
				: tileX == TileMode.Clamp && tileY == TileMode.Clamp ? WrapMode.Clamp : WrapMode.Tile;
			return new System.Drawing.TextureBrush(bitmap.Image, mode);
		}
	}

	public class LinearGradient : Shader
	{
		readonly float x0, y0, x1, y1;
		readonly int[] colors;
		readonly float[] positions;
		readonly TileMode tile;

		public LinearGradient(float x0, float y0, float x1, float y1, int[] colors, float[] positions, TileMode tile)
		{
			this.x0 = x0; this.y0 = y0; this.x1 = x1; this.y1 = y1;
			this.colors = colors;
			this.positions = positions;
			this.tile = tile;
		}

		internal override System.Drawing.Brush CreateBrush()
		{
			var brush = new LinearGradientBrush(new System.Drawing.PointF(x0, y0), new System.Drawing.PointF(x1, y1),
				System.Drawing.Color.FromArgb(colors[0]), System.Drawing.Color.FromArgb(colors[colors.Length - 1]));
			var blend = new ColorBlend(colors.Length);
			for (int i = 0; i < colors.Length; i++)
			{
				blend.Colors[i] = System.Drawing.Color.FromArgb(colors[i]);
				blend.Positions[i] = positions != null ? positions[i] : (colors.Length == 1 ? 0f : (float)i / (colors.Length - 1));
			}
			blend.Positions[0] = 0f;
			blend.Positions[colors.Length - 1] = 1f;
			brush.InterpolationColors = blend;
			// Clamp repeats the gradient here, where Android's Clamp extends the end colours past
			// the ends.
			brush.WrapMode = tile == TileMode.Mirror ? WrapMode.TileFlipXY : WrapMode.Tile;
			return brush;
		}
	}
}
