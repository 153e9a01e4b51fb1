using System;
using Android.Content;
using Android.Util;

namespace Garvelix.PelroZo.Drawing
{
	static partial class ScaledRendering
	{
		/// <summary>
		/// Takes the sizes from the activity's display: its density gives the DPI (and the scale
		/// from 96 dpi), its size in inches the device class. As Android sizes its layouts, a
		/// shortest side under 3.75 in (600 dp) is a phone and one of 4.5 in (720 dp) or more a
		/// large tablet.
		/// </summary>
		public static void Initialize(Context context)
		{
			DisplayMetrics metrics = context.Resources.DisplayMetrics;
			deviceDpi = (int)Math.Round((metrics.Xdpi + metrics.Ydpi) / 2);
			reportedDpi = deviceDpi;
			scale = deviceDpi / 96f;
			// The thin pen is worked out again for the new DPI.
			thinPenSize = 0;

			float widthInches = metrics.WidthPixels / metrics.Xdpi;
			float heightInches = metrics.HeightPixels / metrics.Ydpi;
			MinimumScreenSizeInches = Math.Min(widthInches, heightInches);
			ScreenSizeDiagonalInches = (float)Math.Sqrt(widthInches * widthInches + heightInches * heightInches);
			IsPhone = MinimumScreenSizeInches < 3.75f;
			IsLargeDevice = MinimumScreenSizeInches >= 4.5f;
		}
	}
}
