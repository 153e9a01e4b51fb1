/*
 * Hosts the map screen: a split view holding the map and toolbar layout plus five sliding tabs
 * (warnings, NOTAM, weather, airfields, radio), whose content is built the first time each tab
 * asks for it. When the GPS device opens or closes, it switches the layout between planning and
 * navigation presentation. SetVirtualRadar picks the single virtual radar the layout shows from
 * the inspection, navigation, flight-log analysis and planning sources, in a fixed priority.
 * Route, local-flight, GPS, traffic, UAT-packet and highlight events feed into tab visibility,
 * radar choice and map zoom. Screens are pushed through the parent navigation controller, which is
 * only known once OnAppeared has run.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Android.Views;
using Android.Media;
using Android.Content;

using Garvelix.Mapping;

using Garvelix.Aviation;
using Garvelix.Aviation.Managers;

using Garvelix.PelroZo;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.UI;
using Garvelix.PelroZo.Setup;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.Analysis;
using Garvelix.PelroZo.Properties;

namespace Garvelix.PelroZo
{
    /// <summary>
    /// Besides being the view, it implements the feature-launching and navigation-view interfaces,
    /// so other screens call back into it to open features and are told when it appears.
    /// </summary>
    class PlanningScreen : ViewGroup, IFeatureLauncher, INavigationView
    {
        ApplicationEnvironment    environment;
    
        /// <summary>
        /// Owns the map view; its MapView is reused for overlays, projections and animation
        /// throughout.
        /// </summary>
        AviationMapController     mapController;
        /// <summary>
        /// Stays null until OnAppeared takes it from Parent, so PushScreen silently does nothing
        /// before the first appearance.
        /// </summary>
        NavigationController      rootNavigationController;
        PlanningShell             planningShell;
        /// <summary>
        /// Created lazily by PresentPlanningOrNavigationView the first time a GPS device opens,
        /// then kept and reused; it stays null until then.
        /// </summary>
        NavigationShell           navigationShell;
        

        /// <summary>
        /// Set together with analysisVirtualRadar by ExploreFlightLog and cleared together by
        /// CloseFlightLog, so CloseFlightLog treats a non-null overlay as meaning the radar is also
        /// set.
        /// </summary>
        FlightLogsOverlay            loadedFlightLogOverlay;
        TrackLogVirtualRadar         analysisVirtualRadar;
        /// <summary>
        /// Non-null while a point-to-point inspection has a known first position; it outranks every
        /// other radar in SetVirtualRadar.
        /// </summary>
        MapRulerVirtualRadar         inspectionVirtualRadar;
                        
        // Tabs
        SlidingViewTab               warningsTab;
        SlidingViewTab               notamTab;
        SlidingViewTab               weatherTab;
        SlidingViewTab               airfieldsTab;
        SlidingViewTab               radioTab;

        // Tab content
        PlanningWarningsScreen  planningWarningsScreen;
        NotamBriefingScreen     notamBriefingScreen;
        TafMetarBriefingScreen  tafMetarBriefingScreen;
        AirfieldsListScreen     airfieldsListScreen;
        /// <summary>
        /// Wraps the airfields list so the tab has its own back stack, which HandleBackButton pops
        /// before it closes the tab.
        /// </summary>
        NavigationController    airfieldsListScreenNavigationController;
        RadioScreen             radioScreen;

        SkyDemonTopLevelLayout      planningView;
        SplitView                   splitView;
        
        /// <summary>
        /// Created on the first UAT packet after a device opens, and disposed when the device
        /// closes.
        /// </summary>
        UatIndicator                uatIndicator;


        public PlanningScreen(Android.App.Activity activity, ApplicationEnvironment environment) :
            base(activity)
        {
            // The steps below run in a fixed order: the planning view needs the map controller's
            // MapView and the planning shell's toolbar, and the final
            // PresentPlanningOrNavigationView call ends in SetVirtualRadar, which throws if
            // planningView is still null.
            this.environment = environment;
            this.planningShell = new PlanningShell(environment, this);
            this.planningShell.VirtualRadar.UserSwipedDown += OnPlanningVirtualRadarUserSwipedDown;
            this.mapController = new AviationMapController(environment, this);

            this.planningView = new SkyDemonTopLevelLayout(activity, this.mapController.MapView);
            this.planningView.PlanningToolbar = this.planningShell.Toolbar;

            this.splitView = new SplitView(activity, this.planningView);
            this.splitView.SelectedTabChanged += OnSplitViewTabChanged;
            this.AddView(this.splitView);

            this.SetBackgroundColor(Android.Graphics.Color.Black);

            // Each tab gets a colour-coded appearance, the shared lazy content handler and a
            // usage-recording hook before it is added. Tabs are added in the order they appear
            // here.
            this.warningsTab = new SlidingViewTab(SlidingViewDelegate.CreateRed(LanguageStrings.MenuWarnings, null));
            this.warningsTab.SetContent += OnTabSetContent;
            this.warningsTab.BeforeOpen += (object o, EventArgs e) =>
                { ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.OpenedWarningsTab); };
            this.splitView.AddTab(warningsTab);

            this.notamTab = new SlidingViewTab(SlidingViewDelegate.CreatePurple("NOTAM", null));
            this.notamTab.SetContent += OnTabSetContent;
            this.notamTab.BeforeOpen += (object o, EventArgs e) =>
                { ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.OpenedNotamTab); };
            this.splitView.AddTab(notamTab);

            this.weatherTab = new SlidingViewTab(SlidingViewDelegate.CreateBlue(LanguageStrings.HeadingWeather, null));
            this.weatherTab.SetContent += OnTabSetContent;
            this.weatherTab.BeforeOpen += (object o, EventArgs e) =>
                { ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.OpenedWeatherTab); };
            this.splitView.AddTab(weatherTab);

            this.airfieldsTab = new SlidingViewTab(SlidingViewDelegate.CreateOrange(LanguageStrings.HeadingAirfields, null));
            this.airfieldsTab.SetContent += OnTabSetContent;
            this.airfieldsTab.BeforeOpen += (object o, EventArgs e) =>
                { ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.OpenedAirfieldsTab); };
            this.splitView.AddTab(airfieldsTab);

            this.radioTab = new SlidingViewTab(SlidingViewDelegate.CreateGray("Radio", null));
            // The radio tab starts hidden; SetTabVisibility below then shows it only while a GPS
            // device is open.
            this.radioTab.Visible = false;
            this.radioTab.SetContent += OnTabSetContent;
            this.radioTab.BeforeOpen += (object o, EventArgs e) =>
                { ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.OpenedRadioTab); };
            this.splitView.AddTab(radioTab);

            // Sets the initial tab state from the current route and device state, because the
            // subscriptions that follow only react to later changes.
            SetTabVisibility();

            environment.HighlightingService.HighlightRequested += OnHighlightRequested;

            this.environment.InFlightServices.GpsServices.DeviceStateChanged += OnGpsDeviceStateChanged;
            this.environment.InFlightServices.OtherAircraftService.TrafficReceivedChanged += OnTrafficReceivedChanged;

            // A chart-update notice opens chart setup with no charts preselected.
            this.environment.StatusService.ShowChartUpdate += (object o, EventArgs e) => { ShowChartSetup(null); };

            this.environment.PointToPointInspector.InspectionChanged += OnPointToPointInspectionChanged;

            this.environment.Trip.SelectedJourneyChanged += OnSelectedJourneyChanged;
            this.environment.PlanningServices.LocalFlightChanged += OnLocalFlightChanged;

            // Chooses planning or navigation mode for the device state at construction, which also
            // assigns the first virtual radar.
            PresentPlanningOrNavigationView();
        }

        void OnSplitViewTabChanged(object sender, EventArgs e)
        {
            // Any tab change hands map movement back to the follower. OnHighlightRequested
            // suspends following before it animates the map to a highlighted object.
            this.environment.Interface.MapController.MapFollower.ResumeFollowing();
        }

        public FlightLogsOverlay FlightLogsOverlay
        {
            get
            {
                return this.loadedFlightLogOverlay;
            }
        }

        public SkyDemonTopLevelLayout TopLevelLayout
        {
            get
            {
                return this.planningView;
            }
        }

        /// <summary>
        /// A local flight counts as an active route for the warnings tab, so its centre changing
        /// can show or hide that tab.
        /// </summary>
        void OnLocalFlightChanged(object sender, EventArgs e)
        {
            SetTabVisibility();
        }

        public void DoTest()
        {
        }

        /// <summary>
        /// Raised by a tab when it needs content, so each screen is only built once its tab is
        /// first opened. Every branch tints the screen's toolbar with the tab's Color3 so it
        /// matches the tab. Because airfieldsListScreen is only assigned here, LaunchFeature
        /// depends on opening the airfields tab having raised this event before it calls into that
        /// screen.
        /// </summary>
        void OnTabSetContent(object sender, EventArgs e)
        {
            SlidingViewTab tab = (SlidingViewTab)sender;
            if (tab == this.warningsTab)
            {
                this.planningWarningsScreen = new PlanningWarningsScreen(environment, this);
                tab.Content = this.planningWarningsScreen;
                this.planningWarningsScreen.ToolBar.BackgroundColor = tab.Appearance.Color3;
            }

            else if (tab == this.notamTab)
            {
                this.notamBriefingScreen = new NotamBriefingScreen(environment);
                tab.Content = this.notamBriefingScreen;
                this.notamBriefingScreen.ToolBar.BackgroundColor = tab.Appearance.Color3;
            }

            else if (tab == this.weatherTab)
            {
                this.tafMetarBriefingScreen = new TafMetarBriefingScreen(environment);
                tab.Content = this.tafMetarBriefingScreen;
                this.tafMetarBriefingScreen.ToolBar.BackgroundColor = tab.Appearance.Color3;
            }

            else if (tab == this.airfieldsTab)
            {
                this.airfieldsListScreen = new AirfieldsListScreen(environment);
                // The list screen is given its own controller so it can push detail screens inside
                // the tab; the controller, not the list, becomes the tab content.
                this.airfieldsListScreenNavigationController = new NavigationController(this.airfieldsListScreen);
                this.airfieldsListScreen.navigationController = this.airfieldsListScreenNavigationController;
                tab.Content = this.airfieldsListScreenNavigationController;
                this.airfieldsListScreen.ToolBar.BackgroundColor = tab.Appearance.Color3;
            }

            else if (tab == this.radioTab)
            {
                this.radioScreen = new RadioScreen(environment);
                tab.Content = this.radioScreen;
                this.radioScreen.ToolBar.BackgroundColor = tab.Appearance.Color3;
            }
        }

        void OnSelectedJourneyChanged(object sender, Garvelix.Aviation.RouteChangeEventArgs e)
        {
            // A hidden empty radar is brought back once the route gains legs. It is not re-hidden
            // automatically when the route later empties; that waits for another swipe.
            if (this.HideEmptyPlanningVirtualRadar && this.environment.Trip.SelectedJourney.Legs.Count > 0)
            {
                this.HideEmptyPlanningVirtualRadar = false;
            }

            // HasRoute on the layout follows whether the selected journey has at least one leg; a
            // local flight alone does not set it.
            this.TopLevelLayout.HasRoute = this.environment.Trip.SelectedJourney.Legs.Count > 0;

            SetTabVisibility();
        }

        void OnPlanningVirtualRadarUserSwipedDown (object sender, EventArgs e)
        {
            // A swipe only hides the planning radar while there is no route; with legs present the
            // swipe is ignored here.
            if (this.environment.Trip.SelectedJourney.Legs.Count == 0)
            {
                this.HideEmptyPlanningVirtualRadar = true;
            }
        }

        bool hideEmptyPlanningVirtualRadar;
        /// <summary>
        /// The setter only re-chooses the radar when the value actually changes, so repeated
        /// assignments of the same value are cheap.
        /// </summary>
        bool HideEmptyPlanningVirtualRadar
        {
            get { return hideEmptyPlanningVirtualRadar; }
            set
            {
                if (value != hideEmptyPlanningVirtualRadar)
                {
                    hideEmptyPlanningVirtualRadar = value;
                    SetVirtualRadar();
                }
            }
        }



        public PlanningShell PlanningShell
        {
            get { return this.planningShell; }
        }


        
        public NavigationShell NavigationShell
        {
            get { return navigationShell; }
        }

        void OnTrafficReceivedChanged(object sender, EventArgs e)
        {
            // `is` binds tighter than `== false`, so usage is recorded only when traffic arrives
            // from an open device that is not the GPS simulator.
            if (this.environment.InFlightServices.GpsServices.IsDeviceOpen && this.environment.InFlightServices.OtherAircraftService.TrafficReceived &&
                this.environment.InFlightServices.GpsServices.PrimaryDevice is Garvelix.PelroZo.Navigation.GpsSimulator == false)
            {
                ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.ReceivedTraffic);
            }

            // The traffic host is shown on the layout only while a device is open, traffic is
            // received and the navigation shell has a traffic instrument host; otherwise it is
            // removed by setting null.
            if (this.environment.InFlightServices.GpsServices.IsDeviceOpen && this.environment.InFlightServices.OtherAircraftService.TrafficReceived && this.navigationShell.TrafficInstrumentHost != null)
            {
                this.planningView.TrafficHost = this.navigationShell.TrafficInstrumentHost;
            }
            else
            {
                this.planningView.TrafficHost = null;
            }
        }
        /// <summary>
        /// Takes its own size straight from the two specs, ignoring child sizes, and measures each
        /// child with the same specs it was given.
        /// </summary>
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);

            int width = MeasureSpec.GetSize(widthMeasureSpec);
            int height = MeasureSpec.GetSize(heightMeasureSpec);

            for (int i = 0; i < ChildCount; i++)
            {
                View child = GetChildAt(i);
                MeasureChild(child, widthMeasureSpec, heightMeasureSpec);
            }

            SetMeasuredDimension(width, height);
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            // Every child fills the whole view. The split view then keeps clear of the toolbar and
            // the virtual radar through its margins rather than its bounds.
            for (int i = 0; i < ChildCount; i++)
            {
                View child = this.GetChildAt(i);
                child.Layout(0, 0, r - l, b - t);
            }

            // In navigation mode the planning toolbar is not counted, so the top margin is 0
            // there.
            int marginTop = 0;
            if (this.planningView.NavigationMode == false)
            {
                marginTop += this.planningView.PlanningToolbar.MeasuredHeight;
            }

            splitView.MarginTop = marginTop;
            // The bottom margin keeps tabs clear of the virtual radar plus one hit-test size. For
            // example, a radar height of 120 and a hit-test size of 44 give 164.
            splitView.MarginBottom = planningView.VirtualRadarHeight + ScaledRendering.HitTestSize;
        }
        
        public ApplicationEnvironment Environment
        {
            get { return this.environment; }
        }

        void OnPointToPointInspectionChanged(object sender, EventArgs e)
        {
            // Inspection updates during a drag are skipped. The radar is rebuilt once, on the
            // change that arrives after the drag ends.
            if (this.environment.PointToPointInspector.DragInProgress)
            {
                return;
            }

            if (this.inspectionVirtualRadar != null)
            {
                // The field is cleared and the radar re-chosen before Dispose, so the layout is
                // never left holding a disposed radar.
                MapRulerVirtualRadar oldVr = this.inspectionVirtualRadar;
                this.inspectionVirtualRadar = null;
                SetVirtualRadar();
                if (oldVr != null)
                {
                    oldVr.Dispose();
                }
            }

            // A new inspection radar is only created when the first position is known. An
            // inspection cleared to Unknown just leaves the next radar in priority showing.
            if (this.environment.PointToPointInspector.Position1 != EarthPosition.Unknown)
            {
                this.inspectionVirtualRadar = new MapRulerVirtualRadar(this.environment, this, this.environment.PointToPointInspector.Position1, this.environment.PointToPointInspector.Position2);
                SetVirtualRadar();
            }
        }

        public void CloseFlightLog()
        {
            if (loadedFlightLogOverlay != null)
            {
                // As with the inspection radar, it is detached and replaced in the layout before
                // it is disposed. Unsubscribing first stops a later close request from reaching
                // this screen.
                TrackLogVirtualRadar oldAnalysisVirtualRadar = analysisVirtualRadar;
                analysisVirtualRadar.CloseRequested -= OnAnalysisVirtualRadarCloseRequested;
                analysisVirtualRadar = null;
                SetVirtualRadar();
                oldAnalysisVirtualRadar.Dispose();

                mapController.MapView.RemoveOverlay(loadedFlightLogOverlay);

                loadedFlightLogOverlay = null;
            }
        }

        public void ExploreFlightLog(SavedFlightLog flightLog)
        {
            // Only one flight log is explored at a time; any previous overlay and analysis radar
            // are removed first.
            CloseFlightLog();

            loadedFlightLogOverlay = new FlightLogsOverlay(environment.DataManager, environment.Options.AircraftDisplayOptions, flightLog, true);
            mapController.MapView.AddOverlay(loadedFlightLogOverlay);

            analysisVirtualRadar = new TrackLogVirtualRadar(environment, this, flightLog, true, loadedFlightLogOverlay);
            analysisVirtualRadar.CloseRequested += OnAnalysisVirtualRadarCloseRequested;

            SetVirtualRadar();

            // Builds the map region as the union of every geometry part's clipping region, seeding
            // it from the first part. If there are no parts, region stays SphereRegion.Empty.
            SphereRegion region = SphereRegion.Empty;
            try
            {
                foreach (FlightLogLateralGeometryPart part in loadedFlightLogOverlay.GetGeometryParts(flightLog, mapController.MapView.Projection))
                {
                    if (region.IsEmpty)
                    {
                        // A part whose geometry is not a MultiplePointsGeometry throws here. That
                        // lands in the catch below, as does any failure inside GetGeometryParts.
                        region = ((MultiplePointsGeometry)part.Geometry).ClippingRegion;
                    }
                    else
                    {
                        region = SphereRegion.Union(region, ((MultiplePointsGeometry)part.Geometry).ClippingRegion);
                    }
                }
            }
            catch 
            {
                // On failure the overlay and analysis radar stay loaded, but the map is not moved,
                // no gap warning is shown and no usage is recorded.
                UserInterfaceServices.Instance.ShowErrorMessage("Unable to display this flight log. Please contact us and send us the log if possible.");
                return;
            }

            // Fits the map to the whole track, passing 5 as the maximum scale, the current map
            // size and the screen density, then animates with a duration argument of 1000.
            MercatorProjection newProjection = MercatorProjection.CreateProjectionFor(region, 5, mapController.MapView.Bounds.Size, ScaledRendering.DotsPerInch);
            mapController.MapView.AnimateTo(newProjection, 1000);

            TimeSpan gap;
            // HasGaps reports the gap through its out parameter, which is formatted into the
            // warning only when it returns true.
            if (flightLog.HasGaps(out gap))
            {
                string message = string.Format(LanguageStrings.NoticeTrackLogGaps, FormattingOptions.Default.FormatTimeSpan(gap));
                UserInterfaceServices.Instance.ShowWarningMessage(message);
            }

            ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.ExploredFlightLog);
        }

        void OnAnalysisVirtualRadarCloseRequested(object sender, EventArgs e)
        {
            CloseFlightLog();
        }

        public AviationMapController MapController
        {
            get { return this.mapController; }
        }

        public void ShowAerialPhotography(RunwayEnd initialRunwayEnd)
        {
            // This overload opens at the current map area, zooms to the runway threshold and does
            // not sync with the map view. Unlike the overload below, it neither dismisses popovers
            // nor records usage.
            AirfieldExplorer explorer = new AirfieldExplorer(this.environment, this.mapController.MapView.Projection.ClippingRegion, null, null);
            explorer.ZoomToRunwayThreshold(initialRunwayEnd, false);
            PushScreen(explorer);
        }

        public void ShowAerialPhotography(SphereRegion initialClippingRegion, bool syncProjection)
        {
            ShowAerialPhotography(initialClippingRegion, null, syncProjection, null);
        }

        public void ShowAerialPhotography(SphereRegion initialClippingRegion, Waypoint initialWaypoint, bool syncProjection, UserWaypointFile defaultFolder)
        {
            UserInterfaceHelpers.DismissPopovers();
            ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.OpenedAerialPhotography);

            // With syncProjection the explorer receives the map view, so the two can share a
            // projection; otherwise null is passed.
            AirfieldExplorer explorer = new AirfieldExplorer(this.environment, initialClippingRegion, syncProjection ? this.mapController.MapView : null, defaultFolder);
            explorer.InitialWaypoint = initialWaypoint;
            PushScreen(explorer);
        }

        public void ShowScratchPad()
        {
            UserInterfaceHelpers.DismissPopovers();
            UI.Scratchpad scratch = new UI.Scratchpad();
            PushScreen(scratch);
        }

        public void ToggleTrafficExpansion()
        {
            this.planningView.ToggleTrafficExpansion();
        }

        /// <summary>
        /// Returns true when the journey has legs. With no legs it returns true only if allowLocal
        /// is set and a local flight centre is known; otherwise it shows the route-needed warning
        /// and returns false.
        /// </summary>
        bool EnsureRoute(bool allowLocal)
        {
            if (environment.Trip.SelectedJourney.Legs.Count == 0)
            {
                if (allowLocal == false ||
                    environment.PlanningServices.LocalFlightCentre == EarthPosition.Unknown)
                {
                    UserInterfaceServices.Instance.ShowWarningMessage(LanguageStrings.NoticeRouteNeeded);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Opens the approach information of the airfield in its own activity, which reads the
        /// environment and airfield from its statics.
        /// </summary>
        public void ShowApproachInfoScreen(Garvelix.Aviation.Aerodrome airfield)
        {
            ApproachInfoActivity.environment = this.environment;
            ApproachInfoActivity.airfield = airfield;
            this.Context.StartActivity(typeof(ApproachInfoActivity));
        }

        public bool ShowAircraftManagement(bool showImmediateCreate)
        {
            // When aircraft data failed to load nothing is shown, and false tells the caller the
            // screen was not opened.
            if (this.environment.AircraftManager.SuccessfullyLoaded == false)
            {
                return false;
            }

            AircraftManagementScreen screen =
                new AircraftManagementScreen(this.environment, this.environment.AircraftManager, this.environment.Trip);
            screen.ShowImmediateCreate = showImmediateCreate;
            UserInterfaceHelpers.LaunchModally(screen, this, true);
            return true;
        }

        public void LaunchFeature(MajorFeature feature)
        {
            LaunchFeature(feature, null);
        }

        /// <summary>
        /// Routes each major feature to the controller or tab that handles it. Features not listed
        /// in the switch are ignored.
        /// </summary>
        public void LaunchFeature(MajorFeature feature, object parameters)
        {
            switch (feature)
            {
                case MajorFeature.CreateRoute:
                    NewRouteController newRouteController = new NewRouteController(environment);
                    newRouteController.Go(this);
                    break;

                case MajorFeature.FindDestination:
                    // Unlike the other airfields-tab features, finding a destination also enables
                    // the airfield feedback overlay on the map.
                    this.mapController.AirfieldFeedbackOverlay.Enabled = true;
                    // TogglePopup would close the tab if it were already selected, so it is only
                    // called when another tab or none is open.
                    if (this.splitView.SelectedTab != this.airfieldsTab)
                    {
                        this.splitView.TogglePopup(this.airfieldsTab);
                    }
                    this.airfieldsListScreen.LaunchFeature(feature, parameters);
                    break;

                case MajorFeature.AddFavouriteAirfield:
                    UI.WaypointFinder wpf = new UI.WaypointFinder(environment.DataManager, 
                        null, WaypointFinderDismissType.Modal);
                    wpf.AirfieldMode = true;
                    // The chosen position is resolved to the nearest matching waypoint, and it is
                    // only added as a favourite when that waypoint is an Aerodrome.
                    wpf.WaypointSelected += (object sender, WaypointFinderEventArgs e) =>
                        {
                            Aerodrome aerodrome = environment.DataManager.WaypointManager.ResolveOrFindCloseWaypoint(e.Position) as Aerodrome;
                            if (aerodrome != null)
                            {
                                environment.Options.FavouriteAirfieldOptions.Airfields.AddAirfield (aerodrome);
                            }
                        };
                    wpf.ShowDialog();
                    break;

                case MajorFeature.ShowAirfieldPage:
                case MajorFeature.FindSup:
                case MajorFeature.FindAic:
                case MajorFeature.ShowAipSection:
                case MajorFeature.Checklists:
                    if (this.splitView.SelectedTab != this.airfieldsTab)
                    {
                        this.splitView.TogglePopup(this.airfieldsTab);
                    }

                    this.airfieldsListScreen.LaunchFeature(feature, parameters);
                    break;

                case MajorFeature.LogOutCore:
                    // If logging out throws, the error is shown and the switch exits without going
                    // to the log-in screen, so the user stays here.
                    try
                    {
                        this.environment.Licensing.LogOut();
                    }
                    catch (Exception ex)
                    {
                        string message = "Your license file could not be deleted: " + ex.Message;
                        UserInterfaceServices.Instance.ShowErrorMessage(message);
                        break;
                    }
                    ShowLogIn();
                    break;

                case MajorFeature.FindInFlight:
                    InFlightFindController controller = new InFlightFindController(this.environment);
                    controller.Go(this);
                    break;

                case MajorFeature.BackToWelcomeScreen:
                    ShowLogIn();
                    break;
            }
        }

        /// <summary>
        /// Does nothing until OnAppeared has found the root navigation controller.
        /// </summary>
        public void PushScreen(View screen)
        {
            if (this.rootNavigationController != null)
            {
                this.rootNavigationController.Push(screen);
            }
        }

        public void ShowPilotLog()
        {
            UserInterfaceHelpers.DismissPopovers();

            // Usage is recorded, split by whether a device is open, before the route check, so it
            // is counted even when the log is refused.
            if (this.environment.InFlightServices.GpsServices.IsDeviceOpen)
            {
                ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.OpenedPilotLogInFlight);
            }
            else
            {
                ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.OpenedPilotLog);
            }

            // Passing true lets a local flight stand in for a route.
            if (EnsureRoute(true) == false)
            {
                return;
            }

            PilotLogViewer viewer = new PilotLogViewer(environment);
            PushScreen(viewer);
        }

        public void ShowLogIn()
        {
            // The inactivity service is stopped while the disclaimer screen is up; OnAppeared
            // starts it again when this screen returns.
            this.environment.InactivityService.Stop();
            this.environment.Interface.ShowDisclaimerScreen();
        }

        public void ShowChartSetup(HashSet<int> preselectCharts)
        {
            ChartSelectionScreen chartSelection = new ChartSelectionScreen(this.environment, this.environment.InternetConnectivity, preselectCharts);
            UserInterfaceHelpers.LaunchModally(chartSelection, this, true);
        }

        public void LaunchFileGar()
        {
            PlanningShellFunctions.LaunchFileGar(environment, this);
        }

        public void LaunchFileFlightplan()
        {
            PlanningShellFunctions.LaunchFileFlightplan(environment, this);
        }

        void SetTabVisibility()
        {
            // A route counts as active when the journey has legs or a local flight centre is
            // known. Warnings are then shown only without a GPS device, and radio only with one.
            // For example, a route with legs and an open device shows radio but not warnings.
            bool hasActiveRoute = this.environment.Trip.SelectedJourney.Legs.Count > 0 ||
                this.environment.PlanningServices.LocalFlightCentre != EarthPosition.Unknown;
            bool hasInFlightDevice = this.environment.InFlightServices.GpsServices.IsDeviceOpen;

            this.warningsTab.Visible = hasActiveRoute && hasInFlightDevice == false;
            this.radioTab.Visible = hasInFlightDevice;
        }

        /// <summary>
        /// Switches presentation mode first, so the navigation shell exists before anything that
        /// needs it, then keeps the screen awake only while the device is open.
        /// </summary>
        void OnGpsDeviceStateChanged(object sender, EventArgs e)
        {
            PresentPlanningOrNavigationView();
            KeepScreenOn = environment.InFlightServices.GpsServices.IsDeviceOpen;            
            SetTabVisibility();

            // Only devices that also provide UAT get packet subscriptions. Unsubscribing reads
            // PrimaryDevice at the time of the close event.
            IGpsProviderWithUat gpsWithUat = this.environment.InFlightServices.GpsServices.PrimaryDevice as IGpsProviderWithUat;
            if (gpsWithUat != null)
            {
                if (this.environment.InFlightServices.GpsServices.IsDeviceOpen)
                {
                    gpsWithUat.LastUatPacketReceivedChanged += OnLastUatPacketReceivedChanged;
                    // If an indicator survived from before, it is hosted on the weather tab again
                    // straight away rather than waiting for a packet.
                    if (this.uatIndicator != null)
                    {
                        this.splitView.SetHostedView(this.weatherTab, this.uatIndicator);
                    }
                }
                else
                {
                    gpsWithUat.LastUatPacketReceivedChanged -= OnLastUatPacketReceivedChanged;
                }
            }


            // On device close the weather tab's hosted view is cleared and the indicator is
            // disposed, so the next open starts with no indicator until a packet arrives.
            if (!this.environment.InFlightServices.GpsServices.IsDeviceOpen)
            {
                this.splitView.SetHostedView(this.weatherTab, null);
                if (this.uatIndicator != null)
                {
                    this.uatIndicator.Dispose();
                    this.uatIndicator = null;
                }
            }
        }

        void OnLastUatPacketReceivedChanged(object sender, EventArgs e)
        {
            // The cast assumes the primary device is the UAT provider this handler was subscribed
            // on in OnGpsDeviceStateChanged.
            IGpsProviderWithUat gps = (IGpsProviderWithUat)environment.InFlightServices.GpsServices.PrimaryDevice;
            // Only the first packet creates the indicator and records usage; later packets are
            // left to the indicator itself.
            if (this.uatIndicator == null)
            {
                this.uatIndicator = new UatIndicator(gps);
                this.splitView.SetHostedView(this.weatherTab, this.uatIndicator);
                ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.UatReceived);
            }
        }

        void PresentPlanningOrNavigationView()
        {
            bool showNavigation = environment.InFlightServices.GpsServices.IsDeviceOpen;

            if (showNavigation)
            {
                // The navigation shell is built once and its views are handed to the layout. Later
                // device opens only flip NavigationMode back on.
                if (navigationShell == null)
                {
                    navigationShell = new NavigationShell(environment, this);
                    navigationShell.Instruments.WindInstrument.MapProjection = mapController.MapView.Projection;
                    navigationShell.Instruments.AltitudeInstrument.DisplayMode = environment.Options.LastDisplayOptions.LastAltitudeDisplayMode;
                    
                    planningView.SetNavigationViews(navigationShell.WarningView, navigationShell.AlertView, navigationShell.Instruments, navigationShell.PositionHost, 
                        navigationShell.DirectionIndicatorHost, navigationShell.AirfieldBrief, navigationShell.StartButton);
                }

                planningView.NavigationMode = true;
            }
            else
            {
                this.planningView.NavigationMode = false;
            }

            // Called after the mode change, so the radar choice sees the navigation shell that has
            // just been created.
            SetVirtualRadar();
        }

        /// <summary>
        /// Shows exactly one radar, chosen in priority order: point-to-point inspection, then
        /// navigation while a device is open, then flight-log analysis, then none if the empty
        /// planning radar was swiped away, and otherwise the planning shell's radar. The navigation
        /// branch relies on PresentPlanningOrNavigationView having created navigationShell.
        /// </summary>
        void SetVirtualRadar()
        {
            if (this.environment == null)
            {
                throw new ArgumentNullException("environment");
            }
            if (this.planningView == null)
            {
                throw new ArgumentNullException("planningView");
            }

            if (this.inspectionVirtualRadar != null)
            {
                this.planningView.VirtualRadar = this.inspectionVirtualRadar;
            }
            else if (this.environment.InFlightServices.GpsServices.IsDeviceOpen)
            {
                this.planningView.VirtualRadar = this.navigationShell.VirtualRadar;
            }
            else if (this.analysisVirtualRadar != null)
            {
                this.planningView.VirtualRadar = this.analysisVirtualRadar;
            }
            else if (HideEmptyPlanningVirtualRadar)
            {
                this.planningView.VirtualRadar = null;
            }
            else
            {
                this.planningView.VirtualRadar = this.planningShell.VirtualRadar;
            }
        }

        public int SlidingViewSize
        {
            get
            {
                // Reports 0 when no tab is open, so callers can subtract it from the map width
                // unconditionally.
                if (this.splitView.SelectedTab == null)
                {
                    return 0;
                }
                else
                {
                    return this.splitView.GetSlidingViewSize(this.splitView.SelectedTab);
                }
            }
        }

        void OnHighlightRequested(object sender, HighlightRequestedEventArgs e)
        {
            // The maximum scale passed when fitting several objects is 5 by default and 0.01 for
            // airfield spot and 2D detail objects, which may also be zoomed in closer.
            double maximumScaleIfMultipleObjects = 5;
            if (e.ZoomAndScrollMap)
            {
                UserInterfaceHelpers.DismissPopovers();
            }

            bool zoomAndScrollTakesIntoConsiderationActiveTabAlpha = true;
            bool forbidCloserZoom = true;

            // Georeferencing objects only close any open tab and never move the map or pick a tab.
            if (e.HighlightObject is GeoReferencingInformation)
            {
                // Never interfere with the map if we are about to show this object. It has its own presentation
                if (splitView.SelectedTab != null)
                {
                    splitView.DismissViewController(splitView.SelectedTab);
                }
                return;
            }
            else if (e.HighlightObject is AirfieldSpotEntity || e.HighlightObject is AirfieldDetail2D)
            {
                forbidCloserZoom = false;
                maximumScaleIfMultipleObjects = 0.01;
            }

            if (e.HighlightGeometries != null && e.ZoomAndScrollMap)
            {
                // Copied into a list so it can be counted and indexed. An empty set stops the
                // handler before the tab selection at the end.
                List<Geometry> highlightThis = new List<Geometry>(e.HighlightGeometries);
                if (highlightThis.Count == 0)
                {
                    return;
                }

                // The region starts at the first geometry's position and grows by each geometry's
                // clipping region or point. Geometries of any other type add nothing.
                SphereRegion region = new SphereRegion(highlightThis[0].GetPosition());
                for (int i = 0; i < highlightThis.Count; i++)
                {
                    MultiplePointsGeometry multiplePoints = highlightThis[i] as MultiplePointsGeometry;
                    PositionGeometry pointGeometry = highlightThis[i] as PositionGeometry;
                    if (multiplePoints != null)
                    {
                        region = SphereRegion.Union(region, multiplePoints.ClippingRegion);
                    }
                    else if (pointGeometry != null)
                    {
                        region.AddRangePoint (pointGeometry.Position);
                    }
                }

                // A NaN longitude start means no usable region was built; the user is told and the
                // map is left alone.
                if (double.IsNaN(region.LongitudeStart))
                {
                    UserInterfaceServices.Instance.ShowMessage("Sorry, we can't show the item you selected. Please let us know about this.");
                    return;
                }

                SizeF newSize = this.mapController.MapView.Bounds.Size;
                // The open tab covers part of the map, so the region is fitted to the remaining
                // width. For example, a 1000-wide map with a 400-wide tab is fitted to 600.
                if (splitView.SelectedTab != null && zoomAndScrollTakesIntoConsiderationActiveTabAlpha)
                {
                    newSize.Width -= splitView.GetSlidingViewSize(splitView.SelectedTab);
                }

                if (newSize.Width <= 0 || newSize.Height <= 0)
                {
                    return;
                }
                
                MercatorProjection newProjection;
                try
                {
                    // A projection failure is rethrown with the region and target size added to
                    // the message.
                    newProjection = MercatorProjection.CreateProjectionFor(region, 
                        maximumScaleIfMultipleObjects, newSize, ScaledRendering.DotsPerInch);
                }
                catch (Exception ex)
                {
                    string msg = "Exception caught when trying to create projection for " + region.ToString() + ", targetSize " + newSize.ToString();
                    throw new Exception(msg, ex);
                }

                if (forbidCloserZoom)
                {
                    // Stops selection from zooming in past the user's view. With a current scale
                    // of 1,000,000 and a computed 100,000, the result is 500,000. With a current
                    // 300,000 it stays at 300,000, and with a current 100,000 it becomes 250,000.
                    // Computed scales above 500,000 are kept as they are.
                    if (newProjection.Scale <= 500000)
                    {
                        // Don't allow us to zoom into objects when they are selected
                        if (this.mapController.MapView.Projection.Scale >= 500000)
                        {
                            newProjection.Scale = 500000;
                        }
                        else if (this.mapController.MapView.Projection.Scale >= 250000)
                        {
                            newProjection.Scale = this.mapController.MapView.Projection.Scale;
                        }
                        else
                        {
                            newProjection.Scale = 250000;
                        }
                    }
                }
                else
                {
                    // Airfield objects may zoom closer, but never below a scale of 5000.
                    newProjection.Scale = Math.Max(newProjection.Scale, 5000);
                }

                // The projection was fitted to the narrowed size, so its client bounds are reset
                // to the full map and its rotation is taken from the current view.
                newProjection.ClientBounds = new RectangleF (0, 0, this.mapController.MapView.Bounds.Width, this.mapController.MapView.Bounds.Height);
                newProjection.Rotation = this.mapController.MapView.Projection.Rotation;
                if (splitView.SelectedTab != null && zoomAndScrollTakesIntoConsiderationActiveTabAlpha)
                {
                    // Moves the pixel offset by half the tab's size to match the narrowed fit. In
                    // the 1000-wide example with a 400-wide tab, X moves by 200.
                    newProjection.PixelOffset = new PointF(newProjection.PixelOffset.X - this.splitView.GetSlidingViewSize(this.splitView.SelectedTab) / 2, newProjection.PixelOffset.Y);
                }

                this.environment.Interface.MapController.MapFollower.SuspendFollowing();
                this.mapController.MapView.AnimateTo(newProjection, 1000);
            }

            // Show the appropriate tab for the object
            if (e.HighlightObject is TafMetarContainer && this.splitView.SelectedTab != this.weatherTab)
            {
                EnsureThisScreenIsShowing();
                this.splitView.TogglePopup(this.weatherTab);
            }
            if (e.HighlightObject is Type && (Type)e.HighlightObject == typeof(AirfieldsListScreen) 
                && this.splitView.SelectedTab != this.airfieldsTab)
            {
                EnsureThisScreenIsShowing();
                this.splitView.TogglePopup(this.airfieldsTab);
            }
        }

        /// <summary>
        /// Pops any screens pushed above this one so the tab it is about to open is visible. It
        /// uses rootNavigationController, which is set in OnAppeared.
        /// </summary>
        void EnsureThisScreenIsShowing()
        {
            if (this.rootNavigationController.DisplayingView != this)
            {
                this.rootNavigationController.PopTo(this, true);
            }
        }

        public bool IsSplitViewOpen
        {
            get { return this.splitView.SelectedTab != null; }
        }

        public void HideSplitView()
        {
            if (this.splitView.SelectedTab != null)
            {
                this.splitView.TogglePopup(this.splitView.SelectedTab);
            }
        }

        public void TrackWaypoint(Garvelix.Aviation.Waypoint waypoint)
        {
            this.environment.InFlightServices.CourseGuard.SetTrackingWaypoint(waypoint);
        }

        /// <summary>
        /// Returns true when the back press was consumed by an open tab, and false to let the
        /// caller handle it.
        /// </summary>
        internal bool HandleBackButton()
        {
            // If a tab is open, either go back up to its first screen or close it
            if (splitView.SelectedTab != null)
            {
                NavigationController navController = splitView.SelectedTab.Content as NavigationController;
                // Only tabs whose content is a NavigationController, currently just the airfields
                // tab, can step back one screen; other tabs close straight away.
                if (navController != null && navController.DisplayingView != navController.FirstView)
                {
                    navController.Pop();
                }
                else
                {
                    splitView.DismissViewController(splitView.SelectedTab);
                }

                return true;
            }

            return false;
        }

        public void OnAppearing()
        {
        }

        public void OnAppeared()
        {
            // The parent is expected to be a NavigationController when this first appears; it is
            // cached for PushScreen and EnsureThisScreenIsShowing.
            if (this.rootNavigationController == null)
            {
                rootNavigationController = (NavigationController)Parent;
            }
            
            ((Android.App.Activity)environment.Interface).Window.SetSoftInputMode(SoftInput.AdjustNothing);

            // Button and tab texts are reapplied on each appearance, so they follow any change of
            // language made while another screen was showing.
            this.planningShell.SetButtonText();

            this.warningsTab.SetLongText(LanguageStrings.HeadingWarnings);
            this.weatherTab.SetLongText(LanguageStrings.HeadingWeather);
            this.airfieldsTab.SetLongText(LanguageStrings.HeadingAirfields);

            UserInterfaceServices.Instance.UpdateText();

            PlanningShellFunctions.RecordTranslatedResourceUsage();

            // The first-run interface and the inactivity service start only after the texts are
            // updated, and run again each time this screen reappears.
            this.environment.ShowFirstRunInterface();
            this.environment.InactivityService.Start();
        }

        public void OnDisappearing()
        {
        }

        public void OnDisappeared()
        {
        }
    }
}
