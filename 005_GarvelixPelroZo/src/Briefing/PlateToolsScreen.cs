/*
 * Two table screens give access to plate downloads. PlateToolsScreen builds its rows from the
 * newDesign flag and routes each click to a handler. The download handlers check
 * ConnectivityQueue.Offline first: when offline they show a warning and stop, otherwise they build
 * a sub-screen from services on the shared ApplicationEnvironment and push it with
 * UserInterfaceHelpers.PushOnStack. PlateDownloadAipScreen lists the countries from
 * IcaoCountry.GetUsedIcaoCountries plus a Download All row, and both kinds of row hand an array of
 * countries to PlateDownloadAllScreen.CreateForAip.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Garvelix.Aviation;
using Garvelix.PelroZo.UI;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Navigation;

namespace Garvelix.PelroZo.Briefing
{
	/// <summary>
	/// A screen with buttons for downloading plates.
	/// </summary>
	internal class PlateToolsScreen : SimpleTableViewController
	{

		#region Private Fields
		
		ApplicationEnvironment environment;

		/// <summary>
		/// Each field holds the last sub-screen pushed from this menu; every click builds a new
		/// instance and overwrites the previous reference.
		/// </summary>
		PlateFilteringScreen plateFilteringScreen;		
		PlateDownloadProductsScreen plateDownloadProductsScreen;
		PlateDownloadAllScreen downloadAllScreen;	
		PlateDownloadAipScreen downloadAipScreen;
		
		/// <summary>
		/// Set only in the constructor; it picks the title and which rows PopulateCore builds.
		/// </summary>
		bool newDesign;
		
		#endregion
		
		#region Public Constructors
		
		/// <summary>
		/// Initiales a new instance of the <see cref="PlateToolsScreen"/> class.
		/// </summary>
		public PlateToolsScreen(ApplicationEnvironment environment, bool newDesign) : base(UserInterfaceHelpers.CurrentActivity)
		{
			this.environment = environment;
			this.newDesign = newDesign;
			
			// With newDesign true the title is the fixed text "Document Tools"; otherwise it is
			// the localized plates window title.
			Title = newDesign ? "Document Tools" : LanguageStrings.WindowPlates;
		}
		
		#endregion
		
		#region Protected Methods

		/// <summary>
		/// Populates a <see cref="TableViewItemSource"/>.
		/// </summary>
		/// <returns>The new populated <see cref="TableViewItemSource"/>.</returns>
		protected override TableViewItemSource PopulateCore()
		{
			// Construct the categories.
			List<TableViewCategory> categories = new List<TableViewCategory>();
			{
				// Build the category.
				List<TableViewItem> items;
				// With newDesign false there are four categories: browser, three download rows,
				// clear cache and filtering. With newDesign true there are two: two download rows,
				// then clear cache.
				if (! newDesign)
				{
					items = new List<TableViewItem>();
					items.Add(new TableViewItem(LanguageStrings.ButtonDocumentBrowser) { Image = PelroZoGraphicResources.DocumentBrowserImage });
					// Indexing Count - 1 attaches the handler to the row added on the line above.
					items[items.Count - 1].Clicked += OnBrowsePlatesClicked;
					categories.Add(new TableViewCategory(null, items));
				}
				
				// Build category of download buttons.
				items = new List<TableViewItem>();
				items.Add(new TableViewItem(LanguageStrings.ButtonDownloadProduct) { Accessory = TableCellAccessory.RightArrow });
				items[items.Count - 1].Clicked += OnDownloadAllButtonClicked;
				items.Add(new TableViewItem(LanguageStrings.ButtonDownloadAIP) { Accessory = TableCellAccessory.RightArrow });
				items[items.Count - 1].Clicked += OnDownloadAipButtonClicked;
				
				if (! newDesign)
				{
					items.Add(new TableViewItem(LanguageStrings.ButtonDownloadAllInList) { Accessory = TableCellAccessory.RightArrow });
					items[items.Count - 1].Clicked += OnDownloadListClicked;
				}
				
				categories.Add(new TableViewCategory(null, items));
				
				// Add Clear cache button.
				items = new List<TableViewItem>();
				// Clear cache appears in both layouts and has no accessory arrow, because it opens
				// a confirmation rather than a new screen.
				items.Add(new TableViewItem(LanguageStrings.ButtonClearCache));
				
				items[items.Count - 1].Clicked += OnClearCacheButtonClicked;
				
				categories.Add(new TableViewCategory(null, items));
				
				// Add Perform Filtering button.
				if (! newDesign)
				{
					items = new List<TableViewItem>();
					items.Add(new TableViewItem(LanguageStrings.ButtonFiltering) { Accessory = TableCellAccessory.RightArrow });
					items[items.Count - 1].Clicked += OnFilteringButtonClicked;
					categories.Add(new TableViewCategory(null, items));
				}
			}
			
			return new TableViewItemSource(categories);
		}
		
		#endregion
		
		#region Private Methods

		/// <summary>
		/// Called when browse plates button is clicked.
		/// </summary>
		void OnBrowsePlatesClicked(object sender, EventArgs e)
		{
			// The handler only closes popovers. Phones use the immediate dismissal and other
			// devices the regular one.
			if (ScaledRendering.IsPhone)
			{
				UserInterfaceHelpers.DismissPopoversImmediate();
			}
			else
			{
				UserInterfaceHelpers.DismissPopovers();		
			}
		}
		
		/// <summary>
		/// Called when Download AIP button is clicked.
		/// </summary>
		void OnDownloadAipButtonClicked(object sender, EventArgs e)
		{
			// Checking offline before construction means no AIP screen is created or pushed while
			// offline.
			if (environment.ConnectivityQueue.Offline)
			{
				UserInterfaceServices.Instance.ShowWarningMessage(LanguageStrings.NoticeOfflineMode);
				return;
			}
			
			downloadAipScreen = new PlateDownloadAipScreen(environment);
			UserInterfaceHelpers.PushOnStack(downloadAipScreen);
		}
		
		/// <summary>
		/// Called when clear cache button is clicked.
		/// </summary>
		void OnClearCacheButtonClicked(object sender, EventArgs e)
		{
			// Dismiss popovers.
			UserInterfaceHelpers.DismissPopovers();
			
			string message = "Are you sure you wish to delete all plates stored locally on this device?";
			
			// Popovers are dismissed before the question is shown. ClearCache runs only from the
			// yes delegate, so declining leaves stored plates untouched.
			UserInterfaceServices.Instance.ShowYesNo(
			message,
			delegate
			{
				environment.PlateFileManager.ClearCache();
			});
		}

		/// <summary>
		/// Called when update all plates button is clicked.
		/// </summary>
		void OnUpdateAll(object sender, EventArgs e)
		{
			if (environment.ConnectivityQueue.Offline)
			{
				UserInterfaceServices.Instance.ShowWarningMessage(LanguageStrings.NoticeOfflineMode);
				return;
			}

			// Unlike the list download, this path uses the CreateForUpdate factory and passes the
			// aerodrome manager instead of a plate sequence.
			downloadAllScreen = PlateDownloadAllScreen.CreateForUpdate(environment.PlanningServices.PlateDownloadManager, environment.PlateFileManager, environment.InternetConnectivity, 
			environment.DataManager.WaypointManager.AerodromeManager);
			
			UserInterfaceHelpers.PushOnStack(downloadAllScreen);			
		}
		
		/// <summary>
		/// Called when download list button is clicked.
		/// </summary>
		void OnDownloadListClicked(object sender, EventArgs e)
		{
			if (environment.ConnectivityQueue.Offline)
			{
				UserInterfaceServices.Instance.ShowWarningMessage(LanguageStrings.NoticeOfflineMode);
				return;
			}

			// Plates are selected by the current filtering options and licensing, and the
			// resulting sequence is given straight to the PlateDownloadAllScreen constructor.
			IEnumerable<AirfieldPlate> plates = PlateDownloadAllScreen.GetLicensedPlatesInList(environment.PlanningServices.PlateDownloadManager, environment.Options.PlateFilteringOptions
			, environment.Licensing);
			
			downloadAllScreen = new PlateDownloadAllScreen(environment.PlanningServices.PlateDownloadManager, environment.PlateFileManager, environment.InternetConnectivity, plates);
			
			UserInterfaceHelpers.PushOnStack(downloadAllScreen);			
		}

		/// <summary>
		/// Called when download all button is clicked.
		/// </summary>
		void OnDownloadAllButtonClicked(object sender, EventArgs e)
		{
			if (environment.ConnectivityQueue.Offline)
			{
				UserInterfaceServices.Instance.ShowWarningMessage(LanguageStrings.NoticeOfflineMode);
				return;
			}

			// This screen receives ConnectivityQueue, while the other download screens receive
			// InternetConnectivity.
			plateDownloadProductsScreen = new PlateDownloadProductsScreen(environment.PlanningServices.PlateDownloadManager, environment.PlateFileManager, environment.ConnectivityQueue);
			UserInterfaceHelpers.PushOnStack(plateDownloadProductsScreen);	
		}
		
		/// <summary>
		/// Called when perform filtering button is clicked.
		/// </summary>
		void OnFilteringButtonClicked(object sender, EventArgs e)
		{
			// Unlike the download handlers, there is no offline check here. The screen edits the
			// same PlateFilteringOptions object that the list and AIP downloads read.
			plateFilteringScreen = new PlateFilteringScreen(environment.Options.PlateFilteringOptions);			 
			UserInterfaceHelpers.PushOnStack(plateFilteringScreen);
		}

		#endregion
	}

	/// <summary>
	/// Screen for selecting how to download the Aips.
	/// </summary>
	internal class PlateDownloadAipScreen : SimpleTableViewController
	{
		#region Private Fields
		
		ApplicationEnvironment environment;
		
		PlateDownloadAllScreen downloadScreen;
		
		#endregion Private Fields
		
		#region Public Constructors
		
		/// <summary>
		/// A new instance of the <see cref="PlateDownloadAipScreen"/> class.
		/// </summary>
		public PlateDownloadAipScreen(ApplicationEnvironment environment) : base(UserInterfaceHelpers.CurrentActivity)
		{
			this.environment = environment;
			Title = LanguageStrings.ButtonDownloadAIP;                  
			
			// PopulateCore builds no categories for the Evaluation license type, so evaluation
			// users see this subscribers-only notice on an empty table.
			if (environment.Licensing.Licenses.PlanningLicense.Type == SkyDemonLicenseType.Evaluation)
			{
				EmptyText = LanguageStrings.NoticeSubscribersOnly;
			}
		}
		
		#endregion Public Constructors	
		
		#region Protected Methods
		
		/// <summary>
		/// Populates a <see cref="TableViewItemSource"/>.
		/// </summary>
		/// <returns>The new populated <see cref="TableViewItemSource"/>.</returns>
		protected override TableViewItemSource PopulateCore()
		{
			// Construct the categories.
			List<TableViewCategory> categories = new List<TableViewCategory>();
			
			if (environment.Licensing.Licenses.PlanningLicense.Type != SkyDemonLicenseType.Evaluation)
			{
				{
					// If no countries are returned, an empty source is returned, so not even the
					// Download All row appears.
					List<IcaoCountry> countries = new List<IcaoCountry>(IcaoCountry.GetUsedIcaoCountries(environment.DataManager.WaypointManager.AerodromeManager));
					if (countries == null || countries.Count == 0)
					{	
						return new TableViewItemSource(categories);
					}
					
					// Build category of Countries that we can get AIP's for.
					List<TableViewItem> items;
					items = new List<TableViewItem>();
					
					{
						TableViewItem item;
						
						foreach (IcaoCountry country in countries)
						{			
							item = new TableViewItem(country.Name) { Accessory = TableCellAccessory.RightArrow };
							// The Tag carries a single IcaoCountry. OnItemClicked tells this row
							// apart from Download All by the Tag's type.
							item.Tag = country;
							item.Clicked += OnItemClicked;
							items.Add(item);
						}
						
						categories.Add(new TableViewCategory(null, items));
					}
					
					// Build category of download all button.
					items = new List<TableViewItem>();
					
					{
						TableViewItem item;
						item = new TableViewItem("Download All") { Accessory = TableCellAccessory.RightArrow };
						// The Tag carries the whole list that built the rows above, so Download
						// All covers exactly the listed countries.
						item.Tag = countries;
						item.Clicked += OnItemClicked;
						items.Add(item);
						
						categories.Add(new TableViewCategory(null, items));
					}
				}
			}
			
			return new TableViewItemSource(categories);
		}
		
		void OnItemClicked(object sender, EventArgs e)
		{
			TableViewItem item = (TableViewItem)sender;
			
			// For example, tapping one country gives a one-element array, and Download All with 12
			// listed countries gives all 12. Any other Tag leaves countries null, and that null is
			// passed unchanged to CreateForAip.
			IcaoCountry[] countries = null;
			
			if (item.Tag is IcaoCountry)
			{
				countries =  new IcaoCountry[] { (IcaoCountry)item.Tag };
			}
			else if (item.Tag is List<IcaoCountry>)
			{
				countries = ((List<IcaoCountry>)item.Tag).ToArray();
			}
			
			// The filtering options are passed together with the chosen countries, and the
			// resulting screen is kept in downloadScreen before it is pushed.
			downloadScreen = PlateDownloadAllScreen.CreateForAip(
			environment.PlanningServices.PlateDownloadManager,
			environment.PlateFileManager,
			environment.InternetConnectivity,
			countries, false,
			environment.Options.PlateFilteringOptions);
			
			UserInterfaceHelpers.PushOnStack(downloadScreen);
		}
		
		#endregion
	}
}
