/*
 * Holds a read-write lock on the full area of a MemoryBitmap from construction until Dispose, and
 * exposes the raw pixel address and row stride for that time.
 */
using System;
using System.Threading;
using System.Drawing.Imaging;
using System.Drawing;

namespace Garvelix.PelroZo.Drawing
{
    /// <summary>
    /// Locks some bitmap data in memory
    /// </summary>
    class MemoryBitmapData : IDisposable
    {
        private IntPtr scan0;
        private int stride;
        private Bitmap bitmap;
        private BitmapData bitmapData;
        private object sync = new object();

        public MemoryBitmapData(MemoryBitmap bitmap)
        {
            this.bitmap = bitmap.Bitmap;
            // The monitor is entered on an object new to this instance, so Dispose must run on the
            // same thread or Monitor.Exit throws.
            Monitor.Enter(sync);
            bitmapData = bitmap.Bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite,
                System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            scan0 = bitmapData.Scan0;
            stride = bitmapData.Stride;
        }

        public IntPtr Scan0
        {
            get
            {
                return scan0;
            }
        }

        /// <summary>
        /// Pixel (x, y) is four bytes at Scan0 + y*Stride + x*4; with a Stride of 400, pixel (3, 2)
        /// starts at byte offset 812.
        /// </summary>
        public int Stride
        {
            get
            {
                return stride;
            }
        }

        public void Dispose()
        {
            bitmap.UnlockBits(bitmapData);
            Monitor.Exit(sync);
        }
    }
}
