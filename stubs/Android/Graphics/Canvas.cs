// Part of the stand-in for the Android platform (Mono.Android): Android.Graphics.Canvas, handed on to a
// System.Drawing Graphics (GDI+), so what the program draws is really drawn, on a bitmap or the window.
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Drawing.Text;

namespace Android.Graphics
{
	public class Canvas : Java.Lang.Object
	{
		readonly System.Drawing.Graphics graphics;
		readonly bool ownsGraphics;
		readonly Stack<GraphicsState> saved = new Stack<GraphicsState>();
		readonly int width, height;

		public Canvas(Bitmap bitmap)
		{
			graphics = System.Drawing.Graphics.FromImage(bitmap.Image);
			ownsGraphics = true;
			width = bitmap.Width;
			height = bitmap.Height;
			Prepare();
		}

		/// <summary>A canvas on the launcher's window.</summary>
		internal Canvas(System.Drawing.Graphics graphics, int width, int height)
		{
			this.graphics = graphics;
			this.width = width;
			this.height = height;
			Prepare();
		}

		void Prepare()
		{
			graphics.SmoothingMode = SmoothingMode.AntiAlias;
			graphics.TextRenderingHint = TextRenderingHint.AntiAlias;
			graphics.PixelOffsetMode = PixelOffsetMode.Half;
		}

		public int Width { get { return width; } }
		public int Height { get { return height; } }

		// State

		public int Save()
		{
			saved.Push(graphics.Save());
			return saved.Count;
		}

		public void Restore()
		{
			// Calling Restore with no saved state does nothing here, where Android treats a
			// restore without a matching save as an error.
			if (saved.Count > 0)
				graphics.Restore(saved.Pop());
		}

		public void RestoreToCount(int saveCount)
		{
			while (saved.Count >= saveCount && saved.Count > 0)
				graphics.Restore(saved.Pop());
		}

		public void Translate(float dx, float dy)
		{
			graphics.TranslateTransform(dx, dy);
		}

		public void Scale(float sx, float sy)
		{
			graphics.ScaleTransform(sx, sy);
		}

		public void Rotate(float degrees)
		{
			graphics.RotateTransform(degrees);
		}

		public bool ClipRect(float left, float top, float right, float bottom)
		{
			graphics.IntersectClip(System.Drawing.RectangleF.FromLTRB(left, top, right, bottom));
			return !graphics.IsClipEmpty;
		}

		public bool ClipRect(RectF rect)
		{
			return ClipRect(rect.Left, rect.Top, rect.Right, rect.Bottom);
		}

		public bool ClipRect(Rect rect)
		{
			return ClipRect(rect.Left, rect.Top, rect.Right, rect.Bottom);
		}

		/// <summary>
		/// Mono's GDI+ intersects a path with a clip other than the infinite one through a one-bit mask,
		/// which it refuses past 2 million pixels (a printed page): when the clip is one rectangle, the
		/// path cut to it becomes the clip instead.
		/// </summary>
		public bool ClipPath(Path path)
		{
			using (System.Drawing.Region clip = graphics.Clip)
			using (var identity = new Matrix())
			{
				if (clip.GetRegionScans(identity).Length == 1)
				{
					using (GraphicsPath cut = CutToRectangle(path.GraphicsPath, clip.GetBounds(graphics)))
					{
						// A single path's clip takes the fill rule of the last fill: an empty fill sets its own.
						using (var empty = new GraphicsPath(cut.FillMode))
							graphics.FillPath(System.Drawing.Brushes.Transparent, empty);
						graphics.SetClip(cut, CombineMode.Replace);
					}
				}
				else
					graphics.SetClip(path.GraphicsPath, CombineMode.Intersect);
			}
			return !graphics.IsClipEmpty;
		}

		/// <summary>Each figure of the flattened path cut to the rectangle; a convex cut keeps the fill rule.</summary>
		static GraphicsPath CutToRectangle(GraphicsPath path, System.Drawing.RectangleF rect)
		{
			var cut = new GraphicsPath(path.FillMode);
			using (var flat = (GraphicsPath)path.Clone())
			{
				flat.Flatten();
				using (var figures = new GraphicsPathIterator(flat))
				using (var figure = new GraphicsPath())
				{
					bool closed;
					while (figures.NextSubpath(figure, out closed) > 0)
					{
						var points = new List<System.Drawing.PointF>(figure.PathPoints);
						points = CutAtSide(points, p => p.X - rect.Left);
						points = CutAtSide(points, p => rect.Right - p.X);
						points = CutAtSide(points, p => p.Y - rect.Top);
						points = CutAtSide(points, p => rect.Bottom - p.Y);
						if (points.Count > 2)
							cut.AddPolygon(points.ToArray());
					}
				}
			}
			return cut;
		}

		/// <summary>The part of the polygon where inside (a linear function) is not negative (Sutherland-Hodgman).</summary>
		static List<System.Drawing.PointF> CutAtSide(List<System.Drawing.PointF> polygon, Func<System.Drawing.PointF, float> inside)
		{
			var result = new List<System.Drawing.PointF>();
			for (int i = 0; i < polygon.Count; i++)
			{
				System.Drawing.PointF a = polygon[i], b = polygon[(i + 1) % polygon.Count];
				float da = inside(a), db = inside(b);
				if (da >= 0)
					result.Add(a);
				if ((da >= 0) != (db >= 0))
					result.Add(new System.Drawing.PointF(a.X + (b.X - a.X) * da / (da - db), a.Y + (b.Y - a.Y) * da / (da - db)));
			}
			return result;
		}

		internal void Concat(System.Drawing.Drawing2D.Matrix matrix)
		{
			graphics.MultiplyTransform(matrix);
		}

		/// <summary>Draws into a layer of the given size, then puts the layer down with the given opacity.</summary>
		internal void DrawWithAlpha(int layerWidth, int layerHeight, float alpha, Action<Canvas> draw)
		{
			using (Bitmap layer = Bitmap.CreateBitmap(layerWidth, layerHeight, Bitmap.Config.Argb8888))
			{
				using (var layerCanvas = new Canvas(layer))
					draw(layerCanvas);
				var matrix = new System.Drawing.Imaging.ColorMatrix { Matrix33 = alpha };
				using (var attributes = new System.Drawing.Imaging.ImageAttributes())
				{
					attributes.SetColorMatrix(matrix);
					graphics.DrawImage(layer.Image, new System.Drawing.Rectangle(0, 0, layerWidth, layerHeight), 0, 0, layerWidth, layerHeight, System.Drawing.GraphicsUnit.Pixel, attributes);
				}
			}
		}

		// Drawing

		public void DrawColor(Color color)
		{
			using (var brush = new System.Drawing.SolidBrush(color.ToDrawing()))
				graphics.FillRectangle(brush, graphics.VisibleClipBounds);
		}

		public void DrawRect(float left, float top, float right, float bottom, Paint paint)
		{
			using (var path = new GraphicsPath())
			{
				path.AddRectangle(System.Drawing.RectangleF.FromLTRB(left, top, right, bottom));
				DrawGraphicsPath(path, paint);
			}
		}

		public void DrawRect(RectF rect, Paint paint)
		{
			DrawRect(rect.Left, rect.Top, rect.Right, rect.Bottom, paint);
		}

		public void DrawRect(Rect rect, Paint paint)
		{
			DrawRect(rect.Left, rect.Top, rect.Right, rect.Bottom, paint);
		}

		public void DrawPath(Path path, Paint paint)
		{
			DrawGraphicsPath(path.GraphicsPath, paint);
		}

		public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint)
		{
			Prepare(paint);
			using (System.Drawing.Pen pen = paint.CreatePen())
				graphics.DrawLine(pen, startX, startY, stopX, stopY);
		}

		public void DrawCircle(float cx, float cy, float radius, Paint paint)
		{
			using (var path = new GraphicsPath())
			{
				path.AddEllipse(cx - radius, cy - radius, radius * 2, radius * 2);
				DrawGraphicsPath(path, paint);
			}
		}

		public void DrawOval(RectF oval, Paint paint)
		{
			using (var path = new GraphicsPath())
			{
				path.AddEllipse(oval.ToDrawing());
				DrawGraphicsPath(path, paint);
			}
		}

		/// <summary>Draws text with its baseline at y; x is its left, centre or right as Paint.TextAlign says.</summary>
		public void DrawText(string text, float x, float y, Paint paint)
		{
			if (string.IsNullOrEmpty(text))
				return;
			Prepare(paint);
			using (System.Drawing.Font font = paint.CreateFont())
			{
				System.Drawing.FontFamily family = font.FontFamily;
				float ascent = font.Size * family.GetCellAscent(font.Style) / family.GetEmHeight(font.Style);
				if (paint.TextAlign != Paint.Align.Left)
				{
					float w = MeasureString(text, font);
					x -= paint.TextAlign == Paint.Align.Center ? w / 2 : w;
				}
				// The shadow is only offset and drawn sharp, with its radius just switching it on,
				// where Android blurs the shadow by that radius. Text here is always filled
				// whatever the paint's style, where Android outlines text for a stroke style.
				if (paint.ShadowRadius > 0)
				{
					using (var shadow = new System.Drawing.SolidBrush(paint.ShadowColor.ToDrawing()))
						graphics.DrawString(text, font, shadow, x + paint.ShadowDx, y - ascent + paint.ShadowDy, System.Drawing.StringFormat.GenericTypographic);
				}
				using (System.Drawing.Brush brush = paint.CreateBrush())
					graphics.DrawString(text, font, brush, x, y - ascent, System.Drawing.StringFormat.GenericTypographic);
			}
		}

		/// <summary>
		/// The paint's alpha is not applied to the bitmap here; Android draws a bitmap with the
		/// alpha of the paint it is given.
		/// </summary>
		public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint)
		{
			Prepare(paint);
			graphics.DrawImage(bitmap.Image, left, top, bitmap.Width, bitmap.Height);
		}

		public void DrawBitmap(Bitmap bitmap, Rect src, RectF dst, Paint paint)
		{
			Prepare(paint);
			System.Drawing.Rectangle source = src != null ? src.ToDrawing() : new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height);
			graphics.DrawImage(bitmap.Image, dst.ToDrawing(), source, System.Drawing.GraphicsUnit.Pixel);
		}

		public void DrawBitmap(Bitmap bitmap, Rect src, Rect dst, Paint paint)
		{
			Prepare(paint);
			System.Drawing.Rectangle source = src != null ? src.ToDrawing() : new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height);
			graphics.DrawImage(bitmap.Image, dst.ToDrawing(), source, System.Drawing.GraphicsUnit.Pixel);
		}

		/// <summary>Draws an image of the app's resources (a drawable file) into the rectangle.</summary>
		internal void DrawImage(System.Drawing.Image image, RectF dst)
		{
			Prepare(null);
			graphics.DrawImage(image, dst.ToDrawing());
		}

		void Prepare(Paint paint)
		{
			bool antiAlias = paint == null || paint.AntiAlias;
			graphics.SmoothingMode = antiAlias ? SmoothingMode.AntiAlias : SmoothingMode.None;
			graphics.InterpolationMode = paint != null && paint.FilterBitmap ? InterpolationMode.HighQualityBilinear : InterpolationMode.NearestNeighbor;
		}

		void DrawGraphicsPath(GraphicsPath path, Paint paint)
		{
			Prepare(paint);
			Paint.Style style = paint.GetStyle();
			// As with text, the shadow is offset but never blurred, where Android blurs it by the
			// radius. A stroke-only shape gets no shadow here.
			if (paint.ShadowRadius > 0 && style != Paint.Style.Stroke)
			{
				using (var shadow = new System.Drawing.SolidBrush(paint.ShadowColor.ToDrawing()))
				{
					GraphicsState state = graphics.Save();
					graphics.TranslateTransform(paint.ShadowDx, paint.ShadowDy);
					graphics.FillPath(shadow, path);
					graphics.Restore(state);
				}
			}
			if (style != Paint.Style.Stroke)
			{
				using (System.Drawing.Brush brush = paint.CreateBrush())
					graphics.FillPath(brush, path);
			}
			if (style != Paint.Style.Fill)
			{
				using (System.Drawing.Pen pen = paint.CreatePen())
					graphics.DrawPath(pen, path);
			}
		}

		static readonly System.Drawing.Bitmap measureImage = new System.Drawing.Bitmap(1, 1);

		internal static float MeasureString(string text, System.Drawing.Font font)
		{
			lock (measureImage)
			{
				using (var g = System.Drawing.Graphics.FromImage(measureImage))
				{
					g.TextRenderingHint = TextRenderingHint.AntiAlias;
					return g.MeasureString(text, font, int.MaxValue, System.Drawing.StringFormat.GenericTypographic).Width;
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && ownsGraphics)
				graphics.Dispose();
			base.Dispose(disposing);
		}
	}
}
