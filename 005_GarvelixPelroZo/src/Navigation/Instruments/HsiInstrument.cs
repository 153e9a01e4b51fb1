/*
 * Draws a horizontal situation indicator: a compass rose turned so the current track sits at the
 * top, a bearing bug, a mode box, and deviation dots with bars. CalculateFields works out the bug,
 * track and deviations from the navigation data, the course guard and the final-approach runway.
 * It stores them in the instance fields and asks for a redraw only when one of them moves past its
 * tolerance. The drawing methods read only those fields. Three modes are tried in priority order:
 * waypoint radial tracking, runway approach, then the course to the target position. Every
 * monitor, course-guard and options event, plus a one-second timer while a runway is set, leads
 * back to CalculateFields.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.Aviation.Managers;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Navigation;
using RunwayEnd=Garvelix.Aviation.RunwayEnd;

namespace Garvelix.PelroZo.Navigation.Instruments
{
	/// <summary>
	/// An instrument that provides a direction indicator and ILS type HSI.
	/// </summary>
	internal class HsiInstrument : InstrumentBase
	{
		/// <summary>
		/// Multiplying degrees by this gives radians; dividing radians by it gives degrees, as done
		/// for the glide angle.
		/// </summary>
		private const double DEGTORAD = Math.PI / 180.0;
		private const double ILSLATERALDEGREES = 6.0;
		/// <summary>
		/// The vertical scale spans this many degrees across the full inner height. Vertical dots
		/// therefore start at 0.2 and step by 0.1 while below half of this, 0.7.
		/// </summary>
		private const double ILSVERTICALDEGREES = 1.4;

		private Bitmap backgroundBitmap;
		/// <summary>
		/// This bitmap is shared by every instance and rebuilt whenever a different size is drawn.
		/// Dispose leaves it in place so other instances can keep using it.
		/// </summary>
		private static Bitmap InstrumentBackgroundBitmap; // static to save memory
		private NavigationServices inflightServices;
		private NavigationData navigationData;
		private InstrumentOptions options;
		private ApproachServices extendedCentreline;
		private CourseGuard courseGuard;
		private MagneticDeclination magneticDeclination;

		/// <summary>
		/// Allows one descent-rate alert per approach; it is cleared whenever the final-approach
		/// runway changes.
		/// </summary>
		private bool shownFpmGuide;
		/// <summary>
		/// Recomputes the fields once a second. Its enabled state is changed only in
		/// OnApproachingRunwayEndChanged, which turns it on while a runway end is selected.
		/// </summary>
		private IndependentTimer updateTimer;
		/// <summary>
		/// These hold the last values committed by CalculateFields, and NaN means "do not show". A
		/// NaN heading makes DrawForeground draw only the no-data flag.
		/// </summary>
		private float heading = float.NaN;
		private float bug = float.NaN;
		private float horizontalDeviationValue = float.NaN;
		/// <summary>
		/// The count and spacing are set by the mode that produced the deviation: 10 and 1 for
		/// tracking or course, 6 and 0.5 for ILS. They are not cleared when the mode ends, so a NaN
		/// deviation value is what hides the scale.
		/// </summary>
		private float horizontalDeviationUnitCount = float.NaN;
		private float horizontalDeviationUnitSpacing = float.NaN;
		/// <summary>
		/// Screen angle, in degrees, of the axis the horizontal deviation is measured along. 0 is
		/// up and 90 is horizontal; the ILS mode uses 90.
		/// </summary>
		private float horizontalDeviationAngle = float.NaN;
		private float verticalDeviationValue = float.NaN;
		private float verticalDeviationUnitCount = float.NaN;
		private float verticalDeviationUnitSpacing = float.NaN;

		/// <summary>
		/// Subscribes to change notifications, then calls CalculateFields so the fields hold real
		/// values before the first draw.
		/// </summary>
		public HsiInstrument(NavigationServices inflightServices, InstrumentOptions options, MagneticDeclination magneticDeclination)
		{
			this.inflightServices = inflightServices;
			this.navigationData = inflightServices.NavigationData;
			this.options = options;
			this.extendedCentreline = inflightServices.ExtendedCentrelinePlotter;
			this.courseGuard = inflightServices.CourseGuard;
			this.magneticDeclination = magneticDeclination;

			// A new final approach switches modes, so it goes through its own handler rather than
			// straight to CalculateFields.
			extendedCentreline.FinalApproachChanged += OnApproachingRunwayEndChanged;

			// Dispose removes these same handlers from monitors requested with the same arguments.
			navigationData.GetAltitudeMonitor(1.0F).ValueChanged += OnDependentItemChanged;
			navigationData.GetPositionMonitor(0.05).ValueChanged += OnDependentItemChanged;
			navigationData.GetTrackMonitor(0.5F).ValueChanged += OnDependentItemChanged;
			courseGuard.CourseChanged += OnDependentItemChanged;
			courseGuard.TargetPositionChanged += OnDependentItemChanged;
			courseGuard.TrackingWaypointChanged += OnDependentItemChanged;
			options.OptionsChanged += OnDependentItemChanged;

			this.updateTimer = new IndependentTimer(TimeSpan.FromMilliseconds(1000));
			this.updateTimer.Tick += OnDependentItemChanged;

			CalculateFields();
		}

		/// <summary>
		/// Starts the timer when a runway end exists and stops it when none does. It then re-arms
		/// the descent-rate alert and recalculates. The redraw is unconditional because the "ILS"
		/// mode text depends on the runway, which CalculateFields does not compare.
		/// </summary>
		private void OnApproachingRunwayEndChanged(object sender, EventArgs e)
		{
			bool shouldBeRunning = RunwayEnd != null;
			if (shouldBeRunning != updateTimer.IsEnabled)
			{
				updateTimer.IsEnabled = shouldBeRunning;
			}
			this.shownFpmGuide = false;
			OnDependentItemChanged(sender, e);
			RequestRedraw();
		}

		/// <summary>
		/// Unhooks every handler added in the constructor and disposes the timer before the base
		/// class disposes itself.
		/// </summary>
		public override void Dispose()
		{
			extendedCentreline.FinalApproachChanged -= OnApproachingRunwayEndChanged;

			navigationData.GetAltitudeMonitor(1.0F).ValueChanged -= OnDependentItemChanged;
			navigationData.GetPositionMonitor(0.05).ValueChanged -= OnDependentItemChanged;
			navigationData.GetTrackMonitor(0.5F).ValueChanged -= OnDependentItemChanged;
			courseGuard.CourseChanged -= OnDependentItemChanged;
			courseGuard.TargetPositionChanged -= OnDependentItemChanged;
			courseGuard.TrackingWaypointChanged -= OnDependentItemChanged;
			options.OptionsChanged -= OnDependentItemChanged;

			this.updateTimer.Dispose();

			if (backgroundBitmap != null)
			{
				backgroundBitmap.Dispose();
				backgroundBitmap = null;
			}

			base.Dispose();
		}





		protected override void DrawBackground(DrawingContext context, Rectangle bounds)
		{
			// We cache the instrument background image in a temporary static field to save memory.
			// This is helpful if we have many HSI instruments, such as in the window to window
			// flight display.

			if (InstrumentBackgroundBitmap == null || InstrumentBackgroundBitmap.Size != bounds.Size)
			{
				// The old bitmap is disposed before being replaced, so a size change does not
				// leave a GDI bitmap waiting for finalisation.
				if (InstrumentBackgroundBitmap != null)
					InstrumentBackgroundBitmap.Dispose();
				InstrumentBackgroundBitmap = CreateInstrumentBackgroundBitmap(bounds.Size);
			}

			// The background is drawn at the context origin, not at bounds.X and bounds.Y.
			context.Graphics.DrawImage(InstrumentBackgroundBitmap, 0, 0);
		}

		private static Bitmap CreateInstrumentBackgroundBitmap(Size size)
		{
			return InstrumentDrawingUtilities.CreateInstrumentBackgroundImage(size);
		}

		/// <summary>
		/// Both a waypoint and a numeric radial are required. When true, this mode wins over the
		/// runway and course modes in both CalculateFields and DrawForeground.
		/// </summary>
		private bool TrackingWaypoint => courseGuard.TrackingWaypoint != null && !double.IsNaN(courseGuard.TrackingRadial);

		




		/// <summary>
		/// Draws in layers: the rose, then the mode box, then the scales inside the area the rose's
		/// ticks and numerals leave free, then the first-unit ring.
		/// </summary>
		protected override void DrawForeground(DrawingContext context, Rectangle bounds)
		{
			if (float.IsNaN(heading))
			{
				InstrumentDrawingUtilities.DrawNoDataFlag(context.Graphics, bounds);
				return;
			}

			int textOccupiedRadius, tickOccupiedRadius;
			DrawCompassRose(context, bounds, out textOccupiedRadius, out tickOccupiedRadius, heading);

			string modeText;
			Color accentColor;
			
			if (TrackingWaypoint)
			{
				modeText = "TRK";
				accentColor = SkyDemonColorTable.InstrumentTrackingColor;
			}
			else if (RunwayEnd != null)
			{
				modeText = "ILS " + RunwayEnd.Identifier;
				accentColor = ColorUtility.FromArgb(0, 255, 255);
			}
			else
			{
				modeText = "HSI";
				accentColor = ColorUtility.Lime;
			}

			// The font is sized so "888" fills 10% of the width, so every mode text uses the same
			// size whatever its length.
			using (var font = IndependentText.CreateFontToFitWidth(context.Graphics, FontSizing.ReadingFontFamily, FontStyle.Regular,
				bounds.Width * 0.10f, "888"))
			{
				var size = IndependentText.MeasureText(context, modeText, font);
				size.Width += UIElementSize.StandardPadding * 2;
				// The box is centred at 35% of the width and height, which is up and to the left
				// of the centre, and is widened by padding on both sides.
				var rect = new RectangleF(bounds.X + (int)(bounds.Width * 0.35f) - size.Width / 2, bounds.Y + (int)(bounds.Height * 0.35f) - size.Height / 2,
					size.Width, size.Height);

				context.DrawRectangle(rect, new SkyDemonSolidBrush(ColorUtility.Black), new SkyDemonPen(accentColor));
				context.DrawText(modeText, font, Rectangle.Round(rect), TextHAlign.Center, TextVAlign.Middle, false, accentColor, ColorUtility.Transparent);
			}


			// Insetting by textOccupiedRadius on every side keeps the dots and bars inside the
			// numerals while sharing the same centre as bounds.
			Rectangle innerRect = new Rectangle(bounds.X + textOccupiedRadius, bounds.Y + textOccupiedRadius, bounds.Width - (textOccupiedRadius * 2),
				bounds.Height - (textOccupiedRadius * 2));

			float lateralScale, verticalScale;
			// The returned scales are pixels per deviation unit, or NaN when that deviation is not
			// shown.
			DrawScaleAndCrosshairs(context, innerRect, out lateralScale, out verticalScale);

			if (!float.IsNaN(lateralScale))
			{
				
				var pen = new SkyDemonPen(ColorUtility.FromArgb(0, 255, 0), ScaledRendering.MM(0.5F));
				// The ring's radius is one unit spacing in pixels. Example: an inner width of 200
				// with count 10 gives 20 px per unit, so spacing 1 gives a 20 px circle. With
				// vertical guidance the ring becomes an ellipse whose height uses the vertical
				// spacing.
				if (float.IsNaN(verticalDeviationValue))
				{
					context.DrawEllipse(new RectangleF(bounds.X + bounds.Width / 2 - (lateralScale * horizontalDeviationUnitSpacing),
						bounds.Y + bounds.Height / 2 - (lateralScale * horizontalDeviationUnitSpacing),
						lateralScale * 2 * horizontalDeviationUnitSpacing,
						lateralScale * 2 * horizontalDeviationUnitSpacing), null, pen);
				}
				else if (!float.IsNaN(horizontalDeviationValue))
				{
					context.DrawEllipse(new RectangleF(bounds.X + bounds.Width / 2 - (lateralScale * horizontalDeviationUnitSpacing),
						bounds.Y + bounds.Height / 2 - (verticalScale * verticalDeviationUnitSpacing),
						lateralScale * 2 * horizontalDeviationUnitSpacing,
						verticalScale * 2 * verticalDeviationUnitSpacing), null, pen);
				}
			}
		}

		/// <summary>
		/// Ticks every 5 degrees are collected into one path: long ones every 10, numerals every
		/// 30, and bold yellow numerals every 90. The out parameters report how far in from the
		/// edge the ticks reach and, for text, that depth plus the width of the 30-degree label.
		/// </summary>
		private void DrawCompassRose(DrawingContext context, Rectangle bounds, out int textOccupiedRadius, out int tickOccupiedRadius, float heading)
		{
			const int tickInterval = 5;

			var textRadialMargin = bounds.Width * 0.035f;
			// Example: a width of 300 gives a margin of 10.5 and an occupied radius of ceil(31.5),
			// which is 32.
			tickOccupiedRadius = (int)Math.Ceiling(textRadialMargin * 3);
			textOccupiedRadius = tickOccupiedRadius;
			Point center = new Point(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2);
			float maxRadiusX = bounds.Width / 2;
			float maxRadiusY = bounds.Height / 2;
					
			var tickPenWidth = Math.Max(bounds.Width * 0.008f, 1f);

			using (var path = new GraphicsPath())
			using (var degreesFont = IndependentText.CreateFontToFitWidth(context, FontSizing.ReadingFontFamily, FontStyle.Regular,
				bounds.Width * 0.075f, "00"))
			using (var degreesFont90 = FontSizing.CreateReadingFont(degreesFont.Size, FontStyle.Bold))
			{
				// Draw ticks
				for (int i = 0; i < 360; i += tickInterval)
				{
					// Subtracting the heading puts the current track at angle 0, the top. Example:
					// heading 90 places the 90 mark at the top and 0 at the left.
					float angleRadians = i * (float)Math.PI / 180.0f - heading * (float)Math.PI / 180.0f;

					float tickLength = (i % 10 == 0) ? textRadialMargin * 2 : textRadialMargin;

					Point tickBase = GetCirclePointRadians(center, maxRadiusX - textRadialMargin, maxRadiusY - textRadialMargin, angleRadians);
					Point tickEnd = GetCirclePointRadians(center, maxRadiusX - textRadialMargin - tickLength,
						maxRadiusY - textRadialMargin - tickLength, angleRadians);

					path.AddLineSegment(tickBase, tickEnd);

					// Degrees text
					if (i % 30 == 0)
					{
						int radiansMagnetic = i % 360;
						while (radiansMagnetic < 0)
						{
							radiansMagnetic += 360;
						}
						var text = InstrumentDrawingUtilities.GetDegreesText(radiansMagnetic);
						var font = (i % 90 == 0) ? degreesFont90 : degreesFont;
						var color = (i % 90 == 0) ? ColorUtility.Yellow : ColorUtility.White;

						var textSize = IndependentText.MeasureText(context, text, font);
						// Labels are pulled inward by the tick length plus 60% of the text height
						// when the heading is near north or south, or 60% of the width near east
						// or west. Between those, the larger of the two products is used.
						float textRadialExtent = tickLength +
							Math.Max((float)(Math.Abs(Math.Cos(heading * Math.PI / 180.0)) * textSize.Height * 0.6),
							(float)(Math.Abs(Math.Sin(heading * Math.PI / 180.0)) * textSize.Width * 0.6));

						// Only maxRadiusX is used, so labels lie on a circle even when the bounds
						// are not square.
						float textRadius = maxRadiusX - textRadialMargin - textRadialExtent;

						Point textCenter = GetCirclePointRadians(center, textRadius, textRadius, angleRadians);
						var textBounds = new Rectangle(textCenter.X - textSize.Width / 2, textCenter.Y - textSize.Height / 2, textSize.Width,
							textSize.Height);

						context.DrawText(text, font, textBounds,
							TextHAlign.Center, TextVAlign.Middle, false, color, ColorUtility.Transparent);
						if (i == 30)
						{
							// Only the 30-degree label widens the text radius; its width stands in
							// for the other numerals.
							textOccupiedRadius = textOccupiedRadius + textSize.Width;
						}
					}
				}

				var pen = new SkyDemonPen(ColorUtility.White, tickPenWidth);
				context.DrawPath(path, null, pen);
			}

			// The bug is drawn relative to the current track, so it turns with the rose.
			if (!float.IsNaN(bug))
			{
				InstrumentDrawingUtilities.DrawCompassRoseBug(context, center, maxRadiusX, maxRadiusY, textRadialMargin, bug - heading, tickPenWidth);
			}
			InstrumentDrawingUtilities.DrawCompassRoseMarker(context, center, bounds, textRadialMargin);
		}

		/// <summary>
		/// Angle 0 points straight up and increases clockwise, because Y is subtracted for screen
		/// coordinates. Example: origin (100,100), radius 50 and angle π/2 give (150,100).
		/// </summary>
		private static Point GetCirclePointRadians(Point origin, float radiusX, float radiusY, float radians)
		{
			float offsetX = (float)Math.Sin(radians) * radiusX;
			float offsetY = (float)Math.Cos(radians) * radiusY;
			return new Point(origin.X + (int)Math.Round(offsetX), origin.Y - (int)Math.Round(offsetY));
		}

		/// <summary>
		/// The scales divide the full inner size by the unit count, so half the count fits on each
		/// side of the centre.
		/// </summary>
		private void DrawScaleAndCrosshairs(DrawingContext context, Rectangle bounds, out float lateralScale, out float verticalScale)
		{
			// The compass rose has already been filled in at this point, so we can retrieve the origin of the circles from
			// the bounds of the whole image.
			var origin = new PointF(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2);
			var blobRadius = bounds.Width * 0.012F;
			var dotBrush = new SkyDemonSolidBrush(ColorUtility.White);

			lateralScale = float.NaN;
			if (!float.IsNaN(horizontalDeviationValue))
				lateralScale = bounds.Width / horizontalDeviationUnitCount; // A maximum is about 10 units either side

			verticalScale = float.NaN;
			if (!float.IsNaN(verticalDeviationValue))
				verticalScale = bounds.Height / (float)ILSVERTICALDEGREES; // ILS has +/- 1.4 degrees vertically

			using (var path = new GraphicsPath())
			{
				if (!float.IsNaN(lateralScale))
				{
					// Dots start at two spacings out and stop before half the count. ILS gets dots
					// at 1.0, 1.5, 2.0 and 2.5 units; the other modes get dots at 2, 3 and 4.
					var unit = horizontalDeviationUnitSpacing * 2;
					while (unit < horizontalDeviationUnitCount / 2) // Only draw segments to 5 units either side as there is no space beyond that
					{
						var pos = GetCirclePointRadians(new Point((int)origin.X, (int)origin.Y), unit * lateralScale, unit * lateralScale, 
							(float)(horizontalDeviationAngle * DEGTORAD));
						path.AddEllipse(new RectangleF(pos.X - blobRadius, pos.Y - blobRadius, blobRadius * 2, blobRadius * 2));
						pos = GetCirclePointRadians(new Point((int)origin.X, (int)origin.Y), unit * lateralScale, unit * lateralScale,
							(float)((horizontalDeviationAngle - 180.0) * DEGTORAD));
						path.AddEllipse(new RectangleF(pos.X - blobRadius, pos.Y - blobRadius, blobRadius * 2, blobRadius * 2));
						unit += horizontalDeviationUnitSpacing;
					}
				}

				if (!float.IsNaN(verticalScale))
				{
					var unit = verticalDeviationUnitSpacing * 2;
					while (unit < verticalDeviationUnitCount / 2)
					{
						// Vertical dots always run straight up and down, whatever the lateral axis
						// angle.
						var pos = new PointF(origin.X, origin.Y + (unit * verticalScale));
						path.AddEllipse(new RectangleF(pos.X - blobRadius, pos.Y - blobRadius, blobRadius * 2, blobRadius * 2));

						pos = new PointF(origin.X, origin.Y - (unit * verticalScale));
						path.AddEllipse(new RectangleF(pos.X - blobRadius, pos.Y - blobRadius, blobRadius * 2, blobRadius * 2));

						unit += verticalDeviationUnitSpacing;
					}
				}

				// Every dot is filled in one call with the white brush and no outline.
				context.DrawPath(path, dotBrush, null);
			}

			if (!float.IsNaN(horizontalDeviationValue))
			{
				DrawLateralReading(context, origin, bounds.Width / 2, lateralScale, horizontalDeviationValue, blobRadius, horizontalDeviationAngle);
			}
			if (!float.IsNaN(verticalDeviationValue))
			{
				// The vertical reading reuses the lateral routine with angle 0.
				DrawLateralReading(context, origin, bounds.Width / 2, verticalScale, verticalDeviationValue, blobRadius, 0);
			}
		}

		/// <summary>
		/// Converts the deviation to a pixel offset along the axis at angle. Past either edge of
		/// the radius it draws a yellow triangle at that edge; otherwise it draws a bar across the
		/// axis, 0.6 radius each way from the offset point. Example: a deviation of 3 with a scale
		/// of 20 and a radius of 100 gives 60 px, so a bar is drawn.
		/// </summary>
		private void DrawLateralReading(DrawingContext graphics, PointF origin, float radius, float lateralScale, double lateralCorrection,
			float blobRadius, float angle)
		{
			if (!double.IsNaN(lateralCorrection))
			{
				var diamondCentreX = (float)lateralCorrection * lateralScale;
				if (diamondCentreX < -radius)
				{
					var p1 = PolygonUtilities.GetCirclePoint(origin, -radius, angle);
					var brush = new SkyDemonSolidBrush(ColorUtility.Yellow);
					graphics.DrawPolygon(new[] {
						p1,
						PolygonUtilities.GetCirclePoint(p1, blobRadius * 10, angle - 35),
						PolygonUtilities.GetCirclePoint(p1, blobRadius * 10, angle + 35)
					}, brush);
				}
				else if (diamondCentreX > radius)
				{
					var p1 = PolygonUtilities.GetCirclePoint(origin, radius, angle);
					var brush = new SkyDemonSolidBrush(ColorUtility.Yellow);
					graphics.DrawPolygon(new[] {
						p1,
						PolygonUtilities.GetCirclePoint(p1, blobRadius * 10, angle - 145),
						PolygonUtilities.GetCirclePoint(p1, blobRadius * 10, angle - 215)
					}, brush);
				}
				else
				{
					// The bar thickness follows the dot size but never drops below twice the
					// rendering scale.
					var diamondRadius = Math.Max(blobRadius * 2.25F, 2 * ScaledRendering.Scale);
					var centralPosition = PolygonUtilities.GetCirclePoint(origin, diamondCentreX, angle);
					var pen = new SkyDemonPen(SkyDemonColorTable.InstrumentMagentaLineColor, diamondRadius);
					graphics.DrawLine(pen,
						PolygonUtilities.GetCirclePoint(centralPosition, radius * 0.6f, angle + 90),
						PolygonUtilities.GetCirclePoint(centralPosition, radius * 0.6f, angle - 90)
						);

					// A thinner line, half the width and interpolated between magenta and white at
					// 0.75, is drawn over the same span to give the bar a lighter core.
					pen = new SkyDemonPen(ColorUtility.InterpolateColors(SkyDemonColorTable.InstrumentMagentaLineColor, ColorUtility.White, 0.75F),
						diamondRadius / 2);
					graphics.DrawLine(pen,
						PolygonUtilities.GetCirclePoint(centralPosition, radius * 0.6f, angle + 90),
						PolygonUtilities.GetCirclePoint(centralPosition, radius * 0.6f, angle - 90)
						);
				}
			}
		}

		/// <summary>
		/// Every subscribed event and every timer tick ends up here.
		/// </summary>
		private void OnDependentItemChanged(object sender, EventArgs e)
		{
			CalculateFields();
		}

		/// <summary>
		/// Builds the candidate values in locals, choosing the first mode that applies, then
		/// commits all five together only if any one differs from its stored value by more than its
		/// tolerance.
		/// </summary>
		private void CalculateFields()
		{
			MagneticDeclinationWarning wmmWarning;

			// When magnetic display is chosen, the declination is subtracted from true track and
			// bearings. If the position is unknown in that case, the declination is NaN, so the
			// track becomes NaN and, once committed, shows the no-data flag.
			float magneticHeading = options.TrackDisplayType == TrackDisplayType.DegreesMagnetic && navigationData.Position != EarthPosition.Unknown ?
				magneticDeclination.CalculateDeclination(DateTime.Now, (float)navigationData.Position.LatitudeInDegrees,
					(float)navigationData.Position.LongitudeInDegrees, 0f, out wmmWarning) : float.NaN;

			float trackToDisplay = (float)navigationData.Track;
			if (options.TrackDisplayType == TrackDisplayType.DegreesMagnetic)
			{
				trackToDisplay -= magneticHeading;
			}

			float bugToDisplay = float.NaN;
			float horizontalCorrection = float.NaN;
			float horizontalCorrectionAngle = float.NaN;
			float verticalCorrection = float.NaN;

			if (TrackingWaypoint)
			{
				if (navigationData.Position != EarthPosition.Unknown)
				{
					bugToDisplay = (float)courseGuard.TrackingRadial;
					if (options.TrackDisplayType == TrackDisplayType.DegreesMagnetic)
					{
						bugToDisplay -= magneticHeading;
					}

					// Projects a second point 50 units along the radial so the cross-track error
					// can be measured against the great circle through the waypoint on that
					// radial. The sign is then negated.
					var proj2 = GreatCircle.CalculatePosition(courseGuard.TrackingWaypoint.Position, courseGuard.TrackingRadial, 50.0);
					horizontalCorrection = - (float)GreatCircle.CalculateCrossTrackError(courseGuard.TrackingWaypoint.Position,
						proj2, navigationData.Position);
					horizontalDeviationUnitSpacing = 1.0f;
					horizontalDeviationUnitCount = 10.0F;
					horizontalCorrectionAngle = (float)(courseGuard.TrackingRadial);
					// The axis angle is the radial minus (track - 90). Example: radial 90 and
					// track 90 give 90, a horizontal row; radial 0 and track 90 give 0, a vertical
					// row.
					horizontalCorrectionAngle -= (float)(navigationData.Track - 90.0);
				}

			}
			else if (RunwayEnd != null)
			{
				if (navigationData.Position != EarthPosition.Unknown && !float.IsNaN(trackToDisplay))
				{
					bugToDisplay = (float)GreatCircle.CalculateHeading(navigationData.Position, RunwayEnd.ThresholdPosition);
					if (options.TrackDisplayType == TrackDisplayType.DegreesMagnetic)
					{
						bugToDisplay -= magneticHeading;
					}
				}

				// It's important to use TRUE track for correction purposes as otherwise the 'almost there' flag
				// won't end up calculating against the same magnetic declination.
				var courseHeading = GreatCircle.CalculateHeading(navigationData.Position, RunwayEnd.ThresholdPosition);
				// The lateral deviation is the difference between the runway's true bearing and
				// the true bearing to the threshold. A non-precise runway passes NaN, which is
				// intended to leave no lateral scale. With count 6 and spacing 0.5, the full width
				// covers ±3.
				horizontalCorrection = (float)BearingUtilities.GetDifference(RunwayEnd.Runway.IsPrecise ? RunwayEnd.GetTrueBearing() : double.NaN, 
					courseHeading);
				horizontalDeviationUnitSpacing = 0.5f;
				horizontalDeviationUnitCount = 6.0F;
				horizontalCorrectionAngle = 90;

				// When the threshold elevation is missing, the airfield elevation is used. This
				// relies on SelectedApproach being a RunwayAtAirfield.
				var runwayElevation = !float.IsNaN(RunwayEnd.ThresholdElevation) ? RunwayEnd.ThresholdElevation :
					((RunwayAtAirfield)extendedCentreline.SelectedApproach).Airfield.Elevation;
				// Vertical guidance appears only when it is enabled and the altitude is at least
				// 500 above the runway elevation.
				if (!float.IsNaN(navigationData.Altitude) && !float.IsNaN(runwayElevation) && navigationData.Altitude >= runwayElevation + 500 &&
					options.EnableVerticalIls)
				{
					var thresholdDistanceNm = GreatCircle.CalculateDistance(navigationData.Position, RunwayEnd.ThresholdPosition);
					var altitudeAboveThresholdFeet = navigationData.Altitude - runwayElevation;

					// Dividing feet by 6076.11549 gives nautical miles, so this is the angle above
					// the threshold. Example: 1000 ft at 3 nm gives atan(0.0549), about 3.14
					// degrees, so a 3-degree glideslope gives a correction of about -0.14.
					double currentDegrees = Math.Atan(altitudeAboveThresholdFeet / 6076.11549 / thresholdDistanceNm) / DEGTORAD;

					verticalCorrection = (float)(extendedCentreline.Options.Glideslope - currentDegrees);
					verticalDeviationUnitSpacing = 0.1F;
					verticalDeviationUnitCount = (float)ILSVERTICALDEGREES;

					// Within 0.1 degree of the glideslope, the descent-rate alert is raised once
					// for this approach.
					if (Math.Abs(verticalCorrection) <= 0.1 && !shownFpmGuide)
					{
						ShowFpmGuide(thresholdDistanceNm, altitudeAboveThresholdFeet);
						shownFpmGuide = true;
					}
				}
			}
			else
			{
				if (courseGuard.TargetPosition != EarthPosition.Unknown && navigationData.Position != EarthPosition.Unknown && !float.IsNaN(trackToDisplay))
				{
					// A rhumb-line course points the bug along the rhumb line; any other course,
					// or no course, uses the great-circle bearing to the target.
					if (courseGuard.Course != null && courseGuard.Course.CourseType == Aviation.CourseType.RhumbLine)
						bugToDisplay = (float)RhumbLine.CalculateHeading(navigationData.Position, courseGuard.TargetPosition);
					else
						bugToDisplay = (float)GreatCircle.CalculateHeading(navigationData.Position, courseGuard.TargetPosition);
					
					if (options.TrackDisplayType == TrackDisplayType.DegreesMagnetic)
					{
						bugToDisplay -= magneticHeading;
					}

					if (courseGuard.Course != null)
					{
						// Deviation, count and spacing are set only when a course object exists;
						// with only a target position, just the bug is shown.
						horizontalCorrection = -(float)courseGuard.Course.CreateCourse().CalculateCrossTrackError(navigationData.Position);
						horizontalDeviationUnitSpacing = 1.0f;
						horizontalDeviationUnitCount = 10.0F;

						horizontalCorrectionAngle = (float)courseGuard.Course.Track;
						horizontalCorrectionAngle -= (float)(navigationData.Track - 90.0);
					}
				}
			}

			// Tolerances: 1 for the bug and track, 0.1 for horizontal deviation, 0.5 for its angle
			// and 0.01 for vertical deviation. The unit counts and spacings are assigned above
			// without this check.
			if (AreNumbersDifferent(bugToDisplay, bug, 1.0) || AreNumbersDifferent(trackToDisplay, heading, 1.0) ||
				AreNumbersDifferent(horizontalCorrection, horizontalDeviationValue, 0.1) || AreNumbersDifferent(horizontalCorrectionAngle, horizontalDeviationAngle, 0.5) ||
				AreNumbersDifferent(verticalCorrection, verticalDeviationValue, 0.01))
			{
				this.bug = bugToDisplay;
				this.heading = trackToDisplay;
				this.horizontalDeviationValue = horizontalCorrection;
				this.horizontalDeviationAngle = horizontalCorrectionAngle;
				this.verticalDeviationValue = verticalCorrection;

				RequestRedraw();
			}
		}

		/// <summary>
		/// Descent time is distance over speed times 60. Example: 3 at a speed of 90 takes 2
		/// minutes, so 1000 ft gives 500 fpm, rounded to the nearest 10. Below a speed of 30, or
		/// with NaN speed, no alert is raised.
		/// </summary>
		private void ShowFpmGuide(double distanceToThreshold, double altitudeAboveThresholdFeet)
		{
			if (!float.IsNaN(navigationData.Speed) && navigationData.Speed >= 30)
			{
				var decentTimeMinutes = distanceToThreshold / navigationData.Speed * 60;
				int descentRate = (int)Math.Round(altitudeAboveThresholdFeet / decentTimeMinutes / 10) * 10;
				string message = string.Format("Descend at {0} fpm", descentRate);
				inflightServices.WarningService.AddAlert(new Alert(message, SkyDemonSound.Information));
			}
		}

		/// <summary>
		/// Read on every use, so it always reflects the current final-approach runway.
		/// </summary>
		private RunwayEnd RunwayEnd => extendedCentreline.FinalApproachRunway;

	}
}
