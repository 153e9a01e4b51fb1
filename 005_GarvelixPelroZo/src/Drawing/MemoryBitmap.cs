/*
 * Wraps a GDI+ bitmap kept in 32-bit ARGB format, built either blank at a given size or by
 * decoding a file. It hands out MemoryBitmapData locks for direct pixel access. Width and Height
 * are cached when the instance is built, not read back from the bitmap.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using Garvelix.Aviation;
using System.IO;

namespace Garvelix.PelroZo.Drawing
{
    /// <summary>
    /// Raw bitmap in memory
    /// </summary>
    class MemoryBitmap : IDisposable
    {
        private Bitmap bitmap;
        private int width;
        private int height;

        /// <summary>
        /// Private, so instances come only from Create or FromFile, and both leave a 32-bit ARGB
        /// bitmap in place.
        /// </summary>
        private MemoryBitmap()
        {
        }

        public static MemoryBitmap Create(int width, int height)
        {
            MemoryBitmap instance = new MemoryBitmap();
            instance.bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            instance.width = width;
            instance.height = height;

            return instance;
        }

        public static MemoryBitmap FromFile(string file)
        {
            MemoryBitmap instance = new MemoryBitmap();
            // The image is decoded while the stream is open and copied into a 32-bit ARGB bitmap
            // that no longer needs the stream.
            using (Stream stream = FileSystem.OpenReadStream(file))
            using (Image image = Bitmap.FromStream(stream))
            {
                instance.bitmap = new Bitmap(image);
                instance.width = instance.bitmap.Width;
                instance.height = instance.bitmap.Height;
            }

            return instance;
        }

        public Bitmap Bitmap
        {
            get
            {
                // Debug builds check that every bit of the ARGB format value is set in the
                // bitmap's format; release builds skip the check.
                System.Diagnostics.Debug.Assert(PixelFormat.Format32bppArgb == (PixelFormat.Format32bppArgb & bitmap.PixelFormat));
                return bitmap;
            }
        }

        /// <summary>
        /// Locks the whole bitmap read-write until the returned object is disposed, so dispose that
        /// object before calling Dispose here.
        /// </summary>
        public MemoryBitmapData LockBits()
        {
            MemoryBitmapData data = new MemoryBitmapData(this);
            return data;
        }

        public int Width
        {
            get
            {
                return this.width;
            }
        }

        public int Height
        {
            get
            {
                return this.height;
            }
        }

        public void Dispose()
        {
            bitmap.Dispose();
        }
    }
}
