using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// Draws geometry of the Earth onto a map: positions are projected into the map's coordinates
	/// in one coordinate group, so that a shape crossing the date line stays whole.
	/// </summary>
	internal static class MapDrawingUtilities
	{
		/// <summary>
		/// The projected points of a geometry. With a rendering environment the points are held in
		/// an array rented from it, valid until the environment's next render.
		/// </summary>
		public static ReadOnlySpan<PointF> ProjectPositions(MapRenderingEnvironment renderingEnvironment, PortableProjection projection, TwoDimensionalGeometry geometry)
		{
			return ProjectPositions(renderingEnvironment, projection, geometry.GetPoints(), geometry.CrossesDateline);
		}

		public static ReadOnlySpan<PointF> ProjectPositions(MapRenderingEnvironment renderingEnvironment, PortableProjection projection, EarthPosition[] positions, bool crossesDateline)
		{
			PointF[] points = renderingEnvironment != null ? renderingEnvironment.PointFArrayCache.Rent(positions.Length) : new PointF[positions.Length];
			if (positions.Length != 0)
			{
				projection.EnterCoordinateGroup(positions[0], crossesDateline);
				for (int i = 0; i < positions.Length; i++)
					points[i] = projection.WorldToLocalPlatform(positions[i]);
				projection.LeaveCoordinateGroup();
			}
			return new ReadOnlySpan<PointF>(points, 0, positions.Length);
		}

		public static PointF[] ProjectPositions(PortableProjection projection, EarthPosition[] positions)
		{
			return ProjectPositions(null, projection, positions, false).ToArray();
		}

		/// <summary>
		/// A path of the projected geometry: closed for an area, open for a line. With a rendering
		/// environment the path is its shared path, reset.
		/// </summary>
		public static GraphicsPath ConfigurePath(MapRenderingEnvironment renderingEnvironment, PortableProjection projection, TwoDimensionalGeometry geometry)
		{
			GraphicsPath path = renderingEnvironment != null ? renderingEnvironment.GetSharedPath() : new GraphicsPath();
			PointF[] points = ProjectPositions(renderingEnvironment, projection, geometry).ToArray();
			if (points.Length > 1)
			{
				if (geometry is AreaGeometry)
					path.AddPolygon(points);
				else
					path.AddLines(points);
			}
			return path;
		}

		/// <summary>
		/// Draws a geometry, an area filled and outlined and a line along its points, and returns
		/// its projected points. A null brush or pen leaves that part undrawn.
		/// </summary>
		public static ReadOnlySpan<PointF> DrawTwoDimensionalGeometry(DrawingContext context, MapRenderingEnvironment renderingEnvironment, PortableProjection projection, TwoDimensionalGeometry geometry, PelroZoBrush brush, PelroZoPen pen)
		{
			ReadOnlySpan<PointF> points = ProjectPositions(renderingEnvironment, projection, geometry);
			if (points.Length < 2)
				return points;

			if (geometry is AreaGeometry)
				context.DrawPolygon(points, brush, pen);
			else if (pen != null)
				context.DrawLines(pen, points);
			return points;
		}

		public static void StrokePath(DrawingContext context, Android.Graphics.Path path, PelroZoPen pen)
		{
			context.DrawPath(path, null, pen);
		}

		public static void FillPath(DrawingContext context, Android.Graphics.Path path, PelroZoBrush brush)
		{
			context.DrawPath(path, brush, null);
		}

		/// <summary>
		/// Draws an image over the area between its corners on the Earth, given top left, top
		/// right, bottom right and bottom left, at an opacity from 0 to 1.
		/// </summary>
		public static void OverlayImage(DrawingContext context, Image image, EarthPosition[] corners, PortableProjection projection, float opacity = 1f)
		{
			PointF[] points = ProjectPositions(projection, corners);
			context.DrawImage(image, PolygonUtilities.GetPolygonBounds(points), (int)(opacity * 255));
		}
	}
}
