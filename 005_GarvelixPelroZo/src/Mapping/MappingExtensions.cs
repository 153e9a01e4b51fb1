using System.Drawing;
using System.Drawing.Drawing2D;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// The extension forms that the map and virtual radar renderers call, each passing on to the
	/// static helper that does the work.
	/// </summary>
	internal static class MappingExtensions
	{
		/// <summary>
		/// The rectangle grown to the smallest size a finger can hit, as ScaledRendering.EnsureHitTestSize.
		/// </summary>
		public static RectangleF EnsureHitTestSize(this RectangleF bounds)
		{
			return ScaledRendering.EnsureHitTestSize(bounds);
		}

		/// <summary>
		/// Millimetres on screen in pixels, as ScaledRendering.MM.
		/// </summary>
		public static float MM(this float mm)
		{
			return ScaledRendering.MM(mm);
		}

		/// <summary>
		/// A copy of the rectangle grown by x either side and y above and below.
		/// </summary>
		public static Rectangle InflateI(this Rectangle rectangle, int x, int y)
		{
			return Rectangle.Inflate(rectangle, x, y);
		}

		public static PolygonDirection GetPolygonDirection(this EarthPosition[] polygon)
		{
			return GeometryUtilities.GetPolygonDirection(polygon);
		}

		/// <summary>
		/// Adds the points as one open line, in a figure of its own so it is not joined to the
		/// lines added before it.
		/// </summary>
		public static void AddPolyline(this GraphicsPath path, PointF[] points)
		{
			path.StartFigure();
			path.AddLines(points);
		}
	}
}
