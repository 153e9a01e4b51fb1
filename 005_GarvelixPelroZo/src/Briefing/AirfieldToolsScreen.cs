/*
 * Builds a two-row menu for an airfield: one row opens a bulk download of the licensed plates in
 * the list, and the other opens the plate filtering options. PopulateCore puts each row in its own
 * category with no heading and wires up its Clicked handler. The handlers read the shared
 * environment to decide which screen to push. The download path checks connectivity first and
 * pushes nothing while offline.
 */
using System;
using System.Collections.Generic;
using Garvelix.Aviation;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;
using Garvelix.PelroZo.IO;
using Android.Content;

namespace Garvelix.PelroZo.Briefing
{
	/// <summary>
	/// Screen showing the options of the Airfield Tools popup.
	/// </summary>
	class AirfieldToolsScreen : SimpleTableViewController 
	{
		private ApplicationEnvironment environment;
		private Aerodrome airfield;

		/// <summary>
		/// Create a new AirfieldToolsScreen instance for the given airfield.
		/// </summary>
		public AirfieldToolsScreen(ApplicationEnvironment environment, Aerodrome airfield) : base(UserInterfaceHelpers.CurrentActivity) 
		{
			this.environment = environment;
			this.airfield = airfield;
			Title = LanguageStrings.ButtonTools;
		}

		protected override TableViewItemSource PopulateCore()
		{
			List<TableViewCategory> categories = new List<TableViewCategory>();
			List<TableViewItem> items = new List<TableViewItem>();

			items.Add(new TableViewItem(LanguageStrings.ButtonDownloadAllInList) { Accessory = TableCellAccessory.RightArrow });
			// items[items.Count - 1] is the row just added, so the handler is attached to that
			// row.
			items[items.Count - 1].Clicked += OnDownloadListClicked;
			categories.Add(new TableViewCategory(null, items));

			// A new list is made so the second category does not share the first category's list
			// of rows.
			items = new List<TableViewItem>();
			items.Add(new TableViewItem(LanguageStrings.ButtonFiltering) { Accessory = TableCellAccessory.RightArrow });
			items[items.Count - 1].Clicked += OnFilteringButtonClicked;
			categories.Add(new TableViewCategory(null, items));
			
			return new TableViewItemSource(categories);
		}

		void OnDownloadListClicked(object sender, EventArgs e) 
		{
			// While offline, only a warning is shown and no download screen is pushed.
			if (environment.ConnectivityQueue.Offline) {
				UserInterfaceServices.Instance.ShowWarningMessage(LanguageStrings.NoticeOfflineMode);
			} else {
				IEnumerable<AirfieldPlate> plates = PlateDownloadAllScreen.GetLicensedPlatesInList(environment.PlanningServices.PlateDownloadManager, environment.Options.PlateFilteringOptions, environment.Licensing);
				UserInterfaceHelpers.PushOnStack(new PlateDownloadAllScreen(environment.PlanningServices.PlateDownloadManager, environment.PlateFileManager, environment.InternetConnectivity, plates));
			}
		}

		void OnFilteringButtonClicked(object sender, EventArgs e) 
		{
			UserInterfaceHelpers.PushOnStack(new PlateFilteringScreen(environment.Options.PlateFilteringOptions));
		}
	}
}
