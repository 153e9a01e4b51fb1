using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using Android.Graphics;

using Canvas = Android.Graphics.Canvas;
using Paint = Android.Graphics.Paint;
using APath = Android.Graphics.Path;
using ABitmap = Android.Graphics.Bitmap;
using Color = System.Drawing.Color;
using Point = System.Drawing.Point;
using PointF = System.Drawing.PointF;

namespace Garvelix.PelroZo.Drawing
{
	/// <summary>
	/// Surface that the views, map layers and printers draw on, with the same calls whether it is
	/// made over an Android canvas (a view's Draw), over a GDI+ Graphics (WinForms painting, map
	/// rendering and printing) or over null, for measuring text only.
	///
	/// Every shape is built as a path and then filled or stroked, so a shape looks the same on
	/// both surfaces; text is laid out by <see cref="IndependentText"/> and drawn line by line.
	/// </summary>
	internal class DrawingContext : IDisposable
	{
		private readonly Canvas canvas;
		private readonly Graphics graphics;
		private Paint paint;
		private readonly Stack<GraphicsState> savedStates = new Stack<GraphicsState>();
		private GraphicsPath sharedPath;
		private PelroZoPen sharedPen;
		private SkyDemonSolidBrush sharedBrush;

		/// <summary>
		/// Conversions of GDI+ images for the canvas, kept for as long as the image lives.
		/// </summary>
		private static readonly ConditionalWeakTable<Image, ABitmap> convertedImages = new ConditionalWeakTable<Image, ABitmap>();

		/// <summary>
		/// A context over an Android canvas; a null canvas gives a context that only measures.
		/// </summary>
		public DrawingContext(Canvas canvas)
		{
			this.canvas = canvas;
		}

		/// <summary>
		/// A context over a GDI+ Graphics, drawn with anti-aliasing as the canvas is.
		/// </summary>
		public DrawingContext(Graphics graphics)
		{
			this.graphics = graphics;
			if (graphics != null)
			{
				graphics.SmoothingMode = SmoothingMode.AntiAlias;
				graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
			}
		}

		/// <summary>
		/// The canvas drawn on, or null when the context is over a Graphics or only measures.
		/// </summary>
		public Canvas Canvas
		{
			get { return canvas; }
		}

		/// <summary>
		/// The Graphics drawn on, or null when the context is over a canvas.
		/// </summary>
		public Graphics Graphics
		{
			get { return graphics; }
		}

		/// <summary>
		/// The paint that the context draws with on the canvas; callers may set it up (a shadow
		/// layer, a shader) for what they draw next and draw with it on <see cref="Canvas"/>.
		/// </summary>
		public Paint Paint
		{
			get
			{
				if (paint == null)
					paint = new Paint(PaintFlags.AntiAlias);
				return paint;
			}
		}

		#region Shared objects

		/// <summary>
		/// One pen, set to the given colour and thickness (solid, round joins) on each call, so a
		/// caller must finish with it before asking again.
		/// </summary>
		public PelroZoPen ConfigureSharedPen(Color color, float thickness)
		{
			if (sharedPen == null)
				sharedPen = new PelroZoPen(color, thickness);
			sharedPen.Color = color;
			sharedPen.Thickness = thickness;
			sharedPen.DashStyle = PelroZoDashStyle.Solid;
			sharedPen.DashOffset = 0;
			sharedPen.OutlineColor = Color.Empty;
			sharedPen.RoundEnds = false;
			sharedPen.RoundJoins = true;
			return sharedPen;
		}

		/// <summary>
		/// The shared pen set to the style of the given pen at another thickness.
		/// </summary>
		public PelroZoPen ConfigureSharedPen(PelroZoPen pen, float thickness)
		{
			PelroZoPen shared = ConfigureSharedPen(pen.Color, thickness);
			shared.DashStyle = pen.DashStyle;
			shared.DashOffset = pen.DashOffset;
			shared.OutlineColor = pen.OutlineColor;
			shared.RoundEnds = pen.RoundEnds;
			shared.RoundJoins = pen.RoundJoins;
			return shared;
		}

		/// <summary>
		/// One brush, set to the given colour on each call.
		/// </summary>
		public SkyDemonSolidBrush ConfigureSharedBrush(Color color)
		{
			if (sharedBrush == null)
				sharedBrush = new SkyDemonSolidBrush(color);
			sharedBrush.Color = color;
			return sharedBrush;
		}

		/// <summary>
		/// One path, emptied on each call.
		/// </summary>
		public GraphicsPath GetSharedPath()
		{
			if (sharedPath == null)
				sharedPath = new GraphicsPath();
			else
				sharedPath.Reset();
			return sharedPath;
		}

		#endregion

		#region State and transforms

		public void Save()
		{
			if (canvas != null)
				canvas.Save();
			else if (graphics != null)
				savedStates.Push(graphics.Save());
		}

		public void Restore()
		{
			if (canvas != null)
				canvas.Restore();
			else if (graphics != null && savedStates.Count > 0)
				graphics.Restore(savedStates.Pop());
		}

		public void Translate(float dx, float dy)
		{
			if (canvas != null)
				canvas.Translate(dx, dy);
			else if (graphics != null)
				graphics.TranslateTransform(dx, dy);
		}

		public void Rotate(float degrees)
		{
			if (canvas != null)
				canvas.Rotate(degrees);
			else if (graphics != null)
				graphics.RotateTransform(degrees);
		}

		public void Scale(float sx, float sy)
		{
			if (canvas != null)
				canvas.Scale(sx, sy);
			else if (graphics != null)
				graphics.ScaleTransform(sx, sy);
		}

		/// <summary>
		/// Narrows the drawing to the rectangle, until the next Restore.
		/// </summary>
		public void ClipToRect(RectangleF rect)
		{
			if (canvas != null)
				canvas.ClipRect(new RectF(rect.Left, rect.Top, rect.Right, rect.Bottom));
			else if (graphics != null)
				graphics.IntersectClip(rect);
		}

		#endregion

		#region Shapes

		public void DrawLine(PelroZoPen pen, PointF start, PointF end)
		{
			using (GraphicsPath path = new GraphicsPath())
			{
				path.AddLine(start, end);
				StrokePath(path, pen);
			}
		}

		public void DrawLines(PelroZoPen pen, params PointF[] points)
		{
			DrawLines(pen, new ReadOnlySpan<PointF>(points));
		}

		public void DrawLines(PelroZoPen pen, ReadOnlySpan<PointF> points)
		{
			if (points.Length < 2)
				return;
			using (GraphicsPath path = new GraphicsPath())
			{
				path.AddLines(points.ToArray());
				StrokePath(path, pen);
			}
		}

		public void DrawPolygon(PointF[] points, PelroZoBrush brush, PelroZoPen pen = null)
		{
			DrawPolygon(new ReadOnlySpan<PointF>(points), brush, pen);
		}

		public void DrawPolygon(Point[] points, PelroZoBrush brush, PelroZoPen pen = null)
		{
			DrawPolygon(Array.ConvertAll(points, p => (PointF)p), brush, pen);
		}

		public void DrawPolygon(ReadOnlySpan<PointF> points, PelroZoBrush brush, PelroZoPen pen = null)
		{
			if (points.Length < 2)
				return;
			using (GraphicsPath path = new GraphicsPath())
			{
				path.AddPolygon(points.ToArray());
				DrawPath(path, brush, pen);
			}
		}

		public void DrawEllipse(RectangleF bounds, PelroZoBrush brush, PelroZoPen pen = null)
		{
			using (GraphicsPath path = new GraphicsPath())
			{
				path.AddEllipse(bounds);
				DrawPath(path, brush, pen);
			}
		}

		public void DrawRectangle(RectangleF bounds, PelroZoBrush brush, PelroZoPen pen = null)
		{
			using (GraphicsPath path = new GraphicsPath())
			{
				path.AddRectangle(bounds);
				DrawPath(path, brush, pen);
			}
		}

		/// <summary>
		/// Fills the part of a circle between the two angles (degrees clockwise from the positive
		/// x axis) as a pie, and strokes its arc.
		/// </summary>
		public void DrawArcOfCircle(PointF centre, float radius, PelroZoBrush brush, PelroZoPen pen, float startAngle, float sweepAngle)
		{
			RectangleF bounds = new RectangleF(centre.X - radius, centre.Y - radius, radius * 2, radius * 2);
			if (radius <= 0)
				return;
			if (brush != null)
			{
				using (GraphicsPath pie = new GraphicsPath())
				{
					pie.AddPie(bounds.X, bounds.Y, bounds.Width, bounds.Height, startAngle, sweepAngle);
					FillPath(pie, brush);
				}
			}
			if (pen != null)
			{
				using (GraphicsPath arc = new GraphicsPath())
				{
					arc.AddArc(bounds, startAngle, sweepAngle);
					StrokePath(arc, pen);
				}
			}
		}

		public void DrawBezier(PointF start, PointF control1, PointF control2, PointF end, PelroZoPen pen)
		{
			using (GraphicsPath path = new GraphicsPath())
			{
				path.AddBezier(start, control1, control2, end);
				StrokePath(path, pen);
			}
		}

		/// <summary>
		/// Draws an arrow of the given overall size, pointing at <paramref name="to"/>: its shaft
		/// is 0.15 and its head 0.2 wide either side and 0.3 long, of that size.
		/// </summary>
		public void DrawArrow(Color color, PointF from, PointF to, float size)
		{
			DrawArrow(color, from, to, size * 0.15f, size * 0.2f, size * 0.3f);
		}

		public void DrawArrow(Color color, PointF from, PointF to, float thickness, float headWidth, float headLength)
		{
			DrawArrow(ConfigureSharedBrush(color), from, to, thickness, headWidth, headLength, null);
		}

		/// <summary>
		/// Draws an arrow from <paramref name="from"/> to its tip at <paramref name="to"/>: a shaft
		/// of the given thickness and a head reaching <paramref name="headWidth"/> either side of
		/// the shaft's centre line and <paramref name="headLength"/> back from the tip.
		/// </summary>
		public void DrawArrow(PelroZoBrush brush, PointF from, PointF to, float thickness, float headWidth, float headLength, PelroZoPen pen)
		{
			float dx = to.X - from.X;
			float dy = to.Y - from.Y;
			float length = (float)Math.Sqrt(dx * dx + dy * dy);
			if (length == 0)
				return;
			// Unit vectors along and across the arrow
			float ux = dx / length, uy = dy / length;
			float nx = -uy, ny = ux;
			float headBase = Math.Max(length - headLength, 0);
			float half = thickness / 2;
			PointF baseCentre = new PointF(from.X + ux * headBase, from.Y + uy * headBase);

			PointF[] arrow = new PointF[]
			{
				new PointF(from.X + nx * half, from.Y + ny * half),
				new PointF(baseCentre.X + nx * half, baseCentre.Y + ny * half),
				new PointF(baseCentre.X + nx * headWidth, baseCentre.Y + ny * headWidth),
				to,
				new PointF(baseCentre.X - nx * headWidth, baseCentre.Y - ny * headWidth),
				new PointF(baseCentre.X - nx * half, baseCentre.Y - ny * half),
				new PointF(from.X - nx * half, from.Y - ny * half),
			};
			DrawPolygon(arrow, brush, pen);
		}

		#endregion

		#region Paths

		/// <summary>
		/// Fills the path with the brush, then strokes it with the pen; either may be null.
		/// </summary>
		public void DrawPath(GraphicsPath path, PelroZoBrush brush, PelroZoPen pen = null)
		{
			if (brush != null)
				FillPath(path, brush);
			if (pen != null)
				StrokePath(path, pen);
		}

		/// <summary>
		/// Draws an Android path; off a canvas, as the GDI+ path that the stand-in holds it as.
		/// </summary>
		public void DrawPath(APath path, PelroZoBrush brush, PelroZoPen pen = null)
		{
			if (canvas == null)
			{
				using (GraphicsPath graphicsPath = (GraphicsPath)path)
					DrawPath(graphicsPath, brush, pen);
				return;
			}
			if (brush != null)
			{
				ConfigureFill(brush);
				canvas.DrawPath(path, Paint);
			}
			if (pen != null)
			{
				if (pen.HasOutline)
				{
					ConfigureStroke(pen.OutlineColor, pen.Thickness + pen.OutlineWidth * 2);
					canvas.DrawPath(path, Paint);
				}
				ConfigureStroke(pen.Color, pen.Thickness);
				canvas.DrawPath(path, Paint);
			}
		}

		/// <summary>
		/// Fills a band of the given width along the inside of the path's edges.
		/// </summary>
		public void FillPathEdges(GraphicsPath path, PelroZoBrush brush, float thickness)
		{
			if (path.PointCount == 0)
				return;
			Save();
			ClipToPath(path);
			if (canvas != null)
			{
				ConfigureFill(brush);
				Paint.SetStyle(Paint.Style.Stroke);
				Paint.StrokeWidth = thickness * 2;
				using (APath androidPath = ToAndroidPath(path))
					canvas.DrawPath(androidPath, Paint);
			}
			else if (graphics != null)
			{
				using (Brush sdb = brush.CreateSdb())
				using (Pen band = new Pen(sdb, thickness * 2))
				{
					band.LineJoin = LineJoin.Round;
					graphics.DrawPath(band, path);
				}
			}
			Restore();
		}

		/// <summary>
		/// Strokes the path with the pen, keeping the line inside the path: the line is the pen's
		/// thickness wide, inward from the edge.
		/// </summary>
		public void StrokeInsidePath(GraphicsPath path, PelroZoPen pen)
		{
			if (path.PointCount == 0)
				return;
			Save();
			ClipToPath(path);
			PelroZoPen doubled = new PelroZoPen(pen.Color, pen.Thickness * 2)
			{
				DashStyle = pen.DashStyle,
				RoundEnds = pen.RoundEnds,
				RoundJoins = pen.RoundJoins,
				OutlineColor = pen.OutlineColor,
			};
			StrokePath(path, doubled);
			Restore();
		}

		/// <summary>
		/// A path of a rectangle with corners rounded to the radius.
		/// </summary>
		public APath CreateRoundedRectangle(RectangleF bounds, float radius)
		{
			return DrawingExtensions.CreateRoundedRectangle(bounds, radius);
		}

		void ClipToPath(GraphicsPath path)
		{
			if (canvas != null)
			{
				using (APath androidPath = ToAndroidPath(path))
					canvas.ClipPath(androidPath);
			}
			else if (graphics != null)
				graphics.SetClip(path, CombineMode.Intersect);
		}

		void FillPath(GraphicsPath path, PelroZoBrush brush)
		{
			if (path.PointCount == 0)
				return;
			if (canvas != null)
			{
				ConfigureFill(brush);
				using (APath androidPath = ToAndroidPath(path))
					canvas.DrawPath(androidPath, Paint);
			}
			else if (graphics != null)
			{
				using (Brush sdb = brush.CreateSdb())
					graphics.FillPath(sdb, path);
			}
		}

		void StrokePath(GraphicsPath path, PelroZoPen pen)
		{
			if (path.PointCount == 0 || pen == null)
				return;
			if (pen.HasOutline)
				StrokePath(path, pen, pen.OutlineColor, pen.Thickness + pen.OutlineWidth * 2);
			StrokePath(path, pen, pen.Color, pen.Thickness);
		}

		void StrokePath(GraphicsPath path, PelroZoPen pen, Color color, float thickness)
		{
			if (canvas != null)
			{
				ConfigureStroke(color, thickness);
				float[] pattern = pen.GetDashPattern();
				using (APath androidPath = pattern == null ? ToAndroidPath(path) : ToDashedAndroidPath(path, pattern, Math.Max(thickness, 1f), pen.DashOffset))
					canvas.DrawPath(androidPath, Paint);
			}
			else if (graphics != null)
			{
				using (Pen sdp = pen.CreateSdp(color, thickness))
					graphics.DrawPath(sdp, path);
			}
		}

		void ConfigureStroke(Color color, float thickness)
		{
			Paint.SetShader(null);
			Paint.SetStyle(Paint.Style.Stroke);
			Paint.Color = color.ToAndroidColor();
			Paint.StrokeWidth = thickness;
		}

		/// <summary>
		/// Sets the paint to fill with the brush: a solid colour directly, any other brush as a
		/// repeating tile of its pattern.
		/// </summary>
		void ConfigureFill(PelroZoBrush brush)
		{
			SkyDemonSolidBrush solid = brush as SkyDemonSolidBrush;
			if (solid != null)
			{
				solid.ConfigurePaint(Paint);
				return;
			}
			using (System.Drawing.Bitmap tile = new System.Drawing.Bitmap(8, 8, PixelFormat.Format32bppArgb))
			{
				using (Graphics g = Graphics.FromImage(tile))
				using (Brush sdb = brush.CreateSdb())
					g.FillRectangle(sdb, 0, 0, 8, 8);
				Paint.SetStyle(Paint.Style.Fill);
				Paint.Color = Android.Graphics.Color.Black;
				Paint.SetShader(new BitmapShader(ToAndroidBitmap(tile, 255), Shader.TileMode.Repeat, Shader.TileMode.Repeat));
			}
		}

		/// <summary>
		/// The path as an Android path of straight lines (curves flattened).
		/// </summary>
		internal static APath ToAndroidPath(GraphicsPath path)
		{
			APath androidPath = new APath();
			if (path.PointCount == 0)
				return androidPath;
			using (GraphicsPath flat = (GraphicsPath)path.Clone())
			{
				flat.Flatten();
				PointF[] points = flat.PathPoints;
				byte[] types = flat.PathTypes;
				for (int i = 0; i < points.Length; i++)
				{
					if ((types[i] & (byte)PathPointType.PathTypeMask) == (byte)PathPointType.Start)
						androidPath.MoveTo(points[i].X, points[i].Y);
					else
						androidPath.LineTo(points[i].X, points[i].Y);
					if ((types[i] & (byte)PathPointType.CloseSubpath) != 0)
						androidPath.Close();
				}
			}
			return androidPath;
		}

		/// <summary>
		/// The path's outline cut into dashes: the pattern alternates dash and gap lengths, in
		/// multiples of the pen thickness, and runs on across the corners of each figure.
		/// </summary>
		internal static APath ToDashedAndroidPath(GraphicsPath path, float[] pattern, float thickness, float dashOffset)
		{
			APath androidPath = new APath();
			if (path.PointCount == 0)
				return androidPath;
			using (GraphicsPath flat = (GraphicsPath)path.Clone())
			{
				flat.Flatten();
				PointF[] points = flat.PathPoints;
				byte[] types = flat.PathTypes;
				int figureStart = 0;
				for (int i = 0; i < points.Length; i++)
				{
					bool last = i == points.Length - 1 || (types[i + 1] & (byte)PathPointType.PathTypeMask) == (byte)PathPointType.Start;
					if (!last)
						continue;
					List<PointF> figure = new List<PointF>();
					for (int j = figureStart; j <= i; j++)
						figure.Add(points[j]);
					if ((types[i] & (byte)PathPointType.CloseSubpath) != 0)
						figure.Add(points[figureStart]);
					AddDashes(androidPath, figure, pattern, thickness, dashOffset);
					figureStart = i + 1;
				}
			}
			return androidPath;
		}

		static void AddDashes(APath androidPath, List<PointF> line, float[] pattern, float thickness, float dashOffset)
		{
			int patternIndex = 0;
			float remaining = pattern[0] * thickness;
			bool penDown = true;
			// Start the given distance into the pattern.
			float patternLength = 0;
			foreach (float part in pattern)
				patternLength += part * thickness;
			float skip = patternLength > 0 ? ((dashOffset * thickness) % patternLength + patternLength) % patternLength : 0;
			while (skip >= remaining)
			{
				skip -= remaining;
				penDown = !penDown;
				patternIndex = (patternIndex + 1) % pattern.Length;
				remaining = pattern[patternIndex] * thickness;
			}
			remaining -= skip;
			androidPath.MoveTo(line[0].X, line[0].Y);
			for (int i = 1; i < line.Count; i++)
			{
				PointF a = line[i - 1];
				PointF b = line[i];
				float segment = (float)Math.Sqrt((b.X - a.X) * (b.X - a.X) + (b.Y - a.Y) * (b.Y - a.Y));
				float done = 0;
				while (segment - done > remaining)
				{
					done += remaining;
					float t = done / segment;
					float x = a.X + (b.X - a.X) * t, y = a.Y + (b.Y - a.Y) * t;
					if (penDown)
						androidPath.LineTo(x, y);
					else
						androidPath.MoveTo(x, y);
					penDown = !penDown;
					patternIndex = (patternIndex + 1) % pattern.Length;
					remaining = pattern[patternIndex] * thickness;
				}
				remaining -= segment - done;
				if (penDown)
					androidPath.LineTo(b.X, b.Y);
				else
					androidPath.MoveTo(b.X, b.Y);
			}
		}

		#endregion

		#region Gradients

		/// <summary>
		/// Fills the polygon with colours graded along the line from start to end; positions run
		/// from 0 at start to 1 at end.
		/// </summary>
		public void DrawGradient(PointF[] polygon, PointF start, PointF end, Color[] colors, float[] positions)
		{
			using (GraphicsPath path = new GraphicsPath())
			{
				path.AddPolygon(polygon);
				FillLinearGradient(path, start, end, colors, positions);
			}
		}

		/// <summary>
		/// Fills the rectangle with colours graded from its left (position 0) to its right (1).
		/// </summary>
		public void DrawHorizontalGradient(RectangleF bounds, Color[] colors, float[] positions)
		{
			using (GraphicsPath path = new GraphicsPath())
			{
				path.AddRectangle(bounds);
				FillLinearGradient(path, new PointF(bounds.Left, bounds.Top), new PointF(bounds.Right, bounds.Top), colors, positions);
			}
		}

		/// <summary>
		/// Fills the rectangle with colours graded from its top (position 0) to its bottom (1).
		/// </summary>
		public void DrawVerticalGradient(RectangleF bounds, Color[] colors, float[] positions)
		{
			using (GraphicsPath path = new GraphicsPath())
			{
				path.AddRectangle(bounds);
				FillLinearGradient(path, new PointF(bounds.Left, bounds.Top), new PointF(bounds.Left, bounds.Bottom), colors, positions);
			}
		}

		/// <summary>
		/// Fills the ellipse within the rectangle with colours graded from its centre (position 0)
		/// to its edge (1).
		/// </summary>
		public void DrawRadialGradient(RectangleF bounds, Color[] colors, float[] positions)
		{
			if (bounds.Width < 1 || bounds.Height < 1)
				return;
			if (graphics != null)
			{
				FillRadialGradient(graphics, bounds, colors, positions);
			}
			else if (canvas != null)
			{
				// The canvas has no radial shader, so the gradient is drawn on a bitmap first.
				Rectangle outer = Rectangle.Round(bounds);
				using (System.Drawing.Bitmap image = new System.Drawing.Bitmap(Math.Max(outer.Width, 1), Math.Max(outer.Height, 1), PixelFormat.Format32bppArgb))
				{
					using (Graphics g = Graphics.FromImage(image))
					{
						g.SmoothingMode = SmoothingMode.AntiAlias;
						FillRadialGradient(g, new RectangleF(0, 0, outer.Width, outer.Height), colors, positions);
					}
					DrawImage(image, outer);
				}
			}
		}

		static void FillRadialGradient(Graphics g, RectangleF bounds, Color[] colors, float[] positions)
		{
			using (GraphicsPath ellipse = new GraphicsPath())
			{
				ellipse.AddEllipse(bounds);
				using (PathGradientBrush brush = new PathGradientBrush(ellipse))
				{
					// A path gradient runs from the edge (0) to the centre (1), the other way to
					// the callers' positions.
					ColorBlend blend = CreateBlend(colors, positions);
					Array.Reverse(blend.Colors);
					Array.Reverse(blend.Positions);
					for (int i = 0; i < blend.Positions.Length; i++)
						blend.Positions[i] = 1 - blend.Positions[i];
					brush.InterpolationColors = blend;
					g.FillPath(brush, ellipse);
				}
			}
		}

		void FillLinearGradient(GraphicsPath path, PointF start, PointF end, Color[] colors, float[] positions)
		{
			if (start == end)
				return;
			ColorBlend blend = CreateBlend(colors, positions);
			if (canvas != null)
			{
				int[] argb = new int[blend.Colors.Length];
				for (int i = 0; i < argb.Length; i++)
					argb[i] = blend.Colors[i].ToArgb();
				Paint.SetStyle(Paint.Style.Fill);
				Paint.Color = Android.Graphics.Color.Black;
				Paint.SetShader(new LinearGradient(start.X, start.Y, end.X, end.Y, argb, blend.Positions, Shader.TileMode.Clamp));
				using (APath androidPath = ToAndroidPath(path))
					canvas.DrawPath(androidPath, Paint);
				Paint.SetShader(null);
			}
			else if (graphics != null)
			{
				using (LinearGradientBrush brush = new LinearGradientBrush(start, end, blend.Colors[0], blend.Colors[blend.Colors.Length - 1]))
				{
					brush.InterpolationColors = blend;
					// Beyond the ends the end colours carry on rather than the gradient repeating.
					brush.WrapMode = WrapMode.TileFlipXY;
					graphics.FillPath(brush, path);
				}
			}
		}

		/// <summary>
		/// A blend of the colours at their positions, running from 0 to 1 as GDI+ needs it.
		/// </summary>
		static ColorBlend CreateBlend(Color[] colors, float[] positions)
		{
			List<Color> blendColors = new List<Color>(colors);
			List<float> blendPositions = new List<float>(positions);
			if (blendPositions[0] > 0)
			{
				blendColors.Insert(0, blendColors[0]);
				blendPositions.Insert(0, 0);
			}
			if (blendPositions[blendPositions.Count - 1] < 1)
			{
				blendColors.Add(blendColors[blendColors.Count - 1]);
				blendPositions.Add(1);
			}
			ColorBlend blend = new ColorBlend(blendColors.Count);
			blend.Colors = blendColors.ToArray();
			blend.Positions = blendPositions.ToArray();
			return blend;
		}

		#endregion

		#region Images

		public void DrawImage(Image image, RectangleF bounds)
		{
			DrawImage(image, bounds, 255);
		}

		/// <summary>
		/// Draws the image scaled into the rectangle at the given opacity (0 to 255).
		/// </summary>
		public void DrawImage(Image image, RectangleF bounds, int alpha)
		{
			if (image == null || alpha <= 0)
				return;
			if (canvas != null)
			{
				ABitmap bitmap;
				if (alpha >= 255)
					bitmap = convertedImages.GetValue(image, i => ToAndroidBitmap(i, 255));
				else
					bitmap = ToAndroidBitmap(image, alpha);
				Paint.SetShader(null);
				Paint.FilterBitmap = true;
				canvas.DrawBitmap(bitmap, null, new RectF(bounds.Left, bounds.Top, bounds.Right, bounds.Bottom), Paint);
				if (alpha < 255)
					bitmap.Dispose();
			}
			else if (graphics != null)
			{
				if (alpha >= 255)
				{
					graphics.DrawImage(image, bounds);
					return;
				}
				using (ImageAttributes attributes = new ImageAttributes())
				{
					ColorMatrix matrix = new ColorMatrix();
					matrix.Matrix33 = alpha / 255f;
					attributes.SetColorMatrix(matrix);
					graphics.DrawImage(image, Rectangle.Round(bounds), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, attributes);
				}
			}
		}

		/// <summary>
		/// Runs drawing that measures and draws with GDI+ (the Graphics property): on a Graphics as it
		/// is, and over a canvas on a bitmap of the given size that is then put on the canvas at the origin.
		/// </summary>
		public void DrawWithGraphics(Size size, Action<DrawingContext> draw)
		{
			if (graphics != null)
			{
				draw(this);
				return;
			}
			using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(size.Width, size.Height))
			{
				using (Graphics bitmapGraphics = Graphics.FromImage(bitmap))
				using (DrawingContext bitmapContext = new DrawingContext(bitmapGraphics))
					draw(bitmapContext);
				DrawImage(bitmap, new RectangleF(PointF.Empty, size));
			}
		}

		/// <summary>
		/// Draws an Android bitmap scaled into the rectangle; only a canvas can draw one.
		/// </summary>
		public void DrawImage(ABitmap image, RectangleF bounds)
		{
			if (canvas == null)
				throw new NotSupportedException("An Android bitmap can only be drawn on a canvas.");
			Paint.SetShader(null);
			Paint.FilterBitmap = true;
			canvas.DrawBitmap(image, null, new RectF(bounds.Left, bounds.Top, bounds.Right, bounds.Bottom), Paint);
		}

		/// <summary>
		/// The GDI+ image as an Android bitmap, its alpha scaled by alpha / 255.
		/// </summary>
		internal static ABitmap ToAndroidBitmap(Image image, int alpha)
		{
			ABitmap bitmap = ABitmap.CreateBitmap(image.Width, image.Height, ABitmap.Config.Argb8888);
			using (System.Drawing.Bitmap copy = new System.Drawing.Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb))
			{
				using (Graphics g = Graphics.FromImage(copy))
					g.DrawImage(image, 0, 0, image.Width, image.Height);
				BitmapData data = copy.LockBits(new Rectangle(0, 0, copy.Width, copy.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
				try
				{
					int[] row = new int[copy.Width];
					IntPtr target = bitmap.LockPixels();
					for (int y = 0; y < copy.Height; y++)
					{
						System.Runtime.InteropServices.Marshal.Copy(data.Scan0 + y * data.Stride, row, 0, row.Length);
						for (int x = 0; x < row.Length; x++)
						{
							// GDI+ holds B, G, R, A bytes; the Android bitmap R, G, B, A.
							int p = row[x];
							int a = ((p >> 24) & 0xFF) * alpha / 255;
							row[x] = (a << 24) | ((p & 0xFF) << 16) | (p & 0xFF00) | ((p >> 16) & 0xFF);
						}
						System.Runtime.InteropServices.Marshal.Copy(row, 0, target + y * copy.Width * 4, row.Length);
					}
					bitmap.UnlockPixels();
				}
				finally
				{
					copy.UnlockBits(data);
				}
			}
			return bitmap;
		}

		#endregion

		#region Text

		/// <summary>
		/// Draws text within the rectangle, aligned as given, wrapped at word breaks to the
		/// rectangle's width when wrap is set; a background colour other than transparent fills
		/// the area the text covers first.
		/// </summary>
		public void DrawText(string text, Font font, Rectangle bounds, TextHAlign hAlign, TextVAlign vAlign, bool wrap, Color foreColor, Color backColor)
		{
			IndependentText.DrawText(this, text, font, bounds, hAlign, vAlign, wrap, foreColor, backColor);
		}

		public void DrawText(string text, Font font, Rectangle bounds, TextHAlign hAlign, TextVAlign vAlign, bool wrap, Color foreColor)
		{
			IndependentText.DrawText(this, text, font, bounds, hAlign, vAlign, wrap, foreColor, Color.Transparent);
		}

		/// <summary>
		/// The size of the text on one line per paragraph, in whole pixels rounded up.
		/// </summary>
		public Size MeasureText(string text, Font font)
		{
			return IndependentText.MeasureText(this, text, font);
		}

		/// <summary>
		/// The size of the text wrapped to the width of <paramref name="maximumSize"/>.
		/// </summary>
		public Size MeasureText(string text, Font font, Size maximumSize)
		{
			return IndependentText.MeasureText(this, text, font, maximumSize.Width);
		}

		/// <summary>
		/// The size of the text wrapped to the width.
		/// </summary>
		public Size MeasureText(string text, Font font, int maximumWidth)
		{
			return IndependentText.MeasureText(this, text, font, maximumWidth);
		}

		/// <summary>
		/// Draws the text centred on the point and turned by the angle, as IndependentText does.
		/// </summary>
		public Size DrawRotatedLabel(Font font, string text, PointF point, float angle, TextVAlign vAlign, Color foreColor, bool keepUpright)
		{
			return IndependentText.DrawRotatedLabel(this, font, text, point, angle, vAlign, foreColor, keepUpright);
		}

		/// <summary>
		/// Draws text of the measured size turned by the angle about the point, aligned against
		/// the point as the alignments say, with a shadow colour as DrawText has. Text that is not
		/// horizontal runs down the page (a quarter turn clockwise) before the angle turns it.
		/// </summary>
		public void DrawRotatedLabel(string text, Font font, PointF point, SizeF textSize, float angle, TextHAlign hAlign, TextVAlign vAlign, Color foreColor, Color shadowColor, bool horizontal)
		{
			Save();
			Translate(point.X, point.Y);
			Rotate(horizontal ? angle : angle + 90);
			IndependentText.DrawTextSingleLine(this, text, font, PointF.Empty, Size.Ceiling(textSize), hAlign, vAlign, foreColor, shadowColor);
			Restore();
		}

		/// <summary>
		/// Draws one line of text with its top left at the point, in one colour.
		/// </summary>
		internal void DrawTextLine(string line, Font font, float x, float y, Color color)
		{
			if (string.IsNullOrEmpty(line) || color.A == 0)
				return;
			if (canvas != null)
			{
				Paint.SetShader(null);
				Paint.SetStyle(Paint.Style.Fill);
				Paint.Color = color.ToAndroidColor();
				Paint.TextAlign = Paint.Align.Left;
				Paint.TextSize = IndependentText.GetPixelSize(font);
				Paint.SetTypeface(Typeface.Create(font.FontFamily.Name, GetTypefaceStyle(font.Style)));
				canvas.DrawText(line, x, y + IndependentText.GetAscent(font), Paint);
			}
			else if (graphics != null)
			{
				using (SolidBrush brush = new SolidBrush(color))
					graphics.DrawString(line, font, brush, x, y, IndependentText.TextFormat);
			}
		}

		static TypefaceStyle GetTypefaceStyle(FontStyle style)
		{
			TypefaceStyle typefaceStyle = TypefaceStyle.Normal;
			if ((style & FontStyle.Bold) != 0)
				typefaceStyle |= TypefaceStyle.Bold;
			if ((style & FontStyle.Italic) != 0)
				typefaceStyle |= TypefaceStyle.Italic;
			return typefaceStyle;
		}

		#endregion

		/// <summary>
		/// The Graphics the context draws on, for GDI+ calls.
		/// </summary>
		public static explicit operator Graphics(DrawingContext context)
		{
			return context.Graphics;
		}

		public void Dispose()
		{
			if (paint != null)
			{
				paint.Dispose();
				paint = null;
			}
			if (sharedPath != null)
			{
				sharedPath.Dispose();
				sharedPath = null;
			}
		}
	}
}
