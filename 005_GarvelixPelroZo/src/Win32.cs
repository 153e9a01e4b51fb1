using System;
using System.Drawing;

namespace Garvelix.PelroZo
{
	/// <summary>
	/// Calls on the host's display.
	/// </summary>
	internal static class Win32
	{
		/// <summary>
		/// The display's dots per inch across and down.
		/// </summary>
		public static Point GetSystemDpi()
		{
			using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
				return new Point((int)Math.Round(graphics.DpiX), (int)Math.Round(graphics.DpiY));
		}
	}
}
