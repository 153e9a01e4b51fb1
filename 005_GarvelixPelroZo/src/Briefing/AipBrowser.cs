/*
 * Lists one row per AIP that the installed aerodrome data covers, and opens an AipScreen for the
 * row the user picks. PopulateCore asks the aerodrome manager for the countries in use, and
 * GetAipTypes expands each country into one or more Aip values. Each value rides on its row's Tag
 * until OnAipItemClicked reads it back. The download button checks connectivity and then the
 * licence, asks for confirmation, and opens one modal bulk download for all those countries.
 */
using Garvelix.Aviation;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;
using System;
using System.Collections.Generic;

namespace Garvelix.PelroZo.Briefing
{
	/// <summary>
	/// A screen that shows all AIP types
	/// </summary>
	class AipBrowser : SimpleTableViewController
	{
		private ApplicationEnvironment environment;

		public AipBrowser(ApplicationEnvironment environment)
		{
			this.environment = environment;
			Title = "AIPs";

			RightButton = new TableViewButton(PelroZoGraphicResources.DownloadIcon, OnDownloadClicked);

			EmptyText = "We provide access to most European Aeronautical Information Publications but no supported charts are installed.";

			ToolBar.BackgroundColor = SlidingViewDelegate.CreateOrange(string.Empty, string.Empty).Color3;
			HeaderView = new InfoBubbleView(LanguageStrings.HelpAipsList, (float)Width);
		}

		private void OnDownloadClicked(object sender, EventArgs e)
		{
			if (!environment.InternetConnectivity.ConnectionMonitor.IsConnectionAvailable)
			{
				UserInterfaceServices.Instance.ShowMessage(LanguageStrings.NoticeNoInternetConnection);
				return;
			}

			if (environment.Licensing.DeviceLogin.LicenseType == SkyDemonLicenseType.Evaluation)
			{
				UserInterfaceServices.Instance.ShowMessage(LanguageStrings.NoticeSubscribersOnly);
				return;
			}

			// Connectivity is checked before the licence, so an offline evaluation user sees only
			// the connection notice. The download starts only on a yes answer.
			UserInterfaceServices.Instance.ShowYesNo(LanguageStrings.HelpBulkDownload, () => { PerformDownload(); });
		}

		private void PerformDownload()
		{
			// The sequence is copied to an array because the download screen takes one. With no
			// countries in use, nothing opens.
			IcaoCountry[] countries = new List<IcaoCountry>(IcaoCountry.GetUsedIcaoCountries(environment.DataManager.WaypointManager.AerodromeManager)).ToArray();
			if (countries.Length == 0)
				return;

			UserInterfaceHelpers.LaunchModally(PlateDownloadAllScreen.CreateForAip(environment.PlanningServices.PlateDownloadManager, environment.PlateFileManager, environment.InternetConnectivity, countries, includeNonAirfield: true, environment.Options.PlateFilteringOptions), this, true);
		}

		#region Populate
		protected override TableViewItemSource PopulateCore()
		{
			List<TableViewCategory> categories = new List<TableViewCategory>();
			List<TableViewItem> items = new List<TableViewItem>();

			IEnumerable<IcaoCountry> countryList = IcaoCountry.GetUsedIcaoCountries(environment.DataManager.WaypointManager.AerodromeManager);

			foreach (Aip aipType in GetAipTypes(countryList))
			{
				TableViewItem item = new SmallTableViewItem(aipType.Description);
				item.Accessory = TableCellAccessory.RightArrow;
				item.Tag = aipType;
				item.Clicked += OnAipItemClicked;

				items.Add(item);
			}

			// With no countries, the source has no categories at all rather than one empty
			// category.
			if (items.Count != 0)
			{
				categories.Add(new TableViewCategory(null, items));
			}

			return new TableViewItemSource(categories);
		}


		private void OnAipItemClicked(object sender, EventArgs e)
		{
			// Tag holds a boxed Aip set in PopulateCore, so this cast works only for rows made
			// there.
			Aip aip = (Aip)((TableViewItem)sender).Tag;

			AipScreen aipScreen = new AipScreen(environment, aip.Country, aip.PublisherID);
			PushViewController(aipScreen);
		}

		/// <summary>
		/// For each country, extra publisher entries for certain codes come first, then publisher 1
		/// is yielded for every country. For example, code "EP" gives three rows, publishers 12, 13
		/// and 1. They show as the country name with " (Military)", with " (VFR)", and plain.
		/// </summary>
		private IEnumerable<Aip> GetAipTypes(IEnumerable<IcaoCountry> countries)
		{
			foreach (IcaoCountry country in countries)
			{
				if (country.Code == "EK")
				{
					yield return new Aip(country, 13);
				}
				else if (country.Code == "LK")
				{
					yield return new Aip(country, 13);
				}
				else if (country.Code == "LH")
				{
					yield return new Aip(country, 12);
				}
				else if (country.Code == "EH")
				{
					yield return new Aip(country, 12);
				}
				else if (country.Code == "EP")
				{
					yield return new Aip(country, 12);
					yield return new Aip(country, 13);
				}
				else if (country.Code == "LY")
				{
					yield return new Aip(country, 13);
				}

				yield return new Aip(country, 1);
			}
		}
		#endregion
	}
}
