/*
 * Draws airspace entities onto a projected map and builds the labels and hit-test results that go
 * with them. RenderAirspace takes one airspace at a time and decides what to do with it: skip it,
 * pass it to the sporting-area renderer, or fill, outline and label it itself. Airspaces that the
 * renderer allows to merge are collected into AirspaceAggregation groups in the render session.
 * RenderAllAggregateAirspace later offsets and unions each group with Clipper, clips the result to
 * the screen and fills and strokes it. The remaining public helpers build label text, draw rotated
 * labels and a gloss, paint the orthographic side view, and choose which airspaces appear in the
 * virtual radar view.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using Garvelix.Mapping;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.PelroZo.Drawing;
using RenderingFlags=Garvelix.PelroZo.Drawing.AirspaceRenderFlags;
using Bridge = Garvelix.PelroZo.Drawing.ClipperBridge;

namespace Garvelix.PelroZo.Mapping
{
	static class AirspaceRendering
	{
		public static void RenderAirspace(RenderEntityEventArgs e, AirspaceEntity airspace, AreaGeometry geometry, PelroZoRenderSession state,
										 float waypointScale, AirspaceFillRule overrideFillRule, DataManager dataManager)
		{
			// FIRs are recorded as on screen before the ShowFir check, so they are listed even
			// when they are not drawn.
			if(airspace.Type == AirspaceType.Fir) state.OnscreenFirs.Add(airspace);
			if (airspace.Type == AirspaceType.Fir && !state.MappingOptions.CurrentMappingOptions.ShowFir)
				return;

			RenderingFlags renderFlags = RenderingFlags.None;
			if (state.MappingOptions.WeekendView && airspace.Active == AirspaceActive.WeekDay)
				renderFlags |= RenderingFlags.DrawFaded;
			// Scale is a denominator, so smaller values mean closer zoom; this flag is set at
			// 1:500000 or closer.
			if (e.Projection.Scale <= 500000)  // 500000 = 500sm
				renderFlags |= RenderingFlags.EnrouteScaleOrLarger;

			// Fetch thickness (pen) and fill pen sizes for this airspace
			float pen;
			float fillPen;
			PelroZoBrush fill;
			AirspaceFillRule fillRule;
			// Pen sizes come from pixels per nautical mile and scale: pen is the outline width and
			// fillPen is the width of the inner fill band.
			ChartRenderer.GetAirspacePenSizes((float)e.Projection.RoughPixelsPerNauticalMile, (float)e.Projection.Scale, out pen, out fillPen);
			fill = state.ChartRenderer.CreateAirspaceFillBrush(airspace, renderFlags, out fillRule);

			// Casting -1 to the enum is the "no override" sentinel; any other value replaces the
			// rule that came with the brush.
			if (overrideFillRule != (AirspaceFillRule)(-1))
				fillRule = overrideFillRule;

            // Override the fill-at-ground rule and force the airspaces to be filled if we are zoomed in (to keep things looking clean)
			bool fillAtGroundLevel = fillRule == AirspaceFillRule.AlwaysFill || (fillRule == AirspaceFillRule.FillAtGroundLevel && airspace.VerticalGeometry.Bottom.Value > 0);

			// Fill everything always when zoomed in
			if (e.Projection.Scale <= 150000 || state.ChartFeatures == ChartFeatures.Ifr)
				fillAtGroundLevel = true;

			// A restricted area named "General" with no subtype can still be hit-tested but is
			// never drawn.
			if (airspace.Type == AirspaceType.RestrictedArea && airspace.SubType.Length == 0 && airspace.Name == "General")
			{
				e.AddResult(EntityRenderResult.CreateHitTestAreaGeometry(e.Entity, geometry));
				return;
			}
			
			// FIS areas with the FIS subtype and UK listening-squawk areas get a hit-test result
			// here, because the check at the end of the method skips FIS. A listening-squawk area
			// without the FIS subtype still returns in the next block.
			if(airspace.Type == AirspaceType.Fis)
			{
				if (airspace.SubType == "FIS" || airspace.IsUKListeningSquawk())
					e.AddResult(EntityRenderResult.CreateHitTestAreaGeometry(e.Entity, geometry));
			}
			// Only FIS-subtype areas that the options allow, that start at ground level, and that
			// are not excluded by identifier or notes go on to be drawn.
			if (airspace.Type == AirspaceType.Fis)
			{
				if (airspace.SubType != "FIS")
					return;
				if (!state.MappingOptions.CurrentMappingOptions.ShowFis)
					return;
				if (airspace.VerticalGeometry.Bottom.Value > 0)
					return;
				if (airspace.Identifier ==  "LF" || airspace.Notes == "HIDE")
					return;
			}

			// Each sporting-area kind is drawn wholly by SportingAreaRendering and the method
			// returns. Those areas therefore skip aggregation, alterations, labels and the final
			// hit-test result. The first matching test wins.
			if (airspace.IsWinchLaunching())
			{
				SportingAreaRendering.RenderWinchLaunching(e, airspace, state.ChartRenderer, renderFlags, pen, waypointScale, dataManager);
				return;
			}
			if (airspace.IsParachuteDropzone())
			{
				SportingAreaRendering.RenderParachuteDropzone(e, airspace, state.ChartRenderer, renderFlags, pen, waypointScale);
				return;
			}
			if (airspace.IsHangGliding() || airspace.IsParaGliding())
			{
				SportingAreaRendering.RenderParaGlidingOrHangGliding(e, airspace, state.ChartRenderer, renderFlags, pen, waypointScale);
				return;
			}
			if (airspace.IsAerobatics())
			{
				SportingAreaRendering.RenderAerobatics(e, airspace, state.ChartRenderer, renderFlags, pen);
				return;
			}

			PelroZoPen outline = state.ChartRenderer.CreateAirspaceOutlinePen(airspace, pen, renderFlags);
			// Only the outer ring is projected. Holes are ignored for clipping, edge drawing and
			// labelling.
			var outerRing = ProjectOuterPolygon(e.RenderingEnvironment, e.Projection, geometry);

			PointF[] polygon;
			bool fullRect = false;

			// When the geometry is not fully inside the view, the ring is clipped to the client
			// bounds. The bounds are first grown by the outline thickness, so the edges made by
			// clipping lie a pen width outside the visible area.
			if (!e.Projection.ClippingRegion.Contains(geometry.ClippingRegion))
			{
				RectangleF ra = e.Projection.GetClientBoundsInPlatformCoordinates();
				if (outline != null) ra.Inflate(outline.Thickness, outline.Thickness);

				polygon = PolygonUtilities.ClipPolygonToRectangle(outerRing, ra);
				// Fewer than three points means none of the ring is visible. Returning here also
				// skips the hit-test result.
				if (polygon.Length < 3)
					return;

				RectangleF bounds = PolygonUtilities.GetPolygonBounds(polygon);
				// A four-point result whose rounded bounds match the rounded view rectangle means
				// the airspace covers the whole view. The edge-band fill is then skipped.
				if (polygon.Length == 4 && Rectangle.Round(ra) == Rectangle.Round(bounds))
					fullRect = true;
			}
			else
				polygon = outerRing.ToArray();

			// We have worked out which airspace is within the bounds of the map, so we add those to the list
			//	to be aggregated if appropriate.
			bool aggregated = false;
			// Aggregated airspaces still get their outline and labels here. Their fill is left to
			// RenderAllAggregateAirspace, which draws the merged blocks.
			if (!e.Job.IsRenderAhead && state.ChartRenderer.CanAirspaceBeAggregated(airspace) && state.AirspaceBlocks != null)
			{
				AddAirspaceToAggregations(state.AirspaceBlocks, airspace, state.ChartRenderer);
				aggregated = true;
			}

			// Always draw alterations before drawing the airspaces as they should be drawn under the airspaces (it is less visually jarring)
			if (airspace.Identifier.Length > 0 && dataManager != null && !(state.ChartRenderer is HeatmapChartRenderer))
			{
				// Alterations are looked up only for airspaces with an identifier, and not for the
				// heatmap renderer.
				var alterations = dataManager.AirspaceAlterationsManager.FindAlterations(airspace, false, state.NotamMappingOptions);
				if (alterations != null)
					RenderAirspaceAlterations(e, airspace, geometry, alterations);
			}

			if (fill != null)
			{
				// When fillAtGroundLevel is false the whole geometry is filled. When it is true
				// only a band fillPen wide is filled along the inside of the edges, and that band
				// is left out for aggregated or full-view airspaces.
				if (!fillAtGroundLevel)
					MapDrawingUtilities.DrawTwoDimensionalGeometry(e.Context, e.RenderingEnvironment, e.Projection, geometry, fill, null);
				else if (!aggregated && !fullRect)
				{
					var path = MapDrawingUtilities.ConfigurePath(e.RenderingEnvironment, e.Projection, geometry);
					e.Context.FillPathEdges(path, fill, fillPen);
				}
			}

			if (outline != null)
			{				
				// FIR and FIS edges are drawn through the session's shared render states from the
				// clipped polygon. Close-dot outlines are stroked inside the path and are left out
				// when printing at 1:25000 or closer.
				if (airspace.Type == AirspaceType.Fir && state.FirRenderState != null)
					state.FirRenderState.DrawEdges(e.Context, polygon, outline, airspace, true);
				else if(airspace.Type == AirspaceType.Fis && state.FisRenderState != null)
					state.FisRenderState.DrawEdges(e.Context, polygon, outline, airspace, true);
				else if (outline.DashStyle == PelroZoDashStyle.CloseDots)
				{
					var path = MapDrawingUtilities.ConfigurePath(e.RenderingEnvironment, e.Projection, geometry);
					if (!e.Printing || e.Projection.Scale > 25000)
						e.Context.StrokeInsidePath(path, outline);
				}
                else
                    MapDrawingUtilities.DrawTwoDimensionalGeometry(e.Context, e.RenderingEnvironment, e.Projection, geometry, null, outline);
			}

			// Labels appear at 1:750000 or closer, and only if something was filled or outlined.
			// Types not listed in the switch get no label.
			if(e.Projection.Scale <= 750000)
			{
                if (fill != null || outline != null)
                {
					switch (airspace.Type)
					{
						case AirspaceType.ClassA:
						case AirspaceType.ClassB:
						case AirspaceType.ClassC:
						case AirspaceType.ClassF:
						case AirspaceType.ControlZone:
						case AirspaceType.ClassD:
						case AirspaceType.ClassE:
						case AirspaceType.Special:
						
						case AirspaceType.Fir:
						case AirspaceType.DangerArea:
						case AirspaceType.ProhibitedArea:
						case AirspaceType.RestrictedArea:
						{
							LabelAirspace(e, airspace, state.ChartRenderer, geometry, polygon, outline);
						}
						break;
						case AirspaceType.Fis:
							{
								// Only ground-based FIS-subtype areas are labelled, which matches
								// the drawing filter above.
								if (airspace.SubType == "FIS" && airspace.VerticalGeometry.Bottom.Value == 0)
								{
									LabelAirspace(e, airspace, state.ChartRenderer, geometry, polygon, outline);
								}
							}
							break;
						case AirspaceType.Notam:
							{
								// NOTAM areas are labelled only when they are NotamDefaultAirspace
								// instances.
								var nda = airspace as NotamDefaultAirspace;
								if (nda == null)
									break;

								LabelAirspace(e, airspace, state.ChartRenderer, geometry, polygon, outline);
							}
							break;
					}
                }
			}
			else if (airspace.Type == AirspaceType.Fir)
			{
				// Zoomed out past 1:3000000, a FIR gets a large centred name and identifier
				// instead of an edge label. Between 1:750000 and 1:3000000 it gets the normal
				// label.
				if (e.Projection.Scale > 3000000)
				{
					PointF ptCentroid;
					// The stored label position is used only if it is valid and projects inside
					// the visible polygon; otherwise the polygon centroid is used.
					EarthPosition labelPosition = AirspaceEntity.GetFirLabelPosition(airspace.Identifier);
					if (EarthPosition.IsValid(labelPosition))
					{
						PointF ptLabel = e.Projection.WorldToLocalPlatform(labelPosition);
						if (!PolygonUtilities.PointInPolygon(polygon, ptLabel))
							labelPosition = EarthPosition.Unknown;
					}
					ptCentroid = EarthPosition.IsValid(labelPosition) ? e.Projection.WorldToLocalPlatform(labelPosition) : PolygonUtilities.ComputeCentroid(polygon);

					// draw name of FIR at central point
					string label = airspace.GetNameForDisplay() + Environment.NewLine + airspace.Identifier;
					Size textsize = e.Context.MeasureText(label, e.Fonts.LargeFont);
					// The text box is centred on the point; for example, a centroid of (400,300)
					// and text measuring 120x40 give a rectangle at (340,280).
					var rect = new Rectangle((int)ptCentroid.X - textsize.Width / 2, (int)ptCentroid.Y - textsize.Height / 2, textsize.Width, textsize.Height);
					IndependentText.DrawOutlinedText(e.Context, label, e.Fonts.LargeFont, rect,
						TextHAlign.Center, TextVAlign.Middle, true, ColorUtility.Black, ColorUtility.White);
				}
				else
				{
					LabelAirspace(e, airspace, state.ChartRenderer, geometry, polygon, outline);
				}
			}

			// FIR and FIS are excluded here because FIS is handled above. At 1:10000 or closer no
			// hit-test result is added by this line.
			if (airspace.Type != AirspaceType.Fir && airspace.Type != AirspaceType.Fis && e.Projection.Scale > 10000)
				e.AddResult(EntityRenderResult.CreateHitTestAreaGeometry(e.Entity, geometry));
		}

		/// <summary>
		///   Projects the points making up the outer polygon and returns them.
		/// </summary>
		static ReadOnlySpan<PointF> ProjectOuterPolygon(MapRenderingEnvironment renderingEnvironment, PortableProjection projection, AreaGeometry geometry)
		{
			// When HolyPolygonGeometry has more than one ring, StartIndices[1] is where the second
			// ring begins. For example, StartIndices {0, 40, 55} keeps the first 40 points.
			var points = MapDrawingUtilities.ProjectPositions(renderingEnvironment, projection, geometry);
			var hpm = geometry as HolyPolygonGeometry;
			int count = hpm != null ? hpm.StartIndices.Length : 0;
			if (count > 1)
				points = points.Slice(0, hpm.StartIndices[1]);
			return points;
		}

		/// <summary>
		/// The first group whose template the renderer says aggregates with this airspace receives
		/// its geometry. If no group matches, a new group is started with this airspace as its
		/// template.
		/// </summary>
		static void AddAirspaceToAggregations(List<AirspaceAggregation> aggregations, AirspaceEntity airspace, ChartRenderer chartRenderer)
		{
			foreach (var a in aggregations)
				if (chartRenderer.IsAirspaceAggregateWith(a.TemplateAirspace, airspace))
				{
					a.Geometries.Add(airspace.Geometry);
					return;
				}
			aggregations.Add(new AirspaceAggregation(airspace));
		}

		public static float GetAirspaceAlterationThickness(float pixelsPerNauticalMile)
		{
			// The smaller of pixels per nautical mile and 3 mm, times 1.75. For example, 2 px/NM
			// with a larger 3 mm value gives 3.5.
			return Math.Min(pixelsPerNauticalMile, ScaledRendering.MM(3f)) * 1.75f;
		}

		static void RenderAirspaceAlterations(RenderEntityEventArgs e, AirspaceEntity airspace, AreaGeometry geometry, AirspaceAlterations alterations)
		{
			GraphicsPath path = MapDrawingUtilities.ConfigurePath(e.RenderingEnvironment, e.Projection, geometry);
			float thickness = GetAirspaceAlterationThickness((float)e.Projection.RoughPixelsPerNauticalMile);
			RenderAirspaceAlterations(e.Context, airspace, path, thickness, alterations);
		}

		/// <summary>
		/// Every NOTAM is classified by Code2: CD or AW counts as deactivation, an activating code
		/// as activation, and anything else as uncertain. Up to three translucent lines (alpha 125)
		/// are drawn inside the path, in the order activation, deactivation, uncertain, so later
		/// ones paint over earlier ones.
		/// </summary>
		public static void RenderAirspaceAlterations(DrawingContext context, AirspaceEntity airspace, GraphicsPath path, float thickness, AirspaceAlterations alterations)
		{
			bool activation = false;
			bool deactivation = false;
			bool uncertain = false;

			foreach (Notam notam in alterations.Notams)
			{
				if (notam.Code2 == "CD" || notam.Code2 == "AW")
					deactivation = true;
				else if (NotamInterpretation.IsCode2Activated(notam.Code2))
					activation = true;
				else
					uncertain = true;
			}
			foreach (AupAirspaceChange aupChange in alterations.AupChanges)
			{
				// Any AUP change counts as activation; the loop only needs to find one entry.
				if (activation)
					continue;
				activation = true;
			}

			if (airspace.Type == AirspaceType.RestrictedArea)
				thickness *= 0.5f;  // dashes in lines for alteration pens are twice the thickness of the pen

			if (activation)
				DrawLineInsidePath(context, path, Color.FromArgb(125, PelroZoColorTable.ActivatedColor), thickness);
			if (deactivation)
				DrawLineInsidePath(context, path, Color.FromArgb(125, PelroZoColorTable.DeactivatedColor), thickness);
			if (uncertain)
				DrawLineInsidePath(context, path, Color.FromArgb(125, PelroZoColorTable.ChangedColor), thickness);
		}

		/// <summary>
		/// A new pen is made for each line.
		/// </summary>
		static void DrawLineInsidePath(DrawingContext context, GraphicsPath path, Color color, float thickness)
		{
			var pen = new PelroZoPen(color, thickness);
			context.StrokeInsidePath(path, pen);
		}

		/// <summary>
		/// For each group, every geometry is projected into Clipper integer polygons and offset
		/// outward with round joins. Because offset output is unioned, overlapping or nearby shapes
		/// become single blocks, which are then clipped and drawn. One shared pen size is computed
		/// for all groups.
		/// </summary>
		public static void RenderAllAggregateAirspace(RenderEntityEventArgs e, ChartRenderer renderer, List<AirspaceAggregation> aggregations, bool weekendView)
        {
            float pen;
            float fillPen;
            ChartRenderer.GetAirspacePenSizes((float)e.Projection.RoughPixelsPerNauticalMile, (float)e.Projection.Scale, out pen, out fillPen);

			// We should be able to reuse the objects below, so they need to be list/array objects
			var polygons = new List<List<ClipperLib.IntPoint>>();
            // The Clipper offset is created with a miter limit of 2 and an arc tolerance of 0.25.
            // It is reused across groups after Clear().
            ClipperLib.ClipperOffset co = new ClipperLib.ClipperOffset(2, 0.25);

            foreach (AirspaceAggregation aggregation in aggregations)
            {
				// Clear out the polygons object so we can reuse it

				// NOTES: Remember that Clear() does not reset the capacity
				polygons.Clear();

				// Add the geometries to the 'polygon' list to be processed below
				foreach (var geometry in aggregation.Geometries)
					Bridge.AddPolygonsToPolygonList(polygons, e.RenderingEnvironment, e.Projection, geometry);

				// Clear out the clipper offset object so we can reuse it
				co.Clear();
                // etClosedPolygon treats every path as a closed outline.
                co.AddPaths(polygons, ClipperLib.JoinType.jtRound, ClipperLib.EndType.etClosedPolygon);

				// Create a fresh solutionPolygons object - reusing it was getting too big and soaking up the memory
				var solutionPolygons = new List<List<ClipperLib.IntPoint>>();

                // Execute the offset operation, producing our aggregated airspace blocks
                co.Execute(ref solutionPolygons, 10);

                // The clip rectangle is always set to the client bounds, so clipping in
                // RenderAggregateAirspacePolygons runs unless those bounds are empty.
                RectangleF screenClip = RectangleF.Empty;
                screenClip = e.Projection.GetClientBoundsInPlatformCoordinates();

                RenderAggregateAirspacePolygons(e.Context, renderer, aggregation.TemplateAirspace, solutionPolygons,
                    screenClip, pen, fillPen, weekendView, e.LabelContext);
            }
        }

		/// <summary>
		/// Style comes from the group's template airspace, with weekday-only airspaces faded in
		/// weekend view. The merged polygons are intersected with the screen rectangle using
		/// even-odd filling, then filled as an edge band penSize wide and outlined.
		/// </summary>
		public static void RenderAggregateAirspacePolygons(DrawingContext context, ChartRenderer renderer, AirspaceEntity templateAirspace, List<List<ClipperLib.IntPoint>> solutionPolygons,
			RectangleF screenClip, float defaultThinPenSize, float defaultFillPenSize, bool weekendView, LabelContext labelContext)
		{
			RenderingFlags renderFlags = RenderingFlags.None;
			if (weekendView && templateAirspace.Active == AirspaceActive.WeekDay)
				renderFlags |= RenderingFlags.DrawFaded;

			float penSize;
            PelroZoPen pen;
			PelroZoBrush fill = renderer.CreateAirspaceAggregateBrush(templateAirspace, defaultThinPenSize, defaultFillPenSize, renderFlags, out penSize, out pen);

			// if we have no fill or outline styles to render then we return early
			if (fill == null && pen == null)
				return;

			// if the screenClip is not empty then we will clip the solutionPolygons to the screen size
			GraphicsPath path;
			if (!screenClip.IsEmpty)
			{
                // Clip the polygons to the screen size
                ClipperLib.Clipper clip = new ClipperLib.Clipper(0);
                clip.AddPaths(solutionPolygons, ClipperLib.PolyType.ptSubject, true);
                // The clip rectangle is grown by the pen size plus 2, so the edges made by
                // clipping are stroked outside the view.
                screenClip.Inflate(penSize + 2, penSize + 2);
                // The rectangle corners run top-left, top-right, bottom-right, bottom-left.
                PointF[] pfs = new PointF[4];
                pfs[0] = new PointF(screenClip.X, screenClip.Y);
                pfs[1] = new PointF(screenClip.Right, screenClip.Y);
                pfs[2] = new PointF(screenClip.Right, screenClip.Bottom);
                pfs[3] = new PointF(screenClip.X, screenClip.Bottom);

                List<List<ClipperLib.IntPoint>> toClip = new List<List<ClipperLib.IntPoint>>();
                toClip.Add(ClipperBridge.PointsToIntPoints(pfs));

                clip.AddPaths(toClip, ClipperLib.PolyType.ptClip, true);

                List<List<ClipperLib.IntPoint>> newSolution = new List<List<ClipperLib.IntPoint>>();

                clip.Execute(ClipperLib.ClipType.ctIntersection, newSolution, ClipperLib.PolyFillType.pftEvenOdd);
                solutionPolygons = newSolution;
			}

			// Draw the clipped Polygon
            path = context.GetSharedPath();
            // Every polygon, including any holes the intersection leaves, is added to the same
            // shared path.
            TransformClipperPolygonsToPath(path, solutionPolygons);
            if(fill != null)
                context.FillPathEdges(path, fill, penSize);
            if(pen != null)
                context.DrawPath(path, null, pen);
		}

		private static void TransformClipperPolygonsToPath(GraphicsPath path, List<List<ClipperLib.IntPoint>> polygons)
		{
			foreach (var polygon in polygons)
				path.AddPolygon(ClipperBridge.IntPointsToPoints(polygon));
		}

		/// <summary>
		/// Text is the main label and alternateText a shorter fallback, which may be null. A FIS
		/// with exactly one radio station shows callsign and frequency, with the frequency as the
		/// alternate. A ground-based control zone without a subtype shows its top level, with
		/// TopMax in parentheses when valid. A danger area shows only its vertical limits. A
		/// ground-based FIR shows only its name; every other airspace shows its name plus vertical
		/// limits, with the limits as the alternate.
		/// </summary>
		public static void GetAirspaceLabelText(AirspaceEntity airspace, out string text, out string alternateText)
		{
			string verticalGeometryText = AirspaceEntity.FormatFriendlyVerticalGeometry(airspace.VerticalGeometry, false, false);
			alternateText = null;

			if (airspace.Type == AirspaceType.Fis && airspace.SubType == "FIS" && airspace.RadioStations.Length == 1)
			{
				alternateText = RadioService.FormatFrequency(airspace.RadioStations[0].FrequencyMhz, false);
				text = airspace.RadioStations[0].Callsign + " " + alternateText;
			}
			else if(airspace.Type == AirspaceType.ControlZone && airspace.SubType.Length == 0)
			{
				// A control zone that does not start at ground level falls back to the full
				// vertical text.
				if (airspace.VerticalGeometry.Bottom.Value == 0)
				{
					text = FormattingOptions.Default.FormatLevel(airspace.VerticalGeometry.Top, false, false, false);
					if (airspace.VerticalGeometry.TopMax != VerticalPosition.Invalid)
						text = text + " (" + FormattingOptions.Default.FormatLevel(airspace.VerticalGeometry.TopMax, false, false, false) + ")";
				}
				else
					text = verticalGeometryText;
			}
			else if(airspace.Type == AirspaceType.DangerArea)
			{
				text = verticalGeometryText;
			}
			else
			{
				if (airspace.Type == AirspaceType.Fir && airspace.VerticalGeometry.Bottom.Value == 0)
				{
					text = airspace.GetChartNameLabel();
				}
				else
				{
					text = airspace.GetChartNameLabel() + " " + verticalGeometryText;
					alternateText = verticalGeometryText;
				}
			}
		}

		/// <summary>
		/// Queues a label request with the label context rather than drawing it. A circle is
		/// labelled around its projected centre and radius; any other shape is labelled along the
		/// edges of the clipped polygon.
		/// </summary>
		static void LabelAirspace(RenderEntityEventArgs e, AirspaceEntity airspace, ChartRenderer renderer, AreaGeometry geometry, PointF[] polygon, PelroZoPen pen)
		{
			// We are doing render-ahead so we don't need to calculate the labels
			if (e.Job.IsRenderAhead)
				return;

			// Get the label style for the airspace
			var style = renderer.GetEntityLabelStyle(airspace, e.Projection.Scale, e.Printing);
			if (style.IsEmpty)
				return;

			string labelText, alternateLabelText;
			AirspaceRendering.GetAirspaceLabelText(airspace, out labelText, out alternateLabelText);

			int thickness = 0;
			// The label is kept clear of half the pen width, rounded up; for example, a 3-pixel
			// pen gives 2.
			if (pen != null) thickness = (int)Math.Ceiling(pen.Thickness / 2f);

			CircleGeometry circle = geometry as CircleGeometry;
			if (circle != null)
			{
				// Centre and radius come from the bounds of the projected circle points, using
				// half the width as the radius.
				Rectangle bounds = PolygonUtilities.GetPolygonBounds(MapDrawingUtilities.ProjectPositions(null, e.Projection, circle)).Round();

				NotamDefaultAirspace nda = airspace as NotamDefaultAirspace;
				bool warningArea = false;
				// NOTAM areas with Code1 "WU" are passed to the circle strategy as warning areas.
				if (nda != null && nda.Notam.Code1 == "WU")
					warningArea = true;

				Point centre = new Point(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2);
				// The alternative text is dropped when it matches the main text.
				e.LabelContext.AddLabel(new MapRequestedLabel(labelText, style, MapLabelAlignmentStrategy.CreateCircle(centre, bounds.Width / 2, thickness, warningArea)){
					AlternativeText = alternateLabelText == labelText ? null : alternateLabelText});
			}
			else
			{
                // The alternative text is dropped when it matches the main text.
                e.LabelContext.AddLabel(new MapRequestedLabel(labelText, style, MapLabelAlignmentStrategy.CreatePolygonEdge(polygon, thickness)) {
                    AlternativeText = alternateLabelText == labelText ? null : alternateLabelText
                });
            }
		}

		/// <summary>
		/// Draws the text as a label along the line from start to end, centred on it and kept
		/// upright, on a box of the back colour that stands lineWidth clear of the text.
		/// </summary>
		public static void LabelAirspaceCore(DrawingContext context, PointF start, PointF end, float lineWidth, string text, Font font, Color foreColor, Color backColor)
		{
			PointF centre = new PointF((start.X + end.X) / 2, (start.Y + end.Y) / 2);
			// The bearing from start to end turned into a drawing angle, then flipped by 180
			// degrees where the text would otherwise read upside down.
			float angle = PolygonUtilities.GetAngleBetween(start, end) - 90;
			// For example, an angle of 270 becomes 180 after the subtraction, and is then flipped
			// to 0.
			if (angle > 90 && angle < 270)
				angle -= 180;

			Size textSize = context.MeasureText(text, font);
			// The box is centred on the origin, padded by lineWidth on each side and lineWidth/2
			// top and bottom. Text 100x20 with lineWidth 4 gives the box (-54,-12,108,24).
			RectangleF box = new RectangleF(-textSize.Width / 2f - lineWidth, -textSize.Height / 2f - lineWidth / 2, textSize.Width + lineWidth * 2, textSize.Height + lineWidth);

			// Save and Restore keep the translation and rotation from affecting later drawing.
			context.Save();
			context.Translate(centre.X, centre.Y);
			context.Rotate(angle);
			context.DrawRectangle(box, new PelroZoSolidBrush(backColor), null);
			context.DrawText(text, font, Rectangle.Round(box), TextHAlign.Center, TextVAlign.Middle, false, foreColor);
			context.Restore();
		}

		/// <summary>
		/// Gives the rectangle a glassy look: white of the given opacity (0 to 255) at the top,
		/// fading out by the middle.
		/// </summary>
		public static void DrawShine(DrawingContext context, RectangleF bounds, int alpha)
		{
			// Only the upper half gets the gradient, so the lower half is left unchanged.
			RectangleF upperHalf = new RectangleF(bounds.X, bounds.Y, bounds.Width, bounds.Height / 2);
			context.DrawVerticalGradient(upperHalf, new Color[] { ColorUtility.FromArgb(alpha, ColorUtility.White), ColorUtility.FromArgb(0, ColorUtility.White) }, new float[] { 0, 1 });
		}

		/// <summary>
		/// Draws one airspace as a shape in the side (orthographic) view. Four points are treated
		/// as a rectangle built from corners 0, 1 and 2; any other count is drawn as a polygon. The
		/// fill is left out while the airspace is being aggregated, and fill and outline alpha are
		/// scaled by opacityMultiplier. Activity airspaces also get a sporting symbol.
		/// </summary>
		public static void FillOrthographicAirspaceView(AirspaceEntity airspace, ChartRenderer renderer, DrawingContext context, PointF[] bounds, AirspaceEdgeDrawMode edgeDrawMode, bool weekendView, float opacityMultiplier, float terrainElevationPoint)
		{
			RenderingFlags renderFlags = RenderingFlags.None;
			if (weekendView && airspace.Active == AirspaceActive.WeekDay)
				renderFlags |= RenderingFlags.DrawFaded;

			RectangleF boundsRect = RectangleF.Empty;
			if (bounds.Length == 4)
				boundsRect = new RectangleF(
					bounds[0].X, bounds[0].Y,
					bounds[1].X - bounds[0].X, Math.Max(bounds[2].Y - bounds[0].Y, 0f));

			AirspaceFillRule fillRule;
			PelroZoBrush fill = renderer.CreateAirspaceFillBrush(airspace, renderFlags, out fillRule);
			if (fill != null && edgeDrawMode != AirspaceEdgeDrawMode.IsBeingAggregated)
			{
				fill = PelroZoBrush.ApplyOpacityMultiplier(fill, opacityMultiplier);
				if (boundsRect.IsEmpty)
					context.DrawPolygon(bounds, fill, null);
				else
					context.DrawRectangle(boundsRect, fill, null);
			}

			float pen;
			float fillPen;
			// Fixed inputs (3 mm per nautical mile at 1:500000) keep side-view line widths
			// independent of the map zoom.
			ChartRenderer.GetAirspacePenSizes(ScaledRendering.MM(3), 500000, out pen, out fillPen);
			PelroZoPen outline = renderer.CreateAirspaceOutlinePen(airspace, pen, renderFlags);
			if (outline != null)
			{
				outline.Color = ColorUtility.FromArgb((int)((float)outline.Color.A * opacityMultiplier), outline.Color);
				outline.OutlineColor = ColorUtility.FromArgb((int)((float)outline.OutlineColor.A * opacityMultiplier), outline.OutlineColor);
				if (edgeDrawMode == AirspaceEdgeDrawMode.WillBeAggregated)
					outline.Color = ColorUtility.FromArgb(outline.Color.A / 10, outline.Color);
				// The thickness is rounded to whole pixels.
				outline.Thickness = (float)Math.Round(outline.Thickness);
				if (outline.DashStyle == PelroZoDashStyle.CloseDots)
				{
					using (var path = new GraphicsPath())
					{
						path.AddPolygon(bounds);
						context.StrokeInsidePath(path, outline);
					}
				}
				else if (boundsRect.IsEmpty)
					context.DrawPolygon(bounds, null, outline);
				else
					context.DrawRectangle(boundsRect, null, outline);
			}

			if (airspace.Type == AirspaceType.Activity && !boundsRect.IsEmpty && outline != null)
			{
				// When the terrain point lies above the bottom edge, the rectangle's bottom is
				// raised to it, but only if some height remains. For example, a bottom of 200 and
				// terrain at 150 remove 50.
				if (!float.IsNaN(terrainElevationPoint) && terrainElevationPoint < boundsRect.Bottom)
				{
					float heightToSubtract = boundsRect.Bottom - terrainElevationPoint;
					if (boundsRect.Height > heightToSubtract)
						boundsRect.Height -= heightToSubtract;
				}
				// Symbols are drawn at full opacity, whatever fading was applied to the outline.
				Color penColor = ColorUtility.FromArgb(255, outline.Color);
				// The symbol is at most 6 mm wide and leaves 2 mm of margin. If the rectangle is
				// too narrow for any symbol, the method returns.
				float symbolWidth = Math.Min(boundsRect.Width - ScaledRendering.MM(2), ScaledRendering.MM(6));
				if (symbolWidth <= 0)
					return;
				PointF symbolPoint = new PointF(boundsRect.X + boundsRect.Width / 2, Math.Max(boundsRect.Top, 0) + symbolWidth);
				if (airspace.IsWinchLaunching())
				{
					// Glider and hang or paraglider symbols are centred vertically but kept at
					// least half a symbol below y = 0. Parachute symbols sit near the top instead.
					symbolPoint = new PointF(boundsRect.X + boundsRect.Width / 2, Math.Max(boundsRect.Y + boundsRect.Height / 2, 0 + symbolWidth / 2));
					SportingAreaRendering.DrawGliderSymbol(context, symbolPoint, symbolWidth, penColor);
				}
				else if (airspace.IsParachuteDropzone())
				{
					// A parachute symbol is pushed at least 1.7 symbol widths below the clamped
					// top.
					symbolPoint.Y = Math.Max(symbolPoint.Y, Math.Max(boundsRect.Top, 0) + symbolWidth * 1.7f);
					SportingAreaRendering.DrawParachuteSymbol(context, symbolPoint, symbolWidth, penColor, 0);
				}
				else if (airspace.IsHangGliding() || airspace.IsParaGliding())
				{
					symbolWidth = Math.Min(symbolWidth, ScaledRendering.MM(4));
					symbolPoint = new PointF(boundsRect.X + boundsRect.Width / 2, Math.Max(boundsRect.Y + boundsRect.Height / 2, 0 + symbolWidth / 2));
					if (airspace.IsHangGliding())
						SportingAreaRendering.DrawHangGliderSymbol(context, symbolPoint, symbolWidth, penColor);
					else
						SportingAreaRendering.DrawParaGliderSymbol(context, symbolPoint, symbolWidth, penColor);
				}
			}
		}

		///<summary>
		///	Determines whether an airspace entity should be displayed in a 'virtual radar' view, both on screen and in printed output. Only certain airspaces should be displayed
		///	that have an impact on flight planning. Airspaces that are in the UK Aeronautical publication for informational purposes or which are only used to control aircraft within
		///	the airspace (i.e. the CTA airspaces) are ignored and not displayed.
		///</summary>
		public static bool ShouldDisplayAirspaceInVirtualRadar(AirspaceEntity airspace, DataManager dataManager, MappingOptions mappingOptions, NotamMappingOptions notamMappingOptions)
		{
			// if the filter controls still exclude the airspace then return NO!
			if (!mappingOptions.CurrentMappingOptions.AirspacePassesApplicabilityControls(airspace))
				return false;

			// FIR and FIS are never shown.
			if (airspace.Type == AirspaceType.Fir || airspace.Type == AirspaceType.Fis)
			{
				return false;
			}

			// Special airspace is shown only for the listed kinds; all other special subtypes are
			// hidden.
			if (airspace.Type == AirspaceType.Special)
			{
				// show Mode C Veil, Radio Mandatory Zones, Bird Zones and Low Level Routes
				return AirspaceEntity.IsTransponderMandatoryZone(airspace) || AirspaceEntity.IsRadioMandatoryZone(airspace) || AirspaceEntity.IsBirdZone(airspace) || airspace.SubType == "Low-Level Route";
			}

			// A NOTAM area needs ShowNotam to be on, a graphical override representation, and a
			// Code1 other than OB or OL. All other airspace types pass.
			NotamDefaultAirspace nda = airspace as NotamDefaultAirspace;
			Notam notam = nda != null ? nda.Notam : null;
			if(notam != null)
			{
				if (mappingOptions != null && !mappingOptions.CurrentMappingOptions.ShowNotam)
					return false;
				if (!(notam.OverrideRepresentation is NotamGraphicalRepresentation))
					return false;

				if (notam.Code1 == "OB" || notam.Code1 == "OL")
					return false;

				return true;
			}
			return true;
		}
	}

	/// <summary>
	/// A group of airspaces drawn as one merged block. The template supplies the style and is used
	/// to match new members, and the geometry list starts with the template's own geometry, so
	/// every group has at least one member.
	/// </summary>
	class AirspaceAggregation
	{
		public AirspaceAggregation(AirspaceEntity templateAirspace)
		{
			this.TemplateAirspace = templateAirspace;
			this.Geometries = new List<AreaGeometry> { templateAirspace.Geometry };
		}

		public AirspaceEntity TemplateAirspace { get; private set; }
		public List<AreaGeometry> Geometries { get; private set; }
	}
}
