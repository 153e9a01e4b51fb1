using System;
using System.Drawing;
using System.Collections.Generic;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using System.Windows.Forms;
using System.Linq;

using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.Checklists;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.Navigation.Instruments;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.Setup;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// Controls the behaviour of the Skydemon aviation map. Responsible for
	/// configuring the map with the appropriate overlays for the current moment
	/// as well as routing Skydemon-specific interactions, such as the map
	/// rendering logic and mouse clicks.
	/// </summary>

	class AviationMapController
	{
		ApplicationEnvironment environment;
		MapView mapView;
		AviationMapRenderer renderer;
		MapFollower follower;
		MapOptions mapOptions;

		RouteInteractionOverlay routeInteractionOverlay;
		MapHighlightingOverlay highlightingOverlay;
		AircraftOverlay aircraftOverlay;
		WarningsMapOverlay warningsOverlay;
		BreadcrumbOverlay breadcrumbOverlay;
		ApproachServicesOverlay approachServicesOverlay;
		MapInspectionOverlay mapInspectionOverlay;
		GlideSafeOverlay glideSafeOverlay;
		MapGridOverlay gridOverlay;
		TafMetarOverlay tafMetarOverlay;
		RainfallOverlay rainfallOverlay;
		TacticalRainfallOverlay tacticalRainfallOverlay;
		CompositeOverlay compositeOverlay;
		GaforForecastOverlay gaforForecastOverlay;
		AirfieldFeedbackOverlay airfieldFeedbackOverlay;
		WindOverlay windOverlay;
		WeatherAnimationController weatherAnimationController;
		WindParticleAnimation windParticleAnimation;
		OtherAircraftOverlay otherAircraftOverlay;
		AutoZoomManager autoZoomManager;
		MapRulerOverlay pointToPointOverlay;
		DateTime lastUatRainfallReceived;
        InstrumentsOverlay instrumentsOverlay;
        Garvelix.PelroZo.Mapping.NorthIndicatorOverlay statusOverlay;
        MapScaleOverlay scaleOverlay;

		public AviationMapController(ApplicationEnvironment environment, PlanningScreen mainScreen)
		{
			this.environment = environment;

			mapOptions = new MapOptions();
			// The map starts with the weather of planning (internet weather), set before
			// OnMapOptionsChanged listens, so the overlays added below keep their order.
			SetWeatherOverlays();

			mapView = new MapView();
			mapView.SetBackgroundColor(ChartRenderer.Current.SeaColor);

			// Unknown centre means no previous session position; the default centre is kept until
			// charts load and OnChartsChanged picks one.
			if (environment.Options.LastDisplayOptions.LastMapCentrePosition != EarthPosition.Unknown)
			{
				mapView.Projection.CentrePoint = environment.Options.LastDisplayOptions.LastMapCentrePosition;
			}

			mapView.Projection.Scale = environment.Options.LastDisplayOptions.LastMapScale;
			mapView.Renderer.BeforeRender += OnBeforeRender;
			mapView.Renderer.AfterRender += OnAfterRender;
			mapView.RenderAhead += OnRenderAhead;
			mapView.TouchInProgressChanged += OnTouchInProgressChanged;
			mapView.BeforeOverlayRender += OnBeforeOverlayRender;
			mapView.MapCommand += OnMapCommand;

			mapView.MapData = environment.DataManager.MapData;

			renderer = new AviationMapRenderer(
				mapView.Renderer,
				environment.DataManager,
				environment,
				environment.Options.MappingOptions,
				environment.Options.NotamMappingOptions,
				environment.TerrainTileDiskCache,
				true);

			renderer.CommonRenderer.TerrainTileEngine.TilesChanged += OnMapDependentItemChanged;

			follower = new MapFollower(
				mapView,
				environment.InFlightServices.NavigationData,
				environment.InFlightServices.CourseGuard,
				environment.InFlightServices.SituationService,
				environment.Options.AircraftDisplayOptions,
				environment.Options.PlanningOptions);

			follower.GetFollowBounds += OnGetFollowBounds;
			environment.PlateOverlay.MapFollower = follower;
			autoZoomManager = new AutoZoomManager(follower, environment.PlanningServices, environment.InFlightServices.NavigationData, environment.InFlightServices.SituationService);

			// Follow starts off and is only enabled when a GPS device opens.
			environment.Options.AircraftDisplayOptions.FollowEnabled = false;
			
			ChartRenderer.ChartRendererChanged += OnChartRendererChanged;
			environment.Options.MappingOptions.OptionsChanged += OnMappingOptionsChanged;

			environment.InFlightServices.GpsServices.DeviceStateChanged += OnGpsDeviceStateChanged;
			environment.InFlightServices.SituationService.SituationChanged += OnSituationChanged;
			environment.DataManager.TerrainElevation.TerrainDataAvailabilityChanged += OnMapDependentItemChanged;
			FormattingOptions.Default.OptionsChanged += OnMapDependentItemChanged;
			mapOptions.OptionsChanged += OnMapOptionsChanged;
			environment.InFlightServices.ExtendedCentrelinePlotter.SelectedApproachChanged += OnSelectedApproachChanged;
			environment.Options.WeatherWarningOptions.OptionsChanged += OnWeatherOptionsChanged;
			environment.AtmosphericModelManager.TimeService.BeforeAnimation += OnBeforeWeatherAnimation;
			environment.AtmosphericModelManager.TimeService.TimeUpdated += OnTimeUpdated;

			environment.HighlightingService.HighlightRequested += OnHighlightRequested;
			environment.DocumentManagement.RouteLoaded += OnRouteLoaded;
			environment.DocumentManagement.RouteCleared += OnRouteCleared;
			environment.DataManager.ChartsChanged += OnChartsChanged;

			environment.Options.InstrumentOptions.OptionsChanged += OnInstrumentOptionsChanged;
			
#if !__ANDROID__
			MapView.MouseMove += OnMapMouseMove;
			MapView.MouseLeave += OnMapMouseLeave;
#endif
			
			environment.MapCentering.CenterOnPosition += OnCenterOnPosition;
			MapView.AddOverlay(new MapCenteringOverlay(environment.MapCentering, environment.HighlightingService));
				
			MapView.AddOverlay(new MapScalePopupOverlay());
	
			routeInteractionOverlay = new RouteInteractionOverlay(environment.PlanningServices, environment.Trip, environment.DataManager, 
			                                                      environment.Options.PlanningWarningThresholdOptions, environment.InFlightServices, environment.Options.MappingOptions, environment.HighlightingService);
			MapView.AddOverlay(routeInteractionOverlay);

			highlightingOverlay = new MapHighlightingOverlay(environment.HighlightingService, TimeSpan.FromSeconds(10));
			MapView.AddOverlay(highlightingOverlay);

			aircraftOverlay = new AircraftOverlay(environment.Trip, environment.InFlightServices.GpsServices,
				environment.InFlightServices.NavigationData, environment.InFlightServices.JourneyLogger, environment.Options.AircraftDisplayOptions, false);
			aircraftOverlay.ArrowClick += OnAircraftArrowClick;
			aircraftOverlay.SimulatorManipulated += OnSimulatorManipulated;
			aircraftOverlay.GetArrowBounds += OnGetFollowBounds;
			aircraftOverlay.AircraftClick += OnAircraftClick;
			aircraftOverlay.SetFollower(follower);
			MapView.AddOverlay(aircraftOverlay);

			warningsOverlay = new WarningsMapOverlay(environment.InFlightServices.WarningService, environment.Options.MappingOptions);
			MapView.AddOverlay(warningsOverlay);

			breadcrumbOverlay = new BreadcrumbOverlay(environment.InFlightServices.JourneyLogger, environment.Options.BreadcrumbOptions, environment.Options.AircraftDisplayOptions);

			approachServicesOverlay = new ApproachServicesOverlay(environment.InFlightServices.ExtendedCentrelinePlotter);
			approachServicesOverlay.RunwayTouched += OnRunwayTouched;

			mapInspectionOverlay = new MapInspectionOverlay(environment, mainScreen);
			MapView.AddOverlay(mapInspectionOverlay);
			
			glideSafeOverlay = new GlideSafeOverlay(environment.InFlightServices.GlideSafe, environment.InFlightServices.NavigationData, environment.InFlightServices.SituationService);
			MapView.AddOverlay(glideSafeOverlay);
			
			MapView.AddOverlay(new SmallScaleZoomerOverlay(environment.AtmosphericModelManager.TimeService, environment.Options.PlanningOptions, environment.Options.WeatherWarningOptions));
			
			gridOverlay = new MapGridOverlay();
			MapView.AddOverlay(gridOverlay);

			tafMetarOverlay = new TafMetarOverlay(environment.DataManager.WaypointManager.AerodromeManager, environment.TafMetarContainer, environment.AtmosphericModelManager.TimeService, environment.Options.WeatherWarningOptions, routeInteractionOverlay);
			MapView.AddOverlay(tafMetarOverlay);

			gaforForecastOverlay = new GaforForecastOverlay(environment.GaforForecastManager, environment.AtmosphericModelManager.TimeService, environment.Options.WeatherWarningOptions);
			MapView.AddOverlay(gaforForecastOverlay);
			
			windOverlay = new WindOverlay(environment.AtmosphericModelManager, environment.Options.WeatherWarningOptions);
			MapView.AddOverlay(windOverlay);
			
			rainfallOverlay = new RainfallOverlay(environment.RainfallDataManager, environment.AtmosphericModelManager.TimeService, environment.Options.WeatherWarningOptions);
			MapView.AddOverlay(rainfallOverlay);

			compositeOverlay = new CompositeOverlay(environment.CompositeTileManager, environment.AtmosphericModelManager.TimeService, environment.Options.WeatherWarningOptions);
			compositeOverlay.ShowOptions += OnShowWeatherOptions;
			MapView.AddOverlay(compositeOverlay);

			otherAircraftOverlay = new OtherAircraftOverlay(environment.InFlightServices.NavigationData, environment.InFlightServices.OtherAircraftService, environment.InFlightServices.GroundstationMonitoring, environment.InFlightServices.GpsServices, environment.Options.AircraftDisplayOptions, environment.Options.OtherAircraftDisplayOptions);

			airfieldFeedbackOverlay = new AirfieldFeedbackOverlay(environment.Trip, environment.AirfieldFeedbackManager, environment.DataManager, mainScreen, environment.Options.MappingOptions);
			MapView.AddOverlay(airfieldFeedbackOverlay);

			// The TAF/METAR overlay needs the feedback overlay, so this link is set only after
			// both exist.
			tafMetarOverlay.AirfieldFeedbackOverlay = airfieldFeedbackOverlay;

			instrumentsOverlay = new InstrumentsOverlay(environment, mapView);
            statusOverlay = new Garvelix.PelroZo.Mapping.NorthIndicatorOverlay();
            MapView.AddOverlay(statusOverlay);

            scaleOverlay = new MapScaleOverlay();
            MapView.AddOverlay(scaleOverlay);

			pointToPointOverlay = new MapRulerOverlay(environment.PointToPointInspector, environment.Trip, environment.DataManager, environment.InFlightServices.NavigationData, environment.AtmosphericModelManager);
			MapView.AddOverlay(pointToPointOverlay);
			MapView.AddOverlay(environment.PlateOverlay);
			MapView.AddOverlay(new ChartInstallationOverlay(environment));
			
			// The controller registers itself only after every overlay is built, so anything
			// reaching it through the environment sees it complete.
			environment.SetMapController(this);
        
			// Downloader state is set once from the initial annotation; later it follows
			// annotation and weather option changes.
			SetDownloadersActive();
		}

		void OnTimeUpdated(object sender, EventArgs e)
		{
		}
		
		public CompositeOverlay CompositeOverlay {
			get { return compositeOverlay; }
		}
		
		void OnShowWeatherOptions(object sender, EventArgs e)
		{
#if __ANDROID__
			// The Android screens for the same options: the weather minima of flyable conditions,
			// or the cloud tops options.
			if (environment.Options.WeatherWarningOptions.CompositeType == CompositeWeatherType.FlyableConditions)
				UserInterfaceHelpers.LaunchModally(PlanningOptionsScreen.CreateWeatherMinimaScreen(environment.Options.WeatherWarningOptions, mapView.Width), mapView, true);
			else
				UserInterfaceHelpers.LaunchModally(new CloudTopsScreen(environment.Options.WeatherWarningOptions), mapView, true);
#else
			if (environment.Options.WeatherWarningOptions.CompositeType == CompositeWeatherType.FlyableConditions)
			{
				using (PlanningOptionsWindow optSelect = new PlanningOptionsWindow(environment))
				{
					optSelect.SelectWeatherTab();
					optSelect.ShowDialog((IWin32Window) environment.Interface);
				}
			}
			else
			{
				using (CloudTopsOptionsWindow optSelect = new CloudTopsOptionsWindow(environment.Options.WeatherWarningOptions))
				{
					optSelect.Location = mapView.PointToScreen(new Point(mapView.ClientRectangle.Width / 2 - optSelect.DesktopBounds.Width / 2, mapView.ClientRectangle.Height));
					optSelect.ShowDialog((IWin32Window) environment.Interface);
				}
			}
#endif
		}

		void OnSelectedApproachChanged(object sender, ApproachChangedEventArgs e)
		{
			// The georeferenced plate is only hidden when it belongs to the approach being
			// replaced, so a plate the user opened separately stays up.
			InstrumentApproach oldApproach = e.OldApproach as InstrumentApproach;
			if (oldApproach != null && environment.PlateOverlay.Plate == oldApproach.Plate)
			{
				environment.PlateOverlay.HideGeoref();
			}

			InstrumentApproach newApproach = e.NewApproach as InstrumentApproach;
			if (newApproach != null)
			{
				CachedPlateFile cfile;
				// A plate is only shown when it is already in the plate cache; otherwise the
				// approach changes with no plate overlay.
				environment.PlateFileManager.GetPlateCacheStatus(newApproach.Plate, out cfile);
				if (cfile != null)
					environment.PlateOverlay.ShowVectorPlateUserInstrument(cfile, newApproach.Georef);
			}

			OnMapDependentItemChanged(sender, e);
		}

		void OnCenterOnPosition(object sender, MapCenterRequestedEventArgs e)
		{
			MapFollower.SuspendFollowing();
			MapView.AnimateTo(e.Position, 1000);
		}

		public AirfieldFeedbackOverlay AirfieldFeedbackOverlay
		{
			get
			{
				return airfieldFeedbackOverlay;
			}
		}

		public RouteInteractionOverlay RouteInteractionOverlay
		{
			get
			{
				return routeInteractionOverlay;
			}
		}

		public WindOverlay WindOverlay
		{
			get
			{
				return windOverlay;
			}
		}

		/// <summary>
		/// Render-ahead is skipped in flight. Otherwise the map is pre-rendered at three times the
		/// screen in each direction, while PixelSize keeps the visible size rounded up, for example
		/// 800.4 by 600 gives 801 by 600 with a 2401.2 by 1800 ahead area.
		/// </summary>
		void OnRenderAhead(object sender, MapRenderAheadEventArgs e)
		{
			if (environment.InFlightServices.SituationService.Situation == FlightSituation.Flying)
				return;

			MercatorProjection pj = mapView.Projection.Clone();
			e.PixelSize = new Size((int) Math.Ceiling(pj.ClientBounds.Width), (int) Math.Ceiling(pj.ClientBounds.Height));
			pj.ClientBounds = new RectangleF(0, 0, pj.ClientBounds.Width * 3, pj.ClientBounds.Height * 3);
			e.AheadProjection = pj;
		}

		void OnBeforeOverlayRender(object sender, BeforeOverlayRenderEventArgs e)
		{
			float s = environment.Options.MappingOptions.TextSizeMultiplier;
			e.MapFonts = new FontCache(FontCache.DefaultFontSize * s);

			OverlayRenderSession session = new OverlayRenderSession();
			if (environment.PlateOverlay.Georef != null)
			{
				session.OverlaidDocumentType = environment.PlateOverlay.Plate.Type;
				session.OverlaidDocumentGeometry = new PolygonGeometry(environment.PlateOverlay.GetPlateGeometry());
			}

			e.State = session;
		}

#if !__ANDROID__
		void OnMapMouseLeave(object sender, EventArgs e)
		{
			environment.Interface.ClearStatusText();
		}

		void OnMapMouseMove(object sender, MouseEventArgs e)
		{
			if (environment.Interface == null)
				return;

			if (e.Button == MouseButtons.None)
			{
				EarthPosition pos = EarthPosition.RoundToDms(MapView.Projection.LocalToWorld(new PointF(e.X, e.Y)));
				string formatted = FormattingOptions.Default.FormatPosition(pos);

				double maximum;
				bool maximumIsPrecise;

				// At 1:500,000 or wider the coarse maximum-elevation figure is shown. Closer in,
				// SRTM3 is tried first and SRTM30 is the fallback, and only an SRTM3 hit counts as
				// precise.
				if (mapView.Projection.Scale >= 500000)
				{
					maximum = environment.DataManager.TerrainElevation.GetMaximumElevationFeet(pos);
					maximumIsPrecise = false;
				}
				else
				{
					maximum = environment.DataManager.TerrainElevation.Srtm3.GetElevationFeet(pos);
					maximumIsPrecise = !Double.IsNaN(maximum);
					if (!maximumIsPrecise)
					{
						maximum = environment.DataManager.TerrainElevation.Srtm30.GetElevationFeet(pos);
					}
				}

				// A nearby spot elevation (within 0.4 in FindNearest's units) replaces an
				// imprecise value when it is higher or when no terrain value exists, so "Max"
				// never understates a known spot height.
				if (!maximumIsPrecise)
				{
					SpotElevation spotElevation = environment.DataManager.SpotElevationManager.FindNearest(pos, 0.4);
					if (spotElevation != null && (Double.IsNaN(maximum) || spotElevation.ElevationFeet > maximum))
					{
						maximum = spotElevation.ElevationFeet;
					}
				}

				// NaN from every source means no elevation text at all, not a zero.
				if (!Double.IsNaN(maximum))
				{
					formatted += ", " + (maximumIsPrecise ? "Precise" : "Max") + " Elevation " + environment.Options.FormattingOptions.FormatVerticalDistance(maximum);
				}

				Garvelix.Aviation.Managers.MagneticDeclinationWarning warning;
				float declination = environment.DataManager.MagneticDeclination.CalculateDeclination(DateTime.Now, (float) pos.LatitudeInDegrees, (float) pos.LongitudeInDegrees, 0, out warning);
				if (!Single.IsNaN(declination))
				{
					// Negative declination is shown as West and positive as East, for example
					// -2.34 becomes "2.3W".
					formatted += "    Magnetic Declination: " + Math.Abs(declination).ToString("f1") + (declination < 0 ? "W" : "E");
				}

				environment.Interface.SetStatusText(formatted);
			}
		}
#endif

		void OnInstrumentOptionsChanged(object sender, EventArgs e)
		{
			follower.NotifyFollowBoundsChanged();
		}

		/// <summary>
		/// With no remembered centre, the map is centred on a random aerodrome once charts load;
		/// the chosen position is saved, so this only happens once.
		/// </summary>
		void OnChartsChanged(object sender, EventArgs e)
		{
			if (environment.Options.LastDisplayOptions.LastMapCentrePosition == EarthPosition.Unknown)
			{
				Random rnd = new Random();
				Garvelix.Aviation.Managers.AerodromeManager aerodromeManager = environment.DataManager.WaypointManager.AerodromeManager;
				if (aerodromeManager.Count > 0)
				{
					Aerodrome[] items = aerodromeManager.ToArray();
					Aerodrome aerodrome = items[rnd.Next(items.Length)];
					environment.Options.LastDisplayOptions.LastMapCentrePosition = aerodrome.Position;
					mapView.Projection.CentrePoint = environment.Options.LastDisplayOptions.LastMapCentrePosition;
				}
			}
		}

		void OnRouteCleared(object sender, EventArgs e)
		{
			airfieldFeedbackOverlay.Enabled = false;
		}

		/// <summary>
		/// While a GPS device is open the map follows the aircraft, so loading a route does not
		/// move it. Otherwise the map pans to the route start only when that start is off screen.
		/// </summary>
		void OnRouteLoaded(object sender, EventArgs e)
		{
			if (environment.InFlightServices.GpsServices.IsDeviceOpen)
				return;

			if (environment.Trip.SelectedJourney.Legs.Count != 0 || environment.Trip.SelectedJourney.Start.Position != EarthPosition.Unknown)
			{
				if (!mapView.Bounds.Contains(mapView.Projection.WorldToLocal(environment.Trip.SelectedJourney.Start.Position).Round()))
				{
					MapView.AnimateTo(environment.Trip.SelectedJourney.Start.Position, 1000);
				}
			}
		}

		/// <summary>
		/// Following is suspended at once, and the follower is told of the manipulation in a queued
		/// operation, after the current event has finished.
		/// </summary>
		void OnSimulatorManipulated(object sender, EventArgs e)
		{
			MapFollower.SuspendFollowing();
			environment.EnqueueOperation(() => MapFollower.NotifySimulatedAircraftManipulated());
			environment.InFlightServices.WarningService.OnSimulatorManipulated();
		}

		void OnTouchInProgressChanged(object sender, EventArgs e)
		{
			if (mapView.TouchInProgress)
				renderer.OnUserStartedTouching();

			environment.InactivityService.NotifyActivity();

			if (environment.Options.MappingOptions.CurrentMappingOptions.ShowMef)
				ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.UsedGridMaximumElevationFigures);
		}

		void OnGetFollowBounds(object sender, GetFollowBoundsEventArgs e)
		{
			if (instrumentsOverlay != null)
			    e.FollowBounds = instrumentsOverlay.GetFollowBounds(e.ControlBounds);
		}

		void OnHighlightRequested(object sender, HighlightRequestedEventArgs e)
		{
			RectangleF controlBounds = new RectangleF(0, 0, MapView.Bounds.Width, MapView.Bounds.Height);
			if (e.HighlightGeometries != null && e.ZoomAndScrollMap)
			{
				List<Geometry> highlightGeometries = new List<Geometry>(e.HighlightGeometries);
				// An empty geometry list returns before the zoom and before following is
				// suspended.
				if (highlightGeometries.Count == 0)
					return;

				// The region is seeded from the first geometry so the union and point additions
				// below always start from a real position.
				SphereRegion pointsBounds = new SphereRegion(highlightGeometries[0].GetPosition());
				for (int i = 0; i < highlightGeometries.Count; i++)
				{
					MultiplePointsGeometry mpg = highlightGeometries[i] as MultiplePointsGeometry;
					PositionGeometry pg = highlightGeometries[i] as PositionGeometry;
					if (mpg != null)
					{
						pointsBounds = SphereRegion.Union(pointsBounds, mpg.ClippingRegion);
					}
					else if (pg != null)
					{
						pointsBounds.AddRangePoint(pg.Position);
					}
				}

				// The fitted projection is only allowed to zoom in past 1:500,000 under limits:
				// from a wide view it stops at 500,000; from 250,000 or closer, or for a
				// near-point target already on screen, the current scale is kept; otherwise
				// 250,000 is used.
				MercatorProjection newPj = MercatorProjection.CreateProjectionFor(pointsBounds, 5.0, controlBounds.Size, ScaledRendering.DotsPerInch);
				if (newPj.Scale <= 500000)
				{
					if (MapView.Projection.Scale >= 500000)
						newPj.Scale = 500000;
					else if (MapView.Projection.Scale >= 250000 || pointsBounds.LongitudeSpan < 0.001 && MapView.Projection.ClippingRegion.Contains(pointsBounds.Centre))
						newPj.Scale = MapView.Projection.Scale;
					else
						newPj.Scale = 250000;
				}
				newPj.ClientBounds = controlBounds;
				newPj.Rotation = MapView.Projection.Rotation;
				MapView.AnimateTo(newPj, 1000);
			}

			if (e.HighlightGeometries != null && environment.InFlightServices.GpsServices.IsDeviceOpen)
			{
				MapFollower.SuspendFollowing();
			}
		}

		/// <summary>
		/// All weather overlays are removed first so that changing the annotation never leaves one
		/// added twice or left over from the previous mode.
		/// </summary>
		void OnMapOptionsChanged(object sender, EventArgs e)
		{
			mapView.RemoveOverlay(tafMetarOverlay);
			mapView.RemoveOverlay(gaforForecastOverlay);
			mapView.RemoveOverlay(windOverlay);
			mapView.RemoveOverlay(rainfallOverlay);
			mapView.RemoveOverlay(compositeOverlay);
			// The tactical overlay is only fetched once UAT weather is chosen, so it can still be
			// null here.
			if (tacticalRainfallOverlay != null)
				mapView.RemoveOverlay(tacticalRainfallOverlay);

			switch (mapOptions.MapAnnotation)
			{
				case MapAnnotationType.InternetWeather:
					mapView.AddOverlay(tafMetarOverlay);
					mapView.AddOverlay(gaforForecastOverlay);
					mapView.AddOverlay(windOverlay);
					mapView.AddOverlay(rainfallOverlay);
					mapView.AddOverlay(compositeOverlay);
					break;
				case MapAnnotationType.UatWeather:
					mapView.AddOverlay(tafMetarOverlay);
					tacticalRainfallOverlay = environment.InFlightServices.TacticalRainfallOverlay;
					mapView.AddOverlay(tacticalRainfallOverlay);
					break;
			}

			// Downloaders follow the annotation, so they stop whenever internet weather is not
			// shown.
			SetDownloadersActive();
		}

		/// <summary>
		/// Each downloader is active only with internet weather and its own layer switched on.
		/// </summary>
		void SetDownloadersActive()
		{
			environment.RainfallDownloader.Active = mapOptions.MapAnnotation == MapAnnotationType.InternetWeather && environment.Options.WeatherWarningOptions.ShowRainfall;
			environment.CompositeDownloader.Active = mapOptions.MapAnnotation == MapAnnotationType.InternetWeather && environment.Options.WeatherWarningOptions.CompositeType != CompositeWeatherType.None;
		}

		/// <summary>
		/// Only one animation may exist at a time; a second call throws. If no weather layer is on,
		/// wind is switched on so the animation has something to show.
		/// </summary>
		public WeatherAnimationController ShowWeatherAnimation()
		{
			if (weatherAnimationController != null)
				throw new InvalidOperationException();

			if (!environment.Options.WeatherWarningOptions.ShowWind && !environment.Options.WeatherWarningOptions.ShowRainfall && environment.Options.WeatherWarningOptions.CompositeType == CompositeWeatherType.None)
				environment.Options.WeatherWarningOptions.ShowWind = true;

			weatherAnimationController = new WeatherAnimationController(environment.AtmosphericModelManager);
			weatherAnimationController.CloseClicked += OnWeatherAnimationCloseClicked;
			MapView.AddOverlay(weatherAnimationController);

			environment.AtmosphericModelManager.TimeService.StartAnimating();
			windParticleAnimation = new WindParticleAnimation(environment.AtmosphericModelManager, environment.Options.WeatherWarningOptions);
			MapView.AddOverlay(windParticleAnimation);

			ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.AnimatedWeather);
			return weatherAnimationController;
		}

		public bool WeatherAnimationShowing
		{
			get
			{
				return weatherAnimationController != null;
			}
		}

		void OnWeatherAnimationCloseClicked(object sender, EventArgs e)
		{
			HideWeatherAnimation();
		}

		/// <summary>
		/// Overlays are removed before disposal so the map never renders a disposed overlay. The
		/// inspection altitude then goes back to the route's level at distance zero.
		/// </summary>
		public void HideWeatherAnimation()
		{
			if (weatherAnimationController != null)
			{
				MapView.RemoveOverlay(weatherAnimationController);
				weatherAnimationController.Dispose();
				weatherAnimationController = null;

				MapView.RemoveOverlay(windParticleAnimation);
				windParticleAnimation.Dispose();
				windParticleAnimation = null;

				environment.AtmosphericModelManager.TimeService.StopAnimating();
				environment.AtmosphericModelManager.SetInspectionAltitudeNew(VerticalPosition.Altitude(environment.Trip.SelectedJourney.Level.GetAltitude(0)), true);
			}
		}

		void OnBeforeWeatherAnimation(object sender, EventArgs e)
		{
			   if (environment.InFlightServices.GpsServices.IsDeviceOpen)
			      MapFollower.SuspendFollowing();
		}

		void OnWeatherOptionsChanged(object sender, EventArgs e)
		{
			bool wasShowingRainfall = environment.RainfallDownloader.Active;
			bool wasShowingComposite = environment.CompositeDownloader.Active;

			SetDownloadersActive();

			// When a downloader has just turned on, a closer view is zoomed out to 1:1,000,000 so
			// the newly enabled layer can be seen over a wide area.
			if ((!wasShowingRainfall && environment.RainfallDownloader.Active) || (!wasShowingComposite && environment.CompositeDownloader.Active))
			{
				if (MapView.Projection.Scale < 1000000)
				{
					MercatorProjection projection = MapView.Projection.Clone();
					projection.Scale = 1000000;
					MapView.AnimateTo(projection, 1000);
				}
			}

			if (environment.Options.WeatherWarningOptions.CompositeType == CompositeWeatherType.FlyableConditions)
				ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.FlyableConditions);
			if (environment.Options.WeatherWarningOptions.ShowRainfall)
				ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.RainfallForecast);
		}

		/// <summary>
		/// When the aircraft stops at 1:50,000 or wider, the map zooms to 1:10,000, but only when a
		/// georeferenced plate is shown or the nearest airfield has mapped ground features.
		/// </summary>
		void OnSituationChanged(object sender, EventArgs e)
		{
			if (environment.InFlightServices.SituationService.Situation == FlightSituation.Stopped && mapView.Projection.Scale >= 50000)
			{
				if (environment.PlateOverlay.Georef != null && environment.PlateOverlay.Plate != null && environment.PlateOverlay.Plate.Type == AirfieldDocumentType.Plate)
				{
					PlanningShellFunctions.SetMapScale(mapView, follower, 10000);
				}
				else
				{
					RunwayEnd closest;
					Aerodrome area = environment.InFlightServices.SituationService.GetAirfield(out closest);
					if (area != null && area.HasMappedGroundFeatures())
					{
						PlanningShellFunctions.SetMapScale(mapView, follower, 10000);
					}
				}
			}
		}

        /// <summary>
        /// Opening the GPS device switches the map to flight mode: follow is turned on, in-flight
        /// overlays are added, the scale bar moves clear of the buttons, and internet rainfall and
        /// composite are turned off. Closing reverses this and restores internet weather.
        /// </summary>
        void OnGpsDeviceStateChanged(object sender, EventArgs e)
		{
			if (WeatherAnimationShowing)
				HideWeatherAnimation();

			environment.Options.AircraftDisplayOptions.FollowEnabled = environment.InFlightServices.GpsServices.IsDeviceOpen;
			
			airfieldFeedbackOverlay.Enabled = false;

			if (environment.InFlightServices.GpsServices.IsDeviceOpen)
			{
				MapView.AddOverlay(otherAircraftOverlay);

				// MinValue marks that no UAT rainfall has arrived since the device opened; the
				// first tile update then switches an empty annotation to UAT weather.
				lastUatRainfallReceived = DateTime.MinValue;
				environment.InFlightServices.TacticalRainfallOverlay.TilesUpdated += OnTacticalRainfallTilesUpdated;

				MapView.AddOverlay(breadcrumbOverlay);
				MapView.AddOverlay(approachServicesOverlay);
				MapView.AddOverlay(instrumentsOverlay);
			    
			    scaleOverlay.OffsetScaleAmount = (int) Math.Floor(SkdColorButton.MinimumButtonSize.Width * 1.1);

				// Annotation is only cleared when internet use in flight is off; otherwise the
				// current annotation is kept.
				if (!environment.Options.CommunicationOptions.UseInternetWhileFlying)
				{
					mapOptions.MapAnnotation = MapAnnotationType.None;
				}

				environment.Options.WeatherWarningOptions.ShowRainfall = false;
				environment.Options.WeatherWarningOptions.CompositeType = CompositeWeatherType.None;
			}
			else
			{
				MapView.RemoveOverlay(otherAircraftOverlay);
				// Unsubscribing on close pairs with the subscription on open, so repeated
				// open/close cycles do not stack handlers.
				environment.InFlightServices.TacticalRainfallOverlay.TilesUpdated -= OnTacticalRainfallTilesUpdated;
				MapView.RemoveOverlay(breadcrumbOverlay);
				MapView.RemoveOverlay(approachServicesOverlay);
				MapView.RemoveOverlay(instrumentsOverlay);
			    
                scaleOverlay.OffsetScaleAmount = 0;
                
				mapOptions.MapAnnotation = MapAnnotationType.InternetWeather;

				// Coming out of flight at a close zoom of 1:50,000 or less, the map returns to the
				// preferred planning scale.
				if (mapView.Projection.Scale <= 50000)
					PlanningShellFunctions.SetMapScale(mapView, follower, environment.Options.PlanningOptions.PreferredMapScale);
			}

			// Dynamic terrain is cleared on every device state change.
			DynamicTerrain = null;
		}

		/// <summary>
		/// UAT weather counts as usable for ten minutes after the last tile update, and never
		/// before the first one arrives.
		/// </summary>
		public bool CanUseUatWeather()
		{
			return (DateTime.UtcNow - lastUatRainfallReceived).TotalMinutes <= 10;
		}

		void OnTacticalRainfallTilesUpdated(object sender, EventArgs e)
		{
			if (lastUatRainfallReceived == DateTime.MinValue)
			{
				lastUatRainfallReceived = DateTime.UtcNow;
				if (mapOptions.MapAnnotation == MapAnnotationType.None)
				{
					mapOptions.MapAnnotation = MapAnnotationType.UatWeather;
				}
			}
			else
			{
				lastUatRainfallReceived = DateTime.UtcNow;
			}
		}

		void OnAircraftClick(object sender, EventArgs e)
		{
			if (environment.Trip.Aircraft.Checklists.Count != 0)
				environment.Interface.MainScreen.LaunchFeature(MajorFeature.Checklists);
		}

		/// <summary>
		/// A first click turns follow on; later clicks resume following after it was suspended.
		/// </summary>
		void OnAircraftArrowClick(object sender, EventArgs e)
		{
			if (environment.Options.AircraftDisplayOptions.FollowEnabled)
				MapFollower.ResumeFollowing();
			else
				environment.Options.AircraftDisplayOptions.FollowEnabled = true;
		}

		void OnRunwayTouched(object sender, RunwayEndEventArgs e)
		{
			ApproachServices approachServices = environment.InFlightServices.ExtendedCentrelinePlotter;

			// Touching the runway that is already the explicit approach clears it; any other
			// runway becomes the explicit approach. The cast assumes an explicit approach is
			// always a RunwayAtAirfield.
			if (approachServices.IsExplicitApproach && ((RunwayAtAirfield) approachServices.SelectedApproach).RunwayEnd == e.RunwayEnd.RunwayEnd)
			{
				approachServices.ClearExplicitApproach();
			}
			else
			{
				approachServices.SelectExplicitApproach(new Garvelix.Aviation.RunwayApproach(e.RunwayEnd.Airfield, e.RunwayEnd.RunwayEnd));
			}
		}

		void OnMapDependentItemChanged(object sender, EventArgs e)
		{
			mapView.InvalidateMap();
		}

		/// <summary>
		/// Cached terrain tiles are dropped when terrain is turned off, so stale tiles are never
		/// reused when it is turned back on.
		/// </summary>
		void OnMappingOptionsChanged(object sender, EventArgs e)
		{
			if (!environment.Options.MappingOptions.CurrentMappingOptions.ShowTerrain)
				renderer.CommonRenderer.TerrainTileEngine.ClearCache();

			mapView.InvalidateMap();
		}

		void OnChartRendererChanged(object sender, EventArgs e)
		{
			MapView.SetBackgroundColor(ChartRenderer.Current.SeaColor);
		}

		public DynamicTerrainBase DynamicTerrain
		{
			get
			{
				return renderer.CommonRenderer.TerrainTileEngine.DynamicTerrain;
			}
			set
			{
				renderer.CommonRenderer.TerrainTileEngine.DynamicTerrain = value;
			}
		}

		public MapOptions MapOptions
		{
			get
			{
				return mapOptions;
			}
		}

		public void SetWeatherOverlays()
		{
			if (environment.InFlightServices.GpsServices.IsDeviceOpen && CanUseUatWeather())
			{
				MapOptions.MapAnnotation = MapAnnotationType.UatWeather;
			}
			else
			{
				MapOptions.MapAnnotation = MapAnnotationType.InternetWeather;
			}
		}

		/// <summary>
		/// The map's own zoom buttons step through the fixed scales through the follower, as the
		/// in-flight zoom buttons do; its layers button opens the mapping screen (map type, layers,
		/// decluttering and chart style, whose sub-screens it pushes) in a popover over itself.
		/// </summary>
		void OnMapCommand(object sender, MapCommandEventArgs e)
		{
			if (e.Command == MapCommands.ZoomInFixed)
				PlanningShellFunctions.ZoomInFixed(mapView, follower);
			else if (e.Command == MapCommands.ZoomOutFixed)
				PlanningShellFunctions.ZoomOutFixed(mapView, follower);
			else if (e.Command == MapCommands.Layers)
				UserInterfaceHelpers.LaunchInPopup(new MappingScreen(environment), mapView.LayersToolbar, true);
		}

		public MapFollower MapFollower
		{
			get
			{
				return follower;
			}
		}

		public MapView MapView
		{
			get
			{
				return mapView;
			}
		}

		public MapRulerOverlay PointToPointOverlay
		{
			get
			{
				return pointToPointOverlay;
			}
		}

		public RainfallOverlay RainfallOverlay
		{
			get
			{
				return rainfallOverlay;
			}
		}

		public void ZoomToRoute()
		{
			SizeF usableAreaSize = mapView.UsableArea.Size;
			// A zero-sized usable area would give a degenerate projection, so nothing is done.
			if (usableAreaSize.Width <= 0 || usableAreaSize.Height <= 0)
				return;

			if (environment.Trip.SelectedJourney.Legs.Count == 0)
				return;

			SphereRegion pathRegion = new SphereRegion(environment.Trip.SelectedJourney.Start.Position);
			foreach (RhumbLineLeg leg in environment.Trip.SelectedJourney.AllLegs)
			{
				pathRegion.AddRangePoint(leg.Finish.Position);
			}

			MercatorProjection pj = MercatorProjection.CreateProjectionFor(pathRegion, 5, usableAreaSize, ScaledRendering.DotsPerInch);
			pj.ClientBounds = mapView.Projection.ClientBounds;
			// The projection is fitted to the usable area, then offset by half that area's origin
			// so the route centres within the usable part rather than the whole control.
			pj.PixelOffset = new PointF(pj.PixelOffset.X + mapView.UsableArea.X / 2f, pj.PixelOffset.Y + mapView.UsableArea.Y / 2f);
			MapView.AnimateTo(pj, 1000);
		}

		/// <summary>
		/// A PlanningMapSeeker found the GPS position: the map moves there. Called from outside
		/// the UI context, as is PlanningMapSeekerCancelled.
		/// </summary>
		public void PlanningMapSeekerSucceeded(EarthPosition position)
		{
			environment.EnqueueOperation(() => MapView.AnimateTo(position, 1000));
		}

		/// <summary>
		/// A PlanningMapSeeker had no GPS position within its time.
		/// </summary>
		public void PlanningMapSeekerCancelled()
		{
			environment.EnqueueOperation(() => UserInterfaceServices.Instance.ShowMessage(Properties.LanguageStrings.NoticeGpsTimedOut));
		}

		void OnBeforeRender(object sender, BeforeRenderEventArgs e)
		{
			// Render-ahead projections are three times the screen size, so only real on-screen
			// renders advise the geography loader of the visible region.
			if (!e.Job.IsRenderAhead)
				environment.SelectiveGeographyLoader.AdviseMapClippingRegion(e.Projection.ClippingRegion, e.Projection.Scale);

			if (renderer.AirfieldDetailRenderingOptions == null)
				renderer.AirfieldDetailRenderingOptions = new AirfieldDetailRenderingOptions();

			RunwayApproach explicitApproach = environment.InFlightServices.ExtendedCentrelinePlotter.IsExplicitApproach ? environment.InFlightServices.ExtendedCentrelinePlotter.SelectedApproach : null;
			renderer.AirfieldDetailRenderingOptions.SelectedApproach = explicitApproach;
			renderer.CommonRenderer.MapUsableArea = Rectangle.Round(MapView.UsableArea);
		}

		void OnAfterRender(object sender, AfterRenderEventArgs e)
		{
			// Render-ahead jobs cover an area larger than the screen and cancelled jobs never
			// reached the screen, so neither should steer downloads.
			if ((e.Job.Flags & MapRenderJobFlags.RenderAhead) == MapRenderJobFlags.RenderAhead || e.Cancelled)
				return;

			// Scale, region and FIR list are copied into locals so the queued operation works on
			// this render's values, not whatever the projection holds when it later runs.
			double scale = e.Projection.Scale;
			SphereRegion clippingRegion = e.Projection.ClippingRegion;
			// State is cast to the renderer's own session type; a job whose State is not a
			// SkyDemonRenderSession would throw here.
			List<AirspaceEntity> onscreenFirs = ((SkyDemonRenderSession) e.State).OnscreenFirs;
			// The download updates are queued rather than run inline, keeping the list building
			// and downloader calls off the render completion path.
			environment.EnqueueOperation(() =>
			                             {
				// FIR bulletins are only requested at 1:2,000,000 or closer; further out the FIR
				// list is left as it was.
				if (scale <= 2000000)
				{
                    List<Garvelix.Aviation.IcaoEntity> items = new List<Garvelix.Aviation.IcaoEntity>();
					foreach (AirspaceEntity firEntity in onscreenFirs)
					{
						if (Garvelix.Aviation.IcaoEntity.IsValidIdentifier(firEntity.Identifier))
							items.Add(Garvelix.Aviation.IcaoEntity.GetIcaoEntity(firEntity.Identifier));
					}

					environment.BulletinDownloadManager.SetTemporaryFirs(items);
				}

				IEnumerable<Point> rainTiles = RainfallDataManager.GetTilePositionsFromRegion(clippingRegion);
				environment.RainfallDownloader.SetTemporaryTiles(rainTiles);

				IEnumerable<Point> compositeTiles = CompositeTileManager.GetTilePositionsFromRegion(clippingRegion);
				environment.CompositeDownloader.SetTemporaryTiles(compositeTiles);

				List<Garvelix.Aviation.IcaoEntity> airfields = new List<Garvelix.Aviation.IcaoEntity>();
				foreach (Aerodrome aerodrome in environment.DataManager.WaypointManager.AerodromeManager)
				{
					if (aerodrome.IcaoEntity != null && clippingRegion.Contains(aerodrome.Position))
					{
						airfields.Add(aerodrome.IcaoEntity);
					}
				}

				// The loop breaks straight after adding, so the list is never enumerated after it
				// has been modified, which would otherwise throw.
				foreach (Garvelix.Aviation.IcaoEntity airfield in airfields)
				{
					if (airfield.Identifier == "LECU")
					{
						airfields.Add(Garvelix.Aviation.IcaoEntity.GetIcaoEntity("LEVS"));
						break;
					}
				}

				environment.BulletinDownloadManager.SetTemporaryAirfields(airfields);
			});
		}
	}
}
