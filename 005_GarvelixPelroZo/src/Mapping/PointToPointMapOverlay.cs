/*
 * Draws a point-to-point measuring ruler on the map and handles the taps that create and clear it.
 * StartPendingRuler records a snapped first position and shows a prompt. The next tap is passed
 * through ShowRuler to the inspector, whose InspectionChanged event triggers a redraw. Draw reads
 * both positions back from the inspector and builds a screen-space ruler rectangle. It adds leg
 * statistics for each direction, end names, distance ticks and a central distance label. The
 * rectangle from the last draw is kept in rulerPolygon, and while it is set any tap clears the
 * inspection instead of reaching the base overlay.
 */
using System;
using System.Drawing;
using Path = Android.Graphics.Path;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.Planning;

namespace Garvelix.PelroZo.Mapping
{
	internal class PointToPointMapOverlay : MapOverlay
	{
		
		private PointToPointInspector inspector;
		
		private Trip trip;
		
		private DataManager dataManager;
		
		private NavigationData navigationData;
		
		private AtmosphericModelManager atmosphericModel;
		
		/// <summary>
		/// Snapped world position of the first tap while waiting for the second; Unknown means no
		/// ruler is being started. While it is set, Draw shows the prompt bubble and TouchTap
		/// completes the ruler.
		/// </summary>
		private EarthPosition pendingPosition = EarthPosition.Unknown;

		
		/// <summary>
		/// Four corners of the ruler rectangle from the most recent Draw, or null when that draw
		/// found no complete inspection. Gesture handling reads it, so it reflects what was last
		/// drawn rather than the inspector's current state.
		/// </summary>
		private PointF[] rulerPolygon;
		
		/// <summary>
		/// Each of the three subscriptions made here has a matching removal in Dispose. Speed and
		/// formatting changes matter because the stats and labels depend on live speed and display
		/// units.
		/// </summary>
		public PointToPointMapOverlay(PointToPointInspector inspector, Trip trip, DataManager dataManager, NavigationData navigationData, AtmosphericModelManager atmosphericModel)
		{
			this.Layer = 38;
			this.inspector = inspector;
			this.trip = trip;
			this.dataManager = dataManager;
			this.navigationData = navigationData;
			this.atmosphericModel = atmosphericModel;
			inspector.InspectionChanged += this.OnInspectionChanged;
			navigationData.GetSpeedMonitor(2f).ValueChanged += this.OnDependentItemChanged;
			FormattingOptions.Default.OptionsChanged += this.OnDependentItemChanged;
		}

		
		public override void Dispose()
		{
			this.inspector.InspectionChanged -= this.OnInspectionChanged;
			this.navigationData.GetSpeedMonitor(2f).ValueChanged -= this.OnDependentItemChanged;
			FormattingOptions.Default.OptionsChanged -= this.OnDependentItemChanged;
			base.Dispose();
		}
		
		/// <summary>
		/// A known Position1 is taken as the sign that a ruler is showing; Position2 is not checked
		/// here.
		/// </summary>
		private void OnDependentItemChanged(object sender, EventArgs e)
		{
			if (inspector.Position1 != EarthPosition.Unknown)
			{
				Invalidate();
			}
		}
		
		protected internal override void Draw(DrawingContext context, MercatorProjection projection, FontCache mapFonts, bool printing)
		{
			// The prompt bubble is drawn independently of the ruler, so it can appear over an
			// existing one.
			if (pendingPosition != EarthPosition.Unknown)
			{
				string text = "Now click on another waypoint to measure the distance from this one";
				SpeechBubbles.DrawSpeechBubble(context, text, mapFonts.MediumFont, projection.WorldToLocalPlatform(pendingPosition), (int)ScaledRendering.MM(40f));
			}
			// Both ends must be known; otherwise this block is skipped and rulerPolygon is cleared
			// below, which stops the overlay claiming taps.
			if (inspector.Position1 != EarthPosition.Unknown && inspector.Position2 != EarthPosition.Unknown)
			{
				PointF point1 = projection.WorldToLocalPlatform(inspector.Position1);
				PointF point2 = projection.WorldToLocalPlatform(inspector.Position2);
				rulerPolygon = GetRulerPolygon(point1, point2);
				context.DrawPolygon(rulerPolygon, new PelroZoSolidBrush(ColorUtility.FromArgb(150, 0, 0, 0)), null);
				context.DrawLine(new PelroZoPen(ColorUtility.White, ScaledRendering.MM(0.3f), ColorUtility.Black), point1, point2);
				// Each long edge shows the leg stats for its own direction: corners 0 to 1 run
				// from point1 to point2 and corners 2 to 3 run back, so the second call swaps the
				// positions.
				DrawRulerStats(context, rulerPolygon[0], rulerPolygon[1], inspector.Position1, inspector.Position2);
				DrawRulerStats(context, rulerPolygon[2], rulerPolygon[3], inspector.Position2, inspector.Position1);
				// Start and end name boxes are tinted red and green, each mixed halfway toward
				// white.
				DrawRulerPlaceName(context, point1, point2, inspector.Position1, ColorUtility.InterpolateColors(ColorUtility.Red, ColorUtility.White, 0.5f));
				DrawRulerPlaceName(context, point2, point1, inspector.Position2, ColorUtility.InterpolateColors(ColorUtility.Green, ColorUtility.White, 0.5f));
				// Ticks are added only at a projection scale of 1,000,000 or less. Both edges feed
				// the same two paths, so each pen is applied once.
				if (projection.Scale <= 1000000.0)
				{
					using (Path smallPath = new Path())
					{
						using (Path largePath = new Path())
						{
							DrawRulerTicksCore(smallPath, largePath, rulerPolygon[0], rulerPolygon[1]);
							DrawRulerTicksCore(smallPath, largePath, rulerPolygon[2], rulerPolygon[3]);
							PelroZoPen smallTickPen = new PelroZoPen(ColorUtility.White, ScaledRendering.MM(0.2f));
							context.DrawPath(smallPath, null, smallTickPen);
							PelroZoPen largeTickPen = new PelroZoPen(ColorUtility.Yellow, ScaledRendering.MM(0.5f));
							context.DrawPath(largePath, null, largeTickPen);
						}
					}
				}
				// The headline distance uses a great-circle calculation, while the per-edge stats
				// and the tick spacing use rhumb-line distances.
				string distanceText = FormattingOptions.Default.FormatDistance(GreatCircle.CalculateDistance(inspector.Position1, inspector.Position2));
				using (Font font = FontSizing.CreateReadingFont(SdFontSize.ExtraHuge))
				{
					SizeF size = (SizeF)context.MeasureText(distanceText, font);
					// Padding widens the box on both ends of the text; the height is left as
					// measured.
					size.Width += (float)UIElementSize.StandardPadding * 2f;
					PointF midpoint = new PointF((point1.X + point2.X) / 2f, (point1.Y + point2.Y) / 2f);
					float angleBetween = PolygonUtilities.GetAngleBetween(point1, point2);
					// The two edge centres sit half the text height either side of the midpoint,
					// perpendicular to the line. Each corner lies half the padded width along the
					// line from one of them, giving a box centred on the midpoint and rotated with
					// the ruler.
					PointF boxEdgeCentre1 = PolygonUtilities.GetCirclePoint(midpoint, (double)(size.Height / 2f), (double)(angleBetween - 90f));
					PointF boxEdgeCentre2 = PolygonUtilities.GetCirclePoint(midpoint, (double)(size.Height / 2f), (double)(angleBetween + 90f));
					PointF[] points = new PointF[]
					{
						PolygonUtilities.GetCirclePoint(boxEdgeCentre1, (double)(size.Width / 2f), (double)(angleBetween - 180f)),
						PolygonUtilities.GetCirclePoint(boxEdgeCentre1, (double)(size.Width / 2f), (double)(angleBetween)),
						PolygonUtilities.GetCirclePoint(boxEdgeCentre2, (double)(size.Width / 2f), (double)(angleBetween)),
						PolygonUtilities.GetCirclePoint(boxEdgeCentre2, (double)(size.Width / 2f), (double)(angleBetween - 180f))
					};
					context.DrawPolygon(points, new PelroZoSolidBrush(ColorUtility.FromArgb(200, ColorUtility.Black)), null);
					PointToPointMapOverlay.DrawRotatedLabel(context, font, distanceText, midpoint, angleBetween, TextVAlign.Middle, PelroZoColorTable.InstrumentMagentaLineColor, ColorUtility.Black);
				}
				// Returning here keeps the rulerPolygon computed above.
				return;
			}
			rulerPolygon = null;
		}
		
		/// <summary>
		/// Draws the text rotated 90 degrees less than the given line angle. When the shadow colour
		/// is not fully transparent, a copy is drawn first in that colour, offset one pixel right
		/// and down, before the main colour is drawn at the original point.
		/// </summary>
		private static void DrawRotatedLabel(DrawingContext context, Font font, string text, PointF point, float angle, TextVAlign vAlign, Color color, Color shadowColor)
		{
			angle -= 90f;
			if (shadowColor.A != 0)
			{
				point.X += 1f;
				point.Y += 1f;
				IndependentText.DrawRotatedLabel(context, font, text, point, angle, vAlign, shadowColor, true);
				point.X -= 1f;
				point.Y -= 1f;
			}
			IndependentText.DrawRotatedLabel(context, font, text, point, angle, vAlign, color, true);
		}
		
		/// <summary>
		/// Places a name box just beyond p1 on the side away from p2. The near edge is 3 mm out
		/// along the reversed line direction, the box extends one text height further out, and its
		/// width, the text width plus 2 mm, is split evenly across the line. The label is anchored
		/// at the near edge with bottom alignment.
		/// </summary>
		private void DrawRulerPlaceName(DrawingContext context, PointF p1, PointF p2, EarthPosition position, Color color)
		{
			float angleBetween = PolygonUtilities.GetAngleBetween(p1, p2);
			PointF boxNearEdge = PolygonUtilities.GetCirclePoint(p1, (double)ScaledRendering.MM(3f), (double)(angleBetween - 180f));
			string positionName = dataManager.WaypointManager.GetPositionName(position);
			using (Font font = FontSizing.CreateReadingFont(SdFontSize.Medium))
			{
				SizeF size = (SizeF)IndependentText.MeasureText(context, positionName, font);
				size.Width += ScaledRendering.MM(2f);
				PointF boxFarEdge = PolygonUtilities.GetCirclePoint(boxNearEdge, (double)size.Height, (double)(angleBetween - 180f));
				PointF[] points = new PointF[]
				{
					PolygonUtilities.GetCirclePoint(boxNearEdge, (double)(size.Width / 2f), (double)(angleBetween + 90f)),
					PolygonUtilities.GetCirclePoint(boxFarEdge, (double)(size.Width / 2f), (double)(angleBetween + 90f)),
					PolygonUtilities.GetCirclePoint(boxFarEdge, (double)(size.Width / 2f), (double)(angleBetween - 90f)),
					PolygonUtilities.GetCirclePoint(boxNearEdge, (double)(size.Width / 2f), (double)(angleBetween - 90f))
				};
				context.DrawPolygon(points, new PelroZoSolidBrush(ColorUtility.FromArgb(200, color)), null);
				IndependentText.DrawRotatedLabel(context, font, positionName, boxNearEdge, angleBetween - 180f, TextVAlign.Bottom, ColorUtility.Black);
			}
		}
		
		/// <summary>
		/// Adds one tick per whole display unit of rhumb-line distance along the edge from p1 to
		/// p2; every tenth tick is long and goes to largePath. Ticks are spaced linearly in screen
		/// space. For example, a 25-unit edge 500 pixels long gets ticks every 20 pixels for i = 1
		/// to 24, none at either end, and an edge under one unit gets none.
		/// </summary>
		private void DrawRulerTicksCore(Path smallPath, Path largePath, PointF p1, PointF p2)
		{
			EarthPosition startPosition = Map.Projection.LocalToWorldPlatform(p1);
			EarthPosition endPosition = Map.Projection.LocalToWorldPlatform(p2);
			float angleBetween = PolygonUtilities.GetAngleBetween(p1, p2);
			double displayDistance = FormattingOptions.Default.ConvertDistance(RhumbLine.CalculateDistance(startPosition, endPosition));
			float screenLength = PolygonUtilities.CalculateDistance(p1, p2);
			float smallTickLength = ScaledRendering.MM(1.5f);
			float largeTickLength = ScaledRendering.MM(3.5f);
			// Shifting the start one pixel perpendicular to the edge moves it toward the centre
			// line on both edges, because the second edge runs the opposite way. Ticks drawn along
			// that same perpendicular therefore point into the ruler.
			p1 = PolygonUtilities.GetCirclePoint(p1, 1.0, (double)(angleBetween + 90f));
			for (int i = 1; i < displayDistance; i++)
			{
				// Interpolates linearly along the screen line. For example, i=5 with displayDistance=25 falls
				// one fifth of the way along.
				float tickOffset = (float)i / (float)displayDistance * screenLength;
				PointF tickBase = PolygonUtilities.GetCirclePoint(p1, (double)tickOffset, (double)angleBetween);
				PointF tickEnd = PolygonUtilities.GetCirclePoint(tickBase, (double)((i % 10 == 0) ? largeTickLength : smallTickLength), (double)(angleBetween + 90f));
				DrawingExtensions.AddLineSegment((i % 10 == 0) ? largePath : smallPath, tickBase, tickEnd);
			}
		}
		
		/// <summary>
		/// Centres a stats box on the middle of the edge from p1 to p2. The box extends one text
		/// height perpendicular to the edge at angle minus 90, and its label is bottom-aligned at
		/// the edge itself.
		/// </summary>
		private void DrawRulerStats(DrawingContext context, PointF p1, PointF p2, EarthPosition position1, EarthPosition position2)
		{
			float angleBetween = PolygonUtilities.GetAngleBetween(p1, p2);
			PointF boxNearEdge = PolygonUtilities.GetCirclePoint(p1, (double)(PolygonUtilities.CalculateDistance(p1, p2) / 2f), (double)angleBetween);
			string rulerStats = this.GetRulerStats(position1, position2);
			using (Font font = FontSizing.CreateReadingFont(SdFontSize.Medium))
			{
				SizeF size = (SizeF)IndependentText.MeasureText(context, rulerStats, font);
				size.Width += ScaledRendering.MM(2f);
				PointF boxFarEdge = PolygonUtilities.GetCirclePoint(boxNearEdge, (double)size.Height, (double)(angleBetween - 90f));
				PointF[] points = new PointF[]
				{
					PolygonUtilities.GetCirclePoint(boxNearEdge, (double)(size.Width / 2f), (double)(angleBetween - 180f)),
					PolygonUtilities.GetCirclePoint(boxFarEdge, (double)(size.Width / 2f), (double)(angleBetween - 180f)),
					PolygonUtilities.GetCirclePoint(boxFarEdge, (double)(size.Width / 2f), (double)angleBetween),
					PolygonUtilities.GetCirclePoint(boxNearEdge, (double)(size.Width / 2f), (double)angleBetween)
				};
				context.DrawPolygon(points, new PelroZoSolidBrush(ColorUtility.FromArgb(200, 0, 0, 0)), null);
				IndependentText.DrawRotatedLabel(context, font, rulerStats, boxNearEdge, angleBetween - 90f, TextVAlign.Bottom, ColorUtility.White);
			}
		}
		
		/// <summary>
		/// Builds the leg text from position1 toward position2: true and magnetic headings, then
		/// time, fuel and groundspeed.
		/// </summary>
		private string GetRulerStats(EarthPosition position1, EarthPosition position2)
		{
			double distance = RhumbLine.CalculateDistance(position1, position2);
			double trueHeading = RhumbLine.CalculateHeading(position1, position2);
			// Declination is evaluated at position1 for the current local time and zero altitude.
			// Magnetic heading is true minus declination; for example, true 090 with declination 5
			// gives 085M.
			double declination = (double)this.dataManager.MagneticDeclination.CalculateDeclination(DateTime.Now, (float)position1.LatitudeInDegrees, (float)position1.LongitudeInDegrees, 0f, out MagneticDeclinationWarning magneticDeclinationWarning);
			double magneticHeading = trueHeading - declination;
			string headings = "-> " + FormattingOptions.Default.FormatAngle(trueHeading) + "T, " + FormattingOptions.Default.FormatAngle(magneticHeading) + "M";
			float groundspeed;
			double altitude;
			// Live data is used only when speed, altitude and track are all numbers and speed is
			// at least 1. With a valid wind, airspeed is recovered from the current track and
			// speed, then reapplied on the ruler's heading. Without a valid wind, the measured
			// speed is used unchanged.
			if (!float.IsNaN(this.navigationData.Speed) && (double)this.navigationData.Speed >= 1.0 && !float.IsNaN(this.navigationData.Altitude) && !float.IsNaN(this.navigationData.Track))
			{
				groundspeed = this.navigationData.Speed;
				altitude = (double)this.navigationData.Altitude;
				Velocity wind = this.atmosphericModel.GetWind(DateTime.UtcNow, position1, new VerticalPosition((int)altitude));
				if (wind != Velocity.Invalid)
				{
					double airspeed = Velocity.FindAirspeed(wind, (double)this.navigationData.Track, (double)this.navigationData.Speed);
					groundspeed = (float)Velocity.FindHeadingAndGroundspeed(wind, trueHeading, airspeed).Speed;
				}
			}
			else
			{
				// Otherwise the selected journey's planned level and the default cruise profile's
				// true airspeed at that altitude are used, corrected for wind when one is
				// available.
				altitude = this.trip.SelectedJourney.Level.GetAltitude(0);
				double trueAirspeed = this.trip.Aircraft.GetDefaultCruiseProfile().GetTrueAirspeed(altitude);
				Velocity wind = this.atmosphericModel.GetWind(DateTime.UtcNow, position1, new VerticalPosition((int)altitude));
				if (wind != Velocity.Invalid)
				{
					groundspeed = (float)Velocity.FindHeadingAndGroundspeed(wind, trueHeading, trueAirspeed).Speed;
				}
				else
				{
					groundspeed = (float)trueAirspeed;
				}
			}
			// The 0.1 floor also replaces NaN and keeps the division below finite; for example, a
			// distance of 50 at groundspeed 0 gives 500 hours.
			if (float.IsNaN(groundspeed) || (double)groundspeed < 0.1)
			{
				groundspeed = 0.1f;
			}
			double hours = distance / (double)groundspeed;
			// Fuel is the cruise burn rate at the chosen altitude times flight time; for example,
			// 30 per hour over 0.5 hours gives 15.
			double fuel = this.trip.Aircraft.GetDefaultCruiseProfile().GetFuelBurn(altitude) * hours;
			TimeSpan timeSpan = TimeSpan.FromHours(hours);
			return headings + ", " + FormattingOptions.Default.FormatTimeSpan(timeSpan) + ", " + this.trip.Aircraft.FormatFuel(fuel) + " @ " + FormattingOptions.Default.FormatSpeed((double)groundspeed) + " ->";
		}
		
		/// <summary>
		/// Returns the corners in order: p1 and p2 offset to one side at angle minus 90, then p2
		/// and p1 offset to the other side. Corners 0 to 1 and 2 to 3 are therefore the long edges,
		/// running in opposite directions. Width is capped at 10 mm and never exceeds the ruler
		/// length, so very short rulers become narrower.
		/// </summary>
		private PointF[] GetRulerPolygon(PointF p1, PointF p2)
		{
			float maximumWidth = ScaledRendering.MM(10f);
			float length = PolygonUtilities.CalculateDistance(p1, p2);
			float angleBetween = PolygonUtilities.GetAngleBetween(p1, p2);
			float width = Math.Min(maximumWidth, length);
			return new PointF[]
			{
				PolygonUtilities.GetCirclePoint(p1, (double)(width / 2f), (double)(angleBetween - 90f)),
				PolygonUtilities.GetCirclePoint(p2, (double)(width / 2f), (double)(angleBetween - 90f)),
				PolygonUtilities.GetCirclePoint(p2, (double)(width / 2f), (double)(angleBetween + 90f)),
				PolygonUtilities.GetCirclePoint(p1, (double)(width / 2f), (double)(angleBetween + 90f))
			};
		}
		
		/// <summary>
		/// Claims taps while a ruler is pending or drawn, so TouchTap receives them; other gestures
		/// are left to the base.
		/// </summary>
		public override bool WouldLikeGesture(MapGestureType type, PointF location, object data)
		{
			if (type == MapGestureType.Tap && this.pendingPosition != EarthPosition.Unknown)
			{
				return true;
			}
			if (type == MapGestureType.Tap && this.rulerPolygon != null)
			{
				return true;
			}
			return base.WouldLikeGesture(type, location, data);
		}
		
		/// <summary>
		/// Begins a two-tap ruler: the screen point is converted to world coordinates and snapped,
		/// then a redraw shows the prompt.
		/// </summary>
		public void StartPendingRuler(PointF point)
		{
			this.pendingPosition = base.Map.Projection.LocalToWorldPlatform(point);
			this.pendingPosition = RouteInteractionOverlay.SnapPosition(base.Map, base.Map.PrimaryMap?.EntityRenderResults, base.Projection, null, this.pendingPosition);
			this.Invalidate();
		}
		
		/// <summary>
		/// A pending first point plus this tap makes the ruler. The pending point is converted back
		/// to screen coordinates so both ends go through ShowRuler the same way.
		/// </summary>
		public override void TouchTap(PointF point)
		{
			if (this.pendingPosition != EarthPosition.Unknown)
			{
				this.ShowRuler(base.Map.Projection.WorldToLocalPlatform(this.pendingPosition), point);
				this.pendingPosition = EarthPosition.Unknown;
				return;
			}
			// While a ruler is drawn, a tap anywhere clears the inspection.
			if (this.rulerPolygon != null)
			{
				this.inspector.ClearInspection();
				return;
			}
			base.TouchTap(point);
		}
		
		/// <summary>
		/// Orders the ends so p1 is the one further left on screen. That end becomes Position1,
		/// which gets the red name box and the forward stats edge. Both ends are then converted to
		/// world positions and snapped before being passed to the inspector.
		/// </summary>
		private void ShowRuler(PointF p1, PointF p2)
		{
			if (p1.X > p2.X)
			{
				PointF temp = p1;
				p1 = p2;
				p2 = temp;
			}
			EarthPosition position1 = base.Map.Projection.LocalToWorldPlatform(p1);
			EarthPosition position2 = base.Map.Projection.LocalToWorldPlatform(p2);
			position1 = RouteInteractionOverlay.SnapPosition(base.Map, base.Map.PrimaryMap?.EntityRenderResults, base.Projection, null, position1);
			position2 = RouteInteractionOverlay.SnapPosition(base.Map, base.Map.PrimaryMap?.EntityRenderResults, base.Projection, null, position2);
			this.inspector.Inspect(position1, position2);
		}
		
		/// <summary>
		/// Redraws on every inspection change, including a clear, so the ruler disappears once the
		/// next Draw finds no positions.
		/// </summary>
		private void OnInspectionChanged(object sender, EventArgs e)
		{
			this.Invalidate();
		}
	}
}
