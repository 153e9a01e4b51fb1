/*
 * Draws the aircraft's own position on the map as a symbol with trajectory points ahead of it.
 * When the aircraft lies outside the follow area, it draws instead an arrow at the edge of that
 * area, labelled with the distance and any countdown until following resumes. Navigation monitors,
 * the trip, the map follower and a one-second timer all feed OnDrawingDependentItemChanged, which
 * only invalidates. Draw then does the rendering and also decides how soon the next redraw is due,
 * so the symbol glides between GPS fixes. Draw records the screen rectangles of the symbol, arrow
 * and trajectory tip, which the tap and pan handlers hit-test afterwards. When the primary GPS
 * device is a simulator, dragging the symbol relocates the simulated aircraft and dragging the
 * trajectory tip sets its heading and speed.
 */
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using Size = System.Drawing.Size;

namespace Garvelix.PelroZo.Navigation
{
    internal class AircraftOverlay : MapOverlay
    {
        private Trip trip;
        /// <summary>
        /// Use to get the aircraft simulator - Do not use for any positioning
        /// </summary>
        private GpsServices gpsServices;
        /// <summary>
        /// Use this normally for accessing position, track and speed
        /// </summary>
        private NavigationData navigationData;
        private JourneyLogger journeyLogger;
        private AircraftDisplayOptions options;

        /// <summary>
        /// Position that last caused a redraw in OnRawPositionChanged. It advances only when a
        /// redraw happens, so several small moves add up until together they cross
        /// movementThreshold.
        /// </summary>
        private EarthPosition lastPosition = EarthPosition.Unknown;

        /// <summary>
        /// If true, speed is accurate to within 2 knots, otherwise within 5 knots.
        /// </summary>
        private bool precise;

        /// <summary>
        /// Pointer arrow display
        /// </summary>
        private Rectangle arrowBounds;

        /// <summary>
        /// The aircraft drawn position on screen, to check hit tests against it e.g. to make it draggable for positioning
        /// if in simulation mode.
        /// </summary>
        private Rectangle aircraftBounds;

        /// <summary>
        /// The point on the trajectory for indicating the speed etc.
        /// </summary>
        private PointF trajectoryPoint;

        private MapFollower mapFollower;

        /// <summary>
        /// The movement required to move the aircraft symbol
        /// </summary>
        private double movementThreshold;
        /// <summary>
        /// Enabled only when Draw has scheduled an intermediate redraw between GPS fixes. Draw sets
        /// a fresh Interval before enabling it, and each tick just invalidates so Draw runs again.
        /// </summary>
        private IndependentTimer updateTimer;

        #region Dragging: used only in GPS-simulator mode
        /// <summary>
        /// 0 when no drag is in progress, 1 while the aircraft symbol is dragged, 2 while the
        /// trajectory tip is dragged. Draw reads it to place the symbol at the finger or aim the
        /// trajectory at it.
        /// </summary>
        private int draggingMode;
        /// <summary>
        /// Recent finger positions of a symbol drag, capped at 20; the angle from the oldest to the
        /// newest gives the new heading.
        /// </summary>
        private List<PointF> draggingPositions;
        /// <summary>
        /// Latest finger position during a drag, in screen coordinates.
        /// </summary>
        private PointF draggingPosition;
        #endregion

        public event EventHandler ArrowClick;
        public event EventHandler SimulatorManipulated;
        /// <summary>
        /// Raised from Draw so subscribers can replace the follow rectangle, which starts as the
        /// client bounds; the arrow appears only when the aircraft falls outside what they return.
        /// </summary>
        public event EventHandler<GetFollowBoundsEventArgs> GetArrowBounds;
        public event EventHandler AircraftClick;

        public AircraftOverlay(Trip trip, GpsServices gpsServices, NavigationData navigationData,
            JourneyLogger journeyLogger, AircraftDisplayOptions options, bool precise)
        {
            this.trip = trip;
            this.gpsServices = gpsServices;
            this.options = options;
            this.navigationData = navigationData;
            this.journeyLogger = journeyLogger;
            this.precise = precise;

            draggingPositions = new List<PointF>();

            Layer = 40;

            // The one-second interval is only the starting value; Draw overwrites Interval each
            // time it enables the timer.
            this.updateTimer = new IndependentTimer(TimeSpan.FromSeconds(1));
            this.updateTimer.Tick += OnDrawingDependentItemChanged;

            // Raw position changes go through OnRawPositionChanged, which filters out small moves;
            // the other sources redraw directly. The precise flag selects the tighter track and
            // speed thresholds.
            this.navigationData.PositionSource.ValueChanged += OnRawPositionChanged;
            this.navigationData.GetTrackMonitor(precise ? 1f : 2f).ValueChanged += OnDrawingDependentItemChanged;
            this.navigationData.GetSpeedMonitor(precise ? 2 : 5).ValueChanged += OnDrawingDependentItemChanged;
            this.navigationData.GetHorizontalAccuracyMonitor(25f).ValueChanged += OnDrawingDependentItemChanged;
            this.trip.AircraftChanged += OnDrawingDependentItemChanged;
        }

        public override void Dispose()
        {
            // Passes the same threshold arguments as the constructor so each unsubscription
            // matches its subscription; change both places together.
            this.navigationData.PositionSource.ValueChanged -= OnRawPositionChanged;
            this.navigationData.GetTrackMonitor(precise ? 1f : 2f).ValueChanged -= OnDrawingDependentItemChanged;
            this.navigationData.GetSpeedMonitor(precise ? 2 : 5).ValueChanged -= OnDrawingDependentItemChanged;
            this.navigationData.GetHorizontalAccuracyMonitor(25f).ValueChanged -= OnDrawingDependentItemChanged;
            this.trip.AircraftChanged -= OnDrawingDependentItemChanged;
            // Stops any pending intermediate redraw.
            this.updateTimer.IsEnabled = false;
            base.Dispose();
        }

        /// <summary>
        /// Used to hook into the map follower, so the arrow and boxes can show the suspension time.
        /// </summary>
        /// <param name="mapFollower"></param>
        public void SetFollower(MapFollower mapFollower)
        {
            // Detaches from the previous follower first, so replacing it or clearing it with null
            // leaves no stale subscription that keeps invalidating.
            if (this.mapFollower != null)
            {
                this.mapFollower.FollowSuspensionActive -= OnDrawingDependentItemChanged;
            }

            this.mapFollower = mapFollower;

            if (this.mapFollower != null)
            {
                this.mapFollower.FollowSuspensionActive += OnDrawingDependentItemChanged;
            }
        }

        private void OnRawPositionChanged(object sender, EventArgs e)
        {
            // While the timer runs, redraws are already being scheduled for smooth movement, so
            // every fix redraws at once without the distance filter.
            if (this.updateTimer.IsEnabled)
            {
                this.OnDrawingDependentItemChanged(sender, e);
                return;
            }

            // Redraws when the position becomes known, becomes unknown, or has moved at least
            // movementThreshold since the last redraw; && binds tighter than ||, so the first two
            // lines are the two transitions. movementThreshold is 0 until the first Draw, so
            // before that any change passes.
            if (navigationData.Position == EarthPosition.Unknown && lastPosition != EarthPosition.Unknown ||
                navigationData.Position != EarthPosition.Unknown && lastPosition == EarthPosition.Unknown ||
                GreatCircle.CalculateDistance(lastPosition, navigationData.Position) >= movementThreshold)
            {
                lastPosition = navigationData.Position;

                OnDrawingDependentItemChanged(sender, e); 
            }
        }

        protected internal override void OnAddedToMap()
        {
        }

        protected virtual void OnAircraftClick(EventArgs e)
        {
            if (AircraftClick != null)
            {
                AircraftClick(this, e);
            }
        }

        protected virtual void OnGetArrowBounds(GetFollowBoundsEventArgs e)
        {
            if (GetArrowBounds != null)
            {
                GetArrowBounds(this, e);
            }
        }

        protected virtual void OnSimulatorManipulated(EventArgs e)
        {
            if (SimulatorManipulated != null)
            {
                SimulatorManipulated(this, e);
            }
        }

        public override void TouchPanStarted(PointF startPoint)
        {
            // Reset first, so a pan that starts while Map is null is ignored by TouchPanMoved and
            // TouchPanStopped.
            draggingMode = 0;

            if (Map == null)
            {
                return;
            }

            draggingPositions.Clear();

            // The symbol takes priority over the trajectory tip when both are under the finger.
            if (((RectangleF)this.aircraftBounds).Contains(startPoint))
            {
                draggingMode = 1;
            }
            else if (PolygonUtilities.CalculateDistance(startPoint, this.trajectoryPoint) <= ScaledRendering.HitTestSize / 2)
            {
                draggingMode = 2;
            }

            draggingPosition = startPoint;
            Invalidate();
        }

        public override void TouchPanMoved(PointF untransformedCurrentPoint, PointF currentPoint, PointF delta, int numberOfTouches)
        {
            if (draggingMode == 0)
            {
                return;
            }

            // Skips events at an unchanged point so duplicates do not push older trail points out.
            if (currentPoint != draggingPosition)
            {
                draggingPosition = currentPoint;

                if (draggingMode == 1)
                {
                    draggingPositions.Add(draggingPosition);

                    // Keeps only the last 20 points so the heading follows the recent direction of
                    // the drag rather than where it began.
                    while (draggingPositions.Count > 20)
                    {
                        draggingPositions.RemoveAt(0);
                    }
                }

                Invalidate();
            }
        }

        public override void TouchPanStopped(PointF finalPoint, PointF delta, PointF velocity, int numberOfTouches)
        {
            if (draggingMode == 0)
            {
                return;
            }

            // Only a simulator can be moved; with no primary device the drag is abandoned and the
            // redraw discards the preview.
            GpsSimulator simulator = (GpsSimulator)gpsServices.PrimaryDevice;

            if (simulator == null)
            {
                draggingMode = 0;
                Invalidate();
                return;
            }

            if (draggingMode == 1)
            {
                // The last drag position, converted to world coordinates, becomes the new aircraft
                // position.
                EarthPosition newPosition = Map.Projection.LocalToWorldPlatform(draggingPosition);
                // The before and after notifications bracket the whole change of heading, altitude
                // and position.
                simulator.NotifyBeforeAircraftMove(null);

                if (draggingPositions.Count >= 2)
                {
                    // Adding the map rotation turns the screen angle of the trail into a world
                    // heading. With fewer than two trail points the heading is left unchanged.
                    simulator.Aircraft.Heading = (float)PolygonUtilities.GetAngleBetween(draggingPositions[0],
                        draggingPositions[draggingPositions.Count - 1]) + Map.Projection.Rotation;
                }

                // Fudge to avoid landing while taking off or off the table while landing
                bool onGround = simulator.Aircraft.Altitude < this.trip.DataSupply.GetTakeoffOrLandingElevation(simulator.Aircraft.Position) + 100;

                // Checked at the old position: within 100 of the takeoff or landing elevation
                // counts as on the ground. Setting altitude 0 before the move and the new site's
                // elevation after it keeps a grounded aircraft on the ground, instead of carrying
                // the old field's altitude to the new one.
                if (onGround)
                {
                    simulator.Aircraft.Altitude = 0f;
                }

                simulator.Aircraft.Position = newPosition;

                if (onGround)
                {
                    simulator.Aircraft.Altitude = (float)this.trip.DataSupply.GetTakeoffOrLandingElevation(newPosition);
                }

                simulator.NotifyAfterAircraftMove(null);

                // Remove any GPS smoothing!
                this.navigationData.Position = newPosition;
            }
            else if (draggingMode == 2)
            {
                // Heading runs from the aircraft's current screen position to the release point,
                // again corrected by the map rotation.
                simulator.Aircraft.Heading = (float)PolygonUtilities.GetAngleBetween(this.Map.Projection.WorldToLocalPlatform(this.navigationData.Position), finalPoint)
                    + this.Map.Projection.Rotation;

                double distanceDrawn = GreatCircle.CalculateDistance(this.navigationData.Position, this.Map.Projection.LocalToWorldPlatform(finalPoint));
                // The drag length is read as ten minutes of flight: a tenth of it per minute,
                // times 60 per hour, capped at 500. For example, a 20-unit drag gives 120. This
                // matches Draw, whose farthest trajectory point at 10 × (length / 10) lands on the
                // finger.
                simulator.Aircraft.Speed = Math.Min((float)(distanceDrawn / 10) * 60, 500);
                simulator.Aircraft.AdjustForWind = false;
            }

            // Raised only after the simulator was changed; abandoned drags return earlier.
            OnSimulatorManipulated(EventArgs.Empty);

            draggingMode = 0;
            Invalidate();
        }

        protected virtual void OnArrowClick(EventArgs e)
        {
            if (ArrowClick != null)
            {
                ArrowClick(this, e);
            }
        }

        public override void TouchTap(PointF point)
        {
            // The arrow is tested before the aircraft. Both rectangles are empty when not drawn,
            // and an empty rectangle contains no point, so a hidden arrow or an off-screen
            // aircraft never matches.
            if (arrowBounds.Contains(new System.Drawing.Point((int)Math.Round(point.X), (int)Math.Round(point.Y))))
            {
                OnArrowClick(EventArgs.Empty);
                return;
            }
            else if (this.HitTestAircraft(point))
            {
                this.OnAircraftClick(EventArgs.Empty);
                return;
            }

            // Taps on neither item pass to the base overlay.
            base.TouchTap(point);
        }

        public override bool WouldLikeGesture(MapGestureType type, PointF location, object data)
        {
            // Must agree with TouchTap and TouchPanStarted, so the overlay claims exactly the
            // gestures its handlers act on.
            if (type == MapGestureType.Tap)
            {
                if (arrowBounds.Contains(new System.Drawing.Point((int)Math.Round(location.X), (int)Math.Round(location.Y))))
                {
                    return true;
                }
                else if (this.HitTestAircraft(location))
                {
                    return true;
                }
            }
            else if (type == MapGestureType.Pan && gpsServices.PrimaryDevice is GpsSimulator)
            {
                // Pans are claimed only when the primary device is a simulator, the only case
                // where TouchPanStopped changes anything.
                if (aircraftBounds.Contains(new System.Drawing.Point((int)Math.Round(location.X), (int)Math.Round(location.Y))))
                {
                    return true;
                }
                else if (PolygonUtilities.CalculateDistance(this.trajectoryPoint, location) <= ScaledRendering.HitTestSize / 2)
                {
                    return true;
                }
            }

            return base.WouldLikeGesture(type, location, data);
        }

        private bool HitTestAircraft(PointF location)
        {
            // Tests a circle inscribed in the symbol square, with radius half its width, so the
            // square's corners do not count. For example, a 40-pixel symbol is hit within 20
            // pixels of its centre.
            if (aircraftBounds != Rectangle.Empty &&
                PolygonUtilities.CalculateDistance(
                    new PointF(aircraftBounds.X + aircraftBounds.Width / 2, aircraftBounds.Y + aircraftBounds.Height / 2),
                    location) <= (int)(aircraftBounds.Width * 0.5))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Every change source only invalidates; drawing and redraw scheduling both happen in Draw.
        /// </summary>
        private void OnDrawingDependentItemChanged(object sender, EventArgs e)
        {
            Invalidate();
        }

        protected internal override void Draw(OverlayRenderEventArgs e, DrawingContext context, FontCache mapFonts, bool printing)
        {
            var state = e.State as OverlayRenderSession;
            var clientBounds = e.Projection.GetClientBoundsInPlatformCoordinates();

            // 0.2mm should be a small enough movement to trigger an update based on current position
            float mmThreshold = ScaledRendering.MMPrecise(0.2f);

            // Ground distance spanned by 0.2 mm at the top-left corner of the view.
            // OnRawPositionChanged ignores moves shorter than this, because they would not visibly
            // shift the symbol.
            this.movementThreshold = GreatCircle.CalculateDistance(e.Projection.LocalToWorldPlatform(new PointF(clientBounds.X, clientBounds.Y)),
                e.Projection.LocalToWorldPlatform(new PointF(clientBounds.X + mmThreshold, clientBounds.Y)));

            // Cleared on each pass so hit tests match only what this pass draws.
            aircraftBounds = Rectangle.Empty;
            arrowBounds = Rectangle.Empty;

            // With no valid live position, the last logged position is drawn instead, and no
            // trajectory, arrow or timer is set up.
            if (!EarthPosition.IsValid(this.navigationData.Position))
            {
                this.DrawLastKnownAircraftPosition(e.Projection, e.Context);
                return;
            }

            // While the symbol is dragged it follows the finger; otherwise it is extrapolated
            // ahead of the last fix.
            EarthPosition aircraftPosition = draggingMode == 1 ?
                e.Projection.LocalToWorldPlatform(draggingPosition) :
                GetAdvancedPosition(this.navigationData);

            PointF localPosition = e.Projection.WorldToLocalPlatform(aircraftPosition);

            float track;

            // Track is a world angle: screen angles get the map rotation added here, and the
            // symbol is later drawn at track minus rotation.
            if (draggingMode == 1 && draggingPositions.Count >= 2)
            {
                track = (float)PolygonUtilities.GetAngleBetween(draggingPositions[0],
                    draggingPositions[draggingPositions.Count - 1]) + e.Projection.Rotation;
            }
            else if (draggingMode == 2)
            {
                track = (float)PolygonUtilities.GetAngleBetween(localPosition, draggingPosition) + e.Projection.Rotation;
            }
            else
            {
                track = this.navigationData.Track;
            }

            // Reset so a stale tip is not hit-tested when this pass draws no trajectory.
            this.trajectoryPoint = PointF.Empty;

            // A trajectory needs a known track, except during a tip drag, where the finger
            // supplies the direction.
            if (!float.IsNaN(this.navigationData.Track) || draggingMode == 2)
            {
                // durationAhead is the spacing unit; the points are placed at 2, 5 and 10 times
                // it.
                double durationAhead = double.NaN;

                if (draggingMode == 2)
                {
                    // A tenth of the drag length, so the 10× point lands on the finger.
                    durationAhead = GreatCircle.CalculateDistance(aircraftPosition,
                        e.Projection.LocalToWorldPlatform(this.draggingPosition)) / 10;
                }
                else if (this.options.TrajectoryDisplay == TrajectoryDisplayType.TimeAhead)
                {
                    // With Speed per hour, this is the distance flown in one minute, so the points
                    // mark 2, 5 and 10 minutes ahead. At a speed of 120 they lie 4, 10 and 20
                    // away; a NaN speed stays NaN and nothing is drawn.
                    durationAhead = this.navigationData.Speed / 60;
                }
                else if (this.options.TrajectoryDisplay == TrajectoryDisplayType.DistanceAhead)
                {
                    durationAhead = FormattingOptions.Default.ConvertDistanceBack(1d);
                }

                // A zero, negative or NaN spacing draws no trajectory; this covers a stationary
                // aircraft and a display type with no branch above.
                if (!double.IsNaN(durationAhead) && durationAhead > 0)
                {
                    PointF trajectoryPoint2 = e.Projection.WorldToLocalPlatform(RhumbLine.CalculatePosition(aircraftPosition,
                        track, durationAhead * 2));

                    PointF trajectoryPoint5 = e.Projection.WorldToLocalPlatform(RhumbLine.CalculatePosition(aircraftPosition,
                        track, durationAhead * 5));

                    PointF trajectoryPoint10 = e.Projection.WorldToLocalPlatform(RhumbLine.CalculatePosition(aircraftPosition,
                        track, durationAhead * 10));

                    float trajectoryWidth = ScaledRendering.MMPrecise(0.7f);

                    // On an instrument plate where the session suppresses drawing at this
                    // position, only the 2× point is drawn, with a thinner line.
                    if (state != null && PlateFilteringOptions.IsInstrumentPlate(state.OverlaidDocumentType) &&
                        state.ShouldSuppressDrawingAtPosition(aircraftPosition))
                    {
                        AircraftRendering.DrawTrajectoryPoints(context, this.options, localPosition,
                            new PointF[] { trajectoryPoint2 }, trajectoryWidth * 0.8f);

                        // trajectoryPoint becomes the last point drawn, which TouchPanStarted
                        // hit-tests to start a tip drag.
                        trajectoryPoint = trajectoryPoint2;
                    }

                    // Don't draw the third trajectory point if you're moving slowly
                    else if (!float.IsNaN(navigationData.Speed) && navigationData.Speed <= 15f)
                    {
                        // At a speed of 15 or less only two points are drawn; a NaN speed falls
                        // through to all three.
                        AircraftRendering.DrawTrajectoryPoints(context, this.options, localPosition,
                            new PointF[] { trajectoryPoint2, trajectoryPoint5 }, trajectoryWidth);

                        trajectoryPoint = trajectoryPoint5;
                    }

                    else
                    {
                        AircraftRendering.DrawTrajectoryPoints(context, this.options, localPosition,
                            new PointF[] { trajectoryPoint2, trajectoryPoint5, trajectoryPoint10 }, trajectoryWidth);

                        trajectoryPoint = trajectoryPoint10;
                    }
                }
            }

            // The symbol and its hit rectangle are produced only when the aircraft is inside the
            // client area; otherwise aircraftBounds stays empty.
            if (clientBounds.Contains(e.Projection.WorldToLocalPlatform(aircraftPosition)))
            {
                AircraftDisplayOptions effectiveOptions = this.options;

                AircraftSymbolType symbolType = this.trip.Aircraft.AirframeType;
                // The fast-jet symbol is shown only when enabled, otherwise the aeroplane symbol.
                // DrawLastKnownAircraftPosition applies the same rule.
                if (symbolType == AircraftSymbolType.FastJet && !effectiveOptions.EnableFastJetSymbol)
                {
                    symbolType = AircraftSymbolType.Aeroplane;
                }

                AircraftRendering.DrawPlanAircraft(context, symbolType,
                    effectiveOptions, localPosition, track - e.Projection.Rotation);

                // A square the size of the symbol, centred on it: it starts zero-sized at the
                // centre and is inflated by half the size in each direction.
                this.aircraftBounds = new Rectangle((int)Math.Round(localPosition.X), (int)Math.Round(localPosition.Y), 0, 0);
                this.aircraftBounds.Inflate((int)(ScaledRendering.MM(this.options.SymbolSizeMM) * 0.5),
                    (int)(ScaledRendering.MM(this.options.SymbolSizeMM) * 0.5));
            }

            if (this.Map != null)
            {
                // The args start as the rounded client bounds, which subscribers may narrow.
                GetFollowBoundsEventArgs args = new GetFollowBoundsEventArgs(Rectangle.Round(clientBounds));
                OnGetArrowBounds(args);

                RectangleF followBoundsF = (RectangleF)args.FollowBounds;
                // The arrow is drawn whenever the aircraft lies outside the follow area, even if
                // it is still on screen.
                if (!followBoundsF.Contains((float)(int)Math.Round(localPosition.X), (float)(int)Math.Round(localPosition.Y)))
                {
                    this.arrowBounds = DrawArrowToAircraft(context, e.Projection, followBoundsF, localPosition);
                }
            }

            // Disabled on every pass that gets this far; it stays off unless the block below
            // reschedules it.
            this.updateTimer.IsEnabled = false;

            if (EarthPosition.IsValid(navigationData.Position) && !float.IsNaN(navigationData.Speed) &&
                navigationData.Speed > 1f && !float.IsNaN(navigationData.Track))
            {
                // Where the fix would be one second later (Speed × 1/3600 hours), converted to
                // screen space to measure how far the symbol moves per second.
                EarthPosition nextGpsPosition = GreatCircle.CalculatePosition(navigationData.Position,
                    navigationData.Track, navigationData.Speed * ((1d / 60d) / 60d));

                float movement = PolygonUtilities.CalculateDistance(e.Projection.WorldToLocalPlatform(navigationData.Position),
                    e.Projection.WorldToLocalPlatform(nextGpsPosition));

                // Intermediate redraws are scheduled only if the symbol moves more than 0.2 mm per
                // second.
                if (movement > mmThreshold)
                {
                    // One update per 0.2 mm of movement per second, at most 4. For example, 0.5 mm
                    // per second gives ceil(2.5) = 3, so a redraw every 1/3 s.
                    var updatesRequired = Math.Min(Math.Ceiling(movement / mmThreshold), 4);

                    TimeSpan updateFrequency = TimeSpan.FromSeconds(1 / updatesRequired);
                    // Slots are counted from the fix time, so frames fall at fixed offsets after
                    // each fix.
                    DateTime nextUpdate = CalculateNextUpdateTime(navigationData.LastUpdated, updateFrequency);
                    TimeSpan timeToNextUpdate = nextUpdate - DateTime.UtcNow;

                    // GetAdvancedPosition extrapolates at most one second past the fix, so no
                    // frame is scheduled beyond that. For example, 1.2 s after the fix at 0.5 s
                    // spacing, the next slot is 1.5 s, which falls outside the window.
                    if (nextUpdate < navigationData.LastUpdated.AddSeconds(1))
                    {
                        // A 25 ms floor keeps a slot that is now, or already past, from firing
                        // immediately.
                        if (timeToNextUpdate.TotalMilliseconds < 25)
                        {
                            timeToNextUpdate = TimeSpan.FromMilliseconds(25);
                        }

                        this.updateTimer.Interval = timeToNextUpdate;
                        this.updateTimer.IsEnabled = true;
                        return;
                    }
                    else
                    {
                        // Once past the window, the threshold drops to zero so the next raw fix
                        // redraws however short the move.
                        this.movementThreshold = 0;
                    }
                }
            }
        }

        private void DrawLastKnownAircraftPosition(PortableProjection projection, DrawingContext context)
        {
            // Draws from the current journey log; nothing is drawn without a log or a valid last
            // logged position.
            var recorder = journeyLogger.CurrentLog;

            if (recorder == null || !EarthPosition.IsValid(recorder.LastPosition))
            {
                return;
            }

            float lastKnownTrack = float.NaN;
            float lastKnownSpeed = float.NaN;
            // Walks snapshots from newest to oldest, overwriting track and speed with each non-NaN
            // value until both are known, so both may come from an older snapshot. For example,
            // newest track 90 with NaN speed, then track 80 with speed 100, gives track 80.
            for (int i = recorder.Snapshots.Count - 1; i >= 0; i--)
            {
                if (!float.IsNaN(recorder.Snapshots[i].TrackDegrees))
                {
                    lastKnownTrack = recorder.Snapshots[i].TrackDegrees;
                }

                if (!float.IsNaN(recorder.Snapshots[i].SpeedKnots))
                {
                    lastKnownSpeed = recorder.Snapshots[i].SpeedKnots;
                }

                if (!float.IsNaN(lastKnownTrack) && !float.IsNaN(lastKnownSpeed))
                {
                    break;
                }
            }

            // Speed serves only as a gate here: without both a logged track and a logged speed,
            // nothing is drawn.
            if (float.IsNaN(lastKnownTrack) || float.IsNaN(lastKnownSpeed))
            {
                return;
            }

            EarthPosition lastKnownPosition = recorder.LastPosition;

            // Ghost style: translucent black fill (alpha 92 of 255), no outline or shadow, and the
            // current symbol size.
            AircraftDisplayOptions effectiveOptions = new AircraftDisplayOptions()
            {
                ConstrainSize = false,
                SymbolSizeMM = this.options.SymbolSizeMM,
                FillColor = Color.FromArgb(92, 0, 0, 0),
                OutlineColor = Color.Transparent,
                SolidFill = true,
                ShadowDetails = RectangleF.Empty,
            };

            AircraftSymbolType symbolType = this.trip.Aircraft.AirframeType;
            if (symbolType == AircraftSymbolType.FastJet && !this.options.EnableFastJetSymbol)
            {
                symbolType = AircraftSymbolType.Aeroplane;
            }

            AircraftRendering.DrawPlanAircraft(context, symbolType,
                effectiveOptions, projection.WorldToLocalPlatform(lastKnownPosition),
                lastKnownTrack - projection.Rotation);

        }

        private static DateTime CalculateNextUpdateTime(DateTime lastUpdated, TimeSpan updateFrequency)
        {
            // Rounds elapsed time up to a multiple of updateFrequency counted from lastUpdated.
            // For example, 0.4 s elapsed at 0.25 s spacing gives ceil(1.6) = 2, so lastUpdated +
            // 0.5 s. An exact multiple returns the current moment, which the 25 ms floor in Draw
            // then covers.
            TimeSpan sinceLastUpdated = DateTime.UtcNow - lastUpdated;

            double nextUpdateSeconds = Math.Ceiling(sinceLastUpdated.TotalSeconds / updateFrequency.TotalSeconds) * updateFrequency.TotalSeconds;

            return lastUpdated + TimeSpan.FromSeconds(nextUpdateSeconds);
        }

        private static EarthPosition GetAdvancedPosition(NavigationData navigationData)
        {
            // No extrapolation without a valid position, a known track and a speed of at least 1.
            if (!EarthPosition.IsValid(navigationData.Position) || float.IsNaN(navigationData.Speed) || navigationData.Speed < 1f || float.IsNaN(navigationData.Track))
            {
                return navigationData.Position;
            }

            TimeSpan lastUpdated = DateTime.UtcNow - navigationData.LastUpdated;

            // Fixes 2 s old or more are shown where they are.
            if (lastUpdated.TotalSeconds >= 2f)
            {
                return navigationData.Position;
            }
            // Between 1 and 2 s the extrapolation is held at one second, so the symbol waits for
            // the next fix rather than running on. For example, at 120 and 0.5 s the position
            // advances 120 × 0.5 / 3600 ≈ 0.0167.
            if (lastUpdated.TotalSeconds > 1)
            {
                lastUpdated = TimeSpan.FromSeconds(1f);
            }

            return GreatCircle.CalculatePosition(navigationData.Position, navigationData.Track, navigationData.Speed * lastUpdated.TotalHours);
        }

        private Rectangle DrawArrowToAircraft(DrawingContext context, PortableProjection projection, RectangleF screenArea, PointF aircraftPosition)
        {
            // Stays empty, and no arrow is drawn, unless the line from the centre to the aircraft
            // crosses a side.
            Rectangle arrowBounds = Rectangle.Empty;

            PointF center = new System.Drawing.PointF(screenArea.X + screenArea.Width / 2,
                screenArea.Y + screenArea.Height / 2);

            // Corners in order around the rectangle; the loop pairs each corner with the previous
            // one, (0,3), (1,0), (2,1), (3,2), which covers all four sides.
            PointF[] edges = new PointF[]
            {
                new System.Drawing.PointF(screenArea.X, screenArea.Y),
                new System.Drawing.PointF(screenArea.Right, screenArea.Y),
                new System.Drawing.PointF(screenArea.Right, screenArea.Bottom),
                new System.Drawing.PointF(screenArea.X, screenArea.Bottom),
            };

            for (int i = 0, j = edges.Length - 1; i < edges.Length; j = i++)
            {
                PointF intersection;
                if (PolygonUtilities.DoLinesIntersect(edges[i], edges[j], center, aircraftPosition, out intersection))
                {
                    // The arrow goes on the first side the centre-to-aircraft segment crosses.
                    return DrawArrowToAircraft(context, projection, center, intersection, aircraftPosition);
                }
            }

            return arrowBounds;
        }

        private Rectangle DrawArrowToAircraft(DrawingContext context, PortableProjection projection, PointF centrePoint, PointF intersection, PointF aircraftPoint)
        {
            // Built in the arrowBounds field: it starts zero-sized at the tip and grows to enclose
            // every outline point below.
            arrowBounds = new System.Drawing.Rectangle((int)intersection.X, (int)intersection.Y, 0, 0);

            // Direction from the centre to the tip. The outline points lie around angle + 180,
            // back toward the centre, so the arrow points outward toward the aircraft.
            float angle = PolygonUtilities.GetAngleBetween(centrePoint, intersection);

            float arrowHeight = ScaledRendering.HitTestSize * 1.2f;

            // Seven points, with the tip at index 3, symmetric about angle + 180: 190 and 170, 200
            // and 160, and 225 and 135 mirror each other.
            PointF[] points = new PointF[]
            {
                PolygonUtilities.GetCirclePoint(intersection, arrowHeight, angle + 190),
                PolygonUtilities.GetCirclePoint(intersection, arrowHeight * 0.5, angle + 200),
                PolygonUtilities.GetCirclePoint(intersection, arrowHeight * 0.65, angle + 225),
                intersection,
                PolygonUtilities.GetCirclePoint(intersection, arrowHeight * 0.65, angle + 135),
                PolygonUtilities.GetCirclePoint(intersection, arrowHeight * 0.5, angle + 160),
                PolygonUtilities.GetCirclePoint(intersection, arrowHeight, angle + 170),
            };

            // Stroke widths scale with the arrow: the outline is 1/22 of its height, and the
            // hollow fill stroke is 2.5 times that.
            float arrowStrokeWidth = arrowHeight / 22.0f;
            PelroZoPen outline = new PelroZoPen(this.options.OutlineColor, arrowStrokeWidth);
            PelroZoPen fill = new PelroZoPen(this.options.FillColor, arrowStrokeWidth * 2.5f);

            // Non-solid options draw a wide stroke in the fill colour, solid ones a filled
            // polygon; the outline goes on top in both cases.
            if (!this.options.SolidFill)
            {
                context.DrawPolygon(points, null, fill);
            }
            else
            {
                context.DrawPolygon(points, new PelroZoSolidBrush(this.options.FillColor), null);
            }

            context.DrawPolygon(points, null, outline);

            // The union makes arrowBounds enclose all points, so TouchTap can hit-test the whole
            // arrow.
            foreach (PointF p in points)
            {
                arrowBounds = System.Drawing.Rectangle.Union(arrowBounds, new System.Drawing.Rectangle((int)p.X, (int)p.Y, 0, 0));
            }

            using (var font = FontSizing.CreateReadingFont(SdFontSize.Medium))
            {
                Size textSize;
                PointF textPosition;

                // If timed follow is active, draw the number of seconds onto the arrow
                if (this.mapFollower != null && this.mapFollower.IsFollowingEnabledButSuspended)
                {
                    // Following resumes 15 s after suspension. The countdown is rounded up, so 4.2
                    // s left shows 5, and nothing is shown once the time has passed.
                    TimeSpan durationUntilFollowResumption = this.mapFollower.FollowSuspendTime.AddSeconds(15) - DateTime.UtcNow;

                    if (durationUntilFollowResumption.TotalSeconds > 0)
                    {
                        int secondsUntilFollowResumption = (int)Math.Ceiling(durationUntilFollowResumption.TotalSeconds);

                        string countdownText = secondsUntilFollowResumption.ToString(CultureInfo.CurrentCulture);

                        textSize = context.MeasureText(countdownText, font);
                        // Placed 0.3 arrow heights back from the tip, inside the arrow body.
                        textPosition = PolygonUtilities.GetCirclePoint(intersection, arrowHeight * 0.3, angle + 180);

                        Rectangle textBoundsCount = new Rectangle((int)textPosition.X - textSize.Width / 2,
                            (int)textPosition.Y - textSize.Height / 2, textSize.Width, textSize.Height);

                        context.DrawText(countdownText, font, textBoundsCount, TextHAlign.Center, TextVAlign.Middle,
                            false, this.options.OutlineColor, ColorUtility.Transparent);
                    }
                }

                // Draw the distance to the aircraft, always
                string distanceText = FormattingOptions.Default.FormatDistance(GreatCircle.CalculateDistance(
                    projection.LocalToWorldPlatform(aircraftPoint), projection.LocalToWorldPlatform(intersection)));

                // The distance is measured in the world between the aircraft and the tip, that is,
                // from the edge of the follow area.
                textSize = context.MeasureText(distanceText, font);
                textPosition = PolygonUtilities.GetCirclePoint(intersection, arrowHeight * 1.2, angle + 180);

                // Shifts the label by half its width × sin(angle) and half its height ×
                // cos(angle). At an angle of 90 it moves left by half its width; at 0 it moves
                // down by half its height.
                textPosition.X -= (int)(Math.Sin(angle * ((float)Math.PI / 180f)) * textSize.Width * 0.5);
                textPosition.Y += (int)(Math.Cos(angle * ((float)Math.PI / 180f)) * textSize.Height * 0.5);

                Rectangle textBoundsDist = new Rectangle((int)textPosition.X - textSize.Width / 2,
                    (int)textPosition.Y - textSize.Height / 2, textSize.Width, textSize.Height);

                // Unlike the countdown, drawn over a fill-coloured background.
                context.DrawText(distanceText, font, textBoundsDist, TextHAlign.Center, TextVAlign.Middle, false,
                    this.options.OutlineColor, this.options.FillColor);

            }

            return arrowBounds;
        }
    }
}
