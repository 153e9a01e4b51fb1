using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// A finished map image, drawn onto the window with the Win32 blits. Returning it to the
	/// cache lets the next render of the same size reuse its memory.
	/// </summary>
	internal class GdiBitmap
	{
		internal GdiBitmap(Bitmap bitmap)
		{
			Handle = bitmap;
		}

		/// <summary>
		/// The image the blits draw from.
		/// </summary>
		public Bitmap Handle { get; private set; }

		public void DisposeOrReturnToCache()
		{
			GdiBitmapFactory.Instance.ReturnToCache(this);
		}
	}

	/// <summary>
	/// Takes the images of finished renders out of their off-screen buffers. Keeps a few images of
	/// the last size asked for; a new size empties the cache.
	/// </summary>
	internal class GdiBitmapFactory
	{
		public static readonly GdiBitmapFactory Instance = new GdiBitmapFactory();

		object sync = new object();
		Size cachedSize;
		List<Bitmap> cache = new List<Bitmap>();

		GdiBitmapFactory()
		{
		}

		public GdiBitmap GetBitmapFromBufferedGraphics(BufferedGraphics bufferedGraphics, Size size)
		{
			Bitmap bitmap = null;
			lock (sync)
			{
				if (size != cachedSize)
					ClearCache();
				cachedSize = size;
				if (cache.Count != 0)
				{
					bitmap = cache[cache.Count - 1];
					cache.RemoveAt(cache.Count - 1);
				}
			}

			if (bitmap == null)
				bitmap = new Bitmap(size.Width, size.Height, PixelFormat.Format32bppPArgb);

			using (Graphics graphics = Graphics.FromImage(bitmap))
				bufferedGraphics.Render(graphics);

			return new GdiBitmap(bitmap);
		}

		internal void ReturnToCache(GdiBitmap gdiBitmap)
		{
			Bitmap bitmap = gdiBitmap.Handle;
			lock (sync)
			{
				if (bitmap.Size == cachedSize && cache.Count < 3)
				{
					cache.Add(bitmap);
					return;
				}
			}
			bitmap.Dispose();
		}

		void ClearCache()
		{
			foreach (Bitmap bitmap in cache)
				bitmap.Dispose();
			cache.Clear();
		}
	}
}
