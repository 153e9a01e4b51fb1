/*
 * Builds a settings table over a WeatherWarningOptions object. It has a decode switch and, only in
 * the List situation, a sort section with two choices. Picking a sort dismisses popovers and
 * writes the new SortType. The checkmarks reflect SortType only as it was when PopulateCore last
 * ran.
 */
using System;
using System.Collections.Generic;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Briefing
{
	internal class TafMetarSettingsScreen : SimpleTableViewController
	{
		public TafMetarSettingsScreen (WeatherWarningOptions weatherOptions, TafMetarSettingsScreenSituation situation)
		{
			this.weatherOptions = weatherOptions;
			this.situation = situation;
			Title = LanguageStrings.MenuSettings;
		}

		WeatherWarningOptions weatherOptions;
		TafMetarSettingsScreenSituation situation;

		protected override TableViewItemSource PopulateCore()
		{
			List<TableViewCategory> categories = new List<TableViewCategory>();
			List<TableViewItem> items;

			items = new List<TableViewItem>();
			// The switch names its property as the string Decode, so that string must match the
			// property name on WeatherWarningOptions.
			items.Add (new TableViewBoundSwitchItem (LanguageStrings.ButtonDecodeMETARAndTAF, weatherOptions, "Decode"));
			categories.Add (new TableViewCategory (null, items));

			if (situation == TafMetarSettingsScreenSituation.List)
			{
				items = new List<TableViewItem>();
				
				// One row is checked when SortType is DistanceAlongRoute or Alphabetical; any
				// other value leaves both rows unchecked.
				items.Add (new TableViewItem (LanguageStrings.ButtonByDistance) { Accessory = (weatherOptions.SortType == TafMetarSortType.DistanceAlongRoute ? TableCellAccessory.Checkmark : TableCellAccessory.None) });
				items [items.Count - 1].Clicked += OnSortByDistanceAlongRoute;

				items.Add (new TableViewItem (LanguageStrings.ButtonAlphabetically) { Accessory = (weatherOptions.SortType == TafMetarSortType.Alphabetical ? TableCellAccessory.Checkmark : TableCellAccessory.None) });
				items [items.Count - 1].Clicked += OnSortAlphabetically;

				categories.Add (new TableViewCategory (LanguageStrings.HeadingSortMetarAndTaf, items));
			}

			return new TableViewItemSource (categories);
		}

		/// <summary>
		/// Popovers are dismissed before the option is written, so the settings popup closes as the
		/// choice is made.
		/// </summary>
		void OnSortAlphabetically (object sender, EventArgs e)
		{
			UserInterfaceHelpers.DismissPopovers();
			weatherOptions.SortType = TafMetarSortType.Alphabetical;
		}

		void OnSortByDistanceAlongRoute (object sender, EventArgs e)
		{
			UserInterfaceHelpers.DismissPopovers();
			weatherOptions.SortType = TafMetarSortType.DistanceAlongRoute;
		}
	}
}
