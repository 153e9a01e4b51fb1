/*
 * Builds the chart filtering table in two sections: a General section whose one switch is bound by
 * property name to the shared options object, and an IFR section whose two switches only mirror
 * the options' current values.
 */
using System.Collections.Generic;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Briefing
{
	class PlateFilteringScreen : SimpleTableViewController
	{
		PlateFilteringOptions options;

		public PlateFilteringScreen(PlateFilteringOptions options)
		{
			this.options = options;

			Title = Properties.LanguageStrings.ButtonFiltering;
		}

		protected override TableViewItemSource PopulateCore()
		{
			List<TableViewCategory> categories = new List<TableViewCategory>();
			List<TableViewItem> items = new List<TableViewItem>();
			// The property is named by a string, so renaming ShowUnpurchasedDocuments on the
			// options type is not caught by the compiler.
			items.Add(new TableViewBoundSwitchItem("Documents Requiring Purchase", options, "ShowUnpurchasedDocuments"));
			categories.Add(new TableViewCategory(Properties.LanguageStrings.HeadingGeneral, items));

			items = new List<TableViewItem>();
			// The instrument categories follow the planning IFR setting and cannot be written, so
			// these switches only show their state.
			items.Add(new TableViewSwitchItem("Instrument Approach Charts") { Checked = options.ShowInstrumentApproachCharts, IsEnabled = false });
			items.Add(new TableViewSwitchItem("Instrument Arrival/Departure Charts") { Checked = options.ShowInstrumentArrivalDepartureCharts, IsEnabled = false });
			// The read-only IFR switches take their Checked state when the table is populated, so
			// they show the values as of the last Populate.
			categories.Add(new TableViewCategory("IFR", items));

			TableViewItemSource source = new TableViewItemSource(categories);
			return source;
		}
	}
}
