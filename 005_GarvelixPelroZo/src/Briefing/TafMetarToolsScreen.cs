using System;
using System.Collections.Generic;
using System.Linq;

using Android.Content;
using Android.Widget;
using Android.Views;
using Android.Graphics;
using Android.Text;
using Android.Util;

using Garvelix.Aviation;

using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Briefing
{
	/// <summary>
	/// Screen which has UI elements for working with weather.
	/// </summary>
	internal class TafMetarToolsScreen : SimpleTableViewController
	{
		#region Fields
		
		/// <summary>
		/// The owner, which will get us back when we dismiss ourselves.
		/// </summary>
		private TafMetarBriefingScreen parent;

		/// <summary>
		/// Provides default measurement and formatting units.
		/// </summary>
		private ApplicationEnvironment environment;

		/// <summary>
		/// Gives us access to navigation data.
		/// </summary>
		private DataManager dataManager;

		/// <summary>
		/// Manages most TAF and METAR lookups.
		/// </summary>
		private TafMetarService tafMetarDownloadManager;

		/// <summary>
		/// Manages download of atmospheric data.
		/// </summary>
		private AtmosphericModelManager atmosphericModel;

		/// <summary>
		/// Needed when we push into the TafMetarSummariesScreen hierarchy,
		/// because that needs it for creating a weather overlay in a
		/// fullscreen map.
		/// </summary>
		private MapHighlightingService highlightingService;

		/// <summary>
		/// Preferences for display of weather warnings.
		/// </summary>
		private WeatherWarningOptions warningOptions;
		
		/// <summary>
		/// The map controller, needed for determining whether weather annotations is off.
		/// </summary>
		private AviationMapController mapController;

		/// <summary>
		/// Picker for time of forecast for wind analysis.
		/// </summary>
		private WeatherTimePicker timePicker;

		/// <summary>
		/// Button for closing the screen.
		/// </summary>
		private TableViewButton closeButton;

		#endregion Fields

		#region Temporal incongruences

#region TafMetarToolsScreen

		/// <summary>
		/// Creates a new instance.
		/// </summary>
		public TafMetarToolsScreen(TafMetarBriefingScreen parent, ApplicationEnvironment environment, DataManager dataManager, TafMetarService tafMetarDownloadManager, AtmosphericModelManager atmosphericModel, WeatherWarningOptions warningOptions, AviationMapController mapController, MapHighlightingService highlightingService)
			: base(parent.Context)
		{
			this.parent = parent;
			this.environment = environment;
			this.dataManager = dataManager;
			this.tafMetarDownloadManager = tafMetarDownloadManager;
			this.atmosphericModel = atmosphericModel;
			this.warningOptions = warningOptions;
			this.mapController = mapController;
			this.highlightingService = highlightingService;
			
			Title = LanguageStrings.ButtonTools;
			
			// The warning header is decided once, at construction. If the annotation type changes
			// while this screen exists, the header does not appear or disappear.
			if (mapController.MapOptions.MapAnnotation != MapAnnotationType.Weather)
			{
				PlanningWarning warning = new PlanningWarning(Guid.NewGuid(), "Weather annotations are currently turned off. To turn them on, use the " + LanguageStrings.ButtonChart + " screen.", PelroZoColorTable.YellowPlanningWarningColors);
				PlanningWarningView displayWarning = new PlanningWarningView(Context, warning);
				HeaderView = displayWarning;
			}
		}

		#endregion TafMetarToolsScreen
		
		#region OnDisappeared

		/// <summary>
		/// Releases the time picker when the screen disappears.
		/// </summary>
		public override void OnDisappeared()
		{
			// The picker is disposed only after the base class has processed the disappearance.
			// PopulateCore creates a new picker while this field is null, so the screen works
			// again if it reappears.
			base.OnDisappeared();

			// Manually Dispose the time picker, because it registered to receive
			// TimeUpdated. This call makes sure that the subscription is removed
			// when it's no longer needed.
			if (timePicker != null)
			{
				timePicker.Dispose();
				timePicker = null;
			}
		}
		#endregion OnDisappeared

		#region SetEnrouteWindConditions

		/// <summary>
		/// Called from a button to set environmental wind conditions.
		/// </summary>
		void SetEnrouteWindConditions()
		{
			parent.SetEnrouteWindConditions();
		}

		#endregion SetEnrouteWindConditions
		
		#region CleanPopoverForWeatherManipulation

		private void CleanPopoverForWeatherManipulation()
		{
		}

		#endregion CleanPopoverForWeatherManipulation

#endregion Temporal incongruences

		/// <summary>
		/// Displays the tool buttons.
		/// </summary>
		protected override TableViewItemSource PopulateCore()
		{
			List<TableViewCategory> categories = new List<TableViewCategory>();
			List<TableViewItem> categoryItems;
			
			categoryItems = new List<TableViewItem>();
			// The decode switch and both sort rows read parent.WarningOptions, while the map
			// toggles below bind to the warningOptions passed in. The checkmarks show the sort
			// type at population time only.
			categoryItems.Add(new TableViewBoundSwitchItem(LanguageStrings.ButtonDecodeMETARAndTAF, parent.WarningOptions, "Decode"));
			categoryItems.Add(new TableViewItem("Sort by Distance Along Route") { Accessory = (parent.WarningOptions.SortType == TafMetarSortType.DistanceAlongRoute) ? TableCellAccessory.Checkmark : TableCellAccessory.None });
			categoryItems.Last().Clicked += OnSortByDistanceAlongRoute;
			categoryItems.Add(new TableViewItem("Sort Alphabetically") { Accessory = (parent.WarningOptions.SortType == TafMetarSortType.Alphabetical) ? TableCellAccessory.Checkmark : TableCellAccessory.None });
			categoryItems.Last().Clicked += OnSortAlphabetically;
			categories.Add(new TableViewCategory(null, categoryItems));

			categoryItems = new List<TableViewItem>();
			categoryItems.Add(new TableViewItem(LanguageStrings.ButtonGetWeatherForAirfield));
			categoryItems.Last().Clicked += (sender, e) => GetWeatherForAirfield();
			categoryItems.Add(new TableViewItem(LanguageStrings.ButtonGetWeatherForChart) { Accessory = TableCellAccessory.RightArrow });
			categoryItems.Last().Clicked += (sender, e) => GetWeatherForChart();
			categories.Add(new TableViewCategory(null, categoryItems));

			categoryItems = new List<TableViewItem>();
			categoryItems.Add(new TableViewItem(LanguageStrings.ButtonWindAnalysis) { Accessory = TableCellAccessory.RightArrow });
			categoryItems.Last().Clicked += (o, e) => parent.ShowWindAnalysis();
			categoryItems.Add(new TableViewItem(LanguageStrings.ButtonSetEnrouteWindConditions) { Accessory = TableCellAccessory.RightArrow });
			categoryItems.Last().Clicked += (o, e) => SetEnrouteWindConditions();
			categories.Add(new TableViewCategory(null, categoryItems));

			categoryItems = new List<TableViewItem>();
			categoryItems.Add(new TableViewBoundSwitchItem(LanguageStrings.CheckShowMetarAndTaf, warningOptions, "ShowTafMetar"));
			categoryItems.Add(new TableViewBoundSwitchItem(LanguageStrings.CheckShowForecastWindAloft, warningOptions, "ShowWind"));
			categories.Add(new TableViewCategory(LanguageStrings.HeadingWeatherOnMap, categoryItems));
			
			// Wind analysis time picker.
			categoryItems = new List<TableViewItem>();
			// A picker is reused while the field holds one and is recreated after OnDisappeared
			// has cleared it. Each new picker subscribes to TimeUpdated again, so it must later be
			// disposed the same way.
			if (timePicker == null)
			{
				timePicker = new WeatherTimePicker(mapController.MapView.Projection, atmosphericModel.TimeService, false);
			}
			categoryItems.Add(new TableViewControlHostItem(timePicker, 4));
			categories.Add(new TableViewCategory(null, categoryItems) { Footer = LanguageStrings.HelpWeatherTimePicker });

			return new TableViewItemSource(categories);
		}

		#region OnSortAlphabetically

		/// <summary>
		/// Switch to sorting TAF and METAR displays alphabetically.
		/// </summary>
		void OnSortAlphabetically(object sender, EventArgs e)
		{
			// Popovers are dismissed before the sort type changes, so the selection closes the
			// menu in either sort order.
			UserInterfaceHelpers.DismissPopovers();
			parent.WarningOptions.SortType = TafMetarSortType.Alphabetical;
		}

		#endregion OnSortAlphabetically

		#region OnSortByDistanceAlongRoute

		/// <summary>
		/// Switch to sorting TAF and METAR displays by distance along route.
		/// </summary>
		void OnSortByDistanceAlongRoute(object sender, EventArgs e)
		{
			UserInterfaceHelpers.DismissPopovers();
			parent.WarningOptions.SortType = TafMetarSortType.DistanceAlongRoute;
		}

		#endregion OnSortByDistanceAlongRoute

		#region GetWeatherForChart

		/// <summary>
		/// Called when the user selects Get Weather for Chart.
		/// </summary>
		void GetWeatherForChart()
		{
			// The offline check runs before the charts screen is created, so no screen is pushed
			// when there is no connectivity.
			if (environment.ConnectivityQueue.Offline)
			{
				UserInterfaceServices.Instance.ShowWarningMessage(LanguageStrings.NoticeOfflineMode);
			}
			else
			{
				TafMetarChartsScreen screen = new TafMetarChartsScreen(environment);
				UserInterfaceHelpers.PushOnStack(screen);
			}
		}

		#endregion GetWeatherForChart

		#region GetWeatherForAirfield

		/// <summary>
		/// Called when the user selects the airfield option on the Get Weather popover.
		/// </summary>
		void GetWeatherForAirfield()
		{
			if (environment.ConnectivityQueue.Offline)
			{
				UserInterfaceServices.Instance.ShowWarningMessage(LanguageStrings.NoticeOfflineMode);
			}
			else
			{
				// On phones the popovers are dismissed immediately rather than animated, so they
				// are gone before the modal waypoint finder is launched below.
				if (ScaledRendering.IsPhone)
				{
					UserInterfaceHelpers.DismissPopoversImmediate();
				}
				else
				{
					UserInterfaceHelpers.DismissPopovers();
				}

				// Airfield mode limits the finder to airfields. Weather is requested from the
				// selection handler, after the pilot picks one.
				WaypointFinder waypointFinder = new WaypointFinder(dataManager, null, WaypointFinderDismissType.Modal);
				waypointFinder.AirfieldMode = true;
				waypointFinder.WaypointSelected += (sender, e) =>
				{
					// The cast yields null when the resolved waypoint is not an Aerodrome, and
					// that null is passed straight to GetWeather.
					Aerodrome airfield = dataManager.WaypointManager.ResolveWaypoint(e.Position) as Aerodrome;
					PlanningShellFunctions.GetWeather(airfield, tafMetarDownloadManager, environment.RainfallDownloader, highlightingService, environment.ConnectivityQueue);
				};

				waypointFinder.ShowDialog();
			}
		}

		#endregion GetWeatherForAirfield
	}
}
