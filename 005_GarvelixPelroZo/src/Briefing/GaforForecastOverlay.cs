/*
 * Draws forecast route and area states over a map, and answers hit tests against what was last
 * drawn. Any change in warning options, forecast data or inspection time invalidates the overlay,
 * which triggers a fresh Draw. Draw first clears its hit-test lists and leaves them empty outside
 * a scale window. Inside that window it looks up the routes and areas whose forecast state at the
 * inspection time is not Normal. It draws their shapes, records their geometry for HitTest, and
 * then, at closer scales, draws a three-cell timeline label for each one on top. The public static
 * drawing and colour helpers depend only on their arguments.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Collections.Generic;
using Garvelix.Aviation.Weather;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;

namespace Garvelix.PelroZo.Briefing
{
	/// <summary>
	/// Map overlay whose hit-test lists are filled by Draw, so HitTest only reflects the most
	/// recent render.
	/// </summary>
	internal class GaforForecastOverlay : MapOverlay
	{
		/// <summary>
		/// Source of valid forecasts, route and area geometry lookups, and cached forecasts by
		/// identifier.
		/// </summary>
		private GaforForecastManager forecastManager;
		/// <summary>
		/// Supplies EffectiveInspectionTime, the moment whose forecast state is shown and
		/// hit-tested.
		/// </summary>
		private WeatherTimeService timeService;
		private WeatherWarningOptions warningOptions;
		/// <summary>
		/// Each drawn route's world geometry paired with an object[] of { AirwaySection,
		/// GaforRouteForecastEntry }, which HitTest casts back in that order.
		/// </summary>
		private List<KeyValuePair<PolylineGeometry, object>> routeInformation;
		/// <summary>
		/// Each drawn area's world geometry paired with an object[] of { AirspaceEntity,
		/// GaforRouteForecastEntry }, in the same layout as the route list.
		/// </summary>
		private List<KeyValuePair<AreaGeometry, object>> areaInformation;
		/// <summary>
		/// Screen rectangle of each drawn label, paired with { route or airspace, the three summary
		/// entries }.
		/// </summary>
		private List<KeyValuePair<Rectangle, object>> timesliceInformation;

		public GaforForecastOverlay(GaforForecastManager forecastManager, WeatherTimeService timeService, WeatherWarningOptions warningOptions)
		{
			this.forecastManager = forecastManager;
			// Overlay stacking layer; it is hidden while the map is being touched.
			this.Layer = 16;
			this.Visibility = MapOverlayVisibility.VisibleWhenNoTouch;
			this.routeInformation = new List<KeyValuePair<PolylineGeometry, object>>();
			this.areaInformation = new List<KeyValuePair<AreaGeometry, object>>();
			this.timesliceInformation = new List<KeyValuePair<Rectangle, object>>();
			this.timeService = timeService;
			this.warningOptions = warningOptions;
			// All three sources feed the same handler, so any of them forces a redraw. Dispose
			// must remove exactly these subscriptions, or the sources keep a reference to the
			// overlay.
			this.warningOptions.OptionsChanged += OnDependentItemChanged;
			this.forecastManager.ForecastDataChanged += OnDependentItemChanged;
			this.timeService.TimeUpdated += OnDependentItemChanged;
		}

		public override void Dispose()
		{
			this.warningOptions.OptionsChanged -= OnDependentItemChanged;
			this.forecastManager.ForecastDataChanged -= OnDependentItemChanged;
			this.timeService.TimeUpdated -= OnDependentItemChanged;
			base.Dispose();
		}

		/// <summary>
		/// Geometry is stored in world coordinates and re-projected with the current projection on
		/// every call, so hits stay correct after a pan or zoom without a redraw. Results list
		/// route hits before area hits.
		/// </summary>
		public override IEnumerable<object> HitTest(PointF point, bool enlargeRectangles)
		{
			List<object> items = new List<object>();
			foreach (KeyValuePair<PolylineGeometry, object> kv in this.routeInformation)
			{
				ReadOnlySpan<PointF> screenPoints = MapDrawingUtilities.ProjectPositions(null, this.Map.Projection, kv.Key);
				float distance = PolygonUtilities.DistanceToPolyline(point, screenPoints);
				// A route is hit when the point lies within half the scaled hit-test size of the
				// projected polyline. Example: a hit size of 20 px accepts points up to 10 px from
				// the line.
				if (distance <= ScaledRendering.HitTestSize / 2f)
				{
					object[] o = (object[])kv.Value;
					var ase = (AirwaySection)o[0];
					var fe = (GaforRouteForecastEntry)o[1];
					items.Add(new GaforDrawnItem(ase, this.timeService.EffectiveInspectionTime) { CurrentState = fe });
				}
			}
			foreach (KeyValuePair<AreaGeometry, object> kv in this.areaInformation)
			{
				ReadOnlySpan<PointF> screenPoints = MapDrawingUtilities.ProjectPositions(null, this.Map.Projection, kv.Key);
				// Areas are hit only by containment, with no tolerance band.
				if (PolygonUtilities.PointInPolygon(screenPoints, point))
				{
					object[] o = (object[])kv.Value;
					var ase = (AirspaceEntity)o[0];
					var fe = (GaforRouteForecastEntry)o[1];
					items.Add(new GaforDrawnItem(ase, this.timeService.EffectiveInspectionTime) { CurrentState = fe });
				}
			}
			return items;
		}
		
		/// <summary>
		/// Only requests a repaint; the data itself is read again inside Draw.
		/// </summary>
		private void OnDependentItemChanged(object sender, EventArgs e)
		{
			this.Invalidate();
		}

		/// <summary>
		/// Keeps routes whose bounding clip region overlaps the view. Valid forecasts whose
		/// identifier finds no route are skipped.
		/// </summary>
		private IEnumerable<AirwaySection> GetForecastRoutesInView(PortableProjection projection)
		{
			List<AirwaySection> airwaySections = new List<AirwaySection>();
			foreach (GaforRouteForecast forecast in this.forecastManager.GetValidForecasts())
			{
				AirwaySection ase = this.forecastManager.FindGaforRoute(forecast.RouteIdentifier);
				if (ase != null) {
					if (ase.Geometry.ClippingRegion.IntersectsWith(projection.ClippingRegion)) {
						airwaySections.Add(ase);
					}
				}
			}
			return airwaySections;
		}

		/// <summary>
		/// Same filter as the route lookup, but it resolves each forecast identifier as an area, so
		/// one identifier can yield a route, an area, both or neither.
		/// </summary>
		private IEnumerable<AirspaceEntity> GetForecastAreasInView(PortableProjection projection)
		{
			List<AirspaceEntity> airspaceEntities = new List<AirspaceEntity>();
			foreach (GaforRouteForecast forecast in this.forecastManager.GetValidForecasts())
			{
				AirspaceEntity ase = this.forecastManager.FindGaforArea(forecast.RouteIdentifier);
				if (ase != null) {
					if (ase.Geometry.ClippingRegion.IntersectsWith(projection.ClippingRegion)) {
						airspaceEntities.Add(ase);
					}
				}
			}
			return airspaceEntities;
		}

		/// <summary>
		/// One pending label; a route label sets AirwaySection and an area label sets Airspace.
		/// Labels are drawn after every shape so they sit on top.
		/// </summary>
		struct QueuedGaforLabel
		{
			public AirwaySection AirwaySection { get; set; }
			public AirspaceEntity Airspace { get; set; }
			public GaforRouteForecast Forecast { get; set; }
			public Point Origin { get; set; }
		}
		
		protected internal override void Draw(OverlayRenderEventArgs e, DrawingContext context, FontCache mapFonts, bool printing)
		{
			// Cleared before the scale checks so that HitTest returns nothing for a frame that
			// draws nothing, instead of stale items.
			this.routeInformation.Clear();
			this.areaInformation.Clear();
			this.timesliceInformation.Clear();
			// The draw window is Scale from 100,000 up to 2,000,000 inclusive; labels are further
			// limited to 1,000,000 or less.
			if (e.Projection.Scale < 0.1d*1000000) {
				///  Too zoomed in, no point.
				return;
			}
			if (e.Projection.Scale > 2*1000000) {
				///  Too zoomed out.
				return;
			}
			if (this.warningOptions.ShowGafor) {
				List<KeyValuePair<AirwaySection,GaforRouteForecastEntry>> relevant = new List<KeyValuePair<AirwaySection, GaforRouteForecastEntry>>();
				foreach (AirwaySection ase in GetForecastRoutesInView(e.Projection))
				{
					// Route forecasts are looked up by the parent's identifier and area forecasts
					// by the airspace name. A null forecast or null state skips the item.
					GaforRouteForecast forecast = this.forecastManager.GetCachedForecast(ase.Parent.Identifier);
					if (forecast != null) {
						GaforRouteForecastEntry state = forecast.GetStateAt(this.timeService.EffectiveInspectionTime);
						// Normal state is never drawn, so only routes with a forecast state other
						// than Normal appear or can be hit.
						if (state != null && state.State != GaforRouteState.Normal) {
							relevant.Add(new KeyValuePair<AirwaySection, GaforRouteForecastEntry>(ase, state));
						}
					}
				}
				List<KeyValuePair<AirspaceEntity,GaforRouteForecastEntry>> relevantAreas = new List<KeyValuePair<AirspaceEntity, GaforRouteForecastEntry>>();
				foreach (AirspaceEntity ase in GetForecastAreasInView(e.Projection))
				{
					GaforRouteForecast forecast = this.forecastManager.GetCachedForecast(ase.Name);
					if (forecast != null) {
						GaforRouteForecastEntry state = forecast.GetStateAt(this.timeService.EffectiveInspectionTime);
						if (state != null && state.State != GaforRouteState.Normal) {
							relevantAreas.Add(new KeyValuePair<AirspaceEntity, GaforRouteForecastEntry>(ase, state));
						}
					}
				}
				
				// All shapes are drawn in this pass, and their labels wait in the queue until
				// every route and area is drawn.
				List<QueuedGaforLabel> queuedLabels = new List<QueuedGaforLabel>(10);
				foreach (KeyValuePair<AirwaySection,GaforRouteForecastEntry> kv in relevant)
				{
					// The projected points returned by the drawing call are reused to place the
					// label, which avoids projecting twice.
					ReadOnlySpan<PointF> screenPoints = this.DrawGaforRouteState(context, e.Projection, kv.Key, kv.Value.State, e.RenderingEnvironment);
					queuedLabels.Add(new QueuedGaforLabel {
						AirwaySection = kv.Key,
						Forecast = this.forecastManager.GetCachedForecast(kv.Key.Parent.Identifier),
						Origin = GetGaforRouteLabelOrigin(screenPoints, e.Projection, kv.Key),
					});
					///  Add for interactivity.
					this.routeInformation.Add(new KeyValuePair<PolylineGeometry, object>(kv.Key.Geometry, new object[] { kv.Key, kv.Value }));
				}
				foreach (KeyValuePair<AirspaceEntity, GaforRouteForecastEntry> kv in relevantAreas)
				{
					ReadOnlySpan<PointF> screenPoints = this.DrawGaforAreaState(context, e.Projection, kv.Key, kv.Value.State, e.RenderingEnvironment);
					queuedLabels.Add(new QueuedGaforLabel {
						Airspace = kv.Key,
						Forecast = this.forecastManager.GetCachedForecast(kv.Key.Name),
						Origin = GetGaforAreaLabelOrigin(screenPoints, e.Projection, kv.Key),
					});
					///  Add for interactivity.
					this.areaInformation.Add(new KeyValuePair<AreaGeometry, object>(kv.Key.Geometry, new object[] { kv.Key, kv.Value }));
				}
				// Shapes are still drawn between 1,000,000 and 2,000,000, but their labels are
				// dropped to reduce clutter.
				if (e.Projection.Scale <= 1000000) {
					foreach (QueuedGaforLabel qgl in queuedLabels)
					{
						this.DrawGaforRouteLabel(context, qgl.Origin, qgl.AirwaySection, qgl.Airspace, qgl.Forecast, this.timeService.EffectiveInspectionTime);
					}
				}
			}
		}

		/// <summary>
		/// A fixed position for the airspace name takes priority; otherwise the label goes on the
		/// centroid of the projected polygon.
		/// </summary>
		private Point GetGaforAreaLabelOrigin(ReadOnlySpan<PointF> polygon, PortableProjection projection, AirspaceEntity airspace)
		{
			EarthPosition manual = GetGaforLabelOrigin(airspace.Name);
			if (manual != EarthPosition.Unknown) {
				return Point.Round(projection.WorldToLocalPlatform(manual));
			}
			return Point.Round(PolygonUtilities.ComputeCentroid(polygon));
		}

		/// <summary>
		/// The fixed position wins. For 6 or more points, the middle vertex is used: 7 points give
		/// index 3. For fewer points, the half-length point is used: two points 100 px apart give
		/// the point 50 px along.
		/// </summary>
		private Point GetGaforRouteLabelOrigin(ReadOnlySpan<PointF> line, PortableProjection projection, AirwaySection ase)
		{
			EarthPosition manual = GetGaforLabelOrigin(ase.Name);
			if (manual != EarthPosition.Unknown) {
				return Point.Round(projection.WorldToLocalPlatform(manual));
			} else if (line.Length >= 6) {
				return Point.Round(line[line.Length / 2]);
			} else {
				float distance = PolygonUtilities.MeasureLine(line);
				return Point.Round(PolygonUtilities.GetPointOnLine(line, distance / 2).Location);
			}
		}

		/// <summary>
		/// Fixed label anchors keyed by route or area name, parsed on each call. Any other name
		/// returns EarthPosition.Unknown, which sends callers to the computed fallback.
		/// </summary>
		private EarthPosition GetGaforLabelOrigin(string name)
		{
			switch (name) {
				case "A47": return EarthPosition.Parse("N470338.00 E0161151.00");
				case "A45": return EarthPosition.Parse("N471455.00 E0160001.00");
				case "A84": return EarthPosition.Parse("N464321.00 E0151313.00");
				case "LJ30": return EarthPosition.Parse("N461806.00 E0152429.00");
				case "LJ14": return EarthPosition.Parse("N460955.00 E0140318.00");
				case "LJ31": return EarthPosition.Parse("N461643.00 E0154258.00");
				case "A70": return EarthPosition.Parse("N475806.00 E0140554.00");
				
				case "ED01": return EarthPosition.Parse("N535219.70 E0065658.70");
				case "ED02": return EarthPosition.Parse("N542650.20 E0083305.10");
				case "ED03": return EarthPosition.Parse("N540433.75 E0093247.45");
				case "ED04": return EarthPosition.Parse("N540851.20 E0105254.75");
				case "ED05": return EarthPosition.Parse("N530520.30 E0075801.90");
				case "ED06": return EarthPosition.Parse("N530806.75 E0102010.25");
				case "ED07": return EarthPosition.Parse("N524522.00 E0080423.25");
				case "ED08": return EarthPosition.Parse("N522549.65 E0101912.45");
				case "ED09": return EarthPosition.Parse("N521639.10 E0081826.85");
				case "ED10": return EarthPosition.Parse("N514258.50 E0094323.05");
				case "ED11": return EarthPosition.Parse("N541758.40 E0120105.55");
				case "ED12": return EarthPosition.Parse("N541335.20 E0133539.55");
				case "ED13": return EarthPosition.Parse("N533303.90 E0111745.45");
				case "ED14": return EarthPosition.Parse("N531706.60 E0133050.65");
				case "ED15": return EarthPosition.Parse("N524542.95 E0114247.75");
				case "ED16": return EarthPosition.Parse("N520110.20 E0123913.65");
				case "ED17": return EarthPosition.Parse("N522342.80 E0122533.15");
				case "ED18": return EarthPosition.Parse("N524344.00 E0140726.30");
				case "ED19": return EarthPosition.Parse("N520207.10 E0140553.85");
				case "ED20": return EarthPosition.Parse("N520705.40 E0110416.55");
				case "ED21": return EarthPosition.Parse("N514438.70 E0104621.85");
				case "ED22": return EarthPosition.Parse("N514229.80 E0122849.60");
				case "ED23": return EarthPosition.Parse("N512417.75 E0133050.65");
				case "ED24": return EarthPosition.Parse("N510340.40 E0113954.40");
				case "ED25": return EarthPosition.Parse("N510852.45 E0125415.00");
				case "ED26": return EarthPosition.Parse("N510304.10 E0144522.80");
				case "ED27": return EarthPosition.Parse("N502919.70 E0110514.30");
				case "ED28": return EarthPosition.Parse("N503815.60 E0125012.35");
				case "ED31": return EarthPosition.Parse("N512551.45 E0062535.05");
				case "ED32": return EarthPosition.Parse("N515043.20 E0075825.05");
				case "ED33": return EarthPosition.Parse("N513811.85 E0080728.15");
				case "ED34": return EarthPosition.Parse("N504352.40 E0064208.85");
				case "ED35": return EarthPosition.Parse("N511110.10 E0071027.60");
				case "ED36": return EarthPosition.Parse("N511508.95 E0080313.95");
				case "ED37": return EarthPosition.Parse("N501809.35 E0064232.00");
				case "ED38": return EarthPosition.Parse("N501816.70 E0072200.95");
				case "ED39": return EarthPosition.Parse("N503003.85 E0075324.60");
				case "ED41": return EarthPosition.Parse("N495249.50 E0072701.40");
				case "ED42": return EarthPosition.Parse("N502546.35 E0082706.85");
				case "ED43": return EarthPosition.Parse("N504859.30 E0092102.55");
				case "ED44": return EarthPosition.Parse("N493908.45 E0074956.55");
				case "ED45": return EarthPosition.Parse("N501100.70 E0085404.70");
				case "ED46": return EarthPosition.Parse("N494736.50 E0091723.00");
				case "ED47": return EarthPosition.Parse("N503618.30 E0095554.20");
				case "ED50": return EarthPosition.Parse("N481157.60 E0073616.10");
				case "ED51": return EarthPosition.Parse("N491205.00 E0081815.30");
				case "ED52": return EarthPosition.Parse("N491205.00 E0085059.80");
				case "ED53": return EarthPosition.Parse("N490416.20 E0090037.60");
				case "ED54": return EarthPosition.Parse("N495503.50 E0095910.65");
				case "ED55": return EarthPosition.Parse("N491435.90 E0100923.10");
				case "ED56": return EarthPosition.Parse("N494345.10 E0103252.90");
				case "ED57": return EarthPosition.Parse("N500259.05 E0111147.25");
				case "ED58": return EarthPosition.Parse("N503201.40 E0114725.10");
				case "ED61": return EarthPosition.Parse("N482243.50 E0082241.10");
				case "ED62": return EarthPosition.Parse("N482157.45 E0092442.10");
				case "ED63": return EarthPosition.Parse("N490655.15 E0114333.95");
				case "ED64": return EarthPosition.Parse("N493254.00 E0122153.60");
				case "ED71": return EarthPosition.Parse("N474421.90 E0090549.60");
				case "ED72": return EarthPosition.Parse("N480626.10 E0100215.50");
				case "ED73": return EarthPosition.Parse("N483809.90 E0105220.10");
				case "ED74": return EarthPosition.Parse("N484120.70 E0121716.25");
				case "ED75": return EarthPosition.Parse("N491729.35 E0120410.45");
				case "ED76": return EarthPosition.Parse("N485603.45 E0130927.95");
				case "ED81": return EarthPosition.Parse("N474555.15 E0103937.40");
				case "ED82": return EarthPosition.Parse("N480445.75 E0121750.95");
				case "ED83": return EarthPosition.Parse("N472847.00 E0101509.80");
				case "ED84": return EarthPosition.Parse("N473957.50 E0113856.60");

				case "LF20": return EarthPosition.Parse("N480650.20 W0044538.95");
				case "LF21": return EarthPosition.Parse("N485130.90 W0024657.60");
				case "LF22": return EarthPosition.Parse("N485814.35 W0014349.40");
				case "LF23": return EarthPosition.Parse("N492844.50 W0004906.75");
				case "LF25": return EarthPosition.Parse("N482130.55 W0031753.75");
				case "LF27": return EarthPosition.Parse("N475602.90 W0000351.10");
				case "LF28": return EarthPosition.Parse("N472445.70 W0034009.90");
				case "LF29": return EarthPosition.Parse("N463306.50 W0020413.60");
				case "LF30": return EarthPosition.Parse("N500928.75 E0011752.00");
				case "LF31": return EarthPosition.Parse("N501122.00 E0024118.15");
				case "LF33": return EarthPosition.Parse("N493715.30 E0012136.85");
				case "LF35": return EarthPosition.Parse("N483217.30 E0021134.15");
				case "LF37": return EarthPosition.Parse("N480205.50 E0051559.00");
				case "LF38": return EarthPosition.Parse("N471245.90 E0013751.90");
				case "LF45": return EarthPosition.Parse("N485639.50 E0072544.85");
				case "LF46": return EarthPosition.Parse("N484252.20 E0054941.30");
				case "LF47": return EarthPosition.Parse("N481208.20 E0070810.35");
				case "LF49": return EarthPosition.Parse("N474326.55 E0061211.90");
				case "LF51": return EarthPosition.Parse("N474026.70 E0071013.15");
				case "LF53": return EarthPosition.Parse("N470410.05 E0061023.60");
				case "LF55": return EarthPosition.Parse("N465721.30 E0000713.35");
				case "LF56": return EarthPosition.Parse("N455333.00 W0002951.20");
				case "LF57": return EarthPosition.Parse("N453237.40 E0001104.45");
				case "LF58": return EarthPosition.Parse("N454107.60 E0012737.95");
				case "LF59": return EarthPosition.Parse("N453635.00 E0021456.40");
				case "LF60": return EarthPosition.Parse("N441333.95 W0004215.10");
				case "LF61": return EarthPosition.Parse("N440056.95 E0002216.15");
				case "LF62": return EarthPosition.Parse("N443448.45 E0013114.65");
				case "LF63": return EarthPosition.Parse("N440720.95 E0023223.65");
				case "LF64": return EarthPosition.Parse("N431956.55 E0000358.35");
				case "LF65": return EarthPosition.Parse("N432331.85 E0013513.00");
				case "LF66": return EarthPosition.Parse("N425655.80 E0012730.75");
				case "LF70": return EarthPosition.Parse("N480205.50 E0033256.55");
				case "LF71": return EarthPosition.Parse("N464520.20 E0032746.00");
				case "LF74": return EarthPosition.Parse("N454655.45 E0040729.40");
				case "LF78": return EarthPosition.Parse("N451058.30 E0053109.05");
				case "LF85": return EarthPosition.Parse("N440251.20 E0035121.60");
				case "LF86": return EarthPosition.Parse("N430347.75 E0022622.55");
				case "LF87": return EarthPosition.Parse("N430739.80 E0031927.65");
				case "LF88": return EarthPosition.Parse("N435534.70 E0052529.60");
				case "LF89": return EarthPosition.Parse("N441538.10 E0062526.40");
				case "LF91": return EarthPosition.Parse("N435258.55 E0073703.75");
				case "LF92": return EarthPosition.Parse("N423601.70 E0075043.35");
				case "LF93": return EarthPosition.Parse("N422411.10 E0084833.90");
				case "LF94": return EarthPosition.Parse("N420351.90 E0095102.40");
				default: return EarthPosition.Unknown;
			}
		}

		/// <summary>
		/// The label is three coloured cells of one letter each on a black frame, centred on
		/// origin. Cell width is the measured width of "M" plus 0.5 mm, and the border is 0.25 mm
		/// rounded up to whole pixels. Example: cell 12 px wide, border 1 px gives 4·1 + 3·12 = 40
		/// px total width.
		/// </summary>
		private void DrawGaforRouteLabel(DrawingContext context, Point origin, AirwaySection airway, AirspaceEntity airspace, GaforRouteForecast forecast, DateTime inspectionTime)
		{
			using (Font readingFont = FontSizing.CreateReadingFont(SdFontSize.Medium)) {
				using (Font borderFont = FontSizing.CreateFontVariant(readingFont, true, false, 1.0f)) {
					var sz = context.MeasureText("M", borderFont);
					sz.Width += (int)ScaledRendering.MM(0.5f);
					int borderSize = (int)Math.Ceiling(ScaledRendering.MM(0.25f));
					var scz = new Size(borderSize * 4 + sz.Width * 3, borderSize * 2 + sz.Height);
					// A null result draws nothing and records nothing. Otherwise indices 0 to 2
					// are read, so three entries are expected.
					var summaries = GaforRouteForecast.GetThreeMostRecentForecastEntries(forecast, inspectionTime);
					if (summaries == null) {
						return;
					}
					var surroundingRectangle = new Rectangle(origin.X - scz.Width / 2, origin.Y - scz.Height / 2, scz.Width, scz.Height);
					context.DrawRectangle(surroundingRectangle, new SkyDemonSolidBrush(ColorUtility.Black), null);
					var areaToDrawIn = new Rectangle(surroundingRectangle.X + borderSize, surroundingRectangle.Y + borderSize, sz.Width, sz.Height);
					GaforForecastOverlay.DrawGaforTimeSliceLabel(context, areaToDrawIn, borderSize, borderFont, summaries[0], inspectionTime);
					// Each step moves one cell width plus one border, so a border-wide black gap
					// shows between cells.
					areaToDrawIn.X += sz.Width + borderSize;
					GaforForecastOverlay.DrawGaforTimeSliceLabel(context, areaToDrawIn, borderSize, borderFont, summaries[1], inspectionTime);
					areaToDrawIn.X += sz.Width + borderSize;
					GaforForecastOverlay.DrawGaforTimeSliceLabel(context, areaToDrawIn, borderSize, borderFont, summaries[2], inspectionTime);
					// The null-coalesce stores whichever of airway or airspace was given, matching
					// the queued label.
					this.timesliceInformation.Add(new KeyValuePair<Rectangle, object>(surroundingRectangle, new object[] { (object)airway ?? (object)airspace, summaries }));
				}
			}
		}

		/// <summary>
		/// Fills the cell with the route colour and centres the state letter. When the inspection
		/// time falls in [From, To), it also adds a black arrow marking progress through that
		/// slice.
		/// </summary>
		public static void DrawGaforTimeSliceLabel(DrawingContext context, Rectangle bounds, int borderSize, Font font, GaforRouteForecastEntry entry, DateTime inspectionTime)
		{
			Color col = GaforForecastOverlay.GetRouteStateColor(entry.State);
			bool drawArrow = ((inspectionTime >= entry.From) && (inspectionTime < entry.To));
			context.DrawRectangle(bounds, new SkyDemonSolidBrush(col), null);
			string text = GaforForecastOverlay.GetRouteStateLetter(entry.State);
			context.DrawText(text, font, bounds, TextHAlign.Center, TextVAlign.Middle, false, ColorUtility.Black, ColorUtility.Transparent);
			if (drawArrow) {
				// The fraction of the slice elapsed, clamped to 0–1. Example: From 12:00, To
				// 18:00, inspection 15:00 gives 3/6 = 0.5, so the arrow sits at mid-cell.
				double position = (inspectionTime - entry.From).TotalHours / (entry.To - entry.From).TotalHours;
				position = Math.Max(Math.Min(position, 1.0d), 0.0d);
				float arrowSize = ScaledRendering.MMPrecise(0.7f);
				float x = (float)bounds.X + (bounds.Width * (float)position);
				// The tip sits 0.8 arrow sizes below the cell top, and the base lies two arrow
				// sizes above the tip, so most of the triangle rises above the cell. The base is
				// two arrow sizes wide.
				float y = bounds.Y + arrowSize * 0.8f;
				var points = new PointF[3];
				points[0] = new PointF(x, y);
				points[1] = new PointF(x - arrowSize, y - arrowSize * 2);
				points[2] = new PointF(x + arrowSize, y - arrowSize * 2);
				context.DrawPolygon(points, new SkyDemonSolidBrush(ColorUtility.Black), null);
			}
		}

		/// <summary>
		/// Single letters used in the label cells; any state not listed, including Normal, shows
		/// "/".
		/// </summary>
		private static string GetRouteStateLetter(GaforRouteState state)
		{
			switch(state)
			{
				case GaforRouteState.Open:
					return "O";
				case GaforRouteState.Difficult:
					return "D";
				case GaforRouteState.Marginal:
					return "M";
				case GaforRouteState.Closed:
					return "X";
				case GaforRouteState.Clear:
					return "C";
				default:
					return "/";
			}
		}

		/// <summary>
		/// Draws the state of a forecast area.
		/// </summary>
		/// <param name="context">The context.</param>
		/// <param name="projection">The projection.</param>
		/// <param name="airspace">The airspace section.</param>
		/// <param name="state">The state.</param>
		private ReadOnlySpan<PointF> DrawGaforAreaState(DrawingContext context, PortableProjection projection, AirspaceEntity airspace, GaforRouteState state, MapRenderingEnvironment renderingEnvironment)
		{
			// Fill width is capped at 2.25 mm but shrinks to one nautical mile's worth of pixels
			// when that is smaller.
			ReadOnlySpan<PointF> screenPoints = MapDrawingUtilities.ProjectPositions(renderingEnvironment, projection, airspace.Geometry);
			float borderThickness = ScaledRendering.MM(0.25f);
			float fillThickness = Math.Min((float)projection.RoughPixelsPerNauticalMile, ScaledRendering.MM(2.25f));
			DrawGaforAreaState(context, screenPoints, state, borderThickness, fillThickness);
			return screenPoints;
		}

		/// <summary>
		/// Paints a coloured band of fillThickness along the polygon edges, then a faint black
		/// outline at a quarter of borderThickness. The GraphicsPath is disposed when the block
		/// ends.
		/// </summary>
		public static void DrawGaforAreaState(DrawingContext context, ReadOnlySpan<PointF> polygon, GaforRouteState state, float borderThickness, float fillThickness)
		{
			Color col = GaforForecastOverlay.GetAreaStateColor(state);
			using (var path = new GraphicsPath()) {
				// The span is copied into an array because GraphicsPath.AddPolygon takes an array.
				path.AddPolygon(polygon.ToArray());
				SkyDemonSolidBrush fillBrush = new SkyDemonSolidBrush(col);
				context.FillPathEdges(path, fillBrush, fillThickness);
				SkyDemonPen drawPen = new SkyDemonPen(ColorUtility.FromArgb(64, ColorUtility.Black), borderThickness / 4.0f);
				context.DrawPath(path, null, drawPen);
				return;
			}
		}

		/// <summary>
		/// Draws the state of a forecast route.
		/// </summary>
		/// <param name="context">The context.</param>
		/// <param name="projection">The projection.</param>
		/// <param name="airway">The airway section.</param>
		/// <param name="state">The state.</param>
		private ReadOnlySpan<PointF> DrawGaforRouteState(DrawingContext context, PortableProjection projection, AirwaySection airway, GaforRouteState state, MapRenderingEnvironment renderingEnvironment)
		{
			// Route thickness is fixed in millimetres and does not vary with scale, unlike the
			// area band.
			ReadOnlySpan<PointF> screenPoints = MapDrawingUtilities.ProjectPositions(renderingEnvironment, projection, airway.Geometry);
			float innerThickness = ScaledRendering.MM(0.66f);
			float outerThickness = ScaledRendering.MM(1.15f);
			DrawGaforRouteState(context, screenPoints, state, innerThickness, outerThickness);
			return screenPoints;
		}

		/// <summary>
		/// The line needs at least two points, because the first and last segments give the end
		/// directions. Each end gets a black tick perpendicular to its segment, 3× outerThickness
		/// long.
		/// </summary>
		public static void DrawGaforRouteState(DrawingContext context, ReadOnlySpan<PointF> line, GaforRouteState state, float innerThickness, float outerThickness)
		{
			Color col = GetRouteStateColor(state);
			float dir = PolygonUtilities.GetAngleBetween(line[1], line[0]);
			SkyDemonPen gcPen = new SkyDemonPen(ColorUtility.Black, ScaledRendering.MM(0.35f));
			// The tick extends 1.5 × outerThickness on each side of the end point, so it is wider
			// than the casing drawn below.
			float ext = outerThickness * 1.5f;
			context.DrawLine(gcPen, PolygonUtilities.GetCirclePoint(line[0], ext, dir - 90.0f), PolygonUtilities.GetCirclePoint(line[0], ext, dir + 90.0f));
			dir = PolygonUtilities.GetAngleBetween(line[line.Length - 2], line[line.Length - 1]);
			context.DrawLine(gcPen, PolygonUtilities.GetCirclePoint(line[line.Length - 1], ext, dir - 90.0f), PolygonUtilities.GetCirclePoint(line[line.Length - 1], ext, dir + 90.0f));
			// A translucent black casing is drawn first, then the narrower dashed coloured line on
			// top. Reversing the order would hide the colour.
			context.DrawLines(new SkyDemonPen(ColorUtility.FromArgb(192, ColorUtility.Black), outerThickness), line);
			context.DrawLines(new SkyDemonPen(col, innerThickness) { DashStyle = SkyDemonDashStyle.Dash }, line);
		}

		/// <summary>
		/// Uses the same hues as the route colours but translucent (alpha 92), so the map shows
		/// through area bands. Open and Clear share one light blue; any other state is opaque gray.
		/// </summary>
		public static Color GetAreaStateColor(GaforRouteState state)
		{
			switch(state)
			{
				case GaforRouteState.Closed:
					return ColorUtility.FromArgb(92, ColorUtility.Red);
				case GaforRouteState.Marginal:
					return ColorUtility.FromArgb(92, 255, 150, 0);
				case GaforRouteState.Difficult:
					return ColorUtility.FromArgb(92, ColorUtility.Yellow);
				case GaforRouteState.Open:
				case GaforRouteState.Clear:
					return ColorUtility.FromArgb(92, 109, 195, 255);
				default:
					return ColorUtility.Gray;
			}
		}

		/// <summary>
		/// Opaque colours for route lines and label cells. Open and Clear both map to cyan, so only
		/// the cell letter tells them apart.
		/// </summary>
		public static Color GetRouteStateColor(GaforRouteState state)
		{
			switch(state)
			{
				case GaforRouteState.Closed:
					return ColorUtility.Red;
				case GaforRouteState.Marginal:
					return ColorUtility.FromArgb(255, 150, 0);
				case GaforRouteState.Difficult:
					return ColorUtility.Yellow;
				case GaforRouteState.Open:
				case GaforRouteState.Clear:
					return ColorUtility.Cyan;
				default:
					return ColorUtility.Gray;
			}
		}
	}
}
