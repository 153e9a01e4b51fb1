/*
 * Shows the main mapping settings list and the sub-screens it opens. The constructor builds a
 * map-type selector, and its choice writes ChartFeatures into the mapping options. PopulateCore
 * then lays out a decluttering warning, that selector, a high-terrain section while navigating,
 * and the cartography entries. Cartography rows push further lists for terrain, airspace,
 * airfields and waypoints, aircraft-specific layers and chart style, and most rows are switches
 * bound by property name to the current mapping options. Handlers read CurrentMappingOptions when
 * clicked, so the rows they show depend on whether the VFR or IFR options are current at that
 * moment.
 */
using System;
using System.Collections.Generic;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Mapping;

internal class MappingScreen : SimpleTableViewController
{
	private ApplicationEnvironment environment;
	private Options options;
	private MapOptions mapOptions;
	/// <summary>
	/// Built once in the constructor and reused on every repopulate, so its selection and its
	/// SelectionChanged subscription carry over each time the list is rebuilt.
	/// </summary>
	private MultiItemSelector mapTypeSelector;
	private MultiItem mapTypeVfr;
	/// <summary>
	/// Compared by reference in OnMapTypeSelectionChanged. It stays null when neither IFR planning
	/// nor IFR chart features are active.
	/// </summary>
	private MultiItem mapTypeAirways;
	private MultiItem mapTypeSatellite;

	public MappingScreen(ApplicationEnvironment environment)
	{
		this.environment = environment;
		options = environment.Options;
		mapOptions = environment.Interface.MapController.MapOptions;
		Title = LanguageStrings.HeadingMapping;

		mapTypeVfr = new MultiItem("VFR");
		// The Airways choice exists only if IFR planning is on or the features are already IFR;
		// otherwise the selector holds just VFR and Satellite.
		if (options.PlanningOptions.Ifr || options.MappingOptions.Features == ChartFeatures.Ifr)
		{
			mapTypeAirways = new MultiItem("Airways");
		}

		mapTypeSatellite = new MultiItem("Satellite");

		MultiItem[] mapTypes = mapTypeAirways != null ? [mapTypeVfr, mapTypeAirways, mapTypeSatellite] : ([mapTypeVfr, mapTypeSatellite]);
		mapTypeSelector = new MultiItemSelector(mapTypes, MultiSelectorBehavior.SelectOne);
		// IFR features preselect Airways, which the condition above guarantees was created. Every
		// other state shows VFR, including after Satellite was picked, since that choice also
		// stores Vfr.
		mapTypeSelector.SelectedItem = options.MappingOptions.Features == ChartFeatures.Ifr ? mapTypeAirways : mapTypeVfr;
		mapTypeSelector.DesiredHeight = (int)ScaledRendering.MM(12f);
		mapTypeSelector.SelectionChanged += OnMapTypeSelectionChanged;
	}

	private void OnMapTypeSelectionChanged(object sender, EventArgs e)
	{
		// Open popovers are dismissed first on every selection change, whichever item was picked.
		UserInterfaceHelpers.DismissPopovers();
		if (mapTypeSelector.SelectedItem == mapTypeVfr)
		{
			options.MappingOptions.Features = ChartFeatures.Vfr;
		}
		else if (mapTypeSelector.SelectedItem == mapTypeAirways)
		{
			options.MappingOptions.Features = ChartFeatures.Ifr;
			// Each switch to Airways registers one UsedAirwaysMode feature use.
			ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.UsedAirwaysMode);
		}
		else if (mapTypeSelector.SelectedItem == mapTypeSatellite)
		{
			options.MappingOptions.Features = ChartFeatures.Vfr;
			environment.Interface.MainScreen.ShowAerialPhotography(environment.Interface.MapController.MapView.Projection.ClippingRegion, true);
		}
	}

	/// <summary>
	/// The warning view's fix action opens the same decluttering screen as
	/// OnDynamicAirspaceClicked, which ignores both sender and arguments.
	/// </summary>
	private void OnDeclutteringClicked(object sender, EventArgs e)
	{
		OnDynamicAirspaceClicked(sender, e);
	}

	protected override TableViewItemSource PopulateCore()
	{
		List<TableViewCategory> categories = [];
		List<TableViewItem> items = [];

		// The warning text is read from the current mapping options when the list is populated, so
		// it changes only when the list is repopulated.
		Planning.PlanningWarningView view = new Planning.PlanningWarningView(options.MappingOptions.CurrentMappingOptions.FriendlyDeclutteringDescription, PelroZoColorTable.BlueWarningColors, WarningActionType.Fix);
		view.Click += OnDeclutteringClicked;
		items.Add(new TableViewControlHostItem(view));
		categories.Add(new TableViewCategory(null, items));

		items = [];
		items.Add(new TableViewControlHostItem(mapTypeSelector));
		categories.Add(new TableViewCategory(null, items));

		// High-terrain colouring rows appear only while navigating. A TerrainScreen created here
		// adds them, and its ShaderEnabledChanged event rebuilds this whole list. Each populate
		// creates a new TerrainScreen with its own handler.
		if (environment.InFlightServices.NavigationData.Navigating)
		{
			TerrainScreen screen = new TerrainScreen(environment);
			screen.AddColourHighTerrain(categories);
			screen.ShaderEnabledChanged += delegate
			{
				Populate();
			};
		}

		// Cartography rows come last. OnCartographyClicked reuses the same builder to show them on
		// a pushed screen of their own.
		AddCartographyItems(categories);
		return new TableViewItemSource(categories);
	}

	private void OnCartographyClicked(object sender, EventArgs e)
	{
		List<TableViewCategory> categories = [];
		AddCartographyItems(categories);

		PredefinedListScreen controller = new PredefinedListScreen(categories);
		// The sender must be a TableViewItem, and its text becomes the pushed screen's title.
		controller.Title = ((TableViewItem)sender).Text;
		PushViewController(controller);
	}

	/// <summary>
	/// Appends two unnamed sections: the four navigation rows plus the NOTAM switch, then chart
	/// style and the two size steppers.
	/// </summary>
	private void AddCartographyItems(List<TableViewCategory> categories)
	{
		List<TableViewItem> items = [];

		items.Add(new TableViewItem(LanguageStrings.HeadingTerrainAndSurfaceFeatures) { Accessory = TableCellAccessory.RightArrow });
		items[items.Count - 1].Clicked += OnTerrainSurfaceFeaturesClicked;

		items.Add(new TableViewItem(LanguageStrings.ButtonMapFeaturesAirspace) { Accessory = TableCellAccessory.RightArrow });
		items[items.Count - 1].Clicked += OnAirspaceClicked;

		items.Add(new TableViewItem(LanguageStrings.HeadingAirfieldsAndWaypoints) { Accessory = TableCellAccessory.RightArrow });
		items[items.Count - 1].Clicked += OnAirfieldsWaypointsClicked;

		items.Add(new TableViewItem(LanguageStrings.HeadingAircraftSpecific) { Accessory = TableCellAccessory.RightArrow });
		items[items.Count - 1].Clicked += OnAircraftSpecificClicked;

		items.Add(new TableViewBoundSwitchItem("Graphical NOTAMs", environment.Options.MappingOptions.CurrentMappingOptions, "ShowNotam"));

		categories.Add(new TableViewCategory(null, items));

		items = [];

		// The chart style's name is captured when the row is built, so a change made on the style
		// screen appears here only after a repopulate.
		items.Add(new TableViewDetailItem(SettingsScreen.TrimColon(LanguageStrings.LabelChartStyle), ChartRenderer.Current.FriendlyName) { Style = TableCellLayout.Value1, Accessory = TableCellAccessory.RightArrow });
		items[items.Count - 1].Clicked += (object sender, EventArgs e) => ShowChartStyleScreen();

		// Both steppers run from 80 to 150 in steps of 10, giving 80, 90 … 150, each shown as a
		// whole percentage such as 120%.
		items.Add(new TableViewBoundStepperItem(SettingsScreen.TrimColon(LanguageStrings.LabelWaypointSize), 80, 150, 10, options.MappingOptions, "WaypointSizePercentage") { FormatString = "{0:f0}%" });
		items.Add(new TableViewBoundStepperItem(SettingsScreen.TrimColon(LanguageStrings.LabelTextSize), 80, 150, 10, options.MappingOptions, "TextSizePercentage") { FormatString = "{0:f0}%" });

		categories.Add(new TableViewCategory(null, items));
	}

	/// <summary>
	/// Builds the automatic decluttering screen. It has one section of altitude limits labelled
	/// amsl for planning and one of above/below limits for flying, all bound to the current mapping
	/// options object as it was when the screen was opened.
	/// </summary>
	private void OnDynamicAirspaceClicked(object sender, EventArgs e)
	{
		MappingOptionsBase options = environment.Options.MappingOptions.CurrentMappingOptions;
		List<TableViewCategory> categories = [];
		List<TableViewItem> items;

		items = [];
		items.Add(new AirspaceClippingStepper(LanguageStrings.LabelHideFeaturesAbove, "{0} amsl", 1000, options, "HidePlanningFeaturesAbove"));
		items.Add(new AirspaceClippingStepper(LanguageStrings.LabelHideFeaturesBelow, "{0} amsl", 0, options, "HidePlanningFeaturesBelow"));

		categories.Add(new TableViewCategory(LanguageStrings.HeadingWhenPlanning, items) { Footer = LanguageStrings.HelpSettingsOverriddenByPlannedRoute });

		items = [];
		items.Add(new AirspaceClippingStepper("Hide Features Higher Than", "{0} above", 500, options, "HideNavigationFeaturesAbove"));
		items.Add(new AirspaceClippingStepper("Hide Features Lower Than", "{0} below", 500, options, "HideNavigationFeaturesBelow"));

		categories.Add(new TableViewCategory(LanguageStrings.HeadingWhenFlying, items));

		// The screen is pushed through UserInterfaceHelpers rather than this controller's own
		// PushViewController, so it can be shown from the warning view's click as well.
		UserInterfaceHelpers.PushOnStack(new PredefinedListScreen(categories) { Title = LanguageStrings.ButtonAutomaticDecluttering });
	}

	private void ShowChartStyleScreen()
	{
		UserInterfaceHelpers.PushOnStack(new MapLayersChartStyleScreen(environment.Options.MappingOptions));
	}

	/// <summary>
	/// Lists aircraft-specific layers: four helicopter switches in one section and a glider switch
	/// with a subtitle in another. The title comes from the tapped row.
	/// </summary>
	private void OnAircraftSpecificClicked(object sender, EventArgs e)
	{
		MappingOptions mapOptions = environment.Options.MappingOptions;
		List<TableViewCategory> categories = [];

		List<TableViewItem> items = [];
		items.Add(new TableViewBoundSwitchItem("Helicopter Routes and Waypoints", mapOptions.CurrentMappingOptions, "ShowHelicopterRoutes"));
		items.Add(new TableViewBoundSwitchItem("Private Helicopter Landing Sites", mapOptions.CurrentMappingOptions, "ShowPrivateHeliports"));
		items.Add(new TableViewBoundSwitchItem("Military Helicopter Landing Sites", mapOptions.CurrentMappingOptions, "ShowMilitaryHeliports"));
		items.Add(new TableViewBoundSwitchItem("Hospital Helipads", mapOptions.CurrentMappingOptions, "ShowHospitalHeliports"));
		categories.Add(new TableViewCategory(null, items));

		items = [];
		items.Add(new TableViewBoundSwitchItem("Glider Layers", mapOptions.CurrentMappingOptions, "ShowGliderLayers") { Style = TableCellLayout.Subtitle, Detail = "Airspace, Waypoints" });
		categories.Add(new TableViewCategory(null, items));

		UserInterfaceHelpers.PushOnStack(new PredefinedListScreen(categories) { Title = ((TableViewItem)sender).Text });
	}

	/// <summary>
	/// Screen for airfield labelling and waypoint switches. It keeps the MappingOptions it was
	/// given and reads CurrentMappingOptions each time it populates.
	/// </summary>
	private class AirfieldMappingOptionsScreen : SimpleTableViewController
	{
		private MappingOptions mappingOptions;

		public AirfieldMappingOptionsScreen(MappingOptions mappingOptions)
		{
			this.mappingOptions = mappingOptions;
			Title = LanguageStrings.HeadingAirfieldsAndWaypoints;
		}

		protected override TableViewItemSource PopulateCore()
		{
			List<TableViewCategory> categories = [];
			List<TableViewItem> items = [];

			// The three labelling rows act as a single-choice group: the row matching the current
			// AirfieldLabelling gets a checkmark, and if none match, no row is checked.
			items.Add(new TableViewItem("Name Only") { Accessory = mappingOptions.CurrentMappingOptions.EntityLabelling.AirfieldLabelling == AirfieldLabellingType.NameOnly ? TableCellAccessory.Checkmark : TableCellAccessory.None });
			items[items.Count - 1].Clicked += (object o, EventArgs e) => SetAirfieldLabelling(AirfieldLabellingType.NameOnly);

			items.Add(new TableViewItem("Identifier and Name") { Accessory = mappingOptions.CurrentMappingOptions.EntityLabelling.AirfieldLabelling == AirfieldLabellingType.IdentifierAndName ? TableCellAccessory.Checkmark : TableCellAccessory.None });
			items[items.Count - 1].Clicked += (object o, EventArgs e) => SetAirfieldLabelling(AirfieldLabellingType.IdentifierAndName);

			items.Add(new TableViewItem("Identifier Only") { Accessory = mappingOptions.CurrentMappingOptions.EntityLabelling.AirfieldLabelling == AirfieldLabellingType.IdentifierOnly ? TableCellAccessory.Checkmark : TableCellAccessory.None });
			items[items.Count - 1].Clicked += (object o, EventArgs e) => SetAirfieldLabelling(AirfieldLabellingType.IdentifierOnly);

			categories.Add(new TableViewCategory("Airfield Labelling", items));

			items = [];
			items.Add(new TableViewBoundSwitchItem(LanguageStrings.OptionRadioNavigationAids, mappingOptions.CurrentMappingOptions, "ShowRadioAids"));
			items.Add(new TableViewBoundSwitchItem(LanguageStrings.OptionVisualReportingPoints, mappingOptions.CurrentMappingOptions, "ShowVisualReportingPoints"));
			items.Add(new TableViewBoundSwitchItem(LanguageStrings.OptionAirwaysReportingPoints, mappingOptions.CurrentMappingOptions, "ShowInstrumentReportingPoints"));
			items.Add(new TableViewBoundSwitchItem(LanguageStrings.OptionTowns, mappingOptions.CurrentMappingOptions, "ShowTownWaypoints"));

			categories.Add(new TableViewCategory(LanguageStrings.HeadingWaypoints, items));

			return new TableViewItemSource(categories);
		}

		/// <summary>
		/// Writes the choice and then repopulates, which rebuilds the rows so the checkmark moves
		/// to the tapped option.
		/// </summary>
		private void SetAirfieldLabelling(AirfieldLabellingType labellingType)
		{
			mappingOptions.CurrentMappingOptions.EntityLabelling.AirfieldLabelling = labellingType;
			Populate();
		}
	}

	private void OnAirfieldsWaypointsClicked(object sender, EventArgs e)
	{
		UserInterfaceHelpers.PushOnStack(new AirfieldMappingOptionsScreen(environment.Options.MappingOptions));
	}

	/// <summary>
	/// Chooses the airspace rows by checking whether the current options object is the Vfr instance
	/// or the Ifr instance, comparing by reference.
	/// </summary>
	private void OnAirspaceClicked(object sender, EventArgs e)
	{
		MappingOptions options = environment.Options.MappingOptions;
		List<TableViewCategory> categories = [];
		List<TableViewItem> items;

		items = [];
		items.Add(new TableViewBoundSwitchItem("Flight Information Regions", options.CurrentMappingOptions, "ShowFir"));

		if (options.CurrentMappingOptions == options.Vfr)
		{
			items.Add(new TableViewBoundSwitchItem(LanguageStrings.OptionFlightInformationSectors, options.CurrentMappingOptions, "ShowFis"));
		}

		if (items.Count > 0)
		{
			categories.Add(new TableViewCategory(null, items));
		}

		items = [];

		if (options.CurrentMappingOptions == options.Ifr)
		{
			// IFR-only and VFR-only rows bind directly to options.Ifr or options.Vfr, the same
			// object as CurrentMappingOptions under each check. If the current options are neither
			// instance, this section holds only the Other switch.
			items.Add(new TableViewBoundSwitchItem(LanguageStrings.OptionControlledAirspace, options.Ifr, "ShowControlled"));
		}

		if (options.CurrentMappingOptions == options.Vfr)
		{
			items.Add(new TableViewBoundSwitchItem(LanguageStrings.OptionClassEControlledAirspace, options.Vfr, "ShowClassE"));
		}

		if (options.CurrentMappingOptions == options.Ifr)
		{
			items.Add(new TableViewBoundSwitchItem(LanguageStrings.OptionDangerRestrictedProhibited, options.Ifr, "ShowProhibitedRestrictedDanger"));
		}

		if (options.CurrentMappingOptions == options.Vfr)
		{
			items.Add(new TableViewBoundSwitchItem(LanguageStrings.OptionMilitaryAtz, options.Vfr, "ShowMatz"));
		}

		if (options.CurrentMappingOptions == options.Vfr)
		{
			items.Add(new TableViewBoundSwitchItem(LanguageStrings.OptionAerialSportsAreas, options.Vfr, "ShowSporting"));
		}

		items.Add(new TableViewBoundSwitchItem(LanguageStrings.OptionOtherLocalAirspace, options.CurrentMappingOptions, "ShowOther"));

		categories.Add(new TableViewCategory(null, items));

		items = [];

		// While night airspace is set to automatic, the row shows that automatic flag disabled
		// instead of the ShowNightAirspace switch. Which row appears is fixed when the screen is
		// built.
		if (options.CurrentMappingOptions.ShowNightAirspaceAutomatic)
		{
			items.Add(new TableViewBoundSwitchItem(LanguageStrings.OptionNightOnlyAirspace, options.CurrentMappingOptions, "ShowNightAirspaceAutomatic") { IsEnabled = false });
		}
		else
		{
			items.Add(new TableViewBoundSwitchItem(LanguageStrings.OptionNightOnlyAirspace, options.CurrentMappingOptions, "ShowNightAirspace"));
		}

		categories.Add(new TableViewCategory(null, items));

		UserInterfaceHelpers.PushOnStack(new PredefinedListScreen(categories) { Title = ((TableViewItem)sender).Text });
	}

	private void OnTerrainSurfaceFeaturesClicked(object sender, EventArgs e)
	{
		UserInterfaceHelpers.PushOnStack(new TerrainScreen(environment));
	}

	private void OnMapAnnotationOptionClicked(object sender, EventArgs e)
	{
		UserInterfaceHelpers.DismissPopovers();
		// The sender's Tag must hold a MapAnnotationType; a null or differently typed Tag makes
		// this unboxing cast throw.
		MapAnnotationType mapAnnotation = (MapAnnotationType)((TableViewItem)sender).Tag;
		mapOptions.MapAnnotation = mapAnnotation;
	}
}
