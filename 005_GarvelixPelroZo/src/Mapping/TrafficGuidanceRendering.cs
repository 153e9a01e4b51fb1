/*
 * Draws an airfield's traffic guidances (circuits, one-way and two-way routes, standard routes and
 * holds) onto a projected map, with arrows, direction chevrons and labels. DrawTrafficGuidances
 * filters the guidances against the selected circuit approach and hands each survivor to
 * DrawTrafficGuidance. That method picks scale-dependent metrics and colours, then sends holds to
 * DrawHold and orientation-only circuits to DrawOrientationOnlyCircuits; it trims, smooths,
 * projects and draws every other geometry itself. The full guidance array travels with each call
 * so helpers can find overlapping or paired guidances and place arrows and labels away from them.
 * Labels are built as mixed lists of strings and aircraft symbol types, measured, then drawn along
 * a screen heading.
 */
namespace Garvelix.PelroZo.Mapping
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;

	using Garvelix.Aviation;
	using Garvelix.PelroZo.Drawing;
	using Garvelix.Mapping;

	internal static class TrafficGuidanceRendering
	{
		/// <summary>
		/// Draws the traffic guidances, limited to those that apply to the selected circuit approach at this airfield.
		/// </summary>
		public static void DrawTrafficGuidances(DrawingContext context, PortableProjection projection, Aerodrome airfield, IEnumerable<Runway> runways, AirfieldTrafficGuidance[] tgs, AirfieldDetailRenderingOptions options, Font font, ChartRenderer chartRenderer)
		{
			// approach is set only when the selected approach is a SpecificCircuitApproach at this
			// same airfield. When it is null, the loop below leaves applies true, so every
			// guidance is drawn.
			SpecificCircuitApproach approach = options.SelectedApproach != null && options.SelectedApproach.Airfield == airfield ? options.SelectedApproach as SpecificCircuitApproach : null;
			foreach (AirfieldTrafficGuidance detail in tgs)
			{
				// Apply selected circuit logic
				var applies = true;
				// Guidances with an empty runway identifier skip the filter, so they stay visible
				// even while an approach is selected.
				if (approach != null && detail.RunwayIdentifier.Length != 0)
				{
					// different runway anyway
					var approachRunway = options.SelectedApproach.RunwayEnd.Identifier;
					if (!detail.AppliesToRunwayIdentifier(approachRunway))
					{
						applies = false;
					}
					// A circuit diagram on the approach runway is still dropped when its left- or
					// right-hand direction, as seen from the approach's runway end, differs from
					// the approach direction.
					if (applies && detail.GuidanceType == AirfieldTrafficGuidanceType.CircuitDiagram && AirfieldTrafficGuidance.GetCircuitDirection(detail, options.SelectedApproach.RunwayEnd) != approach.Direction)
					{
						applies = false;
					}
				}

				if (applies)
				{
					// The whole tgs array is passed as the "other" guidances, including detail
					// itself; the helpers skip detail by reference comparison.
					DrawTrafficGuidance(context, projection, runways, detail, tgs, options, font, chartRenderer);
				}
			}
		}

		/// <summary>
		/// Draws one guidance. Metrics and colours are chosen first, and a selected approach's
		/// circuit overrides them. Holds and orientation-only circuits then branch off and return
		/// early. Every other type is trimmed at the runway ends, corner-smoothed, projected and
		/// drawn with end arrows, labels and, for full circuit diagrams, chevrons along each leg.
		/// </summary>
		public static void DrawTrafficGuidance(DrawingContext context, PortableProjection projection, IEnumerable<Runway> runways, AirfieldTrafficGuidance detail, AirfieldTrafficGuidance[] otherTrafficGuidance, AirfieldDetailRenderingOptions options, Font font, ChartRenderer chartRenderer)
		{
			// Ignore anything we don't understand at the moment
			if (!Enum.IsDefined(typeof(AirfieldTrafficGuidanceType), detail.GuidanceType))
			{
				return;
			}

			float lineThickness, arrowRadius, arrowThickness;
			PelroZoDashStyle dashStyle;
			GetTrafficGuidanceDrawingMetrics(detail.GuidanceType, detail.ForSecondaryAircraft, projection.Scale, out lineThickness, out arrowRadius, out arrowThickness, out dashStyle);

			var lineColor = Color.Transparent;
			var outlineColor = Color.Transparent;
			var arrowColor = Color.Transparent;
			GetTrafficGuidanceColors(detail.GuidanceType, detail.ForSecondaryAircraft, detail.IsOrientationOnlyCircuit, out lineColor, out outlineColor, out arrowColor);
			// The lateral circuit of the selected approach is restyled in route colours. Its width
			// comes from the route thickness at half the pixels per nautical mile, times 0.6. If
			// GetRouteThickness returned 10, the line would be 6 wide, arrowRadius 12 and
			// arrowThickness 2.4.
			SpecificCircuitApproach approach = options.SelectedApproach as SpecificCircuitApproach;
			if (approach != null && approach.Circuit.LateralCircuit == detail)
			{
				lineColor = ColorUtility.FromArgb(255, PelroZoColorTable.RouteFillColor);
				outlineColor = PelroZoColorTable.RouteEdgeColor;
				arrowColor = PelroZoColorTable.RouteDirectionMarkerColor;
				lineThickness = Planning.RouteDrawing.GetRouteThickness((float)(projection.RoughPixelsPerNauticalMile / 2f)) * 0.6f;
				arrowRadius = lineThickness * 2.0f;
				arrowThickness = lineThickness * 0.4f;
			}
			// The pen carries both the fill and the outline colour; the arrow helpers read each of
			// them separately from this pen.
			PelroZoPen pen = new PelroZoPen(lineColor, lineThickness) { OutlineColor = outlineColor, RoundEnds = true };
			// Text is white over aerial photography and otherwise uses the chart renderer's
			// annotation colour.
			var textColor = options.AerialPhotography ? ColorUtility.White : chartRenderer.TextAnnotationColor;

			// Render for scale and type
			EarthPosition[] points = detail.Geometry.GetPointsUnfiltered();

			// treatment of holds
			if (detail.GuidanceType == AirfieldTrafficGuidanceType.Hold)
			{
				// A hold is drawn only when its geometry is a polyline of exactly three points.
				// Any other hold is silently skipped. The return is unconditional, so holds never
				// reach the generic drawing below.
				PolylineGeometry polyline = detail.Geometry as PolylineGeometry;
				if (polyline != null && polyline.Points.Length == 3)
				{
					DrawHold(context, projection, detail, polyline, pen, arrowRadius, textColor, font);
				}
				return;
			}

			if (detail.IsOrientationOnlyCircuit)
			{
				// Orientation-only circuits are drawn as short synthetic arrows built from the
				// runway ends, not from their own geometry.
				DrawOrientationOnlyCircuits(context, projection, runways, detail, pen, otherTrafficGuidance, textColor, font);
				return;
			}

			// Find runways that are defined
			Runway runway = AirfieldTrafficGuidance.FindRunway(runways, detail.RunwayIdentifier);
			// When no runway matches the identifier, both ends stay Unknown and the end trimming
			// below is skipped.
			EarthPosition runwayBaseEnd = EarthPosition.Unknown, runwayFarEnd = EarthPosition.Unknown;
			if (runway != null)
			{
				runwayBaseEnd = runway.BaseEndPosition;
				runwayFarEnd = runway.FarEndPosition;
			}

			// Shorten stubby ends
			if (ShouldChopEndsAtRunwaysEnd(detail) && runwayBaseEnd != EarthPosition.Unknown && runwayFarEnd != EarthPosition.Unknown)
			{
				// 100 metres in nautical miles (1852 m per NM), about 0.054 NM.
				double chopDistance = (100 / 1852d);
				// ChopEnds writes into points, so the smoothing below works on the trimmed ends.
				ChopEnds(points, chopDistance, new EarthPosition[] { runwayBaseEnd, runwayFarEnd });
			}

			// The corner rounding radius is 300 m, or 200 m for secondary-aircraft guidance.
			// Converted to nautical miles this gives about 0.162 or 0.108 NM.
			int maximumRadius = detail.ForSecondaryAircraft ? 200 : 300;
			PolylineGeometry geometry = SmoothPolylineCorners(points, maximumRadius / 1852d);

			// poly holds screen coordinates of the smoothed line. The arrow indexing below needs
			// at least two of them.
			ReadOnlySpan<PointF> poly = MapDrawingUtilities.ProjectPositions(null, projection, geometry);

			// Single-fragment circuits are drawn without a left / right marker etc.
			if (detail.GuidanceType == AirfieldTrafficGuidanceType.CircuitDiagram && detail.Geometry.GetPointsUnfiltered().Length < 6)
			{
				DrawCircuitFragment(context, projection, detail.TrafficLevels, poly, pen, false, textColor, font);
				return;
			}

			// Normal line drawing
			context.DrawLines(pen, poly);

			// arrows
			if (detail.GuidanceType == AirfieldTrafficGuidanceType.TwoWayCircuit || detail.GuidanceType == AirfieldTrafficGuidanceType.OneWayCircuit || detail.GuidanceType == AirfieldTrafficGuidanceType.Standard)
			{
				// The end arrow follows the direction of the last projected segment. The
				// outline-coloured arrow is drawn first and slightly larger, so the fill-coloured
				// one on top shows a border.
				DrawArrowAtEndOfLine(context, pen.OutlineColor, poly[poly.Length - 2], poly[poly.Length - 1], arrowRadius, true);
				DrawArrowAtEndOfLine(context, pen.Color, poly[poly.Length - 2], poly[poly.Length - 1], arrowRadius, false);
			}
			if (detail.GuidanceType == AirfieldTrafficGuidanceType.TwoWayCircuit)
			{
				// A two-way route also gets an arrow at its start, pointing from the second point
				// back toward the first.
				DrawArrowAtEndOfLine(context, pen.OutlineColor, poly[1], poly[0], arrowRadius, true);
				DrawArrowAtEndOfLine(context, pen.Color, poly[1], poly[0], arrowRadius, false);
			}

			if (detail.GuidanceType == AirfieldTrafficGuidanceType.CircuitDiagram && detail.Geometry.GetPointsUnfiltered().Length < 6)
			{
				DrawArrowAtEndOfLine(context, pen.OutlineColor, poly[poly.Length - 2], poly[poly.Length - 1], arrowRadius, true);
				DrawArrowAtEndOfLine(context, pen.Color, poly[poly.Length - 2], poly[poly.Length - 1], arrowRadius, false);
			}
			

			// labels for the circuit diagram
			if (detail.GuidanceType == AirfieldTrafficGuidanceType.CircuitDiagram && projection.Scale <= 100000)
			{
				DrawCircuitDiagramLabel(context, projection, runways, detail, otherTrafficGuidance, textColor, options, font);
			}
			else if (detail.GuidanceType == AirfieldTrafficGuidanceType.OneWayCircuit || detail.GuidanceType == AirfieldTrafficGuidanceType.TwoWayCircuit || detail.GuidanceType == AirfieldTrafficGuidanceType.Standard)
			{
				// labels for the route names
				if (projection.Scale <= 100000)
				{
					DrawRouteLabel(context, projection, detail, font);
				}
			}

			// Add the direction markers along circuits
			if (detail.GuidanceType == AirfieldTrafficGuidanceType.CircuitDiagram && detail.Geometry.GetPointsUnfiltered().Length >= 6)
			{
				// && binds tighter than ||. Chevrons are drawn either when no approach is selected
				// and the circuit is not multi-direction, or when this is the selected approach's
				// own circuit.
				if (options.SelectedApproach == null && !detail.IsMultiDirection || approach != null && detail == approach.Circuit.LateralCircuit)
				{
					// Chevrons follow the geometry's raw points fetched again, not the smoothed
					// polyline, so each leg keeps its original endpoints.
					List<EarthPosition> positions = new List<EarthPosition>(detail.Geometry.GetPointsUnfiltered());

					// for selected approach, use the runway identified by the SpecificApproachCircuit
					if (approach != null && detail == approach.Circuit.LateralCircuit)
					{
						bool isReverseDirection;
						AirfieldTrafficGuidance.GetCircuitDirection(detail, options.SelectedApproach.RunwayEnd, out isReverseDirection);
						if (isReverseDirection)
						{
							// Reversing the list makes the chevrons point the way the selected
							// approach flies the circuit.
							positions.Reverse();
						}
					}

					// Chevrons use a plain pen in the arrow colour and thickness, with no outline.
					pen = new PelroZoPen(arrowColor, arrowThickness) { RoundEnds = true };
					for (int i = 1; i < positions.Count; i++)
					{
						EarthPosition p1 = positions[i - 1];
						EarthPosition p2 = positions[i];
						double length = GreatCircle.CalculateDistance(p1, p2);
						double heading = GreatCircle.CalculateHeading(p1, p2);

						// Three candidate chevron positions lie at 25%, 50% and 75% along the leg.
						EarthPosition[] testPoints = new EarthPosition[] {
							GreatCircle.CalculatePosition(p1, heading, length * .25),
							GreatCircle.CalculatePosition(p1, heading, length * .5),
							GreatCircle.CalculatePosition(p1, heading, length * .75)
						};

						double[] distances = new double[testPoints.Length];
						EarthPosition farthestAway;

						// find the midpoint that is clear of all the other guidances on an near parallel heading
						for (int j = 0; j < distances.Length; j++)
						{
							// Each candidate gets the cross-track distance to the nearest segment
							// of another guidance it lies alongside. Segments within 10 degrees of
							// this leg's heading are ignored. The distance is Double.MaxValue when
							// nothing qualifies.
							distances[j] = GetDistanceFromOtherTGGeometry(testPoints[j], otherTrafficGuidance, detail, heading);
						}
						// Array.Sort with a keys array reorders testPoints in step with distances,
						// ascending. The last candidate is therefore the one farthest from other
						// guidances.
						Array.Sort(distances, testPoints);

						farthestAway = testPoints[testPoints.Length - 1];
						if (approach != null && detail == approach.Circuit.LateralCircuit)
						{
							// For the selected approach's circuit, the median candidate after
							// sorting is used. The largest distance is forced to 1 so the
							// clearance test below always passes.
							farthestAway = testPoints[1];
							distances[distances.Length - 1] = 1;
						}
						// A chevron is skipped when even the clearest candidate lies within 0.1 NM
						// of another guidance, so it does not sit on a neighbouring line.
						if (farthestAway != EarthPosition.Unknown && distances[distances.Length - 1] > 0.1)
						{
							PointF mid = projection.WorldToLocalPlatform(farthestAway);
							// The heading is measured on screen between the projected leg ends, so
							// the chevron matches the drawn line rather than a great-circle
							// bearing.
							float mapHeading = PolygonUtilities.GetAngleBetween(projection.WorldToLocalPlatform(p1), projection.WorldToLocalPlatform(p2));

							// Two arms swept back 135 degrees either side of the heading meet at
							// mid, so the chevron's point faces along the leg.
							PointF[] pp = new PointF[] {
								PolygonUtilities.GetCirclePoint(mid, arrowRadius, mapHeading - 135),
								mid,
								PolygonUtilities.GetCirclePoint(mid, arrowRadius, mapHeading + 135)
							};
							context.DrawLines(pen, pp);
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds a racetrack from three points. Points 0 to 1 give the inbound leg and its
		/// bearing; points 1 to 2 give the width. The polygon winding sets the turn side. Each half
		/// is a 17-point line: a lead-in point, a 15-point semicircle, then an end point with an
		/// arrow. Levels and the name are added at map scales of 100000 or less.
		/// </summary>
		static void DrawHold(DrawingContext context, PortableProjection projection, AirfieldTrafficGuidance detail, PolylineGeometry polyline, PelroZoPen pen, float arrowRadius, Color textColor, Font fontf)
		{
			if (polyline.Points.Length != 3)
			{
				return;
			}

			EarthPosition[] positions = polyline.Points;

			PolygonDirection dir = positions.GetPolygonDirection();

			double inboundBearing = GreatCircle.CalculateHeading(positions[0], positions[1]);
			double actualDistance = GreatCircle.CalculateDistance(positions[0], positions[1]);
			double fixToFix = GreatCircle.CalculateDistance(positions[1], positions[2]);
			// If the inbound leg is shorter than the width there is no straight section, and
			// nothing is drawn.
			if (actualDistance < fixToFix) return;
			// Half the width is the turn radius, so each semicircle spans from one leg to the
			// other.
			double radius = fixToFix / 2;
			// turningDir is the signed 90-degree offset toward the inside of the turn, negative
			// for an anticlockwise winding.
			int turningDir = (dir == PolygonDirection.Anticlockwise) ? -90 : 90;
			// Centre of the turn at the point-1 end: back from point 1 by one radius along the
			// inbound leg, then one radius sideways toward the turn.
			EarthPosition leftEntryMidpoint = GreatCircle.CalculatePosition(GreatCircle.CalculatePosition(positions[1], inboundBearing - 180, radius), inboundBearing + turningDir, radius);
			// Centre of the turn at the point-0 end: forward from point 0 by one radius, then one
			// radius sideways.
			EarthPosition rightEntryMidpoint = GreatCircle.CalculatePosition(GreatCircle.CalculatePosition(positions[0], inboundBearing, radius), inboundBearing + turningDir, radius);
			// The two taper points sit on the inbound leg at radius plus 75% and plus 25% of its
			// spare length. For a 4 NM leg and 1 NM width, radius is 0.5 and spare is 3, giving
			// 2.75 NM and 1.25 NM from point 0.
			EarthPosition leftArrivalTaper = GreatCircle.CalculatePosition(positions[0], inboundBearing, radius + (actualDistance - fixToFix) * .75);
			EarthPosition rightArrivalTaper = GreatCircle.CalculatePosition(positions[0], inboundBearing, radius + (actualDistance - fixToFix) * .25);
			// Converts 1.5 arrow radii from pixels to nautical miles. With arrowRadius 10 and 50
			// pixels per NM this gives 0.3 NM. The lead-in is extended by that much so it starts
			// clear of the other half's arrow.
			double miles = arrowRadius * 1.5f / projection.RoughPixelsPerNauticalMile;
			EarthPosition[] aa = new EarthPosition[17];
			aa[0] = GreatCircle.CalculatePosition(leftArrivalTaper, inboundBearing, miles);
			for (int i = 0; i < 15; i++)
			{
				// arcAngle runs 0 to 180 degrees in 14 steps of about 12.86 degrees. The 15 points
				// trace a full semicircle around the turn centre.
				float arcAngle = ((float)i / 14) * 180;
				aa[i + 1] = GreatCircle.CalculatePosition(leftEntryMidpoint, dir == PolygonDirection.Anticlockwise ? inboundBearing + 90 - arcAngle : inboundBearing - 90 + arcAngle, radius);
			}
			// The first half ends one full width sideways from the 25% taper, that is, on the
			// parallel outbound leg.
			aa[aa.Length - 1] = GreatCircle.CalculatePosition(rightArrivalTaper, inboundBearing + turningDir, fixToFix);
			ReadOnlySpan<PointF> projectedPoints = MapDrawingUtilities.ProjectPositions(null, projection, new PolylineGeometry(aa));

			context.DrawLines(pen, projectedPoints);
			DrawArrowAtEndOfLine(context, pen.OutlineColor, projectedPoints[projectedPoints.Length - 2], projectedPoints[projectedPoints.Length - 1], arrowRadius, true);
			DrawArrowAtEndOfLine(context, pen.Color, projectedPoints[projectedPoints.Length - 2], projectedPoints[projectedPoints.Length - 1], arrowRadius, false);

			// The other side
			aa = new EarthPosition[17];
			// The second half starts from that same outbound-leg point, pulled back by the lead-in
			// distance, and runs around the other turn centre.
			aa[0] = GreatCircle.CalculatePosition(GreatCircle.CalculatePosition(rightArrivalTaper, inboundBearing + turningDir, fixToFix), inboundBearing - 180, miles);
			for (int i = 0; i < 15; i++)
			{
				float arcAngle = ((float)i / 14) * 180;
				aa[i + 1] = GreatCircle.CalculatePosition(rightEntryMidpoint, dir == PolygonDirection.Anticlockwise ? inboundBearing - 90 - arcAngle : inboundBearing + 90 + arcAngle, radius);
			}
			// The second half ends at the 75% taper on the inbound leg, where the first half
			// began, closing the loop.
			aa[aa.Length - 1] = leftArrivalTaper;
			projectedPoints = MapDrawingUtilities.ProjectPositions(null, projection, new PolylineGeometry(aa));

			context.DrawLines(pen, projectedPoints);
			DrawArrowAtEndOfLine(context, pen.OutlineColor, projectedPoints[projectedPoints.Length - 2], projectedPoints[projectedPoints.Length - 1], arrowRadius, true);
			DrawArrowAtEndOfLine(context, pen.Color, projectedPoints[projectedPoints.Length - 2], projectedPoints[projectedPoints.Length - 1], arrowRadius, false);

			if (projection.Scale <= 100000)
			{
				projectedPoints = MapDrawingUtilities.ProjectPositions(null, projection, polyline);
				// Length and width are measured on screen from the original three points, for the
				// label fit test below.
				float length = PolygonUtilities.CalculateDistance(projectedPoints[0], projectedPoints[1]);
				float width = PolygonUtilities.CalculateDistance(projectedPoints[1], projectedPoints[2]);
				float heading = PolygonUtilities.GetAngleBetween(projectedPoints[0], projectedPoints[1]);

				// A level is printed only when the hold has exactly one traffic level and that
				// level is valid.
				if (detail.TrafficLevels.Length == 1 && detail.TrafficLevels[0].Level != VerticalPosition.Invalid)
				{
					string level = AirfieldTrafficGuidanceLevel.FormatCircuitLevel(detail.TrafficLevels[0].Level);
					using (Font font = FontSizing.CreateReadingFont(SdFontSize.Medium))
					{
						Size levelSize = context.MeasureText(level, font);
						PointF levelPosition;
						// If the text fits inside the racetrack with a pen width to spare, it goes
						// midway between the two turn centres; averaging degrees is enough for
						// points this close. Otherwise it goes outside, beyond the far leg, level
						// with the middle of the inbound leg.
						if (levelSize.Width < length - pen.Thickness * 2 && levelSize.Height < width - pen.Thickness * 2)
						{
							levelPosition = projection.WorldToLocalPlatform(new EarthPosition((leftEntryMidpoint.LongitudeInDegrees + rightEntryMidpoint.LongitudeInDegrees) / 2f, (leftEntryMidpoint.LatitudeInDegrees + rightEntryMidpoint.LatitudeInDegrees) / 2f));
						}
						else
						{
							levelPosition = PolygonUtilities.GetCirclePoint(PolygonUtilities.GetCirclePoint(projectedPoints[0], length / 2, heading), width + pen.Thickness + levelSize.Height / 2, heading - 90);
						}
						IndependentText.DrawRotatedLabel(context, font, level, levelPosition, heading - 90, TextVAlign.Middle, textColor, true);
					}
				}

				if (!string.IsNullOrEmpty(detail.Notes))
				{
					string name = detail.Notes;
					// A single-letter note is replaced by its phonetic word before drawing.
					if (name.Length == 1 && char.IsLetter(name[0]))
					{
						name = Phonetics.GetPhoneticString(name[0]);
					}

					using (Font size = FontSizing.CreateReadingFont(SdFontSize.Medium))
					{
						Size nameSize = context.MeasureText(name, size);
						// The name sits next to the middle of the inbound leg, on the side away
						// from the turn, offset by the pen width plus half the text height.
						PointF namePosition = PolygonUtilities.GetCirclePoint(PolygonUtilities.GetCirclePoint(projectedPoints[0], length / 2, heading), pen.Thickness + nameSize.Height / 2, heading - turningDir);
						IndependentText.DrawRotatedLabel(context, size, name, namePosition, heading - 90, TextVAlign.Middle, textColor, true);
					}
				}
				
			}
		}

		/// <summary>
		/// Combines orientation-only circuits that share a runway end. Only the first such circuit
		/// in the array with a given direction draws; later ones return early. The drawn arrow's
		/// label gathers this circuit's levels plus the levels of same-direction partners. Circuits
		/// with no matching runway are not drawn.
		/// </summary>
		static void DrawOrientationOnlyCircuits(DrawingContext context, PortableProjection projection, IEnumerable<Runway> runways, AirfieldTrafficGuidance detail, PelroZoPen pen, AirfieldTrafficGuidance[] otherTrafficGuidance, Color foreColor, Font font)
		{
			RunwayEnd runwayEnd;
			Runway runway = AirfieldTrafficGuidance.FindRunway(runways, detail.RunwayIdentifier, out runwayEnd);
			if (runway == null)
			{
				return; // nothing to go off
			}

			List<AirfieldTrafficGuidanceLevel> traffics = new List<AirfieldTrafficGuidanceLevel>();
			for (int i = 0; i < otherTrafficGuidance.Length; i++)
			{
				AirfieldTrafficGuidance other = otherTrafficGuidance[i];
				if (other != detail && other.IsOrientationOnlyCircuit)
				{
					RunwayEnd runwayEnd2;
					Runway runway2 = AirfieldTrafficGuidance.FindRunway(runways, other.RunwayIdentifier, out runwayEnd2);
					if (runway2 != null && runwayEnd2 == runwayEnd)
					{
						// if we're the second guidance in the runway & direction, could draw incorrectly, so just get out of there
						if (other.GetCircuitDirection() == detail.GetCircuitDirection() && i > Array.IndexOf(otherTrafficGuidance, detail))
						{
							return;
						}

						// source circuit first
						if (traffics.Count == 0)
						{
							// This circuit's own levels go in first, as soon as any other circuit
							// on the same end is found, even one with the opposite direction.
							traffics.AddRange(detail.TrafficLevels);
						}

						if (other.GetCircuitDirection() == detail.GetCircuitDirection())
						{
							traffics.AddRange(other.TrafficLevels);
						}
					}
				}
			}

			// A circuit alone on its runway end is labelled with its own levels.
			if (traffics.Count == 0)
			{
				traffics.AddRange(detail.TrafficLevels);
			}

			// An identifier containing '/' draws two arrows: the found end with the circuit's
			// direction, and the opposite end with left and right swapped.
			if (detail.RunwayIdentifier.IndexOf('/') != -1)
			{
				RunwayEnd reverseRunwayEnd = runwayEnd.OppositeEnd;
				CircuitDirection direction = detail.GetCircuitDirection();
				DrawSimpleCircuitArrow(context, projection, runwayEnd, detail, direction, pen, traffics.ToArray(), foreColor, font);
				CircuitDirection reverseDirection = direction == CircuitDirection.LeftHand ? CircuitDirection.RightHand : CircuitDirection.LeftHand;
				DrawSimpleCircuitArrow(context, projection, reverseRunwayEnd, detail, reverseDirection, pen, traffics.ToArray(), foreColor, font);
			}
			else
			{
				DrawSimpleCircuitArrow(context, projection, runwayEnd, detail, detail.GetCircuitDirection(), pen, traffics.ToArray(), foreColor, font);
			}
		}

		/// <summary>
		/// Draws a projected line with an outlined arrow at its last point, sized 2.5 times the pen
		/// thickness. When asked, it also draws a symbol-only label starting just beyond the arrow
		/// tip, oriented along the final segment. points needs at least two entries.
		/// </summary>
		static void DrawCircuitFragment(DrawingContext context, PortableProjection projection, AirfieldTrafficGuidanceLevel[] levels, ReadOnlySpan<PointF> points, PelroZoPen pen, bool drawTrafficType, Color foreColor, Font font)
		{
			context.DrawLines(pen, points);
			float arrowSize = pen.Thickness * 2.5f;
			DrawArrowAtEndOfLine(context, pen.OutlineColor, points[points.Length - 2], points[points.Length - 1], arrowSize, true);
			DrawArrowAtEndOfLine(context, pen.Color, points[points.Length - 2], points[points.Length - 1], arrowSize, false);

			if (drawTrafficType)
			{
				float heading = PolygonUtilities.GetAngleBetween(points[points.Length - 2], points[points.Length - 1]);
				PointF origin = PolygonUtilities.GetCirclePoint(points[points.Length - 1], arrowSize, heading);

				// No prefix text and no levels, so the label holds aircraft symbols only.
				object[] labelItems = CreateCircuitLabel(null, levels, false);
				MeasureCircuitLabel(context, font, labelItems);
				DrawCircuitLabel(context, font, labelItems, origin, heading, heading, foreColor);
			}
		}

		/// <summary>
		/// Builds a 10-point curved arrow starting at the opposite end's position. It steps 0.05 NM
		/// at a time, starting on the end's true bearing and turning 3 degrees per step: left for
		/// left-hand, right for right-hand. The nine legs cover 0.45 NM and the last leg heads 24
		/// degrees off the start. Nothing is drawn if the opposite end's position is unknown.
		/// </summary>
		static void DrawSimpleCircuitArrow(DrawingContext context, PortableProjection projection, RunwayEnd end, AirfieldTrafficGuidance detail, CircuitDirection circuitDirection, PelroZoPen pen, AirfieldTrafficGuidanceLevel[] traffics, Color foreColor, Font font)
		{
			EarthPosition opposite = end.OppositeEnd.EndPosition;
			if (opposite == EarthPosition.Unknown) return;

			EarthPosition[] geometry = new EarthPosition[10];
			geometry[0] = opposite;
			double bearing = end.GetTrueBearing();
			for (int i = 1; i < geometry.Length; i++)
			{
				EarthPosition p = GreatCircle.CalculatePosition(geometry[i - 1], bearing, .05);
				geometry[i] = p;
				bearing += (circuitDirection == CircuitDirection.LeftHand) ? -3 : 3;
			}

			// Shorten stubby ends
			if (ShouldChopEndsAtRunwaysEnd(detail) && end.EndPosition != EarthPosition.Unknown && end.OppositeEnd.EndPosition != EarthPosition.Unknown)
			{
                double chopDistance = (100 / 1852d);
                ChopEnds(geometry, chopDistance, new EarthPosition[] { end.EndPosition, end.OppositeEnd.EndPosition });
			}

			ReadOnlySpan<PointF> projectedPoints = MapDrawingUtilities.ProjectPositions(null, projection, new PolylineGeometry(geometry));
			// Traffic symbols are added only when there are levels and the map scale is 50000 or
			// less.
			DrawCircuitFragment(context, projection, traffics, projectedPoints, pen, traffics.Length > 0 && projection.Scale <= 50000, foreColor, font);
		}

		/// <summary>
		/// Returns an ordered label list: the optional prefix string first, then for each level its
		/// aircraft symbols and, when includeLevels is set and the level is valid, its formatted
		/// level string. A level flagged for powered aircraft and gliders gives plane, glider, then
		/// the level text. A flag counts only when all its bits are set.
		/// </summary>
		static object[] CreateCircuitLabel(string prepend, AirfieldTrafficGuidanceLevel[] trafficLevels, bool includeLevels)
		{
			List<object> labelItems = new List<object>();
			if (prepend != null)
			{
				labelItems.Add(prepend);
			}

			foreach (AirfieldTrafficGuidanceLevel level in trafficLevels)
			{
				if ((level.Traffic & AirfieldTrafficGuidanceTrafficType.NormalPoweredAircraft) == AirfieldTrafficGuidanceTrafficType.NormalPoweredAircraft)
				{
					labelItems.Add(AircraftSymbolType.SingleEngineFixedWingPlane);
				}
				if ((level.Traffic & AirfieldTrafficGuidanceTrafficType.Helicopters) == AirfieldTrafficGuidanceTrafficType.Helicopters)
				{
					labelItems.Add(AircraftSymbolType.Helicopter);
				}
				if ((level.Traffic & AirfieldTrafficGuidanceTrafficType.PowerGlider) == AirfieldTrafficGuidanceTrafficType.PowerGlider)
				{
					labelItems.Add(AircraftSymbolType.MotorGlider);
				}
				if ((level.Traffic & AirfieldTrafficGuidanceTrafficType.Gliders) == AirfieldTrafficGuidanceTrafficType.Gliders)
				{
					labelItems.Add(AircraftSymbolType.Glider);
				}
				if (includeLevels && level.Level != VerticalPosition.Invalid)
				{
					labelItems.Add(AirfieldTrafficGuidanceLevel.FormatCircuitLevel(level.Level));
				}
			}

			return labelItems.ToArray();
		}

		/// <summary>
		/// Width adds symbol size plus spacing for each symbol, and text width plus spacing for
		/// each string. Height comes only from text, so a symbol-only label measures zero high.
		/// Items of other types are ignored, and an empty list gives 0 by 0.
		/// </summary>
		static Size MeasureCircuitLabel(DrawingContext context, Font font, object[] labelItems)
		{
			Size totalSize = new Size(0, 0);
			foreach (object item in labelItems)
			{
				if (item is AircraftSymbolType)
				{
					totalSize.Width += aircraftSymbolSize + aircraftSymbolSpacing;
				}
				else if (item is string)
				{
					string text = (string)item;
					Size textSize = context.MeasureText(text, font);
					totalSize.Width += textSize.Width + aircraftSymbolSpacing;
					totalSize.Height = Math.Max(totalSize.Height, textSize.Height);
				}
			}
			return totalSize;
		}

		/// <summary>
		/// Symbol size and gap in pixels, from millimetres via ScaledRendering.MM, truncated to
		/// int. Measuring and drawing share these values so widths agree.
		/// </summary>
		static readonly int aircraftSymbolSize = (int)ScaledRendering.MM(5);
		static readonly int aircraftSymbolSpacing = (int)ScaledRendering.MM(1);

		/// <summary>
		/// Walks origin along angle. Before each item it advances half that item's measured width
		/// plus spacing, and after it the other half. Each item is therefore centred in the slot
		/// MeasureCircuitLabel reserved for it. Symbols are drawn at aircraftOrientation; text is
		/// rotated to angle plus 90.
		/// </summary>
		static void DrawCircuitLabel(DrawingContext context, Font font, object[] labelItems, PointF origin, float angle, float aircraftOrientation, Color foreColor)
		{
			foreach (object item in labelItems)
			{
				if (item is AircraftSymbolType)
				{
					origin = PolygonUtilities.GetCirclePoint(origin, (aircraftSymbolSize + aircraftSymbolSpacing) / 2, angle);

					AircraftDisplayOptions options = new AircraftDisplayOptions()
					{
						SymbolSizeMM = (float)aircraftSymbolSize / ScaledRendering.DotsPerInch * 25.4f,
						SolidFill = false,
						OutlineColor = foreColor,
						FillColor = ColorUtility.Transparent,
						ShadowColor = ColorUtility.Transparent
					};
					AircraftRendering.DrawPlanAircraft(context, (AircraftSymbolType)item, options, origin, aircraftOrientation);

					origin = PolygonUtilities.GetCirclePoint(origin, (aircraftSymbolSize + aircraftSymbolSpacing) / 2, angle);
				}
				else if (item is string)
				{
					string text = (string)item;
					Size textSize = context.MeasureText(text, font);
					origin = PolygonUtilities.GetCirclePoint(origin, (textSize.Width + aircraftSymbolSpacing) / 2, angle);
					IndependentText.DrawRotatedLabel(context, font, text, origin, angle + 90, TextVAlign.Middle, foreColor, true);
					origin = PolygonUtilities.GetCirclePoint(origin, (textSize.Width + aircraftSymbolSpacing) / 2, angle);
				}
			}
		}

		/// <summary>
		/// Labels a route with its notes followed by its runway identifier, trimmed, and skips
		/// empty text. The label sits at the middle of the longest raw segment, along its screen
		/// heading. Two-way routes get a both-directions label.
		/// </summary>
		private static void DrawRouteLabel(DrawingContext context, PortableProjection projection, AirfieldTrafficGuidance detail, Font font)
		{
			string runwayDirection = detail.RunwayIdentifier; ;
			if (detail.Notes != null)
			{
				runwayDirection = detail.Notes + " " + runwayDirection;
			}
			runwayDirection = runwayDirection.Trim();
			if (runwayDirection.Length == 0)
			{
				return;
			}

			EarthPosition p1, p2;
			FindLongestStraightLine(detail.Geometry.GetPointsUnfiltered(), out p1, out p2);

			PointF l1 = projection.WorldToLocalPlatform(p1);
			PointF l2 = projection.WorldToLocalPlatform(p2);
			float heading = PolygonUtilities.GetAngleBetween(l1, l2);
			float length = PolygonUtilities.CalculateDistance(l1, l2);
			PointF mid = PolygonUtilities.GetCirclePoint(l1, length / 2, heading);

			RouteRendering.DrawDirectionalLabel(context, runwayDirection, mid, heading, detail.GuidanceType == AirfieldTrafficGuidanceType.TwoWayCircuit ? AirwayDirection.ForwardsAndBackwards : AirwayDirection.Forwards, font, ColorUtility.White, ColorUtility.Black, ColorUtility.Black);
		}

		/// <summary>
		/// Fills a four-point arrowhead at end: two back corners at ±135 degrees, a tip ahead along
		/// the segment, and a notch point. For the outer copy everything grows by 0.4 mm, corners
		/// by 1.4 times that, and the notch moves behind end. Drawing the outer copy first in the
		/// outline colour leaves a visible border around the inner copy.
		/// </summary>
		static void DrawArrowAtEndOfLine(DrawingContext context, Color color, PointF justBeforeEnd, PointF end, float arrowRadius, bool outer)
		{
			float angle = PolygonUtilities.GetAngleBetween(justBeforeEnd, end);
			float outline = outer ? ScaledRendering.MM(0.4f) : 0;
			PointF[] points = new PointF[] {
				PolygonUtilities.GetCirclePoint(end, arrowRadius + outline * 1.4f, angle - 135),
				PolygonUtilities.GetCirclePoint(end, arrowRadius + outline, angle),
				PolygonUtilities.GetCirclePoint(end, arrowRadius + outline * 1.4f, angle + 135),
				PolygonUtilities.GetCirclePoint(end, outline, angle + 180)
			};
			context.DrawPolygon(points, new PelroZoSolidBrush(color), null);
		}

        /// <summary>
        /// Labels a circuit diagram at the middle of its longest leg. The text is the runway
        /// identifier plus RH for clockwise winding or LH otherwise, followed by traffic symbols
        /// and levels. When an opposite-runway circuit shares that leg, only one of the pair is
        /// labelled, and its text carries both runways.
        /// </summary>
        private static void DrawCircuitDiagramLabel(DrawingContext context, PortableProjection projection, IEnumerable<Runway> runways, AirfieldTrafficGuidance detail, AirfieldTrafficGuidance[] otherTrafficGuidance, Color foreColor, AirfieldDetailRenderingOptions options, Font font)
		{
			SpecificCircuitApproach approach = options.SelectedApproach as SpecificCircuitApproach;
			bool selectedApproachGuidance = approach != null && approach.Circuit.LateralCircuit == detail;
			EarthPosition mid1, mid2;
			FindLongestStraightLine(detail.Geometry.GetPointsUnfiltered(), out mid1, out mid2);
			PolygonDirection direction = detail.Geometry.GetPointsUnfiltered().GetPolygonDirection();

			// Calculate the string to print.
			string runwayDirection;
			if (detail.RunwayIdentifier.IndexOf('/') != -1)
			{
				// For "09/27L" wound clockwise, the text becomes "09RH / 27LH". The second runway
				// flies the same track the other way, so its hand is reversed.
				string i1 = StripTrailingLetter(detail.RunwayIdentifier.Substring(0, detail.RunwayIdentifier.IndexOf('/')));
				string i2 = StripTrailingLetter(detail.RunwayIdentifier.Substring(detail.RunwayIdentifier.IndexOf('/') + 1));
				runwayDirection = i1 + (direction == PolygonDirection.Clockwise ? "RH" : "LH");
				runwayDirection += " / " + i2 + (direction == PolygonDirection.Clockwise ? "LH" : "RH");
			}
			else
			{
				runwayDirection = StripTrailingLetter(detail.RunwayIdentifier) + (direction == PolygonDirection.Clockwise ? "RH" : "LH");
			}

			AirfieldTrafficGuidance nearCircuit;
			// Looks for another guidance with a segment within 0.1 NM of the longest leg's
			// midpoint that runs within 10 degrees of parallel, in either direction.
			// Double.MaxValue comes back when none is found, so the block is skipped.
			if (IsPositionOnOtherTGGeometry(new EarthPosition((mid1.LongitudeInDegrees + mid2.LongitudeInDegrees) / 2, (mid1.LatitudeInDegrees + mid2.LatitudeInDegrees) / 2),
				GreatCircle.CalculateHeading(mid1, mid2), otherTrafficGuidance, detail,
				out nearCircuit) < 0.1)
			{
				// The leg is shared but not with a true reciprocal partner (opposite runway,
				// opposite winding, identical levels). The label is left out to avoid overlapping
				// text.
				if (!AreRunwayIdentifiersOpposite(detail.RunwayIdentifier, nearCircuit.RunwayIdentifier) ||
					nearCircuit.Geometry.GetPointsUnfiltered().GetPolygonDirection() == direction ||
					AreTrafficLevelsDifferent(detail.TrafficLevels, nearCircuit.TrafficLevels))
				{
					return; // not the one drawn at this end... 
				}

				// label only from the base end, unless this is the selected approach's circuit
				Runway runway2 = AirfieldTrafficGuidance.FindRunway(runways, detail.RunwayIdentifier);
				// Of a reciprocal pair, only the circuit named by the runway's base identifier is
				// labelled, unless this is the selected approach's circuit.
				if ((runway2 == null || detail.RunwayIdentifier != runway2.BaseIdentifier) && !selectedApproachGuidance)
				{
					return;
				}

				// Appends the partner's identifier, unstripped, with the reversed hand.
				runwayDirection += " / " + (nearCircuit.RunwayIdentifier) + (direction == PolygonDirection.Clockwise ? "LH" : "RH");
			}

			// Work through all the traffic/level structures to find the right images to set.
			object[] labelItems = CreateCircuitLabel(projection.Scale > 50000 ? null : runwayDirection, detail.TrafficLevels, true);

			// Find the midpoint and angle of the axis of the line.
			PointF pp1 = projection.WorldToLocalPlatform(mid1);
			PointF pp2 = projection.WorldToLocalPlatform(mid2);
			// A normalised screen heading of 180 or more is flipped, with the ends swapped, so the
			// text reads upright. For example, 250 becomes 70.
			float heading = (float)BearingUtilities.Normalize(PolygonUtilities.GetAngleBetween(pp1, pp2));
			float distance = PolygonUtilities.CalculateDistance(pp1, pp2);

			if (heading >= 180)
			{
				// keep the label the right way up
				PointF swap = pp1;
				pp1 = pp2;
				pp2 = swap;
				heading -= 180;
			}

			// Find the size of the traffic symbols
			Size totalSize = MeasureCircuitLabel(context, font, labelItems);

			// Put the first traffic symbol halfway along the line, moved down by half the total height of the traffic symbols.
			PointF origin = PolygonUtilities.GetCirclePoint(pp1, distance / 2 - (totalSize.Width / 2), heading);
			origin = PolygonUtilities.GetCirclePoint(origin, totalSize.Height / 2 + ScaledRendering.MM(1), heading - 90);
			
			// Aircraft symbols are drawn at a fixed 45 degrees, whatever the leg heading.
			DrawCircuitLabel(context, font, labelItems, origin, heading, 45, foreColor);
		}

        /// <summary>
        /// Compares entries pairwise by position. The same levels in a different order count as
        /// different.
        /// </summary>
        private static bool AreTrafficLevelsDifferent(AirfieldTrafficGuidanceLevel[] trafficLevels1, AirfieldTrafficGuidanceLevel[] trafficLevels2)
        {
            if (trafficLevels1.Length != trafficLevels2.Length)
            {
                return true;
            }

            for (int i=0; i < trafficLevels1.Length; i++)
            {
                if (trafficLevels1[i].Traffic != trafficLevels2[i].Traffic)
                {
                    return true;
                }

                if (trafficLevels1[i].Level != trafficLevels2[i].Level)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Only identifiers of three or more characters ending in a letter lose that letter: "27L"
        /// becomes "27", while "9L" is kept.
        /// </summary>
        static string StripTrailingLetter(string runwayIdentifier)
		{
			// strip off 'L' or 'R' at the end of runway identifiers
			if (runwayIdentifier.Length >= 3 && char.IsLetter(runwayIdentifier, runwayIdentifier.Length - 1))
			{
				return runwayIdentifier.Substring(0, runwayIdentifier.Length - 1);
			}
			else
			{
				return runwayIdentifier;
			}
		}

		/// <summary>
		/// Maps traffic flags to symbol types with the same all-bits test and order as
		/// CreateCircuitLabel.
		/// </summary>
		static List<AircraftSymbolType> GetAircraftSymbolTypes(AirfieldTrafficGuidanceTrafficType traffic)
		{
			// work out what aircraft symbols we need.
			List<AircraftSymbolType> aircraft = new List<AircraftSymbolType>();
			if ((traffic & AirfieldTrafficGuidanceTrafficType.NormalPoweredAircraft) == AirfieldTrafficGuidanceTrafficType.NormalPoweredAircraft)
			{
				aircraft.Add(AircraftSymbolType.SingleEngineFixedWingPlane);
			}
			if ((traffic & AirfieldTrafficGuidanceTrafficType.Helicopters) == AirfieldTrafficGuidanceTrafficType.Helicopters)
			{
				aircraft.Add(AircraftSymbolType.Helicopter);
			}
			if ((traffic & AirfieldTrafficGuidanceTrafficType.PowerGlider) == AirfieldTrafficGuidanceTrafficType.PowerGlider)
			{
				aircraft.Add(AircraftSymbolType.MotorGlider);
			}
			if ((traffic & AirfieldTrafficGuidanceTrafficType.Gliders) == AirfieldTrafficGuidanceTrafficType.Gliders)
			{
				aircraft.Add(AircraftSymbolType.Glider);
			}
			return aircraft;
		}

        /// <summary>
        /// Both identifiers must parse (not -1), and their directions must differ by exactly 180,
        /// such as 90 and 270.
        /// </summary>
        static bool AreRunwayIdentifiersOpposite(string identifier1, string identifier2)
        {
            int id1 = RunwayEnd.ParseRunwayIdentifierToMagneticDirection(identifier1);
            int id2 = RunwayEnd.ParseRunwayIdentifierToMagneticDirection(identifier2);
            if (id1 != -1 && id2 != -1)
            {
                if (id2 == id1 + 180 || id1 == id2 + 180)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the endpoints of the longest great-circle segment; on ties the earliest segment
        /// wins. positions needs at least two points.
        /// </summary>
        static void FindLongestStraightLine(EarthPosition[] positions, out EarthPosition p1, out EarthPosition p2)
        {
			p1 = positions[0];
			p2 = positions[1];
            double maximumLength = GreatCircle.CalculateDistance(positions[0], positions[1]);
            for (int i = 2; i < positions.Length; i++)
            {
                double length = GreatCircle.CalculateDistance(positions[i - 1], positions[i]);
                if (length > maximumLength)
                {
                    p1 = positions[i - 1];
                    p2 = positions[i];
                    maximumLength = length;
                }
            }
        }

		/// <summary>
		/// Trimming at runway ends applies to circuit diagrams, standard routes and one-way
		/// circuits. Two-way circuits and holds keep their full length.
		/// </summary>
		static bool ShouldChopEndsAtRunwaysEnd(AirfieldTrafficGuidance detail)
		{
			switch (detail.GuidanceType)
			{
				case AirfieldTrafficGuidanceType.CircuitDiagram:
					return true;

				case AirfieldTrafficGuidanceType.Standard:
				case AirfieldTrafficGuidanceType.OneWayCircuit:
					return true;

				default:
					return false;
			}
		}

		/// <summary>
		/// simple is set for orientation-only circuits: a translucent line with transparent outline
		/// and arrows. Secondary-aircraft guidance always gets one line colour with black outline
		/// and arrows. Otherwise routes, holds and other types each get their own line and outline
		/// colours, with black arrows.
		/// </summary>
		public static void GetTrafficGuidanceColors(AirfieldTrafficGuidanceType type, bool forSecondaryAircraft, bool simple, out Color lineColor, out Color outlineColor, out Color arrowColor)
		{
			if (simple)
			{
				lineColor = ColorUtility.FromArgb(64, 0, 0, 0);
				outlineColor = ColorUtility.Transparent;
				arrowColor = ColorUtility.Transparent;
			}
			else
			{
				if (!forSecondaryAircraft)
				{
					if (type == AirfieldTrafficGuidanceType.TwoWayCircuit || type == AirfieldTrafficGuidanceType.OneWayCircuit || type == AirfieldTrafficGuidanceType.Standard)
					{
						lineColor = ColorUtility.FromArgb(255, 192, 255);
						if (type == AirfieldTrafficGuidanceType.OneWayCircuit)
						{
							lineColor = ColorUtility.FromArgb(255, 170, 170);
						}
						else if (type == AirfieldTrafficGuidanceType.Standard)
						{
							lineColor = ColorUtility.FromArgb(193, 231, 255);
						}
						outlineColor = ColorUtility.FromArgb(92, 0, 220);
					}
					else if (type == AirfieldTrafficGuidanceType.Hold)
					{
						lineColor = Color.Yellow;
						outlineColor = Color.Black;
					}
					else
					{
						lineColor = ColorUtility.White;
						outlineColor = ColorUtility.Black;
					}
					arrowColor = ColorUtility.Black;
				}
				else
				{
					lineColor = ColorUtility.FromArgb(160, 255, 255);
					outlineColor = ColorUtility.Black;
					arrowColor = ColorUtility.Black;
				}
			}
		}

		/// <summary>
		/// Scales above 100000 get the thinnest line. Exactly 100000 falls to the second branch,
		/// 50000 to 99999 to the third, and anything smaller to the thickest. At 75000 this gives a
		/// 0.75 mm line and a 2 mm arrow radius. Secondary aircraft multiply the line by 0.66, and
		/// arrow thickness is always 0.75 of the final line. dashStyle is always solid.
		/// </summary>
		public static void GetTrafficGuidanceDrawingMetrics(AirfieldTrafficGuidanceType guidanceType, bool forSecondaryAircraft, double mapScale, out float lineThickness, out float arrowRadius, out float arrowThickness, out PelroZoDashStyle dashStyle)
		{
			dashStyle = PelroZoDashStyle.Solid;

			if (mapScale > 100000)
			{
				lineThickness = ScaledRendering.MMPrecise(0.5f);
				arrowRadius = ScaledRendering.MM(1.30f);
			}
			else if (mapScale >= 100000)
			{
				lineThickness = ScaledRendering.MM(0.66f);
				arrowRadius = ScaledRendering.MM(1.50f);
			}
			else if (mapScale >= 50000)
			{
				lineThickness = ScaledRendering.MM(0.75f);
				arrowRadius = ScaledRendering.MM(2.00f);
			}
			else
			{
				lineThickness = ScaledRendering.MM(1.00f);
				arrowRadius = ScaledRendering.MM(3.00f);
			}

			if (forSecondaryAircraft)
			{
				lineThickness *= 0.66f;
			}

			arrowThickness = lineThickness * 0.75f;
		}

        /// <summary>
        /// Checks every segment of every other guidance and keeps the one with the smallest
        /// cross-track error under 0.1 NM whose track is within 10 degrees of direction, either
        /// way. It returns that error and sets found to its guidance. With no match it returns
        /// Double.MaxValue and found stays null.
        /// </summary>
        static double IsPositionOnOtherTGGeometry(EarthPosition midPoint, double direction, AirfieldTrafficGuidance[] otherTrafficGuidance, AirfieldTrafficGuidance notThisOne, out AirfieldTrafficGuidance found)
        {
            found = null;
            double closest = Double.MaxValue;
            foreach (AirfieldTrafficGuidance tgd in otherTrafficGuidance)
            {
                if (tgd != notThisOne)
                {
                    EarthPosition[] positions = tgd.Geometry.GetPointsUnfiltered();
                    for (int i = 1; i < positions.Length; i++)
                    {
                        EarthPosition x1 = positions[i - 1];
                        EarthPosition x2 = positions[i];
                        GreatCircle gc = new GreatCircle(x1, x2);
                        double ef = gc.CalculateCrossTrackError(midPoint);
                        bool closeDirection = Math.Abs(BearingUtilities.GetDifference(gc.Track, direction)) < 10 || Math.Abs(BearingUtilities.GetDifference(gc.Track, direction + 180)) < 10;
                        if (Math.Abs(ef) < 0.1 & closeDirection && Math.Abs(ef) < closest)
                        {
                            closest = ef;
                            found = tgd;
                        }
                    }
                }
            }

            return closest;
        }

        /// <summary>
        /// Finds the cross-track distance from the point to the nearest segment of another guidance that the point lies
        /// alongside, ignoring segments whose heading is close to the given direction.
        /// </summary>
        static double GetDistanceFromOtherTGGeometry(EarthPosition midPoint, AirfieldTrafficGuidance[] otherTrafficGuidance, AirfieldTrafficGuidance notThisOne, double direction)
        {
            double closest = Double.MaxValue;
            foreach (AirfieldTrafficGuidance tgd in otherTrafficGuidance)
            {
                if (tgd != notThisOne)
                {
                    EarthPosition[] positions = tgd.Geometry.GetPointsUnfiltered();
                    for (int i = 1; i < positions.Length; i++)
                    {
                        EarthPosition x1 = positions[i - 1];
                        EarthPosition x2 = positions[i];
                        double bearing = GreatCircle.CalculateHeading(x1, x2);
                        double length = GreatCircle.CalculateDistance(x1, x2);
                        double bearingToPoint = GreatCircle.CalculateHeading(x1, midPoint);
                        // Only segments whose start sees the point within 90 degrees of the
                        // segment bearing count, so points behind the segment start are ignored.
                        if (Math.Abs(BearingUtilities.GetDifference(bearing, bearingToPoint)) <= 90)
                        {
                            double alongTrackError;
                            double ef = Math.Abs(GreatCircle.CalculateCrossTrackError(x1, x2, midPoint, out alongTrackError));
                            // The along-track distance must not exceed the segment length, so only
                            // points beside the segment, not beyond its end, are measured.
                            if (alongTrackError <= length)
                            {
                                if (ef < closest)
                                {
                                    // Passing NaN as direction turns off the near-parallel
                                    // exclusion.
                                    if (Double.IsNaN(direction) || !BearingUtilities.AreAnglesClose(direction, bearing, 10.0))
                                    {
                                        closest = ef;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return closest;
        }

		/// <summary>
		/// Moves the ends of a circuit inwards if they reach a runway
		/// </summary>
		static void ChopEnds(EarthPosition[] points, double chopDistance, EarthPosition[] runwayEnds)
		{
			// For each runway end within 0.05 NM of the first point, that point is moved
			// chopDistance toward the second point. Otherwise, if the end is near the last point,
			// that point is moved toward the one before. Each runway end trims at most one end of
			// the line. A 0.5 NM first leg with a 0.054 NM chop leaves the new first point 0.446
			// NM from point 1. The array is changed in place.
			foreach (EarthPosition end in runwayEnds)
			{
				if (GreatCircle.CalculateDistance(points[0], end) < 0.05)
				{
					double distance = GreatCircle.CalculateDistance(points[0], points[1]);
					double heading = GreatCircle.CalculateHeading(points[0], points[1]);

					if (distance > chopDistance) // only if the distance of the whole traffic guidance is longer than the "shorten" distance, shouldn't normally happen
					{
						// heading - 180 points from points[1] back toward the old first point, so
						// the new point lies on the same leg, shortened.
						points[0] = GreatCircle.CalculatePosition(points[1], heading - 180, distance - chopDistance);
					}
				}
				else if (GreatCircle.CalculateDistance(points[points.Length - 1], end) < 0.05)
				{
					double distance = GreatCircle.CalculateDistance(points[points.Length - 1], points[points.Length - 2]);
					double heading = GreatCircle.CalculateHeading(points[points.Length - 1], points[points.Length - 2]);

					if (distance > chopDistance) // only if the distance of the whole traffic guidance is longer than the "shorten" distance, shouldn't normally happen
					{
						points[points.Length - 1] = GreatCircle.CalculatePosition(points[points.Length - 2], heading - 180, distance - chopDistance);
					}
				}
			}
		}

		/// <summary>
		/// Keeps both endpoints and replaces each interior corner with an arc. Turns sharper than
		/// 135 degrees, turns under 10 degrees, and corners whose next point repeats are kept as
		/// plain points. The radius is cut to the shorter adjacent leg when either leg is shorter
		/// than radiusMiles.
		/// </summary>
		public static PolylineGeometry SmoothPolylineCorners(EarthPosition[] line, double radiusMiles)
		{
			List<EarthPosition> newPoints = new List<EarthPosition>();
			newPoints.Add(line[0]);
			for (int i = 1; i < line.Length - 1; i++)
			{
				EarthPosition p1 = line[i - 1];
				EarthPosition p2 = line[i];
				EarthPosition p3 = line[i + 1];

				double inbound = GreatCircle.CalculateHeading(p1, p2);
				double outbound = GreatCircle.CalculateHeading(p2, p3);
				double inboundDistance = GreatCircle.CalculateDistance(p1, p2);
				double outboundDistance = GreatCircle.CalculateDistance(p2, p3);
				double delta = BearingUtilities.GetDifference(inbound, outbound);
				if (delta < -135 || delta > 135 || Math.Abs(delta) < 10 || p2 == p3)
				{
					newPoints.Add(p2);
				}
				else
				{
					// Find the radius to shave across the corner and draw the smoothing arc.
					double radius = radiusMiles;
					if (inboundDistance < radius || outboundDistance < radius)
					{
						radius = Math.Min(inboundDistance, outboundDistance);
					}
					double signedBisection = delta / 2;
					// 0.0174532 converts degrees to radians. For a 90-degree turn with radius
					// 0.162 NM, the centre lies 0.162 / cos 45° ≈ 0.229 NM from the corner.
					double centreDistance = radius / Math.Cos(signedBisection * 0.0174532);
					// The centre bearing is offset 90 degrees to the inside of the turn, left for
					// negative delta and right for positive, then rotated by half the turn.
					double centreBearing = delta < 0 ? inbound - 90 + delta / 2 : inbound + 90 + delta / 2;

					// The step of the arc that's in contact with the corner is not tangent to the inbound leg, so we have to find the tangent points
					// by reversing.
					EarthPosition centre = GreatCircle.CalculatePosition(p2, centreBearing, centreDistance);
					// The arc's end points are where perpendiculars from the centre meet the
					// inbound leg (centre2) and the outbound leg (centre3). The arc therefore
					// starts and ends on the legs.
					EarthPosition centre2 = delta < 0 ? GreatCircle.CalculateIntersection(p2, inbound - 180, centre, inbound + 90) : GreatCircle.CalculateIntersection(p2, inbound - 180, centre, inbound - 90);
					EarthPosition centre3 = delta < 0 ? GreatCircle.CalculateIntersection(p2, outbound, centre, outbound + 90) : GreatCircle.CalculateIntersection(p2, outbound, centre, outbound - 90);
					double segmentDistance = GreatCircle.CalculateDistance(centre, centre2);

					// The arc runs from the inbound tangent point to the outbound one around
					// centre. Its sweep direction follows the sign of delta, and its radius is the
					// centre's distance to centre2.
					foreach (EarthPosition p in ComplexGeometry.GetArcPoints(delta > 0, centre2, centre, centre3, segmentDistance))
					{
						newPoints.Add(p);
					}
				}
			}
			newPoints.Add(line[line.Length - 1]);
			return new PolylineGeometry(newPoints.ToArray());
		}
	}
}
