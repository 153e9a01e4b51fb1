/*
 * Shows fuel for a journey: an editable planned-fuel row for each fuel loading point from the
 * aircraft's GetFuelTanks, then a read-only minimum-fuel breakdown taken from
 * journey.WeightBalanceFuel.FuelResults and formatted with the aircraft's FormatFuel. Once the
 * screen has appeared with exactly one tank row, that row gets focus with its text selected and
 * the soft keyboard shown, so a single value can be typed straight away.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Analysis;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Planning
{
	class RouteFuelScreen : SimpleTableViewController
	{
		private Journey journey;

		public RouteFuelScreen(Journey journey)
		{
			this.journey = journey;

			Title = FlightLogPrinter.TrimColon(LanguageStrings.HeadingFuel);
		}

		public override void OnAppeared()
		{
			base.OnAppeared();

			// Posted to the view rather than run directly, so the focus work happens on a later
			// pass of the UI message loop after the appearance handling has finished.
			this.Post(delegate
			{
				List<TableViewItem> items = Source.Categories[0].Items;

				// With several tanks nothing is focused. The cast requires the single row built in
				// PopulateCore to be a TableViewTextFieldItem.
				if (items.Count == 1)
				{
					TableViewTextFieldItem item = (TableViewTextFieldItem)items[0];

					item.Control.RequestFocus();
					item.Control.SelectAll();

					InputMethodManager imm = (InputMethodManager)Context.GetSystemService(Context.InputMethodService);
					imm.ShowSoftInput(item.Control, ShowFlags.Implicit);
				}
			});
		}

		protected override TableViewItemSource PopulateCore()
		{
			List<TableViewCategory> categories = new List<TableViewCategory>();

			List<TableViewItem> items = new List<TableViewItem>();
			foreach (FuelLoadingPoint flp in journey.Trip.Aircraft.GetFuelTanks())
			{
				// Each tank gets its own row; an aircraft with no tanks leaves this category
				// empty, and OnAppeared then focuses nothing.
				items.Add(new FuelPlannedTableItem2(journey, flp, false) { Style = TableCellLayout.Value1, ClearsOnFocus = false });
			}
			categories.Add(new TableViewCategory(LanguageStrings.LabelFuelPlanned, items));

			items = new List<TableViewItem>();
			items.Add(new TableViewDetailItem(SettingsScreen.TrimColon(LanguageStrings.LabelTaxiTakeoff), journey.Trip.Aircraft.FormatFuel(journey.WeightBalanceFuel.FuelResults.TaxiFuel)) { Style = TableCellLayout.Value1 });
			items.Add(new TableViewDetailItem(SettingsScreen.TrimColon(LanguageStrings.LabelCruise), journey.Trip.Aircraft.FormatFuel(journey.WeightBalanceFuel.FuelResults.CruiseFuel)) { Style = TableCellLayout.Value1 });
			items.Add(new TableViewDetailItem(SettingsScreen.TrimColon(LanguageStrings.LabelDiversion), journey.Trip.Aircraft.FormatFuel(journey.WeightBalanceFuel.FuelResults.DiversionFuel)) { Style = TableCellLayout.Value1 });
			// The holding row appears only when holding fuel is non-zero; its label appends the
			// aircraft's holding minutes formatted as a time span.
			if (journey.WeightBalanceFuel.FuelResults.HoldingFuel != 0d)
			{
				string label = SettingsScreen.TrimColon(LanguageStrings.LabelHoldingTime) + " (" + FormattingOptions.Default.FormatTimeSpan(TimeSpan.FromMinutes(journey.Trip.Aircraft.HoldingMinutes), true) + ")";
				items.Add(new TableViewDetailItem(label, journey.Trip.Aircraft.FormatFuel(journey.WeightBalanceFuel.FuelResults.HoldingFuel)) { Style = TableCellLayout.Value1 });
			}
			items.Add(new TableViewDetailItem(SettingsScreen.TrimColon(LanguageStrings.LabelLanding), journey.Trip.Aircraft.FormatFuel(journey.WeightBalanceFuel.FuelResults.LandingFuel)) { Style = TableCellLayout.Value1 });
			items.Add(new TableViewDetailItem(SettingsScreen.TrimColon(LanguageStrings.LabelContingency), journey.Trip.Aircraft.FormatFuel(journey.WeightBalanceFuel.FuelResults.ContingencyFuel)) { Style = TableCellLayout.Value1 });

			// The final reserve row is always shown, with the reserve minutes added to its label
			// in the same way.
			string finalReserveLabel = SettingsScreen.TrimColon(LanguageStrings.LabelFinalReserve) + " (" + FormattingOptions.Default.FormatTimeSpan(TimeSpan.FromMinutes(journey.Trip.Aircraft.FinalReserveMinutes), true) + ")";
			items.Add(new TableViewDetailItem(finalReserveLabel, journey.Trip.Aircraft.FormatFuel(journey.WeightBalanceFuel.FuelResults.FinalReserveFuel)) { Style = TableCellLayout.Value1 });

			// Total shows MinimumFuel from the results as given; it is not summed here from the
			// rows above.
			items.Add(new TableViewDetailItem(SettingsScreen.TrimColon(LanguageStrings.LabelTotal), journey.Trip.Aircraft.FormatFuel(journey.WeightBalanceFuel.FuelResults.MinimumFuel)) { Style = TableCellLayout.Value1 });
			categories.Add(new TableViewCategory("Minimum Fuel", items));

			return new TableViewItemSource(categories);
		}
	}
}
