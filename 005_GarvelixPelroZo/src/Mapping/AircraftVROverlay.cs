namespace Garvelix.PelroZo.Mapping
{
	using System;
	using System.Drawing;
	using Garvelix.Aviation;
	using Garvelix.Mapping;
	using Garvelix.PelroZo.Navigation;
    using Garvelix.PelroZo.Drawing;
    using AircraftDisplayOptions = Garvelix.PelroZo.Drawing.AircraftDisplayOptions;

	// A virtual radar layer representing the
	// current aircraft position on the virtual
	// map.
	internal class AircraftVROverlay : VirtualRadarOverlay
	{
        /// <summary>
        /// The trip supplies the airframe type used to draw the profile symbol, and its
        /// AircraftChanged event triggers a redraw.
        /// </summary>
        Trip trip;                                     // A trip object containing information about the journey being flown
		GpsServices gpsServices;                       // The GPS devices which supply PelroZo positioning information - to allow us to detect the use of the simulator
        /// <summary>
        /// NaN means no drag is in progress. Drawing and the end-of-drag handler both test for NaN
        /// rather than comparing against a sentinel altitude.
        /// </summary>
        float draggingAltitude = float.NaN;            // The current altitude when manipulating - NaN if not being manipulated
		EarthPosition lastPosition = EarthPosition.Unknown;
		NavigationData navigationData;
        AircraftDisplayOptions aircraftDisplayOptions;
        RectangleF aircraftBounds;
        /// <summary>
        /// This is half a millimetre on screen expressed as world distance along the route. It is
        /// recalculated on every draw, so it follows zoom, and it stays 0 until the first draw.
        /// </summary>
        double movementThreshold;

		// Constructor
        public AircraftVROverlay(Trip trip, GpsServices gpsServices, NavigationData navigationData, AircraftDisplayOptions aircraftDisplayOptions)
		{
            this.trip = trip;
			this.gpsServices = gpsServices;
			this.navigationData = navigationData;
            this.aircraftDisplayOptions = aircraftDisplayOptions;

			// Raw position updates are filtered by OnRawPositionChanged, so they only cause a
			// redraw once the movement is visible on screen.
			this.navigationData.PositionSource.ValueChanged += OnRawPositionChanged;

			// The monitor thresholds passed here must match the ones used in Dispose, or the
			// handlers will not be detached.
			this.navigationData.GetSpeedMonitor(5.0f).ValueChanged += OnDrawingDependentItemChanged;
            this.navigationData.GetAltitudeMonitor(10.0f).ValueChanged += OnDrawingDependentItemChanged;
            this.navigationData.GetVerticalSpeedMonitor(50.0f).ValueChanged += OnDrawingDependentItemChanged;

            this.aircraftDisplayOptions.OptionsChanged += OnDrawingDependentItemChanged;

            this.trip.AircraftChanged += OnDrawingDependentItemChanged;
		}

		// Dispose
        public override void Dispose()
		{
            this.navigationData.PositionSource.ValueChanged -= OnRawPositionChanged;

            this.navigationData.GetSpeedMonitor(5.0f).ValueChanged -= OnDrawingDependentItemChanged;
            this.navigationData.GetAltitudeMonitor(10.0f).ValueChanged -= OnDrawingDependentItemChanged;
            this.navigationData.GetVerticalSpeedMonitor(50.0f).ValueChanged -= OnDrawingDependentItemChanged;

            this.aircraftDisplayOptions.OptionsChanged -= OnDrawingDependentItemChanged;

            this.trip.AircraftChanged -= OnDrawingDependentItemChanged;

            base.Dispose();
		}

		// Detect if the aircraft position changes by more than
		// some small threshold, which we don't really care about.
        void OnRawPositionChanged(object sender, EventArgs e)
		{
			// A redraw is forced whenever the position changes between known and unknown, as well
			// as whenever it moves at least movementThreshold since the last redraw.
			if (
				(navigationData.Position == EarthPosition.Unknown && lastPosition != EarthPosition.Unknown) ||
				(navigationData.Position != EarthPosition.Unknown && lastPosition == EarthPosition.Unknown) ||
                (GreatCircle.CalculateDistance(lastPosition, navigationData.Position) >= movementThreshold))
			{
				lastPosition = navigationData.Position;
				OnDrawingDependentItemChanged(sender, e);
			}
		}

        // Called when the user stops dragging the aircraft about - to update the altitude in the simulted navigation data
		public override void TouchPanStopped(PointF finalPoint, PointF delta, PointF velocity, int numberOfTouches)
		{
			((GpsSimulator)gpsServices.PrimaryDevice).Aircraft.Altitude = DraggingAltitude;
			// Altitude readings are reset after the simulator is given the dragged altitude, so
			// the display does not carry history from before the jump.
			navigationData.ResetAltitudeReadings();
			// Setting NaN here ends drag mode and makes the next draw use the live altitude again.
			DraggingAltitude = float.NaN;
		}

        // Called when the user moves the aircraft about, to update the device altitude
		public override void TouchPanMoved(PointF untransformedCurrentPoint, PointF currentPoint, PointF delta, int numberOfTouches)
		{
			// Only the vertical world coordinate is used. Dragging changes altitude, never the
			// along-route distance.
			DraggingAltitude = VirtualRadar.LocalToWorldCore(currentPoint).Y;
		}

        // Called when the user starts manipulating the aircraft, to store the altitude
		public override void TouchPanStarted(PointF startPoint)
		{
			DraggingAltitude = VirtualRadar.LocalToWorldCore(startPoint).Y;
		}

        public override bool WouldLikeGesture(MapGestureType type, System.Drawing.PointF location, object data)
        {
            // The aircraft can only be grabbed when the primary device is the simulator, because
            // TouchPanStopped casts that device to GpsSimulator.
            if ((type == MapGestureType.TouchHold) && (gpsServices.PrimaryDevice is GpsSimulator) && this.aircraftBounds.Contains(location))
            {
                return true;
            }

            return base.WouldLikeGesture(type, location, data);
        }

		// Our dragged height
		float DraggingAltitude
		{
			get { return draggingAltitude; }
			set
			{
				// Redraw only when the value actually changes. NaN never equals NaN, so setting
				// NaN while already NaN still requests a display.
				if (value != draggingAltitude)
				{
					draggingAltitude = value;
					SetNeedsDisplay();
				}
			}
		}

		// Draw
		internal protected override void DrawForeground(DrawingContext context, FontCache fonts, RectangleF clippingRectangle, bool printing)
		{
			// Draw the route
			DrawRoute(context);
		}

		// Draw the aircraft along the route
        void DrawRoute(DrawingContext context)
		{
            // Get some params of note
			InFlightParameters parameters = (InFlightParameters)VirtualRadar.Results.Parameters;

            // Calculate how far half a millimetre is in the X direction
            const float pixelDistance = 0.5f;
            float yDistance = ScaledRendering.MMPrecise(pixelDistance);
            // A 0.5 mm screen offset converts to a world distance by subtracting the world X of
            // the origin.
            movementThreshold = VirtualRadar.LocalToWorldCore(new PointF(yDistance, 0.0f)).X - VirtualRadar.LocalToWorldCore(new PointF(0.0f, 0.0f)).X;

            // What is the along-track distance the aircraft appears to be
			double distanceAlongRoute = GreatCircle.CalculateDistance(VirtualRadar.Results.Parameters.Legs[0].Finish, navigationData.Position);
            // A NaN distance happens when the position is unknown; the aircraft is then not drawn,
            // and aircraftBounds keeps its previous value.
            if (double.IsNaN(distanceAlongRoute))
			{
				return;
			}

            // Gget the canvas coordinate at which the aircraft should be drawn. If we're dragging, this will be our drag altitude, else the actual
			float altitude = !float.IsNaN(DraggingAltitude) ? DraggingAltitude : navigationData.Altitude;
			PointF canvasPosition = VirtualRadar.WorldToLocalCore(distanceAlongRoute + parameters.StartBufferDistance, altitude);

			// The angle relative to north
			double angleOfAircraft = 90.0;
			if (navigationData.Speed > 0)
			{
                double secondsOneSecondAhead = 1;
				// Speed is treated as metres per minute here, so Speed / 60 gives the distance
				// covered in one second.
				double metersOneSecondAhead = navigationData.Speed / 60.0f;
                float verticalChangeAtThisSpeed = navigationData.VerticalSpeed * (float)secondsOneSecondAhead;
				PointF canvasPositionOneSecondAhead = VirtualRadar.WorldToLocalCore(distanceAlongRoute + parameters.StartBufferDistance + metersOneSecondAhead, altitude + verticalChangeAtThisSpeed);

				// The heading comes from the screen vector between now and one second ahead. It is
				// measured against vertical and negated into degrees. With no speed, the symbol
				// stays at 90, which is level.
				angleOfAircraft = Math.Atan2(canvasPosition.X - canvasPositionOneSecondAhead.X, canvasPosition.Y - canvasPositionOneSecondAhead.Y) * -180.0 / Math.PI;
			}

            // Calculate the trajectory points
            double trajectoryDistanceAhead = double.NaN;
            if (this.aircraftDisplayOptions.TrajectoryDisplay == TrajectoryDisplayType.TimeAhead)
            {
                trajectoryDistanceAhead = navigationData.Speed / 60.0f;     // 1 minute ahead
            }
            else if (this.aircraftDisplayOptions.TrajectoryDisplay == TrajectoryDisplayType.DistanceAhead)
            {
                trajectoryDistanceAhead = FormattingOptions.Default.ConvertDistanceBack(1);         // 1 unit ahead
            }

            // Speed must be at least 1 because CalculatePositionAhead divides by it.
            if (!double.IsNaN(trajectoryDistanceAhead) && trajectoryDistanceAhead > 0.0 && navigationData.Speed >= 1.0)
            {
                // For two, five and ten times the distance ahead
                PointF trajectoryPointHalfTimeAhead = this.CalculatePositionAhead(altitude, distanceAlongRoute + parameters.StartBufferDistance, trajectoryDistanceAhead * 2);
                PointF trajectoryPointTimeAhead = this.CalculatePositionAhead(altitude, distanceAlongRoute + parameters.StartBufferDistance, trajectoryDistanceAhead * 5);
                PointF trajectoryPointTwiceTimeAhead = this.CalculatePositionAhead(altitude, distanceAlongRoute + parameters.StartBufferDistance, trajectoryDistanceAhead * 10);

                float dotSizeMM = ScaledRendering.MMPrecise(0.7f);
                AircraftRendering.DrawTrajectoryPoints(context, this.aircraftDisplayOptions, canvasPosition, new PointF[]{trajectoryPointHalfTimeAhead, trajectoryPointTimeAhead, trajectoryPointTwiceTimeAhead}, dotSizeMM);
            }

			// Scale up when dragging
            if (!float.IsNaN(DraggingAltitude))
            {
                // The symbol is scaled by 1.25 around its own centre, so it grows without moving
                // while it is being dragged.
                context.Save();
                context.Translate(canvasPosition.X, canvasPosition.Y);
                context.Scale(1.25f, 1.25f);
                context.Translate(-canvasPosition.X, -canvasPosition.Y);
            }

            // Draw the aircraft itself
			AircraftRendering.DrawProfileAircraft(context, this.trip.Aircraft.AirframeType, this.aircraftDisplayOptions, canvasPosition, (float)angleOfAircraft);

            // Precalculate where the aircraft is, so that we can select it
            this.aircraftBounds = new RectangleF(canvasPosition, SizeF.Empty);
            // The hit box is a square one symbol size across, centred on the aircraft. It ignores
            // the 1.25 drag scale.
            this.aircraftBounds.Inflate(ScaledRendering.MM(this.aircraftDisplayOptions.SymbolSizeMM) * 0.5f, ScaledRendering.MM(this.aircraftDisplayOptions.SymbolSizeMM) * 0.5f);		

            // Restore
            if (!float.IsNaN(DraggingAltitude))
            {
                context.Restore();
            }
		}

        PointF CalculatePositionAhead(float baseAltitude, double baseDistance, double distanceAhead)
        {
            // This is the time to cover distanceAhead in seconds, for example 500 / 6000 × 60 = 5
            // s. VerticalSpeed is applied per second.
            double seconds = (distanceAhead / this.navigationData.Speed) * 60.0f;
            float verticalChangeAtThisSpeed = this.navigationData.VerticalSpeed * (float)seconds;
            float newAltitude = baseAltitude + verticalChangeAtThisSpeed;

            PointF location;

            try
            {
                location = VirtualRadar.WorldToLocalCore(baseDistance + distanceAhead, newAltitude);
            }
            catch (Exception ex)
            {
                // The input values are attached to the exception message so that a failing
                // projection can be reproduced.
                throw new Exception(baseAltitude.ToString() + ", " + baseDistance.ToString() + ", " + distanceAhead.ToString() + ", " + this.navigationData.Speed.ToString() + ", " + this.navigationData.VerticalSpeed.ToString(), ex);
            }

            return location;
        }

		void OnDrawingDependentItemChanged(object sender, EventArgs e)
		{
			SetNeedsDisplay();
		}
	}
}
