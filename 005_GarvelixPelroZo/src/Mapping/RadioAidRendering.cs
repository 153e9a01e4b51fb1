/*
 * Draws radio navigation aids on a chart: a symbol shape chosen by aid type, a VOR compass rose at
 * mid scales, and approach fans drawn as a wedge of chevrons. RenderRadioAid projects the aid and
 * may draw the rose. It then asks FindValidRadialPosition to move the symbol off any aerodrome
 * already recorded in e.Results, drawing an arrow back to the true spot when it moves. Next it
 * draws the symbol through RenderRadioAidSymbol, records a hit-test rectangle for later entities
 * and requests a label. The per-thread polygon buffers are shared across calls, so each Draw
 * method refills every point before drawing.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Mapping
{
	internal static class RadioAidRendering
	{
		/// <summary>
		/// Reusable 12-point buffer for DrawTacan. ThreadStatic gives each thread its own array,
		/// and since such fields start null on every thread, users create the array lazily.
		/// </summary>
		[ThreadStatic]
		private static PointF[] tacanPolygon;

		/// <summary>
		/// Reusable 6-point buffer for DrawVor, one per thread and created lazily like the TACAN
		/// buffer.
		/// </summary>
		[ThreadStatic]
		private static PointF[] vorPolygon;

		/// <summary>
		/// Reusable 3-point buffer for the fan chevrons, refilled for each chevron before it is
		/// copied into the shared path.
		/// </summary>
		[ThreadStatic]
		private static PointF[] threePolygon;

		/// <summary>
		/// Relocation only sees entities already in e.Results, so aerodromes must be rendered
		/// before radio aids for the symbol to dodge them.
		/// </summary>
		public static void RenderRadioAid(RenderEntityEventArgs e, RadioAid radioAid, EarthPosition position, float scale, ChartRenderer chartRenderer)
		{
			Point point = e.Projection.WorldToLocalPlatform(position).Round();
			// GetRadioAidSize is in millimetre-based units; multiplying by scale and truncating
			// gives a whole-pixel square side.
			int symbolSize = (int)(GetRadioAidSize(radioAid) * scale);
			Rectangle rectangle = new Rectangle(point.X - symbolSize / 2, point.Y - symbolSize / 2, symbolSize, symbolSize);
			// The rose is drawn only between scales 250,000 and 750,000 inclusive. Subtracting the
			// map rotation from the declination keeps the rose aligned with magnetic north on a
			// rotated map.
			if (radioAid.IsVor && e.Projection.Scale >= 250000.0 && e.Projection.Scale <= 750000.0)
			{
				int roseSize = CalculateVorCompassRoseSize(e.Projection);
				DrawVorCompassRose(e.Context, new RectangleF(point.X - roseSize / 2, point.Y - roseSize / 2, roseSize, roseSize), radioAid.MagneticDeclination - e.Projection.Rotation, chartRenderer);
			}
			// Rounding the result lets an unmoved position compare equal to the original integer
			// rectangle.
			Rectangle freeRectangle = FindValidRadialPosition(e.Results, radioAid, point, rectangle).Round();
			if (freeRectangle != rectangle)
			{
				Point truePoint = point;
				point = new Point(freeRectangle.X + freeRectangle.Width / 2, freeRectangle.Y + freeRectangle.Height / 2);
				float displacement = PolygonUtilities.CalculateDistance(truePoint, point);
				float angleToTruePoint = PolygonUtilities.GetAngleBetween(point, truePoint);
				// Arrowhead size is a tenth of the displacement, but at least 2. For example, a 30
				// px move spans 10 to 20 px toward the true point with a head of 3; a 10 px move
				// gives a head of 2.
				float arrowSize = Math.Max(displacement * 0.1f, 2f);
				e.Context.DrawArrow(ColorUtility.FromArgb(200, chartRenderer.TextAnnotationColor), PolygonUtilities.GetCirclePoint(point, (double)displacement * 0.33, angleToTruePoint), PolygonUtilities.GetCirclePoint(point, (double)displacement * 0.66, angleToTruePoint), arrowSize);
				rectangle = freeRectangle;
			}
			RenderRadioAidSymbol(e.Context, radioAid, rectangle, chartRenderer);
			// The hit-test rectangle is the displaced one, so later entities and relocations avoid
			// where the symbol actually sits.
			e.AddResult(EntityRenderResult.CreateHitTestRectangle(e.Entity, rectangle));
			// Beyond 1:750,000 the symbol is drawn and hit-testable but never labelled.
			if (e.Projection.Scale > 750000.0)
			{
				return;
			}
			SkyDemonLabelStyle entityLabelStyle = chartRenderer.GetEntityLabelStyle(radioAid, e.Projection.Scale, e.Printing);
			if (!entityLabelStyle.IsEmpty)
			{
				// The symbol area is registered for label avoidance even when the DME label below
				// is skipped.
				e.LabelContext.AddAvoidRectangle(rectangle);
				string identifier = radioAid.Identifier;
				// A DME whose identifier contains '/' gets no label; every other aid is labelled.
				if (radioAid.Type != RadioAidType.Dme || identifier.IndexOf('/') == -1)
				{
					e.LabelContext.AddLabel(new MapRequestedLabel(identifier, entityLabelStyle, MapLabelAlignmentStrategy.CreatePoint(rectangle)));
				}
			}
		}

		/// <summary>
		/// VorDme draws the DME box first, then an unfilled VOR hexagon over it. Types without a
		/// case, such as Ils, draw nothing.
		/// </summary>
		public static void RenderRadioAidSymbol(DrawingContext context, RadioAid radioAid, RectangleF bounds, ChartRenderer chartRenderer)
		{
			SkyDemonWaypointSymbol radioAidSymbol = chartRenderer.GetRadioAidSymbol(radioAid);
			switch (radioAid.Type)
			{
			case RadioAidType.Vor:
				DrawVor(context, bounds, radioAidSymbol.Pen, radioAidSymbol.Brush);
				break;
			case RadioAidType.VorDme:
				DrawDme(context, bounds, radioAidSymbol);
				DrawVor(context, bounds, radioAidSymbol.Pen, null);
				break;
			case RadioAidType.Ndb:
			case RadioAidType.NdbDme:
				DrawNdb(context, bounds, radioAidSymbol);
				break;
			case RadioAidType.Tacan:
			case RadioAidType.VorTac:
				DrawTacan(context, bounds, radioAidSymbol);
				break;
			case RadioAidType.Localiser:
				DrawIlsLocalizer(context, bounds, radioAidSymbol.Pen);
				break;
			case RadioAidType.Dme:
				DrawDme(context, bounds, radioAidSymbol);
				break;
			}
		}

		/// <summary>
		/// The wedge spans ±5° around the reciprocal of the fan angle, corrected for map rotation.
		/// Its length is the projected distance from Position to EndPosition.
		/// </summary>
		public static void RenderInstrumentApproachFan(RenderEntityEventArgs e, InstrumentApproachFan fan, ChartRenderer chartRenderer)
		{
			float fanLength = PolygonUtilities.CalculateDistance(e.Projection.WorldToLocalPlatform(fan.Position), e.Projection.WorldToLocalPlatform(fan.EndPosition));
			PointF origin = e.Projection.WorldToLocalPlatform(fan.Position);
			float fanAngle = fan.AngleInDegrees - 180 - e.Projection.Rotation;
			PointF edgeEnd1 = PolygonUtilities.GetCirclePoint(origin, fanLength, fanAngle - 5);
			PointF edgeEnd2 = PolygonUtilities.GetCirclePoint(origin, fanLength, fanAngle + 5);
			// Pen width is 2% of the gap between the wedge ends, clamped to at least the thin pen
			// size and at most 1 mm.
			float penWidth = Math.Min(Math.Max(PolygonUtilities.CalculateDistance(edgeEnd1, edgeEnd2) * 0.02f, (float)ScaledRendering.ThinPenSize), ScaledRendering.MM(1f));
			// The colour comes from the symbol for a sample ILS aid and is drawn at alpha 75.
			SkyDemonPen pen = chartRenderer.GetRadioAidSymbol(sampleIls).Pen;
			SkyDemonPen skyDemonPen = e.Context.ConfigureSharedPen(ColorUtility.FromArgb(75, pen.Color), penWidth);
			e.Context.DrawLine(skyDemonPen, origin, edgeEnd1);
			e.Context.DrawLine(skyDemonPen, origin, edgeEnd2);
			// Twenty equal spacings along the fan. The +1 tolerance in the loop keeps a last
			// chevron that lands near fanLength despite accumulated float error.
			float chevronSpacing = fanLength / 20f;
			float chevronDistance = chevronSpacing;
			if (threePolygon == null)
			{
				threePolygon = new PointF[3];
			}
			GraphicsPath sharedPath = e.Context.GetSharedPath();
			while (chevronDistance <= fanLength + 1f)
			{
				// Each chevron joins the two edges at chevronDistance. Its apex is pulled toward
				// the origin by half the chord: at distance 50 the chord is about 8.7, so the apex
				// sits near 45.6 on the centre line.
				threePolygon[0] = PolygonUtilities.GetCirclePoint(origin, chevronDistance, fanAngle - 5);
				threePolygon[2] = PolygonUtilities.GetCirclePoint(origin, chevronDistance, fanAngle + 5);
				float distance = PolygonUtilities.CalculateDistance(threePolygon[0], threePolygon[2]) / 2f;
				threePolygon[1] = PolygonUtilities.GetCirclePoint(origin, (double)(chevronDistance - distance), (double)fanAngle);
				sharedPath.AddPolyline(threePolygon);
				chevronDistance += chevronSpacing;
			}
			// All chevrons go into one shared path and are stroked once without fill.
			e.Context.DrawPath(sharedPath, null, skyDemonPen);
			// The hit area is the wedge triangle, not including the chevrons.
			e.AddResult(EntityRenderResult.CreateHitTestPolygon(e.Entity, new PointF[3]
			{
				origin,
				edgeEnd1,
				edgeEnd2
			}));
		}

		/// <summary>
		/// Draws an eight-armed star whose arms run half the width from the centre, plus a centre
		/// dot whose radius is 10% of the smaller side.
		/// </summary>
		private static void DrawIlsLocalizer(DrawingContext context, RectangleF bounds, SkyDemonPen pen)
		{
			int armLength = (int)(bounds.Width * 0.5f);
			PointF point = new PointF(bounds.X + bounds.Width / 2f, bounds.Y + bounds.Height / 2f);
			context.DrawLine(pen, new PointF(point.X, point.Y - armLength), new PointF(point.X, point.Y + armLength));
			context.DrawLine(pen, new PointF(point.X - armLength, point.Y), new PointF(point.X + armLength, point.Y));
			context.DrawLine(pen, PolygonUtilities.GetCirclePoint(point, armLength, 315.0), PolygonUtilities.GetCirclePoint(point, armLength, 135.0));
			context.DrawLine(pen, PolygonUtilities.GetCirclePoint(point, armLength, 45.0), PolygonUtilities.GetCirclePoint(point, armLength, 225.0));
			float dotRadius = Math.Min(bounds.Width, bounds.Height) * 0.1f;
			context.DrawEllipse(new RectangleF(bounds.X + bounds.Width / 2f - dotRadius, bounds.Y + bounds.Height / 2f - dotRadius, dotRadius * 2f, dotRadius * 2f), context.ConfigureSharedBrush(pen.Color), null);
		}

		/// <summary>
		/// Outline points are fractions of the bounds, so the 12-sided shape scales with the
		/// rectangle. The centre dot is filled in the pen colour.
		/// </summary>
		public static void DrawTacan(DrawingContext context, RectangleF bounds, SkyDemonWaypointSymbol symbol)
		{
			if (tacanPolygon == null)
			{
				tacanPolygon = new PointF[12];
			}
			tacanPolygon[0] = new PointF(bounds.X + bounds.Width * 0.155f, bounds.Y + bounds.Height * 0.022f);
			tacanPolygon[1] = new PointF(bounds.X + bounds.Width * 0.349f, bounds.Y + bounds.Height * 0.146f);
			tacanPolygon[2] = new PointF(bounds.X + bounds.Width * 0.64f, bounds.Y + bounds.Height * 0.146f);
			tacanPolygon[3] = new PointF(bounds.X + bounds.Width * 0.825f, bounds.Y + bounds.Height * 0.022f);
			tacanPolygon[4] = new PointF(bounds.X + bounds.Width * 0.97f, bounds.Y + bounds.Height * 0.314f);
			tacanPolygon[5] = new PointF(bounds.X + bounds.Width * 0.786f, bounds.Y + bounds.Height * 0.426f);
			tacanPolygon[6] = new PointF(bounds.X + bounds.Width * 0.64f, bounds.Y + bounds.Height * 0.73f);
			tacanPolygon[7] = new PointF(bounds.X + bounds.Width * 0.64f, bounds.Y + bounds.Height * 0.977f);
			tacanPolygon[8] = new PointF(bounds.X + bounds.Width * 0.349f, bounds.Y + bounds.Height * 0.977f);
			tacanPolygon[9] = new PointF(bounds.X + bounds.Width * 0.349f, bounds.Y + bounds.Height * 0.73f);
			tacanPolygon[10] = new PointF(bounds.X + bounds.Width * 0.203f, bounds.Y + bounds.Height * 0.438f);
			tacanPolygon[11] = new PointF(bounds.X + bounds.Width * 0.019f, bounds.Y + bounds.Height * 0.303f);
			context.DrawPolygon(tacanPolygon, symbol.Brush, symbol.Pen);
			float dotRadius = Math.Min(bounds.Width, bounds.Height) * 0.1f;
			context.DrawEllipse(new RectangleF(bounds.X + bounds.Width / 2f - dotRadius, bounds.Y + bounds.Height / 2f - dotRadius, dotRadius * 2f, dotRadius * 2f), context.ConfigureSharedBrush(symbol.Pen.Color), null);
		}

		/// <summary>
		/// Two dotted rings and a filled centre circle, each Inflate shrinking by ringSpacing on
		/// every side. Width 20 gives ring thickness 1.8, spacing 3.6 and diameters 20, 12.8 and
		/// 5.6. RectangleF is a struct, so the caller's bounds are untouched.
		/// </summary>
		public static void DrawNdb(DrawingContext context, RectangleF bounds, SkyDemonWaypointSymbol symbol)
		{
			float ringThickness = Math.Max(bounds.Width * 0.09f, 1f);
			float ringSpacing = bounds.Width * 0.18f;
			SkyDemonPen skyDemonPen = context.ConfigureSharedPen(symbol.Pen.Color, ringThickness);
			skyDemonPen.DashStyle = SkyDemonDashStyle.Dot;
			skyDemonPen.RoundEnds = true;
			context.DrawEllipse(bounds, null, skyDemonPen);
			bounds.Inflate(0f - ringSpacing, 0f - ringSpacing);
			context.DrawEllipse(bounds, null, skyDemonPen);
			bounds.Inflate(0f - ringSpacing, 0f - ringSpacing);
			context.DrawEllipse(bounds, symbol.Brush, symbol.Pen);
		}

		/// <summary>
		/// Trims 10% from the top and bottom, leaving 80% height at full width; 10×10 becomes y+1,
		/// height 8. The dot radius is 15% of the width.
		/// </summary>
		public static void DrawDme(DrawingContext context, RectangleF bounds, SkyDemonWaypointSymbol symbol)
		{
			bounds.Y += bounds.Height * 0.1f;
			bounds.Height -= bounds.Height * 0.2f;
			context.DrawRectangle(bounds, symbol.Brush, symbol.Pen);
			float dotRadius = bounds.Width * 0.15f;
			context.DrawEllipse(new RectangleF(bounds.X + bounds.Width / 2f - dotRadius, bounds.Y + bounds.Height / 2f - dotRadius, dotRadius * 2f, dotRadius * 2f), context.ConfigureSharedBrush(symbol.Pen.Color), null);
		}

		/// <summary>
		/// Hexagon Y coordinates are rounded to whole pixels; X coordinates are not. fillBrush may
		/// be null, as the VorDme case passes, giving an outline only.
		/// </summary>
		public static void DrawVor(DrawingContext context, RectangleF bounds, SkyDemonPen outlinePen, SkyDemonBrush fillBrush)
		{
			if (vorPolygon == null)
			{
				vorPolygon = new PointF[6];
			}
			vorPolygon[0] = new PointF(bounds.X + bounds.Width * 0f, (float)(int)Math.Round(bounds.Y + bounds.Height * 0.5f));
			vorPolygon[1] = new PointF(bounds.X + bounds.Width * 0.4f, (float)(int)Math.Round(bounds.Y + bounds.Height * 0.1f));
			vorPolygon[2] = new PointF(bounds.X + bounds.Width * 0.6f, (float)(int)Math.Round(bounds.Y + bounds.Height * 0.1f));
			vorPolygon[3] = new PointF(bounds.X + bounds.Width * 1f, (float)(int)Math.Round(bounds.Y + bounds.Height * 0.5f));
			vorPolygon[4] = new PointF(bounds.X + bounds.Width * 0.6f, (float)(int)Math.Round(bounds.Y + bounds.Height * 0.9f));
			vorPolygon[5] = new PointF(bounds.X + bounds.Width * 0.4f, (float)(int)Math.Round(bounds.Y + bounds.Height * 0.9f));
			context.DrawPolygon(vorPolygon, fillBrush, outlinePen);
			float dotRadius = bounds.Width * 0.15f;
			context.DrawEllipse(new RectangleF(bounds.X + bounds.Width / 2f - dotRadius, bounds.Y + bounds.Height / 2f - dotRadius, dotRadius * 2f, dotRadius * 2f), context.ConfigureSharedBrush(outlinePen.Color), null);
		}

		/// <summary>
		/// The circle is always drawn, but ticks only when declination is a number. A radius arrow
		/// marks magnetic north. Width 100 gives radius 50, long ticks up to 20 and short up to 10,
		/// each also capped in millimetres.
		/// </summary>
		public static void DrawVorCompassRose(DrawingContext context, RectangleF bounds, double declination, ChartRenderer chartRenderer)
		{
			PointF point = new PointF(bounds.X + bounds.Width / 2f, bounds.Y + bounds.Height / 2f);
			float radius = bounds.Width / 2f;
			float longTickLength = Math.Min(radius * 0.4f, ScaledRendering.MM(6f));
			float shortTickLength = Math.Min(radius * 0.2f, ScaledRendering.MM(3f));
			SkyDemonWaypointSymbol radioAidSymbol = chartRenderer.GetRadioAidSymbol(sampleVor);
			Color color = Color.FromArgb(75, radioAidSymbol.Pen.Color);
			SkyDemonPen skyDemonPen = context.ConfigureSharedPen(color, (float)ScaledRendering.ThinPenSize);
			context.DrawEllipse(bounds, null, skyDemonPen);
			if (!double.IsNaN(declination))
			{
				GraphicsPath sharedPath = context.GetSharedPath();
				sharedPath.AddArrow(point, PolygonUtilities.GetCirclePoint(point, radius, declination), bounds.Width / 30f, shortTickLength);
				// From 10° to 350°: multiples of 90 get arrows, other multiples of 30 long ticks,
				// and the rest short ticks only when the rose is at least 70 wide.
				for (int i = 10; i < 360; i += 10)
				{
					if (i % 90 == 0)
					{
						sharedPath.AddArrow(PolygonUtilities.GetCirclePoint(point, radius - longTickLength, declination + (double)i), PolygonUtilities.GetCirclePoint(point, radius, declination + (double)i), bounds.Width / 30f, shortTickLength);
					}
					else if (i % 30 == 0)
					{
						sharedPath.AddLineSegment(PolygonUtilities.GetCirclePoint(point, radius - longTickLength, declination + (double)i), PolygonUtilities.GetCirclePoint(point, radius, declination + (double)i));
					}
					else if (bounds.Width >= 70f)
					{
						sharedPath.AddLineSegment(PolygonUtilities.GetCirclePoint(point, radius - shortTickLength, declination + (double)i), PolygonUtilities.GetCirclePoint(point, radius, declination + (double)i));
					}
				}
				context.DrawPath(sharedPath, context.ConfigureSharedBrush(color), skyDemonPen);
			}
		}

		/// <summary>
		/// Only the first aerodrome whose hit area overlaps triggers a search. Rings start at
		/// aerodromeWidth + step/2 and grow by step while within 3×step, trying 24 points each at
		/// 15° intervals. With step 14 and aerodrome width 20, rings 27 and 41 are tried. A wide
		/// aerodrome can leave no ring, returning proposedBounds.
		/// </summary>
		public static RectangleF FindValidRadialPosition(IEnumerable<EntityRenderResult> entityRenderResults, Entity entity, PointF point, RectangleF proposedBounds)
		{
			Aerodrome aerodrome = null;
			int aerodromeWidth = 0;
			foreach (EntityRenderResult entityRenderResult in entityRenderResults)
			{
				if (entityRenderResult.Entity is Aerodrome)
				{
					if (entityRenderResult.HitTestBounds.IntersectsWith(proposedBounds))
					{
						aerodrome = (Aerodrome)entityRenderResult.Entity;
						aerodromeWidth = (int)entityRenderResult.HitTestBounds.Width;
						break;
					}
				}
			}
			if (aerodrome == null)
			{
				return proposedBounds;
			}
			float step = Math.Max(proposedBounds.Width, proposedBounds.Height) + ScaledRendering.MM(1f);
			for (double ringRadius = (float)aerodromeWidth + step / 2f; ringRadius <= step * 3f; ringRadius += step)
			{
				for (int i = 0; i < 360; i += 15)
				{
					PointF circlePoint = PolygonUtilities.GetCirclePoint(point, ringRadius, i);
					RectangleF result = new RectangleF(circlePoint.X - proposedBounds.Width / 2f, circlePoint.Y - proposedBounds.Height / 2f, proposedBounds.Width, proposedBounds.Height);
					// Candidates are checked against every recorded result, not just aerodromes,
					// and the first free one wins.
					if (TryOccupySpace(entityRenderResults, result))
					{
						return result;
					}
				}
			}
			return proposedBounds;
		}

		private static bool TryOccupySpace(IEnumerable<EntityRenderResult> entityRenderResults, RectangleF bounds)
		{
			foreach (EntityRenderResult entityRenderResult in entityRenderResults)
			{
				// Results with empty hit-test bounds never block a position.
				if (!entityRenderResult.HitTestBounds.IsEmpty && entityRenderResult.HitTestBounds.IntersectsWith(bounds))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// VOR-family and TACAN aids are 3.5 mm, NDB types 4.5 mm, and everything else 2.5 mm.
		/// </summary>
		public static float GetRadioAidSize(RadioAid radioAid)
		{
			if (radioAid.IsVor || radioAid.Type == RadioAidType.Tacan)
			{
				return ScaledRendering.MM(3.5f);
			}
			if (radioAid.Type == RadioAidType.Ndb || radioAid.Type == RadioAidType.NdbDme)
			{
				return ScaledRendering.MM(4.5f);
			}
			return ScaledRendering.MM(2.5f);
		}

		public static int CalculateVorCompassRoseSize(PortableProjection projection)
		{
			// The rose covers six nautical miles at the current scale, capped at 60 mm.
			return (int)Math.Min(projection.RoughPixelsPerNauticalMile * 6.0, ScaledRendering.MM(60f));
		}

		/// <summary>
		/// Sample aids used only to look up symbol colours for the compass rose and the approach
		/// fan.
		/// </summary>
		private static RadioAid sampleVor = new RadioAid(string.Empty, string.Empty, EarthPosition.SkyDemon, RadioAidType.Vor, 0, 0.0, 0m, double.NaN);

		private static RadioAid sampleIls = new RadioAid(string.Empty, string.Empty, EarthPosition.SkyDemon, RadioAidType.Ils, 0, 0.0, 0m, 0.0);
	}
}
