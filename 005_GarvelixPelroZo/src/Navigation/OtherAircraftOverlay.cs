using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Properties;

#if __CROSSPLATFORM__ && __ANDROID__
using Paint = SkyDemon.Android.Graphics.AndroidPaint;
#elif __CROSSPLATFORM__ && __IPHONE__
using Paint = SkyDemon.iOS.Graphics.IosPaint;
#elif __CROSSPLATFORM__ && __DESKTOP__
using Paint = System.Drawing.Graphics;
#endif

namespace Garvelix.PelroZo.Navigation
{
	internal class OtherAircraftOverlay : MapOverlay
	{
	
		NavigationData navigationData;
		OtherAircraftService aircraftService;

		GroundstationMonitoring groundstationMonitoring;
		GpsServices gpsServices;
		
		Garvelix.PelroZo.Drawing.AircraftDisplayOptions aircraftDisplayOptions;
		OtherAircraftDisplayOptions otherAircraftOptions;
		
		List<KeyValuePair<PointF, OtherAircraft>> hitTest;
		
		OtherAircraft manipulatingAircraft;
		int draggingMode;
		List<PointF> draggingPositions;
		PointF draggingPosition;

		IndependentTimer updateTimer;
		bool updatesReceived;
		
		public OtherAircraftOverlay (
			NavigationData navigationData,
			OtherAircraftService aircraftService,
			GroundstationMonitoring groundstationMonitoring,
			GpsServices gpsServices,
			Garvelix.PelroZo.Drawing.AircraftDisplayOptions aircraftDisplayOptions,
			OtherAircraftDisplayOptions otherAircraftOptions)
		{
			this.navigationData = navigationData;
			this.aircraftService = aircraftService;
			this.groundstationMonitoring = groundstationMonitoring;
			this.gpsServices = gpsServices;
			this.aircraftDisplayOptions = aircraftDisplayOptions;
			this.otherAircraftOptions = otherAircraftOptions;

			this.Layer = 41;
			this.hitTest = new List<KeyValuePair<PointF, OtherAircraft>>();
			
			this.navigationData.GetAltitudeMonitor(50.0f).ValueChanged += this.OnAltitudeChanged;
			this.aircraftService.AircraftChanged += this.OnAircraftChanged;
			this.groundstationMonitoring.GroundstationsChanged += this.OnAircraftChanged;

			this.otherAircraftOptions.OptionsChanged += this.OnDependentItemChanged;
			this.aircraftDisplayOptions.OptionsChanged += this.OnDependentItemChanged;
			
			this.updateTimer = new IndependentTimer (TimeSpan.FromSeconds (1));
			this.updateTimer.Tick += this.OnUpdateTimerTick;
		}

		public override void Dispose ()
		{
			this.navigationData.GetAltitudeMonitor(50.0f).ValueChanged -= this.OnAltitudeChanged;
			this.aircraftService.AircraftChanged -= this.OnAircraftChanged;
			this.groundstationMonitoring.GroundstationsChanged -= this.OnAircraftChanged;

			this.otherAircraftOptions.OptionsChanged -= this.OnDependentItemChanged;
			this.aircraftDisplayOptions.OptionsChanged -= this.OnDependentItemChanged;

			this.updateTimer.Dispose ();
		
			base.Dispose ();
		}

		public override bool WouldLikeGesture (MapGestureType type, PointF location, object data)
		{
			// We'll take touch pans from any designated aircraft.
			if ((type == MapGestureType.TouchPanBegins) && (this.gpsServices.PrimaryDevice is GpsSimulator) && (this.GetSingleAircraftAtPoint (location) != null))
				return true;
				
			return base.WouldLikeGesture (type, location, data);
		}
		
		
		/// <summary>
		/// Starts dragging an aircraft
		/// </summary>
		public override void TouchPanStarted (PointF startPoint)
		{
			this.manipulatingAircraft = this.GetSingleAircraftAtPoint (startPoint);
			if (this.manipulatingAircraft == null)
				return;
				
			// Clear any stale data.
			if (this.draggingPositions == null)
				this.draggingPositions = new List<PointF> ();
			else
				this.draggingPositions.Clear ();

			this.draggingMode = 1; 	// drag
			this.draggingPosition = startPoint;
			
			this.Invalidate ();
		}
		
		public override void TouchPanMoved (PointF untransformedCurrentPoint, PointF currentPoint, PointF delta, int numberOfTouches)
		{
			if (currentPoint != draggingPosition)
			{
				this.draggingPosition = currentPoint;
				
				if (this.draggingMode == 1)	//drag
				{
					this.draggingPositions.Add (this.draggingPosition);
					while (this.draggingPositions.Count > 20)
						this.draggingPositions.RemoveAt (0);
				}
				this.Invalidate ();
			}
		}
		
		public override void TouchPanStopped (PointF finalPoint, PointF delta, PointF velocity, int numberOfTouches)
		{
			var sim = (GpsSimulator) gpsServices.PrimaryDevice;
			var aircraft = sim.FindSimulatedAircraft (manipulatingAircraft.UniqueIdentifier);
			if (aircraft != null && this.draggingMode == 1)	// drag
			{
				EarthPosition draggedPosition = this.Projection.LocalToWorldPlatform (draggingPosition);
				sim.NotifyBeforeAircraftMove (aircraft);
				if (draggingPositions.Count >= 2)
					aircraft.Heading = (float) PolygonUtilities.GetAngleBetween (this.draggingPositions [0], this.draggingPositions [this.draggingPositions.Count - 1]) + this.Projection.Rotation;
				
				aircraft.Position = draggedPosition;
				
				sim.DispatchOtherAircraftData ();

				this.Invalidate ();
			}
			this.draggingMode = 0;
			this.manipulatingAircraft = null;
			this.Invalidate ();
		}

		void OnDependentItemChanged(object sender, EventArgs e)
		{
			this.Invalidate ();
		}

		protected internal override void OnAddedToMap()
		{
			base.OnAddedToMap();
			this.updateTimer.Start ();
		}

		protected internal override void OnRemovedFromMap()
		{
		
			this.updateTimer.Stop ();
			base.OnRemovedFromMap();
		}

		void OnUpdateTimerTick(object sender, EventArgs e)
		{
			if (this.updatesReceived || this.aircraftService.AircraftCount > 0)
			{
				this.Invalidate ();
				this.updatesReceived = false;
			}
		}

		void OnAltitudeChanged(object sender, EventArgs e)
		{
			// This updates the collision cones.
			if (this.aircraftService.AircraftCount > 0)
				this.Invalidate ();
		}

		void OnAircraftChanged(object sender, EventArgs e)
		{
			// Don't need to invalidate in response here, the timer will take care of it.
			this.updatesReceived = true;

			// Resume the update timer if it isn't running.
			if (!this.updateTimer.IsEnabled)
				this.updateTimer.Start ();
		}

		protected internal override void Draw(OverlayRenderEventArgs e, DrawingContext context, FontCache mapFonts, bool printing)
		{
			// Groundstations
			foreach (Groundstation station in this.groundstationMonitoring.Groundstations)
				if (e.Projection.ClippingRegion.Contains (station.Position))
					this.DrawGroundstation (e.Context, e.Projection, station);
			
			// Clear out hit test array - will be refilled with what we draw.
			this.hitTest.Clear ();
			
			// If we don't have own aircraft position or altitude, we can't show traffic around us.
			if ((this.navigationData.Position == EarthPosition.Unknown) || float.IsNaN (this.navigationData.Altitude) || float.IsNaN (this.navigationData.Track))
				return;
			
			RectangleF clippingBounds = e.Projection.GetClientBoundsInPlatformCoordinates ();
			clippingBounds.Inflate (ScaledRendering.MM (20.0f), ScaledRendering.MM (20.0f));
			
			Font registrationFont = mapFonts.SmallFont;
			using (Font levelFont = FontSizing.CreateFontVariant (mapFonts.LargeFont, true, false, 1.1f) )
			{
			
				// Bearingless targets are likely to not be on the display, so we'll show them first
				// so that anything with a position gets drawn over them.
				if (this.otherAircraftOptions.ShowBearinglessTargets)
					this.DrawBearinglessTargets (e, context, registrationFont, levelFont);

				// Positioned targets
				this.DrawPositionedTargets (e, context, clippingBounds, registrationFont, levelFont);
			}
		}
		
		void DrawPositionedTargets (OverlayRenderEventArgs e, DrawingContext context, RectangleF clippingBounds, Font registrationFont, Font levelFont)
		{
			foreach (OtherAircraft aircraft in this.aircraftService.AircraftWithPosition)
			{
				// Check the vertical filter first, and only check projection after that succeeds.
				if (Math.Abs(aircraft.LastSighting.Altitude - this.navigationData.Altitude) > this.otherAircraftOptions.ShowWithinVertically)
					continue;

				Color fillColor, outlineColor;
				OtherAircraftOverlay.GetColorsFromThreatType (aircraft.ThreatAnalysis.Type, this.aircraftDisplayOptions, out fillColor, out outlineColor);
				
				// Calculate how long ago we saw it, and predict its position based on its last known ground speed.
				EarthPosition aircraftPosition = aircraft.LastSighting.Position;
				float aircraftTrack = aircraft.LastSighting.Track;
				
				// We'll just project when it was last seen if this traffic is being actively dragged.
				if (aircraft == this.manipulatingAircraft && this.draggingMode == 1)
				{
					aircraftPosition = e.Projection.LocalToWorldPlatform (this.draggingPosition);
					if (this.draggingPositions.Count >= 2)
						aircraftTrack = (float) PolygonUtilities.GetAngleBetween (this.draggingPositions [0], this.draggingPositions [this.draggingPositions.Count - 1]) + e.Projection.Rotation;
				}
				
				// This is something of a hack.  We'll correct for the delay that SD Server adds
				// between the moment the packet is sent from Flarm to the Web app server, to the moment
				// we receive it.  Depending on which clock the Flarm speaks to, we may or may not have the time
				// the packet was originally spoken, which introduces a variable delay.  We need a clear rule as to
				// what clock the Flarm speaks to.  (Perhaps the GPS)
				else if (!float.IsNaN (aircraft.LastSighting.GroundSpeed))
				{
					double distancectNauticalMiles = aircraft.LastSighting.Age.TotalHours * aircraft.LastSighting.GroundSpeed;
					aircraftPosition = GreatCircle.CalculatePosition(aircraftPosition, aircraftTrack, distancectNauticalMiles);
				}
				
				PointF point = e.Projection.WorldToLocalPlatform (aircraftPosition);
				if (!clippingBounds.Contains (point))
					continue;
					
				this.DrawOtherAircraft (context, e.Projection, aircraft, levelFont, registrationFont, aircraftPosition, aircraftTrack, point, fillColor, outlineColor);
			}
		}

		void DrawBearinglessTargets (OverlayRenderEventArgs e, DrawingContext context, Font registrationFont, Font levelFont)
		{
			foreach (BearinglessTarget target in this.aircraftService.BearinglessTargets)
			{
				float vertical = target.Altitude - this.navigationData.Altitude;
				
				// Filter bearingless targets on vertical distance too.
				if (Math.Abs (vertical) > this.otherAircraftOptions.ShowWithinVertically)
					continue;

				Color fillColor, outlineColor;
				OtherAircraftOverlay.GetColorsFromThreatType (target.ThreatType, this.aircraftDisplayOptions, out fillColor, out outlineColor);
				
				// Outline a circle.
				SkyDemonPen outlinePen = new SkyDemonPen(fillColor, ScaledRendering.MM (1.0f)) { OutlineColor = outlineColor };
				MapDrawingUtilities.DrawTwoDimensionalGeometry (context, e.RenderingEnvironment, e.Projection, new CircleGeometry (this.navigationData.Position, target.EstimatedDistance), null, outlinePen);
				
				// Label the circle clockwise from own aircraft nose.  We need to save space for both the vertical
				// offset line and the (optional) callsign, so we'll center the middle point in the available area.
				// The middle point is the first...
				String verticalString = FormatAltitudeDelta((int) vertical);
				String registration = (this.otherAircraftOptions.ShowCallsigns && target.DisplayIdentifier.Length > 0) ? target.DisplayIdentifier : null;
				Size verticalTextSize = IndependentText.MeasureText (context, verticalString, levelFont);
				Size labelSize = verticalTextSize;
				if (registration != null)
				{
					Size registrationSize = context.MeasureText(registration, registrationFont);
					labelSize.Width = Math.Max(labelSize.Width, registrationSize.Width);
					labelSize.Height += registrationSize.Height;
				}

				// This takes account of the advisory arrow (if any).
				Size textPlusArrowSize = labelSize;
				Size arrowSize = new Size ((int) ScaledRendering.MM (3.0f), (int) (ScaledRendering.MM (6.0f)));
				bool useArrow = (Math.Abs (target.ClimbRate) >= 500);
				if (useArrow)
				{
					textPlusArrowSize.Width += arrowSize.Width;
					textPlusArrowSize.Height = Math.Max (textPlusArrowSize.Height, arrowSize.Height);
				}
				
				var draftPoint = e.Projection.WorldToLocalPlatform (GreatCircle.CalculatePosition (this.navigationData.Position, this.navigationData.Track + 30.0f, target.EstimatedDistance));
				float angle = this.navigationData.Track - e.Projection.Rotation + 30.0f;
				float radius = ScaledRendering.MM(2.0f) + outlinePen.Thickness / 2;
				radius += (float) Math.Abs (Math.Cos (angle * Garvelix.PelroZo.Drawing.Common.DegreesToRadians)) * textPlusArrowSize.Height * 0.5f;
				radius += (float) Math.Abs (Math.Sin (angle * Garvelix.PelroZo.Drawing.Common.DegreesToRadians)) * textPlusArrowSize.Width * 0.5f;
				draftPoint = PolygonUtilities.GetCirclePoint (draftPoint, radius, angle);
				Rectangle labelRectangle = new Rectangle ((int) draftPoint.X - textPlusArrowSize.Width/2, (int) draftPoint.Y - textPlusArrowSize.Height/2, textPlusArrowSize.Width, textPlusArrowSize.Height);
				Rectangle textRectangle = labelRectangle;
				
				TextHAlign textHorzAlign = TextHAlign.Left;
				Rectangle textAreaRectangle = new Rectangle (textRectangle.X, textRectangle.Y, textRectangle.Width, verticalTextSize.Height);
				IndependentText.DrawOutlinedText (context, verticalString, levelFont, textAreaRectangle, textHorzAlign, TextVAlign.Middle, false, ColorUtility.Black, ColorUtility.Yellow);
				if (registration != null)
				{
					Rectangle registrationAreaRectangle = new Rectangle (textRectangle.X, textRectangle.Y + verticalTextSize.Height, textRectangle.Width, textRectangle.Height - verticalTextSize.Height);
					IndependentText.DrawOutlinedText (context, registration, registrationFont, registrationAreaRectangle, textHorzAlign, TextVAlign.Middle, false, ColorUtility.Black, ColorUtility.Yellow);
				}
				
				// Draw the climb rate arrow, if necessary
				if (useArrow)
				{
					RectangleF arrowRect = new RectangleF (labelRectangle.Right - arrowSize.Width, labelRectangle.Y + labelRectangle.Height / 2 - arrowSize.Height/2, arrowSize.Width, arrowSize.Height);

					// Outline arrow and fill with opaque colour.
					float arrowThickness = ScaledRendering.MMPrecise (0.75f);
					float outlineThickness = Math.Max (ScaledRendering.MMPrecise(0.35f), 1.0f);
					
					// Vertical down-up coordinates of tail and head of arrow
					PointF arrowTailPoint = new PointF(arrowRect.X + arrowRect.Width / 2, arrowRect.Y + outlineThickness);
					PointF arrowHeadPoint = new PointF(arrowTailPoint.X, arrowRect.Bottom - 1 - outlineThickness);
					
					// Draw Down if descending, Up if ascending
					var arrowTailPointWithClimbRateAdjustment = (target.ClimbRate > 0.0f) ? arrowHeadPoint : arrowTailPoint;
					var arrowHeadPointWithClimbRateAdjustment = (target.ClimbRate > 0.0f) ? arrowTailPoint : arrowHeadPoint;

					context.DrawArrow (new SkyDemonSolidBrush (ColorUtility.Black), arrowTailPointWithClimbRateAdjustment, arrowHeadPointWithClimbRateAdjustment, arrowThickness, arrowThickness * 1.65f, arrowThickness * 2.25f, new SkyDemonPen (ColorUtility.Yellow, outlineThickness));
				}
			}
		}

		void DrawGroundstation(DrawingContext context, PortableProjection projection, Groundstation groundstation)
		{
		
			// We'll use a flag icon.
			Color outline = ColorUtility.Black;
			
			// Fill color depends on strength
			Color fill;
			switch (groundstation.GetStrength ())
			{
				case GroundstationStrength.Good:
					fill = Color.Lime;
					break;
					
				case GroundstationStrength.Medium:
					fill = Color.Yellow;
					break;
				
				case GroundstationStrength.Poor:
				default:
					fill = Color.Red;
					break;
			}
				
			// Find the position, and work out the general size.
			PointF position = projection.WorldToLocalPlatform (groundstation.Position);
			int size = (int) ScaledRendering.MM(5.0f);
			float halfSize = size * 0.5f;
			
			// We'll make a flag of radio station icon out of a vertical line below a broadcast waves icon.
			PointF radioCenter = new PointF (position.X, position.Y - size);
		
			// Lower part is vertical line with surface contact symbol.
			SkyDemonPen drawingPen = new SkyDemonPen (fill, size * 0.1f) { OutlineColor = outline, RoundEnds = true };
			context.DrawLines (drawingPen, new PointF[]
				{
					new PointF (position.X - halfSize / 2, position.Y),
					radioCenter,
					new PointF (position.X + halfSize / 2, position.Y)
				});
			
			// Icon of radio station is a mix of two shapes.
			// Circle at center portion.
			float centerRadius = size * 0.35f;
			context.DrawEllipse (new RectangleF (radioCenter.X - centerRadius / 2, radioCenter.Y - centerRadius / 2, centerRadius, centerRadius), new SkyDemonSolidBrush (fill), new SkyDemonPen (outline));
		
			// Three pairs of arcs by the radius.
			drawingPen.Thickness *= 0.8f;
			foreach (float arcRadius in new float[] { centerRadius * 1.1f, centerRadius * 1.7f, centerRadius * 2.3f })
			{
				context.DrawArcOfCircle (radioCenter, arcRadius, null, drawingPen, 230.0f, 80.0f);
				context.DrawArcOfCircle (radioCenter, arcRadius, null, drawingPen, 50.0f, 80.0f);
			}
		}



		void DrawOtherAircraft (DrawingContext context, PortableProjection projection, OtherAircraft aircraft, Font levelFont, Font registrationFont, EarthPosition aircraftPosition, float aircraftTrack, PointF point, Color fillColor, Color outlineColor)
		{
			// If possible, draw a stub that indicates where the aircraft was heading
			float vertical = aircraft.LastSighting.Altitude - this.navigationData.Altitude;
			if (Math.Abs (vertical) <= 2000 && !float.IsNaN (aircraft.LastSighting.GroundSpeed) && aircraft.LastSighting.GroundSpeed >= 20.0f)
			{
				EarthPosition futurePosition = GreatCircle.CalculatePosition (aircraftPosition, aircraftTrack, aircraft.LastSighting.GroundSpeed / 60.0f); 
				PointF futurePoint = projection.WorldToLocalPlatform (futurePosition);
				float stubThickness = ScaledRendering.MMPrecise (0.5f);
				
				
				using (GraphicsPath p = new GraphicsPath ())
				{
					p.AddLineSegment (point, futurePoint);
					context.DrawPath (p, null, new SkyDemonPen (outlineColor, stubThickness * 2) { RoundEnds = true });
					context.DrawPath (p, null, new SkyDemonPen (fillColor, stubThickness) { RoundEnds = true });
				}
			}

			// Draw the aircraft - we'll keep the size permanent in mm within Android.
			AircraftDisplayOptions otherAircraftDisplayOptions = new AircraftDisplayOptions()
				{
					FillColor = fillColor,
					OutlineColor = outlineColor,
					SolidFill = true,
					SymbolSizeMM = this.aircraftDisplayOptions.SymbolSizeMM,
				};
			otherAircraftDisplayOptions.SymbolSizeMM *= this.aircraftDisplayOptions.OtherAircraftSizeMultiplier;
			AircraftRendering.DrawPlanAircraft (context, aircraft.LastSighting.Type, otherAircraftDisplayOptions, point, aircraftTrack - projection.Rotation);
			
			// Record in hit test list.
			this.hitTest.Add (new KeyValuePair<PointF, OtherAircraft> (point, aircraft));
			
			// Draw the vertical and aircraft's callsign next to it.  We'll put these in the direction opposite the centre
			// of the own aircraft.
			
			// Whether to use an arrow showing direction from "FLARM safety system" in UK.
			// We won't waste time drawing the arrow if the climb rate is too small to matter.
			String verticalString = FormatAltitudeDelta((int) vertical);
			String registration = (this.otherAircraftOptions.ShowCallsigns && aircraft.LastSighting.DisplayIdentifier.Length > 0) ? aircraft.LastSighting.DisplayIdentifier : null;
			Size verticalTextSize = IndependentText.MeasureText (context, verticalString, levelFont);
			Size labelSize = verticalTextSize;
			if (registration != null)
			{
				Size registrationSize = context.MeasureText(registration, registrationFont);
				labelSize.Width = Math.Max(labelSize.Width, registrationSize.Width);
				labelSize.Height += registrationSize.Height;
			}

			// This takes account of the advisory arrow (if any).
			Size textPlusArrowSize = labelSize;
			Size arrowSize = new Size ((int) ScaledRendering.MM (3.0f), (int) (ScaledRendering.MM (6.0f)));
			bool useArrow = (Math.Abs (aircraft.LastSighting.ClimbRate) >= 500);
			if (useArrow)
			{
				textPlusArrowSize.Width += arrowSize.Width;
				textPlusArrowSize.Height = Math.Max (textPlusArrowSize.Height, arrowSize.Height);
			}
			
			float angle = (float) PolygonUtilities.GetAngleBetween (projection.WorldToLocalPlatform (this.navigationData.Position), point);
			float radius = ScaledRendering.MM (otherAircraftDisplayOptions.SymbolSizeMM) / 2.0f;
			radius += (float) Math.Abs (Math.Cos (angle * Garvelix.PelroZo.Drawing.Common.DegreesToRadians)) * textPlusArrowSize.Height * 0.5f;
			radius += (float) Math.Abs (Math.Sin (angle * Garvelix.PelroZo.Drawing.Common.DegreesToRadians)) * textPlusArrowSize.Width * 0.5f;
			PointF draftPoint = PolygonUtilities.GetCirclePoint (point, radius, angle);
			
			Rectangle labelRectangle = new Rectangle ((int) draftPoint.X - textPlusArrowSize.Width/2, (int) draftPoint.Y - textPlusArrowSize.Height/2, textPlusArrowSize.Width, textPlusArrowSize.Height);
			Rectangle textRectangle = new Rectangle (labelRectangle.X, labelRectangle.Y, labelSize.Width, labelSize.Height);
			TextHAlign textHorzAlign = (angle > 0.0f) ? TextHAlign.Left : TextHAlign.Right;
			
			Rectangle textAreaRectangle = new Rectangle (textRectangle.X, textRectangle.Y, textRectangle.Width, verticalTextSize.Height);
			IndependentText.DrawOutlinedText (context, verticalString, levelFont, textAreaRectangle, textHorzAlign, TextVAlign.Middle, false, ColorUtility.Black, ColorUtility.Yellow);
			if (registration != null)
			{
				Rectangle registrationAreaRectangle = new Rectangle (textRectangle.X, textRectangle.Y + verticalTextSize.Height, textRectangle.Width, textRectangle.Height - verticalTextSize.Height);
				IndependentText.DrawOutlinedText (context, registration, registrationFont, registrationAreaRectangle, textHorzAlign, TextVAlign.Middle, false, ColorUtility.Black, ColorUtility.Yellow);
			}
			
			// Draw the climb rate arrow, if necessary
			if (useArrow)
			{
				RectangleF arrowRect = new RectangleF (labelRectangle.Right - arrowSize.Width, labelRectangle.Y + labelRectangle.Height / 2 - arrowSize.Height/2, arrowSize.Width, arrowSize.Height);

				// Outline arrow and fill with opaque colour.
				float arrowThickness = ScaledRendering.MMPrecise (0.75f);
				float outlineThickness = Math.Max (ScaledRendering.MMPrecise(0.35f), 1.0f);
				
				// Vertical down-up coordinates of tail and head of arrow
				PointF arrowTailPoint = new PointF(arrowRect.X + arrowRect.Width / 2, arrowRect.Y + outlineThickness);
				PointF arrowHeadPoint = new PointF(arrowTailPoint.X, arrowRect.Bottom - 1 - outlineThickness);
				
				// Draw Down if descending, Up if ascending
				var arrowTailPointWithClimbRateAdjustment = (aircraft.LastSighting.ClimbRate > 0.0f) ? arrowHeadPoint : arrowTailPoint;
				var arrowHeadPointWithClimbRateAdjustment = (aircraft.LastSighting.ClimbRate > 0.0f) ? arrowTailPoint : arrowHeadPoint;

				context.DrawArrow (new SkyDemonSolidBrush (ColorUtility.Black), arrowTailPointWithClimbRateAdjustment, arrowHeadPointWithClimbRateAdjustment, arrowThickness, arrowThickness * 1.65f, arrowThickness * 2.25f, new SkyDemonPen (ColorUtility.Yellow, outlineThickness));
			}			
		}

		
		public static string FormatAltitudeDelta(int delta)
		{
		
			string verticalString = (delta < 0) ? "-" : "+";
			delta = Math.Abs (delta);
			verticalString += (delta / 1000.0f).ToString ("f1");
			
			return verticalString;
		}

		OtherAircraft GetSingleAircraftAtPoint(PointF point)
		{
			foreach (OtherAircraft aircraft in this.GetAircraftAtPoint(point))
				return aircraft;
			return null;
		}
		
		IEnumerable<OtherAircraft> GetAircraftAtPoint(PointF point)
		{
			for (int i = this.hitTest.Count - 1; i >= 0; i--)	// Go backwards to do the later-drawn items first.
			{
				// Apply the minimum hit test size then check in the rectangle, then accurately
				// in the circle.
				RectangleF aircraftArea = new RectangleF(this.hitTest [i].Key.X, this.hitTest [i].Key.Y, 0, 0);
				aircraftArea = ScaledRendering.EnsureHitTestSize (aircraftArea);
				if(!aircraftArea.Contains(point))
					continue;
				if (PolygonUtilities.CalculateDistance (point, this.hitTest[i].Key) <= ScaledRendering.HitTestSize / 2)
					yield return this.hitTest [i].Value;

			}
		}
		
		public override IEnumerable<object> HitTest(PointF point, bool enlargeRectangles)
		{
			List<object> results = new List<object> ();
			foreach (OtherAircraft item in this.GetAircraftAtPoint (point))
			{
				results.Add (new OtherAircraftEntity (item, this.Projection.LocalToWorldPlatform (point)));
			}
			return results;
		}
		
		public static void GetColorsFromThreatType(AircraftThreatType threatType, AircraftDisplayOptions normalOptions, out System.Drawing.Color fillColor, out System.Drawing.Color outlineColor)
		{
			switch (threatType)
			{
				case AircraftThreatType.NoThreat:
					fillColor = normalOptions.OtherAircraftColours.FillColor;
					outlineColor = normalOptions.OtherAircraftColours.BorderColor;
					break;
					
				case AircraftThreatType.LowLevel:
					fillColor = ColorUtility.FromArgb (167, 255, 0);
					outlineColor = ColorUtility.Black;
					break;
					
				case AircraftThreatType.Important:
					fillColor = ColorUtility.Yellow;
					outlineColor = ColorUtility.Black;
					break;
					
				case AircraftThreatType.Urgent:
				default:
					fillColor = ColorUtility.Red;
					outlineColor = ColorUtility.Yellow;
					break;
			}
		}



	}
}
