using System;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;

namespace Garvelix.PelroZo.Drawing
{
	/// <summary>
	/// Handles scaling of various units for drawing of the user interface
	/// </summary>
	static partial class ScaledRendering
	{
		/// <summary>
		/// Starts at 96 until the static constructor reads the system DPI.
		/// </summary>
		private static int deviceDpi = 96;
		private static int reportedDpi = 96;
		private static int thinPenSize;

		private static float scale;

        static ScaledRendering()
        {
            deviceDpi = Win32.GetSystemDpi().X;
            // The shorter screen side in inches, e.g. 1080 px at 96 dpi gives 11.25 in.
            MinimumScreenSizeInches =  (float)Math.Min(Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height) / (float)deviceDpi;
            // Scale is relative to 96 dpi, e.g. 144 dpi gives 1.5.
            scale = deviceDpi / 96f;
            reportedDpi = deviceDpi;
        }

        /// <summary>
        /// Default to large-device sizing until changed; later changes take effect on the next read
        /// of each size.
        /// </summary>
        public static bool IsLargeDevice = true;
        public static bool IsPhone = false;
        public static float MinimumScreenSizeInches;
        public static float ScreenSizeDiagonalInches;

        public static Font AlterFontSize(Font baseFont, float newSize)
        {
            Font font = new Font(baseFont.Name, newSize, baseFont.Style);
            return font;
        }

		/// <summary>
		/// Sets the DPI; for use when the OS reports different DPI to that of the device
		/// </summary>
		/// <param name="dotsPerInch"></param>
		public static void SetDpi(int dotsPerInch)
		{
			reportedDpi = dotsPerInch;
			scale = dotsPerInch / 96f;
            // Font scale is reported DPI over native DPI, e.g. 192 over 96 gives 2.
            FontSizing.FontScale = reportedDpi / (float)deviceDpi;
		}

        public static int ScaleInt(int pixels)
        {
            // Scales by 1.6 on top of the DPI factor, e.g. 10 px at scale 1.5 gives 24.
            return (int)Math.Round(pixels * 1.6 * Scale);
        }

		/// <summary>
		/// Size for the thinnest pen that can be reliably used
		/// </summary>
		public static int ThinPenSize
		{
			get
			{
				// Cached after first use, so a later SetDpi does not change it; never less than 1
				// pixel.
				if (thinPenSize == 0)
					thinPenSize = Math.Max((int)MM(0.2f), 1);
				return thinPenSize;
			}
		}

		/// <summary>
		/// Ensures a rectangle is at least of the minimum hit testing size
		/// </summary>
        public static RectangleF EnsureHitTestSize(RectangleF bounds)
		{
            // Grows the rectangle about its centre, so small targets expand evenly and larger ones
            // keep their size.
            PointF centre = new PointF(bounds.X + bounds.Width/2, bounds.Y + bounds.Height/2);
            bounds.Width = Math.Max(bounds.Width, HitTestSize);
            bounds.Height = Math.Max(bounds.Height, HitTestSize);

            bounds = new RectangleF(centre.X - bounds.Width/2, centre.Y - bounds.Height/2, bounds.Width, bounds.Height);

			return bounds;
		}

		/// <summary>
		/// Size of the smallest touchable element in device pixels
		/// </summary>
		public static int HitTestSize
		{
			get
			{
				// A shorter side of at least 180 mm gets the largest target, whatever the device
				// flags say.
				if (MinimumScreenSizeInches*25.4f >= 180f)
					return (int)ScaledRendering.MM(13);
                else if (IsLargeDevice)
					return (int)ScaledRendering.MM(10);
                else if (!IsPhone)
					return (int)ScaledRendering.MM(8);
				else
					return (int)ScaledRendering.MM(6.5f);
			}
		}

		/// <summary>
		/// Converts inches to device pixels
		/// </summary>
		public static float Inches(float inches)
		{
			return (float)Math.Round(inches * DotsPerInch);
		}

		/// <summary>
		/// Takes its value in millimetres, and returns the amount that would 
		/// be required when rendered on this device.
		/// </summary>
		public static float MMPrecise(float mm)
		{
			return MMPrecise(mm, DotsPerInch);
		}

		public static float MMPrecise(float mm, int dpi)
		{
			// A zero DPI would make every size zero, so it is rejected.
			if (dpi == 0)
				throw new InvalidOperationException();
			return (float)(mm * (dpi / 25.4f));
		}

		/// <summary>
		/// Takes its value in millimetres, and returns the amount that would 
		/// be required when rendered on this device.
		/// </summary>
		public static float MM(float mm)
		{
			return MM(mm, DotsPerInch);
		}

		public static float MM(float mm, int dpi)
		{
			if (dpi == 0)
				throw new InvalidOperationException();
			try
			{
				// Rounded to whole pixels, e.g. 10 mm at 96 dpi is 37.8, giving 38.
				return (float)Math.Round(mm * (dpi / 25.4f));
			}
			catch (Exception ex)
			{
				throw new Exception(mm.ToString() + ", " + dpi.ToString(), ex);
			}
		}

		/// <summary>
		/// Device native DPI
		/// </summary>
		public static int NativeDeviceDpi
		{
			get
			{
				return deviceDpi;
			}
		}

		/// <summary>
		/// Dots-per-inch being reported by the device
		/// </summary>
		public static int DotsPerInch
		{
			get
			{
				return reportedDpi;
			}
		}

		/// <summary>
		/// Scaling factor to use in order to compensate for devices reporting low DPI
		/// </summary>
		public static float Scale
		{
			get
			{
				return scale;
			}
		}
	}
}
