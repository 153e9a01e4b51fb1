/*
 * Builds the setup menu as three table sections and opens a sub-screen for each tapped row.
 * Waypoints and navigation options close popovers and launch modally over the main screen. Chart,
 * orientation, instruments and connectivity are pushed on the navigation stack. Two switch rows
 * bind to option properties by name. Each handler creates a new screen and stores it in a field,
 * replacing any earlier one.
 */
using System;
using System.Collections.Generic;

using Android.Content;

using Garvelix.Aviation;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Navigation
{
	internal class SettingsMenu : SimpleTableViewController
	{
		private ApplicationEnvironment environment;
		/// <summary>
		/// Supplies the map controller (projection centre and follower) and acts as the parent for
		/// modal launches.
		/// </summary>
		private PlanningScreen mainScreen;
		private ChartOrientationMenu chartOrientationMenu;
		private ChartScreen chartScreen;
		private NavigationOptionsScreen navigationOptionsScreen;
		private InstrumentsMenu instrumentsMenu;
		private CommunicationOptionsScreen communicationOptionsScreen;
		private WaypointsScreen waypointsScreen;

		public SettingsMenu(ApplicationEnvironment environment, PlanningScreen mainScreen)
			: base(mainScreen.Context)
		{
			this.environment = environment;
			this.mainScreen = mainScreen;

			Title = LanguageStrings.ButtonSetup;
		}

		protected override TableViewItemSource PopulateCore()
		{
			List<TableViewCategory> categories = new List<TableViewCategory>();
			List<TableViewItem> items = new List<TableViewItem>();

			items.Add(new TableViewItem(LanguageStrings.ButtonWaypoints) { Image = SettingsScreen.waypointImage });
			// Uses a named handler, while the other rows attach anonymous delegates to the last
			// added item.
			items[items.Count - 1].Clicked += OnWaypointsButtonClicked;
			categories.Add(new TableViewCategory(null, items));

			items = new List<TableViewItem>();
			items.Add(new TableViewItem(LanguageStrings.ButtonChart) { Accessory = TableCellAccessory.RightArrow });
			items[items.Count - 1].Clicked += delegate { ShowChartScreen(); };
			items.Add(new TableViewItem(LanguageStrings.MenuOrientation) { Accessory = TableCellAccessory.RightArrow });
			items[items.Count - 1].Clicked += delegate { ShowChartOrientationMenu(); };
			// Property names are strings, so renaming FollowEnabled or ShowBreadcrumbs is not
			// caught by the compiler.
			items.Add(new TableViewBoundSwitchItem(LanguageStrings.MenuFollowPosition,
				environment.Options.AircraftDisplayOptions, "FollowEnabled"));
			items.Add(new TableViewBoundSwitchItem(LanguageStrings.MenuShowBreadcrumbs,
				environment.Options.BreadcrumbOptions, "ShowBreadcrumbs"));
			categories.Add(new TableViewCategory(null, items));

			items = new List<TableViewItem>();
			items.Add(new TableViewItem(LanguageStrings.MenuInstruments) { Accessory = TableCellAccessory.RightArrow });
			items[items.Count - 1].Clicked += delegate { ShowInstrumentsScreen(); };
			// This row has no right-arrow accessory, and its handler opens a modal screen instead
			// of pushing one.
			items.Add(new TableViewItem(LanguageStrings.MenuNavigationOptions));
			items[items.Count - 1].Clicked += delegate { ShowNavigationOptionsScreen(); };
			items.Add(new TableViewItem(LanguageStrings.MenuConnectivityOptions) { Accessory = TableCellAccessory.RightArrow });
			items[items.Count - 1].Clicked += delegate { ShowCommunicationOptionsScreen(); };
			categories.Add(new TableViewCategory(null, items));

			return new TableViewItemSource(categories);
		}

		private void OnWaypointsButtonClicked(object sender, EventArgs e)
		{
			UserInterfaceHelpers.DismissPopovers();

			// The waypoints screen starts from the map's projection centre as read at tap time.
			this.waypointsScreen = new WaypointsScreen(this.environment.DataManager,
										this.environment.PostCodeSearch,
										this.environment.InFlightServices.NavigationData,
										this.environment.HighlightingService,
										this.environment.ConnectivityQueue,
										this.mainScreen.MapController.MapView.Projection.CentrePoint);

			UserInterfaceHelpers.LaunchModally(this.waypointsScreen, this.mainScreen, true);
		}

		private void ShowChartScreen()
		{
			this.chartScreen = new ChartScreen(this.environment);
			UserInterfaceHelpers.PushOnStack(this.chartScreen);
		}

		private void ShowChartOrientationMenu()
		{
			// Passes the same AircraftDisplayOptions whose FollowEnabled property the switch row
			// above binds.
			this.chartOrientationMenu = new ChartOrientationMenu(this.mainScreen.MapController.MapFollower, this.environment.Options.AircraftDisplayOptions);
			UserInterfaceHelpers.PushOnStack(this.chartOrientationMenu);
		}

		private void ShowCommunicationOptionsScreen()
		{
			this.communicationOptionsScreen = new CommunicationOptionsScreen(Context, this.environment);
			UserInterfaceHelpers.PushOnStack(this.communicationOptionsScreen);
		}

		private void ShowInstrumentsScreen()
		{
			// Uses the base controller's Context together with the instrument options.
			this.instrumentsMenu = new InstrumentsMenu(Context, this.environment.Options.InstrumentOptions);
			UserInterfaceHelpers.PushOnStack(this.instrumentsMenu);
		}

		private void ShowNavigationOptionsScreen()
		{
			// Closes popovers first, as the waypoints handler does, before the modal launch.
			UserInterfaceHelpers.DismissPopovers();

			this.navigationOptionsScreen = new NavigationOptionsScreen(this.environment, this.environment.Options, this.environment.InFlightServices);

			UserInterfaceHelpers.LaunchModally(this.navigationOptionsScreen, this.mainScreen, true);
		}
	}
}
