// Part of the stand-in for the Android platform (Mono.Android): Android.Graphics.Bitmap, held as a 32-bit
// System.Drawing bitmap. Its locked pixels are in Android's order (R, G, B, A bytes), as the app writes them.
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace Android.Graphics
{
	public sealed class Bitmap : Java.Lang.Object
	{
		public sealed class Config
		{
			public static readonly Config Argb8888 = new Config();

			Config()
			{
			}
		}

		public sealed class CompressFormat
		{
			public static readonly CompressFormat Png = new CompressFormat(ImageFormat.Png);

			CompressFormat(ImageFormat format)
			{
				Format = format;
			}

			internal ImageFormat Format { get; private set; }
		}

		System.Drawing.Bitmap image;
		BitmapData locked;

		Bitmap(System.Drawing.Bitmap image)
		{
			this.image = image;
		}

		internal System.Drawing.Bitmap Image { get { return image; } }

		/// <summary>
		/// Not in Android: the bridge of this stand-in. The app's own images (its resources and the
		/// images it draws for HTML) are System.Drawing images here, and they pass to the Android
		/// calls that take a Bitmap as a copy, so that disposing the Bitmap leaves the original.
		/// </summary>
		public static implicit operator Bitmap(System.Drawing.Image image)
		{
			return image == null ? null : new Bitmap(new System.Drawing.Bitmap(image));
		}

		/// <summary>
		/// Not in Android: the other way of the bridge, for the app's System.Drawing code that takes
		/// a Bitmap the app drew through Android calls. It is a copy, as above.
		/// </summary>
		public static explicit operator System.Drawing.Bitmap(Bitmap bitmap)
		{
			return bitmap == null ? null : new System.Drawing.Bitmap(bitmap.image);
		}

		public int Width { get { return image.Width; } }
		public int Height { get { return image.Height; } }

		public static Bitmap CreateBitmap(int width, int height, Config config)
		{
			return new Bitmap(new System.Drawing.Bitmap(width, height, PixelFormat.Format32bppArgb));
		}

		public void EraseColor(int color)
		{
			using (var g = System.Drawing.Graphics.FromImage(image))
			{
				g.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
				using (var brush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(color)))
					g.FillRectangle(brush, 0, 0, image.Width, image.Height);
			}
		}

		public bool Compress(CompressFormat format, int quality, Stream stream)
		{
			image.Save(stream, format.Format);
			return true;
		}

		/// <summary>Locks the pixels for writing: rows of Width 32-bit pixels, R in the lowest byte.</summary>
		public IntPtr LockPixels()
		{
			locked = image.LockBits(new System.Drawing.Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
			SwapRedBlue(locked);
			return locked.Scan0;
		}

		public void UnlockPixels()
		{
			if (locked == null)
				return;
			SwapRedBlue(locked);
			image.UnlockBits(locked);
			locked = null;
		}

		static void SwapRedBlue(BitmapData data)
		{
			var row = new int[data.Width];
			for (int y = 0; y < data.Height; y++)
			{
				IntPtr line = data.Scan0 + y * data.Stride;
				Marshal.Copy(line, row, 0, row.Length);
				for (int x = 0; x < row.Length; x++)
				{
					int p = row[x];
					row[x] = (int)(((uint)p & 0xFF00FF00u) | (((uint)p & 0xFFu) << 16) | (((uint)p >> 16) & 0xFFu));
				}
				Marshal.Copy(row, 0, line, row.Length);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && image != null)
			{
				image.Dispose();
				image = null;
			}
			base.Dispose(disposing);
		}
	}
}
