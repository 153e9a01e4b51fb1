/*
 * Builds the flight details table for the trip's selected journey: the aircraft, level, flight
 * rules, cruise power or simple speed, takeoff time, a weight-and-balance link, and a fuel section
 * with endurance, minimum fuel and cost. A header above the table shows the current planning
 * warnings, or a help bubble when the aircraft is a placeholder. While visible, the screen listens
 * to the warning service, rebuilding the header only when the warnings differ from its cached
 * snapshot. It also listens to fuel result changes, which repopulate the table. Row taps push
 * screens for aircraft choice, cruise profile, fuel breakdown and weight and balance. The static
 * GetFuelCost and GetFlightCost work out costs from fuel prices and the aircraft's hourly rate.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Android.Views;
using Android.Widget;

using Garvelix.Aviation;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Setup;
using Garvelix.PelroZo.UI;
using Garvelix.PelroZo.Properties;

namespace Garvelix.PelroZo.Planning
{
  class FlightConfigScreen : SimpleTableViewController
  {
    private ApplicationEnvironment environment;
    private PlanningScreen mainScreen;
    /// <summary>
    /// Captured once in the constructor. If environment.Trip.SelectedJourney later points
    /// elsewhere, this screen keeps showing the journey it started with.
    /// </summary>
    private Journey selectedJourney;

    /// <summary>
    /// Snapshot of the warnings last rendered into warningsView. It is written only by
    /// RefreshWarningsView. OnWarningsChanged compares against it, and SetHeaderView reads its
    /// Length, so RefreshWarningsView must run before either of them.
    /// </summary>
    private PlanningWarning[] cachedWarnings;
    /// <summary>
    /// A single vertical layout that is reused for the life of the screen; its children are cleared
    /// and rebuilt on each refresh.
    /// </summary>
    private LinearLayout warningsView;

    public FlightConfigScreen(ApplicationEnvironment environment, PlanningScreen mainScreen)
    {
      this.environment = environment;
      this.mainScreen = mainScreen;
      this.selectedJourney = environment.Trip.SelectedJourney;

      Title = LanguageStrings.WindowFlightDetails;

      // The layout must exist before RefreshWarningsView, which clears it and fills it.
      warningsView = new LinearLayout(Context) { Orientation = Orientation.Vertical };
      RefreshWarningsView();

      // The Zoom button is decided once here, from the leg count at construction, and is not added
      // or removed later.
      if (selectedJourney.Legs.Count != 0)
        RightButton = new TableViewButton("Zoom", OnZoomToRoute);
    }

    private void OnZoomToRoute(object sender, EventArgs e)
    {
      UserInterfaceHelpers.DismissPopovers();

      mainScreen.MapController.ZoomToRoute();
    }

    public override void OnAppearing()
    {
      base.OnAppearing();

      // Both subscriptions are undone in OnDisappeared, so events that fire while the screen is
      // hidden are missed.
      environment.PlanningServices.PlanningWarningService.WarningsChanged += OnWarningsChanged;

      selectedJourney.WeightBalanceFuel.FuelResultsChanged += OnDependentItemChanged;

      // Because events are missed while the screen is hidden, the warnings are rebuilt on every
      // appearance to catch up.
      RefreshWarningsView();
    }

    public override void OnDisappeared()
    {
      base.OnDisappeared();

      environment.PlanningServices.PlanningWarningService.WarningsChanged -= OnWarningsChanged;

      selectedJourney.WeightBalanceFuel.FuelResultsChanged -= OnDependentItemChanged;
    }

    private void OnDependentItemChanged(object sender, EventArgs e)
    {
      Populate();
    }

    private void OnWarningsChanged(object sender, EventArgs e)
    {
      // The warnings are copied into a list so they can be indexed by position against
      // cachedWarnings.
      List<PlanningWarning> configurationWarnings = new List<PlanningWarning>(environment.PlanningServices.PlanningWarningService.Warnings);

      // A missing cache or a different count is a change straight away. Otherwise the lists are
      // compared pair by pair in order, so the same warnings in a new order also count as a
      // change.
      bool changed = cachedWarnings == null || cachedWarnings.Length != configurationWarnings.Count;
      if (!changed)
      {
        for (int i = 0; i < configurationWarnings.Count; i++)
        {
          if (configurationWarnings[i].Text != cachedWarnings[i].Text)
          {
            changed = true;
            break;
          }

          // Data is checked only when the new warning's Data is not null. If the new Data is null,
          // the pair is judged by Text alone; for example, equal Text with the new Data null and
          // the old Data set does not trigger a rebuild.
          if (configurationWarnings[i].Data != null && configurationWarnings[i].Data != cachedWarnings[i].Data)
          {
            changed = true;
            break;
          }
        }
      }

      if (changed)
        RefreshWarningsView();
    }

    private void RefreshWarningsView()
    {
      // HeaderView is emptied before the warning views are rebuilt and is assigned again by
      // SetHeaderView at the end.
      HeaderView = null;
      warningsView.RemoveAllViews();

      foreach (PlanningWarning warning in environment.PlanningServices.PlanningWarningService.Warnings)
      {
        Garvelix.PelroZo.PlanningWarningView warningView = new Garvelix.PelroZo.PlanningWarningView(Context, warning);
        warningsView.AddView(warningView);
      }

      // The warnings are enumerated a second time to store the snapshot. Later comparisons and
      // SetHeaderView's emptiness test use this array.
      cachedWarnings = new List<PlanningWarning>(environment.PlanningServices.PlanningWarningService.Warnings).ToArray();

      SetHeaderView();
    }

    /// <summary>
    /// Picks the header in priority order: the warning list if there are any warnings, otherwise a
    /// help bubble for a placeholder aircraft, otherwise none. It runs again after an aircraft is
    /// chosen, so the bubble follows the new aircraft.
    /// </summary>
    private void SetHeaderView()
    {
      if (cachedWarnings.Length != 0)
        HeaderView = warningsView;
      else if (environment.Trip.Aircraft.IsPlaceholder)
        HeaderView = new InfoBubbleView(LanguageStrings.HelpSimpleAircraft, Width);
      else if (HeaderView != null)
        HeaderView = null;
    }

    /// <summary>
    /// Draw callback for the aircraft row. It draws the aircraft's airframe symbol centred
    /// horizontally and 40% of the way down the bounds. Nothing is drawn when the journey has no
    /// trip.
    /// </summary>
    private void CustomDrawAircraft(object sender, DrawingContext context, Rectangle bounds, System.Drawing.Font baseFont)
    {
      if (selectedJourney.Trip == null)
        return;

      AircraftDisplayOptions options = new AircraftDisplayOptions();
      // Converts 90% of the bounds width from pixels to millimetres. For example, with a width of
      // 80 and 160 dots per inch: 80 × 0.9 / 160 × 25.4 = 11.43 mm.
      options.SymbolSizeMM = bounds.Width * 0.9f / ScaledRendering.DotsPerInch * 25.4f;
      options.ShadowDetails = RectangleF.Empty;

      AircraftRendering.DrawPlanAircraft(context, selectedJourney.Trip.Aircraft.AirframeType, options, new PointF(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height * 0.4f), 10f);
    }

    /// <summary>
    /// Returns an empty table when the journey has no trip. Otherwise it adds, in order: an
    /// aircraft section, a planning section, a weight-and-balance section only if the aircraft has
    /// weight and balance data, and a fuel section only if it has fuel tanks.
    /// </summary>
    protected override TableViewItemSource PopulateCore()
    {
      List<TableViewCategory> categories = new List<TableViewCategory>();

      if (selectedJourney.Trip == null)
        return new TableViewItemSource(categories);

      List<TableViewItem> items = new List<TableViewItem>();
      int aircraftImageSize = (int)ScaledRendering.MM(8f);
      // The second line shows the registration only for a real aircraft with a non-empty
      // registration; otherwise it passes null.
      InfoView aircraftInfoView = new InfoView(CustomDrawAircraft, new Size(aircraftImageSize, aircraftImageSize), selectedJourney.Trip.Aircraft.FriendlyNameAndRegistration, selectedJourney.Trip.Aircraft.IsPlaceholder || selectedJourney.Trip.Aircraft.Registration.Length == 0 ? null : selectedJourney.Trip.Aircraft.Registration);
      aircraftInfoView.Clicked += OnAircraftClicked;
      items.Add(new TableViewControlHostItem(aircraftInfoView, 0f));
      categories.Add(new TableViewCategory(null, items));

      items = new List<TableViewItem>();
      items.Add(new RouteLevelTableItem(SettingsScreen.TrimColon(LanguageStrings.LabelLevel), selectedJourney, "Level"));

      // The row appears when IFR planning is enabled, or when the journey already holds a value
      // other than ReventToDefault. That way a non-default choice can still be seen and reset
      // after the option is switched off.
      if (environment.Options.PlanningOptions.Ifr || selectedJourney.FlightRules != JourneyFlightRules.ReventToDefault)
      {
        items.Add(new TableViewEnumItem2(this, "Flight Rules", selectedJourney, "FlightRules", JourneyFlightRules.ReventToDefault, JourneyFlightRules.Vfr, JourneyFlightRules.Ifr));
      }

      // A placeholder aircraft gets a simple speed entry. A real aircraft gets a cruise power row
      // that opens its list of cruise profiles.
      if (selectedJourney.Trip.Aircraft.IsPlaceholder)
        items.Add(new RouteSimpleSpeedTableItem(selectedJourney.Trip.Aircraft));
      else
      {
        items.Add(new TableViewDetailItem(SettingsScreen.TrimColon(LanguageStrings.LabelCruisePower), selectedJourney.CruiseProfile.Text) { Accessory = TableCellAccessory.RightArrow, Style = TableCellLayout.Value1 });
        // The handler goes on the item that was just added, the last one in the list.
        items[items.Count - 1].Clicked += OnPowerSpeedClicked;
      }

      // With UsePush set, the takeoff time row shows a right arrow when it appears.
      items.Add(new RouteTakeoffTimeTableItem(environment.AtmosphericModelManager, selectedJourney) { UsePush = true });
      categories.Add(new TableViewCategory(null, items));

      if (selectedJourney.Trip.Aircraft.HasWeightAndBalance)
      {
        items = new List<TableViewItem>();
        items.Add(new TableViewItem(LanguageStrings.HeadingWeightAndBalance) { Accessory = TableCellAccessory.RightArrow });
        items[items.Count - 1].Clicked += delegate(object sender, EventArgs e) { TransitionToWeightBalance(); };
        categories.Add(new TableViewCategory(null, items));
      }

      if (selectedJourney.Trip.Aircraft.HasFuelTanks)
      {
        items = new List<TableViewItem>();
        List<FuelLoadingPoint> tanks = selectedJourney.Trip.Aircraft.GetFuelTanks();
        // Each tank gets its own planned-fuel row. Every row is also told whether it is the
        // aircraft's only tank.
        foreach (FuelLoadingPoint tank in tanks)
          items.Add(new FuelPlannedTableItem2(selectedJourney, tank, tanks.Count == 1) { Style = TableCellLayout.Value1 });

        // Endurance is calculated from the cruise profile, the total planned fuel across tanks,
        // the level and the current fuel results.
        TimeSpan endurance = WeightBalanceFuel.CalculateEndurance(selectedJourney.CruiseProfile, selectedJourney.WeightBalanceFuel.GetTotalPlannedFuel(), selectedJourney.Level, selectedJourney.WeightBalanceFuel.FuelResults);
        bool fuelOnly;
        decimal flightCost = GetFlightCost(selectedJourney, environment.Options.FuelOptions, out fuelOnly);
        // When the journey has legs, one split row shows minimum required fuel, endurance and
        // cost. Without legs, only endurance is shown.
        if (selectedJourney.Legs.Count != 0)
        {
					List<SplitKeyValueEntry> entries = new List<SplitKeyValueEntry>() { new SplitKeyValueEntry(SettingsScreen.TrimColon(LanguageStrings.LabelMinimumRequired), selectedJourney.Trip.Aircraft.FormatFuel(selectedJourney.WeightBalanceFuel.FuelResults.MinimumFuel)) { Accessory = TableCellAccessory.RightArrow },
						                                             new SplitKeyValueEntry(SettingsScreen.TrimColon(LanguageStrings.LabelEndurance), FormattingOptions.Default.FormatTimeSpan(endurance))
					};
					// The cost is rounded up to a whole unit before formatting, so 123.20 is shown
					// as 124.
					string flightCostF = FormattingOptions.Default.FormatCurrency(Math.Ceiling(flightCost));
          // The label reads fuel cost when the aircraft has no hourly cost, because the figure
          // then covers fuel only.
          entries.Add(new SplitKeyValueEntry(SettingsScreen.TrimColon(fuelOnly ? LanguageStrings.LabelFuelCost : LanguageStrings.LabelFlightCost), flightCostF));
          SplitKeyValues splitValues = new SplitKeyValues(entries);
          // Only entry 0, the minimum-required entry that carries the arrow, opens the breakdown.
          // Reordering the entries would change which one responds to taps.
          splitValues.EntryClicked += delegate(object sender, ActionSheetButtonEventArgs e) { if (e.ButtonIndex == 0) OnFuelRequiredClicked(sender, e); };
          items.Add(new TableViewControlHostItem(splitValues, 0f));
        }
        else
          items.Add(new TableViewDetailItem(SettingsScreen.TrimColon(LanguageStrings.LabelEndurance), FormattingOptions.Default.FormatTimeSpan(endurance)) { Style = TableCellLayout.Value1 });

        categories.Add(new TableViewCategory(null, items));
      }

      return new TableViewItemSource(categories);
    }

    /// <summary>
    /// Builds the same seven rows as FuelDetailsScreen, but formats the strings now. The pushed
    /// list therefore shows the values as they were at the moment of the tap.
    /// </summary>
    private void OnFuelRequiredClicked(object sender, EventArgs e)
    {
      List<TableViewCategory> categories = new List<TableViewCategory>();
      List<TableViewItem> items = new List<TableViewItem>();
      items.Add(new TableViewDetailItem(SettingsScreen.TrimColon(LanguageStrings.LabelTaxiTakeoff), selectedJourney.Trip.Aircraft.FormatFuel(selectedJourney.WeightBalanceFuel.FuelResults.TaxiFuel)) { Style = TableCellLayout.Value1 });
      items.Add(new TableViewDetailItem(SettingsScreen.TrimColon(LanguageStrings.LabelCruise), selectedJourney.Trip.Aircraft.FormatFuel(selectedJourney.WeightBalanceFuel.FuelResults.CruiseFuel)) { Style = TableCellLayout.Value1 });
      items.Add(new TableViewDetailItem(SettingsScreen.TrimColon(LanguageStrings.LabelDiversion), selectedJourney.Trip.Aircraft.FormatFuel(selectedJourney.WeightBalanceFuel.FuelResults.DiversionFuel)) { Style = TableCellLayout.Value1 });
      items.Add(new TableViewDetailItem(SettingsScreen.TrimColon(LanguageStrings.LabelHoldingTime), selectedJourney.Trip.Aircraft.FormatFuel(selectedJourney.WeightBalanceFuel.FuelResults.HoldingFuel)) { Style = TableCellLayout.Value1 });
      items.Add(new TableViewDetailItem(SettingsScreen.TrimColon(LanguageStrings.LabelLanding), selectedJourney.Trip.Aircraft.FormatFuel(selectedJourney.WeightBalanceFuel.FuelResults.LandingFuel)) { Style = TableCellLayout.Value1 });
      items.Add(new TableViewDetailItem(SettingsScreen.TrimColon(LanguageStrings.LabelContingency), selectedJourney.Trip.Aircraft.FormatFuel(selectedJourney.WeightBalanceFuel.FuelResults.ContingencyFuel)) { Style = TableCellLayout.Value1 });
      items.Add(new TableViewDetailItem(SettingsScreen.TrimColon(LanguageStrings.LabelTotal), selectedJourney.Trip.Aircraft.FormatFuel(selectedJourney.WeightBalanceFuel.FuelResults.MinimumFuel)) { Style = TableCellLayout.Value1 });
      categories.Add(new TableViewCategory(null, items));
      UserInterfaceHelpers.PushOnStack(new PredefinedListScreen(categories) { Title = LanguageStrings.WindowFuelBreakdown });
    }

    private void OnAircraftClicked(object sender, EventArgs e)
    {
      // Taps do nothing until the aircraft manager has loaded successfully.
      if (!environment.AircraftManager.SuccessfullyLoaded) return;

      if (selectedJourney.Trip == null)
        throw new ArgumentException("selectedJourney.Trip");

      // With a placeholder aircraft and no valid aircraft to pick from, the user is asked instead
      // whether to create one. A yes answer opens aircraft management.
      if (selectedJourney.Trip.Aircraft.IsPlaceholder && new List<Aircraft>(environment.AircraftManager.ValidAircraft).Count == 0)
      {
        UserInterfaceServices.Instance.ShowYesNo(LanguageStrings.NoticeSimpleAircraft, () => ShowNewAircraft());
        return;
      }

      AircraftSelectionScreen screen = new AircraftSelectionScreen(environment.Trip, environment.AircraftManager, environment.Trip.Aircraft);
      screen.AircraftSelected += delegate(object sender2, AircraftEventArgs e2)
      {
        // The choice replaces the trip's aircraft. The header is refreshed before the selection
        // screen is popped.
        environment.Trip.Aircraft = e2.Aircraft;

        // Refresh the header view (placeholder text)
        SetHeaderView();

        UserInterfaceHelpers.PopFromStack();
      };

      UserInterfaceHelpers.PushOnStack(screen);
    }

    private void ShowNewAircraft()
    {
      UserInterfaceHelpers.DismissPopovers();
      mainScreen.ShowAircraftManagement(true);
    }

    private void OnPowerSpeedClicked(object sender, EventArgs e)
    {
      List<TableViewCategory> categories = new List<TableViewCategory>();
      List<TableViewItem> items = new List<TableViewItem>();

      foreach (CruiseProfile profile in selectedJourney.Trip.Aircraft.GetCruiseProfiles())
      {
        // The journey's current profile is marked with the CurrentPosition accessory. Tag holds
        // the profile so OnCruiseProfileClicked can read it back.
        TableViewItem item = new TableViewItem(profile.ToString()) { Accessory = profile == selectedJourney.CruiseProfile ? TableCellAccessory.CurrentPosition : TableCellAccessory.None };
        item.Tag = profile;
        item.Clicked += OnCruiseProfileClicked;
        items.Add(item);
      }

      categories.Add(new TableViewCategory(null, items));
      // The sender must be the clicked TableViewItem; its text becomes the title of the pushed
      // list.
      UserInterfaceHelpers.PushOnStack(new PredefinedListScreen(categories) { Title = ((TableViewItem)sender).Text });
    }

    private void OnCruiseProfileClicked(object sender, EventArgs e)
    {
      // Depends on the Tag set in OnPowerSpeedClicked; any other sender or Tag would make these
      // casts throw.
      CruiseProfile profile = (CruiseProfile)((TableViewItem)sender).Tag;

      selectedJourney.CruiseProfile = profile;
      UserInterfaceHelpers.PopFromStack();
    }

    private void TransitionToWeightBalance()
    {
      // Takes its services from mainScreen.Environment rather than from the environment field.
      UserInterfaceHelpers.PushOnStack(new WeightBalanceScreen(mainScreen.Environment.DataManager, selectedJourney.Trip, mainScreen.Environment.Licensing));
    }

    /// <summary>
    /// Multiplies fuel required by the unit price for the aircraft's fuel type. For example, taxi 5
    /// + cruise 80 + landing 3 = 88 units at a price of 2.5 gives 220.
    /// </summary>
    public static decimal GetFuelCost(Journey journey, FuelOptions fuelOptions)
    {
      decimal fuelCost;
      try
      {
        // Fuel types not listed here price at 0, and so does any exception thrown while reading or
        // converting a price.
        switch (journey.Trip.Aircraft.FuelType)
        {
          case FuelType.AvGas100LL: fuelCost = (decimal)fuelOptions.AvGasPrice; break;
          case FuelType.Mogas: fuelCost = (decimal)fuelOptions.MogasPrice; break;
          case FuelType.JetA: fuelCost = (decimal)fuelOptions.JetAPrice; break;
          case FuelType.AvGasUL91: fuelCost = (decimal)fuelOptions.UL91Price; break;
          case FuelType.MoDiesel: fuelCost = (decimal)fuelOptions.DieselPrice; break;
          default: fuelCost = 0; break;
        }
      }
      catch
      {
        fuelCost = 0;
      }

      FuelCalculationResults results = journey.WeightBalanceFuel.FuelResults;
      // Only taxi, cruise and landing fuel are costed; diversion, holding and contingency fuel are
      // left out.
      double fuelRequired = results.TaxiFuel + results.CruiseFuel + results.LandingFuel;

      // For aircraft that measure fuel by volume, the amount is converted to a volume before
      // pricing, so it matches a per-volume price.
      if (journey.Trip.Aircraft.FuelMeasurementType == FuelMeasurementType.Volume)
        fuelRequired = WeightBalanceFuel.GetFuelVolume(fuelRequired, journey.Trip.Aircraft.FuelType);

      // Casting a NaN, infinite or very large double to decimal throws OverflowException. The
      // exception is rethrown wrapped, with both input values in its message.
      try
      {
        return (decimal)fuelRequired * fuelCost;
      }
      catch (Exception e)
      {
        throw new Exception("FR: " + fuelRequired.ToString() + ", FC: " + fuelCost.ToString(), e);
      }
    }

    /// <summary>
    /// With a nonzero hourly cost, the result is hours × rate, plus fuel cost unless the rate
    /// already includes fuel; for example, 1.5 h × 120 + 220 = 400. With no hourly cost, fuelOnly
    /// is true and the result is the fuel cost alone.
    /// </summary>
    public static decimal GetFlightCost(Journey journey, FuelOptions fuelOptions, out bool fuelOnly)
    {
      if (journey.Trip.Aircraft.HourlyCost != 0)
      {
        fuelOnly = false;

        // Any exception in this branch, including one from GetFuelCost, is logged and gives 0,
        // with fuelOnly still false.
        try
        {
          decimal flightCost = (decimal)(journey.TotalTime.TotalHours * journey.Trip.Aircraft.HourlyCost);
          if (!(journey.Trip.Aircraft.HourlyCostIncludesFuel))
          {
            flightCost += GetFuelCost(journey, fuelOptions);
          }
          return flightCost;
        }
        catch (Exception e)
        {
          CrashReporter.LogException(e, ("GetFlightCost " + journey.TotalTime.TotalHours.ToString() + ", " + journey.Trip.Aircraft.HourlyCost.ToString()));
          return 0;
        }
      }
      else
      {
        fuelOnly = true;
        // Here exceptions from GetFuelCost are not caught and reach the caller.
        return GetFuelCost(journey, fuelOptions);
      }
    }
  }
}
