/*
 * Keeps up to three spare ARGB8888 bitmaps of a single size for reuse. GetBitmap hands out the
 * last returned bitmap, erased to transparent, or creates a new one. Asking for a different size
 * disposes every pooled bitmap and adopts the new size. ReturnToPool keeps a bitmap only if it
 * matches the current size and fewer than three are held; otherwise it disposes it. Both methods
 * run under one lock.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using System.Collections.Generic;
using System.Drawing;
using Bitmap = Android.Graphics.Bitmap;

namespace Garvelix.PelroZo.Mapping
{
    /// <summary>
    /// Pools bitmaps to save memory.
    /// </summary>
    class BitmapPool
    {
        #region Singleton

        private static BitmapPool instance;

        /// <summary>
        /// These count bitmaps handed out and returned since the last size change; Clear resets
        /// both.
        /// </summary>
        int totalOut;
        int totalIn;

        private BitmapPool()
        {
            this.bitmaps = new List<Bitmap>();
        }

        /// <summary>
        /// Gets the global bitmap pool.
        /// </summary>
        public static BitmapPool Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new BitmapPool();
                }

                return instance;
            }
        }

        #endregion

        #region Fields

        private object sync = new object();

        private Size bitmapSize;
        private List<Bitmap> bitmaps;

        #endregion

        #region Methods

        /// <summary>
        /// Clear all cached bitmaps.
        /// </summary>
        private void Clear()
        {
            foreach (var bitmap in bitmaps)
            {
                bitmap.Dispose();
            }

            this.bitmaps.Clear();

            this.totalIn = 0;
            this.totalOut = 0;
        }

        public void ReturnToPool(Bitmap bitmap)
        {
            lock (sync)
            {
                totalIn++;

                // A bitmap whose native handle is zero is counted but neither pooled nor disposed.
                if (bitmap.Handle == System.IntPtr.Zero)
                {
                    return;
                }

                // Bitmaps handed out before a size change no longer match, so they are disposed
                // here instead of pooled.
                if (bitmap.Width == bitmapSize.Width && bitmap.Height == bitmapSize.Height && bitmaps.Count < 3)
                {
                    bitmaps.Add(bitmap);
                }
                else
                {
                    bitmap.Dispose();
                }
            }
        }

        public Bitmap GetBitmap(Size size)
        {
            lock (sync)
            {
                if (size != bitmapSize)
                    Clear();

                totalOut++;

                bitmapSize = size;

                Bitmap returnBitmap;
                if (bitmaps.Count != 0)
                {
                    returnBitmap = bitmaps[bitmaps.Count - 1];
                    bitmaps.RemoveAt(bitmaps.Count - 1);
                    // Reused bitmaps keep their old pixels, so they are erased to transparent
                    // before being handed out.
                    returnBitmap.EraseColor(Android.Graphics.Color.Transparent.ToArgb());
                }
                else
                    returnBitmap = Bitmap.CreateBitmap(size.Width, size.Height, Bitmap.Config.Argb8888);

                return returnBitmap;
            }
        }

        #endregion
    }
}
