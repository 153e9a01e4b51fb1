/*
 * Builds the root navigation menu once in the constructor: a view switch plus Flight, Chart,
 * Settings and System submenus, each item wired to a handler that acts on the shared
 * ApplicationEnvironment. Item text, check marks and enabled states are refreshed in BeforePopup
 * handlers just before a menu opens, reading current options and services. The Logging submenu is
 * cleared and refilled each time it opens, according to the journey logger's state. Handlers
 * toggle option flags, set the map follow mode, call logging, GPS or map services, or open modal
 * windows owned by the interface form and disposed when closed.
 */
using System;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Analysis;
using Garvelix.PelroZo.IO.SkyView;
using Garvelix.PelroZo.UI;
using System.Windows.Forms;
using Garvelix.PelroZo.Properties;

namespace Garvelix.PelroZo.Navigation
{
	/// <summary>
	/// Defines the start menu
	/// </summary>
	internal class StartMenu : MenuItem
	{
		/// <summary>
		/// Shared by every handler for options, services, the trip and the interface form.
		/// </summary>
		private ApplicationEnvironment environment;
		/// <summary>
		/// Kept as fields because popup handlers change their text, checks or sub-items after
		/// construction.
		/// </summary>
		private MenuItem menuChart;
		private MenuItem menuChartShowEntireRoute;
		private MenuItem menuChartFollowPosition;
		private MenuItem menuChartAutoZoom;
		private MenuItem menuChartOrientation;
		private MenuItem menuBriefing;
		private MenuItem menuLogging;
		private MenuItem menuFlightBreadcrumbs;
		private MenuItem menuSwitchView;
		
		public StartMenu(ApplicationEnvironment environment)
		{
			this.environment = environment;
			
			// Main menu

			menuSwitchView = new MenuItem("Switch View");
			// "Switch View" is shown only until the first popup, when OnBeforePopup replaces it
			// with the target view's name.
			menuSwitchView.Activate += new EventHandler(OnSwitchView);
			SubItems.Add(menuSwitchView);
			
			SubItems.Add(new MenuSeparator());
			
			// Flight menu
			
			MenuItem menuFlight = new MenuItem("Flight");

			menuFlight.SubItems.Add(new MenuItem("Direct To..."));
			// Throughout the constructor, an item is added and then subscribed through the last
			// index, which relies on Add appending at the end.
			menuFlight.SubItems[menuFlight.SubItems.Count - 1].Activate += new EventHandler(OnFlightDirectTo);
			
			menuLogging = new MenuItem("Logging");
			menuFlight.SubItems.Add(menuLogging);
			// This item is removed by OnLoggingBeforePopup, which clears and refills the list each
			// time the submenu opens.
			menuLogging.SubItems.Add(new MenuItem("placeholder"));
			menuLogging.BeforePopup += new EventHandler(OnLoggingBeforePopup);
			
			// Its text flips between Show and Hide in OnFlightBeforePopup to match the breadcrumb
			// option.
			menuFlightBreadcrumbs = new MenuItem("Show Breadcrumbs");
			menuFlight.SubItems.Add(menuFlightBreadcrumbs);
			menuFlight.SubItems[menuFlight.SubItems.Count - 1].Activate += new EventHandler(OnFlightShowBreadcrumbs);

			menuFlight.SubItems.Add(new MenuItem("Timers"));
			menuFlight.SubItems[menuFlight.SubItems.Count - 1].Activate += new EventHandler(OnFlightTimers);

			menuFlight.SubItems.Add(new MenuItem("Notepad"));
			menuFlight.SubItems[menuFlight.SubItems.Count - 1].Activate += new EventHandler(OnFlightNotepad);
			
			menuFlight.BeforePopup += new EventHandler(OnFlightBeforePopup);
			SubItems.Add(menuFlight);
			
			// Chart menu
			
			menuChart = new MenuItem(LanguageStrings.MenuChart);

			menuChartShowEntireRoute = new MenuItem("Show Entire Route");
			menuChart.SubItems.Add(menuChartShowEntireRoute);
			menuChart.SubItems[menuChart.SubItems.Count - 1].Activate += new EventHandler(OnChartShowEntireRoute);
			
			menuChart.SubItems.Add(new MenuItem("Go To Waypoint..."));
			menuChart.SubItems[menuChart.SubItems.Count - 1].Activate += new EventHandler(OnChartFindWaypoint);

			menuChart.SubItems.Add(new MenuSeparator());

			// Its three items must stay in North, Track, Course order, because
			// OnChartOrientationBeforePopup checks them by index 0 to 2.
			menuChartOrientation = new MenuItem(LanguageStrings.MenuOrientation);
			menuChartOrientation.BeforePopup += new EventHandler(OnChartOrientationBeforePopup);
			menuChart.SubItems.Add(menuChartOrientation);
			
			menuChartOrientation.SubItems.Add(new MenuItem(LanguageStrings.ButtonNorthUp));
			menuChartOrientation.SubItems[menuChartOrientation.SubItems.Count - 1].Activate += new EventHandler(OnChartOrientationNorthUp);
			
			menuChartOrientation.SubItems.Add(new MenuItem(LanguageStrings.ButtonTrackUp));
			menuChartOrientation.SubItems[menuChartOrientation.SubItems.Count - 1].Activate += new EventHandler(OnChartOrientationTrackUp);
			
			menuChartOrientation.SubItems.Add(new MenuItem(LanguageStrings.ButtonCourseUp));
			menuChartOrientation.SubItems[menuChartOrientation.SubItems.Count - 1].Activate += new EventHandler(OnChartOrientationCourseUp);
			
			menuChartFollowPosition = new MenuItem(LanguageStrings.MenuFollowPosition);
			menuChart.SubItems.Add(menuChartFollowPosition);
			menuChart.SubItems[menuChart.SubItems.Count - 1].Activate += new EventHandler(OnChartFollowPosition);

			menuChartAutoZoom = new MenuItem("Auto Zoom");
			menuChart.SubItems.Add(menuChartAutoZoom);
			menuChart.SubItems[menuChart.SubItems.Count - 1].Activate += new EventHandler(OnChartAutoZoom);

			menuChart.SubItems.Add(new MenuItem("TerrainSafe"));
			// The check mark is set once here from MappingOptions.WeekendView. Neither
			// OnChartBeforePopup nor OnToggleTerrainSafe changes it.
			menuChart.SubItems[menuChart.SubItems.Count - 1].Checked = environment.Options.MappingOptions.WeekendView;
			menuChart.SubItems[menuChart.SubItems.Count - 1].Activate += new EventHandler(OnToggleTerrainSafe);
			
			SubItems.Add(menuChart);
			menuChart.BeforePopup += new EventHandler(OnChartBeforePopup);
			
			MenuItem menuSettings = new MenuItem(LanguageStrings.MenuSettings);
			
			menuSettings.SubItems.Add(new MenuItem(LanguageStrings.MenuPreferences));
			menuSettings.SubItems[menuSettings.SubItems.Count - 1].Activate += new EventHandler(OnSettingsPreferences);
			
			menuSettings.SubItems.Add(new MenuItem(LanguageStrings.MenuWarnings));
			menuSettings.SubItems[menuSettings.SubItems.Count - 1].Activate += new EventHandler(OnSettingsWarningOptions);

			menuSettings.SubItems.Add(new MenuItem(LanguageStrings.MenuInstruments));
			menuSettings.SubItems[menuSettings.SubItems.Count - 1].Activate += new EventHandler(OnSettingsInstruments);
			
			menuSettings.SubItems.Add(new MenuItem(LanguageStrings.MenuOptionsChangeUnits));
			menuSettings.SubItems[menuSettings.SubItems.Count - 1].Activate += new EventHandler(OnSettingsChangeUnits);

			SubItems.Add(new MenuSeparator());
			SubItems.Add(menuSettings);
			
			// System menu
			
			MenuItem menuSystem = new MenuItem("System");
			
			menuSystem.SubItems.Add(new MenuItem("Minimize Window"));
			menuSystem.SubItems[menuSystem.SubItems.Count - 1].Activate += new EventHandler(OnSystemMinimizeWindow);
			
			menuSystem.SubItems.Add(new MenuSeparator());
			menuSystem.SubItems.Add(new MenuItem(LanguageStrings.MenuStopNavigating));
			menuSystem.SubItems[menuSystem.SubItems.Count - 1].Activate += new EventHandler(OnSystemExit);
			SubItems.Add(menuSystem);
		}
		
		/// <summary>
		/// Sends the selected journey to the primary GPS only when that device is a SkyViewGps and
		/// the journey has at least one leg.
		/// </summary>
		private void OnTest(object sender, EventArgs e)
		{
			SkyViewGps device = environment.InFlightServices.GpsServices.PrimaryDevice as SkyViewGps;
			if (device != null && environment.Trip.SelectedJourney.Legs.Count != 0) {
				device.TransferFlightplan(environment.Trip.SelectedJourney, environment.DataManager);
			}
		}

		protected internal override void OnBeforePopup(EventArgs e)
		{
			base.OnBeforePopup(e);
			// The map's parent is cast to FlightDisplay, so any other parent type throws
			// InvalidCastException. The item names the view it will switch to.
			FlightDisplay display = (FlightDisplay) environment.Interface.Map.Parent;
			menuSwitchView.Text = display.DisplayType == FlightDisplayType.Chart ? "Instrument View" : "Chart View";
		}
		
		private void OnSwitchView(object sender, EventArgs e)
		{
			FlightDisplay display = (FlightDisplay) environment.Interface.Map.Parent;
			display.AnimateViewTransition();
		}

		private void OnFlightDirectTo(object sender, EventArgs e)
		{
			// Direct To needs a known position; without one, a warning is shown instead of the
			// window.
			if (environment.InFlightServices.NavigationData.Position == Garvelix.Mapping.EarthPosition.Unknown) {
				environment.Interface.ShowWarningMessage(LanguageStrings.NoticePositionRequired);
			} else {
				DirectToWindow.ShowShell(environment);
			}
		}
		
		private void OnFlightNotepad(object sender, EventArgs e)
		{
			// The dialog is owned by the interface form and disposed by the using block once it
			// closes.
			using (NotepadWindow w = new NotepadWindow())
				w.ShowDialog(environment.Interface);
		}

		private void OnFlightTimers(object sender, EventArgs e)
		{
			using (TimersWindow w = new TimersWindow(environment.InFlightServices.TimerService))
				w.ShowDialog(environment.Interface);
		}
		
		private void OnLoggingBeforePopup(object sender, EventArgs e)
		{
			JourneyLogger service = environment.InFlightServices.JourneyLogger;
				
			// rebuild list of menu items
			menuLogging.SubItems.Clear();
			
			// With no log, both entries start manual logging, differing only in the first event
			// recorded.
			if (service.CurrentLog == null) {
				
				menuLogging.SubItems.Add(new MenuItem("Log Engine On"));
				menuLogging.SubItems[menuLogging.SubItems.Count - 1].Activate += new EventHandler(OnStartLoggingEngineOn);
				
				menuLogging.SubItems.Add(new MenuItem("Log Off Blocks"));
				menuLogging.SubItems[menuLogging.SubItems.Count - 1].Activate += new EventHandler(OnStartLoggingOffBlocks);
				
			} else if (!service.StartedAutomatically) {
				
				if (service.CurrentLog.CanLogEngineStart()) {
					
					menuLogging.SubItems.Add(new MenuItem("Log Engine On"));
					menuLogging.SubItems[menuLogging.SubItems.Count - 1].Activate += new EventHandler(OnStartLoggingEngineOn);
					
				}
				
				if (service.CurrentLog.CanLogEngineStop()) {
						
					menuLogging.SubItems.Add(new MenuItem("Log Engine Off"));
					menuLogging.SubItems[menuLogging.SubItems.Count - 1].Activate += new EventHandler(OnLogEngineOff);
					
				}
				
				if (service.CurrentLog.CanLogOffBlocks()) {
						
					menuLogging.SubItems.Add(new MenuItem("Log Off Blocks"));
					menuLogging.SubItems[menuLogging.SubItems.Count - 1].Activate += new EventHandler(OnLogOffBlocks);
					
				}
				
				if (service.CurrentLog.CanLogOnBlocks()) {
						
					menuLogging.SubItems.Add(new MenuItem("Log On Blocks"));
					menuLogging.SubItems[menuLogging.SubItems.Count - 1].Activate += new EventHandler(OnLogOnBlocks);
						
				}
					
			}
			
			// The disabled entry keeps the submenu from being empty. It shows for automatic
			// logging, or when a manual log allows no further event.
			if (menuLogging.SubItems.Count == 0) {
				
				menuLogging.SubItems.Add(new MenuItem("Logging Automatically") { Enabled = false });
				
			}
		}
		
		private void OnLogEngineOff(object sender, EventArgs e)
		{
			// Engine off is recorded and then ends the log.
			environment.InFlightServices.JourneyLogger.CurrentLog.LogEvent(FlightLogEventType.EngineOff);
			environment.InFlightServices.JourneyLogger.StopLogging();
		}
		
		private void OnLogOnBlocks(object sender, EventArgs e)
		{
			environment.InFlightServices.JourneyLogger.CurrentLog.LogEvent(FlightLogEventType.OnBlocks);
			
			// If the engine was never logged as started, then stop the log
			if (environment.InFlightServices.JourneyLogger.CurrentLog.FindEvent(FlightLogEventType.EngineOn) == null)
				environment.InFlightServices.JourneyLogger.StopLogging();
		}
		
		private void OnLogOffBlocks(object sender, EventArgs e)
		{
			environment.InFlightServices.JourneyLogger.CurrentLog.LogEvent(FlightLogEventType.OffBlocks);
		}
		
		private void OnStartLoggingOffBlocks(object sender, EventArgs e)
		{
			// Manual logging begins with the given event, and the log that results makes
			// CurrentLog non-null for the next popup.
			environment.InFlightServices.JourneyLogger.StartLoggingManually(FlightLogEventType.OffBlocks);
		}
		
		private void OnStartLoggingEngineOn(object sender, EventArgs e)
		{
			environment.InFlightServices.JourneyLogger.StartLoggingManually(FlightLogEventType.EngineOn);
		}
		
		private void OnFlightBeforePopup(object sender, EventArgs e)
		{
			menuFlightBreadcrumbs.Text = environment.Options.BreadcrumbOptions.ShowBreadcrumbs ? "Hide Breadcrumbs" : "Show Breadcrumbs";
		}
		
		private void OnFlightShowBreadcrumbs(object sender, EventArgs e)
		{
			// The menu text follows at the next popup through OnFlightBeforePopup.
			environment.Options.BreadcrumbOptions.ShowBreadcrumbs = !environment.Options.BreadcrumbOptions.ShowBreadcrumbs;
		}
		
		private void OnSystemExit(object sender, EventArgs e)
		{
			// Stop Navigating only asks the GPS services to close the device; no window is closed
			// here.
			environment.InFlightServices.GpsServices.CloseDevice();
		}
		
		private void OnSystemMinimizeWindow(object sender, EventArgs e)
		{
			environment.Interface.WindowState = FormWindowState.Minimized;
		}
		
		private void OnSettingsInstruments(object sender, EventArgs e)
		{
			using (InstrumentOptionsWindow window = new InstrumentOptionsWindow(environment.Options.InstrumentOptions, environment.Options.ExtendedCentrelineOptions)) {
				window.ShowDialog(environment.Interface);
			}
		}

		private void OnSettingsChangeUnits(object sender, EventArgs e)
		{
			using (UnitsWindow window = new UnitsWindow(environment)) {
				window.ShowDialog(environment.Interface);
			}
		}
		
		private void OnSettingsWarningOptions(object sender, EventArgs e)
		{
			using (NavigationOptionsWindow window = new NavigationOptionsWindow(environment)) {
				window.ShowDialog(environment.Interface);
			}
		}

		private void OnSettingsPreferences(object sender, EventArgs e)
		{
			using (PlanningOptionsWindow window = new PlanningOptionsWindow(environment)) {
				window.ShowDialog(environment.Interface);
			}
		}
		
		private void OnChartOrientationBeforePopup(object sender, EventArgs e)
		{
			// The indices match the Orientation sub-items added in the constructor.
			menuChartOrientation.SubItems[0].Checked = environment.Options.AircraftDisplayOptions.MapFollowMode == Drawing.MapFollowMode.FollowNorthUp;
			menuChartOrientation.SubItems[1].Checked = environment.Options.AircraftDisplayOptions.MapFollowMode == Drawing.MapFollowMode.FollowHeadingUp;
			menuChartOrientation.SubItems[2].Checked = environment.Options.AircraftDisplayOptions.MapFollowMode == Drawing.MapFollowMode.FollowCourseUp;
		}

		private void OnChartOrientationNorthUp(object sender, EventArgs e)
		{
			environment.Options.AircraftDisplayOptions.MapFollowMode = Drawing.MapFollowMode.FollowNorthUp;
		}
		
		private void OnChartOrientationTrackUp(object sender, EventArgs e)
		{
			// The "Track Up" item sets FollowHeadingUp.
			environment.Options.AircraftDisplayOptions.MapFollowMode = Drawing.MapFollowMode.FollowHeadingUp;
		}
		
		private void OnChartOrientationCourseUp(object sender, EventArgs e)
		{
			environment.Options.AircraftDisplayOptions.MapFollowMode = Drawing.MapFollowMode.FollowCourseUp;
		}
		
		private void OnToggleTerrainSafe(object sender, EventArgs e)
		{
			// Toggles by type. An existing RelativeTerrainShader is removed, and any other value,
			// including null, is replaced by a new shader built on the navigation data.
			Mapping.IMapLineStyle ls = environment.Interface.MapController.DynamicTerrain;
			if (ls is Mapping.RelativeTerrainShader)
				environment.Interface.MapController.DynamicTerrain = null;
			else
				environment.Interface.MapController.DynamicTerrain = new Mapping.RelativeTerrainShader(environment.InFlightServices.NavigationData);
		}

		private void OnChartBeforePopup(object sender, EventArgs e)
		{
			// Show Entire Route is disabled when the selected journey has no legs.
			menuChartShowEntireRoute.Enabled = environment.Trip.SelectedJourney.Legs.Count != 0;
			menuChartFollowPosition.Checked = environment.Options.AircraftDisplayOptions.FollowEnabled;
			// While auto zoom is enabled but suspended, the item is unchecked and reads "Resume
			// Auto Zoom"; activating it resumes instead of toggling the option.
			if (environment.Interface.MapController.MapFollower.IsAutoZoomEnabledButSuspended) {
				menuChartAutoZoom.Checked = false;
				menuChartAutoZoom.Text = "Resume Auto Zoom";
			} else {
				menuChartAutoZoom.Text = "Auto Zoom";
				menuChartAutoZoom.Checked = environment.Options.AircraftDisplayOptions.AutoZoom;
			}
		}

		private void OnChartFollowPosition(object sender, EventArgs e)
		{
			environment.Options.AircraftDisplayOptions.FollowEnabled = !environment.Options.AircraftDisplayOptions.FollowEnabled;
		}
		
		private void OnChartAutoZoom(object sender, EventArgs e)
		{
			// Mirrors OnChartBeforePopup: the suspended case resumes, and otherwise the AutoZoom
			// option flips.
			if (environment.Interface.MapController.MapFollower.IsAutoZoomEnabledButSuspended)
				environment.Interface.MapController.MapFollower.ResumeAutoZoom();
			else
				environment.Options.AircraftDisplayOptions.AutoZoom = !environment.Options.AircraftDisplayOptions.AutoZoom;
		}
		
		private void OnChartFindWaypoint(object sender, EventArgs e)
		{
			using (WaypointFinder w = new WaypointFinder(environment.DataManager, environment.PostCodeSearch)) {
				// Each selection highlights the waypoint at the chosen position while the dialog
				// stays open.
				w.WaypointSelected += delegate(object sender2, WaypointFinderEventArgs e2) {
					Planning.PlanningShellFunctions.HighlightWaypointAtPosition(environment.HighlightingService, environment.DataManager.WaypointManager, e2.Position);
				};
				w.ShowDialog(environment.Interface);
			}
		}
		
		private void OnChartShowEntireRoute(object sender, EventArgs e)
		{
			// Following is suspended before zooming to the route, so the follower does not move
			// the view back to the follow position.
			environment.Interface.MapController.MapFollower.SuspendFollowing();
			environment.Interface.MapController.ZoomToRoute();
		}
	}
}
