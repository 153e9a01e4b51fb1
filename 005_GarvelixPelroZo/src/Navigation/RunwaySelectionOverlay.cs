/*
 * Draws one aerodrome's runways on the map and overlays traffic-circuit patterns for the selected
 * runway end. It also lets the user pick a runway end by tapping a large circular label at its
 * threshold. Each Draw renders the runways through AirfieldDetailRendering and uses the returned
 * screen threshold points to draw both circuits for the selected end. It then draws the labels and
 * records each label's rectangle in runwayEnds. Taps are hit-tested against those rectangles, so
 * selection only works after a Draw, and the hit areas always match the latest frame. Selection
 * goes through approachServices, whose SelectedRunwayEndChanged event invalidates the overlay so
 * the next Draw shows the new state.
 */
using System;
using System.Drawing;
using Garvelix.Aviation;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Drawing;
using System.Collections.Generic;

namespace Garvelix.PelroZo.Navigation
{
	class RunwaySelectionOverlay : MapOverlay
	{
		Aerodrome airfield;
		ApproachServices approachServices;
		/// <summary>
		/// Hit areas of the labels drawn in the last Draw, in drawing order; DrawLargeRunwayLabels
		/// rebuilds the list from empty on every frame.
		/// </summary>
		List<KeyValuePair<RectangleF, RunwayEnd>> runwayEnds;

		public RunwaySelectionOverlay(Aerodrome airfield, ApproachServices approachServices)
		{
			this.airfield = airfield;
			this.approachServices = approachServices;
			this.Layer = 10;
			this.runwayEnds = new List<KeyValuePair<RectangleF, RunwayEnd>>();
			// Subscribing here and unsubscribing in Dispose ties redraws to selection changes for
			// the overlay's lifetime.
			approachServices.SelectedRunwayEndChanged += new EventHandler(OnDependentItemChanged);
		}

		public override void Dispose()
		{
			// A new delegate for the same target and method compares equal, so this removes the
			// handler added in the constructor; without it the service would keep referencing and
			// invalidating a disposed overlay.
			approachServices.SelectedRunwayEndChanged -= new EventHandler(OnDependentItemChanged);
			base.Dispose();
		}

		public override void TouchTap(PointF point)
		{
			// Tapping the already-selected end clears the selection, with both airfield and end
			// null; tapping any other label selects it together with this airfield; taps that miss
			// every label do nothing.
			RunwayEnd runwayEnd = GetRunwayEndAt(point);
			if (runwayEnd != null)
			{
				if (approachServices.SelectedRunwayEnd == runwayEnd)
					approachServices.SelectRunwayEnd(null, null);
				else
					approachServices.SelectRunwayEnd(airfield, runwayEnd);
			}
		}

		public override bool WouldLikeGesture(MapGestureType type, PointF location, object data)
		{
			// Taps are claimed only when they land on a label, so all other gestures fall through
			// to the base behaviour.
			if (type == MapGestureType.Tap)
				if (GetRunwayEndAt(location) != null)
					return true;

		    return base.WouldLikeGesture(type, location, data);
		}

		RunwayEnd GetRunwayEndAt(PointF position)
		{
			// The search runs from the newest entry back, so where two labels overlap, the one
			// drawn last wins; that is the one on top.
			for (int i = runwayEnds.Count - 1; i >= 0; i--)
			{
				var pair = runwayEnds[i];
				if (pair.Key.Contains(position))
					return runwayEnds[i].Value;
			}
			return null;
		}

		void OnDependentItemChanged(object sender, EventArgs e)
		{
			Invalidate();
		}

		protected internal override void Draw(DrawingContext context, MercatorProjection projection)
		{
			// The airfield is the only entity rendered; each returned result carries a runway, its
			// two threshold points in screen coordinates and its label colours.
			RenderEntityEventArgs args = new RenderEntityEventArgs(new List<Garvelix.Mapping.Entity>(new Garvelix.Mapping.Entity[] { airfield }), 0, projection, context, null,
				new LabelContext(FontCache.DefaultFontSize), null);
			List<RunwayDrawingInformation> results = AirfieldDetailRendering.RenderAirfieldRunwaysAndEntities(args, ChartRenderer.Current, airfield, null, AirfieldDetailRenderingOptions.Default);

			// Circuits are drawn before the labels, so the labels, which are also the tap targets,
			// stay on top of them.
			DrawCircuitsForSelectedRunway(context, projection, results);

			bool selectRunwayLabel = DrawLargeRunwayLabels(context, results);
			// The help banner appears only when at least one label was drawn.
			if (selectRunwayLabel)
			{
				string helpText;
				FontSizing.NormalFontType helpFontSize;
				// With a selection, the banner names the selected end in a medium font; otherwise
				// a larger prompt is shown.
				if ((approachServices.SelectedRunwayEnd != null) && (approachServices.SelectedRunwayEnd.Runway != null))
				{
					helpFontSize = FontSizing.NormalFontType.Medium;
		helpText = string.Format(Properties.LanguageStrings.HelpRunwayEndSelected, approachServices.SelectedRunwayEnd.Identifier);
				}
				else
				{
					helpFontSize = FontSizing.NormalFontType.Large;
					helpText = Garvelix.PelroZo.Properties.LanguageStrings.HelpSelectRunwayEnd;
				}

        using (Font font = FontSizing.CreateReadingFont(helpFontSize))
        {
  				Rectangle clientRectangle = Rectangle.Round(projection.GetClientBoundsInPlatformCoordinates());
				  // The text wraps at the client width. The box then gets StandardPadding on each
				  // side and one StandardPadding of extra height, and it is centred horizontally
				  // against the top edge of the client area on a translucent black fill.
				  Size size = context.MeasureText(helpText, font, new Size(clientRectangle.Width, Int32.MaxValue));
				  size.Width += UIElementSize.StandardPadding * 2;
				  size.Height += UIElementSize.StandardPadding;
				  Rectangle helpRectangle = new Rectangle(clientRectangle.X + (clientRectangle.Width / 2 - size.Width / 2), clientRectangle.Y, size.Width, size.Height);
				  context.DrawRectangle(helpRectangle, new PelroZoSolidBrush(ColorUtility.FromArgb(150, ColorUtility.Black)), null);
				  context.DrawText(helpText, font, helpRectangle, TextHAlign.Center, TextVAlign.Middle, true, ColorUtility.White, ColorUtility.Black);
        }
			}
		}

		/// <summary>
		/// Finds the result for the selected end's runway and orients its thresholds so that
		/// basePoint is always the selected end's threshold and farPoint the opposite one. Both
		/// circuits get the same two points, so DrawCircuit's length check draws both or neither;
		/// the return value reports the left-hand one.
		/// </summary>
		bool DrawCircuitsForSelectedRunway(DrawingContext context, MercatorProjection projection, List<RunwayDrawingInformation> results)
		{
			bool runwaySelected = false;

			if ((approachServices.SelectedRunwayEnd != null) && (approachServices.SelectedRunwayEnd.Runway != null))
			{
				foreach (RunwayDrawingInformation data in results)
				{
					if (data.runway == approachServices.SelectedRunwayEnd.Runway)
					{
						PointF baseThreshold;
						PointF farThreshold;
						if (approachServices.SelectedRunwayEnd == data.runway.BaseEnd)
						{
							baseThreshold = data.baseThresholdPoint;
							farThreshold = data.farThresholdPoint;
						}
						else
						{
							baseThreshold = data.farThresholdPoint;
							farThreshold = data.baseThresholdPoint;
						}
						
						runwaySelected = DrawCircuit(context, baseThreshold, farThreshold, false, approachServices.SelectedRunwayEnd.Identifier + " LH");
						DrawCircuit(context, baseThreshold, farThreshold, true, approachServices.SelectedRunwayEnd.Identifier + " RH");

						// The search stops at the first matching runway.
						break;
					}
				}
			}

			return runwaySelected;
		}

		/// <summary>
		/// Builds a rounded rectangle around the runway that starts at farPoint and ends at
		/// basePoint, turning to one side when clockwise and to the other otherwise. For a 400-unit
		/// runway, halfHeight and width are 100 and cornerRadius is 30. The path runs 70 past
		/// farPoint, arcs, crosses 40, arcs, runs a 540-unit leg, arcs, crosses 40, arcs and runs
		/// 70 back to basePoint. The pattern so reaches 100 beyond each threshold and lies 100 to
		/// the side.
		/// </summary>
		bool DrawCircuit(DrawingContext context, PointF basePoint, PointF farPoint, bool clockwise, string text)
		{
			float runwayLength = PolygonUtilities.CalculateDistance(basePoint, farPoint);
			// Runways shorter than 40 mm on screen get nothing drawn, and the method returns
			// false.
			if (runwayLength < ScaledRendering.MM(40))
				return false;

			float halfHeight = runwayLength * 0.25f;
			float width = halfHeight;
			float cornerRadius = width * 0.3f;
			// angle is the heading from basePoint towards farPoint, so the first leg extends the
			// runway line beyond farPoint.
			float angle = (float)PolygonUtilities.GetAngleBetween(basePoint, farPoint);
			List<PointF> points = new List<PointF>();
			points.Add(farPoint);
			float currentAngle = angle;
			points.Add(PolygonUtilities.GetCirclePoint(points[points.Count - 1], width - cornerRadius, currentAngle));
			TurnCorner(points, cornerRadius, ref currentAngle, clockwise);
			points.Add(PolygonUtilities.GetCirclePoint(points[points.Count - 1], halfHeight - cornerRadius * 2, currentAngle));
			TurnCorner(points, cornerRadius, ref currentAngle, clockwise);
			points.Add(PolygonUtilities.GetCirclePoint(points[points.Count - 1], runwayLength + width * 2 - cornerRadius * 2, currentAngle));
			TurnCorner(points, cornerRadius, ref currentAngle, clockwise);
			points.Add(PolygonUtilities.GetCirclePoint(points[points.Count - 1], halfHeight - cornerRadius * 2, currentAngle));
			TurnCorner(points, cornerRadius, ref currentAngle, clockwise);
			points.Add(PolygonUtilities.GetCirclePoint(points[points.Count - 1], width - cornerRadius, currentAngle));

			float lineWidth = ScaledRendering.MM(1.25f);
			PelroZoPen pen = new PelroZoPen(ColorUtility.FromArgb(100, ColorUtility.White), lineWidth);
			context.DrawLines(pen, points.ToArray());
			pen = new PelroZoPen(ColorUtility.Black, lineWidth - 2);
			pen.DashStyle = PelroZoDashStyle.Dash;
			context.DrawLines(pen, points.ToArray());

			using (global::Android.Graphics.Path path = new global::Android.Graphics.Path())
			{
				// Four chevrons mark the direction of travel. One is halfway along the crossing
				// leg beyond farPoint, pointing away from the runway. One sits abeam each
				// threshold on the far leg, pointing along the reverse heading. The last is
				// halfway along the crossing leg beyond basePoint, pointing back towards the
				// runway. All are stroked at once in dark red.
				DrawCircuitArrow(path, PolygonUtilities.GetCirclePoint(PolygonUtilities.GetCirclePoint(farPoint, width, angle), halfHeight / 2, clockwise ? angle + 90 : angle - 90), clockwise ? angle + 90 : angle - 90);
				DrawCircuitArrow(path, PolygonUtilities.GetCirclePoint(farPoint, halfHeight, clockwise ? angle + 90 : angle - 90), clockwise ? angle + 180 : angle - 180);
				DrawCircuitArrow(path, PolygonUtilities.GetCirclePoint(basePoint, halfHeight, clockwise ? angle + 90 : angle - 90), clockwise ? angle + 180 : angle - 180);
				DrawCircuitArrow(path, PolygonUtilities.GetCirclePoint(PolygonUtilities.GetCirclePoint(basePoint, width, angle + 180), halfHeight / 2, clockwise ? angle + 90 : angle - 90), clockwise ? angle - 90 : angle + 90);
				pen = new PelroZoPen(Color.FromArgb(128, 0, 0), ScaledRendering.MM(1f));
				context.DrawPath(path, null, pen);
			}

			PointF labelStart;
			PointF labelEnd;
			// The label lies on the leg abeam the runway, between the points level with each
			// threshold; the clockwise label runs from the far side to the base side, and the
			// other one runs the opposite way.
			if (clockwise)
			{
				labelStart = PolygonUtilities.GetCirclePoint(farPoint, halfHeight, angle + 90);
				labelEnd = PolygonUtilities.GetCirclePoint(basePoint, halfHeight, angle + 90);
			}
			else
			{
				labelStart = PolygonUtilities.GetCirclePoint(basePoint, halfHeight, angle - 90);
				labelEnd = PolygonUtilities.GetCirclePoint(farPoint, halfHeight, angle - 90);
			}

      using (Font font = FontSizing.CreateReadingFont(FontSizing.NormalFontType.Large))
      {
  			AirspaceRendering.LabelAirspaceCore(context, labelStart, labelEnd, lineWidth, text, font, ColorUtility.Black, ColorUtility.Yellow);
      }
			return true;
		}

		/// <summary>
		/// Adds a chevron whose tip is at point and which points along angle: its two arms end 4 mm
		/// away at angle ± 135 degrees. Only path segments are added here; the caller strokes them.
		/// </summary>
		void DrawCircuitArrow(global::Android.Graphics.Path path, PointF point, float angle)
		{
			float circleRadius = ScaledRendering.MM(4f);
			path.MoveTo(PolygonUtilities.GetCirclePoint(point, circleRadius, angle + 135));
			path.LineTo(point);
			path.LineTo(PolygonUtilities.GetCirclePoint(point, circleRadius, angle - 135));
		}

		/// <summary>
		/// Appends a 90-degree arc of radius cornerRadius from the last point. The centre lies
		/// cornerRadius to the turning side, and the arc ends cornerRadius ahead of the centre
		/// along the current heading. currentAngle then turns by 90 so the next straight leg
		/// continues from the arc's end.
		/// </summary>
		void TurnCorner(List<PointF> points, float cornerRadius, ref float currentAngle, bool clockwise)
		{
			PointF corner;
			if (clockwise)
			{
				corner = PolygonUtilities.GetCirclePoint(points[points.Count - 1], cornerRadius, currentAngle + 90);
				AddPoints(points, clockwise, points[points.Count - 1], corner, PolygonUtilities.GetCirclePoint(corner, cornerRadius, currentAngle));
				currentAngle = currentAngle + 90;
			}
			else
			{
				corner = PolygonUtilities.GetCirclePoint(points[points.Count - 1], cornerRadius, currentAngle - 90);
				AddPoints(points, clockwise, points[points.Count - 1], corner, PolygonUtilities.GetCirclePoint(corner, cornerRadius, currentAngle));
				currentAngle = currentAngle - 90;
			}
		}

		/// <summary>
		/// Appends points roughly every 15 degrees along the arc from 'from' to 'to' around centre,
		/// ending exactly at 'to' without repeating 'from'. angleTo is first raised into the range
		/// just above angleFrom up to angleFrom + 360. A clockwise sweep is then the positive
		/// difference; the other direction is that difference minus 360. Example: 0 to 90 clockwise
		/// gives 90 in 6 segments, adding 15 to 75 and then 'to'. The other way, 0 to 270 gives
		/// -90.
		/// </summary>
		void AddPoints(List<PointF> points, bool clockwise, PointF from, PointF centre, PointF to)
		{
			float radius = PolygonUtilities.CalculateDistance(from, centre);
			float angleFrom = (float)PolygonUtilities.GetAngleBetween(centre, from);
			float angleTo = (float)PolygonUtilities.GetAngleBetween(centre, to);
			if (angleTo < angleFrom)
				angleTo += 360;
			if (angleTo == angleFrom)
				angleTo += 360;
			float sweepAngle;
			if (clockwise)
				sweepAngle = (angleTo - angleFrom);
			else
				sweepAngle = -(360 + (angleFrom - angleTo));
			// At least 2 segments guarantee one midpoint even for a tiny sweep.
			int numberOfSegments = Math.Max((int)Math.Ceiling(Math.Abs(sweepAngle / 15f)), 2);
			for (int i = 1; i < numberOfSegments; i++)
			{
				float currentAngle = angleFrom + (float)i / (float)numberOfSegments * sweepAngle;
				points.Add(PolygonUtilities.GetCirclePoint(centre, radius, currentAngle));
			}
			points.Add(to);
		}

		/// <summary>
		/// Rebuilds the hit-area list from empty, then labels each threshold whose runway reports
		/// IsPrecise, checking the far end only when there is one. Returns true if any label was
		/// drawn.
		/// </summary>
		bool DrawLargeRunwayLabels(DrawingContext context, List<RunwayDrawingInformation> results)
		{
			bool drawn = false;
			this.runwayEnds.Clear();

			foreach (RunwayDrawingInformation data in results)
			{
				if (data.runway.BaseEnd.Runway.IsPrecise)
				{
					DrawLargeRunwayLabel(context, data.runway.BaseEnd, data.baseThresholdPoint, data.fillColor, data.borderColor, data.textColor);
					drawn = true;
				}
				if (data.runway.FarEnd != null)
					if (data.runway.FarEnd.Runway.IsPrecise)
					{
						DrawLargeRunwayLabel(context, data.runway.FarEnd, data.farThresholdPoint, data.fillColor, data.borderColor, data.textColor);
						drawn = true;
					}
			}

			return drawn;
		}

		void DrawLargeRunwayLabel(DrawingContext context, RunwayEnd runwayEnd, PointF point, Color backColor, Color borderColor, Color textColor)
		{
			using (Font font = FontSizing.CreateReadingFont(FontSizing.NormalFontType.Large, global::Android.Graphics.TypefaceStyle.Bold))
			{
				string text = runwayEnd.Identifier;
				Size size = context.MeasureText(text, font);
				// The circle radius is 0.75 of the larger text dimension but never under half the
				// hit-test size. For example, 40×30 text gives 30, which is raised to 40 if
				// HitTestSize is 80.
				int radius = (int)(Math.Max(size.Width, size.Height) * 0.75);
				radius = Math.Max(radius, (int)ScaledRendering.HitTestSize / 2);
				Rectangle rectangle = new Rectangle((int)point.X - radius, (int)point.Y - radius, radius * 2, radius * 2);

				// The selected end replaces the runway's colours with a purple fill, a magenta
				// border and white text.
				if (this.approachServices.SelectedRunwayEnd == runwayEnd)
				{
					backColor = ColorUtility.FromArgb(128, 0, 128);
					borderColor = ColorUtility.Magenta;
					textColor = ColorUtility.White;
				}

				PelroZoBrush backBrush = new PelroZoSolidBrush(ColorUtility.FromArgb(150, backColor));
				PelroZoPen borderPen = new PelroZoPen(borderColor, ScaledRendering.MM(0.5f));
				context.DrawEllipse(rectangle, backBrush, borderPen);
				context.DrawText(text, font, rectangle, TextHAlign.Center, TextVAlign.Middle, false, textColor, backColor);

				// The square around the circle is recorded as the hit area, so taps in its corners
				// also select this end.
				runwayEnds.Add(new KeyValuePair<RectangleF, RunwayEnd>(rectangle, runwayEnd));
			}
		}
	}
}
