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
	/// <summary>
	/// Map overlay that shows a two-point ruler: a shaded band between the inspected positions,
	/// stats for each direction, place names at both ends and, when zoomed in, distance ticks.
	/// </summary>
	internal class PointToPointMapOverlay : MapOverlay
	{
		
		private PointToPointInspector inspector;
		
		private Trip trip;
		
		private DataManager dataManager;
		
		private NavigationData navigationData;
		
		private AtmosphericModelManager atmosphericModel;
		
		private EarthPosition pendingPosition = EarthPosition.Unknown;

		
		private PointF[] rulerPolygon;
		
		public PointToPointMapOverlay(PointToPointInspector inspector, Trip trip, DataManager dataManager, NavigationData navigationData, AtmosphericModelManager atmosphericModel)
		{
			this.Layer = 38;
			this.inspector = inspector;
			this.trip = trip;
			this.dataManager = dataManager;
			this.navigationData = navigationData;
			this.atmosphericModel = atmosphericModel;
			inspector.InspectionChanged += this.OnInspectionChanged;
			// The same GetSpeedMonitor(2f) argument must be used in Dispose, or the handler cannot
			// be unsubscribed.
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
		/// Speed or formatting changes only alter the text, so a redraw is needed only while a
		/// ruler is shown.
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
			if (pendingPosition != EarthPosition.Unknown)
			{
				string text = "Now click on another waypoint to measure the distance from this one";
				SpeechBubbles.DrawSpeechBubble(context, text, mapFonts.MediumFont, projection.WorldToLocalPlatform(pendingPosition), (int)ScaledRendering.MM(40f));
			}
			if (inspector.Position1 != EarthPosition.Unknown && inspector.Position2 != EarthPosition.Unknown)
			{
				PointF p = projection.WorldToLocalPlatform(inspector.Position1);
				PointF p2 = projection.WorldToLocalPlatform(inspector.Position2);
				// The polygon is cached because WouldLikeGesture and TouchTap use a non-null value
				// to mean a ruler is visible.
				rulerPolygon = GetRulerPolygon(p, p2);
				context.DrawPolygon(rulerPolygon, new PelroZoSolidBrush(ColorUtility.FromArgb(150, 0, 0, 0)), null);
				context.DrawLine(new PelroZoPen(ColorUtility.White, ScaledRendering.MM(0.3f), ColorUtility.Black), p, p2);
				// Corners 0-1 run along one edge from Position1 to Position2, and corners 2-3 run
				// back along the other edge, so each side shows stats for its own direction.
				DrawRulerStats(context, rulerPolygon[0], rulerPolygon[1], inspector.Position1, inspector.Position2);
				DrawRulerStats(context, rulerPolygon[2], rulerPolygon[3], inspector.Position2, inspector.Position1);
				DrawRulerPlaceName(context, p, p2, inspector.Position1, ColorUtility.InterpolateColors(ColorUtility.Red, ColorUtility.White, 0.5f));
				DrawRulerPlaceName(context, p2, p, inspector.Position2, ColorUtility.InterpolateColors(ColorUtility.Green, ColorUtility.White, 0.5f));
				// Ticks appear only at a scale of 1:1,000,000 or closer, where they are far enough
				// apart to read.
				if (projection.Scale <= 1000000.0)
				{
					using (Path path = new Path())
					{
						using (Path path2 = new Path())
						{
							// Both edges share the two paths, so all the small ticks are stroked
							// in one call and all the tens in another.
							DrawRulerTicksCore(path, path2, rulerPolygon[0], rulerPolygon[1]);
							DrawRulerTicksCore(path, path2, rulerPolygon[2], rulerPolygon[3]);
							PelroZoPen pelroZoPen = new PelroZoPen(ColorUtility.White, ScaledRendering.MM(0.2f));
							context.DrawPath(path, null, pelroZoPen);
							PelroZoPen pelroZoPen2 = new PelroZoPen(ColorUtility.Yellow, ScaledRendering.MM(0.5f));
							context.DrawPath(path2, null, pelroZoPen2);
						}
					}
				}
				string text2 = FormattingOptions.Default.FormatDistance(GreatCircle.CalculateDistance(inspector.Position1, inspector.Position2));
				using (Font font = FontSizing.CreateReadingFont(SdFontSize.ExtraHuge))
				{
					SizeF size = (SizeF)context.MeasureText(text2, font);
					// Padding is added to both ends so the dark box extends past the text on each
					// side.
					size.Width += (float)UIElementSize.StandardPadding * 2f;
					PointF p3 = new PointF((p.X + p2.X) / 2f, (p.Y + p2.Y) / 2f);
					float angleBetween = PolygonUtilities.GetAngleBetween(p, p2);
					// Offsetting the midpoint by half the text height on each side of the line
					// gives a box centred on the ruler.
					PointF circlePoint = PolygonUtilities.GetCirclePoint(p3, (double)(size.Height / 2f), (double)(angleBetween - 90f));
					PointF circlePoint2 = PolygonUtilities.GetCirclePoint(p3, (double)(size.Height / 2f), (double)(angleBetween + 90f));
					PointF[] points = new PointF[]
					{
						PolygonUtilities.GetCirclePoint(circlePoint, (double)(size.Width / 2f), (double)(angleBetween - 180f)),
						PolygonUtilities.GetCirclePoint(circlePoint, (double)(size.Width / 2f), (double)(angleBetween)),
						PolygonUtilities.GetCirclePoint(circlePoint2, (double)(size.Width / 2f), (double)(angleBetween)),
						PolygonUtilities.GetCirclePoint(circlePoint2, (double)(size.Width / 2f), (double)(angleBetween - 180f))
					};
					context.DrawPolygon(points, new PelroZoSolidBrush(ColorUtility.FromArgb(200, ColorUtility.Black)), null);
					PointToPointMapOverlay.DrawRotatedLabel(context, font, text2, p3, angleBetween, TextVAlign.Middle, PelroZoColorTable.InstrumentMagentaLineColor, ColorUtility.Black);
				}
				return;
			}
			// Clearing the cache stops taps from being taken while no ruler is drawn.
			rulerPolygon = null;
		}
		
		private static void DrawRotatedLabel(DrawingContext context, Font font, string text, PointF point, float angle, TextVAlign vAlign, Color color, Color shadowColor)
		{
			// The shared helper measures angles 90 degrees apart from the line angle, so the angle
			// is converted first.
			angle -= 90f;
			// The shadow is drawn one pixel down and to the right before the main text, so the
			// text sits on top of it.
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
		
		private void DrawRulerPlaceName(DrawingContext context, PointF p1, PointF p2, EarthPosition position, Color color)
		{
			float angleBetween = PolygonUtilities.GetAngleBetween(p1, p2);
			// The label is placed 3 mm beyond the end point, on the side away from the other
			// point, so it does not overlap the ruler.
			PointF circlePoint = PolygonUtilities.GetCirclePoint(p1, (double)ScaledRendering.MM(3f), (double)(angleBetween - 180f));
			string positionName = dataManager.WaypointManager.GetPositionName(position);
			using (Font font = FontSizing.CreateReadingFont(SdFontSize.Medium))
			{
				SizeF size = (SizeF)IndependentText.MeasureText(context, positionName, font);
				size.Width += ScaledRendering.MM(2f);
				PointF circlePoint2 = PolygonUtilities.GetCirclePoint(circlePoint, (double)size.Height, (double)(angleBetween - 180f));
				PointF[] points = new PointF[]
				{
					PolygonUtilities.GetCirclePoint(circlePoint, (double)(size.Width / 2f), (double)(angleBetween + 90f)),
					PolygonUtilities.GetCirclePoint(circlePoint2, (double)(size.Width / 2f), (double)(angleBetween + 90f)),
					PolygonUtilities.GetCirclePoint(circlePoint2, (double)(size.Width / 2f), (double)(angleBetween - 90f)),
					PolygonUtilities.GetCirclePoint(circlePoint, (double)(size.Width / 2f), (double)(angleBetween - 90f))
				};
				context.DrawPolygon(points, new PelroZoSolidBrush(ColorUtility.FromArgb(200, color)), null);
				IndependentText.DrawRotatedLabel(context, font, positionName, circlePoint, angleBetween - 180f, TextVAlign.Bottom, ColorUtility.Black);
			}
		}
		
		/// <summary>
		/// Adds one tick for each whole display distance unit along the edge p1 to p2. Every tenth
		/// tick is longer and goes into largePath.
		/// </summary>
		private void DrawRulerTicksCore(Path smallPath, Path largePath, PointF p1, PointF p2)
		{
			EarthPosition position = Map.Projection.LocalToWorldPlatform(p1);
			EarthPosition position2 = Map.Projection.LocalToWorldPlatform(p2);
			float angleBetween = PolygonUtilities.GetAngleBetween(p1, p2);
			// Ticks are spaced by rhumb-line distance in display units. For example, 25.4 units
			// gives ticks at 1 through 25.
			double num = FormattingOptions.Default.ConvertDistance(RhumbLine.CalculateDistance(position, position2));
			float num2 = PolygonUtilities.CalculateDistance(p1, p2);
			float start = ScaledRendering.MM(1.5f);
			float start2 = ScaledRendering.MM(3.5f);
			// Shifts the tick origin 1 pixel inward so the ticks do not sit on the polygon's outer
			// edge.
			p1 = PolygonUtilities.GetCirclePoint(p1, 1.0, (double)(angleBetween + 90f));
			for (int i = 1; i < num; i++)
			{
				// Interpolates linearly along the screen line. For example, i=5 with num=25 falls
				// one fifth of the way along.
				float num3 = (float)i / (float)num * num2;
				PointF circlePoint = PolygonUtilities.GetCirclePoint(p1, (double)num3, (double)angleBetween);
				PointF p3 = PolygonUtilities.GetCirclePoint(circlePoint, (double)((i % 10 == 0) ? start2 : start), (double)(angleBetween + 90f));
				DrawingExtensions.AddLineSegment((i % 10 == 0) ? largePath : smallPath, circlePoint, p3);
			}
		}
		
		private void DrawRulerStats(DrawingContext context, PointF p1, PointF p2, EarthPosition position1, EarthPosition position2)
		{
			float angleBetween = PolygonUtilities.GetAngleBetween(p1, p2);
			// The stats box is centred on the edge's midpoint and extends outward by one text
			// height.
			PointF circlePoint = PolygonUtilities.GetCirclePoint(p1, (double)(PolygonUtilities.CalculateDistance(p1, p2) / 2f), (double)angleBetween);
			string rulerStats = this.GetRulerStats(position1, position2);
			using (Font font = FontSizing.CreateReadingFont(SdFontSize.Medium))
			{
				SizeF size = (SizeF)IndependentText.MeasureText(context, rulerStats, font);
				size.Width += ScaledRendering.MM(2f);
				PointF circlePoint2 = PolygonUtilities.GetCirclePoint(circlePoint, (double)size.Height, (double)(angleBetween - 90f));
				PointF[] points = new PointF[]
				{
					PolygonUtilities.GetCirclePoint(circlePoint, (double)(size.Width / 2f), (double)(angleBetween - 180f)),
					PolygonUtilities.GetCirclePoint(circlePoint2, (double)(size.Width / 2f), (double)(angleBetween - 180f)),
					PolygonUtilities.GetCirclePoint(circlePoint2, (double)(size.Width / 2f), (double)angleBetween),
					PolygonUtilities.GetCirclePoint(circlePoint, (double)(size.Width / 2f), (double)angleBetween)
				};
				context.DrawPolygon(points, new PelroZoSolidBrush(ColorUtility.FromArgb(200, 0, 0, 0)), null);
				IndependentText.DrawRotatedLabel(context, font, rulerStats, circlePoint, angleBetween - 90f, TextVAlign.Bottom, ColorUtility.White);
			}
		}
		
		/// <summary>
		/// Builds "-&gt; true T, magnetic M, time, fuel @ groundspeed -&gt;" for travel from
		/// position1 to position2.
		/// </summary>
		private string GetRulerStats(EarthPosition position1, EarthPosition position2)
		{
			double num = RhumbLine.CalculateDistance(position1, position2);
			double num2 = RhumbLine.CalculateHeading(position1, position2);
			// Declination is taken at the start point, at sea level and at the current time. Any
			// warning is ignored.
			double num3 = (double)this.dataManager.MagneticDeclination.CalculateDeclination(DateTime.Now, (float)position1.LatitudeInDegrees, (float)position1.LongitudeInDegrees, 0f, out MagneticDeclinationWarning magneticDeclinationWarning);
			// Magnetic heading is true heading minus declination. For example, 90T with 5 degrees
			// of declination gives 85M.
			double num4 = num2 - num3;
			string arg = "-> " + FormattingOptions.Default.FormatAngle(num2) + "T, " + FormattingOptions.Default.FormatAngle(num4) + "M";
			float num5;
			double altitude;
			// Live GPS is used only when speed is at least 1 and altitude and track are valid.
			// Otherwise the planned cruise is used.
			if (!float.IsNaN(this.navigationData.Speed) && (double)this.navigationData.Speed >= 1.0 && !float.IsNaN(this.navigationData.Altitude) && !float.IsNaN(this.navigationData.Track))
			{
				num5 = this.navigationData.Speed;
				altitude = (double)this.navigationData.Altitude;
				Velocity wind = this.atmosphericModel.GetWind(DateTime.UtcNow, position1, new VerticalPosition((int)altitude));
				if (wind != Velocity.Invalid)
				{
					// Airspeed is derived from the current track and groundspeed, then applied to
					// the ruler heading, because wind changes groundspeed when the direction
					// changes.
					double airspeed = Velocity.FindAirspeed(wind, (double)this.navigationData.Track, (double)this.navigationData.Speed);
					num5 = (float)Velocity.FindHeadingAndGroundspeed(wind, num2, airspeed).Speed;
				}
			}
			else
			{
				// The fallback uses the selected journey's level and the default cruise true
				// airspeed, both without wind correction.
				altitude = this.trip.SelectedJourney.Level.GetAltitude(0);
				double trueAirspeed = this.trip.Aircraft.GetDefaultCruiseProfile().GetTrueAirspeed(altitude);
				Velocity wind2 = this.atmosphericModel.GetWind(DateTime.UtcNow, position1, new VerticalPosition((int)altitude));
				if (wind2 != Velocity.Invalid)
				{
					num5 = (float)Velocity.FindHeadingAndGroundspeed(wind2, num2, trueAirspeed).Speed;
				}
				else
				{
					num5 = (float)trueAirspeed;
				}
			}
			// Sets a floor of 0.1 so that NaN or zero speed cannot make the time infinite or NaN.
			if (float.IsNaN(num5) || (double)num5 < 0.1)
			{
				num5 = 0.1f;
			}
			// Time in hours is distance divided by speed. For example, 120 at 100 gives 1.2 h,
			// which is 1:12.
			double num6 = num / (double)num5;
			double num7 = this.trip.Aircraft.GetDefaultCruiseProfile().GetFuelBurn(altitude) * num6;
			TimeSpan timeSpan = TimeSpan.FromHours(num6);
			return arg + ", " + FormattingOptions.Default.FormatTimeSpan(timeSpan) + ", " + this.trip.Aircraft.FormatFuel(num7) + " @ " + FormattingOptions.Default.FormatSpeed((double)num5) + " ->";
		}
		
		private PointF[] GetRulerPolygon(PointF p1, PointF p2)
		{
			// The band is 10 mm wide, but never wider than it is long, so short rulers stay
			// proportionate.
			float num = ScaledRendering.MM(10f);
			float num2 = PolygonUtilities.CalculateDistance(p1, p2);
			float angleBetween = PolygonUtilities.GetAngleBetween(p1, p2);
			float num3 = Math.Min(num, num2);
			return new PointF[]
			{
				PolygonUtilities.GetCirclePoint(p1, (double)(num3 / 2f), (double)(angleBetween - 90f)),
				PolygonUtilities.GetCirclePoint(p2, (double)(num3 / 2f), (double)(angleBetween - 90f)),
				PolygonUtilities.GetCirclePoint(p2, (double)(num3 / 2f), (double)(angleBetween + 90f)),
				PolygonUtilities.GetCirclePoint(p1, (double)(num3 / 2f), (double)(angleBetween + 90f))
			};
		}
		
		public override bool WouldLikeGesture(MapGestureType type, PointF location, object data)
		{
			// While a ruler is pending or visible, taps are claimed so the next tap either
			// completes it or dismisses it.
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
		
		public void StartPendingRuler(PointF point)
		{
			this.pendingPosition = base.Map.Projection.LocalToWorldPlatform(point);
			// The first point snaps to a nearby waypoint, as does the second point in ShowRuler.
			this.pendingPosition = RouteInteractionOverlay.SnapPosition(base.Map, base.Map.PrimaryMap?.EntityRenderResults, base.Projection, null, this.pendingPosition);
			this.Invalidate();
		}
		
		public override void TouchTap(PointF point)
		{
			if (this.pendingPosition != EarthPosition.Unknown)
			{
				this.ShowRuler(base.Map.Projection.WorldToLocalPlatform(this.pendingPosition), point);
				this.pendingPosition = EarthPosition.Unknown;
				return;
			}
			if (this.rulerPolygon != null)
			{
				// Any tap on the map, not only a tap on the band, closes a ruler that is showing.
				this.inspector.ClearInspection();
				return;
			}
			base.TouchTap(point);
		}
		
		private void ShowRuler(PointF p1, PointF p2)
		{
			// Ordering by X puts Position1 on the left, so labels and stats keep a consistent
			// orientation.
			if (p1.X > p2.X)
			{
				PointF pointF = p1;
				p1 = p2;
				p2 = pointF;
			}
			EarthPosition earthPosition = base.Map.Projection.LocalToWorldPlatform(p1);
			EarthPosition earthPosition2 = base.Map.Projection.LocalToWorldPlatform(p2);
			earthPosition = RouteInteractionOverlay.SnapPosition(base.Map, base.Map.PrimaryMap?.EntityRenderResults, base.Projection, null, earthPosition);
			earthPosition2 = RouteInteractionOverlay.SnapPosition(base.Map, base.Map.PrimaryMap?.EntityRenderResults, base.Projection, null, earthPosition2);
			this.inspector.Inspect(earthPosition, earthPosition2);
		}
		
		private void OnInspectionChanged(object sender, EventArgs e)
		{
			this.Invalidate();
		}
	}
}
