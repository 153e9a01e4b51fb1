/*
 * Draws each airfield's map symbol, registers its hit-test and label-avoid areas, and adds its
 * labels. It coordinates with airfield detail rendering through the shared PelroZoRenderSession.
 * RenderAirfieldBackgrounds draws runways and details for the aerodromes that follow the current
 * render-list entry, then sets AirfieldBackgroundsDone. RenderAerodromeOnMap reads that flag: if
 * it is set, it draws only the symbol. If not, it either draws the details itself or draws a
 * self-contained symbol with a filled disc and runway marks. Symbol size starts from a millimetre
 * value per traffic type and is then adjusted for the longest runway and the map scale.
 */
using Garvelix.Aviation;
using Garvelix.Aviation.Weather;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Garvelix.PelroZo.Mapping
{
	static class AirfieldSymbolRendering
	{
		/// <summary>
		/// Per-thread scratch point arrays for the secondary glyphs. A ThreadStatic field starts
		/// null on every thread, so each use checks for null and allocates, then overwrites all
		/// points on every call.
		/// </summary>
		[ThreadStatic]
		static PointF[] glidingPolygon;

		[ThreadStatic]
		static PointF[] fivePolygon;

		[ThreadStatic]
		static PointF[] seaplanePolygon;

		public static void RenderAerodromeOnMap(RenderEntityEventArgs e, Aerodrome airfield, ChartRenderer renderer, EarthPosition position, EntityLabellingOptions options, WindInformation wind, AirfieldDetailRenderingOptions airfieldDetailRenderingOptions, float scale)
		{
			// The map position is rounded to whole pixels so the symbol rectangle built from it is
			// integral.
			var pixels = e.Projection.WorldToLocalPlatform(position).Round();

			// For example, a size of 15.2 pixels at scale 1.0 rounds to 15, and the integer
			// division 15 / 2 = 7 puts the rectangle from X-7 to X+8.
			var size = (int)Math.Round(GetAirfieldSizePixels(airfield, e.Projection.Scale) * scale);
			var symbolBounds = new Rectangle(pixels.X - size / 2, pixels.Y - size / 2, size, size);

			// With no session, or before the background pass has run, the flag is treated as unset
			// and the later branches decide.
			var session = e.State as PelroZoRenderSession;
			if (session != null && session.AirfieldBackgroundsDone)
			{
				// Just the symbol as we should have already rendered the airfield details in the "background" pass
				RenderAirfieldSymbol(e.Context, airfield, renderer, symbolBounds, false, false, e.Projection.Rotation);
			}
			else if (e.Projection.Scale <= 250000 && airfield.TrafficType != AirfieldPrimaryTrafficType.Disused
				&& !(renderer is HeatmapChartRenderer))
			{
				// Just render the airfield details (runways, etc) as we will render the symbol in the "foreground" pass
				AirfieldDetailRendering.RenderAirfieldRunwaysAndEntities(e, renderer, airfield, wind, airfieldDetailRenderingOptions);
				// Runways were just drawn by the detail renderer, so only the plain outline circle
				// goes on top, with no fill and no runway marks.
				RenderAirfieldSymbol(e.Context, airfield, renderer, symbolBounds, false, false, e.Projection.Rotation);
			}
			else
			{
				// No airfield details are drawn here, so we just do the symbol with its background and runways
				RenderAirfieldSymbol(e.Context, airfield, renderer, symbolBounds, true, true, e.Projection.Rotation);
			}

			// The hit-test rectangle makes the symbol selectable, and the avoid rectangle keeps
			// labels from being placed over it.
			e.AddResult(EntityRenderResult.CreateHitTestRectangle(airfield, symbolBounds));
			e.LabelContext.AddAvoidRectangle(symbolBounds);

			// Now add labels
			var labelStyle = renderer.GetEntityLabelStyle(airfield, e.Projection.Scale, false);
			// When detail options exist and ShowTrafficGuidance is off, labels are suppressed
			// entirely, and the symbol rectangle is added to the avoid list a second time.
			if (!labelStyle.IsEmpty && airfieldDetailRenderingOptions != null && !airfieldDetailRenderingOptions.ShowTrafficGuidance)
			{
				labelStyle = PelroZoLabelStyle.Empty;
				e.LabelContext.AddAvoidRectangle(symbolBounds);
			}
			if (!labelStyle.IsEmpty)
			{
				// options is dereferenced here, so it must be non-null whenever a label style
				// survives the checks above.
				AddLabels(e.LabelContext, symbolBounds, airfield, labelStyle, options.AirfieldLabelling);
			}
		}

		/// <summary>
		/// Render all the airfield entities (runways, etc) that are visible, so they can be rendered
		/// in the map layer underneath other map entities, like geometries.
		/// </summary>
		public static void RenderAirfieldBackgrounds(RenderEntityEventArgs e, ChartRenderer renderer, IDataManagerHost dataManagerHost, AirfieldDetailRenderingOptions airfieldDetailRenderingOptions)
		{
			// In each of these early-return cases the flag stays unset. RenderAerodromeOnMap then
			// picks its own branch: at scales above 250000 or with a heatmap renderer it draws the
			// self-contained symbol.
			var session = e.State as PelroZoRenderSession;
			if (session == null || e.Projection.Scale > 250000 || renderer is HeatmapChartRenderer)
			{
				// only ever render detailed airfield maps at a certain scale
				return;
			}

			// The scan assumes the aerodromes sit as a contiguous run after this entry in the
			// sorted render list. Non-aerodromes before the first drawn airfield are skipped, and
			// the first non-aerodrome after one ends the scan. For example, [this, geometry, A, B,
			// marker] skips the geometry, draws A and B, and stops at the marker. Disused
			// airfields never set the flag, so a leading run of them does not end the scan.
			var hasAirfieldBackgrounds = false;
			for (var i = e.EntityIndex + 1; i < e.RenderList.Count; i++)
			{
				var airfield = e.RenderList[i] as Aerodrome;
				if (airfield == null && hasAirfieldBackgrounds)
				{
					// stop at the first non-airfield entity after the airfields
					break;
				}
				if (airfield != null && airfield.TrafficType != AirfieldPrimaryTrafficType.Disused)
				{
					// No wind is passed into this method, so each airfield's wind is looked up
					// here before its details are drawn.
					var wind = CommonRenderer.GetWindForAirfield(e, dataManagerHost, airfield);
					AirfieldDetailRendering.RenderAirfieldRunwaysAndEntities(e, renderer, airfield, wind, airfieldDetailRenderingOptions);
					hasAirfieldBackgrounds = true;
				}
			}

			// The flag is set even if no airfield was found. From this point, every aerodrome in
			// this session takes the symbol-only path.
			session.AirfieldBackgroundsDone = true;
		}

		/// <summary>
		/// The identifier prefers the ICAO entity's identifier and falls back to the local
		/// identifier. Every label is anchored to the same symbol rectangle. Labelling types not
		/// listed in the switch add no label.
		/// </summary>
		public static void AddLabels(LabelContext labelContext, Rectangle symbolBounds, Aerodrome airfield, PelroZoLabelStyle labelStyle, AirfieldLabellingType labellingType)
		{
			var ident = airfield.IcaoEntity != null ? airfield.IcaoEntity.Identifier : airfield.LocalIdentifier;
			var labelAlignment = MapLabelAlignmentStrategy.CreatePoint(symbolBounds);
			switch (labellingType)
			{
				case AirfieldLabellingType.NameOnly:
					labelContext.AddLabel(new MapRequestedLabel(airfield.Name, labelStyle, labelAlignment));
					break;

				case AirfieldLabellingType.IdentifierOnly:
					// An empty identifier produces no label. The Length check assumes the
					// identifier is non-null.
					if (ident.Length != 0)
					{
						labelContext.AddLabel(new MapRequestedLabel(ident, labelStyle, labelAlignment));
					}
					break;
				case AirfieldLabellingType.IdentifierAndName:
					labelContext.AddLabel(new MapRequestedLabel(airfield.Name, labelStyle, labelAlignment));
					if (ident.Length != 0)
					{
						// The identifier label is shrunk relative to the name label; for example,
						// a multiplier of 1.0 becomes 0.8.
						labelStyle.FontSizeMultiplier *= 0.8f;
						labelContext.AddLabel(new MapRequestedLabel(ident, labelStyle, labelAlignment));
					}
					break;
			}
		}

		/// <summary>
		/// Lazily yields each runway's estimated true bearing and skips runways whose bearing comes
		/// back NaN. Each foreach over the result re-runs the estimates.
		/// </summary>
		private static IEnumerable<double> GetRunwayBearings(Aerodrome airfield)
		{
			foreach (var runway in airfield.Runways)
			{
				var bearing = runway.EstimateBaseTrueBearing(airfield.Position);
				if (!double.IsNaN(bearing))
					yield return bearing;
			}
		}

		/// <summary>
		/// If the renderer returns no symbol, nothing is drawn. The pen width is a tenth of the
		/// symbol width with a floor of 1.6: a width of 12 gives 1.6 (1.2 is raised), and a width
		/// of 20 gives 2.
		/// </summary>
		public static void RenderAirfieldSymbol(DrawingContext context, Aerodrome airfield, ChartRenderer renderer, RectangleF bounds, bool fillBackground, bool drawRunways, float rotation)
		{
			var symbol = renderer.GetAerodromeSymbol(airfield);
			if (symbol == null)
				return;

			var penThickness = Math.Max(bounds.Width / 10, 1.6f);

			// The filled variant needs both a brush and the fillBackground request; every other
			// case draws the outline variant.
			if (symbol.Brush != null && fillBackground)
			{
				RenderAirfieldSymbolShapeWithBackground(context, airfield, bounds, drawRunways, rotation, symbol, penThickness);
			}
			else
			{
				RenderAirfieldSymbolShapeNoBackground(context, airfield, bounds, drawRunways, rotation, symbol, penThickness);
			}

			// Secondary symbology - gliding, parachuting, seaplanes, microlights...
			if (airfield.TrafficType != AirfieldPrimaryTrafficType.Airfield)
			{
				// The glyph pen uses a lower floor of 1, so a width of 12 gives 1.2 here rather
				// than 1.6.
				var pen = context.ConfigureSharedPen(symbol.Pen, Math.Max(bounds.Width / 10, 1));

				switch (airfield.TrafficType)
				{
					case AirfieldPrimaryTrafficType.MicrolightSite:
						// Three strokes form an H: verticals at 30% and 70% of the width spanning
						// 25–75% of the height, joined at mid-height.
						context.DrawLine(pen, new PointF(bounds.X + bounds.Width * 0.3f, bounds.Y + bounds.Height * 0.25f), new PointF(bounds.X + bounds.Width * 0.3f, bounds.Y + bounds.Height * 0.75f));
						context.DrawLine(pen, new PointF(bounds.X + bounds.Width * 0.7f, bounds.Y + bounds.Height * 0.25f), new PointF(bounds.X + bounds.Width * 0.7f, bounds.Y + bounds.Height * 0.75f));
						context.DrawLine(pen, new PointF(bounds.X + bounds.Width * 0.3f, bounds.Y + bounds.Height * 0.5f), new PointF(bounds.X + bounds.Width * 0.7f, bounds.Y + bounds.Height * 0.5f));
						break;

					case AirfieldPrimaryTrafficType.SeaplaneBase:
						if (seaplanePolygon == null)
						{
							seaplanePolygon = new PointF[9];
						}
						// A zigzag spans the full width in eighth-width steps, alternating one
						// pixel above and below mid-height. The last two points are both one pixel
						// below.
						seaplanePolygon[0] = new PointF(bounds.X + bounds.Width * 0.0f, bounds.Y + bounds.Height * 0.5f - 1);
						seaplanePolygon[1] = new PointF(bounds.X + bounds.Width * 0.125f, bounds.Y + bounds.Height * 0.5f + 1);
						seaplanePolygon[2] = new PointF(bounds.X + bounds.Width * 0.25f, bounds.Y + bounds.Height * 0.5f - 1);
						seaplanePolygon[3] = new PointF(bounds.X + bounds.Width * 0.375f, bounds.Y + bounds.Height * 0.5f + 1);
						seaplanePolygon[4] = new PointF(bounds.X + bounds.Width * 0.5f, bounds.Y + bounds.Height * 0.5f - 1);
						seaplanePolygon[5] = new PointF(bounds.X + bounds.Width * 0.625f, bounds.Y + bounds.Height * 0.5f + 1);
						seaplanePolygon[6] = new PointF(bounds.X + bounds.Width * 0.75f, bounds.Y + bounds.Height * 0.5f - 1);
						seaplanePolygon[7] = new PointF(bounds.X + bounds.Width * 0.875f, bounds.Y + bounds.Height * 0.5f + 1);
						seaplanePolygon[8] = new PointF(bounds.X + bounds.Width * 1.0f, bounds.Y + bounds.Height * 0.5f + 1);
						context.DrawLines(pen, seaplanePolygon);
						break;

					case AirfieldPrimaryTrafficType.Skydiving:
						if (fivePolygon == null)
						{
							fivePolygon = new PointF[5];
						}
						// Five points trace an M: up the left at 30% of the width, down to a
						// middle dip at 60% of the height, and up and down the right at 70%.
						fivePolygon[0] = new PointF(bounds.X + bounds.Width * 0.3f, bounds.Y + bounds.Height * 0.7f);
						fivePolygon[1] = new PointF(bounds.X + bounds.Width * 0.3f, bounds.Y + bounds.Height * 0.3f);
						fivePolygon[2] = new PointF(bounds.X + bounds.Width * 0.5f, bounds.Y + bounds.Height * 0.6f);
						fivePolygon[3] = new PointF(bounds.X + bounds.Width * 0.7f, bounds.Y + bounds.Height * 0.3f);
						fivePolygon[4] = new PointF(bounds.X + bounds.Width * 0.7f, bounds.Y + bounds.Height * 0.7f);
						context.DrawLines(pen, fivePolygon);
						break;

					case AirfieldPrimaryTrafficType.Disused:
						// Two diagonals across the middle half of the symbol form an X.
						context.DrawLine(pen, new PointF(bounds.X + bounds.Width * 0.25f, bounds.Y + bounds.Height * 0.25f), new PointF(bounds.X + bounds.Width * 0.75f, bounds.Y + bounds.Height * 0.75f));
						context.DrawLine(pen, new PointF(bounds.X + bounds.Width * 0.75f, bounds.Y + bounds.Height * 0.25f), new PointF(bounds.X + bounds.Width * 0.25f, bounds.Y + bounds.Height * 0.75f));
						break;

					case AirfieldPrimaryTrafficType.GlidingSite:
						// Thirteen points on a circle of quarter-width radius run at angles 25,
						// 3.6, … down to 25 − 12×21.4 = −231.8. The line then goes to a point 0.2
						// width right of centre and ends at the centre.
						var centre = new PointF(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2);
						if (glidingPolygon == null)
						{
							glidingPolygon = new PointF[15];
						}
						for (var i = 0; i < 13; i++)
						{
							glidingPolygon[i] = centre.GetCirclePoint(bounds.Width * 0.25f, 25 - i * 21.4);
						}
						glidingPolygon[13] = new PointF(centre.X + bounds.Width * 0.2f, centre.Y);
						glidingPolygon[14] = new PointF(centre.X, centre.Y);
						context.DrawLines(pen, glidingPolygon);
						break;

					case AirfieldPrimaryTrafficType.BallooningSite:
						if (fivePolygon == null)
						{
							fivePolygon = new PointF[5];
						}
						// An upright stroke at 35% of the width has bars to 50% at the top, middle
						// and bottom. The two arcs, centred at 35% and 65% of the height, close
						// the upper and lower bowls.
						fivePolygon[0] = new PointF(bounds.X + bounds.Width * 0.5f, bounds.Y + bounds.Height * 0.2f);
						fivePolygon[1] = new PointF(bounds.X + bounds.Width * 0.35f, bounds.Y + bounds.Height * 0.2f);
						fivePolygon[2] = new PointF(bounds.X + bounds.Width * 0.35f, bounds.Y + bounds.Height * 0.5f);
						fivePolygon[3] = new PointF(bounds.X + bounds.Width * 0.35f, bounds.Y + bounds.Height * 0.8f);
						fivePolygon[4] = new PointF(bounds.X + bounds.Width * 0.5f, bounds.Y + bounds.Height * 0.8f);
						context.DrawLines(pen, fivePolygon);
						context.DrawLine(pen, new PointF(bounds.X + bounds.Width * 0.35f, bounds.Y + bounds.Height * 0.5f), new PointF(bounds.X + bounds.Width * 0.5f, bounds.Y + bounds.Height * 0.5f));
						context.DrawArcOfCircle(new PointF(bounds.X + bounds.Width * 0.5f, bounds.Y + bounds.Height * 0.35f), bounds.Width * 0.15f, null, pen, -10, 200);
						context.DrawArcOfCircle(new PointF(bounds.X + bounds.Width * 0.5f, bounds.Y + bounds.Height * 0.65f), bounds.Width * 0.15f, null, pen, -10, 200);
						break;
				}
			}
		}

		/// <summary>
		/// Draws an unfilled circle. Each runway bearing becomes two spokes, in opposite
		/// directions, running from the circle edge (half-width radius) out to 0.8 width. For
		/// example, a width of 20 gives spokes from 10 to 16 pixels from centre. Subtracting the
		/// map rotation keeps the spokes aligned with true bearings on a rotated map.
		/// </summary>
		private static void RenderAirfieldSymbolShapeNoBackground(DrawingContext context, Aerodrome airfield, RectangleF bounds, bool drawRunways, float rotation, PelroZoWaypointSymbol symbol, float penThickness)
		{
			var centre = new PointF(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2);
			var radius = bounds.Width * 0.8f;
			var pen = context.ConfigureSharedPen(symbol.Pen, penThickness);

			context.DrawEllipse(bounds, null, pen);

			if (drawRunways)
			{
				foreach (var b in GetRunwayBearings(airfield))
				{
					var rwPoint = centre.GetCirclePoint(radius, b - rotation);
					var rwPointOpposite = centre.GetCirclePoint(radius, b - rotation + 180);
					var centrePoint = centre.GetCirclePoint(bounds.Width * 0.5f, b - rotation);
					context.DrawLine(pen, rwPoint, centrePoint);
					context.DrawLine(pen, rwPointOpposite, centre.GetCirclePoint(bounds.Width * 0.5f, b - rotation + 180));
				}
			}
		}

		/// <summary>
		/// Order matters in this method. The thick runway lines go first, the filled disc then
		/// covers their middle, and brush-coloured inner lines drawn inside the thick ones leave
		/// only outlines of the runway bars beyond the disc.
		/// </summary>
		private static void RenderAirfieldSymbolShapeWithBackground(DrawingContext context, Aerodrome airfield, RectangleF bounds, bool drawRunways, float rotation, PelroZoWaypointSymbol symbol, float penThickness)
		{
			var centre = new PointF(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2);
			var radius = bounds.Width * 0.8f;

			if (drawRunways)
			{
				// Draw the runway outlines (pen)
				var runwayPen = context.ConfigureSharedPen(symbol.Pen, penThickness * 2.5f);
				foreach (var b in GetRunwayBearings(airfield))
				{
					var rwPoint = centre.GetCirclePoint(radius, b - rotation);
					var rwPointOpposite = centre.GetCirclePoint(radius, b - rotation + 180);
					context.DrawLine(runwayPen, rwPoint, rwPointOpposite);
				}
			}

			// Draw the circle and background
			var pen = context.ConfigureSharedPen(symbol.Pen, penThickness);
			context.DrawEllipse(bounds, symbol.Brush, pen);

			// Draw inner runway section (on the 'back of the foil')
			if (drawRunways && symbol.Brush != null)
			{
				var runwayInnerPen = context.ConfigureSharedPen(symbol.Pen, penThickness);
				// The shared pen is recoloured to the fill colour so its narrower stroke blanks
				// the centre of each wide stroke.
				runwayInnerPen.Color = symbol.Brush.Color;
				foreach (var b in GetRunwayBearings(airfield))
				{
					var rwPoint = centre.GetCirclePoint(radius - penThickness, b - rotation);
					var rwPointOpposite = centre.GetCirclePoint(radius - penThickness, b - rotation + 180);
					context.DrawLine(runwayInnerPen, rwPoint, rwPointOpposite);
				}
			}

			// Ok next stage to over plot 'hard' runways using a 'duotone' system.
			if (drawRunways
				&& symbol.Brush != null
				&& airfield.TrafficType == AirfieldPrimaryTrafficType.Airfield)
			{
				// Only concrete and asphalt runways at plain airfields are overplotted. Each one
				// gets a wide outline stroke and a fill-coloured inner stroke across the whole
				// disc, so hard runways show as outlined bars over the background.
				foreach (var runway in airfield.Runways)
				{
					if (IsHardRunway(runway.SurfaceType))
					{
						var b = runway.EstimateBaseTrueBearing(airfield.Position);
						if (!float.IsNaN(b))
						{
							var rwPoint = centre.GetCirclePoint(radius - penThickness, b - rotation);
							var rwPointOpposite = centre.GetCirclePoint(radius - penThickness, b - rotation + 180);
							var runwayOutlinePen = context.ConfigureSharedPen(symbol.Pen, penThickness * 2.5f);
							context.DrawLine(runwayOutlinePen, rwPoint, rwPointOpposite);

							var runwayInnerPen = context.ConfigureSharedPen(symbol.Pen, penThickness);
							runwayInnerPen.Color = symbol.Brush.Color;
							context.DrawLine(runwayInnerPen, rwPoint, rwPointOpposite);
						}
					}
				}
			}
		}

		static bool IsHardRunway(RunwaySurfaceType surface)
		{
			switch (surface)
			{
				case RunwaySurfaceType.Concrete:
				case RunwaySurfaceType.Asphalt:
					return true;
			}
			return false;
		}

		/// <summary>
		/// Returns the symbol diameter in millimetres: 2.5 for disused sites, 4 for airfields that
		/// are heliports or have a PaveRunway facility, 3.5 for microlight sites with PaveRunway,
		/// and 3 otherwise.
		/// </summary>
		static float GetAirfieldSymbolSizeMM(Aerodrome airfield)
		{
			float size;

			switch (airfield.TrafficType)
			{
				case AirfieldPrimaryTrafficType.Disused:
					size = 2.5f;
					break;

				case AirfieldPrimaryTrafficType.BallooningSite:
				case AirfieldPrimaryTrafficType.SeaplaneBase:
					size = 3;
					break;

				case AirfieldPrimaryTrafficType.MicrolightSite:
					size = airfield.FacilityType == AirfieldFacilityType.PaveRunway
						? 3.5f
						: 3;
					break;

				case AirfieldPrimaryTrafficType.Airfield:
					size = airfield.FacilityType == AirfieldFacilityType.Heliport || airfield.FacilityType == AirfieldFacilityType.PaveRunway
						? 4
						: 3;
					break;
				default:
					size = 3;
					break;
			}
			return size;
		}

		public static float GetAirfieldSizePixels(Aerodrome airfield, double mapScale)
		{
			var millis = GetAirfieldSymbolSizeMM(airfield);
			// For runways longer than 1500 the size grows linearly, up to 10% at 2500 or more. Map
			// scales of 750000 and above shrink it in steps of 0.9, 0.8 and 0.7. For example, 4 mm
			// with a 2000 runway at scale 1,200,000 gives 4 × 1.05 × 0.8 = 3.36 mm before the
			// pixel conversion.
			var pixels = millis.MM();

			if (airfield.LongestRunway != null && airfield.LongestRunway.Length > 1500.0f)
			{
				pixels *= GetPercentage(airfield.LongestRunway.Length, 1500.0f, 2500.0f, 1.0f, 1.1f);
			}

			if (mapScale >= 2000000)
			{
				pixels *= 0.7f;
			}
			else if (mapScale >= 1000000)
			{
				pixels *= 0.8f;
			}
			else if (mapScale >= 750000)
			{
				pixels *= 0.9f;
			}
			return pixels;
		}

		/// <summary>
		/// Linear interpolation clamped at both ends. For example, a value of 2000 in 1500..2500
		/// maps to a fraction of 0.5, and 1.0 + 0.1 × 0.5 = 1.05.
		/// </summary>
		public static float GetPercentage(float value, float lowerValue, float upperValue, float lowerResult, float upperResult)
		{
			if (value < lowerValue)
			{
				return lowerResult;
			}
			if (value > upperValue)
			{
				return upperResult;
			}
			var result = (value - lowerValue) / (upperValue - lowerValue);
			result = lowerResult + ((upperResult - lowerResult) * result);
			return result;
		}
	}
}
