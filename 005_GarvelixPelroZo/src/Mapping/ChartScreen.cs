/*
 * Builds the chart settings menu as a grouped table and pushes a sub-screen for each group of
 * options. Rows either call a handler or are bound by property name to an options object, so
 * toggling them writes the setting directly. While the screen is visible it listens for
 * mapping-option changes and rebuilds the header summary. Some rows are bound to the mode-specific
 * option set that is current when the list is built, and others to the shared mapping options,
 * which affects whether a setting follows VFR/IFR mode.
 */
using System;
using System.Collections.Generic;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;
using MapOptions = Garvelix.PelroZo.MapOptions;
using Options = Garvelix.PelroZo.Options;

namespace Garvelix.PelroZo.Mapping
{
	class ChartScreen : SimpleTableViewController
	{
		/// <summary>
		/// Kept so the handlers can reach the interface, the in-flight services and the options
		/// when a row is tapped.
		/// </summary>
		private readonly ApplicationEnvironment environment;
		private readonly Options options;
		private readonly MapOptions mapOptions;

		public ChartScreen(ApplicationEnvironment environment)
		{
			this.environment = environment;
			this.options = environment.Options;
			// Captured once here, so later map-annotation changes go to the map controller's
			// options as they were when the screen was created.
			this.mapOptions = environment.Interface.MapController.MapOptions;
			this.Title = LanguageStrings.HeadingMapping;
		}

		public override void OnAppearing()
		{
			// The header is refreshed before subscribing, so it is current when the screen appears
			// even if no change event fires.
			ShowAirspaceClippingSummary();
			// Subscribing here and unsubscribing in OnDisappeared keeps one handler attached per
			// visible period; without the removal, each reappearance would add another handler.
			this.environment.Options.MappingOptions.OptionsChanged += OnMappingOptionsChanged;

			base.OnAppearing();
		}

		public override void OnDisappeared()
		{
			this.environment.Options.MappingOptions.OptionsChanged -= OnMappingOptionsChanged;

			base.OnDisappeared();
		}

		private void OnMappingOptionsChanged(object sender, EventArgs e)
		{
			ShowAirspaceClippingSummary();
		}

		/// <summary>
		/// Replaces the whole header view with a new bubble each time rather than updating text, so
		/// each change event builds a fresh view.
		/// </summary>
		private void ShowAirspaceClippingSummary()
		{
			string summary = this.options.MappingOptions.CurrentMappingOptions.FriendlyDeclutteringDescription;
			HeaderView = new InfoBubbleView(summary);
		}

		/// <summary>
		/// Builds four unnamed sections: mode switch and aerial photography, feature-group links,
		/// automatic decluttering, and style and size settings.
		/// </summary>
		protected override TableViewItemSource PopulateCore()
		{
			var categories = new List<TableViewCategory>();
			var items = new List<TableViewItem>();

			// The mode switch appears when planning is IFR or the chart already shows IFR
			// features, so a user in IFR chart mode can always switch back even if planning is
			// VFR.
			if (this.options.PlanningOptions.Ifr || this.options.MappingOptions.Features == ChartFeatures.Ifr)
			{
				// The label names the mode the tap will switch to: Vfr shows the ATS-routes label,
				// and any other value shows the VFR label.
				items.Add(new TableViewItem(this.options.MappingOptions.Features == ChartFeatures.Vfr ? LanguageStrings.ButtonSwitchToATSRoutes : LanguageStrings.ButtonSwitchToVFR));
				items[items.Count - 1].Clicked += (sender, e) => SwitchChartMode();
			}

			// Aerial photography is offered only while the situation service reports that the
			// aircraft is not flying.
			if (!environment.InFlightServices.SituationService.IsFlying)
			{
				items.Add(new TableViewItem(LanguageStrings.ButtonAerialPhotography));
				items[items.Count - 1].Clicked += OnAerialPhotographyClicked;
			}

			categories.Add(new TableViewCategory(null, items));

			items = new List<TableViewItem>();
			items.Add(new TableViewItem(LanguageStrings.HeadingTerrainAndSurfaceFeatures) { Accessory = TableCellAccessory.RightArrow });
			items[items.Count - 1].Clicked += OnTerrainSurfaceFeaturesClicked;
			items.Add(new TableViewItem(LanguageStrings.ButtonMapFeaturesAirspace) { Accessory = TableCellAccessory.RightArrow });
			items[items.Count - 1].Clicked += OnAirspaceClicked;
			items.Add(new TableViewItem(LanguageStrings.HeadingAirfieldsAndWaypoints) { Accessory = TableCellAccessory.RightArrow });
			items[items.Count - 1].Clicked += OnAirfieldsWaypointsClicked;
			items.Add(new TableViewItem(LanguageStrings.HeadingAircraftSpecific) { Accessory = TableCellAccessory.RightArrow });
			items[items.Count - 1].Clicked += OnAircraftSpecificClicked;

			// Bound to the option set current at build time, so the NOTAM toggle is stored
			// separately for VFR and IFR modes.
			items.Add(new TableViewBoundSwitchItem("Graphical NOTAMs", this.environment.Options.MappingOptions.CurrentMappingOptions, "ShowNotam"));

			categories.Add(new TableViewCategory(null, items));

			items = new List<TableViewItem>();
			items.Add(new TableViewItem(LanguageStrings.ButtonAutomaticDecluttering) { Accessory = TableCellAccessory.RightArrow });
			items[items.Count - 1].Clicked += OnDynamicAirspaceClicked;
			categories.Add(new TableViewCategory(null, items));

			items = new List<TableViewItem>();
			items.Add(new TableViewDetailItem(SettingsScreen.TrimColon(LanguageStrings.LabelChartStyle), ChartRenderer.Current.FriendlyName) { Style = TableCellLayout.Value1, Accessory = TableCellAccessory.RightArrow });
			items[items.Count - 1].Clicked += (sender, e) => ShowChartStyleScreen();

			// Both steppers are bound to the shared mapping options, not the current mode set, so
			// sizes apply in both modes; the range 80 to 150 in steps of 10 gives eight values,
			// and 120 displays as "120%".
			items.Add(new TableViewBoundStepperItem(SettingsScreen.TrimColon(LanguageStrings.LabelWaypointSize), 80, 150, 10, this.options.MappingOptions, "WaypointSizePercentage") { FormatString = "{0:f0}%" });
			items.Add(new TableViewBoundStepperItem(SettingsScreen.TrimColon(LanguageStrings.LabelTextSize), 80, 150, 10, this.options.MappingOptions, "TextSizePercentage") { FormatString = "{0:f0}%" });
			categories.Add(new TableViewCategory(null, items));

			return new TableViewItemSource(categories);
		}

		/// <summary>
		/// Builds the decluttering sub-screen. Weekend view is bound to the shared options, while
		/// the four clipping steppers are bound to the current mode's option set.
		/// </summary>
		private void OnDynamicAirspaceClicked(object sender, EventArgs e)
		{
			var categories = new List<TableViewCategory>();
			var items = new List<TableViewItem>();

			items.Add(new TableViewBoundSwitchItem(LanguageStrings.ButtonMapFeaturesWeekendView, this.options.MappingOptions, "WeekendView"));
			categories.Add(new TableViewCategory(null, items));

			var mappingOptions = this.environment.Options.MappingOptions.CurrentMappingOptions;

			items = new List<TableViewItem>();
			// The planning pair is labelled as absolute altitudes ("amsl"), while the flying pair
			// below is labelled relative to the aircraft ("above"/"below").
			items.Add(new AirspaceClippingStepper("Hide Features Above", "{0} amsl", 1000, mappingOptions, "HidePlanningFeaturesAbove"));
			items.Add(new AirspaceClippingStepper("Hide Features Below", "{0} amsl", 0, mappingOptions, "HidePlanningFeaturesBelow"));
			categories.Add(new TableViewCategory(LanguageStrings.HeadingWhenPlanning, items) { Footer = "Settings are overridden by planned route" });

			items = new List<TableViewItem>();
			items.Add(new AirspaceClippingStepper("Hide Features Higher Than", "{0} above", 500, mappingOptions, "HideNavigationFeaturesAbove"));
			items.Add(new AirspaceClippingStepper("Hide Features Lower Than", "{0} below", 500, mappingOptions, "HideNavigationFeaturesBelow"));
			categories.Add(new TableViewCategory(LanguageStrings.HeadingWhenFlying, items));

			// The sender must be the TableViewItem that was tapped; its text becomes the
			// sub-screen title, so the title always matches the row.
			UserInterfaceHelpers.PushOnStack(new PredefinedListScreen(categories) { Title = ((TableViewItem)sender).Text });
		}

		private void ShowChartStyleScreen()
		{
			UserInterfaceHelpers.PushOnStack(new MapLayersChartStyleScreen(this.environment.Options.MappingOptions));
		}

		/// <summary>
		/// All rows are bound to the current mode's option set, so helicopter and glider layers are
		/// remembered per chart mode.
		/// </summary>
		private void OnAircraftSpecificClicked(object sender, EventArgs e)
		{
			var mappingOptions = this.environment.Options.MappingOptions;

			var categories = new List<TableViewCategory>();
			var items = new List<TableViewItem>();

			items.Add(new TableViewBoundSwitchItem("Helicopter Routes and Waypoints", mappingOptions.CurrentMappingOptions, "ShowHelicopterRoutes"));
			items.Add(new TableViewBoundSwitchItem("Private Helicopter Landing Sites", mappingOptions.CurrentMappingOptions, "ShowPrivateHeliports"));
			items.Add(new TableViewBoundSwitchItem("Military Helicopter Landing Sites", mappingOptions.CurrentMappingOptions, "ShowMilitaryHeliports"));
			items.Add(new TableViewBoundSwitchItem("Hospital Helipads", mappingOptions.CurrentMappingOptions, "ShowHospitalHeliports"));
			categories.Add(new TableViewCategory(null, items));

			items = new List<TableViewItem>();
			items.Add(new TableViewBoundSwitchItem("Glider Layers", mappingOptions.CurrentMappingOptions, "ShowGliderLayers") { Style = TableCellLayout.Subtitle, Detail = "Airspace, Waypoints" });
			categories.Add(new TableViewCategory(null, items));

			UserInterfaceHelpers.PushOnStack(new PredefinedListScreen(categories) { Title = ((TableViewItem)sender).Text });
		}

		private void OnAirfieldsWaypointsClicked(object sender, EventArgs e)
		{
			UserInterfaceHelpers.PushOnStack(new AirfieldMappingOptionsScreen(this.environment.Options.MappingOptions));
		}

		/// <summary>
		/// Chooses rows by reference equality between the current option set and the Vfr or Ifr
		/// set. If the current set is neither of them, only "other local airspace" and night-only
		/// airspace are listed.
		/// </summary>
		private void OnAirspaceClicked(object sender, EventArgs e)
		{
			var mappingOptions = this.environment.Options.MappingOptions;

			var categories = new List<TableViewCategory>();
			var items = new List<TableViewItem>();

			if (mappingOptions.CurrentMappingOptions == mappingOptions.Vfr)
			{
				items.Add(new TableViewBoundSwitchItem(LanguageStrings.OptionFlightInformationSectors, mappingOptions.CurrentMappingOptions, "ShowFis"));
			}

			// Only VFR mode fills this first section, so in IFR mode it is skipped rather than
			// shown empty.
			if (items.Count > 0) categories.Add(new TableViewCategory(null, items));

			items = new List<TableViewItem>();
			if (mappingOptions.CurrentMappingOptions == mappingOptions.Ifr)
			{
				// Inside these branches the Ifr or Vfr set is the current set, so binding to it
				// directly matches the rows bound to CurrentMappingOptions.
				items.Add(new TableViewBoundSwitchItem(LanguageStrings.OptionControlledAirspace, mappingOptions.Ifr, "ShowControlled"));
			}

			if (mappingOptions.CurrentMappingOptions == mappingOptions.Vfr)
			{
				items.Add(new TableViewBoundSwitchItem(LanguageStrings.OptionClassEControlledAirspace, mappingOptions.Vfr, "ShowClassE"));
			}

			if (mappingOptions.CurrentMappingOptions == mappingOptions.Ifr)
			{
				items.Add(new TableViewBoundSwitchItem(LanguageStrings.OptionDangerRestrictedProhibited, mappingOptions.Ifr, "ShowProhibitedRestrictedDanger"));
			}

			if (mappingOptions.CurrentMappingOptions == mappingOptions.Vfr)
			{
				items.Add(new TableViewBoundSwitchItem(LanguageStrings.OptionMilitaryAtz, mappingOptions.Vfr, "ShowMatz"));
			}

			if (mappingOptions.CurrentMappingOptions == mappingOptions.Vfr)
			{
				items.Add(new TableViewBoundSwitchItem(LanguageStrings.OptionAerialSportsAreas, mappingOptions.Vfr, "ShowSporting"));
			}

			items.Add(new TableViewBoundSwitchItem(LanguageStrings.OptionOtherLocalAirspace, mappingOptions.CurrentMappingOptions, "ShowOther"));
			categories.Add(new TableViewCategory(null, items));

			items = new List<TableViewItem>();
			items.Add(new TableViewBoundSwitchItem(LanguageStrings.OptionNightOnlyAirspace, mappingOptions.CurrentMappingOptions, "ShowNightAirspace"));
			categories.Add(new TableViewCategory(null, items));

			UserInterfaceHelpers.PushOnStack(new PredefinedListScreen(categories) { Title = ((TableViewItem)sender).Text });
		}

		private void OnTerrainSurfaceFeaturesClicked(object sender, EventArgs e)
		{
			UserInterfaceHelpers.PushOnStack(new TerrainScreen(environment));
		}

		private void OnAerialPhotographyClicked(object sender, EventArgs e)
		{
			UserInterfaceHelpers.DismissPopovers();
			// Popovers are dismissed first so the photography view is not hidden behind the menu;
			// it opens for the map projection's current clipping region.
			this.environment.Interface.MainScreen.ShowAerialPhotography(this.environment.Interface.MapController.MapView.Projection.ClippingRegion, true);
		}

		private void OnMapAnnotationOptionClicked(object sender, EventArgs e)
		{
			UserInterfaceHelpers.DismissPopovers();
			var annotationType = (MapAnnotationType)((TableViewItem)sender).Tag;
			this.mapOptions.MapAnnotation = annotationType;
		}

		/// <summary>
		/// Toggles between the two modes: Vfr becomes Ifr, and every other value becomes Vfr.
		/// </summary>
		private void SwitchChartMode()
		{
			UserInterfaceHelpers.DismissPopovers();
			if (this.options.MappingOptions.Features == ChartFeatures.Vfr)
			{
				this.options.MappingOptions.Features = ChartFeatures.Ifr;
			}
			else
			{
				this.options.MappingOptions.Features = ChartFeatures.Vfr;
			}
		}

		/// <summary>
		/// Lists airfield labelling as three rows that act like a radio group, with a checkmark on
		/// the current choice, followed by waypoint-type toggles. All of them use the current
		/// mode's option set.
		/// </summary>
		class AirfieldMappingOptionsScreen : SimpleTableViewController
		{
			private readonly MappingOptions mappingOptions;

			public AirfieldMappingOptionsScreen(MappingOptions mappingOptions)
			{
				this.mappingOptions = mappingOptions;
				this.Title = LanguageStrings.HeadingAirfieldsAndWaypoints;
			}

			protected override TableViewItemSource PopulateCore()
			{
				var categories = new List<TableViewCategory>();
				var items = new List<TableViewItem>();

				items.Add(new TableViewItem("Name Only")
				{
					Accessory = this.mappingOptions.CurrentMappingOptions.EntityLabelling.AirfieldLabelling == AirfieldLabellingType.NameOnly ? TableCellAccessory.Checkmark : TableCellAccessory.None
				});
				items[items.Count - 1].Clicked += (o, e) => SetAirfieldLabelling(AirfieldLabellingType.NameOnly);
				items.Add(new TableViewItem("Identifier and Name")
				{
					Accessory = this.mappingOptions.CurrentMappingOptions.EntityLabelling.AirfieldLabelling == AirfieldLabellingType.IdentifierAndName ? TableCellAccessory.Checkmark : TableCellAccessory.None
				});
				items[items.Count - 1].Clicked += (o, e) => SetAirfieldLabelling(AirfieldLabellingType.IdentifierAndName);
				items.Add(new TableViewItem("Identifier Only")
				{
					Accessory = this.mappingOptions.CurrentMappingOptions.EntityLabelling.AirfieldLabelling == AirfieldLabellingType.IdentifierOnly ? TableCellAccessory.Checkmark : TableCellAccessory.None
				});
				items[items.Count - 1].Clicked += (o, e) => SetAirfieldLabelling(AirfieldLabellingType.IdentifierOnly);
				categories.Add(new TableViewCategory("Airfield Labelling", items));

				items = new List<TableViewItem>();
				items.Add(new TableViewBoundSwitchItem(LanguageStrings.OptionRadioNavigationAids, this.mappingOptions.CurrentMappingOptions, "ShowRadioAids"));
				items.Add(new TableViewBoundSwitchItem(LanguageStrings.OptionVisualReportingPoints, this.mappingOptions.CurrentMappingOptions, "ShowVisualReportingPoints"));
				items.Add(new TableViewBoundSwitchItem(LanguageStrings.OptionAirwaysReportingPoints, this.mappingOptions.CurrentMappingOptions, "ShowInstrumentReportingPoints"));
				items.Add(new TableViewBoundSwitchItem(LanguageStrings.OptionTowns, this.mappingOptions.CurrentMappingOptions, "ShowTownWaypoints"));
				categories.Add(new TableViewCategory(LanguageStrings.HeadingWaypoints, items));

				return new TableViewItemSource(categories);
			}

			private void SetAirfieldLabelling(AirfieldLabellingType labellingType)
			{
				this.mappingOptions.CurrentMappingOptions.EntityLabelling.AirfieldLabelling = labellingType;
				// The checkmarks are computed only when the list is built, so the list is rebuilt
				// to move the checkmark to the new choice.
				Populate();
			}
		}
	}
}
