/*
 * Draws a traffic radar and keeps it current: the constructor subscribes to traffic, warning and
 * own position, track and altitude changes, each of which only requests a redraw, and Dispose
 * detaches them. DrawForeground places the own aircraft at the centre pointing up, scales the
 * radar so its ring spans RangeMiles, and projects each other aircraft relative to the own
 * position and track. A tap raises Click and nothing else.
 */
using System;
using System.Drawing;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Navigation.Instruments;

namespace Garvelix.PelroZo.Navigation
{
	/// <summary>
	/// Traffic radar: the own aircraft in the middle, track up, with a range ring, and the other
	/// aircraft within the vertical filter drawn at their positions in their threat colours with
	/// their height difference; bearingless targets are rings at their estimated distance. The
	/// fullscreen radar shows twice the range.
	/// </summary>
	internal class TrafficInstrument : InstrumentBase
	{
		/// <summary>
		/// Radius of the range ring, in nautical miles, for the instrument strip.
		/// </summary>
		const double RANGEMILES = 5;

		/// <summary>
		/// Everything the radar needs comes in through the constructor; the services are read again
		/// on each draw, not copied.
		/// </summary>
		Trip trip;
		AircraftDisplayOptions aircraftDisplayOptions;
		OtherAircraftDisplayOptions otherAircraftOptions;
		NavigationData navigationData;
		OtherAircraftService otherAircraftService;
		WarningService warningService;
		bool fullscreen;

		public event EventHandler Click;

		public TrafficInstrument(Trip trip, AircraftDisplayOptions aircraftDisplayOptions, OtherAircraftDisplayOptions otherAircraftOptions, NavigationData navigationData,
			OtherAircraftService otherAircraftService, WarningService warningService, bool fullscreen)
		{
			this.trip = trip;
			this.aircraftDisplayOptions = aircraftDisplayOptions;
			this.otherAircraftOptions = otherAircraftOptions;
			this.navigationData = navigationData;
			this.otherAircraftService = otherAircraftService;
			this.warningService = warningService;
			this.fullscreen = fullscreen;

			// Any change that can move a drawn target or its colour only asks for a redraw;
			// drawing happens later in DrawForeground.
			otherAircraftService.AircraftChanged += OnDependentItemChanged;
			warningService.WarningChanged += OnDependentItemChanged;
			navigationData.GetPositionMonitor(0.05).ValueChanged += OnDependentItemChanged;
			navigationData.GetTrackMonitor(2F).ValueChanged += OnDependentItemChanged;
			navigationData.GetAltitudeMonitor(50F).ValueChanged += OnDependentItemChanged;
		}

		/// <summary>
		/// Detaches the same handlers from monitors requested with the same arguments as in the
		/// constructor.
		/// </summary>
		public override void Dispose()
		{
			otherAircraftService.AircraftChanged -= OnDependentItemChanged;
			warningService.WarningChanged -= OnDependentItemChanged;
			navigationData.GetPositionMonitor(0.05).ValueChanged -= OnDependentItemChanged;
			navigationData.GetTrackMonitor(2F).ValueChanged -= OnDependentItemChanged;
			navigationData.GetAltitudeMonitor(50F).ValueChanged -= OnDependentItemChanged;

			base.Dispose();
		}

		private void OnDependentItemChanged(object sender, EventArgs e)
		{
			RequestRedraw();
		}

		/// <summary>
		/// The tap point is ignored; any tap anywhere on the radar raises Click.
		/// </summary>
		protected internal override void NotifyClick(Point point)
		{
			if (Click != null)
				Click(this, EventArgs.Empty);
		}

		public override Size GetRequiredSize(Graphics graphics)
		{
			// The radar is square: 80 mm on a side when fullscreen, 30 mm in the strip.
			int size = (int)ScaledRendering.MM(fullscreen ? 80f : 30f);
			return new Size(size, size);
		}

		private double RangeMiles
		{
			// Strip 5 NM, fullscreen 10 NM, so the fullscreen radar shows twice the range.
			get { return fullscreen ? RANGEMILES * 2 : RANGEMILES; }
		}

		protected override void DrawForeground(DrawingContext context, Rectangle bounds)
		{
			// A 1 mm margin on each side keeps the ring and the range label inside the bounds.
			bounds.Inflate(-(int)ScaledRendering.MM(1f), -(int)ScaledRendering.MM(1f));
			PointF centre = new PointF(bounds.X + bounds.Width / 2f, bounds.Y + bounds.Height / 2f);
			// The ring fits the shorter side, so a non-square bounds still gives a circle.
			float radius = Math.Min(bounds.Width, bounds.Height) / 2f;

			// Range ring, and the range written on it.
			SkyDemonPen ringPen = new SkyDemonPen(ColorUtility.FromArgb(160, ColorUtility.White), ScaledRendering.MM(0.25f));
			context.DrawEllipse(new RectangleF(centre.X - radius, centre.Y - radius, radius * 2, radius * 2), null, ringPen);
			using (Font labelFont = IndependentText.CreateFontToFitHeight(FontSizing.ReadingFontFamily, ScaledRendering.MM(2.5f), "AaBbCc"))
			{
				string rangeText = FormattingOptions.Default.FormatDistance(RangeMiles);
				Rectangle rangeBounds = new Rectangle((int)(centre.X - radius), (int)(centre.Y - radius), (int)(radius * 2), (int)ScaledRendering.MM(3f));
				context.DrawText(rangeText, labelFont, rangeBounds, TextHAlign.Center, TextVAlign.Top, false, ColorUtility.White, ColorUtility.Transparent);

				// Own aircraft, always pointing up.
				AircraftRendering.DrawPlanAircraft(context, trip.Aircraft.AirframeType, aircraftDisplayOptions, centre, 0);

				// Without own position, altitude and track there is nothing to place traffic against.
				if (!EarthPosition.IsValid(navigationData.Position) || float.IsNaN(navigationData.Altitude) || float.IsNaN(navigationData.Track))
					return;

				// The scale is radius / RangeMiles pixels per mile: a 100 px radius in the strip
				// gives 20 px per mile, and a target 2.5 NM away lands 50 px from the centre.
				RadialProjection projection = new RadialProjection(navigationData.Position, navigationData.Track, centre, bounds, radius / RangeMiles);

				// A bearingless target has a distance but no direction, so it is drawn as a ring
				// round the own aircraft at that distance.
				if (otherAircraftOptions.ShowBearinglessTargets)
				{
					foreach (BearinglessTarget target in otherAircraftService.BearinglessTargets)
					{
						// Same vertical filter as for positioned traffic, plus a range check on
						// the estimated distance so the ring stays inside the range ring.
						if (Math.Abs(target.Altitude - navigationData.Altitude) > otherAircraftOptions.ShowWithinVertically || target.EstimatedDistance > RangeMiles)
							continue;

						Color fillColor, outlineColor;
						OtherAircraftOverlay.GetColorsFromThreatType(target.ThreatType, aircraftDisplayOptions, out fillColor, out outlineColor);
						float targetRadius = (float)(target.EstimatedDistance * projection.PixelsPerMile);
						context.DrawEllipse(new RectangleF(centre.X - targetRadius, centre.Y - targetRadius, targetRadius * 2, targetRadius * 2), null,
							new SkyDemonPen(fillColor, ScaledRendering.MM(0.75f)) { OutlineColor = outlineColor });
					}
				}

				// Null when there is no warning or the current warning is not about traffic.
				TrafficWarning trafficWarning = warningService.Warning as TrafficWarning;
				foreach (OtherAircraft aircraft in otherAircraftService.AircraftWithPosition)
				{
					// Positive means the other aircraft is above; with own 2000 and theirs 2600
					// this is 600, kept under a 1000 vertical filter.
					float vertical = aircraft.LastSighting.Altitude - navigationData.Altitude;
					if (Math.Abs(vertical) > otherAircraftOptions.ShowWithinVertically)
						continue;

					PointF point = projection.WorldToLocalPlatform(aircraft.LastSighting.Position);
					double dx = point.X - centre.X, dy = point.Y - centre.Y;
					// Targets projected outside the range ring are skipped, so nothing is drawn
					// beyond it.
					if (Math.Sqrt(dx * dx + dy * dy) > radius)
						continue;

					Color fillColor, outlineColor;
					OtherAircraftOverlay.GetColorsFromThreatType(aircraft.ThreatAnalysis.Type, aircraftDisplayOptions, out fillColor, out outlineColor);

					// The aircraft of the traffic warning is drawn in the urgent colours.
					if (trafficWarning != null && trafficWarning.Aircraft == aircraft)
						OtherAircraftOverlay.GetColorsFromThreatType(AircraftThreatType.Urgent, aircraftDisplayOptions, out fillColor, out outlineColor);

					// Each target gets its own symbol options with the threat colours, sized by
					// the other-aircraft multiplier of the own symbol size.
					AircraftDisplayOptions symbolOptions = new AircraftDisplayOptions()
					{
						FillColor = fillColor,
						OutlineColor = outlineColor,
						SolidFill = true,
						SymbolSizeMM = aircraftDisplayOptions.SymbolSizeMM * aircraftDisplayOptions.OtherAircraftSizeMultiplier,
					};
					// The radar turns with the own track.
					AircraftRendering.DrawPlanAircraft(context, aircraft.LastSighting.Type, symbolOptions, point, aircraft.LastSighting.Track - navigationData.Track);

					// The height difference is cut to whole units before formatting, and the label
					// sits centred just below the symbol, its top one symbol radius under the
					// point.
					string verticalString = OtherAircraftOverlay.FormatAltitudeDelta((int)vertical);
					Size textSize = IndependentText.MeasureText(context, verticalString, labelFont);
					float symbolRadius = ScaledRendering.MM(symbolOptions.SymbolSizeMM) / 2f;
					Rectangle textBounds = new Rectangle((int)(point.X - textSize.Width / 2f), (int)(point.Y + symbolRadius), textSize.Width, textSize.Height);
					IndependentText.DrawOutlinedText(context, verticalString, labelFont, textBounds, TextHAlign.Center, TextVAlign.Top, false, ColorUtility.Black, ColorUtility.Yellow);
				}
			}
		}
	}
}
