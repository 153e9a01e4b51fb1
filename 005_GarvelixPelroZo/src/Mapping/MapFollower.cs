using System;
using System.Drawing;
using System.Drawing.Drawing2D;

using Garvelix.Mapping;
using Garvelix.Aviation;
using Garvelix.PelroZo;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.Drawing;
using AircraftDisplayOptions = Garvelix.PelroZo.Drawing.AircraftDisplayOptions;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// Manages the moving of the map when following is enabled.
	/// </summary>
	class MapFollower
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="MapFollower"/> class.
		/// </summary>
		/// <param name="mapControl">The map control.</param>
		/// <param name="navigationData">The navigation data.</param>
		/// <param name="courseGuard">The course guard.</param>
		/// <param name="aircraftOptions">The aircraft options.</param>
		public MapFollower(MapView mapControl, NavigationData navigationData, CourseGuard courseGuard, SituationService situationService, AircraftDisplayOptions aircraftOptions, PlanningOptions planningOptions)
		{
			this.mapControl = mapControl;
			this.navigationData = navigationData;
			this.courseGuard = courseGuard;
			this.situationService = situationService;
			this.aircraftOptions = aircraftOptions;
			this.planningOptions = planningOptions;

			// The position monitor threshold is given as an expression rather than a literal; the
			// track monitor fires on changes of 2 degrees or more, and both feed the same handler.
			navigationData.GetPositionMonitor(5.0/20.0).ValueChanged += OnNavigationDataChanged;

			navigationData.GetTrackMonitor(2f).ValueChanged += OnNavigationDataChanged;
			courseGuard.CourseChanged += OnCourseChanged;
			situationService.SituationChanged += OnSituationChanged;
			mapControl.Resize += OnMapControlResized;
			mapControl.UserGesture += OnMapUserGesture;
			mapControl.UserZoomed += OnMapUserZoomed;
			aircraftOptions.OptionsChanged += OnAircraftOptionsChanged;

			// The return timer ends a suspension after FollowResumeSeconds; the tick timer raises
			// FollowSuspensionActive every second meanwhile so listeners can show the countdown.
			followReturnTimer = new IndependentTimer(TimeSpan.FromSeconds(FollowResumeSeconds));
			followReturnTimer.Tick += OnFollowReturnTimerTick;
			followTickTimer = new IndependentTimer(TimeSpan.FromSeconds(1));
			followTickTimer.Tick += OnFollowTickTimerTick;
		}

		void OnFollowTickTimerTick(object sender, EventArgs e)
		{
			OnFollowSuspensionActive(e);
		}

		/// <summary>
		/// Sets the preferred airfield autozooming will focus on.
		/// This is used for enroute flights in advance of departure.
		/// </summary>
		/// <param name="airfield">The airfield to focus on.</param>
		/// <param name="proximity">The distance from the airfield within which autozoom focuses on the airfield itself not on the positions between the airfield and the user.</param>
		public void SetFocusAirfield(Aerodrome airfield, double proximity)
		{
			// Re-assigning the same airfield and proximity is a no-op, so repeated calls from
			// position updates do not clear a user's autozoom suspension.
			if ((airfield != this.focusAirfield) || (proximity != this.focusAirfieldProximity))
			{
				this.focusAirfield = airfield;
				this.focusAirfieldProximity = proximity;
				this.autoZoomingSuspended = false;

				if (this.IsFollowingEnabledAndRunning)
				{
					this.MoveMap(Double.NaN);
				}
			}
		}

		#region Events

		/// <summary>
		/// Occurs when the Map Following logic determines that we should get the bounds of the followable area from the presenter.
		/// </summary>
		public event EventHandler<GetFollowBoundsEventArgs> GetFollowBounds;

		/// <summary>
		/// Raises the <see cref="GetFollowBounds"/> event.
		/// </summary>
		/// <param name="e">The <see cref="GetFollowBoundsEventArgs"/> instance containing the event data.</param>
		protected virtual void OnGetFollowBounds(GetFollowBoundsEventArgs e)
		{
			if (GetFollowBounds != null)
			{
				GetFollowBounds(this, e);
			}
		}

		/// <summary>
		/// Gets the aircraft display options.
		/// </summary>
		/// <value>The aircraft display options.</value>
		public AircraftDisplayOptions AircraftDisplayOptions
		{
			get { return aircraftOptions; }
		}

		void OnMapUserZoomed(object sender, EventArgs e)
		{
			if (this.IsAutoZoomEnabledAndRunning && this.autoZoomingActive)
			{
				// When the user zooms, we suspend autozoom until the situation changes in order to help
				// user to preserve his or her chosen map scale.  Without this, if the zoom is such that the user is not near
				// an airfield, user zooming will have not changed the map scale.
				this.autoZoomingSuspended = true;
			}
		}

		void OnMapUserGesture(object sender, MapGestureEventArgs e)
		{
			// PanEnd and PinchEnd are not listed, so the suspension countdown is restarted by a
			// start or a zoom step, not by finishing a pan.
			if (e.Type == MapGestureType.PanStart || e.Type == MapGestureType.PinchStart || e.Type == MapGestureType.ZoomStart || e.Type == MapGestureType.ZoomEnd)
			{
				this.SuspendFollowing();
			}
		}

		void OnCourseChanged(object sender, EventArgs e)
		{
			if (this.IsFollowingEnabledAndRunning && (this.aircraftOptions.MapFollowMode == MapFollowMode.FollowCourseUp))
			{
				this.MoveMap(Double.NaN);
			}
		}

		void OnSituationChanged(object sender, EventArgs e)
		{
			// Any situation change clears a user-zoom suspension, so autozoom takes over again on
			// take-off or landing.
			this.autoZoomingSuspended = false;

			if (this.FollowEnabled)
			{
				if (this.IsAutoZoomEnabledAndRunning)
				{
					this.MoveMap(Double.NaN);
				}
				else if (this.situationService.Situation == FlightSituation.Stopped)
				{
					// Centre on the airfield without changing the map scale.
					this.MoveMap(Double.NaN);
				}
				else
				{
					// While not stopped and without autozoom, the planned preferred scale is
					// forced so the map returns to the flight scale after a situation change.
					this.MoveMap(this.planningOptions.PreferredMapScale);
				}
			}
		}

		void OnAircraftOptionsChanged(object sender, EventArgs e)
		{
			this.autoZoomingSuspended = false;

			if (!this.SuppressProjectionReset)
			{
				if (this.FollowEnabled)
				{
					this.ResumeFollowing();
				}
				else
				{
					// With following off, a change of options snaps the map back to north-up
					// around its current centre, keeping the scale.
					this.SetRotationAndCentrePosition(0, this.mapControl.EffectiveProjection.CentrePoint, Double.NaN);
				}
			}
		}

		void OnMapControlResized(object sender, EventArgs e)
		{
			if (this.IsFollowingEnabledAndRunning)
			{
				this.MoveMap(Double.NaN);
			}
		}

		void OnNavigationDataChanged(object sender, EventArgs e)
		{
			if (this.IsFollowingEnabledAndRunning)
			{
				this.MoveMapIfNecessary();
			}
		}

		/// <summary>
		/// Raises the <see cref="FollowSuspensionActive"/> event.
		/// </summary>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		protected virtual void OnFollowSuspensionActive(EventArgs e)
		{
			if (this.FollowSuspensionActive != null)
			{
				this.FollowSuspensionActive(this, e);
			}
		}

		/// <summary>
		/// Occurs when the <see cref="MapFollower"/> has been suspended and the relevant <see cref="IndependentTimer"/> fires.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1711:IdentifiersShouldNotHaveIncorrectSuffix", Justification="This naming convention is consistent with the presentation of all other Tick events in SkyDemon.")]
		public event EventHandler FollowSuspensionActive;

		#endregion

		internal bool SuppressProjectionReset
		{
			get { return this.suppressProjectionReset; }
			set { this.suppressProjectionReset = value; }
		}

		void OnFollowReturnTimerTick(object sender, EventArgs e)
		{
			// Both timers are stopped first so the per-second tick does not keep firing after the
			// suspension has ended.
			this.followReturnTimer.IsEnabled = false;
			this.followTickTimer.IsEnabled = false;

			if (this.FollowEnabled)
			{
				this.ResumeFollowing();
			}
		}

		/// <summary>
		/// Gets a value indicating whether this <see cref="MapFollower"/> is both follow-enabled and not suspended.
		/// In other words, it will currently cause the map image to move whenever the aircraft moves.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if following is enabled and not suspended; otherwise, <c>false</c>.
		/// </value>
        public bool IsFollowingEnabledAndRunning
        {
            get { return this.FollowEnabled && !this.followingSuspended; }
        }

		/// <summary>
		/// Gets a value indicating whether this <see cref="MapFollower"/> is follow-enabled but suspended.
		/// See <see cref="MapFollower.IsFollowingEnabledAndRunning"/> for an explanation of what this means.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if following enabled but suspended; otherwise, <c>false</c>.
		/// </value>
		public bool IsFollowingEnabledButSuspended
		{
			get { return this.FollowEnabled && this.followingSuspended; }
		}

		/// <summary>
		/// Gets a value indicating whether autozoom is both enabled and not suspended.
		/// In other words, it will cause the map image to move until scale don't fit.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if autozoom is enabled and not suspended; otherwise, <c>false</c>.
		/// </value>
        public bool IsAutoZoomEnabledAndRunning
        {
            get { return this.AutoZoomEnabled && !this.autoZoomingSuspended; }
        }

		/// <summary>
		/// Gets a value indicating whether this autozoom is both enabled and suspended.
		/// See <see cref="MapFollower.IsAutoZoomEnabledAndRunning"/> for an explanation of what this means.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if autozoom enabled and not suspended; otherwise, <c>false</c>.
		/// </value>
        public bool IsAutoZoomEnabledButSuspended
        {
            get { return this.AutoZoomEnabled && this.autoZoomingSuspended; }
        }

		/// <summary>
		/// Resumes autozooming suspended after a user zoom event.
		/// </summary>
		public void ResumeAutoZoom()
		{
			if (this.autoZoomingSuspended)
			{
				this.autoZoomingSuspended = false;

				if (this.IsAutoZoomEnabledAndRunning)
				{
					this.MoveMap(Double.NaN);
				}
			}
		}

		/// <summary>
		/// Notifies the <see cref="MapFollower"/> that the follow-area bounds have changed.
		/// Not to be confused with the warning zone; the follow area bounds are (essentially)
		/// the inner edge of the warning zone.
		/// </summary>
		public void NotifyFollowBoundsChanged()
		{
			this.ResumeFollowing();
		}

		/// <summary>
		/// Notifies the <see cref="MapFollower"/> that the user has manipulate the
		/// location of a simulated airplane by taking direct control of it.
		/// The effect of this is to immediately re-centre the map.
		/// </summary>
		public void NotifySimulatedAircraftManipulated()
		{
			this.ResumeFollowing();
		}

		/// <summary>
		/// Resumes following if it was previously suspended, and restores the
		/// map centre if following is enabled; otherwise it sets the map orientation
		/// to North-up with no rotation.
		/// </summary>
        public void ResumeFollowing()
		{
			this.ResumeFollowing(Double.NaN);
		}

		/// <summary>
		/// Notifies the <see cref="MapFollower"/> that the user has made a request to zoom the map.
		/// </summary>
		public void UserRequestedZoom(double scale)
		{
			if (this.IsAutoZoomEnabledAndRunning && this.autoZoomingActive)
			{
				// When the user zooms, we suspend autozoom until the situation changes in order to help
				// user to preserve his or her chosen map scale.  Without this, if the zoom is such that the user is not near
				// an airfield, user zooming will have not changed the map scale.
				this.autoZoomingSuspended = true;
			}

			// ResumeFollowing returns false when following is disabled or there is no position or
			// track; the zoom is then applied directly, keeping the current centre.
			if (!this.ResumeFollowing(scale))
			{
				MercatorProjection projection = this.mapControl.Projection.Clone();
				projection.Scale = scale;

				this.mapControl.AnimateTo(projection, 300);
			}
		}

		private bool ResumeFollowing(double scale)
		{
			if (this.FollowEnabled)
			{
				// Returns whether the map was moved; false means following is off or MoveMap had
				// no usable data.
				this.followingSuspended = false;
				this.followReturnTimer.IsEnabled = false;
				this.followTickTimer.IsEnabled = false;
				return this.MoveMap(scale);
			}

			return false;
		}

		/// <summary>
		/// Suspends following (if follow-enabled) for some period of time,
		/// after which the following should resume automatically.
		/// </summary>
		public void SuspendFollowing()
		{
			if (this.FollowEnabled)
			{
				this.followingSuspended = true;
				// Disabling before enabling restarts the countdown, so each new gesture gives a
				// fresh FollowResumeSeconds interval.
				this.followReturnTimer.IsEnabled = false;
				this.followReturnTimer.IsEnabled = true;
				this.followTickTimer.IsEnabled = false;
				this.followTickTimer.IsEnabled = true;
				this.followSuspendTime = DateTime.UtcNow;
				this.OnFollowSuspensionActive(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Gets the time at which followin was suspended.
		/// </summary>
		/// <value>The follow suspend time.</value>
		public DateTime FollowSuspendTime
		{
			get { return this.followSuspendTime; }
		}

		/// <summary>
		/// Convenience property for testing if following is enabled by the user,
		/// where values are stored in Aircraft options model.
		/// </summary>
		/// <value><c>true</c> if follow enabled; otherwise, <c>false</c>.</value>
		private bool FollowEnabled
		{
			get { return this.aircraftOptions.FollowEnabled; }
			set { this.aircraftOptions.FollowEnabled = value; }
		}

		/// <summary>
		/// Convenience property for testing if autozoom is enabled by the user,
		/// where values are stored in Aircraft options model.
		/// </summary>
		/// <value><c>true</c> if autozoom enabled; otherwise, <c>false</c>.</value>
		private bool AutoZoomEnabled
		{
			// Autozoom also needs a focus airfield and the Flying situation; with either missing
			// the user's option alone has no effect.
			get { return this.aircraftOptions.AutoZoom && (this.focusAirfield != null) && (this.situationService.Situation == FlightSituation.Flying); }
		}

		/// <summary>
		/// Retrieves the follow bounds rectangle from the current projection of the mapping control.
		/// </summary>
		/// <returns></returns>
		private Rectangle GetFollowBoundsCore()
		{
			return this.GetFollowBoundsCore(this.mapControl.EffectiveProjection);
		}

		/// <summary>
		/// Retrieves the follow bounds rectangle from the specified projection.
		/// </summary>
		/// <returns></returns>
		private Rectangle GetFollowBoundsCore(MercatorProjection projection)
		{
			// The presenter may shrink FollowBounds in the handler; with no handler the whole
			// client area in world coordinates is returned unchanged.
			GetFollowBoundsEventArgs e = new GetFollowBoundsEventArgs(Rectangle.Round(projection.GetClientBoundsInWorldCoordinates()));
			this.OnGetFollowBounds(e);
			return e.FollowBounds;
		}

		/// <summary>
		/// Retrieves followable area as a polygon from the specified projection.
		/// </summary>
		/// <param name="projection"></param>
		/// <returns></returns>
		private PointF[] GetFollowPolygonCore(MercatorProjection projection, float margin)
		{
			// The margin narrows both sides and the top but leaves the bottom edge, e.g. a 400x300
			// client with margin 20 becomes X 20, Y 20, 360x280.
			Rectangle bounds = Rectangle.Round(projection.ClientBounds);
			bounds.Inflate(-(int)margin, 0);
			bounds.Y += (int)margin;
			bounds.Height -= (int)margin;

			GetFollowBoundsEventArgs e = new GetFollowBoundsEventArgs(bounds);
			this.OnGetFollowBounds(e);

			Rectangle followBounds = e.FollowBounds;

			// Corners are round-tripped through world coordinates so the polygon follows the
			// projection's rotation, giving a rotated quadrilateral rather than an axis-aligned
			// box.
			return new PointF[] 
			{ 
				projection.WorldToLocalCore(projection.LocalToWorld(new PointF(followBounds.X, followBounds.Y))),
				projection.WorldToLocalCore(projection.LocalToWorld(new PointF(followBounds.Right, followBounds.Y))),
				projection.WorldToLocalCore(projection.LocalToWorld(new PointF(followBounds.Right, followBounds.Bottom))),
				projection.WorldToLocalCore(projection.LocalToWorld(new PointF(followBounds.X, followBounds.Bottom))) 
			};
		}

		/// <summary>
		/// Determines if the specified position in the current projection of the mapping control represents a movement of the
		/// aircraft sufficient so as to justify a re-centring of the map.
		/// </summary>
		/// <param name="originalPositionCore">The last cached position of the aircraft in the mapping control.</param>
		/// <param name="newPositionCore">The new position of the aircraft in the mapping control.</param>
		/// <returns>
		/// 	<c>true</c> if the aircraft has moved sufficiently that a re-center is now warranted; otherwise, <c>false</c>.
		/// </returns>
		private bool AircraftHasMovedSufficiently(PointF originalPositionCore, PointF newPositionCore)
		{
			// The threshold is the smaller of a quarter of the follow area's short side and 15 mm,
			// e.g. a 200-pixel-high area gives at most 50 pixels.
			Rectangle followBoundsCore = this.GetFollowBoundsCore();

			// We're going to define a minimum distance.
			float calculatedMinMoveDistance = Math.Min(followBoundsCore.Width, followBoundsCore.Height) * 0.25f;

			// ...but in any event, some distance should have elapsed.
			calculatedMinMoveDistance = Math.Min(calculatedMinMoveDistance, ScaledRendering.MM(15.0f));

			// Measure the movement.
			if (PolygonUtilities.CalculateDistance(originalPositionCore, newPositionCore) >= calculatedMinMoveDistance)
				return true;

			// If a minimum distance hasn't been travelled, but nonetheless the position of the manipulated point
			// in client rectangle has crossed the follow boundary, we register "movement sufficient".
			if (!followBoundsCore.Contains(Point.Round(newPositionCore)))
				return true;

			return false;
		}

		/// <summary>
		/// Checks the time since navigation data last updated and determines whether we should move the map.
		/// </summary>
		private void MoveMapIfNecessary()
		{
			this.MoveMapIfNecessary(double.NaN);
		}

		/// <summary>
		/// Checks the time since navigation data last updated and determines whether we should move the map.
		/// </summary>
		private void MoveMapIfNecessary(double scale)
		{
			// Short circuit if we're missing data items...
			if ((this.navigationData.Position == EarthPosition.Unknown) || (Double.IsNaN(this.navigationData.Track)))
				return;

			// Figure out if the aircraft has moved "sufficiently" for us to consider moving the map.
			bool aircraftHasMovedSufficiently = (this.lastFollowPosition != InvalidPoint) &&
				!this.AircraftHasMovedSufficiently(this.lastFollowPosition, this.mapControl.EffectiveProjection.WorldToLocalCore(this.navigationData.Position));

			// Figure out if the aircraft has turned "sufficiently" for us to consider moving the map
			bool trackHasChangedSufficiently;
			// As with the position flag, trackHasChangedSufficiently is true when the angles are
			// still close, meaning no turn worth redrawing for.
			if (this.aircraftOptions.MapFollowMode == MapFollowMode.FollowNorthUp)
				trackHasChangedSufficiently = (!float.IsNaN(this.lastFollowTrack) &&
					BearingUtilities.AreAnglesClose(this.lastFollowTrack, this.navigationData.Track, this.aircraftOptions.UpdateHeadingChangeDegrees));
			else if (this.aircraftOptions.MapFollowMode == MapFollowMode.FollowHeadingUp)
				trackHasChangedSufficiently = BearingUtilities.AreAnglesClose(this.mapControl.EffectiveProjection.Rotation, this.navigationData.Track, this.aircraftOptions.UpdateHeadingChangeDegrees);
			else
				trackHasChangedSufficiently = BearingUtilities.AreAnglesClose(this.mapControl.EffectiveProjection.Rotation, (this.courseGuard.Course != null) ? this.courseGuard.Course.Track : 0, 1);

			// Short circuit the actual processing of moving the map if nothing "interesting" happened with respect to location or track
			if ((aircraftHasMovedSufficiently) && (trackHasChangedSufficiently))
				return;

			// Reached when either the position or the orientation has changed enough.
			this.MoveMap(scale);
		}

		private bool MoveMap(double scale)
		{
			// Short circuit if we're missing data items...
			if ((this.navigationData.Position == EarthPosition.Unknown) || (Double.IsNaN(this.navigationData.Track)))
				return false;

			// Do the map moving, as appropriate to the orientation and situation.
			if (this.aircraftOptions.MapFollowMode == MapFollowMode.FollowNorthUp)
			{
				this.MoveMapForNorthUp(scale);

				// Cache the last track at which we moved the map (this is used in determining whether an update is "sufficient" via the
				// aircraftOptions.UpdateHeadingChangeDegrees test when track-up orientation is selected.
				this.lastFollowTrack = this.navigationData.Track;
			}
			else if ((this.aircraftOptions.MapFollowMode == MapFollowMode.FollowHeadingUp) || (this.aircraftOptions.MapFollowMode == MapFollowMode.FollowCourseUp))
				this.MoveMapForTrackUp(scale);

			// Cache the last position at which we moved the map (this is used in determining whether an update is "sufficient" via the
			// AircraftHasMovedSufficiently test).
			this.lastFollowPosition = this.mapControl.EffectiveProjection.WorldToLocalCore(this.navigationData.Position);

			return true;
		}

		private void MoveMapForTrackUp(double scale)
		{
			Rectangle followBoundsCore = this.GetFollowBoundsCore();

			// Calculate the offset amount; where a value of 0 means we want the potition to be in the center of the window and
			// 1 means we want it to be at the bottom (well: 1 means we want it to be off the bottom, but it is limited)
			float offsetDistance = followBoundsCore.Bottom - (followBoundsCore.Y + followBoundsCore.Height / 2) - ScaledRendering.MM(this.aircraftOptions.SymbolSizeMM);

			// If we are at destination...
			if (this.situationService.Situation != FlightSituation.Flying) offsetDistance = 0;

			// Determine the orientation.
			float rotation;
			if (this.aircraftOptions.MapFollowMode == MapFollowMode.FollowHeadingUp)
				rotation = this.navigationData.Track;
			else if (this.courseGuard.Course != null)
				rotation = (float)this.courseGuard.Course.Track;
			else
				rotation = 0;

			MercatorProjection projection = null;
			
			// Auto-zooming
			if (Double.IsNaN(scale) && this.IsAutoZoomEnabledAndRunning)
			{
				// First determine if the position of the air field and the aircraft overlap the minimum follow bounds
				bool nearField = this.AreWeNearAirfield(this.focusAirfield, this.navigationData.Position);

				// (A suitably-large buffer for the lat-long computation we're going to do)
				float followableBoundsMarginCore = Math.Min(ScaledRendering.MM(20.0f), Math.Min(followBoundsCore.Width, followBoundsCore.Height) * 0.2f);

				EarthPosition middle = new EarthPosition((this.focusAirfield.Position.LongitudeInDegrees + this.navigationData.Position.LongitudeInDegrees) / 2, (this.focusAirfield.Position.LatitudeInDegrees + this.navigationData.Position.LatitudeInDegrees) / 2);

				// Scales are tried from the preferred scale downward; the last candidate that fits
				// wins, so the most zoomed-in scale down to 50000 is kept.
				for (int tryScale = (int)this.planningOptions.PreferredMapScale; tryScale >= 50000; tryScale = this.ReduceTryScale(tryScale))
				{
					if (nearField)
					{
						// Near the field the view centres on the midpoint of the aircraft and the
						// airfield, with no forward offset, so both stay visible.
						MercatorProjection candidateProjection = this.CreateProjectionForTrackUp(tryScale, middle, rotation, 0);

						PointF navigationCandidate = candidateProjection.WorldToLocalCore(this.navigationData.Position);
						PointF airfieldCandidate = candidateProjection.WorldToLocalCore(this.focusAirfield.Position);

						PointF[] followableAreaCandidate = this.GetFollowPolygonCore(candidateProjection, followableBoundsMarginCore);

						// If the bounds overlap the follow area, we have a suitable zoom...
						if (PolygonUtilities.PointInPolygon(followableAreaCandidate, navigationCandidate) &&
							PolygonUtilities.PointInPolygon(followableAreaCandidate, airfieldCandidate))
							projection = candidateProjection;
					}
					else
					{
						// Away from the field the aircraft stays at its offset position and the
						// airfield alone must fit inside the inset follow polygon.
						MercatorProjection candidateProjection = this.CreateProjectionForTrackUp(tryScale, this.navigationData.Position, rotation, offsetDistance);

						PointF airfieldCandidate = candidateProjection.WorldToLocalCore(this.focusAirfield.Position);

						// If the bounds overlap the follow area, we have a suitable zoom...
						if (PolygonUtilities.PointInPolygon(this.GetFollowPolygonCore(candidateProjection, followableBoundsMarginCore), airfieldCandidate))
							projection = candidateProjection;
					}
				}

				// If we found an acceptable zoom, we mark that we have zoomed on purpose.
				if (projection != null)
				{
					this.autoZoomingActive = true;
				}
				else
				{
					// If we have NOT found a suitable zoom, we check if we zoomed on purpose before.
					// This is to accomodate the fact that the user may have taken control of the zoom during this flight.
					if (this.autoZoomingActive)
					{
						// We reset our own zoom to whatever the flight preferred one was.
						this.autoZoomingActive = false;
						// Autozoom found no fitting scale after previously zooming, so the
						// preferred flight scale is restored once; later calls fall through to
						// plain following at the current scale.
						projection = this.CreateProjectionForTrackUp(this.planningOptions.PreferredMapScale, this.navigationData.Position, rotation, offsetDistance);
					}
				}
			}

			// Otherwise, we are simply doing standard following.
			if (projection == null)
				projection = this.CreateProjectionForTrackUp(scale, this.navigationData.Position, rotation, offsetDistance);

			// Make the required projection.
			this.SetRotationAndCentrePosition(projection.Rotation, projection.CentrePoint, projection.Scale);
		}

		private MercatorProjection CreateProjectionForTrackUp(double scale, EarthPosition position, float rotation, float offsetDistance)
		{
			MercatorProjection projection = this.CreateProjectionWithPositionInMiddle(scale, position, rotation);
			// The scale is reapplied after changing PixelOffset, following the same re-set pattern
			// used in CreateProjectionWithPositionInMiddle.
			scale = projection.Scale;

			projection.PixelOffset = new PointF(projection.PixelOffset.X, projection.PixelOffset.Y + offsetDistance);
			projection.Scale = scale;

			return projection;
		}

		private void MoveMapForNorthUp(double scale)
		{
			float heading = this.navigationData.Track;
			// In flight the aircraft is pushed away from the centre opposite its track so more map
			// lies ahead; on the ground it is centred.
			float offsetAmount = (this.situationService.Situation == FlightSituation.Flying) ? 1.0f : 0;

			MercatorProjection projection = null;

			// Auto-zooming.
			if (Double.IsNaN(scale) && this.IsAutoZoomEnabledAndRunning)
			{
				// First determine if the position of the air field and the aircraft overlap the minimum follow bounds
				bool nearField = this.AreWeNearAirfield(this.focusAirfield, this.navigationData.Position);

				// (A suitably-large buffer for the lat-long computation we're going to do)
				Rectangle followBoundsCore = this.GetFollowBoundsCore();
				float followableBoundsMarginCore = Math.Min(ScaledRendering.MM(20.0f), Math.Min(followBoundsCore.Width, followBoundsCore.Height) * 0.2f);

				EarthPosition middle = new EarthPosition((this.focusAirfield.Position.LongitudeInDegrees + this.navigationData.Position.LongitudeInDegrees) / 2.0, (this.focusAirfield.Position.LatitudeInDegrees + this.navigationData.Position.LatitudeInDegrees) / 2.0);

				MercatorProjection baseProjection = this.mapControl.EffectiveProjection.Clone();

				for (int tryScale = (int)this.planningOptions.PreferredMapScale; tryScale >= 50000; tryScale = this.ReduceTryScale(tryScale))
				{
					baseProjection.Scale = tryScale;

					if (nearField)
					{
						MercatorProjection candidateProjection = this.CreateProjectionForNorthUp(tryScale, middle, heading, offsetAmount, 0);

						PointF navigationCandidate = candidateProjection.WorldToLocalCore(this.navigationData.Position);
						PointF airfieldCandidate = candidateProjection.WorldToLocalCore(this.focusAirfield.Position);

						RectangleF followableAreaCandidate = this.GetFollowBoundsCore(candidateProjection);
						// The follow rectangle is shrunk by the margin on every side so the
						// aircraft and airfield stay clear of the edges.
						followableAreaCandidate.Inflate(-followableBoundsMarginCore, -followableBoundsMarginCore);

						// If the bounds overlap the follow area, we have a suitable zoom...
						if (followableAreaCandidate.Contains(navigationCandidate) && followableAreaCandidate.Contains(airfieldCandidate))
							projection = candidateProjection;
					}
					else
					{
						// Single.MaxValue imposes no cap on the offset, unlike the near-field
						// candidate, whose cap of 0 removes the offset.
						MercatorProjection candidateProjection = this.CreateProjectionForNorthUp(tryScale, this.navigationData.Position, heading, offsetAmount, Single.MaxValue);

						PointF airfieldCandidate = candidateProjection.WorldToLocalCore(this.focusAirfield.Position);

						RectangleF followableAreaCandidate = this.GetFollowBoundsCore(candidateProjection);
						followableAreaCandidate.Inflate(-followableBoundsMarginCore, -followableBoundsMarginCore);

						// If the airfield overlaps the follow area, we have a suitable zoom...
						if (followableAreaCandidate.Contains(airfieldCandidate))
							projection = candidateProjection;
					}
				}

				// If we found an acceptable zoom, we mark that we have zoomed on purpose.
				if (projection != null)
				{
					this.autoZoomingActive = true;
				}
				else
				{
					// If we have NOT found a suitable zoom, we check if we zoomed on purpose before.
					// This is to accomodate the fact that the user may have taken control of the zoom during this flight.
					if (this.autoZoomingActive)
					{
						// We reset our own zoom to whatever the flight preferred one was.
						this.autoZoomingActive = false;
						projection = this.CreateProjectionForNorthUp(this.planningOptions.PreferredMapScale, this.navigationData.Position, heading, offsetAmount, Single.MaxValue);
					}
				}
			}

			// This flag is true if and only if an autozoom has not taken place by which we should show the airport...
			if (projection == null)
			{
				projection = this.CreateProjectionForNorthUp(scale, this.navigationData.Position, heading, offsetAmount, Single.MaxValue);
			}

			// Make the required projection.
			this.SetRotationAndCentrePosition(0, projection.CentrePoint, projection.Scale);
		}

		private MercatorProjection CreateProjectionForNorthUp(double scale, EarthPosition position, float heading, float offsetAmount, float maxOffsetAmount)
		{
			MercatorProjection projection = this.CreateProjectionWithPositionInMiddle(scale, position, 0);
			scale = projection.Scale;

			Rectangle followBoundsCore = this.GetFollowBoundsCore();

			// Offset radius is 37.5% of the follow area per axis, e.g. 400x300 pixels gives an
			// ellipse of radii 150 and 112.5 at offsetAmount 1.
			float offsetX = Math.Min(followBoundsCore.Width * 0.75f / 2 * offsetAmount, maxOffsetAmount);
			float offsetY = Math.Min(followBoundsCore.Height * 0.75f / 2 * offsetAmount, maxOffsetAmount); 

			PointF center = new PointF(0, 0);
			PointF offsetToPosition = PolygonUtilities.GetCirclePoint(center, offsetX, offsetY, heading);
			offsetToPosition = Point.Round(offsetToPosition);

			projection.PixelOffset = new PointF(projection.PixelOffset.X - offsetToPosition.X, projection.PixelOffset.Y - offsetToPosition.Y);
			projection.Scale = scale;

			return projection;
		}

		private MercatorProjection CreateProjectionWithPositionInMiddle(double scale, EarthPosition position, float rotation)
		{
			Rectangle mapControlRect = Rectangle.Round(this.mapControl.EffectiveProjection.GetClientBoundsInWorldCoordinates());
			Rectangle displayBoundsCore = this.GetFollowBoundsCore();	// Aligned with the follow bounds so that the aircraft is in the middle of the display area.

			MercatorProjection projection = this.mapControl.EffectiveProjection.Clone();
			projection.Rotation = rotation;
			projection.CentrePoint = position;
			projection.Scale = Double.IsNaN(scale) ? this.mapControl.EffectiveProjection.Scale : scale;

			// The difference between the client centre and the follow-bounds centre shifts the
			// aircraft to the middle of the follow area rather than of the whole control.
			PointF projectionCenter = new PointF(mapControlRect.X + mapControlRect.Width / 2, mapControlRect.Y + mapControlRect.Height / 2);
			PointF boundsCenter = new PointF(displayBoundsCore.X + displayBoundsCore.Width / 2, displayBoundsCore.Y + displayBoundsCore.Height / 2);
			PointF centerOffset = new PointF(boundsCenter.X - projectionCenter.X, boundsCenter.Y - projectionCenter.Y);

			projection.PixelOffset = new PointF(projection.PixelOffset.X + centerOffset.X, projection.PixelOffset.Y + centerOffset.Y);

			// This is needed after update of the PixelOffset (twice) is necessary to accomdate the fact that we are not using AnimateTo
			projection.Scale = Double.IsNaN(scale) ? this.mapControl.EffectiveProjection.Scale : scale;

			return projection;
		}

		private int ReduceTryScale(int tryScale)
		{
			// Each step cuts by 10% and rounds down to a multiple of 10000, e.g. 250000 to 220000
			// to 190000, so the loop always ends below 50000.
			tryScale = (int)((float)tryScale * 0.9f);
			tryScale = (tryScale / 10000) * 10000;
			return tryScale;
		}

		/// <summary>
		/// Sets the orientation and centre position to the specified values, using the mapping control's animation feature.
		/// </summary>
		/// <param name="rotation">The orientation.</param>
		/// <param name="centrePosition">The new centre position.</param>
		private void SetRotationAndCentrePosition(float rotation, EarthPosition centrePosition, double scale)
		{
			MercatorProjection projection = this.mapControl.EffectiveProjection.Clone();
			projection.Rotation = rotation;
			projection.CentrePoint = centrePosition;
			if (!Double.IsNaN(scale))
				projection.Scale = scale;

			this.mapControl.AnimateTo(projection, 500);
		}

		private void SetRotationAndPixelOffset(float rotation, PointF pixelOffset, double scale)
		{
			MercatorProjection projection = this.mapControl.EffectiveProjection.Clone();
			projection.Rotation = rotation;

			if (!Double.IsNaN(scale))
				projection.Scale = scale;

			projection.PixelOffset = pixelOffset;

			this.mapControl.AnimateTo(projection, 500);
		}

		public bool AreWeNearAirfield(Aerodrome airfield, EarthPosition position)
		{
			return AreWeNearAirfield(airfield, position, this.focusAirfieldProximity);
		}

		public static bool AreWeNearAirfield(Aerodrome airfield, EarthPosition position, double proximity)
		{
			// Near means inside the airfield clipping region grown by half a nautical mile, or
			// within proximity of its reference point, in the units GreatCircle.CalculateDistance
			// returns.
			SphereRegion bounds = airfield.AreaClippingRegion;
			bounds = bounds.InflateNauticalMiles(0.5);

			if (bounds.Contains(position))
				return true;

			if (GreatCircle.CalculateDistance(airfield.Position, position) <= proximity)
				return true;

			return false;
		}

		/// <summary>
		/// Retrieves the minimum amount of time which must elapse
		/// after making a map centering or zooming adjustment before
		/// another automatic adjustment is made.
		/// </summary>
		public const int FollowResumeSeconds = 15;

		/// <summary>
		/// A position marking that no follow position has been cached.
		/// </summary>
		private static PointF InvalidPoint = new PointF(float.MinValue, float.MinValue);
		private MapView mapControl;
		private NavigationData navigationData;
		private CourseGuard courseGuard;
		private Garvelix.PelroZo.Drawing.AircraftDisplayOptions aircraftOptions;
		private PlanningOptions planningOptions;
		private SituationService situationService;

		private bool followingSuspended;
		private bool suppressProjectionReset;
		private IndependentTimer followReturnTimer;
		private IndependentTimer followTickTimer;
		private DateTime followSuspendTime;

		private float lastFollowTrack;
		private PointF lastFollowPosition;

		private Aerodrome focusAirfield;
		private double focusAirfieldProximity;

		private bool autoZoomingActive;
		private bool autoZoomingSuspended;
	}
}
