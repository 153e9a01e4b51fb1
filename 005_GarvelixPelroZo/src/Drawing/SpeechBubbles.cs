/*
 * Draws speech bubbles: a rounded rectangle with a triangular tail ending at a hot point, filled
 * with a vertical two-colour gradient and outlined. CreateSpeechBubblePath builds the outline, the
 * geometric DrawSpeechBubble fills and strokes it, and the text overload sizes a bubble around
 * measured text so its tail tip lands on a given origin. GetOrCreateCachedLayer renders a bubble
 * into a bitmap the caller keeps between calls; because the constructor is private, other code
 * reaches it through Instance.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using Brush = System.Drawing.Brush;
using Pen = System.Drawing.Pen;

namespace Garvelix.PelroZo.Drawing
{
	internal class SpeechBubbles
	{
		private SpeechBubbles() { }

		public static readonly SpeechBubbles Instance = new SpeechBubbles();

		public static void DrawSpeechBubble(DrawingContext context, RectangleF bounds, PointF hotPoint, float cornerRadius, Color color1, Color color2, Color borderColor, float borderThickness)
		{
			using (GraphicsPath path = CreateSpeechBubblePath(bounds, hotPoint, UIElementSize.StandardPadding))
			{
				// The gradient runs vertically from the top of the bubble down to the hot point,
				// so the tail shares the gradient. The context draws it, so the bubble can go on a
				// canvas as well as on a Graphics.
				path.Flatten();
				// Flattening above turns the arcs into line segments, so PathPoints gives a
				// polygon the gradient fill can use.
				context.DrawGradient(path.PathPoints, new PointF(bounds.X, bounds.Y), new PointF(bounds.X, hotPoint.Y), new Color[] { color1, color2 }, new float[] { 0, 1 });

				// Strokes the outline only, over the gradient already drawn.
				context.DrawPath(path, null, new PelroZoPen(borderColor, borderThickness));
			}
		}

		/// <summary>
		/// A bubble image of the given size, its spike of spikeSize pixels at the bottom centre.
		/// The image is kept in the caller's cached and cachedSize and only drawn again when the
		/// size changes, so each colour scheme is drawn once.
		/// </summary>
		public Bitmap GetOrCreateCachedLayer(DrawingContext context, ref Bitmap cached, ref Size cachedSize, Size bubbleSize, int spikeSize, Color color1, Color color2, Color borderColor)
		{
			// Redraws when there is no bitmap yet or the requested size differs; the old bitmap is
			// disposed first.
			if (cached == null || cachedSize != bubbleSize)
			{
				if (cached != null)
					cached.Dispose();

				// At least 1x1, since a Bitmap cannot have a zero dimension.
				cached = new Bitmap(Math.Max(bubbleSize.Width, 1), Math.Max(bubbleSize.Height, 1));
				cachedSize = bubbleSize;

				// The border is at least one pixel thick.
				float borderThickness = Math.Max(ScaledRendering.MM(0.25f), 1);
				// The body is inset by the border on the top and sides, and its bottom leaves
				// spikeSize for the tail: 100x60 with spike 10 and border 1 gives a body of
				// (1,1,98,49) and a hot point at (50,59).
				RectangleF body = new RectangleF(borderThickness, borderThickness, bubbleSize.Width - borderThickness * 2, bubbleSize.Height - spikeSize - borderThickness);
				PointF hotPoint = new PointF(bubbleSize.Width / 2f, bubbleSize.Height - borderThickness);

				using (Graphics graphics = Graphics.FromImage(cached))
				using (DrawingContext layerContext = new DrawingContext(graphics))
				{
					DrawSpeechBubble(layerContext, body, hotPoint, UIElementSize.StandardPadding, color1, color2, borderColor, borderThickness);
				}
			}

			return cached;
		}

		private static GraphicsPath CreateSpeechBubblePath(RectangleF b, PointF hotPoint, float cornerRadius)
		{
			GraphicsPath path = new GraphicsPath();

			// The tail base is as wide as the tail is tall, split evenly about hotPoint.X; with
			// the example above deltaHeight is 9.
			float deltaHeight = hotPoint.Y - b.Bottom;

			path.StartFigure();

			path.AddLine(new PointF(b.X + cornerRadius, b.Y), new PointF(b.Right - cornerRadius, b.Y));
			path.AddArc(b.Right - cornerRadius, b.Y, cornerRadius, cornerRadius, 270, 90);

			path.AddLine(new PointF(b.Right, b.Y + cornerRadius), new PointF(b.Right, b.Bottom - cornerRadius));
			path.AddArc(b.Right - cornerRadius, b.Bottom - cornerRadius, cornerRadius, cornerRadius, 0, 90);

			// The bottom edge runs right to left and breaks around the tail, so the figure stays
			// one continuous outline.
			path.AddLine(new PointF(b.Right - cornerRadius, b.Bottom), new PointF(hotPoint.X + deltaHeight / 2f, b.Bottom));

			path.AddLine(new PointF(hotPoint.X + deltaHeight / 2f, b.Bottom), hotPoint);
			path.AddLine(hotPoint, new PointF(hotPoint.X - deltaHeight / 2f, b.Bottom));

			path.AddLine(new PointF(hotPoint.X - deltaHeight / 2f, b.Bottom), new PointF(b.X + cornerRadius, b.Bottom));

			path.AddArc(b.X, b.Bottom - cornerRadius, cornerRadius, cornerRadius, 90, 90);

			path.AddLine(new PointF(b.X, b.Bottom - cornerRadius), new PointF(b.X, b.Y + cornerRadius));
			path.AddArc(b.X, b.Y, cornerRadius, cornerRadius, 180, 90);

			path.CloseFigure();

			return path;
		}

		public static RectangleF DrawSpeechBubble(DrawingContext context, string text, Font font, PointF origin, int maximumWidth)
		{
			using (TextFormattingInformation formattingInformation = TextFormattingInformation.CreateFormattingInformation(false, true, StringAlignment.Center, StringAlignment.Center, false))
			{
				// Measure ourselves.
				float innerMarginWidth = ScaledRendering.MM(1);
				float innerMarginHeight = ScaledRendering.MM(1);

				// Text is measured within maximumWidth, then 1 mm of margin is added on every
				// side.
				SizeF measured = (SizeF)context.MeasureText(text, font, maximumWidth);
				measured.Width += innerMarginWidth * 2;
				measured.Height += innerMarginHeight * 2;

				// The tail is 4 mm tall.
				float deltaHeight = ScaledRendering.MM(4);

				// Draw speech bubble.
				RectangleF balloonBounds = new RectangleF((float)Math.Round(origin.X - measured.Width / 2), (float)Math.Round(origin.Y - measured.Height - deltaHeight), measured.Width, measured.Height);
				DrawSpeechBubble(context, balloonBounds, origin, UIElementSize.StandardPadding, SkyDemonColorTable.NotamItemEBackgroundColor1, SkyDemonColorTable.NotamItemEBackgroundColor2, Color.FromArgb(75, 75, 75), Math.Max(ScaledRendering.MM(0.25f), 1));

				// Draw text.
				RectangleF textBounds = balloonBounds;
				textBounds.Inflate(-innerMarginWidth, -innerMarginHeight);
				context.DrawText(text, font, Rectangle.Round(textBounds), TextHAlign.Center, TextVAlign.Middle, true, Color.FromArgb(0, 0, 0));

				// The returned bounds cover the body only, not the tail.
				return balloonBounds;
			}
		}
	}
}
