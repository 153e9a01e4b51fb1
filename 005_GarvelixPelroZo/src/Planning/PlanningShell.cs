/*
 * Builds the planning-mode toolbar and turns each button tap into a popup, dialog or service call
 * on the shared ApplicationEnvironment. The constructor creates the buttons in a fixed order,
 * gives each an alignment and an Importance, and wires their Click handlers. It also subscribes to
 * the undo and internet-usage services, so the undo button's Enabled state and the setup button's
 * background follow events from them. Most handlers anchor a popup on their button, or on what
 * GetButtonOrOverflow returns for it. The Find and Go Flying handlers hold most of the logic:
 * search results drive highlighting and search history, and Go Flying maps a tapped action-sheet
 * index back to a connection key.
 */
using System;
using System.Collections.Generic;
using Android.Graphics;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Analysis;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;
using Color = Android.Graphics.Color;

#pragma warning disable CS0618

namespace Garvelix.PelroZo.Planning
{
	internal class PlanningShell
	{
		ApplicationEnvironment environment;
		PlanningScreen mainScreen;
		PlanVirtualRadar virtualRadar;
		
		ToolBar toolbar;
		ToolBarButton buttonHome, buttonRoute, buttonUndo, buttonWeather, buttonFind, buttonGps, buttonSimulator, buttonPlog, buttonSetup, buttonLogs, buttonHelp;
		/// <summary>
		/// Replaced with a fresh finder, and subscribed again, on every Find tap.
		/// </summary>
		WaypointFinder waypointFinder;
		
		public PlanningShell(ApplicationEnvironment environment, PlanningScreen mainScreen)
		{
			this.environment = environment;
			this.mainScreen = mainScreen;
			virtualRadar = new PlanVirtualRadar(environment, mainScreen);
			
			toolbar = new ToolBar();

			// The toolbar colour's alpha comes from ToolbarOpacity, cast to int for FromArgb.
			toolbar.BackgroundColor = ColorUtility.FromArgb((int) PelroZoColorTable.ToolbarOpacity, PelroZoColorTable.ToolbarColor);

			// Buttons go in as Left (Home, Setup, Find), Center (Route to Help) and Right (Go
			// Flying, Simulate). Importance runs from 5 to 10, and Home and Go Flying hold the
			// highest value. The "Home" label is a literal and is not taken from LanguageStrings,
			// both here and in SetButtonText.
			buttonHome = new ToolBarButton()
			{
				Text = "Home",
				Image = GetImage(PelroZoGraphicResources.HomeIcon),
				Alignment = ToolBarButtonAlignment.Left,
				Importance = 10,
			};
			buttonHome.Click += OnHomeButtonClick;
			toolbar.AddButton(buttonHome);

			buttonSetup = new ToolBarButton()
			{
				Text = LanguageStrings.ButtonSetup,
				Image = GetImage(PelroZoGraphicResources.GearIcon),
				Alignment = ToolBarButtonAlignment.Left,
				Importance = 9,
			};
			buttonSetup.Click += OnSetupButtonClick;
			toolbar.AddButton(buttonSetup);

			buttonFind = new ToolBarButton()
			{
				Text = LanguageStrings.ButtonFind,
				Image = GetImage(PelroZoGraphicResources.SearchIcon),
				Alignment = ToolBarButtonAlignment.Left,
				Importance = 9,
			};
			buttonFind.Click += OnFindButtonClick;
			toolbar.AddButton(buttonFind);

			buttonRoute = new ToolBarButton()
			{
				Text = LanguageStrings.MenuRoute,
				Alignment = ToolBarButtonAlignment.Center,
				Importance = 9
			};
			buttonRoute.Click += OnRouteButtonClick;
			toolbar.AddButton(buttonRoute);
			
			// Undo starts disabled, and only OnUndoChanged enables it.
			buttonUndo = new ToolBarButton()
			{
				Text = LanguageStrings.ButtonUndo,
				Alignment = ToolBarButtonAlignment.Center,
				Importance = 8,
				Enabled = false
			};
			buttonUndo.Click += OnUndoButtonClick;
			toolbar.AddButton(buttonUndo);
			
			buttonWeather = new ToolBarButton()
			{
				Text = LanguageStrings.HeadingWeather,
				Alignment = ToolBarButtonAlignment.Center,
				Importance = 6
			};
			buttonWeather.Click += OnWeatherButtonClick;
			toolbar.AddButton(buttonWeather);
			
			buttonLogs = new ToolBarButton
			{
				Text = LanguageStrings.ButtonLogs,
				Alignment = ToolBarButtonAlignment.Center,
				Importance = 5
			};
			buttonLogs.Click += OnLogsButtonClick;
			toolbar.AddButton(buttonLogs);

			buttonPlog = new ToolBarButton
			{
				Text = LanguageStrings.ButtonPilotLog,
				Alignment = ToolBarButtonAlignment.Center,
				Importance = 7
			};
			buttonPlog.Click += OnPlogButtonClick;
			toolbar.AddButton(buttonPlog);

			buttonHelp = new ToolBarButton
			{
				Text = LanguageStrings.ButtonHelp,
				Alignment = ToolBarButtonAlignment.Center,
				Importance = 7
			};
			buttonHelp.Click += OnHelpButtonClick;
			toolbar.AddButton(buttonHelp);
			
			// Phones get the abbreviated label. SetButtonText repeats the same choice, so the two
			// must stay in step.
			var gpsText = ScaledRendering.IsPhone ? LanguageStrings.ButtonGoFlyingAbbreviated : LanguageStrings.ButtonGoFlying;
			buttonGps = new ToolBarButton()
			{
				Text = gpsText,
				Alignment = ToolBarButtonAlignment.Right,
				Importance = 10,
				ForeColor = PelroZoColorTable.GreenButtonColor
			};
			buttonGps.Click += OnGpsButtonClick;
			toolbar.AddButton(buttonGps);
			
			buttonSimulator = new ToolBarButton()
			{
				Text = LanguageStrings.ButtonSimulate,
				Alignment = ToolBarButtonAlignment.Right,
				Importance = 6,
				ForeColor = PelroZoColorTable.GreenButtonColor
			};
			buttonSimulator.Click += OnSimulatorButtonClick;
			toolbar.AddButton(buttonSimulator);
			
			// Neither handler runs at construction. Undo therefore stays disabled, and Setup keeps
			// its default colour, until each service first raises its event.
			environment.UndoManager.UndoChanged += OnUndoChanged;
			environment.InternetUsageManager.StatusChanged += OnInternetUsageStatusChanged;
		}
		
		void OnReverseButtonClick (object sender, EventArgs e)
		{
			// After the trip is reversed, the filename is cleared, so the reversed trip no longer
			// carries the name of the document it came from.
			environment.Trip.Reverse();
			environment.DocumentManagement.ClearFilename();
		}
		
		void OnInternetUsageStatusChanged (object sender, EventArgs e)
		{
			ToolBarButton button = buttonSetup;
			// Only OfflineDueToException turns Setup red. Every other status resets BackColor to
			// Color.Empty.
			if (environment.InternetUsageManager.Status == InternetUsageStatus.OfflineDueToException)
			{
				button.BackColor = System.Drawing.Color.FromArgb(200, 0, 0);
			}
			else
			{
				button.BackColor = System.Drawing.Color.Empty;
			}
		}
		
		/// <summary>
		/// Hands the bitmap back exactly as given.
		/// </summary>
		System.Drawing.Bitmap GetImage(System.Drawing.Bitmap b)
		{
			return b;
		}
		
		/// <summary>
		/// Reapplies every label from the current LanguageStrings values. It must cover the same
		/// buttons and texts as the constructor.
		/// </summary>
		public void SetButtonText()
		{
			buttonHome.Text = "Home";
			buttonSetup.Text = LanguageStrings.ButtonSetup;
			buttonFind.Text = LanguageStrings.ButtonFind;
			buttonRoute.Text = LanguageStrings.MenuRoute;
			buttonUndo.Text = LanguageStrings.ButtonUndo;
			buttonWeather.Text = LanguageStrings.HeadingWeather;
			buttonLogs.Text = LanguageStrings.ButtonLogs;
			buttonPlog.Text = LanguageStrings.ButtonPilotLog;
			buttonHelp.Text = LanguageStrings.ButtonHelp;
			buttonGps.Text = ScaledRendering.IsPhone ? LanguageStrings.ButtonGoFlyingAbbreviated : LanguageStrings.ButtonGoFlying;
			buttonSimulator.Text = LanguageStrings.ButtonSimulate;
		}
		
		async void OnTestButtonClick(object sender, EventArgs e)
		{
			// Opens the first checklist of the trip's aircraft, so it needs at least one checklist
			// to exist.
			ChecklistEditorScreen screen = new ChecklistEditorScreen(environment.Trip.Aircraft.Checklists[0]);
			UserInterfaceHelpers.LaunchModally(screen, mainScreen, true);
		}

		void OnHelpButtonClick(object sender, EventArgs e)
		{
			var screen = new HelpScreen(environment, mainScreen);
			// Help, like Weather, is anchored to the button itself and not to GetButtonOrOverflow.
			UserInterfaceHelpers.LaunchInPopup(screen, buttonHelp, true);
		}
		
		void OnLogsButtonClick(object sender, EventArgs e)
		{
			var screen = new LogsScreen(mainScreen);
			UserInterfaceHelpers.LaunchInPopup(screen, toolbar.GetButtonOrOverflow(buttonLogs), true);
		}
		
		void OnSetupButtonClick(object sender, EventArgs e)
		{
			var screen = new SettingsScreen(environment, mainScreen);
			UserInterfaceHelpers.LaunchInPopup(screen, toolbar.GetButtonOrOverflow(buttonSetup), true);
		}
		
		void OnFindButtonClick(object sender, EventArgs e)
		{
			waypointFinder = new WaypointFinder(environment.DataManager, environment.PostCodeSearch, WaypointFinderDismissType.Modal);
			waypointFinder.AllowGeometries();
			waypointFinder.EnableAirfieldInformation = true;
			waypointFinder.WaypointSelected += OnFindWaypointSelected;

			// The recent-finds category is added only when history is enabled and at least one
			// stored waypoint resolves. If it isn't added, DefaultItems is left as the finder set
			// it.
			if (environment.Options.SearchHistoryOptions.HistoryCount > 0)
			{
				var category = CreateDefaultFindItemsFromSearchHistory(waypointFinder, environment.Options.SearchHistoryOptions);
				if (category != null)
					waypointFinder.DefaultItems = new List<TableViewCategory>() { category };
			}

			waypointFinder.ShowDialog();

			// The usage event is registered on every Find tap, whether or not a waypoint is then
			// selected.
			ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.OpenedSearch);
		}

		/// <summary>
		/// Resolves stored history entries through the finder's DataManager and returns null when
		/// none resolve. Each waypoint becomes a row, via AddWaypointItem, in one "recent finds"
		/// category with a help footer.
		/// </summary>
		public static TableViewCategory CreateDefaultFindItemsFromSearchHistory(WaypointFinder waypointFinder, SearchHistoryOptions searchHistoryOptions)
		{
			var waypoints = new List<Waypoint>(searchHistoryOptions.GetWaypoints(waypointFinder.DataManager));
			if (waypoints.Count == 0)
				return null;

			var items = new List<TableViewItem>();
			foreach (var w in waypoints)
			{
				waypointFinder.AddWaypointItem(items, w);
			}

			return new TableViewCategory(LanguageStrings.HeadingRecentFinds, items) { Footer = LanguageStrings.HelpWaypointFinderPrompt};
		}

		void OnFindWaypointSelected (object sender, WaypointFinderEventArgs e)
		{
			// An entity selection is highlighted with its own geometry and returns early. It is
			// therefore not added to search history and gets no airfield page or photography
			// offer.
			if (e.Entity != null)
			{
				environment.HighlightingService.RequestHighlight(e.Entity, Entity.GetGeometry(e.Entity));
				return;
			}

			PlanningShellFunctions.HighlightWaypointAtPosition(environment.HighlightingService, environment.DataManager.WaypointManager, e.Position);

			// Only position-based selections are recorded, together with their feature name.
			environment.Options.SearchHistoryOptions.AddRecentSearch(e.Position, e.FeatureName);

			if (e.Information)
			{
				// With the information flag set, the airfield page opens only if an aerodrome sits
				// at exactly this position. Otherwise nothing more happens.
				Aerodrome a = environment.DataManager.WaypointManager.AerodromeManager.FindAt(e.Position);
				if (a != null)
				{
					mainScreen.LaunchFeature(MajorFeature.ShowAirfieldPage, a);
				}
			}
			else
			{
				// Looks for the nearest waypoint within 0.2 of the position. A Town with
				// Importance 6 or more is treated as no match. For example, a town of Importance 7
				// is dropped, but one of 3 suppresses the photography offer.
				var waypoint = environment.DataManager.WaypointManager.FindNearest(e.Position, 0.2);
				if (waypoint is Town && (int)((Town) waypoint).Importance >= 6)
				{
					waypoint = null;
				}
				
				if (waypoint == null)
				{
					// The local function is passed to ShowYesNo as its action. It shows
					// photography for a 0.1 region around the position, labelled by an unnamed
					// user waypoint. Enqueuing the prompt defers it to the environment's operation
					// queue.
					void aerialPhotography () => environment.Interface.MainScreen.ShowAerialPhotography(new SphereRegion(e.Position, 0.1), new UserWaypoint(string.Empty, string.Empty, e.Position), false, null);
					environment.EnqueueOperation(() =>
						UserInterfaceServices.Instance.ShowYesNo("Would you like to view aerial photography at the selected position?", aerialPhotography));
				}
			}
		}
		
		void OnPlogButtonClick(object sender, EventArgs e)
		{
			mainScreen.ShowPilotLog();
		}
		
		void OnUndoChanged (object sender, EventArgs e)
		{
			// Recomputed from the undo manager on every change, so the button tracks CanUndo() and
			// not the event's arguments.
			buttonUndo.Enabled = environment.UndoManager.CanUndo();
		}
		
		void OnUndoButtonClick(object sender, EventArgs e)
		{
			environment.UndoManager.Undo();
		}
		
		void OnRedoButtonClick (object sender, EventArgs e)
		{
			environment.UndoManager.Redo();
		}
		
		public PlanVirtualRadar VirtualRadar
		{
			get { return virtualRadar; }
		}
		
		public ToolBar Toolbar
		{
			get { return toolbar; }
		}

		public ToolBarButton RouteButton
		{
			get { return buttonRoute; }
		}

		void OnGpsButtonClick(object sender, EventArgs e)
		{
			// Open popovers are dismissed first on both paths, direct launch and action sheet.
			UserInterfaceHelpers.DismissPopovers();

			var thirdPartyOptions = environment.Options.ThirdPartyDeviceOptions;
			var customDeviceOptions = environment.Options.CustomDeviceOptions;
			// With no third-party device selected and no custom device available, navigation
			// starts at once with the "default" source and no sheet appears.
			if (!thirdPartyOptions.AnyDeviceSelected && !customDeviceOptions.AnyGoFlyingDeviceAvailable)
			{
				DeviceConnectionShell.LaunchNavigationMode(environment, "default");
				return;
			}

			var actions = new SimpleActionSheet(LanguageStrings.ButtonGoFlying);

			// Index 0 is always location services. Each later button is added together with a key
			// in devices, in the same order, so sheet index i maps to devices[i - 1].
			actions.AddButton("Use Location Services");

			var devices = new List<string>();
			if (thirdPartyOptions.FlarmDevice)
			{
				actions.AddButton("Use FLARM with Air Connect");
				devices.Add("flarm");
			}
			if (thirdPartyOptions.AirAvionicsAT1)
			{
				actions.AddButton("Use Air Avionics AT-1");
				devices.Add("AirAvionicsAT1");
			}
			if (thirdPartyOptions.PowerFlarmFusion)
			{
				actions.AddButton("Use PowerFLARM Fusion/Flex");
				devices.Add("PowerFlarmFusion");
			}
			if (thirdPartyOptions.SkyEcho2)
			{
				actions.AddButton("Use uAvionix SkyEcho 2");
				devices.Add("skyecho2");
			}
			if (thirdPartyOptions.Gdl90Device)
			{
				actions.AddButton("Use GDL90 Compatible Device");
				devices.Add("gdl90");
			}
			if (thirdPartyOptions.PilotAware)
			{
				actions.AddButton("Use PilotAware");
				devices.Add("pilotaware");
			}
			if (thirdPartyOptions.GalsavexSkyView)
			{
				actions.AddButton("Use Galsavex SkyView");
				devices.Add("dynonskyview");
			}
			if (thirdPartyOptions.AvidyneIfd)
			{
				actions.AddButton("Use Avidyne IFD");
				devices.Add("avidyneifd");
			}
			if (thirdPartyOptions.Flybox)
			{
				actions.AddButton("Use Flybox");
				devices.Add("flybox");
			}
			if (thirdPartyOptions.Levil)
			{
				actions.AddButton("Use Levil Device");
				devices.Add("levil");
			}
			if (thirdPartyOptions.XPlane)
			{
				actions.AddButton("Use X-Plane");
				devices.Add("xplane");
			}
			// Only custom devices that are NMEA sources get a button. Their key is "nmea|"
			// followed by the device's Transport.
			foreach (CustomDeviceDefinition device in customDeviceOptions.Devices)
			{
				if (device.IsNmeaSource)
				{
					actions.AddButton("Use " + device.Name);
					devices.Add("nmea|" + device.Transport);
				}
			}

			// Example: if only the second and fifth options are enabled, the sheet shows three
			// buttons. Index 1 launches devices[0] and index 2 launches devices[1]. Adding a
			// button without its matching key would shift every later mapping.
			actions.ButtonClicked += (o, ev) =>
			{
				if (ev.ButtonIndex == 0)
				{
					DeviceConnectionShell.LaunchNavigationMode(environment, "default");
					return;
				}
				DeviceConnectionShell.LaunchNavigationMode(environment, devices[ev.ButtonIndex - 1]);
			};
            actions.Show(environment.Interface.MainScreen, buttonGps);
		}
		
		void OnSimulatorButtonClick(object sender, EventArgs e)
		{
			UserInterfaceHelpers.DismissPopovers();
			PlanningShellFunctions.LaunchSimulator(environment);
		}
		
		void OnHomeButtonClick(object sender, EventArgs e)
		{
			// With no home position set, a modal airfield-only finder asks for one. Its selection
			// is stored in the options before Home centres the map, so later taps take the direct
			// branch.
			if (environment.Options.PlanningOptions.HomeAirfieldPosition == EarthPosition.Unknown)
			{
				// No postcode search is passed here, unlike the Find button's finder.
				var homeFinder = new WaypointFinder(environment.DataManager, null, WaypointFinderDismissType.Modal);
				homeFinder.AirfieldMode = true;
				homeFinder.Title = SettingsScreen.TrimColon(LanguageStrings.LabelHomeAirfield);
				homeFinder.WaypointSelected += (s, e2) => {
					environment.Options.PlanningOptions.HomeAirfieldPosition = e2.Position;
					PlanningShellFunctions.Home(environment.Interface.MapController.MapView, environment.Options.PlanningOptions);
				};

				homeFinder.ShowDialog();
			}
			else
			{
				PlanningShellFunctions.Home(environment.Interface.MapController.MapView, environment.Options.PlanningOptions);
			}
		}
		
		void OnRouteButtonClick(object sender, EventArgs e)
		{
			UserInterfaceHelpers.LaunchInPopup(new RouteMenu(environment, mainScreen), toolbar.GetButtonOrOverflow(buttonRoute), true);
		}
		
		void OnWeatherButtonClick(object sender, EventArgs e)
		{
			UserInterfaceHelpers.LaunchInPopup(new WeatherToolsScreen(environment), buttonWeather, true);
		}
	}
}
