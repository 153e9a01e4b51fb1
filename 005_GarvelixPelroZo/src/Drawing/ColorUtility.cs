using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace Garvelix.PelroZo.Drawing
{
	/// <summary>
	/// Colours of the drawing layer and the sums done on them. Colour components given out of the
	/// range 0 to 255 are held to it.
	/// </summary>
	internal static class ColorUtility
	{
		private static int nextColorIndex;

		/// <summary>
		/// Colours for things told apart side by side, such as printed chart pages: each call gives
		/// the next of the example colours, starting again after the last.
		/// </summary>
		public static Color GetNextColor()
		{
			Color color = AircraftRendering.ExampleColors[nextColorIndex % AircraftRendering.ExampleColors.Length];
			nextColorIndex++;
			return color;
		}

		public static Color Black { get { return Color.Black; } }
		public static Color Blue { get { return Color.Blue; } }
		public static Color Brown { get { return Color.Brown; } }
		public static Color Cyan { get { return Color.Cyan; } }
		public static Color DarkBlue { get { return Color.DarkBlue; } }
		public static Color DarkGreen { get { return Color.DarkGreen; } }
		public static Color DarkRed { get { return Color.DarkRed; } }
		public static Color Gray { get { return Color.Gray; } }
		public static Color Green { get { return Color.Green; } }
		public static Color Lime { get { return Color.Lime; } }
		public static Color Magenta { get { return Color.Magenta; } }
		public static Color Orange { get { return Color.Orange; } }
		public static Color Red { get { return Color.Red; } }
		public static Color Transparent { get { return Color.Transparent; } }
		public static Color White { get { return Color.White; } }
		public static Color Yellow { get { return Color.Yellow; } }

		public static Color FromArgb(int red, int green, int blue)
		{
			return FromArgb(255, red, green, blue);
		}

		public static Color FromArgb(int alpha, int red, int green, int blue)
		{
			return Color.FromArgb(Clamp(alpha), Clamp(red), Clamp(green), Clamp(blue));
		}

		/// <summary>
		/// The colour with its alpha replaced.
		/// </summary>
		public static Color FromArgb(int alpha, Color color)
		{
			return Color.FromArgb(Clamp(alpha), color.R, color.G, color.B);
		}

		public static Color FromArgb(int argb)
		{
			return Color.FromArgb(argb);
		}

		static int Clamp(int component)
		{
			return Math.Max(0, Math.Min(255, component));
		}

		/// <summary>
		/// The colour with the amount added to each of red, green and blue, alpha kept.
		/// </summary>
		public static Color AdjustColorBrightness(Color color, int amount)
		{
			return FromArgb(color.A, color.R + amount, color.G + amount, color.B + amount);
		}

		/// <summary>
		/// Perceived brightness, 0 (black) to 255 (white).
		/// </summary>
		public static int GetColorBrightness(Color color)
		{
			return (int)Math.Round(color.R * 0.299 + color.G * 0.587 + color.B * 0.114);
		}

		/// <summary>
		/// The colour part way from the first (0) to the second (1), alpha included.
		/// </summary>
		public static Color InterpolateColors(Color from, Color to, float fraction)
		{
			fraction = Math.Max(0f, Math.Min(1f, fraction));
			return FromArgb(
				(int)Math.Round(from.A + (to.A - from.A) * fraction),
				(int)Math.Round(from.R + (to.R - from.R) * fraction),
				(int)Math.Round(from.G + (to.G - from.G) * fraction),
				(int)Math.Round(from.B + (to.B - from.B) * fraction));
		}

		/// <summary>
		/// The colour as a 32-bit ARGB pixel value, as a 32bppArgb bitmap holds it.
		/// </summary>
		public static int GetRawColor(Color color)
		{
			return color.ToArgb();
		}

		/// <summary>
		/// The colour for HTML, as #RRGGBB.
		/// </summary>
		public static string GetHtmlColor(this Color color)
		{
			return string.Format("#{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B);
		}

		/// <summary>
		/// Hue 0 to 359 degrees, saturation and value 0 to 255.
		/// </summary>
		public static Hsv ColorToHsv(Color color)
		{
			int max = Math.Max(color.R, Math.Max(color.G, color.B));
			int min = Math.Min(color.R, Math.Min(color.G, color.B));
			int delta = max - min;
			int hue = 0;
			if (delta != 0)
			{
				double h;
				if (max == color.R)
					h = 60.0 * (color.G - color.B) / delta;
				else if (max == color.G)
					h = 60.0 * (color.B - color.R) / delta + 120;
				else
					h = 60.0 * (color.R - color.G) / delta + 240;
				hue = ((int)Math.Round(h) + 360) % 360;
			}
			int saturation = max == 0 ? 0 : (int)Math.Round(255.0 * delta / max);
			return new Hsv(hue, saturation, max);
		}

		/// <summary>
		/// The opaque colour of the HSV value, as <see cref="ColorToHsv"/> measures it.
		/// </summary>
		public static Color HsvToColor(Hsv hsv)
		{
			double value = hsv.Value;
			double chroma = value * hsv.Saturation / 255.0;
			double h = (((hsv.Hue % 360) + 360) % 360) / 60.0;
			double x = chroma * (1 - Math.Abs(h % 2 - 1));
			double r = 0, g = 0, b = 0;
			if (h < 1) { r = chroma; g = x; }
			else if (h < 2) { r = x; g = chroma; }
			else if (h < 3) { g = chroma; b = x; }
			else if (h < 4) { g = x; b = chroma; }
			else if (h < 5) { r = x; b = chroma; }
			else { r = chroma; b = x; }
			double m = value - chroma;
			return FromArgb((int)Math.Round(r + m), (int)Math.Round(g + m), (int)Math.Round(b + m));
		}

		/// <summary>
		/// A strip of the given length graded from one colour to the other: along its width when
		/// horizontal (one pixel tall), else along its height (one pixel wide).
		/// </summary>
		public static Bitmap CreateLinearGradientBitmap(int size, bool horizontal, Color from, Color to)
		{
			Bitmap bitmap = horizontal ? new Bitmap(size, 1, PixelFormat.Format32bppArgb) : new Bitmap(1, size, PixelFormat.Format32bppArgb);
			for (int i = 0; i < size; i++)
			{
				Color color = InterpolateColors(from, to, size == 1 ? 0 : (float)i / (size - 1));
				if (horizontal)
					bitmap.SetPixel(i, 0, color);
				else
					bitmap.SetPixel(0, i, color);
			}
			return bitmap;
		}

		/// <summary>
		/// A vertical strip in two halves: the upper graded from the first colour to the second,
		/// the lower from the third to the fourth.
		/// </summary>
		public static Bitmap CreateDoubleLinearGradientBitmap(int size, Color top1, Color top2, Color bottom1, Color bottom2)
		{
			Bitmap bitmap = new Bitmap(1, size, PixelFormat.Format32bppArgb);
			int half = size / 2;
			for (int i = 0; i < size; i++)
			{
				Color color = i < half
					? InterpolateColors(top1, top2, half <= 1 ? 0 : (float)i / (half - 1))
					: InterpolateColors(bottom1, bottom2, size - half <= 1 ? 0 : (float)(i - half) / (size - half - 1));
				bitmap.SetPixel(0, i, color);
			}
			return bitmap;
		}

		/// <summary>
		/// Stretches a gradient strip over the rectangle, its end pixels reaching the edges.
		/// </summary>
		public static void DrawGradient(Graphics graphics, Bitmap gradient, Rectangle bounds)
		{
			using (ImageAttributes attributes = new ImageAttributes())
			{
				// Without this the stretched strip fades out at its ends.
				attributes.SetWrapMode(WrapMode.TileFlipXY);
				InterpolationMode oldMode = graphics.InterpolationMode;
				graphics.InterpolationMode = InterpolationMode.Bilinear;
				graphics.DrawImage(gradient, bounds, 0, 0, gradient.Width, gradient.Height, GraphicsUnit.Pixel, attributes);
				graphics.InterpolationMode = oldMode;
			}
		}
	}
}
