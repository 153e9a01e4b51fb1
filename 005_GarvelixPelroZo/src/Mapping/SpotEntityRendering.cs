/*
 * Draws point symbols for mountain passes, towns, user waypoints, reporting points and spot
 * elevations, and registers their hit-test rectangles and labels. The on-map entry points share
 * one path: project the world position to a rounded local pixel point, centre a square on it sized
 * by the matching size method times a scale factor, add a hit-test result, draw the symbol, then
 * ask the chart renderer for a label style and queue a label when that style is not empty. The
 * waypoint methods choose a type by `as` casts in a fixed order, and the first match wins. Two
 * thread-static point arrays serve as polygon scratch buffers. Each thread creates its own on
 * first use, and every caller overwrites all points before drawing.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using Garvelix.Mapping;
using Garvelix.Aviation;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// Provides methods for rendering on-map (not in-map) <see cref="SpotEntity"/>'s.
	/// </summary>
	internal static class SpotEntityRendering
	{
		/// <summary>
		/// Three-point scratch buffer shared by the flag, visual reporting point, aerodrome
		/// designated point and instrument reporting point drawing. Being thread-static, it starts
		/// out null on every thread, so each user checks for null and allocates it.
		/// </summary>
		[ThreadStatic]
		private static PointF[] threePolygon;
		/// <summary>
		/// Four-point scratch buffer used only for the diamond user waypoint. It is allocated
		/// lazily per thread, like the three-point buffer.
		/// </summary>
		[ThreadStatic]
		private static PointF[] fourPolygon;

		#region Size calculations
		/// <summary>
		/// A major town is 2.25 mm and any other town is 1.75 mm, converted to pixels by
		/// ScaledRendering.MM. The result is left fractional and is rounded only after the caller
		/// multiplies it by its scale.
		/// </summary>
		public static float GetTownWaypointSizePixels(Town town)
		{
			if (town.Importance == TownImportance.Major)
				return ScaledRendering.MM(2.25f);
			else
				return ScaledRendering.MM(1.75f);
		}

		public static float GetSpotElevationSizePixels()
		{
			return ScaledRendering.MM(1);
		}

		/// <summary>
		/// A pass with an angle gets the larger 5 mm symbol to fit its two curved strokes, and a
		/// pass without one gets a 3 mm ring. Both pixel values are truncated to whole pixels
		/// before they are returned.
		/// </summary>
		public static float GetMountainPassSizePixels(MountainPass pass)
		{
			if (pass.HasAngle)
				return (int)ScaledRendering.MM(5);
			else
				return (int)ScaledRendering.MM(3);
		}
		#endregion

		#region MountainPass rendering
		/// <summary>
		/// The symbol angle is the pass bearing minus the projection rotation, so the strokes keep
		/// their world direction on a rotated map. A pass without an angle passes NaN instead,
		/// which makes the symbol a plain ring.
		/// </summary>
		public static void RenderMountainPass(RenderEntityEventArgs e, MountainPass pass, float waypointScale, ChartRenderer chartRenderer)
		{
			Point point = e.Projection.WorldToLocalPlatform(pass.Position).Round();
			// Worked example: if the pass size is 18 px and waypointScale is 1.5, px is 27.
			// Integer halving gives 13, so the 27-px square starts 13 px left of and above the
			// projected point.
			int px = (int)Math.Round(GetMountainPassSizePixels(pass) * waypointScale);
			Rectangle bounds = new Rectangle(point.X - px / 2, point.Y - px / 2, px, px);

			RenderMountainPassSymbol(e.Context, pass, bounds, pass.HasAngle ? pass.AngleInDegrees - e.Projection.Rotation : float.NaN);
			
			e.AddResult(EntityRenderResult.CreateHitTestRectangle(e.Entity, bounds));

			PelroZoLabelStyle style = chartRenderer.GetEntityLabelStyle(pass, e.Projection.Scale, e.Printing);

			if (!style.IsEmpty)
			{
				// The symbol square is registered as an area labels should keep off, and this
				// happens only when a label will be placed.
				e.LabelContext.AddAvoidRectangle(bounds);

				// The label has two lines: the pass name, and the elevation in feet formatted by
				// the default vertical-distance formatter.
				string text = pass.Name + Environment.NewLine + Aviation.FormattingOptions.Default.FormatVerticalDistance(pass.ElevationFeet);

				e.LabelContext.AddLabel(new MapRequestedLabel(text, style, MapLabelAlignmentStrategy.CreatePoint(bounds)));
			}
		}

		/// <summary>
		/// When rotation is NaN, the symbol is an unfilled circle whose outline is 10% of the
		/// width. Otherwise it is two curved strokes plus a small filled centre dot. Bounds width
		/// alone sets every proportion, so a non-square rectangle still draws round shapes sized by
		/// its width.
		/// </summary>
		public static void RenderMountainPassSymbol(DrawingContext context, MountainPass pass, RectangleF bounds, float rotation)
		{
			Color borderColor = ColorUtility.FromArgb(128, 0, 0);
			float passSize = bounds.Width;

			if (!float.IsNaN(rotation))
			{
				PointF center = new PointF(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2);
				PelroZoPen pen = context.ConfigureSharedPen(borderColor, passSize * 0.1f);
				// Each stroke's base point sits 10% of the size away from the centre, at rotation
				// plus 90 and rotation minus 90. The strokes reach 25% of the size in each
				// direction, and the opposite tangent signs make the two curves mirror each other.
				DrawPassAngle(context, pen, center.GetCirclePoint(passSize * 0.1, rotation + 90), rotation, passSize * 0.25f, 45);
				DrawPassAngle(context, pen, center.GetCirclePoint(passSize * 0.1, rotation - 90), rotation, passSize * 0.25f, -45);

				// The centre dot's diameter is 12% of the width. For example, a 27-px symbol gets
				// a dot of about 3.2 px, filled with the border colour and drawn without an
				// outline.
				float innerRingSize = passSize * 0.12f;
				context.DrawEllipse(new RectangleF(center.X - innerRingSize / 2, center.Y - innerRingSize / 2, innerRingSize, innerRingSize), context.ConfigureSharedBrush(borderColor), null);
			}
			else
				context.DrawEllipse(bounds, null, context.ConfigureSharedPen(borderColor, passSize * 0.1f));
		}

		/// <summary>
		/// The curve runs from a, at size along angle from basePoint, to b, at size along
		/// angle+180. The first control point is offset from a by size at angle+tangent, and the
		/// last from b at angle+180−tangent. This bends both ends toward the same side, and that
		/// side depends on the sign of tangent.
		/// </summary>
		private static void DrawPassAngle(DrawingContext context, PelroZoPen pen, PointF basePoint, float angle, float size, int tangent)
		{
			PointF a = basePoint.GetCirclePoint(size, angle);
			PointF b = basePoint.GetCirclePoint(size, angle + 180);

			context.DrawBezier(a.GetCirclePoint(size, angle + tangent), a, b, b.GetCirclePoint(size, angle + 180 - tangent), pen);
		}
		#endregion

		#region Town rendering
		/// <summary>
		/// Unlike the pass path, the position is passed in separately and the hit-test rectangle is
		/// added before the symbol is drawn. No avoid rectangle is registered here, and the label
		/// is the town name alone.
		/// </summary>
		public static void RenderTownOnMap(RenderEntityEventArgs e, Town town, EarthPosition position, float scale, ChartRenderer chartRenderer)
		{
			Point point = e.Projection.WorldToLocalPlatform(position).Round();
			int px = (int)Math.Round(GetTownWaypointSizePixels(town) * scale);
			Rectangle bounds = new Rectangle(point.X - px / 2, point.Y - px / 2, px, px);
			e.AddResult(EntityRenderResult.CreateHitTestRectangle(e.Entity, bounds));

			RenderTownSymbol(e.Context, town, bounds, chartRenderer);

			PelroZoLabelStyle style = chartRenderer.GetEntityLabelStyle(town, e.Projection.Scale, e.Printing);

			if (!style.IsEmpty)
			{
				string text = town.Name;

				e.LabelContext.AddLabel(new MapRequestedLabel(text, style, MapLabelAlignmentStrategy.CreatePoint(bounds)));
			}
		}

		/// <summary>
		/// The fill brush and outline pen come from the chart renderer. A null symbol means the
		/// town is not drawn at all, while the hit-test and label steps of RenderTownOnMap still
		/// run.
		/// </summary>
		public static void RenderTownSymbol(DrawingContext context, Town town, RectangleF bounds, ChartRenderer chartRenderer)
		{
			PelroZoWaypointSymbol symbol = chartRenderer.CreateSymbolForEntity(town);

			if (symbol == null)
				return;

			context.DrawEllipse(bounds, symbol.Brush, symbol.Pen);
		}
		#endregion

		#region User Waypoints
		/// <summary>
		/// Symbols that fall through to the default case get 2.5 mm. That covers the cross, square
		/// and diamond outline shapes and any other value. Listed dots are 1.75 mm and listed flags
		/// 3.25 mm.
		/// </summary>
		public static float GetUserWaypointSizePixels(UserWaypoint waypoint)
		{
			switch (waypoint.Symbol)
			{
				case UserWaypointSymbol.BlueDot:
				case UserWaypointSymbol.RedDot:
				case UserWaypointSymbol.GreenDot:
				case UserWaypointSymbol.WhiteDot:
				case UserWaypointSymbol.YellowDot:
				case UserWaypointSymbol.PinkDot:
				case UserWaypointSymbol.OrangeDot:
					return ScaledRendering.MM(1.75f);
				case UserWaypointSymbol.BlueFlagOutline:
				case UserWaypointSymbol.RedFlagOutline:
				case UserWaypointSymbol.GreenFlagOutline:
				case UserWaypointSymbol.WhiteFlagOutline:
				case UserWaypointSymbol.YellowFlagOutline:
				case UserWaypointSymbol.PinkFlagOutline:
				case UserWaypointSymbol.OrangeFlagOutline:
					return ScaledRendering.MM(3.25f);
				default:
					return ScaledRendering.MM(2.5f);
			}
		}

		/// <summary>
		/// Follows the same projection, bounds, hit-test, draw and label order as the town path. It
		/// also reserves the symbol square against labels, and the label shows the waypoint's
		/// friendly name and identifier.
		/// </summary>
		public static void RenderUserWaypointOnMap(RenderEntityEventArgs e, UserWaypoint waypoint, EarthPosition position, float scale, ChartRenderer chartRenderer)
		{
			Point point = e.Projection.WorldToLocalPlatform(position).Round();
			int px = (int)Math.Round(GetUserWaypointSizePixels(waypoint) * scale);
			Rectangle bounds = new Rectangle(point.X - px / 2, point.Y - px / 2, px, px);
			e.AddResult(EntityRenderResult.CreateHitTestRectangle(e.Entity, bounds));

			DrawUserWaypoint(e.Context, bounds, waypoint.Symbol);

			PelroZoLabelStyle style = chartRenderer.GetEntityLabelStyle(waypoint, e.Projection.Scale, e.Printing);

			if (!style.IsEmpty)
			{
				e.LabelContext.AddAvoidRectangle(bounds);

				string text = waypoint.FriendlyNameAndIdentifier;

				e.LabelContext.AddLabel(new MapRequestedLabel(text, style, MapLabelAlignmentStrategy.CreatePoint(bounds)));
			}
		}

		/// <summary>
		/// Every stroked shape is drawn twice, first with the wide light pen at 50% of the width,
		/// then with the narrow dark pen at 20% on top. This gives a dark line with a light border.
		/// For a 10-px square the pens are 5 px and 2 px, both with round ends.
		/// </summary>
		public static void DrawUserWaypoint(DrawingContext context, RectangleF bounds, UserWaypointSymbol symbol)
		{
            PelroZoPen uwPenLight = new PelroZoPen(PelroZoColorTable.UserWaypointLightColor, bounds.Width * 0.5f) { RoundEnds = true };
			PelroZoPen uwPenDark = new PelroZoPen(PelroZoColorTable.UserWaypointDarkColor, bounds.Width * 0.2f) { RoundEnds = true };

			switch (symbol)
			{
				case UserWaypointSymbol.RedCrossInCircleOutline:
					context.DrawEllipse(bounds, null, uwPenLight);
					context.DrawEllipse(bounds, null, uwPenDark);
					break;

				case UserWaypointSymbol.RedSquareOutline:
					RectangleF squareBounds = bounds;
					// Inflating by −0.5 on each axis moves the square half a pixel inward on every
					// side. A 10×10 square at (0,0) becomes 9×9 at (0.5,0.5).
					squareBounds.Inflate(-0.5f, -0.5f);
					context.DrawRectangle(squareBounds, null, uwPenLight);
					context.DrawRectangle(squareBounds, null, uwPenDark);
					break;

				case UserWaypointSymbol.RedDiamondOutline:
					if (fourPolygon == null)
						fourPolygon = new PointF[4];

					// The diamond's vertices run left-middle, top-middle, right-middle,
					// bottom-middle, touching the middle of each side of the bounds.
					fourPolygon[0] = new PointF(bounds.X, bounds.Y + bounds.Height / 2);
					fourPolygon[1] = new PointF(bounds.X + bounds.Width / 2, bounds.Y);
					fourPolygon[2] = new PointF(bounds.Right, bounds.Y + bounds.Height / 2);
					fourPolygon[3] = new PointF(bounds.X + bounds.Width / 2, bounds.Bottom);
					context.DrawPolygon(fourPolygon, null, uwPenLight);
					context.DrawPolygon(fourPolygon, null, uwPenDark);
					break;

				case UserWaypointSymbol.RedCrossInCircle:
					// This case draws a plus sign of one horizontal and one vertical line through
					// the centre, light pen first and dark pen second. No circle is drawn.
					context.DrawLine(uwPenLight, new PointF(bounds.X, bounds.Y + bounds.Height / 2), new PointF(bounds.Right, bounds.Y + bounds.Height / 2));
					context.DrawLine(uwPenLight, new PointF(bounds.X + bounds.Width / 2, bounds.Y), new PointF(bounds.X + bounds.Width / 2, bounds.Bottom));
					context.DrawLine(uwPenDark, new PointF(bounds.X, bounds.Y + bounds.Height / 2), new PointF(bounds.Right, bounds.Y + bounds.Height / 2));
					context.DrawLine(uwPenDark, new PointF(bounds.X + bounds.Width / 2, bounds.Y), new PointF(bounds.X + bounds.Width / 2, bounds.Bottom));
					break;

				case UserWaypointSymbol.RedCrossInSquare:

					// This case draws two diagonals from corner to corner, forming an X across the
					// bounds, in the same light-then-dark order.
					context.DrawLine(uwPenLight, new PointF(bounds.X, bounds.Y), new PointF(bounds.Right, bounds.Bottom));
					context.DrawLine(uwPenLight, new PointF(bounds.Right, bounds.Y), new PointF(bounds.X, bounds.Bottom));
					context.DrawLine(uwPenDark, new PointF(bounds.X, bounds.Y), new PointF(bounds.Right, bounds.Bottom));
					context.DrawLine(uwPenDark, new PointF(bounds.Right, bounds.Y), new PointF(bounds.X, bounds.Bottom));
					break;

				case UserWaypointSymbol.BlueDot:
					// Every dot colour uses the same border colour from the colour table. Only the
					// fill changes between dot symbols.
					DrawDot(context, bounds, PelroZoColorTable.UserWaypointBlueDotFillColor, PelroZoColorTable.UserWaypointBlueDotBorderColor);
					break;

				case UserWaypointSymbol.GreenDot:
					DrawDot(context, bounds, ColorUtility.Lime, PelroZoColorTable.UserWaypointBlueDotBorderColor);
					break;

				case UserWaypointSymbol.YellowDot:
					DrawDot(context, bounds, ColorUtility.Yellow, PelroZoColorTable.UserWaypointBlueDotBorderColor);
					break;

				case UserWaypointSymbol.WhiteDot:
					DrawDot(context, bounds, ColorUtility.White, PelroZoColorTable.UserWaypointBlueDotBorderColor);
					break;

				case UserWaypointSymbol.PinkDot:
					DrawDot(context, bounds, ColorUtility.Magenta, PelroZoColorTable.UserWaypointBlueDotBorderColor);
					break;

				case UserWaypointSymbol.RedDot:
					DrawDot(context, bounds, ColorUtility.Red, PelroZoColorTable.UserWaypointBlueDotBorderColor);
					break;

				case UserWaypointSymbol.OrangeDot:
					DrawDot(context, bounds, ColorUtility.Orange, PelroZoColorTable.UserWaypointBlueDotBorderColor);
					break;

				case UserWaypointSymbol.BlueFlagOutline:
					// Flags are filled with the named colour and outlined in black.
					DrawFlag(context, bounds, ColorUtility.Cyan, ColorUtility.Black);
					break;

				case UserWaypointSymbol.GreenFlagOutline:
					DrawFlag(context, bounds, ColorUtility.Lime, ColorUtility.Black);
					break;

				case UserWaypointSymbol.YellowFlagOutline:
					DrawFlag(context, bounds, ColorUtility.Yellow, ColorUtility.Black);
					break;

				case UserWaypointSymbol.WhiteFlagOutline:
					DrawFlag(context, bounds, ColorUtility.White, ColorUtility.Black);
					break;

				case UserWaypointSymbol.PinkFlagOutline:
					DrawFlag(context, bounds, ColorUtility.Magenta, ColorUtility.Black);
					break;

				case UserWaypointSymbol.RedFlagOutline:
					DrawFlag(context, bounds, ColorUtility.Red, ColorUtility.Black);
					break;

				case UserWaypointSymbol.OrangeFlagOutline:
					DrawFlag(context, bounds, ColorUtility.Orange, ColorUtility.Black);
					break;

				// Unlisted symbols draw nothing in this switch. The centre-dot block below still
				// tests the symbol on its own.
				default:
					break;
			}

			// Draw circle
			if (symbol == UserWaypointSymbol.RedCrossInCircleOutline || symbol == UserWaypointSymbol.RedSquareOutline || symbol == UserWaypointSymbol.RedDiamondOutline)
			{
				// The three outline shapes, and only they, get a filled dark dot a quarter of the
				// width across, drawn last so it sits on top of the outline. For a 12-px square
				// the dot is 3 px wide and starts 4.5 px in from the left and top.
				float px = bounds.Width / 4;
				PelroZoSolidBrush brush = context.ConfigureSharedBrush(PelroZoColorTable.UserWaypointDarkColor);
				RectangleF innerRingRect = new RectangleF(bounds.X + bounds.Width / 2 - px / 2, bounds.Y + bounds.Height / 2 - px / 2, px, px);
				context.DrawEllipse(innerRingRect, brush, null);
			}
		}

		/// <summary>
		/// The pole sits 10% in from the left edge, runs the full height, and is stroked at 15% of
		/// the width. The triangular pennant hangs from 10% to 70% down the pole, with its tip at
		/// 90% across and 40% down.
		/// </summary>
		private static void DrawFlag(DrawingContext context, RectangleF bounds, Color fillColor, Color borderColor)
		{
			PelroZoPen pen = context.ConfigureSharedPen(borderColor, bounds.Width * 0.15f);

			float x = bounds.X + bounds.Width * 0.1f;

			context.DrawLine(pen, new PointF(x, bounds.Y), new PointF(x, bounds.Bottom));

			if (threePolygon == null)
				threePolygon = new PointF[3];

			threePolygon[0] = new PointF(x, bounds.Y + bounds.Height * 0.1f);
			threePolygon[1] = new PointF(bounds.X + bounds.Width * 0.9f, bounds.Y + bounds.Height * 0.4f);
			threePolygon[2] = new PointF(x, bounds.Y + bounds.Height * 0.7f);

			// The pennant outline is 5% of the width but never under 1 px. A 10-px flag gets a
			// 1-px outline instead of 0.5 px, and a 30-px flag gets 1.5 px.
			float pen2Thickness = (float)Math.Max(0.05 * bounds.Width, 1);

			context.DrawPolygon(threePolygon, context.ConfigureSharedBrush(fillColor), context.ConfigureSharedPen(borderColor, pen2Thickness));
		}

		/// <summary>
		/// Draws a filled circle filling the bounds, outlined with a pen at
		/// ScaledRendering.ThinPenSize whatever the symbol size.
		/// </summary>
		private static void DrawDot(DrawingContext graphics, RectangleF bounds, Color fillColor, Color borderColor)
		{
			PelroZoSolidBrush brush = graphics.ConfigureSharedBrush(fillColor);
			PelroZoPen pen = graphics.ConfigureSharedPen(borderColor, (float)ScaledRendering.ThinPenSize);
			graphics.DrawEllipse(bounds, brush, pen);
		}
		#endregion

		#region ReportingPoints
		/// <summary>
		/// The chart renderer supplies the symbol for the type and flags, and a null symbol draws
		/// nothing. Airspace points, and any type not listed in the switch, also draw nothing,
		/// because there is no default branch.
		/// </summary>
		public static void DrawReportingPointSymbol(DrawingContext context, RectangleF bounds, ReportingPointType waypointType, WaypointFlags flags, ChartRenderer chartRenderer)
		{
			PelroZoWaypointSymbol symbol = chartRenderer.GetReportingPointSymbol(waypointType, flags);

			if (symbol == null)
				return;

			switch (waypointType)
			{
				case ReportingPointType.Normal:
				case ReportingPointType.Mandatory:
				case ReportingPointType.Navigation:
					DrawVisualReportingPointSymbol(context, bounds, waypointType, flags, symbol);
					break;

				case ReportingPointType.Instrument:
					DrawInstrumentReportingPoint(context, bounds, symbol);
					break;

				case ReportingPointType.Airfield:
					DrawAerodromeDesignatedPoint(context, bounds, symbol);
					break;

				case ReportingPointType.Aerodrome:
					DrawGliderWaypointSymbol(context, bounds, symbol);
					break;

				case ReportingPointType.Airspace:
					// Not renderable
					break;
			}
		}

		/// <summary>
		/// The symbol and hit-test rectangle are always produced. The label is added only when the
		/// projection scale is at most 750000.
		/// </summary>
		public static void RenderReportingPointOnMap(RenderEntityEventArgs e, VisualReportingPoint reportingPoint, EarthPosition position, float scale, ChartRenderer chartRenderer)
		{
			Point point = e.Projection.WorldToLocalPlatform(position).Round();
			int px = (int)Math.Round(GetReportingPointSizePixels(reportingPoint.Type) * scale);
			Rectangle bounds = new Rectangle(point.X - px / 2, point.Y - px / 2, px, px);
			e.AddResult(EntityRenderResult.CreateHitTestRectangle(e.Entity, bounds));

			DrawReportingPointSymbol(e.Context, bounds, reportingPoint.Type, reportingPoint.Flags, chartRenderer);

			// At a scale of 1000000 this test fails and no label is queued. At 500000 it passes,
			// and the label style still decides.
			if (e.Projection.Scale <= 750000)
			{
				PelroZoLabelStyle style = chartRenderer.GetEntityLabelStyle(reportingPoint, e.Projection.Scale, e.Printing);

				if (!style.IsEmpty)
				{
					e.LabelContext.AddAvoidRectangle(bounds);

					string text;
					string alternativeText;

					// The primary label text and alternative text both come from this helper. The
					// alternative text is attached to the label request so label placement has a
					// second option.
					GermanDfsChartRenderer.GetLabelTextFromReportingPoint(reportingPoint, out text, out alternativeText);

					e.LabelContext.AddLabel(new MapRequestedLabel(text, style, MapLabelAlignmentStrategy.CreatePoint(bounds)) { AlternativeText = alternativeText });
				}
			}
		}

		/// <summary>
		/// The outline width is 10% of the bounds width but at least 1 px. The symbol's pen is only
		/// a template reconfigured to that width, and when it is null the circle is filled without
		/// an outline.
		/// </summary>
		public static void DrawGliderWaypointSymbol(DrawingContext context, RectangleF bounds, PelroZoWaypointSymbol symbol)
		{
			float penWidth = Math.Max(bounds.Width * 0.1f, 1);
			PelroZoPen pen = symbol.Pen != null ? context.ConfigureSharedPen(symbol.Pen, penWidth) : null;
			context.DrawEllipse(bounds, symbol.Brush, pen);
		}

		/// <summary>
		/// The outline width is 8% of the width but not below ThinPenSize. The inner mark is drawn
		/// only when the symbol has a pen, so a pen-less symbol is just a filled circle.
		/// </summary>
		public static void DrawVisualReportingPointSymbol(DrawingContext context, RectangleF bounds, ReportingPointType type, WaypointFlags flags, PelroZoWaypointSymbol symbol)
		{
            float penWidth = Math.Max(bounds.Width * 0.08f, (float)ScaledRendering.ThinPenSize);
			PelroZoPen pen = symbol.Pen != null ? context.ConfigureSharedPen(symbol.Pen, penWidth) : null;
			
			context.DrawEllipse(bounds, symbol.Brush, pen);

			if (pen != null)
			{
				if (type == ReportingPointType.Mandatory)
				{
					// Mandatory points get an X whose arms run between 30% and 70% of the bounds
					// in both directions.
					context.DrawLine(pen, new PointF(bounds.X + bounds.Width * 0.3f, bounds.Y + bounds.Height * 0.3f), new PointF(bounds.X + bounds.Width * 0.7f, bounds.Y + bounds.Height * 0.7f));
					context.DrawLine(pen, new PointF(bounds.X + bounds.Width * 0.3f, bounds.Y + bounds.Height * 0.7f), new PointF(bounds.X + bounds.Width * 0.7f, bounds.Y + bounds.Height * 0.3f));
				}
				else
				{
					if (threePolygon == null)
						threePolygon = new PointF[3];

					// Every other type handled here gets an open V: down from (30%,30%) to
					// (50%,70%), then back up to (70%,30%). DrawLines strokes it without closing
					// the shape.
					threePolygon[0] = new PointF(bounds.X + bounds.Width * 0.3f, bounds.Y + bounds.Height * 0.3f);
					threePolygon[1] = new PointF(bounds.X + bounds.Width * 0.5f, bounds.Y + bounds.Height * 0.7f);
					threePolygon[2] = new PointF(bounds.X + bounds.Width * 0.7f, bounds.Y + bounds.Height * 0.3f);

					context.DrawLines(pen, threePolygon);
				}
			}
		}

		/// <summary>
		/// The triangle points downward, with its corners at top-left, bottom-middle and top-right.
		/// The outline is 12% of the width but at least 1.2 px, and it is omitted when the symbol
		/// has no pen.
		/// </summary>
		public static void DrawAerodromeDesignatedPoint(DrawingContext context, RectangleF bounds, PelroZoWaypointSymbol symbol)
		{
			float penWidth = Math.Max(bounds.Width * 0.12f, 1.2f);
			PelroZoPen pen = symbol.Pen != null ? context.ConfigureSharedPen(symbol.Pen, penWidth) : null;

			if (threePolygon == null)
				threePolygon = new PointF[3];

			threePolygon[0] = new PointF(bounds.X, bounds.Y);
			threePolygon[1] = new PointF(bounds.X + bounds.Width / 2, bounds.Bottom);
			threePolygon[2] = new PointF(bounds.Right, bounds.Y);
			context.DrawPolygon(threePolygon, symbol.Brush, pen);
		}

		/// <summary>
		/// The triangle points upward, with its apex at top-middle. Its base is drawn 1 px above
		/// the bounds' bottom edge. The pen follows the same 12% and 1.2-px minimum rule as the
		/// downward triangle.
		/// </summary>
		public static void DrawInstrumentReportingPoint(DrawingContext context, RectangleF bounds, PelroZoWaypointSymbol symbol)
		{
			float penWidth = Math.Max(bounds.Width * 0.12f, 1.2f);
			PelroZoPen pen = symbol.Pen != null ? context.ConfigureSharedPen(symbol.Pen, penWidth) : null;

			if (threePolygon == null)
				threePolygon = new PointF[3];

			threePolygon[0] = new PointF(bounds.X, bounds.Bottom - 1);
			threePolygon[1] = new PointF(bounds.X + bounds.Width / 2, bounds.Y);
			threePolygon[2] = new PointF(bounds.Right, bounds.Bottom - 1);
			context.DrawPolygon(threePolygon, symbol.Brush, pen);
		}

		/// <summary>
		/// Instrument and Airfield points are 2.5 mm, Aerodrome points 1.5 mm, and every other type
		/// 3 mm. All values are truncated to whole pixels.
		/// </summary>
		public static float GetReportingPointSizePixels(ReportingPointType type)
		{
			if (type == ReportingPointType.Instrument || type == ReportingPointType.Airfield)
				return (int)ScaledRendering.MM(2.5f);
			else if (type == ReportingPointType.Aerodrome)
				return (int)ScaledRendering.MM(1.5f);
			else
				return (int)ScaledRendering.MM(3);
		}
		#endregion

		#region Waypoint rendering
		/// <summary>
		/// Returns an entity's unscaled symbol size by checking the types in this order. mapScale
		/// affects only aerodromes, and unmatched waypoint types get 2.5 mm.
		/// </summary>
		public static float GetWaypointSize(Waypoint waypoint, double mapScale)
		{
			Aerodrome aerodrome = waypoint as Aerodrome;
			VisualReportingPoint reportingPoint = waypoint as VisualReportingPoint;
			UserWaypoint userWaypoint = waypoint as UserWaypoint;
			Town town = waypoint as Town;
			RadioAid radioAid = waypoint as RadioAid;
			MountainPass pass = waypoint as MountainPass;

			if (aerodrome != null)
				return AirfieldSymbolRendering.GetAirfieldSizePixels(aerodrome, mapScale);
			else if (reportingPoint != null)
				return GetReportingPointSizePixels(reportingPoint.Type);
			else if (userWaypoint != null)
				return GetUserWaypointSizePixels(userWaypoint);
			else if (town != null)
				return GetTownWaypointSizePixels(town);
			else if (radioAid != null)
				return RadioAidRendering.GetRadioAidSize(radioAid);
			else if (pass != null)
				return GetMountainPassSizePixels(pass);
			else
				return ScaledRendering.MM(2.5f);
		}

		/// <summary>
		/// Uses the same type order as GetWaypointSize. The rotation goes directly to the airfield
		/// renderer, while a pass gets its bearing minus the rotation, as in RenderMountainPass.
		/// Unmatched types get a grey outlined circle with a pen 10% of the width.
		/// </summary>
		public static void DrawWaypointSymbol(DrawingContext context, Waypoint waypoint, RectangleF bounds, float rotation, ChartRenderer chartRenderer)
		{
			Aerodrome aerodrome = waypoint as Aerodrome;
			VisualReportingPoint reportingPoint = waypoint as VisualReportingPoint;
			UserWaypoint userWaypoint = waypoint as UserWaypoint;
			Town town = waypoint as Town;
			RadioAid radioAid = waypoint as RadioAid;
			MountainPass pass = waypoint as MountainPass;

			if (aerodrome != null)
			{
				AirfieldSymbolRendering.RenderAirfieldSymbol(context, aerodrome, chartRenderer, bounds, true, true, rotation);
			}
			else if (reportingPoint != null)
			{
				DrawReportingPointSymbol(context, bounds, reportingPoint.Type, reportingPoint.Flags, chartRenderer);
			}
			else if (userWaypoint != null)
			{
				DrawUserWaypoint(context, bounds, userWaypoint.Symbol);
			}
			else if (town != null)
			{
				RenderTownSymbol(context, town, bounds, chartRenderer);
			}
			else if (radioAid != null)
			{
				RadioAidRendering.RenderRadioAidSymbol(context, radioAid, bounds, chartRenderer);
			}
			else if (pass != null)
			{
				RenderMountainPassSymbol(context, pass, bounds, pass.HasAngle ? pass.AngleInDegrees - rotation : float.NaN);
			}
			else
			{
				context.DrawEllipse(bounds, null, context.ConfigureSharedPen(ColorUtility.Gray, bounds.Width * 0.1f));
			}
		}

		/// <summary>
		/// Fits the icon into the given rectangle. The size is divided by the 6-mm reference,
		/// multiplied by the bounds height, and the result is centred in the bounds. Example: a
		/// symbol half the reference size in a 40-px-high box becomes 20 px wide and starts 10 px
		/// in from each side.
		/// </summary>
		public static void DrawScaledWaypointIconInsideBounds(DrawingContext graphics, Waypoint waypoint, Rectangle bounds, ChartRenderer chartRenderer)
		{
			// This size is used for scaling - so the icons will render larger or smaller
			// depending on how big they will be in the waypoint dialog.

			float pseudoMapScale = ScaledRendering.MM(6);

			Aerodrome aerodrome = waypoint as Aerodrome;
			VisualReportingPoint reportingPoint = waypoint as VisualReportingPoint;
			UserWaypoint userWaypoint = waypoint as UserWaypoint;
			Town town = waypoint as Town;
			RadioAid radioAid = waypoint as RadioAid;
			MountainPass pass = waypoint as MountainPass;

			if (aerodrome != null)
			{
				// Aerodromes are sized as at scale 500000 and then reduced to 92% of the fitted
				// size.
				float size = AirfieldSymbolRendering.GetAirfieldSizePixels(aerodrome, 500000);

				size = size / pseudoMapScale * bounds.Height;
				size *= 0.92f;

				// Rectangle.Round snaps the centred square's position and size to whole pixels
				// before drawing.
				bounds = Rectangle.Round(new RectangleF(bounds.X + bounds.Width / 2 - size / 2, bounds.Y + bounds.Height / 2 - size / 2, size, size));
				AirfieldSymbolRendering.RenderAirfieldSymbol(graphics, aerodrome, chartRenderer, bounds, true, true, 0);
			
			}
			else if (reportingPoint != null)
			{
				float size = GetReportingPointSizePixels(reportingPoint.Type);

				size = size / pseudoMapScale * bounds.Height;

				bounds = Rectangle.Round(new RectangleF(bounds.X + bounds.Width / 2 - size / 2, bounds.Y + bounds.Height / 2 - size / 2, size, size));
				DrawReportingPointSymbol(graphics, bounds, reportingPoint.Type, reportingPoint.Flags, chartRenderer);
			}
			else if (userWaypoint != null)
			{
				float size = GetUserWaypointSizePixels(userWaypoint);

				size = size / pseudoMapScale * bounds.Height;

				bounds = Rectangle.Round(new RectangleF(bounds.X + bounds.Width / 2 - size / 2, bounds.Y + bounds.Height / 2 - size / 2, size, size));
				DrawUserWaypoint(graphics, bounds, userWaypoint.Symbol);
			}
			else if (town != null)
			{
				float size = GetTownWaypointSizePixels(town);

				size = size / pseudoMapScale * bounds.Height;

				bounds = Rectangle.Round(new RectangleF(bounds.X + bounds.Width / 2 - size / 2, bounds.Y + bounds.Height / 2 - size / 2, size, size));
				RenderTownSymbol(graphics, town, bounds, chartRenderer);
			}
			else if (radioAid != null)
			{
				float size = RadioAidRendering.GetRadioAidSize(radioAid);

				size = size / pseudoMapScale * bounds.Height;

				bounds = Rectangle.Round(new RectangleF(bounds.X + bounds.Width / 2 - size / 2, bounds.Y + bounds.Height / 2 - size / 2, size, size));
				RadioAidRendering.RenderRadioAidSymbol(graphics, radioAid, bounds, chartRenderer);
			}
			else if (pass != null)
			{
				float size = GetMountainPassSizePixels(pass);

				size = size / pseudoMapScale * bounds.Height;

				bounds = Rectangle.Round(new RectangleF(bounds.X + bounds.Width / 2 - size / 2, bounds.Y + bounds.Height / 2 - size / 2, size, size));
				// No map rotation applies here, so an angled pass is drawn at its raw bearing.
				RenderMountainPassSymbol(graphics, pass, bounds, pass.HasAngle ? pass.AngleInDegrees : float.NaN);
			}
			else
			{
				float size = ScaledRendering.MM(2.5f);

				size = size / pseudoMapScale * bounds.Height;

				bounds = Rectangle.Round(new RectangleF(bounds.X + bounds.Width / 2 - size / 2, bounds.Y + bounds.Height / 2 - size / 2, size, size));
				// The fallback outline is 10% of the fitted size, matching the grey ring in
				// DrawWaypointSymbol.
				graphics.DrawEllipse(bounds, null, graphics.ConfigureSharedPen(ColorUtility.Gray, size * 0.1f));
			}
		}
		#endregion

		#region Spot elevations
		/// <summary>
		/// The list entry at EntityIndex must be a SpotElevation, because the cast below requires
		/// it. The run grows over the following entries while they are spot elevations. The j &lt;
		/// Count − 1 bound means the list's last entry never joins the run. Sorting highest first
		/// lets taller points claim their space before lower ones are tested.
		/// </summary>
		public static void RenderSpotElevations(RenderEntityEventArgs e, float waypointScale, ChartRenderer chartRenderer)
		{
			// Sort the next chunk of spot elevations by descending elevation
			int index = e.EntityIndex;

			for (int j = e.EntityIndex + 1; j < e.RenderList.Count - 1; j++)
			{
				if (!(e.RenderList[j] is SpotElevation))
					break;

				index = j;
			}

			// Example: if EntityIndex is 10 and the run ends at index 14, total is 5, and entries
			// 10 through 14 are sorted in place.
			int total = index - e.EntityIndex + 1;
			e.RenderList.Sort(e.EntityIndex, total, new SpotEntityComparer());

			// Skip spot elevations that are within 25mm of one already rendered

			// rendered points span
			PointF[] pointsArray = e.RenderingEnvironment.PointFArrayCache.Rent(total);
			Span<PointF> pointsSpan = new Span<PointF>(pointsArray, 0, total);
			pointsSpan.Fill(PointF.Empty);
			// The spacing limit is 25 mm in pixels, truncated to an integer.
			int minimumDist = (int)ScaledRendering.MM(25);

			for (int u = 0; u < total; u++)
			{
				SpotElevation elevation = (SpotElevation)e.RenderList[u + e.EntityIndex];
				PointF point = e.Projection.WorldToLocalPlatform(elevation.Position);

				// Slot u is filled only when the point is actually drawn. Skipped points therefore
				// never block the lower points after them.
				if (PointIsSufficientlyAwayFromAlreadyRenderedSpotElevations(pointsSpan, point, minimumDist))
				{
					RenderSpotElevation(e.Context, e.Projection, point, e.LabelContext, elevation, waypointScale, chartRenderer);
					pointsSpan[u] = point;
				}
			}

			// The array goes back to the cache only after the loop, because the span reads from it
			// until then.
			e.RenderingEnvironment.PointFArrayCache.Return(pointsArray);
		}

		/// <summary>
		/// The comparison is reversed, y compared with x, so the order is descending. Compare(3000
		/// ft, 2000 ft) returns 2000.CompareTo(3000), which is negative, so the 3000-ft point comes
		/// first. Any entry that is not a SpotElevation makes the cast throw.
		/// </summary>
		private class SpotEntityComparer : IComparer<Entity>
		{
			public int Compare(Entity x, Entity y)
			{
				SpotElevation a = (SpotElevation)x;
				return ((SpotElevation)y).ElevationFeet.CompareTo(a.ElevationFeet);
			}
		}

		/// <summary>
		/// Returns false as soon as any drawn point lies closer than the threshold. Empty slots are
		/// ignored. A cheap square test, with strict bounds on each side, runs first, so the
		/// distance is calculated only inside it.
		/// </summary>
		private static bool PointIsSufficientlyAwayFromAlreadyRenderedSpotElevations(Span<PointF> renderedAtPoints, PointF point, int thresholdDistance)
		{
			foreach (var spotElevationPosition in renderedAtPoints)
			{
				if (spotElevationPosition.IsEmpty)
				{
					continue;
				}

				// Example: with a threshold of 90 and an earlier point at (100,100), a new point
				// at (150,150) passes the square test. Its distance is about 70.7, which is under
				// 90, so it is rejected.
				if (point.X < spotElevationPosition.X + thresholdDistance && point.X > spotElevationPosition.X - thresholdDistance && point.Y < spotElevationPosition.Y + thresholdDistance && point.Y > spotElevationPosition.Y - thresholdDistance && PolygonUtilities.CalculateDistance(spotElevationPosition, point) < thresholdDistance)
					return false;
			}
			return true;
		}

		/// <summary>
		/// The dot diameter is 1 mm times waypointScale. The label style is always requested with
		/// printing set to false. The input point is returned unchanged.
		/// </summary>
		private static PointF RenderSpotElevation(DrawingContext context, PortableProjection projection, PointF point, LabelContext labelContext, SpotElevation spotElevation, float waypointScale, ChartRenderer chartRenderer)
		{
			float size = GetSpotElevationSizePixels() * waypointScale;
			RectangleF rect = DrawSpotElevation(context, point, size, chartRenderer);

			PelroZoLabelStyle style = chartRenderer.GetEntityLabelStyle(spotElevation, projection.Scale, false);

			if (!style.IsEmpty)
			{
                // The label is the formatted elevation. At scales of 250000 or less, a named point
                // puts its name on the line above it.
                string text = FormattingOptions.Default.FormatVerticalDistance((double)spotElevation.ElevationFeet);

				// Named spot elevations show their name when zoomed in
				if (projection.Scale <= 250000 && spotElevation.Name != null)
					text = spotElevation.Name + Environment.NewLine + text;

				// The float dot rectangle is rounded to whole pixels to anchor the label.
				labelContext.AddLabel(new MapRequestedLabel(text, style, MapLabelAlignmentStrategy.CreatePoint(Rectangle.Round(rect))));
			}

			return point;

		}

		/// <summary>
		/// Draws a filled circle with no outline, centred on the point, in the chart renderer's
		/// spot elevation colour. It returns the circle's bounds so the caller can anchor a label
		/// to them.
		/// </summary>
		public static RectangleF DrawSpotElevation(DrawingContext context, PointF point, float size, ChartRenderer chartRenderer)
		{
			RectangleF bounds = new RectangleF(point.X - size / 2, point.Y - size / 2, size, size);
			PelroZoSolidBrush brush = context.ConfigureSharedBrush(chartRenderer.SpotElevationColor);
			context.DrawEllipse(bounds, brush, null);

			return bounds;
		}
		#endregion
	}
}
