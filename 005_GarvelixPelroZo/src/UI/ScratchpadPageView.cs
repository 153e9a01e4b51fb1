/*
 * Lets the user draw freehand on a scratchpad page. A touch down starts a stroke in drawingPoints,
 * each move appends to it, and lifting the finger copies the points into page.Data as a new
 * stroke, saves the page and clears the buffer. A cancelled gesture simply discards the buffer.
 * Draw paints every stored stroke and then the stroke in progress, using a polyline for two or
 * more points and a dot for one point; an empty stroke draws nothing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Garvelix.PelroZo.Drawing;
using PointF = System.Drawing.PointF;
using Color = System.Drawing.Color;
using Garvelix.PelroZo.Navigation.Instruments;

namespace Garvelix.PelroZo.UI
{
	internal class ScratchpadPageView : View
	{
		private ScratchpadPage page;
		private List<PointF> drawingPoints;
		/// <summary>
		/// This tracks the area around the latest points; it grows on each move and is reset to
		/// empty after every draw.
		/// </summary>
		private Rectangle invalidRectangle;

		public ScratchpadPageView(Context context, ScratchpadPage page) : base(context)
		{
			this.page = page;
			try {
				SetBackgroundResource(Resource.Drawable.ListCell);
			}
			catch {}
			drawingPoints = new();
		}

		static void DrawPage(DrawingContext context, List<List<PointF>> drawingOperations)
		{
			foreach (List<PointF> s in drawingOperations)
				DrawPoints(context, s, 0.5F);
		}

		static void DrawPoints(DrawingContext context, List<PointF> drawingPoints, float markerSize)
		{
			if (drawingPoints.Count > 1) {
				// Two or more points form a polyline 1 mm wide.
				PelroZoPen drawPen = new(drawColor, ScaledRendering.MM(1));
				context.DrawLines(drawPen, drawingPoints.ToArray());
			}
			else if (drawingPoints.Count == 1) {
				PelroZoBrush fillBrush = new PelroZoSolidBrush(drawColor);
				RectangleF drawingRectangle = new RectangleF(drawingPoints[drawingPoints.Count - 1], SizeF.Empty);
				// A single point is drawn as a dot. Inflating by markerSize on each side gives a
				// diameter of twice markerSize, which is 1 mm for saved strokes and 2 mm for the
				// stroke in progress.
				drawingRectangle.Inflate(ScaledRendering.MM(markerSize), ScaledRendering.MM(markerSize));
				context.DrawEllipse(drawingRectangle, fillBrush, null);
			}
		}

		private Rectangle CreateInvalidRectangle(PointF point)
		{
			// Returns a 4 mm square centred on the point, rounded outward to whole pixels.
			return Rectangle.Ceiling(new(point.X - ScaledRendering.MM(2), point.Y - ScaledRendering.MM(2), ScaledRendering.MM(4), ScaledRendering.MM(4)));
		}

		public override bool OnTouchEvent(MotionEvent e)
		{
			PointF newPoint = new(e.GetX(), e.GetY());
			if (e.Action == MotionEventActions.Down) {
				drawingPoints.Add(newPoint);
				invalidRectangle = CreateInvalidRectangle(newPoint);
				Invalidate(invalidRectangle);
				return true;
			}
			else if (e.Action == MotionEventActions.Move) {
				drawingPoints.Add(newPoint);
				// On the first move after a draw, the area covers both the new point and the
				// previous one, so the segment joining them is included.
				if (invalidRectangle.IsEmpty)
					invalidRectangle = Rectangle.Union(CreateInvalidRectangle(newPoint), CreateInvalidRectangle(drawingPoints[drawingPoints.Count - 2]));
				else
					invalidRectangle = Rectangle.Union(invalidRectangle, CreateInvalidRectangle(newPoint));
				Invalidate(invalidRectangle);
				return true;
			}
			else if (e.Action == MotionEventActions.Up) {
				// ToArray copies the points, so clearing drawingPoints below leaves the saved
				// stroke intact.
				page.Data.Add(new(drawingPoints.ToArray()));
				page.Serialize();
				drawingPoints.Clear();
				Invalidate();
				return true;
			}

			if (e.Action == MotionEventActions.Cancel) {
				// A cancelled gesture discards its partial points so they do not join the next stroke.
				drawingPoints.Clear();
				Invalidate();
				return true;
			}

			// Other actions fall through unhandled.
			return base.OnTouchEvent(e);
        }

        public override void Draw (Canvas canvas)
		{
			base.Draw(canvas);
			using (var drawingContext = new DrawingContext(canvas)) {
				DrawPage(drawingContext, page.Data);
				DrawPoints(drawingContext, drawingPoints, 1);
				invalidRectangle = Rectangle.Empty;
			}
		}

		private void Invalidate(Rectangle rect)
		{
			Invalidate();
		}

		public ScratchpadPage Page
		{
			get {
				return page;
			}
			set {
				// The old page's data is unloaded before switching, and assigning the same page
				// does nothing.
				if (value != page) {
					if (page != null)
						page.UnloadData();
					page = value;
					Invalidate();
				}
			}
		}

		public void ClearData()
		{
			page.Data.Clear();
			page.Serialize();
			Invalidate();
		}

		/// <summary>
		/// This is black at alpha 200 of 255, slightly see-through, and is shared by lines and
		/// dots.
		/// </summary>
		private static Color drawColor = ColorUtility.FromArgb(200, 0, 0, 0);
	}
}
