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

		/// <summary>
		/// Draws an image unscaled with its top left corner at x, y.
		/// </summary>
		public static void FastBitBlt(Graphics graphics, Image image, int x, int y, int width, int height)
		{
			graphics.DrawImage(image, new Rectangle(x, y, width, height), 0, 0, width, height, GraphicsUnit.Pixel);
		}

		/// <summary>
		/// Draws the source part of an image stretched into a rectangle.
		/// </summary>
		public static void FastStretchBlt(Graphics graphics, Image image, int x, int y, int width, int height, int sourceWidth, int sourceHeight)
		{
			graphics.DrawImage(image, new Rectangle(x, y, width, height), 0, 0, sourceWidth, sourceHeight, GraphicsUnit.Pixel);
		}

		/// <summary>
		/// Draws the source part of an image into the parallelogram given by its top left, top
		/// right and bottom left corners.
		/// </summary>
		public static void FastPlgBlt(Graphics graphics, Image image, Point topLeft, Point topRight, Point bottomLeft, int sourceX, int sourceY, int sourceWidth, int sourceHeight)
		{
			graphics.DrawImage(image, new[] { topLeft, topRight, bottomLeft }, new Rectangle(sourceX, sourceY, sourceWidth, sourceHeight), GraphicsUnit.Pixel);
		}
	}
}
