/*
 * Draws aircraft symbols and a ticked trajectory line onto a DrawingContext. DrawPlanAircraft and
 * DrawProfileAircraft work out a symbol radius and two pens from AircraftDisplayOptions, then pick
 * a per-type routine by AircraftSymbolType and finish with a small centre dot. Each routine builds
 * a polygon whose vertices are given as a fraction of the radius plus an angle offset from the
 * heading, and hands it to DrawOrFillPolygon. Every stroke is laid down twice, first with the wide
 * fill-colour pen and then with the thin outline pen. The only state touched outside the arguments
 * is the shadow layer on graphics.Paint, which DrawOrFillPolygon sets and clears within one call.
 */
using System;
using System.Drawing;
using Garvelix.Aviation;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Navigation
{
	/// <summary>
	/// Stateless drawing helpers. Callers pass in every pen, colour and option, so the methods can
	/// be called in any order.
	/// </summary>
	internal static class AircraftRendering
	{
		/// <summary>
		/// Nineteen colours, each built by ColorUtility.FromArgb from three channel values in the
		/// 0–255 range. Nothing in this class reads the array.
		/// </summary>
		public static readonly System.Drawing.Color[] ExampleColors = new Color[] {
			ColorUtility.FromArgb(0,0,0),
			ColorUtility.FromArgb(255,255,255),
			ColorUtility.FromArgb(128,128,128),
			ColorUtility.FromArgb(211,211,211),
			ColorUtility.FromArgb(0,0,139),
			ColorUtility.FromArgb(0,0,255),
			ColorUtility.FromArgb(0,191,255),
			ColorUtility.FromArgb(0,255,255),
			ColorUtility.FromArgb(255,0,255),
			ColorUtility.FromArgb(255,20,147),
			ColorUtility.FromArgb(128,0,128),
			ColorUtility.FromArgb(128,0,0),
			ColorUtility.FromArgb(255,0,0),
			ColorUtility.FromArgb(210,105,30),
			ColorUtility.FromArgb(255,165,0),
			ColorUtility.FromArgb(255,255,0),
			ColorUtility.FromArgb(0,255,0),
			ColorUtility.FromArgb(0,128,0),
			ColorUtility.FromArgb(128,128,0),
		};
		/// <summary>
		/// Draws one aircraft symbol centred on point and rotated by heading, which is in degrees.
		/// A NaN heading draws a plain circle instead of a shaped symbol, whatever the symbol type.
		/// </summary>
		public static void DrawPlanAircraft(DrawingContext graphics, AircraftSymbolType symbol, AircraftDisplayOptions options, PointF point, float heading) {
			// J is the symbol radius: the value ScaledRendering.MM returns for the configured
			// size, halved. Every shape below scales its vertices from J, and some reach past it
			// (the helicopter tail goes to 1.22 × J).
			float J = ScaledRendering.MM(options.SymbolSizeMM) / 2f;
			// The outline width is J/12, capped at ScaledRendering.MM(0.25f) and never below 1.
			// For any J of 12 or less the result is 1, because the min cannot exceed J/12 ≤ 1.
			// With J = 24 it is 2, unless the cap is smaller.
			float f = Math.Max(Math.Min(J / 12f, ScaledRendering.MM(0.25f)), 1f);
			// This thin outline pen is passed on as blackPen. Each stroke with it is drawn last,
			// so it sits on top.
			PelroZoPen pen = new PelroZoPen(options.OutlineColor, f);
			// The fill-colour pen is 2.5 times wider and is passed on as yellowPen. It is drawn
			// first, so it shows as a border of the fill colour on both sides of the thin outline.
			PelroZoPen pen2 = new PelroZoPen(options.FillColor, f*2.5f);
			// The NaN check runs before the symbol dispatch, so a symbol with no known heading,
			// including a balloon, always becomes a circle of radius J.
			if (float.IsNaN(heading)) {
				// The wide fill pen goes first and the outline pen over it, which is the same
				// two-pass order the shaped symbols use.
				graphics.DrawEllipse(new RectangleF(point.X - J, point.Y - J, J * 2f, J * 2f), null, pen2);
				graphics.DrawEllipse(new RectangleF(point.X - J, point.Y - J, J * 2f, J * 2f), null, pen);
			} else if (symbol == AircraftSymbolType.Helicopter) {
				// Each branch passes the same radius, pens and fill and shadow options. Only the
				// shape routine differs.
				DrawPlanHelicopter(graphics, point, heading, J, pen, pen2, options.SolidFill, options.ShadowDetails, options.ShadowColor);
			} else if (symbol == AircraftSymbolType.Glider) {
				DrawPlanGlider(graphics, point, heading, J, pen, pen2, options.SolidFill, options.ShadowDetails, options.ShadowColor);
			} else if (symbol == AircraftSymbolType.Microlight) {
				DrawPlanMicrolight(graphics, point, heading, J, pen, pen2, options.SolidFill, options.ShadowDetails, options.ShadowColor);
			} else if (symbol == AircraftSymbolType.Airliner) {
				DrawPlanAirliner(graphics, point, heading, J, pen, pen2, options.SolidFill, options.ShadowDetails, options.ShadowColor);
			} else if (symbol == AircraftSymbolType.FastJet) {
				DrawPlanFastJet(graphics, point, heading, J, pen, pen2, options.SolidFill, options.ShadowDetails, options.ShadowColor);
			} else if (symbol == AircraftSymbolType.Balloon) {
				// The balloon gets a fixed heading of 0 instead of heading, so it is never
				// rotated.
				DrawBalloon(graphics, point, 0, J, pen, pen2, options.SolidFill, options.ShadowDetails, options.ShadowColor);
			} else {
				// Any symbol type not matched above, including ones with no plan routine of their
				// own, is drawn as the aeroplane shape.
				DrawPlanAeroplane(graphics, point, heading, J, pen, pen2, options.SolidFill, options.ShadowDetails, options.ShadowColor);
			}
			// The centre dot's diameter is J/7.5. For example, J = 15 gives a 2-pixel dot centred
			// on point.
			float E = J / 7.5f;
			PelroZoBrush brush = new PelroZoSolidBrush(options.OutlineColor);
			PelroZoPen pen3 = new PelroZoPen(options.FillColor);
			// The dot is filled with the outline colour and edged with a default-width pen in the
			// fill colour, the reverse of the symbol's own colouring, so it stands out on top of
			// the shape.
			graphics.DrawEllipse(new RectangleF(point.X - E / 2f, point.Y - E / 2f, E, E), brush, pen3);
		}
		/// <summary>
		/// Draws two outlines from the balloon polygon builders, then two connecting lines on each
		/// side. Both the plan and the profile entry points call it with heading 0.
		/// </summary>
		private static void DrawBalloon(DrawingContext graphics, PointF point, float heading, float radius, PelroZoPen blackPen, PelroZoPen yellowPen, bool solid, RectangleF shadowDetails, System.Drawing.Color shadowColor) {
			// The first outline lies between 0.45 and 0.63 of the radius. The second, drawn next,
			// lies between 0.83 and 1.0 of the radius near the 180° offset.
			DrawOrFillPolygon(graphics, GetBalloonPolygon1(point, heading, radius), blackPen, yellowPen, solid, shadowDetails, shadowColor);
			DrawOrFillPolygon(graphics, GetBalloonPolygon2(point, heading, radius), blackPen, yellowPen, solid, shadowDetails, shadowColor);
			// This line runs from 0.62 × radius at +166.3° to 0.83 × radius at +171.9°, close to
			// the end vertices of the two outlines (0.62 at 166.5°, 0.83 at 172.1°), so it joins
			// them. It is drawn with the fill pen first, then repeated with the outline pen.
			graphics.DrawLine(yellowPen, PolygonUtilities.GetCirclePoint(point, radius * 0.62f, heading + 166.3), PolygonUtilities.GetCirclePoint(point, radius * 0.83f, heading + 171.9));
			graphics.DrawLine(blackPen, PolygonUtilities.GetCirclePoint(point, radius * 0.62f, heading + 166.3), PolygonUtilities.GetCirclePoint(point, radius * 0.83f, heading + 171.9));
			// This is the mirror of the line above, at negative offsets, drawn in the same
			// fill-then-outline order.
			graphics.DrawLine(yellowPen, PolygonUtilities.GetCirclePoint(point, radius * 0.83f, heading - 171.9), PolygonUtilities.GetCirclePoint(point, radius * 0.62f, heading - 166.3));
			graphics.DrawLine(blackPen, PolygonUtilities.GetCirclePoint(point, radius * 0.83f, heading - 171.9), PolygonUtilities.GetCirclePoint(point, radius * 0.62f, heading - 166.3));
		}
		/// <summary>
		/// Draws a drone polygon and four short separate segments around it at 1.11–1.13 × radius.
		/// Those segments sit outside the polygon, whose farthest vertex is at 0.8 × radius.
		/// </summary>
		public static void DrawPlanDrone(DrawingContext graphics, PointF middle, float angle, float radius, PelroZoPen blackPen, PelroZoPen yellowPen, bool solid, RectangleF shadowDetails, System.Drawing.Color shadowColor) {
			DrawOrFillPolygon(graphics, GetDronePlanPolygon(middle, angle, radius), blackPen, yellowPen, solid, shadowDetails, shadowColor);
			// The fill pen is iterated first and the outline pen second, so the thin outline ends
			// up on top of the wide border for every segment.
			foreach (PelroZoPen pen in new PelroZoPen[] {
				yellowPen,
				blackPen
			}) {
				// Each segment spans about 50° of arc in one quadrant. The four are mirror pairs
				// across the heading axis, for example +18.8° to +70.3° and −70.3° to −18.8°.
				graphics.DrawLine(pen, PolygonUtilities.GetCirclePoint(middle, radius * 1.11f, angle + 18.8), PolygonUtilities.GetCirclePoint(middle, radius * 1.13f, angle + 70.3));
				graphics.DrawLine(pen, PolygonUtilities.GetCirclePoint(middle, radius * 1.12f, angle + 108.6), PolygonUtilities.GetCirclePoint(middle, radius * 1.12f, angle + 161.3));
				graphics.DrawLine(pen, PolygonUtilities.GetCirclePoint(middle, radius * 1.12f, angle - 161.3), PolygonUtilities.GetCirclePoint(middle, radius * 1.12f, angle - 108.6));
				graphics.DrawLine(pen, PolygonUtilities.GetCirclePoint(middle, radius * 1.13f, angle - 70.3), PolygonUtilities.GetCirclePoint(middle, radius * 1.11f, angle - 18.8));
			}
		}
		/// <summary>
		/// Draws the helicopter body polygon at the full radius and then a circle around the
		/// centre.
		/// </summary>
		private static void DrawPlanHelicopter(DrawingContext graphics, PointF point, float heading, float radius, PelroZoPen blackPen, PelroZoPen yellowPen, bool solid, RectangleF shadowDetails, System.Drawing.Color shadowColor) {
			DrawOrFillPolygon(graphics, GetHelicopterPlanPolygon(point, heading, radius), blackPen, yellowPen, solid, shadowDetails, shadowColor);
			// The radius is shrunk only after the polygon has been built, so the body keeps full
			// size and only the circle is 0.7 × radius. For example, radius 20 gives a circle of
			// radius 14.
			radius *= 0.7f;
			RectangleF rect = new RectangleF(point.X - radius, point.Y - radius, radius * 2f, radius * 2f);
			// The circle is stroked with no brush, fill pen first and outline second, so its
			// inside stays transparent over the body.
			graphics.DrawEllipse(rect, null, yellowPen);
			graphics.DrawEllipse(rect, null, blackPen);
		}
		/// <summary>
		/// The aeroplane symbol is a single polygon. All its detail lives in
		/// GetAeroplanePlanPolygon.
		/// </summary>
		private static void DrawPlanAeroplane(DrawingContext graphics, PointF point, float heading, float radius, PelroZoPen blackPen, PelroZoPen yellowPen, bool solid, RectangleF shadowDetails, System.Drawing.Color shadowColor) {
			DrawOrFillPolygon(graphics, GetAeroplanePlanPolygon(point, heading, radius), blackPen, yellowPen, solid, shadowDetails, shadowColor);
		}
		private static void DrawPlanAirliner(DrawingContext graphics, PointF point, float heading, float radius, PelroZoPen blackPen, PelroZoPen yellowPen, bool solid, RectangleF shadowDetails, System.Drawing.Color shadowColor) {
			DrawOrFillPolygon(graphics, GetAirlinerPlanPolygon(point, heading, radius), blackPen, yellowPen, solid, shadowDetails, shadowColor);
		}
		/// <summary>
		/// Draws the fast-jet outline, then two open polylines inside it that mirror each other
		/// across the heading axis.
		/// </summary>
		private static void DrawPlanFastJet(DrawingContext graphics, PointF middle, float angle, float radius, PelroZoPen blackPen, PelroZoPen yellowPen, bool solid, RectangleF shadowDetails, System.Drawing.Color shadowColor) {
			DrawOrFillPolygon(graphics, GetFastJetPlanPolygon(middle, angle, radius), blackPen, yellowPen, solid, shadowDetails, shadowColor);
			// The same fill-then-outline pen order as for the drone, so the outline is drawn over
			// the wide border.
			foreach (PelroZoPen pen in new PelroZoPen[] {
				yellowPen,
				blackPen
			}) {
				// DrawLines leaves the path open. The polyline starts at 0.71 × radius, −118°,
				// passes close to the centre (0.11 × radius) and ends at 0.34 × radius, −1.6°,
				// just left of the heading axis.
				graphics.DrawLines(pen, new PointF[] {
				PolygonUtilities.GetCirclePoint(middle, radius * 0.71f, angle - 118),
				PolygonUtilities.GetCirclePoint(middle, radius * 0.32f, angle - 157.2),
				PolygonUtilities.GetCirclePoint(middle, radius * 0.11f, angle - 74.1),
				PolygonUtilities.GetCirclePoint(middle, radius * 0.38f, angle - 14.1),
				PolygonUtilities.GetCirclePoint(middle, radius * 0.37f, angle - 7.2),
				PolygonUtilities.GetCirclePoint(middle, radius * 0.34f, angle - 1.6)
			});
				// This is the mirror of the previous polyline, listed in reverse, so it starts
				// just right of the axis at +1.6° and ends at +118°.
				graphics.DrawLines(pen, new PointF[] {
				PolygonUtilities.GetCirclePoint(middle, radius * 0.34f, angle + 1.6),
				PolygonUtilities.GetCirclePoint(middle, radius * 0.37f, angle + 7.2),
				PolygonUtilities.GetCirclePoint(middle, radius * 0.38f, angle + 14.1),
				PolygonUtilities.GetCirclePoint(middle, radius * 0.11f, angle + 74.1),
				PolygonUtilities.GetCirclePoint(middle, radius * 0.32f, angle + 157.2),
				PolygonUtilities.GetCirclePoint(middle, radius * 0.71f, angle + 118)
			});
			}
		}
		/// <summary>
		/// The glider symbol is a single polygon built by GetGliderPlanPolygon.
		/// </summary>
		private static void DrawPlanGlider(DrawingContext graphics, PointF point, float heading, float radius, PelroZoPen blackPen, PelroZoPen yellowPen, bool solid, RectangleF shadowDetails, System.Drawing.Color shadowColor) {
			DrawOrFillPolygon(graphics, GetGliderPlanPolygon(point, heading, radius), blackPen, yellowPen, solid, shadowDetails, shadowColor);
		}
		/// <summary>
		/// The microlight symbol is a single polygon built by GetMicrolightPlanPolygon.
		/// </summary>
		private static void DrawPlanMicrolight(DrawingContext graphics, PointF point, float heading, float radius, PelroZoPen blackPen, PelroZoPen yellowPen, bool solid, RectangleF shadowDetails, System.Drawing.Color shadowColor) {
			DrawOrFillPolygon(graphics, GetMicrolightPlanPolygon(point, heading, radius), blackPen, yellowPen, solid, shadowDetails, shadowColor);
		}
		/// <summary>
		/// Draws a symbol in profile at the given angle. Unlike the plan version it has no NaN
		/// branch, and Airliner and FastJet have no profile shape of their own, so they fall
		/// through to the aeroplane profile.
		/// </summary>
		public static void DrawProfileAircraft(DrawingContext graphics, AircraftSymbolType symbol, AircraftDisplayOptions options, PointF point, float angle) {
			// Here the radius comes from DotsPerInch rather than millimetres. If DotsPerInch were
			// 160 and the size 0.25 inches, then 160 × 1.1 × 0.25 / 2 gives J = 22.
			float J = ScaledRendering.DotsPerInch * 1.1f * options.SymbolSizeInches / 2f;
			// The pen width rule is the same as in the plan view: J/12, capped at the 0.25 mm
			// width and never below 1.
			float f = Math.Max(Math.Min(J / 12f, ScaledRendering.MM(0.25f)), 1f);
			PelroZoPen pen = new PelroZoPen(options.OutlineColor, f);
			PelroZoPen pen2 = new PelroZoPen(options.FillColor, f*2.5f);
			if (symbol == AircraftSymbolType.Helicopter) {
				DrawProfileHelicopter(graphics, point, angle, J, pen, pen2, options.SolidFill, options.ShadowDetails, options.ShadowColor);
			} else if (symbol == AircraftSymbolType.Glider) {
				DrawProfileGlider(graphics, point, angle, J, pen, pen2, options.SolidFill, options.ShadowDetails, options.ShadowColor);
			} else if (symbol == AircraftSymbolType.Microlight) {
				DrawProfileMicrolight(graphics, point, angle, J, pen, pen2, options.SolidFill, options.ShadowDetails, options.ShadowColor);
			} else if (symbol == AircraftSymbolType.Balloon) {
				// As in the plan view, the balloon ignores the angle argument and always gets 0.
				DrawBalloon(graphics, point, 0, J, pen, pen2, options.SolidFill, options.ShadowDetails, options.ShadowColor);
			} else {
				DrawProfileAeroplane(graphics, point, angle, J, pen, pen2, options.SolidFill, options.ShadowDetails, options.ShadowColor);
			}
			// The centre dot is smaller here: J/10 instead of J/7.5. With J = 22 it is 2.2 pixels
			// across.
			float E = J / 10f;
			PelroZoBrush brush = new PelroZoSolidBrush(options.OutlineColor);
			// The dot's edge pen is explicitly 1 wide.
			PelroZoPen pen3 = new PelroZoPen(options.FillColor, 1);
			graphics.DrawEllipse(new RectangleF(point.X - E / 2f, point.Y - E / 2f, E, E), brush, pen3);
		}
		/// <summary>
		/// Each profile routine subtracts 90° from the angle before building its polygon, so an
		/// angle of 90 is passed to the polygon builder as 0.
		/// </summary>
		private static void DrawProfileGlider(DrawingContext graphics, PointF point, float angle, float planeRadius, PelroZoPen blackPen, PelroZoPen yellowPen, bool solid, RectangleF shadowDetails, System.Drawing.Color shadowColor) {
			DrawOrFillPolygon(graphics, GetGliderProfilePolygon(point, (float)angle - 90f, planeRadius), blackPen, yellowPen, solid, shadowDetails, shadowColor);
		}
		private static void DrawProfileHelicopter(DrawingContext graphics, PointF point, float angle, float planeRadius, PelroZoPen blackPen, PelroZoPen yellowPen, bool solid, RectangleF shadowDetails, System.Drawing.Color shadowColor) {
			DrawOrFillPolygon(graphics, GetHelicopterProfilePolygon(point, (float)angle - 90f, planeRadius), blackPen, yellowPen, solid, shadowDetails, shadowColor);
			// This extra straight line is drawn only with the outline pen, with no fill-colour
			// border under it. It runs between 0.79 × radius at −162° and 0.9 × radius at −16°
			// relative to the shifted angle.
			graphics.DrawLine(blackPen, GetCirclePoint(point, planeRadius * 0.79f, angle - 90f - 72f), GetCirclePoint(point, planeRadius * 0.9f, angle - 90f + 74f));
		}
		private static void DrawProfileMicrolight(DrawingContext graphics, PointF point, float angle, float planeRadius, PelroZoPen blackPen, PelroZoPen yellowPen, bool solid, RectangleF shadowDetails, System.Drawing.Color shadowColor) {
			// The microlight profile polygon is built at 0.75 of the radius, while the line below
			// uses the unscaled planeRadius.
			DrawOrFillPolygon(graphics, GetMicrolightProfilePolygon(point, (float)angle - 90f, planeRadius * 0.75f), blackPen, yellowPen, solid, shadowDetails, shadowColor);
			// A new pen twice as thick as the outline is assigned to the local parameter. The
			// caller's pen object is not modified, and the wider pen is used only for the line
			// that follows.
			blackPen = new PelroZoPen(blackPen.Color, blackPen.Thickness * 2);
			graphics.DrawLine(blackPen, GetCirclePoint(point, planeRadius * 0.57f, angle - 90f - 68f), GetCirclePoint(point, planeRadius * 0.71f, angle - 90f - 124f));
		}
		private static void DrawProfileAeroplane(DrawingContext graphics, PointF point, float angle, float planeRadius, PelroZoPen blackPen, PelroZoPen yellowPen, bool solid, RectangleF shadowDetails, System.Drawing.Color shadowColor) {
			DrawOrFillPolygon(graphics, GetAeroplaneProfilePolygon(point, (float)angle - 90f, planeRadius), blackPen, yellowPen, solid, shadowDetails, shadowColor);
		}
		/// <summary>
		/// Draws a closed polygon in one of two styles and always finishes with the thin outline on
		/// top. When solid is false the shape gets only the wide fill-colour stroke; when it is
		/// true the shape is filled, optionally with a shadow, and no wide stroke is drawn.
		/// </summary>
		private static void DrawOrFillPolygon(DrawingContext graphics, PointF[] polygon, PelroZoPen blackPen, PelroZoPen yellowPen, bool solid, RectangleF shadowDetails, System.Drawing.Color shadowColor) {
			// Without a solid fill, the wide fill-colour pen outlines the shape and leaves its
			// inside transparent. The outline pen then goes down the middle of that stroke.
			if (!solid) {
				graphics.DrawPolygon(polygon, null, yellowPen);
			} else {
				// The fill colour is taken from the wide pen, so the solid interior and the
				// non-solid border use the same colour.
				PelroZoBrush solidColour = new PelroZoSolidBrush(yellowPen.Color);
				// shadowDetails is read field by field instead of as a rectangle. Width is the
				// blur radius and X and Y are the offsets. An empty rectangle skips the shadow
				// pass entirely.
				if (!shadowDetails.IsEmpty) {
					Android.Graphics.Color shadowAndroidColor = shadowColor.ToAndroidColor();
					float shadowRadius = shadowDetails.Width;
					float shadowDX = shadowDetails.X;
					float shadowDY = shadowDetails.Y;
					// The Android shadow layer is set on graphics.Paint just for this extra fill
					// in shadowColor. The normal fill drawn afterwards covers that polygon, so
					// mainly the offset, blurred shadow stays visible around the shape.
					graphics.Paint.SetShadowLayer(shadowRadius, shadowDX, shadowDY, shadowAndroidColor);
					graphics.DrawPolygon(polygon, new PelroZoSolidBrush(shadowColor), null);
					// The shadow layer is cleared before the real fill and the outline, so neither
					// of them casts a second shadow.
					graphics.Paint.ClearShadowLayer();
				}
				graphics.DrawPolygon(polygon, solidColour, null);
			}
			// This outline pass runs in both branches, so every symbol edge ends with the thin
			// outline-colour stroke.
			graphics.DrawPolygon(polygon, null, blackPen);
		}
		/// <summary>
		/// Returns the point at radius from centrePoint along a bearing given in degrees. It
		/// measures clockwise from straight up on a screen whose y grows downward: 0° gives the
		/// point directly above and 90° gives the point to the right.
		/// </summary>
		public static PointF GetCirclePoint(PointF centrePoint, double radius, double radial) {
			// The bearing is converted from degrees to radians by multiplying by π/180.
			radial *= 0.017453292519943295;
			// Y subtracts cos·radius, so that 0° moves up the screen. For example, centre (10,
			// 10), radius 5 and bearing 90° give roughly (15, 10), and bearing 0° gives (10, 5).
			double num = (double)centrePoint.Y - Math.Cos(radial) * radius;
			return new PointF((float)((double)centrePoint.X + Math.Sin(radial) * radius), (float)num);
		}
		/// <summary>
		/// Draws a line from position to the last point in points, with a short crossing tick at
		/// every point. It draws nothing when that distance is under the 10 mm length.
		/// </summary>
		public static void DrawTrajectoryPoints(DrawingContext context, AircraftDisplayOptions options, PointF position, PointF[] points, float thickness) {
			// Only the last element decides the line's end and direction. An empty array makes
			// this index −1 and throws IndexOutOfRangeException.
			PointF lastPoint = points[points.Length - 1];
			if (PolygonUtilities.CalculateDistance(position, lastPoint) >= ScaledRendering.MM(10f)) {
				// One direction, from position to the last point, is used for every tick. Points
				// that do not lie on that line still get ticks at that same orientation.
				double angle = PolygonUtilities.GetAngleBetween(position, lastPoint);
				// The Android Path is disposed when the using block ends, after both draw calls
				// have used it.
				using (Android.Graphics.Path path = new Android.Graphics.Path()) {
					path.AddLineSegment(position, lastPoint);
					// Each tick extends three times thickness to either side of its point. With
					// thickness 2 that is 6 each way, so each tick is 12 long.
					float pointThickness = thickness * 3;
					foreach (PointF point in points) {
						// The tick ends are placed 90° either side of the line's angle through the
						// point, and each tick is added as its own segment in the same path as the
						// main line.
						path.AddLineSegment(GetCirclePoint(point, pointThickness, angle - 90d), GetCirclePoint(point, pointThickness, angle + 90));
					}
					// The path is stroked twice: first black at double width, then white at the
					// given width on top. The result is a white line with a black edge, and
					// RoundEnds rounds the segment tips on both passes.
					context.DrawPath(path, null, new PelroZoPen(ColorUtility.Black, thickness * 2) {RoundEnds = true});
					context.DrawPath(path, null, new PelroZoPen(ColorUtility.White, thickness) {RoundEnds = true});
				}
			}
		}
		/// <summary>
		/// Each vertex is placed at a fraction of radius and an angle offset from the heading. The
		/// list runs from just right of the heading (+1°) round the right side and back from the
		/// left side (−1°), so every vertex has a mirror partner across the heading axis.
		/// </summary>
		private static PointF[] GetMicrolightPlanPolygon(PointF middle, float angle, float radius) {
			return new PointF[] {
			PolygonUtilities.GetCirclePoint(middle, radius * 0.35f, angle + 1),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.34f, angle + 3),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.3f, angle + 8.6),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.22f, angle + 18.9),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.4f, angle + 79.4),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.75f, angle + 98.4),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.97f, angle + 104),
			PolygonUtilities.GetCirclePoint(middle, radius * 1f, angle + 108.5),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.91f, angle + 111.7),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.76f, angle + 114.8),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.34f, angle + 131.1),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.2f, angle + 168.9),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.21f, angle + 172.8),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.24f, angle + 173.7),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.26f, angle + 179.3),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.26f, angle - 179.3),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.24f, angle - 173.7),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.21f, angle - 172.8),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.2f, angle - 168.9),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.34f, angle - 131.1),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.76f, angle - 114.8),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.91f, angle - 111.7),
			PolygonUtilities.GetCirclePoint(middle, radius, angle - 108.5),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.97f, angle - 104),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.75f, angle - 98.4),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.4f, angle - 79.4),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.22f, angle - 18.9),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.3f, angle - 8.6),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.34f, angle - 3),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.35f, angle - 1)
			};
		}
		/// <summary>
		/// The first balloon outline: mirrored vertex pairs between 0.45 and 0.63 × radius, running
		/// from +1° to −1° with its widest point at the ±26.5–36.7° offsets. Its ±166.5° vertices
		/// are where the side lines of DrawBalloon start.
		/// </summary>
		private static PointF[] GetBalloonPolygon1(PointF middle, float angle, float radius) {
			return new PointF[] {
			PolygonUtilities.GetCirclePoint(middle, radius * 0.61f, angle + 1),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.61f, angle + 13.4),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.63f, angle + 26.5),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.63f, angle + 36.7),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.62f, angle + 46.8),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.6f, angle + 59),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.58f, angle + 66.9),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.54f, angle + 74.8),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.45f, angle + 93.5),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.54f, angle + 163.8),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.62f, angle + 166.5),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.62f, angle - 166.5),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.54f, angle - 163.8),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.45f, angle - 93.5),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.54f, angle - 74.8),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.58f, angle - 66.9),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.6f, angle - 59),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.62f, angle - 46.8),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.63f, angle - 36.7),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.63f, angle - 26.5),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.61f, angle - 13.4),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.61f, angle - 1)
			};
		}
		/// <summary>
		/// The second balloon outline: a small shape between 0.83 and 1.0 × radius, lying entirely
		/// within about 10° of the 180° offset and mirrored across the axis.
		/// </summary>
		private static PointF[] GetBalloonPolygon2(PointF middle, float angle, float radius) {
			return new PointF[] {
			PolygonUtilities.GetCirclePoint(middle, radius * 0.83f, angle + 172.1),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.85f, angle + 169.8),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.85f, angle + 171.5),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.99f, angle + 172.5),
			PolygonUtilities.GetCirclePoint(middle, radius * 1f, angle + 173.7),
			PolygonUtilities.GetCirclePoint(middle, radius * 1f, angle - 173.7),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.99f, angle - 172.5),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.85f, angle - 171.5),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.85f, angle - 169.8),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.83f, angle - 172.1)
			};
		}
		/// <summary>
		/// Profile vertices are not mirrored: the offsets wander both ways round the circle,
		/// because a side shape has no left/right symmetry. This builder uses the local
		/// GetCirclePoint, and the caller passes in the angle already reduced by 90° and a radius
		/// already scaled to 0.75.
		/// </summary>
		private static PointF[] GetMicrolightProfilePolygon(PointF middle, float angle, float radius) {
			return new PointF[] {
			GetCirclePoint(middle, radius * 0.43f, angle + 81),
			GetCirclePoint(middle, radius * 0.78f, angle + 101),
			GetCirclePoint(middle, radius * 0.81f, angle + 103),
			GetCirclePoint(middle, radius * 0.77f, angle + 109),
			GetCirclePoint(middle, radius * 0.39f, angle + 179),
			GetCirclePoint(middle, radius * 0.46f, angle - 141),
			GetCirclePoint(middle, radius * 0.57f, angle - 120),
			GetCirclePoint(middle, radius * 0.57f, angle - 100),
			GetCirclePoint(middle, radius * 0.42f, angle - 92),
			GetCirclePoint(middle, radius * 0.52f, angle - 18),
			GetCirclePoint(middle, radius * 0.98f, angle - 55),
			GetCirclePoint(middle, radius * 0.99f, angle - 47),
			GetCirclePoint(middle, radius * 0.63f, angle + 38),
			GetCirclePoint(middle, radius * 0.5f, angle - 12),
			GetCirclePoint(middle, radius * 0.24f, angle - 58),
			GetCirclePoint(middle, radius * 0.21f, angle - 103),
			GetCirclePoint(middle, radius * 0.39f, angle + 116),
			GetCirclePoint(middle, radius * 0.41f, angle + 101)
			};
		}
		/// <summary>
		/// A mirrored outline whose farthest points reach the full radius near ±89.2°, with a
		/// narrow core that stays within about 0.3 × radius near the heading. The vertices near
		/// ±180° reach out to 0.8 × radius.
		/// </summary>
		private static PointF[] GetGliderPlanPolygon(PointF middle, float angle, float radius) {
			return new PointF[] {
			PolygonUtilities.GetCirclePoint(middle, radius * 0.3f, angle + 1.3),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.27f, angle + 4.9),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.22f, angle + 11.7),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.16f, angle + 18.8),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.12f, angle + 28),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.98f, angle + 86.5),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.99f, angle + 87.7),
			PolygonUtilities.GetCirclePoint(middle, radius, angle + 89.2),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.99f, angle + 90.8),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.96f, angle + 92.2),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.11f, angle + 148.7),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.27f, angle + 171.5),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.54f, angle + 177.9),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.61f, angle + 162.9),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.64f, angle + 162.7),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.67f, angle + 163.7),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.68f, angle + 165.7),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.68f, angle + 179.4),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.8f, angle + 179.5),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.8f, angle - 179.5),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.68f, angle - 179.4),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.68f, angle - 165.7),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.67f, angle - 163.7),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.64f, angle - 162.7),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.61f, angle - 162.9),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.54f, angle - 177.9),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.27f, angle - 171.5),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.11f, angle - 148.7),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.96f, angle - 92.2),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.99f, angle - 90.8),
			PolygonUtilities.GetCirclePoint(middle, radius, angle - 89.2),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.99f, angle - 87.7),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.98f, angle - 86.5),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.12f, angle - 28),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.16f, angle - 18.8),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.22f, angle - 11.7),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.27f, angle - 4.9),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.3f, angle - 1.3)
			};
		}
		/// <summary>
		/// An unmirrored side outline built with the local GetCirclePoint. One vertex reaches 1.05
		/// × radius, at −75°, so this shape can stick out slightly past the radius.
		/// </summary>
		private static PointF[] GetGliderProfilePolygon(PointF middle, float angle, float radius) {
			return new PointF[] {
			GetCirclePoint(middle, radius * 0.32f, angle + 71),
			GetCirclePoint(middle, radius * 0.51f, angle + 79),
			GetCirclePoint(middle, radius * 0.71f, angle + 86),
			GetCirclePoint(middle, radius * 0.86f, angle + 92),
			GetCirclePoint(middle, radius * 0.78f, angle + 96),
			GetCirclePoint(middle, radius * 0.66f, angle + 100),
			GetCirclePoint(middle, radius * 0.54f, angle + 104),
			GetCirclePoint(middle, radius * 0.28f, angle + 107),
			GetCirclePoint(middle, radius * 0.05f, angle - 174),
			GetCirclePoint(middle, radius * 0.9f, angle - 94),
			GetCirclePoint(middle, radius * 0.98f, angle - 91),
			GetCirclePoint(middle, radius * 1.05f, angle - 75),
			GetCirclePoint(middle, radius * 0.9f, angle - 72),
			GetCirclePoint(middle, radius * 0.77f, angle - 90),
			GetCirclePoint(middle, radius * 0.16f, angle - 75),
			GetCirclePoint(middle, radius * 0.13f, angle + 59)
			};
		}
		/// <summary>
		/// A mirrored outline built with the local GetCirclePoint. The vertices near ±179° go out
		/// to 1.22 × radius, so this shape extends past the radius, and past the 0.7 × radius
		/// circle that DrawPlanHelicopter adds.
		/// </summary>
		private static PointF[] GetHelicopterPlanPolygon(PointF middle, float angle, float radius) {
			return new PointF[] {
			GetCirclePoint(middle, radius * 0.51f, angle + 6),
			GetCirclePoint(middle, radius * 0.49f, angle + 13),
			GetCirclePoint(middle, radius * 0.46f, angle + 20),
			GetCirclePoint(middle, radius * 0.36f, angle + 28),
			GetCirclePoint(middle, radius * 0.26f, angle + 140),
			GetCirclePoint(middle, radius * 0.32f, angle + 154),
			GetCirclePoint(middle, radius * 0.4f, angle + 169),
			GetCirclePoint(middle, radius * 0.48f, angle + 174),
			GetCirclePoint(middle, radius * 0.93f, angle + 177),
			GetCirclePoint(middle, radius * 0.96f, angle + 166),
			GetCirclePoint(middle, radius * 1.02f, angle + 167),
			GetCirclePoint(middle, radius * 1f, angle + 178),
			GetCirclePoint(middle, radius * 1.22f, angle + 179),
			GetCirclePoint(middle, radius * 1.22f, angle - 179),
			GetCirclePoint(middle, radius * 1f, angle - 178),
			GetCirclePoint(middle, radius * 1.02f, angle - 167),
			GetCirclePoint(middle, radius * 0.96f, angle - 166),
			GetCirclePoint(middle, radius * 0.93f, angle - 177),
			GetCirclePoint(middle, radius * 0.48f, angle - 174),
			GetCirclePoint(middle, radius * 0.4f, angle - 169),
			GetCirclePoint(middle, radius * 0.32f, angle - 154),
			GetCirclePoint(middle, radius * 0.26f, angle - 140),
			GetCirclePoint(middle, radius * 0.36f, angle - 28),
			GetCirclePoint(middle, radius * 0.46f, angle - 20),
			GetCirclePoint(middle, radius * 0.49f, angle - 13),
			GetCirclePoint(middle, radius * 0.51f, angle - 6)
			};
		}
		/// <summary>
		/// An unmirrored side outline built with the local GetCirclePoint. It reaches its largest
		/// extent, 1.03 × radius, at −76°, and the profile routine adds a separate straight line
		/// across it.
		/// </summary>
		private static PointF[] GetHelicopterProfilePolygon(PointF middle, float angle, float radius) {
			return new PointF[] {
			GetCirclePoint(middle, radius * 0.23f, angle + 11),
			GetCirclePoint(middle, radius * 0.17f, angle + 36),
			GetCirclePoint(middle, radius * 0.32f, angle + 70),
			GetCirclePoint(middle, radius * 0.39f, angle + 77),
			GetCirclePoint(middle, radius * 0.45f, angle + 86),
			GetCirclePoint(middle, radius * 0.49f, angle + 93),
			GetCirclePoint(middle, radius * 0.49f, angle + 97),
			GetCirclePoint(middle, radius * 0.49f, angle + 102),
			GetCirclePoint(middle, radius * 0.45f, angle + 109),
			GetCirclePoint(middle, radius * 0.34f, angle + 120),
			GetCirclePoint(middle, radius * 0.19f, angle - 159),
			GetCirclePoint(middle, radius * 0.22f, angle - 133),
			GetCirclePoint(middle, radius * 0.24f, angle - 115),
			GetCirclePoint(middle, radius * 0.25f, angle - 102),
			GetCirclePoint(middle, radius * 0.26f, angle - 89),
			GetCirclePoint(middle, radius * 0.89f, angle - 86),
			GetCirclePoint(middle, radius * 1.03f, angle - 76),
			GetCirclePoint(middle, radius * 0.98f, angle - 74),
			GetCirclePoint(middle, radius * 0.81f, angle - 81),
			GetCirclePoint(middle, radius * 0.35f, angle - 72),
			GetCirclePoint(middle, radius * 0.2f, angle - 53),
			GetCirclePoint(middle, radius * 0.13f, angle + 8)
			};
		}
		/// <summary>
		/// A mirrored outline whose angle offsets are not monotonic; for example +35.6°, then
		/// +68.7°, then back to +44.3°. These reversals fold the edge inward and outward. The
		/// vertices at ±158.8° reach 1.08 × radius.
		/// </summary>
		private static PointF[] GetAirlinerPlanPolygon(PointF middle, float angle, float radius) {
			return new PointF[] {
			PolygonUtilities.GetCirclePoint(middle, radius * 0.86f, angle + 1.2),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.84f, angle + 3),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.77f, angle + 5.6),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.69f, angle + 8),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.54f, angle + 11.2),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.19f, angle + 35.6),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.22f, angle + 68.7),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.32f, angle + 44.3),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.36f, angle + 48.9),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.4f, angle + 55.5),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.35f, angle + 73.5),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.33f, angle + 91.5),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.96f, angle + 115.9),
			PolygonUtilities.GetCirclePoint(middle, radius, angle + 120.4),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.21f, angle + 148.9),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.6f, angle + 170.8),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.72f, angle + 173.3),
			PolygonUtilities.GetCirclePoint(middle, radius, angle + 157.1),
			PolygonUtilities.GetCirclePoint(middle, radius * 1.08f, angle + 158.8),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.93f, angle + 177.8),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.99f, angle + 179.3),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.99f, angle - 179.3),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.93f, angle - 177.8),
			PolygonUtilities.GetCirclePoint(middle, radius * 1.08f, angle - 158.8),
			PolygonUtilities.GetCirclePoint(middle, radius, angle - 157.1),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.72f, angle - 173.3),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.6f, angle - 170.8),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.21f, angle - 148.9),
			PolygonUtilities.GetCirclePoint(middle, radius, angle - 120.4),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.96f, angle - 115.9),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.33f, angle - 91.5),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.35f, angle - 73.5),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.4f, angle - 55.5),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.36f, angle - 48.9),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.32f, angle - 44.3),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.22f, angle - 68.7),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.19f, angle - 35.6),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.54f, angle - 11.2),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.69f, angle - 8),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.77f, angle - 5.6),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.84f, angle - 3),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.86f, angle - 1.2)
			};
		}
		/// <summary>
		/// A mirrored outline that starts and ends at 0.99 × radius within ±0.2° of the heading.
		/// Several offsets step backwards (for example +23.4° then +8.7°), which folds the outline
		/// into notches. The inner polylines drawn by DrawPlanFastJet lie inside it.
		/// </summary>
		private static PointF[] GetFastJetPlanPolygon(PointF middle, float angle, float radius) {
			return new PointF[] {
			PolygonUtilities.GetCirclePoint(middle, radius * 0.99f, angle + 0.2),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.93f, angle + 1.9),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.83f, angle + 3.8),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.73f, angle + 5.3),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.63f, angle + 21.6),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.57f, angle + 23.4),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.57f, angle + 8.7),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.4f, angle + 14.1),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.33f, angle + 63.4),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.4f, angle + 51.6),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.44f, angle + 49),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.43f, angle + 55.6),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.39f, angle + 67.3),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.37f, angle + 78.9),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.66f, angle + 110.8),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.65f, angle + 105),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.7f, angle + 111.5),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.75f, angle + 120),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.76f, angle + 124.6),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.72f, angle + 121.9),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.42f, angle + 159.2),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.47f, angle + 161.4),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.48f, angle + 164.9),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.61f, angle + 170.4),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.59f, angle + 178.2),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.71f, angle + 179.5),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.71f, angle - 179.5),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.59f, angle - 178.2),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.61f, angle - 170.4),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.48f, angle - 164.9),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.47f, angle - 161.4),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.42f, angle - 159.2),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.72f, angle - 121.9),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.76f, angle - 124.6),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.75f, angle - 120),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.7f, angle - 111.5),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.65f, angle - 105),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.66f, angle - 110.8),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.37f, angle - 78.9),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.39f, angle - 67.3),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.43f, angle - 55.6),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.44f, angle - 49),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.4f, angle - 51.6),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.33f, angle - 63.4),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.4f, angle - 14.1),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.57f, angle - 8.7),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.57f, angle - 23.4),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.63f, angle - 21.6),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.73f, angle - 5.3),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.83f, angle - 3.8),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.93f, angle - 1.9),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.99f, angle - 0.2)
			};
		}
		/// <summary>
		/// A mirrored outline with one vertex exactly at the heading (offset 0) and one at 180°. It
		/// has four outer lobes reaching 0.76–0.8 × radius near ±44.7° and ±133.5°, which line up
		/// with the four segments DrawPlanDrone adds outside them.
		/// </summary>
		private static PointF[] GetDronePlanPolygon(PointF middle, float angle, float radius) {
			return new PointF[] {
			PolygonUtilities.GetCirclePoint(middle, radius * 0.32f, angle + 0),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.38f, angle + 25.1),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.74f, angle + 37.2),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.8f, angle + 44.7),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.73f, angle + 52.9),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.39f, angle + 61.6),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.3f, angle + 89),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.38f, angle + 116.9),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.71f, angle + 126.9),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.76f, angle + 133.5),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.71f, angle + 142.4),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.38f, angle + 153.1),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.29f, angle + 180f),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.38f, angle - 153.1),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.71f, angle - 142.4),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.76f, angle - 133.5),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.71f, angle - 126.9),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.38f, angle - 116.9),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.3f, angle - 89),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.39f, angle - 61.6),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.73f, angle - 52.9),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.8f, angle - 44.7),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.74f, angle - 37.2),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.38f, angle - 25.1)
			};
		}
		/// <summary>
		/// A mirrored outline that opens at −0.5° and closes at +0.5°, so its first and last
		/// vertices sit 1° apart near the heading at 0.58 × radius. It reaches the full radius near
		/// ±93.3°.
		/// </summary>
		private static PointF[] GetAeroplanePlanPolygon(PointF middle, float angle, float radius) {
			return new PointF[] {
			PolygonUtilities.GetCirclePoint(middle, radius * 0.58f, angle - 0.5),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.55f, angle + 1.4),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.5f, angle + 3.3),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.48f, angle + 9.7),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.35f, angle + 18.4),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.19f, angle + 39.3),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.94f, angle + 83.4),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.97f, angle + 84.7),
			PolygonUtilities.GetCirclePoint(middle, radius, angle + 93.3),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.96f, angle + 93.1),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.2f, angle + 135.5),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.19f, angle + 142.3),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.23f, angle + 154),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.37f, angle + 170.2),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.62f, angle + 177.1),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.75f, angle + 152.3),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.79f, angle + 152.7),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.84f, angle + 153.9),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.77f, angle + 178.8),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.89f, angle + 179.7),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.89f, angle - 179.7),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.77f, angle - 178.8),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.84f, angle - 153.9),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.79f, angle - 152.7),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.75f, angle - 152.3),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.62f, angle - 177.1),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.37f, angle - 170.2),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.23f, angle - 154),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.19f, angle - 142.3),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.2f, angle - 135.5),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.96f, angle - 93.1),
			PolygonUtilities.GetCirclePoint(middle, radius, angle - 93.3),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.97f, angle - 84.7),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.94f, angle - 83.4),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.19f, angle - 39.3),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.35f, angle - 18.4),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.48f, angle - 9.7),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.5f, angle - 3.3),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.55f, angle - 1.4),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.58f, angle + 0.5)
			};
		}
		/// <summary>
		/// An unmirrored side outline built with PolygonUtilities.GetCirclePoint. Between −94.1°
		/// and −74.4° a run of vertices lies beyond the radius, peaking at 1.22 × radius at −74.1°.
		/// The caller has already subtracted 90° from the angle.
		/// </summary>
		private static PointF[] GetAeroplaneProfilePolygon(PointF middle, float angle, float radius) {
			return new PointF[] {
			PolygonUtilities.GetCirclePoint(middle, radius * 0.18f, angle + 13.3),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.2f, angle + 36.5),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.24f, angle + 56.9),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.28f, angle + 75.1),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.44f, angle + 82.9),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.57f, angle + 87),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.64f, angle + 90.3),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.57f, angle + 93.9),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.5f, angle + 99.7),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.42f, angle + 107.1),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.3f, angle + 117.8),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.16f, angle - 177.8),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.32f, angle - 116.8),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.52f, angle - 102.3),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.72f, angle - 97),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.89f, angle - 95),
			PolygonUtilities.GetCirclePoint(middle, radius * 1.02f, angle - 94.1),
			PolygonUtilities.GetCirclePoint(middle, radius * 1.06f, angle - 93.4),
			PolygonUtilities.GetCirclePoint(middle, radius * 1.09f, angle - 91.7),
			PolygonUtilities.GetCirclePoint(middle, radius * 1.12f, angle - 87.7),
			PolygonUtilities.GetCirclePoint(middle, radius * 1.22f, angle - 74.1),
			PolygonUtilities.GetCirclePoint(middle, radius * 1.1f, angle - 73),
			PolygonUtilities.GetCirclePoint(middle, radius * 1.08f, angle - 73.1),
			PolygonUtilities.GetCirclePoint(middle, radius * 1.04f, angle - 74.4),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.93f, angle - 81.1),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.86f, angle - 83.2),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.72f, angle - 83.6),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.6f, angle - 81.6),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.43f, angle - 72.3),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.26f, angle - 46.9),
			PolygonUtilities.GetCirclePoint(middle, radius * 0.18f, angle - 16.1)
			};
		}
	}
}
