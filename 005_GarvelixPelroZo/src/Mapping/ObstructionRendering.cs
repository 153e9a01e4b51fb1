/*
 * Draws aviation obstruction symbols on a projected map and in a virtual-radar side view. It picks
 * a symbol shape by obstruction type and sizes it from the map scale and the height in feet. On
 * the map, connected power-line types take a linear path that draws links, pylon marks and a
 * maximum-height label; every other case takes a spot path that draws a symbol, its link and an
 * altitude label, and both paths add a hit-test rectangle. DrawObstructionSymbol sets the symbol's
 * base on a point, hands off to a drawer for the type, and then draws lighting barbs from
 * parameters that the drawer may change. Shape vertices go into reusable point arrays, one set per
 * thread, which are created on first use and overwritten by every later call.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Mapping
{
	internal static class ObstructionRendering
	{
		/// <summary>
		/// Only PowerLine, HighTensionPylon and Electric_Transmission_Pole obstructions that are
		/// also connected take the linear path. An unconnected pylon, for example, is drawn as a
		/// spot symbol.
		/// </summary>
		public static void RenderObstructionOnMap(RenderEntityEventArgs e, Obstruction obstruction, EntityLabellingOptions labellingOptions, ChartRenderer chartRenderer)
		{
			if (
				(obstruction.Type == ObstructionType.PowerLine ||
				 obstruction.Type == ObstructionType.HighTensionPylon ||
				 obstruction.Type == ObstructionType.Electric_Transmission_Pole)
				&& obstruction.IsConnected)
			{
				RenderLinearObstructionOnMap(e, obstruction, labellingOptions, chartRenderer);
			}
			else
			{
				RenderSpotObstructionOnMap(e, obstruction, labellingOptions, chartRenderer);
			}
		}

		/// <summary>
		/// The symbol is anchored by its bottom centre on the projected position. The same
		/// rectangle serves drawing, hit testing and label placement.
		/// </summary>
		private static void RenderSpotObstructionOnMap(RenderEntityEventArgs e, Obstruction obstruction, EntityLabellingOptions labellingOptions, ChartRenderer chartRenderer)
		{
			Point platformPosition = e.Projection.WorldToLocalPlatform(obstruction.Position).Round();

			int pixelHeight = GetObstructionHeight(
				obstruction.Type,
				e.Projection.Scale,
				obstruction.HeightFeet);

			// Width is derived from the already truncated pixel height and is truncated again, so
			// the rectangle below has whole-pixel edges.
			int pixelWidth = (int)GetObstructionWidth(
				obstruction.Type,
				pixelHeight);

			// The job's render-ahead flag is passed as forceDraft, so render-ahead passes get the
			// simplified shapes.
			DrawObstructionSymbol(
				e.Context,
				obstruction,
				platformPosition,
				pixelWidth,
				pixelHeight,
				(float)e.Projection.RoughPixelsPerNauticalMile,
				chartRenderer,
				e.Job.IsRenderAhead);

			// This matches the rectangle DrawObstructionSymbol builds: centred on the position
			// horizontally and extending pixelHeight above it, because Y grows downward.
			Rectangle symbolBounds = new Rectangle(
				platformPosition.X - pixelWidth / 2,
				platformPosition.Y - pixelHeight,
				pixelWidth,
				pixelHeight);

			// Add the symbol to the hit test results.
			e.AddResult(EntityRenderResult.CreateHitTestRectangle(e.Entity, symbolBounds));

			// Draw the link if one exists.
			if (obstruction.NextLink != null)
			{
				// The link leaves the symbol 30% of the way down from its top. For a 40-pixel
				// symbol that is 12 pixels below the top.
				PointF topPointOfSymbol = new PointF(platformPosition.X, symbolBounds.Y + symbolBounds.Height * 0.3f);

				// The far end is sized with the linked obstruction's own type and height. A linked
				// turbine therefore gets its fixed height.
				int linkedObstacleHeightPixels = GetObstructionHeight(
					obstruction.NextLink.Next.Type,
					e.Projection.Scale,
					obstruction.NextLink.Next.HeightFeet);

				// Lifting the point by 0.7 of the linked symbol's height puts the far end 30% down
				// from that symbol's top, so both ends attach at the same relative height.
				PointF linkedObstaclePoint = e.Projection.WorldToLocalPlatform(obstruction.NextLink.Next.Position);
				linkedObstaclePoint.Y -= linkedObstacleHeightPixels * 0.7f;

				// The curve's control points drop by half of each symbol's height. A dot thickness
				// of 0 strokes only the style's link pen.
				DrawObstructionLink(
					e.Context,
					topPointOfSymbol,
					linkedObstaclePoint,
					pixelHeight,
					linkedObstacleHeightPixels,
					0,
					chartRenderer.ObstructionRenderingStyle.LinkPen);
			}

			PelroZoLabelStyle obstructionLabelStyle = chartRenderer.GetEntityLabelStyle(
				obstruction,
				e.Projection.Scale,
				e.Printing);

			// An empty style means no label here. In that case the symbol is also not registered
			// as an area other labels avoid.
			if (!obstructionLabelStyle.IsEmpty)
			{
				e.LabelContext.AddAvoidRectangle(symbolBounds);

				// Altitude is rounded up to the next hundred feet and shown in thousands with one
				// decimal in the current culture. For 1234 ft: 12.34 rounds up to 13, 13 / 10 =
				// 1.3, and this shows as "1.3", or "1,3" where a comma is the decimal separator.
				string obstructionLabel = ((int)Math.Ceiling(obstruction.AltitudeFeet / 100d) / 10d).ToString("f1", CultureInfo.CurrentCulture);

				e.LabelContext.AddLabel(new MapRequestedLabel(
					obstructionLabel,
					obstructionLabelStyle,
					MapLabelAlignmentStrategy.CreatePoint(symbolBounds)));
			}
		}

		/// <summary>
		/// Draws one node of a connected power line. It draws the link to the next node, a pylon or
		/// dot at this node, a marker at the next node when that node will be culled, and the
		/// link's maximum-height label.
		/// </summary>
		private static void RenderLinearObstructionOnMap(RenderEntityEventArgs e, Obstruction obstruction, EntityLabellingOptions labellingOptions, ChartRenderer chartRenderer)
		{
			// The power-line types that reach this path take the power-line pen colour.
			Color color = GetConnectedObstacleColor(chartRenderer.ObstructionRenderingStyle, obstruction.Type);

			Point obstaclePoint = e.Projection.WorldToLocalPlatform(obstruction.Position).Round();
			RectangleF pylonBounds;

			if (obstruction.NextLink != null)
			{
				PointF linkedObstaclePoint = e.Projection.WorldToLocalPlatform(obstruction.NextLink.Next.Position);

				// The link pen is 0.25 mm wide but never narrower than one pixel.
				PelroZoPen linkPen = e.Context.ConfigureSharedPen(color, GetPowerlineThickness());

				// At 1:100,000 and larger scales the link is a sagging Bezier; smaller scales get
				// a straight line. The control points drop by half the radius: 1.75 mm up to
				// 1:50,000 and 1 mm beyond that.
				if (e.Projection.Scale <= 100000)
				{
					float uncurveRadii = ScaledRendering.MM(e.Projection.Scale <= 50000 ? 3.5f : 2f);
					DrawObstructionLink(e.Context, obstaclePoint, linkedObstaclePoint, uncurveRadii, uncurveRadii, 0, linkPen);
				}
				else
				{
					e.Context.DrawLine(linkPen, obstaclePoint, linkedObstaclePoint);
				}
			}

			// draw the obstruction shaft.
			if (e.Projection.Scale < 250000)
			{
				// The hit box is a square twice the pylon radius wide, centred on the node.
				float radius = DrawPowerLinePylon(e.Context, obstaclePoint, color, e.Projection.Scale);
				pylonBounds = new RectangleF(obstaclePoint.X - radius, obstaclePoint.Y - radius, radius * 2, radius * 2);
			}
			else
			{
				// At 1:250,000 and smaller scales a filled 0.3 mm dot replaces the pylon. The hit
				// box is then widened to a 1 mm radius so the tiny dot is still easy to pick.
				float dotRadius = ScaledRendering.MMPrecise(0.3f);
				pylonBounds = new RectangleF(obstaclePoint.X - dotRadius, obstaclePoint.Y - dotRadius, dotRadius * 2, dotRadius * 2);
				e.Context.DrawEllipse(pylonBounds, e.Context.ConfigureSharedBrush(color), null);

				float circleRadius = ScaledRendering.MM(1f);
				pylonBounds = new RectangleF(obstaclePoint.X - circleRadius, obstaclePoint.Y - circleRadius, circleRadius * 2, circleRadius * 2);
			}

			// In the dot branch, pylonBounds already holds the widened 1 mm square here, not the
			// dot.
			e.AddResult(EntityRenderResult.CreateHitTestRectangle(e.Entity, pylonBounds));

			// to decide whether to draw an 'endpoint' for a long power line, look at whether
			// the next node's bounds exist within the map, and if not draw an endpoint...

			if (obstruction.NextLink != null && obstruction.NextLink.Next.ShouldCull(e.Projection.ClippingRegion, e.Projection.Scale, 0f, 0f))
			{
				PointF linkedObstaclePoint = e.Projection.WorldToLocalPlatform(obstruction.NextLink.Next.Position);

				if (e.Projection.Scale < 250000)
				{
					DrawPowerLinePylon(e.Context, linkedObstaclePoint, color, e.Projection.Scale);
				}
				else
				{
					float dotRadius = ScaledRendering.MMPrecise(0.3f);
					// This reassignment only shapes the ellipse; the hit-test result was already
					// added above.
					pylonBounds = new RectangleF(linkedObstaclePoint.X - dotRadius, linkedObstaclePoint.Y - dotRadius, dotRadius * 2, dotRadius * 2);
					e.Context.DrawEllipse(pylonBounds, e.Context.ConfigureSharedBrush(color), null);
				}
			}

			// The label needs a scale of 1:100,000 or larger, an outgoing link, and a link that
			// carries a maximum height.
			if (e.Projection.Scale <= 100000 && obstruction.NextLink != null && obstruction.NextLink.HasMaximumHeight)
			{
				PelroZoLabelStyle obstructionLabelStyle = chartRenderer.GetEntityLabelStyle(
					obstruction,
					e.Projection.Scale,
					e.Printing);

				if (!obstructionLabelStyle.IsEmpty)
				{
					PointF linkedObstaclePoint = e.Projection.WorldToLocalPlatform(obstruction.NextLink.Next.Position);

					// The label is coloured like the line, overriding the style's foreground
					// colour.
					obstructionLabelStyle.ForeColor = color;

					// The link's maximum height is formatted with the default options, wrapped in
					// parentheses, and placed under the segment from this node to the next.
					string obstructionLabel = "(" + FormattingOptions.Default.FormatVerticalDistance(obstruction.NextLink.MaximumHeightFeet, false) + ")";

					e.LabelContext.AddLabel(new MapRequestedLabel(
						obstructionLabel,
						obstructionLabelStyle,
						MapLabelAlignmentStrategy.CreateUnderLineSegment(obstaclePoint, linkedObstaclePoint)));
				}
			}
		}

		/// <summary>
		/// The power-line types get the power-line pen colour; any other type falls back to the
		/// detail pen colour.
		/// </summary>
		private static Color GetConnectedObstacleColor(ObstructionRenderingStyle style, ObstructionType type)
		{
			return (type == ObstructionType.Electric_Transmission_Pole
				|| type == ObstructionType.PowerLine
				|| type == ObstructionType.HighTensionPylon)
				? style.PowerlinePen.Color
				: style.DetailPen.Color;
		}

		/// <summary>
		/// The control points sit a quarter and three quarters of the way from start toward finish,
		/// then move down by half of startHeight and finishHeight. For a horizontal 100-pixel link
		/// with both heights 20, they sit at x+25 and x+75, each 10 pixels lower, so the curve
		/// sags. A positive dotThickness strokes the same curve again with a dotted pen of that
		/// width.
		/// </summary>
		private static void DrawObstructionLink(DrawingContext context, PointF startPoint, PointF finishPoint, float startHeight, float finishHeight, float dotThickness, PelroZoPen pen)
		{
			float angle = (float)PolygonUtilities.GetAngleBetween(startPoint, finishPoint);
			float length = PolygonUtilities.CalculateDistance(startPoint, finishPoint);

			PointF controlPoint1 = PolygonUtilities.GetCirclePoint(startPoint, length * 0.25, angle);
			PointF controlPoint2 = PolygonUtilities.GetCirclePoint(startPoint, length * 0.75, angle);
			controlPoint1.Y += startHeight / 2;
			controlPoint2.Y += finishHeight / 2;

			DrawObstructionLink(context, startPoint, controlPoint1, controlPoint2, finishPoint, pen);

			if (dotThickness > 0)
			{
				PelroZoPen dotted = context.ConfigureSharedPen(pen, dotThickness);
				dotted.DashStyle = PelroZoDashStyle.DotSpace;

				DrawObstructionLink(context, startPoint, controlPoint1, controlPoint2, finishPoint, dotted);
			}
		}

		private static void DrawObstructionLink(DrawingContext context, PointF startPoint, PointF controlPoint1, PointF controlPoint2, PointF finishPoint, PelroZoPen pen)
		{
			context.DrawBezier(startPoint, controlPoint1, controlPoint2, finishPoint, pen);
		}

		/// <summary>
		/// 0.25 mm converted to pixels, with a floor of 1 pixel so the line never disappears at low
		/// resolution.
		/// </summary>
		public static float GetPowerlineThickness()
		{
			return (float)Math.Max(ScaledRendering.MMPrecise(0.25f), 1);
		}

		/// <summary>
		/// topPosition is the obstruction's top in radar coordinates. The returned rectangle covers
		/// the mark that was drawn.
		/// </summary>
		public static RectangleF RenderObstructionInVirtualRadar(VirtualRadarBase virtualRadar, PassedPositionedEntity entity, VirtualRadarRenderingContext context, PointF topPosition, Obstruction obstruction, ChartRenderer chartRenderer)
		{
			if (obstruction.Type == ObstructionType.PowerLine ||
				obstruction.Type == ObstructionType.HighTensionPylon ||
				obstruction.Type == ObstructionType.Electric_Transmission_Pole)
			{
				// 1/MilesPerPixel is pixels per mile; dividing by dots per inch gives inches per
				// mile, and multiplying by 25.4 gives screen millimetres per mile. Pylons are
				// drawn only at 3 mm per mile or more.
				float hordStep = 1f / virtualRadar.MilesPerPixel / ScaledRendering.DotsPerInch * 25.4f; // (1 / (mile/( (inch/25.4)*dpi )) * dpi / 25.4)^-1

				// NaN means there is no usable neighbour. Every comparison with NaN is false, so
				// the pylon test below fails unless both values were set.
				float angle = float.NaN, distancePixels = float.NaN;
				if (obstruction.NextLink != null)
				{
					// The next node can appear more than once in the radar results. The one
					// closest along the route to this entity is used; null means it was not found
					// at all.
					PassedPositionedEntity otherEnd = FindVirtualRadarPassingEntity(virtualRadar, obstruction.NextLink.Next, entity);
					if (otherEnd != null)
					{
						PointF otherEndPosition = virtualRadar.WorldToLocalCore(otherEnd.DistanceAlongRoute, ((Obstruction)otherEnd.Entity).AltitudeFeet);
						distancePixels = PolygonUtilities.CalculateDistance(topPosition, otherEndPosition);
						// Only neighbours closer than 15 mm on screen are joined. For farther ones
						// the distance is reset to NaN, so this node falls back to a dot.
						if (distancePixels < ScaledRendering.MM(15))
						{
							angle = PolygonUtilities.GetAngleBetween(topPosition, otherEndPosition);

							PelroZoPen powerlinePen = context.Context.ConfigureSharedPen(chartRenderer.ObstructionRenderingStyle.PowerlinePen, GetPowerlineThickness());
							context.Context.DrawLine(powerlinePen, topPosition, otherEndPosition);
						}
						else
						{
							distancePixels = float.NaN;
						}
					}
				}

				RectangleF pylonBounds;
				// Passing 350000 as the scale selects the 2 mm pylon radius whatever the radar's
				// zoom.
				if (hordStep >= 3 && !float.IsNaN(angle) && distancePixels >= ScaledRendering.MM(2) /* 2mm min if we can see it */)
				{
					// 1.3125nm per mm at 500k

					float radius = DrawPowerLinePylon(
						context.Context,
						topPosition,
						chartRenderer.ObstructionRenderingStyle.PowerlinePen.Color,
						350000);

					pylonBounds = new RectangleF(topPosition.X - radius, topPosition.Y - radius, radius * 2, radius * 2);

					// NextLink is non-null here because angle is only set inside the NextLink
					// branch. The point rebuilt from distancePixels and angle is the neighbour's
					// screen position.
					if (obstruction.NextLink.Next.NextLink == null)
					{
						// we need to draw the end of a powerline...
						DrawPowerLinePylon(
							context.Context,
							PolygonUtilities.GetCirclePoint(topPosition, distancePixels, angle),
							chartRenderer.ObstructionRenderingStyle.PowerlinePen.Color,
							350000); // force max thickness
					}
				}
				else
				{
					float dotRadius = ScaledRendering.MMPrecise(0.3f);
					pylonBounds = new RectangleF(topPosition.X - dotRadius, topPosition.Y - dotRadius, dotRadius * 2, dotRadius * 2);
					context.Context.DrawEllipse(pylonBounds, context.Context.ConfigureSharedBrush(chartRenderer.ObstructionRenderingStyle.PowerlinePen.Color), null);
				}

				return pylonBounds;
			}
			else
			{
				// Non-power obstructions are sized as on a 1:500,000 chart, whatever the radar
				// zoom.
				int pixelHeight = GetObstructionHeight(
					obstruction.Type,
					500000,
					obstruction.HeightFeet);

				float pixelWidth = GetObstructionWidth(
					obstruction.Type,
					pixelHeight);

				// The base is placed pixelHeight below topPosition so the symbol's top lands
				// exactly on topPosition. The radar's pixels per mile stand in for the map's.
				DrawObstructionSymbol(
					context.Context,
					obstruction,
					new PointF(topPosition.X, topPosition.Y + pixelHeight),
					pixelWidth,
					pixelHeight,
					(1 / virtualRadar.MilesPerPixel),
					chartRenderer,
					false);

				return new RectangleF(topPosition.X - pixelWidth / 2, topPosition.Y, pixelWidth, pixelHeight);
			}
		}

		/// <summary>
		/// Matches by reference and keeps the closest match along the route. Because the comparison
		/// is strict, a tie keeps the first match found.
		/// </summary>
		private static PassedPositionedEntity FindVirtualRadarPassingEntity(VirtualRadarBase virtualRadar, SpotEntity lookFor, PassedPositionedEntity entity)
		{
			PassedPositionedEntity foundEntity = null;
			float bestDistance = float.MaxValue;
			foreach (PassedPositionedEntity vrEntity in virtualRadar.Results.SpotEntityResults)
			{
				if (vrEntity.Entity == lookFor)
				{
					double nodeDistance = Math.Abs(vrEntity.DistanceAlongRoute - entity.DistanceAlongRoute);
					if (nodeDistance < bestDistance)
					{
						foundEntity = vrEntity;
						bestDistance = (float)nodeDistance;
					}
				}
			}
			return foundEntity;
		}

		/// <returns>The radius of the pylon.</returns>
		private static float DrawPowerLinePylon(DrawingContext context, PointF point, Color color, double mapScale)
		{
			// The radius is 2.5 mm at 1:50,000 and larger and 2 mm otherwise; the stroke is 0.33
			// mm but at least 1 pixel.
			float pylonRadius = ScaledRendering.MMPrecise(mapScale <= 50000 ? 2.5f : 2f);
			float pylonThickness = Math.Max(ScaledRendering.MMPrecise(0.33f), 1);
			PelroZoPen pylonPen = context.ConfigureSharedPen(color, pylonThickness);

			if (threePolygon == null)
			{
				threePolygon = new PointF[3];
			}
			// Two strokes of pylon radius, at angles 195 and 165, meet at the point itself and
			// form an open V with arms 30 degrees apart. The returned radius lets callers build a
			// square hit box around the point.
			threePolygon[0] = PolygonUtilities.GetCirclePoint(point, pylonRadius, 195);
			threePolygon[1] = point;
			threePolygon[2] = PolygonUtilities.GetCirclePoint(point, pylonRadius, 165);
			context.DrawLines(pylonPen, threePolygon);

			return pylonRadius;
		}

		/// <summary>
		/// When multiple is set, two generic marks are drawn, shifted left and right by 30% of the
		/// width, truncated. For a width of 10 the marks sit at X-3 and X+3. A single mark gets a
		/// filled 0.25 mm dot centred on its base.
		/// </summary>
		public static void RenderIcaoObstruction(DrawingContext context, RectangleF bounds, ObstructionRenderingStyle style, bool multiple)
		{
			if (multiple)
			{
				// Forcing a left offset to make the symbol appear kind of centered to its real location
				int leftOffset = (int)(bounds.Width * 0.3f);
				bounds.X -= leftOffset;

				DrawGenericObstruction(context, bounds, style);

				// offset bounds to the right for the second obstacle
				bounds.X += leftOffset * 2;

				DrawGenericObstruction(context, bounds, style);
			}
			else
			{
				DrawGenericObstruction(context, bounds, style);

				float dotRadius = ScaledRendering.MMPrecise(0.25f);
				context.DrawEllipse(new RectangleF(bounds.X + bounds.Width / 2 - dotRadius, bounds.Bottom - dotRadius, dotRadius * 2, dotRadius * 2), style.FillBrush, null);
			}
		}

		public static void DrawObstructionSymbol(DrawingContext context, Obstruction obstruction, PointF basePoint, float pixelWidth, float pixelHeight, float pixelsPerMile, ChartRenderer chartRenderer, bool forceDraft)
		{
			// basePoint is the bottom centre of the symbol rectangle.
			RectangleF bounds = new RectangleF(
				basePoint.X - pixelWidth / 2,
				basePoint.Y - pixelHeight,
				pixelWidth,
				pixelHeight);

			// The group ring is drawn only when the symbol is narrower than 0.6 mile. It is an
			// ellipse one mile wide and a fifth of a mile tall, centred on the base, with a pen 5%
			// of the symbol width. At 50 pixels per mile, a symbol narrower than 30 pixels gets a
			// 50×10 ellipse.
			if (obstruction.Group && pixelWidth < pixelsPerMile * 0.6)
			{
				float circleThickness = pixelWidth * 0.05f;
				PelroZoPen circlePen = context.ConfigureSharedPen(chartRenderer.ObstructionRenderingStyle.MultiplePen, circleThickness);
				context.DrawEllipse(
					new RectangleF(basePoint.X - pixelsPerMile / 2, basePoint.Y - pixelsPerMile / 10, pixelsPerMile, pixelsPerMile / 5),
					null, circlePen);
			}

			// The default lighting is four barbs spread over 72 degrees around angle 0, starting
			// at the symbol's top centre. They run from 20% to 100% of a radius that is 40% of the
			// width but at least 1.5 mm. Drawers get these parameters by ref and may move or
			// suppress them.
			float lightingRadius = Math.Max(pixelWidth * 0.4f, ScaledRendering.MM(1.5f));
			ObstructionLightingParameters lighting = new ObstructionLightingParameters
			{
				BarbCount = 4,
				Spread = 72,
				Origin = new PointF(basePoint.X, basePoint.Y - pixelHeight),
				RadiusStart = lightingRadius * 0.2f,
				RadiusFinish = lightingRadius,
			};

			float lineWidth = Math.Max(pixelWidth * 0.05f, 1);

			ObstructionRenderingStyle renderingStyle = chartRenderer.ObstructionRenderingStyle;

			switch (obstruction.Type)
			{
				case ObstructionType.Turbine:
					// The position's hash seeds the blade rotation, so the rotation depends only
					// on the position.
					DrawWindTurbine(context, bounds, renderingStyle, obstruction.Position.GetHashCode(), forceDraft, ref lighting);
					break;

				case ObstructionType.Chimney:
				case ObstructionType.Spire:
					DrawChimney(context, bounds, renderingStyle, forceDraft, ref lighting);
					break;

				case ObstructionType.Tower_Tank_Gantry:
				case ObstructionType.Pole_Mast:
				case ObstructionType.Stack_Fumerole:
					DrawChimney(context, bounds, renderingStyle, forceDraft, ref lighting);
					break;

				case ObstructionType.Late_Announced_Construction:
					DrawAntenna(context, bounds, renderingStyle, forceDraft);
					break;

				case ObstructionType.Building:
					DrawBuilding(context, bounds, renderingStyle, forceDraft);
					break;

				case ObstructionType.HighTensionPylon:
					DrawHighTensionPylon(context, bounds, renderingStyle, forceDraft);
					break;

				default:
					DrawGenericObstruction(context, bounds, renderingStyle);
					break;
			}

			// Barb angles are Angle − Spread/2 + i/(BarbCount−1)·Spread. With the defaults (4
			// barbs, 72 degrees) they are −36, −12, 12 and 36. Turbines set BarbCount to 0, so
			// they get no barbs.
			if (obstruction.Lit == ObstructionLit.Yes)
			{
				PelroZoPen lightingPen = context.ConfigureSharedPen(chartRenderer.ObstructionRenderingStyle.LightingPen, lineWidth);

				for (int i = 0; i < lighting.BarbCount; i++)
				{
					float barbAngle = lighting.Angle - lighting.Spread / 2 + ((float)i / (lighting.BarbCount - 1) * lighting.Spread);
					context.DrawLine(
						lightingPen,
						PolygonUtilities.GetCirclePoint(lighting.Origin, lighting.RadiusStart, barbAngle),
						PolygonUtilities.GetCirclePoint(lighting.Origin, lighting.RadiusFinish, barbAngle));
				}
			}
		}

		/// <summary>
		/// Below 8 pixels of width, or when forced, a generic mark half the width is drawn,
		/// centred. Otherwise a tapered shaft fills the left half, and a filled base block fills
		/// the right half, as tall as the larger of half the width and 20% of the height. For 10×40
		/// the shaft is 5 wide and the block is 5 wide and 8 tall.
		/// </summary>
		private static void DrawChimney(DrawingContext context, RectangleF bounds, ObstructionRenderingStyle style, bool forceDraft, ref ObstructionLightingParameters lighting)
		{
			if (bounds.Width < 8 || forceDraft)
			{
				float chimneyWidth = bounds.Width * 0.5f;
				DrawGenericObstruction(context, new RectangleF(bounds.X + bounds.Width / 2 - chimneyWidth / 2, bounds.Y, chimneyWidth, bounds.Height), style);
			}
			else
			{
				float chimneyWidth = bounds.Width * 0.5f;
				float baseHeight = Math.Max(chimneyWidth, bounds.Height * 0.2f);

				RectangleF chimneyBounds = new RectangleF(bounds.X, bounds.Y, chimneyWidth, bounds.Height);
				DrawDetailedSolidShaft(context, chimneyBounds, 0.25f, style);

				// The barbs start from the shaft's top centre instead of the symbol's centre.
				lighting.Origin = new PointF(bounds.X + chimneyWidth / 2, bounds.Y);

				context.DrawRectangle(new RectangleF(bounds.X + chimneyWidth, bounds.Bottom - baseHeight, bounds.Width - chimneyWidth, baseHeight), style.FillBrush, null);
			}
		}

		private static void DrawHighTensionPylon(DrawingContext context, RectangleF bounds, ObstructionRenderingStyle style, bool forceDraft)
		{
			// The detailed shape needs at least 10 pixels of width and no forced draft. The shaft
			// is 40% of the width, centred, and its top is 30% of its own width.
			bool detailed = bounds.Width >= 10 && !forceDraft;

			float chimneyWidth = bounds.Width * 0.4f;
			RectangleF chimneyBounds = new RectangleF(bounds.X + bounds.Width / 2 - chimneyWidth / 2, bounds.Y, chimneyWidth, bounds.Height);
			if (detailed)
			{
				DrawDetailedLatticedSlopingShaft(context, chimneyBounds, 0.3f, style);
			}
			else
			{
				DrawSimpleSolidShaft(context, chimneyBounds, 0.3f, style);
			}

			float lineWidth = Math.Max(bounds.Width * 0.05f, 1);
			PelroZoPen linking = context.ConfigureSharedPen(style.DetailPen, lineWidth);
			linking.RoundJoins = false;

			// Each side gets a cross-arm triangle. It runs from the shaft edge 15% down, out to
			// the outer bound 30% down, and back to the shaft edge at 30%. GetSlopingXWidth gives
			// the tapered shaft's width at each height, so the arms meet its sides.
			float linkTop = bounds.Y + bounds.Height * 0.15f;
			float linkBottom = bounds.Y + bounds.Height * 0.30f;
			float linkTopWidth = GetSlopingXWidth(chimneyBounds, 0.3f, linkTop);
			float linkBottomWidth = GetSlopingXWidth(chimneyBounds, 0.3f, linkBottom);

			if (threePolygon == null)
			{
				threePolygon = new PointF[3];
			}
			threePolygon[0] = new PointF(bounds.X + bounds.Width / 2 - linkTopWidth / 2, linkTop);
			threePolygon[1] = new PointF(bounds.X, linkBottom);
			threePolygon[2] = new PointF(bounds.X + bounds.Width / 2 - linkBottomWidth / 2, linkBottom);
			context.DrawLines(linking, threePolygon);

			threePolygon[0] = new PointF(bounds.X + bounds.Width / 2 + linkTopWidth / 2, linkTop);
			threePolygon[1] = new PointF(bounds.Right, linkBottom);
			threePolygon[2] = new PointF(bounds.X + bounds.Width / 2 + linkBottomWidth / 2, linkBottom);
			context.DrawLines(linking, threePolygon);
		}

		private static void DrawBuilding(DrawingContext context, RectangleF bounds, ObstructionRenderingStyle style, bool forceDraft)
		{
			if (bounds.Width < 8 || forceDraft)
			{
				DrawGenericObstruction(context, bounds, style);
			}
			else
			{
				// The crenel height is 25% of the width, truncated. The outlined main body starts
				// below it.
				int crenelsHeight = (int)(bounds.Width * 0.25f);

				// build the main square.
				RectangleF mainBounds = new RectangleF(bounds.X, bounds.Y + crenelsHeight, bounds.Width, bounds.Height - crenelsHeight);
				float lineWidth = Math.Max(bounds.Width * 0.05f, 1);

				PelroZoPen detailPen = context.ConfigureSharedPen(style.DetailPen, lineWidth);
				detailPen.RoundJoins = false;

				context.DrawRectangle(mainBounds, null, detailPen);

				// draw detail lines
				int lineHeight = (int)(bounds.Width * 0.5f);

				// Horizontal lines are drawn every half width from the bottom upward while they
				// stay below the main body's top. The draft branch guarantees a width of at least
				// 8, so the step is at least 4 and the loop ends. For width 12, height 40 and Y=0:
				// lines at 34, 28, 22, 16, 10 and 4, then it stops at −2.
				int detailY = (int)mainBounds.Bottom - lineHeight;
				while (detailY > mainBounds.Y)
				{
					context.DrawLine(detailPen, new PointF(mainBounds.X, detailY), new PointF(mainBounds.Right, detailY));
					detailY -= lineHeight;
				}

				// draw corners
				context.DrawRectangle(new RectangleF(bounds.X + crenelsHeight, bounds.Y, bounds.Width - crenelsHeight * 2, crenelsHeight), style.FillBrush, null);
				context.DrawRectangle(new RectangleF(mainBounds.Right - crenelsHeight, mainBounds.Y, crenelsHeight, mainBounds.Height), style.FillBrush, null);
			}
		}

		private static void DrawAntenna(DrawingContext context, RectangleF bounds, ObstructionRenderingStyle style, bool forceDraft)
		{
			// Below 12 pixels of width, or when forced, the draft mark's width is a third of the
			// bounds' height, not of its width.
			if (bounds.Width < 12 || forceDraft)
			{
				float chimneyWidth = bounds.Height * 0.33f;
				DrawGenericObstruction(context, new RectangleF(bounds.X + bounds.Width / 2 - chimneyWidth / 2, bounds.Y, chimneyWidth, bounds.Height), style);
			}
			else
			{
				// The detailed shaft is 33% of the width, capped at 1.4 mm. Struts run from the
				// bounds' bottom corners to the shaft sides 10% below the top.
				float chimneyWidth = Math.Min(bounds.Width * 0.33f, ScaledRendering.MM(1.4f));

				// draw the shaft of the chimmey.
				RectangleF chimneyBounds = new RectangleF(bounds.X + bounds.Width / 2 - chimneyWidth / 2, bounds.Y, chimneyWidth, bounds.Height);
				DrawDetailedLatticedStraightShaft(context, chimneyBounds, style);

				// draw the buttress struts
				float lineWidth = Math.Max(bounds.Width * 0.05f, 1);
				PelroZoPen linking = context.ConfigureSharedPen(style.DetailPen, lineWidth);
				context.DrawLine(linking, new PointF(bounds.X, bounds.Bottom), new PointF(chimneyBounds.X, bounds.Y + bounds.Height * 0.1f));
				context.DrawLine(linking, new PointF(bounds.Right, bounds.Bottom), new PointF(chimneyBounds.Right, bounds.Y + bounds.Height * 0.1f));
			}
		}

		private static void DrawWindTurbine(DrawingContext context, RectangleF bounds, ObstructionRenderingStyle style, float mod, bool forceDraft, ref ObstructionLightingParameters lighting)
		{
			// Detailed shapes need at least 10 pixels of width and no forced draft.
			bool detailed = bounds.Width >= 10 && !forceDraft;

			float ballRadius = bounds.Width * 0.05f;
			// The shaft leaves room above it for the hub and blades: its height is the full height
			// minus half the width minus two ball radii. For 20×50 the ball radius is 1 and the
			// shaft is 3 wide and 38 tall.
			float shaftHeight = bounds.Height - bounds.Width / 2 - ballRadius * 2;
			float shaftWidth = bounds.Width * 0.15f;

			// draw the shaft of the turbine.
			if (detailed)
			{
				DrawDetailedSolidShaft(context, new RectangleF(bounds.X + bounds.Width / 2 - shaftWidth / 2, bounds.Bottom - shaftHeight, shaftWidth, shaftHeight), 0.25f, style);
			}
			else
			{
				DrawSimpleSolidShaft(context, new RectangleF(bounds.X + bounds.Width / 2 - shaftWidth / 2, bounds.Bottom - shaftHeight, shaftWidth, shaftHeight), 0.25f, style);
			}

			// draw a ball at the top of the shaft
			PointF ballMiddle = new PointF(bounds.X + bounds.Width / 2, bounds.Bottom - shaftHeight - ballRadius * 2);
			if (detailed)
			{
				context.DrawEllipse(new RectangleF(ballMiddle.X - ballRadius, ballMiddle.Y - ballRadius, ballRadius * 2, ballRadius * 2), style.FillBrush, null);
			}

			// draw the blades
			lighting.Origin = ballMiddle;

			float bladeLength = bounds.Width / 2 - ballRadius;
			float bladeTipRadius = bounds.Width * 0.1f;

			// The offset is |mod| mod 120, pushed out of the band between 40 and 80: 130 becomes
			// 10, 55 becomes 40, and 70 becomes 80.
			float turbineOffsetAngle = Math.Abs(mod) % 120;
			if (turbineOffsetAngle > 40 && turbineOffsetAngle < 60)
				turbineOffsetAngle = 40;
			else if (turbineOffsetAngle >= 60 && turbineOffsetAngle < 80)
				turbineOffsetAngle = 80;

			// A BarbCount of 0 suppresses the lit barbs for turbines; the other fields are still
			// set.
			lighting.BarbCount = 0;
			lighting.Angle = (int)turbineOffsetAngle - 60;
			lighting.Spread = 40;
			lighting.RadiusStart = ballRadius * 2 + bladeLength * 0.4f;
			lighting.RadiusFinish = ballRadius * 2 + bladeLength * 1.1f;

			if (threePolygon == null)
			{
				threePolygon = new PointF[3];
			}

			// Three blades 120 degrees apart start two ball radii from the hub. Detailed blades
			// are filled triangles with a base of 10% of the width and a point at the blade tip.
			// Otherwise each blade is a line drawn with the unscaled detail pen.
			foreach (float angle in vaneAngles)
			{
				float actualAngle = angle + turbineOffsetAngle;

				PointF bladeStart = PolygonUtilities.GetCirclePoint(ballMiddle, ballRadius * 2, actualAngle);
				PointF bladeEnd = PolygonUtilities.GetCirclePoint(ballMiddle, ballRadius * 2 + bladeLength, actualAngle);

				if (detailed)
				{
					threePolygon[0] = PolygonUtilities.GetCirclePoint(bladeStart, bladeTipRadius / 2, actualAngle - 90);
					threePolygon[1] = bladeEnd;
					threePolygon[2] = PolygonUtilities.GetCirclePoint(bladeStart, bladeTipRadius / 2, actualAngle + 90);

					context.DrawPolygon(threePolygon, style.FillBrush, null);
				}
				else
				{
					context.DrawLine(style.DetailPen, bladeStart, bladeEnd);
				}
			}
		}

		public static void DrawGenericObstruction(DrawingContext context, RectangleF bounds, ObstructionRenderingStyle style)
		{
			// The line width is 15% of the width, clamped to between 1 and 3 pixels.
			float lineWidth = Math.Min(Math.Max(bounds.Width * 0.15f, 1), 3);

			PelroZoPen detailPen = context.ConfigureSharedPen(style.DetailPen, lineWidth);
			detailPen.RoundJoins = false;

			if (fivePolygon == null)
			{
				fivePolygon = new PointF[5];
			}
			// An open polyline runs from bottom-left, through 30% across at mid-height, to the
			// apex at top centre, then through 70% across at mid-height to bottom-right.
			fivePolygon[0] = new PointF(bounds.X, bounds.Bottom);
			fivePolygon[1] = new PointF(bounds.X + bounds.Width * 0.3f, bounds.Y + bounds.Height * 0.5f);
			fivePolygon[2] = new PointF(bounds.X + bounds.Width / 2, bounds.Top);
			fivePolygon[3] = new PointF(bounds.X + bounds.Width * 0.7f, bounds.Y + bounds.Height * 0.5f);
			fivePolygon[4] = new PointF(bounds.Right, bounds.Bottom);

			context.DrawLines(detailPen, fivePolygon);
		}

		/// <param name="topWidthMultiplier">Fraction of the bounds' width that the top of the shaft should take</param>
		public static void DrawDetailedLatticedSlopingShaft(DrawingContext context, RectangleF bounds, float topWidthMultiplier, ObstructionRenderingStyle style)
		{
			// There are 17 points for 6 rungs. Points 0–4 climb the left side, pass over a peak
			// 15% of the width above the top, and descend the right side. Points 5–10 zigzag up
			// from bottom-left; points 11–16 zigzag back down on the opposite phase to
			// bottom-right, so the two zigzags cross into a lattice.
			float topWidth = bounds.Width * topWidthMultiplier;
			int lines = 6;

			if (latticedSlopingShaftPolygon == null)
			{
				latticedSlopingShaftPolygon = new PointF[1 + 2 + lines * 2 + 2];
			}
			latticedSlopingShaftPolygon[0] = new PointF(bounds.X, bounds.Bottom);
			latticedSlopingShaftPolygon[1] = new PointF(bounds.X + bounds.Width / 2 - topWidth / 2, bounds.Y);
			latticedSlopingShaftPolygon[2] = new PointF(bounds.X + bounds.Width / 2, bounds.Y - bounds.Width * 0.15f);
			latticedSlopingShaftPolygon[3] = new PointF(bounds.X + bounds.Width / 2 + topWidth / 2, bounds.Y);
			latticedSlopingShaftPolygon[4] = new PointF(bounds.Right, bounds.Bottom);

			float lineStep = bounds.Height / (lines - 1);
			for (int i = 0; i < lines; i++)
			{
				float y = bounds.Bottom - i * lineStep;
				float width = GetSlopingXWidth(bounds, topWidthMultiplier, y);

				latticedSlopingShaftPolygon[5 + i] = new PointF(i % 2 == 0 ? bounds.X + bounds.Width / 2 - width / 2 : bounds.X + bounds.Width / 2 + width / 2, y);
				latticedSlopingShaftPolygon[latticedSlopingShaftPolygon.Length - 1 - i] = new PointF(i % 2 != 0 ? bounds.X + bounds.Width / 2 - width / 2 : bounds.X + bounds.Width / 2 + width / 2, y);
			}

			float lineWidth = Math.Max(Math.Min(bounds.Width, bounds.Height) * 0.06f, 1);
			PelroZoPen outline = context.ConfigureSharedPen(style.DetailPen, lineWidth);
			outline.RoundJoins = false;
			context.DrawLines(outline, latticedSlopingShaftPolygon);
		}

		private static float GetSlopingXWidth(RectangleF bounds, float topWidthMultiplier, float y)
		{
			// Interpolates linearly from topWidthMultiplier·Width at bounds.Y to the full width at
			// the bottom. For width 10, multiplier 0.3, halfway down: (0.5·0.7 + 0.3)·10 = 6.5.
			return ((y - bounds.Y) / bounds.Height * (1 - topWidthMultiplier) + topWidthMultiplier) * bounds.Width;
		}

		public static void DrawDetailedLatticedStraightShaft(DrawingContext context, RectangleF bounds, ObstructionRenderingStyle style)
		{
			// There are 22 points for 9 rungs. The outline runs top-left, top-right, bottom-right,
			// bottom-left, then up to top-left again. From there it zigzags down to bottom-left,
			// crosses to bottom-right, and zigzags back up to top-right, so the two passes cross.
			int lines = 9;

			if (latticedStraightShaftPolygon == null)
			{
				latticedStraightShaftPolygon = new PointF[4 + lines * 2];
			}
			latticedStraightShaftPolygon[0] = new PointF(bounds.X, bounds.Y);
			latticedStraightShaftPolygon[1] = new PointF(bounds.Right, bounds.Y);
			latticedStraightShaftPolygon[2] = new PointF(bounds.Right, bounds.Bottom);
			latticedStraightShaftPolygon[3] = new PointF(bounds.X, bounds.Bottom);

			float lineStep = bounds.Height / (lines - 1);
			for (int i = 0; i < lines; i++)
			{
				float y = bounds.Y + i * lineStep;

				latticedStraightShaftPolygon[4 + i] = new PointF(i % 2 == 0 ? bounds.X : bounds.Right, y);
				latticedStraightShaftPolygon[latticedStraightShaftPolygon.Length - 1 - i] = new PointF(i % 2 != 0 ? bounds.X : bounds.Right, y);
			}

			float lineWidth = Math.Max(Math.Min(bounds.Width, bounds.Height) * 0.06f, 1);
			PelroZoPen outline = context.ConfigureSharedPen(style.DetailPen, lineWidth);
			outline.RoundJoins = false;
			context.DrawLines(outline, latticedStraightShaftPolygon);
		}

		/// <param name="topWidthMultiplier">Fraction of the bounds' width that the top of the shaft should take</param>
		public static void DrawDetailedSolidShaft(DrawingContext context, RectangleF bounds, float topWidthMultiplier, ObstructionRenderingStyle style)
		{
			// The outline is drawn first. Both steps use fourPolygon, so it must be drawn before
			// this method refills the buffer to fill the right half, from the centre line to the
			// right edge.
			DrawSimpleSolidShaft(context, bounds, topWidthMultiplier, style);

			float topWidth = bounds.Width * topWidthMultiplier;

			if (fourPolygon == null)
			{
				fourPolygon = new PointF[4];
			}
			fourPolygon[0] = new PointF(bounds.X + bounds.Width / 2, bounds.Y);
			fourPolygon[1] = new PointF(bounds.X + bounds.Width / 2 + topWidth / 2, bounds.Y);
			fourPolygon[2] = new PointF(bounds.Right, bounds.Bottom);
			fourPolygon[3] = new PointF(bounds.X + bounds.Width / 2, bounds.Bottom);

			context.DrawPolygon(fourPolygon, style.FillBrush, null);
		}

		public static void DrawSimpleSolidShaft(DrawingContext context, RectangleF bounds, float topWidthMultiplier, ObstructionRenderingStyle style)
		{
			// A trapezoid whose top is topWidthMultiplier of the width and whose bottom is the
			// full width. The outline is 5% of the smaller side, at least 1 pixel.
			float topWidth = bounds.Width * topWidthMultiplier;

			if (fourPolygon == null)
			{
				fourPolygon = new PointF[4];
			}
			fourPolygon[0] = new PointF(bounds.X + bounds.Width / 2 - topWidth / 2, bounds.Y);
			fourPolygon[1] = new PointF(bounds.X + bounds.Width / 2 + topWidth / 2, bounds.Y);
			fourPolygon[2] = new PointF(bounds.Right, bounds.Bottom);
			fourPolygon[3] = new PointF(bounds.X, bounds.Bottom);

			float lineWidth = Math.Max(Math.Min(bounds.Width, bounds.Height) * 0.05f, 1);

			PelroZoPen detailPen = context.ConfigureSharedPen(style.DetailPen, lineWidth);
			detailPen.RoundJoins = false;

			context.DrawPolygon(fourPolygon, null, detailPen);
		}

		/// <summary>
		/// Gives the millimetre height of a 500-ft obstacle for each scale band. For example,
		/// 1:300,000 is in the 250,000 band, which gives 8 mm.
		/// </summary>
		private static float GetHeightOf500FootObstacleMM(double mapScale)
		{
			float mmHeight;
			if (mapScale >= 750000)
				mmHeight = 4;
			else if (mapScale >= 500000)
				mmHeight = 5;
			else if (mapScale >= 350000)
				mmHeight = 6;
			else if (mapScale >= 250000)
				mmHeight = 8;
			else if (mapScale >= 100000)
				mmHeight = 10;
			else if (mapScale >= 50000)
				mmHeight = 12;
			else
				mmHeight = 15;
			return mmHeight;
		}

		/// <summary>
		/// Turbines are 80% of the base height and fixed whatever their feet. Buildings are 80% of
		/// the base height but still scaled by height. A height of 0 or UInt16.MaxValue is treated
		/// as 300 ft.
		/// </summary>
		public static int GetObstructionHeight(ObstructionType type, double mapScale, int heightInFeet)
		{
			float mmHeight = GetHeightOf500FootObstacleMM(mapScale);

			bool sizeFixed = false;

			if (type == ObstructionType.Turbine)
			{
				mmHeight *= 0.8f;
				sizeFixed = true;
			}
			else if (type == ObstructionType.Building)
			{
				mmHeight *= 0.8f;
			}

			if (sizeFixed)
			{
				return (int)ScaledRendering.MM(mmHeight);
			}
			else
			{
				if (heightInFeet == 0 || heightInFeet == UInt16.MaxValue)
					heightInFeet = 300;
				return GetObstructionHeight(ScaledRendering.MMPrecise(mmHeight), heightInFeet);
			}
		}

		private static int GetObstructionHeight(float basicHeightPixels, int heightInFeet)
		{
			// Height is clamped to 200–1000 ft and then scaled linearly against 500 ft. With an 8
			// mm base: 800 ft gives 12.8 mm, 100 ft clamps to 200 ft and gives 3.2 mm, and 5000 ft
			// gives 16 mm, truncated to whole pixels.
			heightInFeet = Math.Max(heightInFeet, 200);
			heightInFeet = Math.Min(heightInFeet, 1000);

			return (int)(basicHeightPixels * heightInFeet / 500f);
		}

		public static float GetObstructionWidth(ObstructionType type, float heightInPixels)
		{
			// Width is a fixed share of the height for each type, with 30% as the default, and
			// never less than 3 pixels. A 20-pixel chimney, for example, is 6.6 pixels wide.
			switch (type)
			{
				case ObstructionType.Building:
					return Math.Max(heightInPixels * 0.25f, 3);
				case ObstructionType.Chimney:
				case ObstructionType.Spire:
					return Math.Max(heightInPixels * 0.33f, 3);
				case ObstructionType.Late_Announced_Construction:
					return Math.Max(heightInPixels * 0.4f, 3);
				case ObstructionType.HighTensionPylon:
					return Math.Max(heightInPixels * 0.62f, 3);
				case ObstructionType.Turbine:
					return Math.Max(heightInPixels * 0.6f, 3);
			}

			return Math.Max(heightInPixels * 0.30f, 3);
		}

		/// <summary>
		/// Base blade angles; each turbine's offset is added to them.
		/// </summary>
		private static readonly float[] vaneAngles = { 0, 120, 240 };

		/// <summary>
		/// A mutable struct passed by ref, so changes a drawer makes to origin, count or radii
		/// reach the barb loop in DrawObstructionSymbol.
		/// </summary>
		private struct ObstructionLightingParameters
		{
			public PointF Origin;
			public float Angle;
			public float Spread;
			public float RadiusStart;
			public float RadiusFinish;
			public Int32 BarbCount;
		}

		/// <summary>
		/// The buffers are thread-static so concurrent renders on different threads don't share
		/// vertex arrays. A thread-static field initializer would run on only one thread, so every
		/// use checks for null and allocates. Each helper call on a thread overwrites the previous
		/// contents.
		/// </summary>
		[ThreadStatic]
		static PointF[] threePolygon;

		[ThreadStatic]
		static PointF[] fourPolygon;

		[ThreadStatic]
		static PointF[] fivePolygon;

		[ThreadStatic]
		static PointF[] latticedSlopingShaftPolygon;

		[ThreadStatic]
		static PointF[] latticedStraightShaftPolygon;
	}
}
