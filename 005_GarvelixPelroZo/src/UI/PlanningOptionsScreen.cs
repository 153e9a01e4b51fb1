/*
 * Builds the planning settings page as a table of sections whose rows are bound to parts of a
 * shared Options object, so editing a row changes those settings directly. PopulateCore lays out
 * the top-level rows, and several rows open sub-pages that are built on demand in click handlers
 * and pushed onto the navigation stack. The home airfield row instead opens a waypoint finder,
 * stores the chosen position, may add the airfield to favourites, and then repopulates this page.
 * The weather minima page is built by a static factory, so it can be created from just the weather
 * options and a width.
 */
using System;
using System.Collections.Generic;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.UI;

/// <summary>
/// Table screen for planning options; the constructor only stores its inputs, and every row is
/// built later in PopulateCore.
/// </summary>
class PlanningOptionsScreen : SimpleTableViewController
{
    /// <summary>
    /// Shared options graph; every bound row in this page and its sub-pages reads and writes
    /// sub-objects of it.
    /// </summary>
    private Options options;
    /// <summary>
    /// Used to turn positions into waypoints, both for the home airfield label and for the waypoint
    /// finder.
    /// </summary>
    private DataManager dataManager;
    /// <summary>
    /// Decides whether the pilot name row appears at the top of the first section.
    /// </summary>
    private SkyDemonLicenseType licenseType;

    /// <summary>
    /// Holds the most recent waypoint finder; each home airfield click replaces it with a new one.
    /// </summary>
    private WaypointFinder waypointFinder;

    public PlanningOptionsScreen(Options options, DataManager dataManager, SkyDemonLicenseType licenseType)
    {
        this.options = options;
        this.dataManager = dataManager;
        this.licenseType = licenseType;

        Title = LanguageStrings.WindowPlanningOptions;
    }

    /// <summary>
    /// Returning false opts out of having the first row focused automatically; for Corporate or
    /// Device licenses that first row is the pilot name text field.
    /// </summary>
    public override bool AutoFocusFirstItem
    {
        get { return false; }
    }

    /// <summary>
    /// Returns four sections: general settings, links to sub-pages, plate downloading and cloud
    /// saving. The fuels list is reassigned for each section, so each category keeps its own list.
    /// Bound rows name their target member with a string, so the compiler cannot check a rename.
    /// </summary>
    protected override TableViewItemSource PopulateCore()
    {
        var sections = new List<TableViewCategory>();

        var fuels = new List<TableViewItem>();

        // Only Corporate and Device licenses get the pilot name row, and it forces the entry to
        // upper case.
        if (licenseType == SkyDemonLicenseType.Corporate || licenseType == SkyDemonLicenseType.Device)
        {
            fuels.Add(new TableViewBoundTextFieldItem(LanguageStrings.LabelPilotName,
                options.FlightPlanGenerationOptions, "PilotName") { MakeUppercase = true });
        }

        // The lookup runs even when no home airfield is set, and it can return null when nothing
        // resolves near the position.
        Waypoint waypoint = dataManager.WaypointManager.ResolveOrFindCloseWaypoint(options.PlanningOptions.HomeAirfieldPosition);
        // Three cases: an Unknown position shows the not-set text, a resolved waypoint shows its
        // friendly name and identifier, and a set position with no nearby waypoint shows the
        // literal "Unknown".
        string airfield = options.PlanningOptions.HomeAirfieldPosition == EarthPosition.Unknown
            ? LanguageStrings.DataNotSet
            : waypoint != null ? waypoint.FriendlyNameAndIdentifier : "Unknown";
        fuels.Add(new TableViewDetailItem(SettingsScreen.TrimColon(LanguageStrings.LabelHomeAirfield), airfield)
        {
            Style = TableCellLayout.Value1,
            Accessory = TableCellAccessory.RightArrow
        });
        // Indexing the last element attaches the handler to the row that was just added; the same
        // pattern is used for each navigation row below.
        fuels[fuels.Count - 1].Clicked += OnHomeAirfieldClicked;

        // With the format string "1:{0:n0}", a scale of 250000 is shown as "1:250,000" in a
        // culture that uses commas for grouping.
        fuels.Add(new TableViewBoundStepperItem(SettingsScreen.TrimColon(LanguageStrings.LabelPreferredMapScale), 50E3, 2E6, 50E3, 
            options.PlanningOptions, "PreferredMapScale") { FormatString = "1:{0:n0}" });

        fuels.Add(new TableViewBoundSwitchItem(LanguageStrings.OptionShowIfrFeatures,
            options.PlanningOptions, "Ifr"));

        sections.Add(new TableViewCategory(null, fuels));

        fuels = new List<TableViewItem>();
        fuels.Add(new TableViewItem(LanguageStrings.HeadingAirspaceWarnings)
        {
            Accessory = TableCellAccessory.RightArrow
        });
        fuels[fuels.Count - 1].Clicked += OnAirspaceWarningsClicked;

        fuels.Add(new TableViewItem(LanguageStrings.HeadingWeatherMinima)
        {
            Accessory = TableCellAccessory.RightArrow
        });
        fuels[fuels.Count - 1].Clicked += OnWeatherMinimaClicked;

        fuels.Add(new TableViewItem(LanguageStrings.HeadingMinimumSafeAltitudes)
        {
            Accessory = TableCellAccessory.RightArrow
        });
        fuels[fuels.Count - 1].Clicked += OnMinimumSafeAltitudesClicked;

        fuels.Add(new TableViewItem(LanguageStrings.HeadingFuelPrices)
        {
            Accessory = TableCellAccessory.RightArrow
        });
        fuels[fuels.Count - 1].Clicked += OnFuelPricesClicked;

        sections.Add(new TableViewCategory(null, fuels));

        fuels = new List<TableViewItem>();
        // The strategy picker offers only the two listed values, OnDemand and Automatic, and is
        // given this screen so it can present its choices.
        fuels.Add(new TableViewEnumItem2(this, LanguageStrings.HeadingPlateDownloading,
            options.PlateDownloaderOptions, "DownloadStrategy", 
            new object[] { PlateDownloadStrategy.OnDemand, PlateDownloadStrategy.Automatic }));
        sections.Add(new TableViewCategory(null, fuels));

        fuels = [
            new TableViewBoundSwitchItem(LanguageStrings.CheckAutomaticallySaveRoutesToCloud, options.PlanningOptions, "AutoSaveToCloud")
        ];
        sections.Add(new TableViewCategory(null, fuels));

        return new TableViewItemSource(sections);
    }

    /// <summary>
    /// Builds and pushes the fuel price page, with one price row each for AvGas 100LL, Jet A,
    /// Mogas, UL91 and diesel.
    /// </summary>
    private void OnFuelPricesClicked(object sender, EventArgs e)
    {
        var sections = new List<TableViewCategory>();
        var fuels = new List<TableViewItem>();

        // Shown values pass through ConvertLiquidVolumeBack and typed input passes through
        // ConvertLiquidVolume, so both directions use the same user volume setting that the footer
        // names.
        fuels.Add(new DoubleBoundPriceField(SettingsScreen.TrimColon(LanguageStrings.LabelAvGas100LLPrice),
            options.FuelOptions, "AvGasPrice")
        {
            FormatFunction = FormattingOptions.Default.ConvertLiquidVolumeBack,
            ParseFunction = FormattingOptions.Default.ConvertLiquidVolume,
        });
        fuels.Add(new DoubleBoundPriceField(SettingsScreen.TrimColon(LanguageStrings.LabelJetAPrice),
            options.FuelOptions, "JetAPrice")
        {
            FormatFunction = FormattingOptions.Default.ConvertLiquidVolumeBack,
            ParseFunction = FormattingOptions.Default.ConvertLiquidVolume,
        });
        fuels.Add(new DoubleBoundPriceField(SettingsScreen.TrimColon(LanguageStrings.LabelMogasPrice),
            options.FuelOptions, "MogasPrice")
        {
            FormatFunction = FormattingOptions.Default.ConvertLiquidVolumeBack,
            ParseFunction = FormattingOptions.Default.ConvertLiquidVolume,
        });
        fuels.Add(new DoubleBoundPriceField(SettingsScreen.TrimColon(LanguageStrings.LabelAvGasUL91Price),
            options.FuelOptions, "UL91Price")
        {
            FormatFunction = FormattingOptions.Default.ConvertLiquidVolumeBack,
            ParseFunction = FormattingOptions.Default.ConvertLiquidVolume,
        });
        fuels.Add(new DoubleBoundPriceField(SettingsScreen.TrimColon("Diesel Price"),
            options.FuelOptions, "DieselPrice")
        {
            FormatFunction = FormattingOptions.Default.ConvertLiquidVolumeBack,
            ParseFunction = FormattingOptions.Default.ConvertLiquidVolume,
        });

        sections.Add(new TableViewCategory(null, fuels));
        // The footer reads the current liquid volume unit when the page is built, so it matches
        // the unit used by the conversions above.
        sections[sections.Count - 1].Footer = "Units are " + ChangeUnitsScreen.GetFriendlyLiquidVolumeText(FormattingOptions.Default.LiquidVolumeType);

        // The cast holds because this handler is attached only to a TableViewItem, and the
        // sub-page takes that row's text as its title.
        UserInterfaceHelpers.PushOnStack(new PredefinedListScreen(sections)
        {
            Title = ((TableViewItem)sender).Text,
            HeaderView = new InfoBubbleView(LanguageStrings.HelpPlanningFuelPrices),
        });
    }

    /// <summary>
    /// Builds and pushes a page of switches that turn individual airspace warnings on or off in
    /// PlanningWarningOptions.
    /// </summary>
    private void OnAirspaceWarningsClicked(object sender, EventArgs e)
    {
        var sections = new List<TableViewCategory>();
        var fuels = new List<TableViewItem>();

        fuels.Add(new TableViewBoundSwitchItem(LanguageStrings.CheckWarnAboutClassBCD,
            options.PlanningWarningOptions, "WarnAboutClassBCD"));
        fuels.Add(new TableViewBoundSwitchItem(LanguageStrings.CheckWarnAboutClassE,
            options.PlanningWarningOptions, "WarnAboutClassE"));
        fuels.Add(new TableViewBoundSwitchItem(LanguageStrings.CheckWarnAboutParachuteDropzones,
            options.PlanningWarningOptions, "WarnAboutParachuteDropzones"));
        fuels.Add(new TableViewBoundSwitchItem(LanguageStrings.CheckWarnAboutSporting,
            options.PlanningWarningOptions, "WarnAboutSporting"));
        fuels.Add(new TableViewBoundSwitchItem(LanguageStrings.CheckWarnAboutTMZ,
            options.PlanningWarningOptions, "WarnAboutTmz"));
        fuels.Add(new TableViewBoundSwitchItem(LanguageStrings.CheckWarnAboutRMZ,
            options.PlanningWarningOptions, "WarnAboutRmz"));
        fuels.Add(new TableViewBoundSwitchItem(LanguageStrings.CheckWarnAboutATZ,
            options.PlanningWarningOptions, "WarnAboutAtz"));
        fuels.Add(new TableViewBoundSwitchItem(LanguageStrings.CheckWarnAboutMATZ,
            options.PlanningWarningOptions, "WarnAboutMatz"));

        sections.Add(new TableViewCategory(null, fuels)
        {
            Footer = "Airspace warnings apply in VFR mode only",
        });

        UserInterfaceHelpers.PushOnStack(new PredefinedListScreen(sections)
        {
            Title = ((TableViewItem)sender).Text,
            HeaderView = new InfoBubbleView(LanguageStrings.HelpPlanningAirspaceWarnings),
        });
    }

    /// <summary>
    /// Static, so it needs no screen instance; width sizes both the coloured banners and the help
    /// bubble. It returns three banded sections: good and marginal each have a banner plus ceiling
    /// and visibility rows, and the instrument band has only its banner.
    /// </summary>
    public static SimpleTableViewController CreateWeatherMinimaScreen(WeatherWarningOptions options, int width)
    {
        var sections = new List<TableViewCategory>();

        var fuels = new List<TableViewItem>();
        var warningView = new Planning.PlanningWarningView(LanguageStrings.HeaderMinimaVisualConditions, new SimpleWarningColors
        {
            Background = WeatherDrawing.GoodWeatherColor,
            Text = ColorUtility.White,
        }, WarningActionType.None,width);
        // The banner has no action, so it is only a coloured heading for the rows below it.
        fuels.Add(new TableViewControlHostItem(warningView, 0f));
        // Ceiling uses a step of 100 and is marked above ground level (Agl).
        fuels.Add(new VerticalDistanceStepper(LanguageStrings.LabelCeiling, 100.0, options, "GoodOvercastBrokenCloudBase") { Agl = true });
        fuels.Add(new VisibilityStepper(SettingsScreen.TrimColon(LanguageStrings.LabelVisibility), options, "GoodHorizontalVisibility") );
        sections.Add(new TableViewCategory(null, fuels));

        fuels = new List<TableViewItem>();
        warningView = new Planning.PlanningWarningView(LanguageStrings.HeadingMinimaMarginalConditions, new SimpleWarningColors
        {
            Background = WeatherDrawing.MarginalWeatherColor,
            Text = ColorUtility.White,
        }, WarningActionType.None, width);
        fuels.Add(new TableViewControlHostItem(warningView, 0f));
        fuels.Add(new VerticalDistanceStepper(LanguageStrings.LabelCeiling, 100.0, options, "MarginalOvercastBrokenCloudBase") { Agl = true });
        fuels.Add(new VisibilityStepper(SettingsScreen.TrimColon(LanguageStrings.LabelVisibility), options, "MarginalHorizontalVisibility"));
        sections.Add(new TableViewCategory(null, fuels));

        fuels = new List<TableViewItem>();
        // No rows follow this banner, so the instrument band has nothing to edit on this page.
        warningView = new Planning.PlanningWarningView(LanguageStrings.HeadingInstrumentConditions, new SimpleWarningColors
        {
            Background = WeatherDrawing.BadWeatherColor,
            Text = ColorUtility.White,
        }, WarningActionType.None, width);
        fuels.Add(new TableViewControlHostItem(warningView, 0f));
        sections.Add(new TableViewCategory(null, fuels));

        return new PredefinedListScreen(sections)
        {
            Title = LanguageStrings.HeadingWeatherMinima,
            HeaderView = new InfoBubbleView(LanguageStrings.HelpWeatherMinima, width),
        };
    }

    private void OnWeatherMinimaClicked(object sender, EventArgs e)
    {
        // Passes this screen's own Width so the created page is laid out at the current width.
        UserInterfaceHelpers.PushOnStack(CreateWeatherMinimaScreen(options.WeatherWarningOptions, Width));
    }

    /// <summary>
    /// Builds terrain and obstacle clearance pages, each with a vertical stepper in steps of 100
    /// and a horizontal stepper in steps of 0.5, all bound to PlanningWarningThresholdOptions, plus
    /// the MSA warning switch.
    /// </summary>
    private void OnMinimumSafeAltitudesClicked(object sender, EventArgs e)
    {
        var sections = new List<TableViewCategory>();
        var fuels = new List<TableViewItem>();

        fuels.Add(new VerticalDistanceStepper(SettingsScreen.TrimColon(LanguageStrings.LabelVerticalClearance), 100.0, options.PlanningWarningThresholdOptions, "VerticalTerrainClearance")
        {
            Style = TableCellLayout.Value1
        });
        fuels.Add(new HorizontalDistanceStepper(SettingsScreen.TrimColon(LanguageStrings.LabelHorizontalClearance), 0.5, options.PlanningWarningThresholdOptions, "HorizontalTerrainClearance")
        {
            Style = TableCellLayout.Value1
        });
        sections.Add(new TableViewCategory(LanguageStrings.HeadingTerrain, fuels));

        fuels = new List<TableViewItem>();
        fuels.Add(new VerticalDistanceStepper(SettingsScreen.TrimColon(LanguageStrings.LabelVerticalClearance), 100.0, options.PlanningWarningThresholdOptions, "VerticalObstacleClearance")
        {
            Style = TableCellLayout.Value1
        });
        fuels.Add(new HorizontalDistanceStepper(SettingsScreen.TrimColon(LanguageStrings.LabelHorizontalClearance), 0.5, options.PlanningWarningThresholdOptions, "HorizontalObstacleClearance")
        {
            Style = TableCellLayout.Value1
        });
        sections.Add(new TableViewCategory(LanguageStrings.HeadingObstacles, fuels));

        fuels = new List<TableViewItem>();
        fuels.Add(new TableViewBoundSwitchItem(LanguageStrings.CheckWarnAboutMSA, options.PlanningWarningOptions, "WarnAboutMsa"));
        sections.Add(new TableViewCategory(null, fuels));

        UserInterfaceHelpers.PushOnStack(new PredefinedListScreen(sections) { Title = ((TableViewItem)sender).Text });
    }

    /// <summary>
    /// The finder is created with a null second argument and the Pop dismiss type, then shown as a
    /// dialog; the handler runs only when a waypoint is chosen.
    /// </summary>
    private void OnHomeAirfieldClicked(object sender, EventArgs e)
    {
        waypointFinder = new WaypointFinder(dataManager, null, WaypointFinderDismissType.Pop);
        waypointFinder.WaypointSelected += (s2, e2) =>
        {
            // The raw selected position is stored even when it does not resolve to an aerodrome.
            options.PlanningOptions.HomeAirfieldPosition = e2.Position;

            // The as-cast yields null for any waypoint that is not an Aerodrome, so only real
            // aerodromes are added to the favourites.
            var airfield = dataManager.WaypointManager.ResolveOrFindCloseWaypoint(e2.Position) as Aerodrome;
            if (airfield != null)
            {
                options.FavouriteAirfieldOptions.Airfields.AddAirfield(airfield);
            }
            // The page is populated again so the home airfield row, which was built from the old
            // position, shows the new choice.
            Populate();
        };
        waypointFinder.ShowDialog();
    }
}
