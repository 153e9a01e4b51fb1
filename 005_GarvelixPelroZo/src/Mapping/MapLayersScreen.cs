/*
 * Builds the map layers settings table. It is grouped into eight categories: general, geography,
 * airspace, airfields, waypoints, routes, planning and flying. Nearly every row is given the
 * current mapping options object, or its EntityLabelling part, together with a property name as a
 * string. Each switch, enum and stepper row is therefore tied to that named property. The single
 * chart style row opens a separate screen instead, built with the same mapping options.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;
using Garvelix.PelroZo.UI;
using LS = Garvelix.PelroZo.Properties.LanguageStrings;

namespace Garvelix.PelroZo.Mapping
{
    class MapLayersScreen : SimpleTableViewController
    {
        MappingOptions mappingOptions;
        /// <summary>
        /// Holds the most recently opened chart style screen. It is replaced on each tap.
        /// </summary>
        MapLayersChartStyleScreen chartStyleScreen;

        public MapLayersScreen(Context context, MappingOptions mappingOptions)
            : base(context)
        {
            this.mappingOptions = mappingOptions;
            this.Title = LS.MenuMapLayers;
        }

        /// <summary>
        /// Rebuilds every row on each call, so values read here, such as the chart style name,
        /// reflect the state at that moment.
        /// </summary>
        protected override TableViewItemSource PopulateCore()
        {
            List<TableViewCategory> categories = new List<TableViewCategory>();

            List<TableViewItem> chartStyleItems = new List<TableViewItem>();
            // Shows the current renderer's friendly name as the value. It stays as shown until the
            // table is populated again.
            chartStyleItems.Add(new TableViewDetailItem(SettingsScreen.TrimColon(LS.LabelChartStyle), ChartRenderer.Current.FriendlyName)
            {
                Style = TableCellLayout.Value1,
                Accessory = TableCellAccessory.RightArrow
            });
            // The handler attaches to the last item, which is the chart style row just added.
            chartStyleItems[chartStyleItems.Count - 1].Clicked += (sender, e) =>
            {
                ShowChartStyleScreen();
            };
            categories.Add(new TableViewCategory(LS.HeadingGeneral, chartStyleItems));

            List<TableViewItem> generalMapFeatures = new List<TableViewItem>();
            // The property names are plain strings, so renaming a property on the options type is
            // not caught at compile time. Each string must match the property exactly.
            generalMapFeatures.Add(new TableViewBoundSwitchItem(LS.ButtonMapFeaturesTerrain, mappingOptions.CurrentMappingOptions, "ShowTerrain"));
            generalMapFeatures.Add(new TableViewBoundSwitchItem(LS.ButtonMapFeaturesGeographicalNames, mappingOptions.CurrentMappingOptions, "ShowGeographicalNames"));
            generalMapFeatures.Add(new TableViewBoundSwitchItem(LS.ButtonMapFeaturesUrbanAreas, mappingOptions.CurrentMappingOptions, "ShowUrbanAreas"));
            generalMapFeatures.Add(new TableViewBoundSwitchItem(LS.ButtonMapFeaturesTrees, mappingOptions.CurrentMappingOptions, "ShowTrees"));
            // Roads and railways use the subtitle layout so their detail note appears under the
            // label.
            generalMapFeatures.Add(new TableViewBoundSwitchItem(LS.ButtonMapFeaturesRoads, mappingOptions.CurrentMappingOptions, "ShowRoads") { Style = TableCellLayout.Subtitle, Detail = "Not accurate at large scales" });
            generalMapFeatures.Add(new TableViewBoundSwitchItem(LS.ButtonMapFeaturesRailways, mappingOptions.CurrentMappingOptions, "ShowRailways") { Style = TableCellLayout.Subtitle, Detail = "Not accurate at large scales" });
            generalMapFeatures.Add(new TableViewBoundSwitchItem(LS.ButtonMapFeaturesRoadNames, mappingOptions.CurrentMappingOptions, "ShowRoadNames"));
            generalMapFeatures.Add(new TableViewBoundSwitchItem(LS.ButtonMapFeaturesRivers, mappingOptions.CurrentMappingOptions, "ShowRivers"));
            generalMapFeatures.Add(new TableViewBoundSwitchItem(LS.ButtonMapFeaturesMaximumElevations, mappingOptions.CurrentMappingOptions, "ShowMef"));
            generalMapFeatures.Add(new TableViewBoundSwitchItem("Points of Interest", mappingOptions.CurrentMappingOptions, "ShowPoi"));
            categories.Add(new TableViewCategory(LS.ButtonMapFeaturesGeography, generalMapFeatures));

            List<TableViewItem> airspaceFeatures = new List<TableViewItem>();
            // These labels are literal strings rather than LS entries, so they show the same text
            // in every language.
            airspaceFeatures.Add(new TableViewBoundSwitchItem("NOTAM", mappingOptions.CurrentMappingOptions, "ShowNotam"));
            airspaceFeatures.Add(new TableViewBoundSwitchItem("Controlled A-D", mappingOptions.CurrentMappingOptions, "ShowControlledAD"));
            airspaceFeatures.Add(new TableViewBoundSwitchItem("Controlled E", mappingOptions.CurrentMappingOptions, "ShowControlledE"));
            airspaceFeatures.Add(new TableViewBoundSwitchItem("Danger", mappingOptions.CurrentMappingOptions, "ShowDanger"));
            airspaceFeatures.Add(new TableViewBoundSwitchItem("Prohibited and Restricted", mappingOptions.CurrentMappingOptions, "ShowProhibited"));
            airspaceFeatures.Add(new TableViewBoundSwitchItem("ATZ", mappingOptions.CurrentMappingOptions, "ShowAtz"));
            airspaceFeatures.Add(new TableViewBoundSwitchItem("Military ATZ", mappingOptions.CurrentMappingOptions, "ShowMatz"));
            airspaceFeatures.Add(new TableViewBoundSwitchItem("Sporting Activity", mappingOptions.CurrentMappingOptions, "ShowSporting"));
            airspaceFeatures.Add(new TableViewBoundSwitchItem("FIR", mappingOptions.CurrentMappingOptions, "ShowFir"));
            airspaceFeatures.Add(new TableViewBoundSwitchItem("Misc", mappingOptions.CurrentMappingOptions, "ShowOther"));
            categories.Add(new TableViewCategory(LS.ButtonMapFeaturesAirspace, airspaceFeatures));

            List<TableViewItem> airfields = new List<TableViewItem>();
            airfields.Add(new TableViewBoundSwitchItem("Heliports", mappingOptions.CurrentMappingOptions, "ShowHeliports"));
            airfields.Add(new TableViewBoundSwitchItem("Glider Airfields", mappingOptions.CurrentMappingOptions, "ShowGliderAirfields"));
            airfields.Add(new TableViewBoundSwitchItem("Microlight Airfields", mappingOptions.CurrentMappingOptions, "ShowMicrolightAirfields"));
            airfields.Add(new TableViewBoundSwitchItem("Seaplane Bases", mappingOptions.CurrentMappingOptions, "ShowSeaplaneAirfields"));
            airfields.Add(new TableViewBoundSwitchItem("Disused Airfields", mappingOptions.CurrentMappingOptions, "ShowDisusedAirfields"));
            airfields.Add(new TableViewBoundSwitchItem("Non-ICAO Airfields", mappingOptions.CurrentMappingOptions, "ShowNonIcaoAirfields"));

            // This array and the names array are parallel: the name at index i labels the value at
            // index i. Both must keep the same length and order.
            object[] airfieldLabellingValues = new object[]
            {
                AirfieldLabellingType.NameOnly,
                AirfieldLabellingType.IdentifierAndName,
                AirfieldLabellingType.IdentifierOnly
            };
            string[] airfieldLabellingNames = new string[]
            {
                "Name Only",
                "Identifier and Name",
                "Identifier"
            };
            // This row is tied to the EntityLabelling part of the options, not the options object
            // itself, and also receives this screen.
            airfields.Add(new TableViewEnumItem2(this, "Airfield Labels", mappingOptions.CurrentMappingOptions.EntityLabelling, "AirfieldLabelling", airfieldLabellingValues, airfieldLabellingNames));

            // The runway length row is a dedicated stepper tied to MinimumRunwayLength.
            airfields.Add(new RunwayLengthStepper("Min Runway Length", mappingOptions.CurrentMappingOptions, "MinimumRunwayLength"));
            categories.Add(new TableViewCategory(LS.HeadingAirfields, airfields));

            List<TableViewItem> waypoints = new List<TableViewItem>();
            waypoints.Add(new TableViewBoundSwitchItem("Radio Navigation Aids", mappingOptions.CurrentMappingOptions, "ShowRadioAids"));
            waypoints.Add(new TableViewBoundSwitchItem("Visual Reference Points", mappingOptions.CurrentMappingOptions, "ShowVisualReportingPoints"));
            waypoints.Add(new TableViewBoundSwitchItem("Airways Reporting Points", mappingOptions.CurrentMappingOptions, "ShowInstrumentReportingPoints"));
            waypoints.Add(new TableViewBoundSwitchItem("User Waypoints", mappingOptions.CurrentMappingOptions, "ShowUserWaypoints"));
            waypoints.Add(new TableViewBoundSwitchItem("Towns", mappingOptions.CurrentMappingOptions, "ShowTownWaypoints"));
            categories.Add(new TableViewCategory(LS.ButtonMapFeaturesWaypoints, waypoints));

            List<TableViewItem> routes = new List<TableViewItem>();
            routes.Add(new TableViewBoundSwitchItem("Helicopter Routes", mappingOptions.CurrentMappingOptions, "ShowHelicopterRoutes"));
            routes.Add(new TableViewBoundSwitchItem("VFR Routes", mappingOptions.CurrentMappingOptions, "ShowVfrRoutes"));
            categories.Add(new TableViewCategory("Routes", routes));

            List<TableViewItem> whenPlanningFeatures = new List<TableViewItem>();
            // Each stepper's "{0}" placeholder takes the current value. The third argument is 500
            // for three steppers and 0 for Hide Features Below.
            whenPlanningFeatures.Add(new AirspaceClippingStepper("Hide Features Above", "{0} amsl", 500, mappingOptions.CurrentMappingOptions, "HidePlanningFeaturesAbove"));
            whenPlanningFeatures.Add(new AirspaceClippingStepper("Hide Features Below", "{0} amsl", 0, mappingOptions.CurrentMappingOptions, "HidePlanningFeaturesBelow"));
            categories.Add(new TableViewCategory("When Planning", whenPlanningFeatures));

            List<TableViewItem> whenFlyingFeatures = new List<TableViewItem>();
            // Flying uses "above" and "below" wording where planning uses "amsl", and ties to the
            // navigation properties rather than the planning ones.
            whenFlyingFeatures.Add(new AirspaceClippingStepper("Hide Features Higher Than", "{0} above", 500, mappingOptions.CurrentMappingOptions, "HideNavigationFeaturesAbove"));
            whenFlyingFeatures.Add(new AirspaceClippingStepper("Hide Features Lower Than", "{0} below", 500, mappingOptions.CurrentMappingOptions, "HideNavigationFeaturesBelow"));
            categories.Add(new TableViewCategory("When Flying", whenFlyingFeatures));

            // Categories appear in the order they were added.
            return new TableViewItemSource(categories);
        }

        void ShowChartStyleScreen()
        {
            // A new chart style screen is created and pushed on every tap.
            chartStyleScreen = new MapLayersChartStyleScreen(mappingOptions);
            UserInterfaceHelpers.PushOnStack(chartStyleScreen);
        }
    }
}
