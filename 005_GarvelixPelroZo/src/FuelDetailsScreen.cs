/*
 * Shows a read-only table of one journey's fuel figures: taxi and takeoff, cruise, diversion,
 * holding, landing, contingency and a total row. Each value is formatted by the trip's aircraft.
 * While the screen is visible it listens to the journey's RouteChanged event and calls Populate
 * again on each change. The rows themselves are built by PopulateCore.
 */
using System.Collections.Generic;

using Garvelix.PelroZo.UI;
using Garvelix.Aviation;
using Garvelix.PelroZo.Properties;

namespace Garvelix.PelroZo
{
  class FuelDetailsScreen : SimpleTableViewController
  {
    /// <summary>
    /// Supplied at construction and never replaced, so the screen follows this one journey for its
    /// whole life.
    /// </summary>
    private Journey journey;

    public FuelDetailsScreen(Journey journey)
    {
      this.journey = journey;

      Title = LanguageStrings.WindowFuelBreakdown;
    }

    public override void OnAppearing()
    {
      base.OnAppearing();

      // Subscribing here and removing the handler in OnDisappeared means a hidden screen is not
      // refreshed and is not kept referenced by the journey. The two calls must stay paired.
      journey.RouteChanged += OnRouteChanged;
    }

    public override void OnDisappeared()
    {
      base.OnDisappeared();

      journey.RouteChanged -= OnRouteChanged;
    }

    private void OnRouteChanged(object sender, RouteChangeEventArgs e)
    {
      Populate();
    }

    protected override TableViewItemSource PopulateCore()
    {
      List<TableViewCategory> categories = new List<TableViewCategory>();
      List<TableViewItem> items = new List<TableViewItem>();

      // Every row reads the journey's current FuelResults at populate time, so the values are only
      // as fresh as the last Populate call.
      items.Add(new TableViewDetailItem(SettingsScreen.TrimColon(LanguageStrings.LabelTaxiTakeoff), journey.Trip.Aircraft.FormatFuel(journey.WeightBalanceFuel.FuelResults.TaxiFuel)) { Style = TableCellLayout.Value1 });
      items.Add(new TableViewDetailItem(SettingsScreen.TrimColon(LanguageStrings.LabelCruise), journey.Trip.Aircraft.FormatFuel(journey.WeightBalanceFuel.FuelResults.CruiseFuel)) { Style = TableCellLayout.Value1 });
      items.Add(new TableViewDetailItem(SettingsScreen.TrimColon(LanguageStrings.LabelDiversion), journey.Trip.Aircraft.FormatFuel(journey.WeightBalanceFuel.FuelResults.DiversionFuel)) { Style = TableCellLayout.Value1 });
      items.Add(new TableViewDetailItem(SettingsScreen.TrimColon(LanguageStrings.LabelHoldingTime), journey.Trip.Aircraft.FormatFuel(journey.WeightBalanceFuel.FuelResults.HoldingFuel)) { Style = TableCellLayout.Value1 });
      items.Add(new TableViewDetailItem(SettingsScreen.TrimColon(LanguageStrings.LabelLanding), journey.Trip.Aircraft.FormatFuel(journey.WeightBalanceFuel.FuelResults.LandingFuel)) { Style = TableCellLayout.Value1 });
      items.Add(new TableViewDetailItem(SettingsScreen.TrimColon(LanguageStrings.LabelContingency), journey.Trip.Aircraft.FormatFuel(journey.WeightBalanceFuel.FuelResults.ContingencyFuel)) { Style = TableCellLayout.Value1 });
      // The Total row shows FuelResults.MinimumFuel as supplied. It is not a sum of the rows
      // above.
      items.Add(new TableViewDetailItem(SettingsScreen.TrimColon(LanguageStrings.LabelTotal), journey.Trip.Aircraft.FormatFuel(journey.WeightBalanceFuel.FuelResults.MinimumFuel)) { Style = TableCellLayout.Value1 });

      // All seven rows go into a single category with no header.
      categories.Add(new TableViewCategory(null, items));
      return new TableViewItemSource(categories);
    }
  }
}
