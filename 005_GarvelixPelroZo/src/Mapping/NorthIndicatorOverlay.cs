/*
 * Draws a north arrow in the top-right corner of the map. Draw passes straight to
 * DrawNorthIndicator, which takes points on a 6 mm circle, with every angle offset by the negated
 * map rotation. From them it fills a dark left half and a light right half, outlines the whole
 * arrow, and then centres an "N" inside it.
 */
using System.Drawing;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Mapping
{
	class NorthIndicatorOverlay : MapOverlay
	{
		public NorthIndicatorOverlay()
		{
			Layer = 21;
		}

		protected internal override void Draw(OverlayRenderEventArgs e, DrawingContext context, FontCache mapFonts, bool printing)
		{
			DrawNorthIndicator(context, e.Projection, mapFonts);
		}

		void DrawNorthIndicator(DrawingContext context, PortableProjection projection, FontCache fonts)
		{
			float r = ScaledRendering.MM(6);
			// Every angle below is offset by this negated rotation, so the arrow turns opposite to
			// the map.
			float rotation = -projection.Rotation;

			RectangleF clientBounds = projection.GetClientBoundsInPlatformCoordinates();
			// The centre sits r + 1 mm in from the right and top edges, so the circle stays 1 mm
			// clear of the corner.
			PointF center = new PointF(clientBounds.Right - r - ScaledRendering.MM(1), clientBounds.Y + r + ScaledRendering.MM(1));

			#region Left

			// Left half: the tip, a rim point 150 degrees round, and a notch at 70% radius
			// opposite the tip; the right half mirrors it with 210 degrees.
			PointF[] points = new PointF[]
			{
				PolygonUtilities.GetCirclePoint(center, r, rotation),
				PolygonUtilities.GetCirclePoint(center, r, rotation + 150),
				PolygonUtilities.GetCirclePoint(center, r * 0.7F, rotation + 180),
			};

			SkyDemonBrush fillBrush = new SkyDemonSolidBrush(SkyDemonColorTable.ArrowDarkColor);
			context.DrawPolygon(points, fillBrush, null);

			#endregion

			#region Right

			points = new PointF[]
			{
				PolygonUtilities.GetCirclePoint(center, r, rotation),
				PolygonUtilities.GetCirclePoint(center, r * 0.7F, rotation + 180),
				PolygonUtilities.GetCirclePoint(center, r, rotation + 210),
			};

			fillBrush = new SkyDemonSolidBrush(SkyDemonColorTable.ArrowLightColor);
			context.DrawPolygon(points, fillBrush, null);

			#endregion

			#region Border

			// The outline runs through all four points, so it surrounds both halves without
			// drawing the edge they share.
			points = new PointF[]
			{
				PolygonUtilities.GetCirclePoint(center, r, rotation),
				PolygonUtilities.GetCirclePoint(center, r, rotation + 150),
				PolygonUtilities.GetCirclePoint(center, r * 0.7F, rotation + 180),
				PolygonUtilities.GetCirclePoint(center, r, rotation + 210),
			};

			SkyDemonPen borderPen = new SkyDemonPen(SkyDemonColorTable.ArrowBorderColor, 1);
			context.DrawPolygon(points, null, borderPen);

			#endregion

			#region N

			// The N sits at 30% radius on the side opposite the tip and is centred by taking half
			// the measured text size off each axis.
			var textPos = PolygonUtilities.GetCirclePoint(center, r * 0.3f, rotation + 180);
			var size = context.MeasureText("N", fonts.SmallFont);
			var textRect = new Rectangle((int)textPos.X - size.Width / 2, (int)textPos.Y - size.Height / 2, size.Width, size.Height);
			context.DrawText("N", fonts.SmallFont, textRect, TextHAlign.Center, TextVAlign.Middle, false, SkyDemonColorTable.ArrowBorderColor, ColorUtility.Transparent);

			#endregion
		}
	}
}
