/*
 * Shows one fuel price entry for an airfield as a two-section table. The first section gives the
 * price in the user's volume unit and when it was recorded. The second offers two actions, viewing
 * the price history or reporting a new price, and both refuse to run while the connectivity queue
 * is offline. The history comes back as HTML, gets the airfield name filled in and is pushed as a
 * new screen. The dismissed flag, kept by OnAppearing and OnDisappearing, stops a late reply from
 * updating a screen that is no longer shown.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Android.Content;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Briefing
{
	internal class FuelPriceDetailScreen : SimpleTableViewController
	{
		private ApplicationEnvironment environment;
		private FuelPriceEntry price;
		private string countryCode;

		private bool dismissed;
		private ReportFuelPriceScreen reportFuelPriceScreen;

		public FuelPriceDetailScreen(ApplicationEnvironment environment, FuelPriceEntry price, string countryCode)
			: base(UserInterfaceHelpers.CurrentActivity)
		{
			this.environment = environment;
			this.price = price;
			this.countryCode = countryCode;

			// The title resolves the entry's aerodrome through the shared waypoint data and shows
			// its name after the friendly fuel type name.
			this.Title = Garvelix.Aviation.WeightBalanceFuel.GetFriendlyFuelType(price.FuelType) + " at " +
				price.GetAerodrome(environment.DataManager.WaypointManager.AerodromeManager).Name;
		}
		
		protected override TableViewItemSource PopulateCore()
		{
			List<TableViewCategory> categories = new List<TableViewCategory>();

			List<TableViewItem> items = new List<TableViewItem>();
			// The stored price goes through ConvertLiquidVolumeBack so it matches the unit named
			// by GetFuelUnitType, then it is formatted in the entry's currency.
			items.Add(new TableViewDetailItem("Price per " + ReportFuelPriceScreen.GetFuelUnitType(),
				CurrencyInformation.FormatCurrency(this.price.Currency, (decimal)FormattingOptions.Default.ConvertLiquidVolumeBack((double)this.price.Price)))
				{ Style = TableCellLayout.Value1 });
			items.Add(new TableViewDetailItem("Recorded",
				FormattingOptions.Default.FormatDate(this.price.Recorded, true)) { Style = TableCellLayout.Value1 });

			categories.Add(new TableViewCategory(null, items));

			// Entries recorded 30 or more days ago get a footer asking for an update; e.g. one
			// from 45 days ago shows it, one from 29 days ago does not.
			if ((DateTime.UtcNow - this.price.Recorded).TotalDays >= 30)
				categories[categories.Count - 1].Footer = "This price needs to be updated. Can you help?";
			
			items = new List<TableViewItem>();

			items.Add(new TableViewItem("View History"));
			items[items.Count - 1].Clicked += this.OnMoreInformationClicked;
			
			items.Add(new TableViewItem(Properties.LanguageStrings.ButtonReportFuelPrice) { Image = PelroZoGraphicResources.FuelImage });
			items[items.Count - 1].Clicked += this.OnReportFuelPrice;

			categories.Add(new TableViewCategory(null, items));
			
			return new TableViewItemSource(categories);
		}


		private void OnReportFuelPrice(object sender, EventArgs e)
		{
			UserInterfaceHelpers.DismissPopovers();
			if (this.environment.ConnectivityQueue.Offline)
			{
				UserInterfaceServices.Instance.ShowMessage(Properties.LanguageStrings.NoticeOfflineMode);
				return;
			}

			// A currency value outside the CurrencyType enum cannot be reported, so the tap does
			// nothing.
			if (!Enum.IsDefined(typeof(CurrencyType), this.price.Currency))
				return;
			
			Aerodrome airfield = price.GetAerodrome(environment.DataManager.WaypointManager.AerodromeManager);
			// The report screen is kept in a field and shown modally over the main screen.
			this.reportFuelPriceScreen = new ReportFuelPriceScreen(environment.ConnectivityQueue, environment.FuelPriceManager,
				airfield, price.FuelType, price.Currency, this.countryCode);
			UserInterfaceHelpers.LaunchModally(reportFuelPriceScreen, environment.Interface.MainScreen, true);
		}

		private void OnMoreInformationClicked(object sender, EventArgs e)
		{
			if (this.environment.ConnectivityQueue.Offline)
			{
				UserInterfaceServices.Instance.ShowMessage(Properties.LanguageStrings.NoticeOfflineMode);
				return;
			}

			// The history request names the entry by its encoded position and by the byte value of
			// its fuel type.
			string url = "http://"+InternetConnectivity.ServerAddress+"/fuel.aspx?action=history&position=" +
				EarthPosition.ConvertToLong(this.price.Position).ToString(CultureInfo.InvariantCulture) + "&fueltype=" +
				((byte)this.price.FuelType).ToString(CultureInfo.InvariantCulture);

			DownloadDataJob job = new DownloadDataJob(Guid.NewGuid(), url, string.Empty);
			job.DownloadFinished += this.OnHistoryDownloadFinished;
			// Busy is cleared in OnHistoryDownloadFinished, but only while the screen is still
			// shown.
			this.Busy = true;

			this.environment.ConnectivityQueue.EnqueueJob(job);
		}


		public override void OnAppearing()
		{
			base.OnAppearing();
			this.dismissed = false;
		}
		 
		public override void OnDisappearing()
		{
			base.OnDisappearing();
			this.dismissed = true;
		}


		private void OnHistoryDownloadFinished(object sender, DownloadDataFinishedEventArgs e)
		{
			if (!this.dismissed)
			{
				this.Busy = false;

				if (e.Success)
				{
					string html = Encoding.UTF8.GetString(e.DownloadedBytes);
					// Replaces the (AirfieldName$) placeholder in the returned page with the
					// airfield name, HTML-encoded so characters such as & or < show as text.
					html = html.Replace("(AirfieldName$)", System.Net.WebUtility.HtmlEncode(price.GetAerodrome(environment.DataManager.WaypointManager.AerodromeManager).Name));
					UserInterfaceHelpers.PushOnStack(new SimpleHtmlViewer(this.Context, "Fuel Price History", html));
				}
			}
		}
	}
}
