// Part of the stand-in for the Android platform (Mono.Android): Android.Graphics.Path, held as a
// System.Drawing GraphicsPath.
using System.Drawing.Drawing2D;

namespace Android.Graphics
{
	public class Path : Java.Lang.Object
	{
		readonly GraphicsPath path = new GraphicsPath(FillMode.Winding);
		System.Drawing.PointF current;
		System.Drawing.PointF figureStart;

		public Path()
		{
		}

		internal GraphicsPath GraphicsPath { get { return path; } }

		/// <summary>
		/// Not in Android: the bridge of this stand-in, as Bitmap has one, for the app's drawing layer,
		/// which draws a path built through Android calls on a System.Drawing Graphics too (map
		/// images, printing). It is a copy.
		/// </summary>
		public static explicit operator GraphicsPath(Path path)
		{
			return path == null ? null : (GraphicsPath)path.path.Clone();
		}

		public void MoveTo(float x, float y)
		{
			path.StartFigure();
			current = figureStart = new System.Drawing.PointF(x, y);
		}

		public void LineTo(float x, float y)
		{
			var point = new System.Drawing.PointF(x, y);
			path.AddLine(current, point);
			current = point;
		}

		/// <summary>Adds an arc of the oval, joined to the current point by a line, as Android does.</summary>
		public void ArcTo(RectF oval, float startAngle, float sweepAngle)
		{
			System.Drawing.RectangleF bounds = oval.ToDrawing();
			if (bounds.Width <= 0 || bounds.Height <= 0)
				return;
			path.AddArc(bounds, startAngle, sweepAngle);
			current = path.GetLastPoint();
		}

		/// <summary>As ArcTo(oval, startAngle, sweepAngle), starting a new figure at the arc when forceMoveTo is set.</summary>
		public void ArcTo(RectF oval, float startAngle, float sweepAngle, bool forceMoveTo)
		{
			if (forceMoveTo)
				path.StartFigure();
			ArcTo(oval, startAngle, sweepAngle);
		}

		public void Close()
		{
			path.CloseFigure();
			current = figureStart;
		}

		public void Reset()
		{
			path.Reset();
			current = figureStart = System.Drawing.PointF.Empty;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				path.Dispose();
			base.Dispose(disposing);
		}
	}
}
