/*
 * Lets the user report a current fuel price for one airfield. The constructor loads the known
 * price for the airfield, fuel type and currency and converts it to the user's volume unit. It
 * then shows rows for fuel type, price and currency. Submit asks for confirmation and then queues
 * a report request, during which the screen is busy, the footer is hidden and Submit is disabled.
 * If the screen is still shown when the reply comes, it restores those and then either shows the
 * server's error text or closes the modal and records the price in the local table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Graphics;
using Android.Locations;
using Android.Views;
using Android.Widget;

using System.Globalization;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Briefing
{
	internal class ReportFuelPriceScreen : SimpleTableViewController
	{
		private ConnectivityQueue connectivity;
		private FuelPriceManager fuelPriceManager;
		private Garvelix.Aviation.Aerodrome airfield;
		private FuelType fuelType;
		private CurrencyType currency;
		private string countryCode;
		/// <summary>
		/// Price in the user's chosen volume unit; it is passed through ConvertLiquidVolume
		/// whenever it is sent or stored.
		/// </summary>
		private double price;
		/// <summary>
		/// Set by OnDisappearing; the download callback skips all UI work once the screen is gone.
		/// </summary>
		private bool dismissed;

		private TableViewButton submitButton;
		private TableViewButton closeButton;
		private TextView footerLabel;
				
		public ReportFuelPriceScreen(ConnectivityQueue connectivity, FuelPriceManager fuelPriceManager,
			Aerodrome airfield, FuelType fuelType, CurrencyType currency, string countryCode)
			: base(UserInterfaceHelpers.CurrentActivity)
		{
			this.connectivity = connectivity;
			this.fuelPriceManager = fuelPriceManager;
			this.airfield = airfield;
			this.fuelType = fuelType;
			this.currency = currency;
			this.countryCode = countryCode;
			
			this.Title = Garvelix.PelroZo.Properties.LanguageStrings.ButtonReportFuelPrice;
						
			this.submitButton = new TableViewButton("Submit", this.OnSubmitButtonClicked);
			this.RightButton = this.submitButton;
			
			// The loaded price goes straight into the field and bypasses the Price setter's clamp,
			// so a value of 0.4 or less leaves Submit disabled until the user enters a price.
			this.price = (double)fuelPriceManager.FindPrice(airfield.Position, fuelType, currency);
			this.price = FormattingOptions.Default.ConvertLiquidVolumeBack(this.price);
			
			this.SetSubmitButtonEnabled();
                        
			// The footer label is kept in a field so it can be removed while a report is sending
			// and put back afterwards; tapping it opens the terms page.
			string labelText = "Use of this facility is subject to Terms and Conditions. Touch here to read.";
		    
		    int margins = UIElementSize.StandardPadding*2;
			footerLabel = new TextView(this.Context);
			footerLabel.Text = labelText;
			footerLabel.Gravity = GravityFlags.Center;
			footerLabel.SetPadding(margins, margins, margins, margins);
			footerLabel.SetTextColor(Color.Argb(0xff, 0x60, 0x60, 0x60));
			footerLabel.SetShadowLayer(1, 0, -1, Color.White);
			footerLabel.SetTextSize(Android.Util.ComplexUnitType.Dip, 15);
			
			this.FooterView = footerLabel;
			
			footerLabel.Click +=  (object o, EventArgs e) => this.OpenTermsAndConditions();
		}

		private void OnCloseClicked(object sender, EventArgs e)
		{
			UserInterfaceHelpers.CloseModal();
		}

		public static string GetFuelUnitType()
		{
			// Any volume setting other than the two gallon kinds falls back to "Litre".
			string fuelUnitType = "Litre";
			if (FormattingOptions.Default.LiquidVolumeType == LiquidVolumeType.USGallons)
				fuelUnitType = "US Gallon";
			else if (FormattingOptions.Default.LiquidVolumeType == LiquidVolumeType.ImperialGallons)
				fuelUnitType = "Imperial Gallon";
			return fuelUnitType;
		}

		private void OnSubmitButtonClicked(object sender, EventArgs e)
		{
			// The confirmation text fills the help string with the friendly fuel type, the
			// airfield name and the formatted price.
			string confirm = string.Format(Garvelix.PelroZo.Properties.LanguageStrings.HelpReportFuelPrice,
				WeightBalanceFuel.GetFriendlyFuelType(this.FuelType), this.airfield.Name, CurrencyInformation.FormatCurrency(this.currency, (decimal)this.Price));


			UserInterfaceServices.Instance.ShowYesNo(confirm, () =>
			{
				this.Busy = true;
				this.FooterView = null;
				this.submitButton.Enabled = false;

				// The price is converted with ConvertLiquidVolume before sending and written with
				// two decimals in the invariant culture, e.g. 1.456 becomes "1.46".
				decimal priceLitres = (decimal)FormattingOptions.Default.ConvertLiquidVolume(Price);
				// Fuel type and currency are sent as their byte values, the position as
				// EarthPosition.ConvertToLong and the country code as given.
				string url = InternetConnectivity.ServerScheme+"://"+InternetConnectivity.ServerAddress+"/fuel.aspx?action=report&position=" +
					EarthPosition.ConvertToLong(this.airfield.Position).ToString(CultureInfo.InvariantCulture) + "&fueltype=" +
					((byte)this.FuelType).ToString(CultureInfo.InvariantCulture) + "&currency=" + ((byte)this.currency).ToString(CultureInfo.InvariantCulture) +
					"&countrycode=" + this.countryCode + "&price=" + priceLitres.ToString("f2", CultureInfo.InvariantCulture);

				DownloadDataJob job = new DownloadDataJob(Guid.NewGuid(), url, string.Empty);
				job.DownloadFinished += this.OnDownloadFinished;
				this.connectivity.EnqueueJob(job);
			});
		}

		private void OnDownloadFinished(object sender, DownloadDataFinishedEventArgs e)
		{
			// Busy, footer and Submit are restored whenever the screen is still shown, whether or
			// not the request succeeded.
			if (!this.dismissed)
			{
				this.Busy = false;
				this.FooterView = this.footerLabel;
				this.submitButton.Enabled = true;
			}

			if (e.Success && !this.dismissed)
			{
				// A successful reply that carries the X-PelroZo-Error header is a rejection; its
				// text is shown and the screen stays open for another try.
				if (e.Headers != null && e.Headers["X-PelroZo-Error"] != null)
				{
					string errorMessage = e.Headers["X-PelroZo-Error"];
					UserInterfaceServices.Instance.ShowErrorMessage(errorMessage);
				}
				else
				{
					// Otherwise the modal closes and the price is recorded in the local table
					// right away, using the same converted value that was sent.
					UserInterfaceHelpers.CloseModal();
					this.fuelPriceManager.FuelPriceReported(this.airfield.Position, this.FuelType, this.currency, (decimal)FormattingOptions.Default.ConvertLiquidVolume(Price));
					UserInterfaceServices.Instance.ShowMessage(string.Format(Properties.LanguageStrings.NoticeFuelPriceReported, airfield.Name));
				}
			}
		}

		private void Pop()
		{
			((NavigationController)Parent).Pop();
		}

		public override void OnAppearing()
		{
			base.OnAppearing();
			this.dismissed = false;
		}

		public void NotifyKeyboardDonePressed()
		{ }

		public override void OnDisappearing()
		{
			base.OnDisappearing();
			this.dismissed = true;
		}
		
		private void OpenTermsAndConditions()
		{
			string url = InternetConnectivity.ServerScheme+"://"+InternetConnectivity.ServerAddress+"/documents/fuelterms.htm";
			UserInterfaceServices.Instance.OpenUrl(url);
		}

		protected override TableViewItemSource PopulateCore()
		{
			List<TableViewItem> items = new List<TableViewItem>();
			
			// The two arrays are parallel: the entry at index i shows fuelNames[i] for
			// fuelTypes[i].
			object[] fuelTypes = new object[] { FuelType.AvGas100LL, FuelType.MoDiesel, FuelType.JetA, FuelType.AvtagJp8 };
			string[] fuelNames = new[] { WeightBalanceFuel.GetFriendlyFuelType(FuelType.AvGas100LL), WeightBalanceFuel.GetFriendlyFuelType(FuelType.MoDiesel),
				WeightBalanceFuel.GetFriendlyFuelType(FuelType.JetA), WeightBalanceFuel.GetFriendlyFuelType(FuelType.AvtagJp8) };
			// The enum item is handed this screen and the property name "FuelType", which refers
			// to the FuelType property below.
			items.Add(new TableViewEnumItem2(this,
				SettingsScreen.TrimColon(Garvelix.PelroZo.Properties.LanguageStrings.LabelFuelType), this, "FuelType",
				fuelTypes, fuelNames) { Style = TableCellLayout.Value1 });

			
			CurrencyInformation information = CurrencyInformation.GetCurrency(currency);
			// If the currency has no information, the price uses two decimals and the currency row
			// falls back to the enum name.
			string formatString = (information != null ? information.FormatString : "{0:f2}");
			items.Add(new ReportFuelPriceTextField(this, "Price per " + GetFuelUnitType(), formatString)
				{ Style = TableCellLayout.Value1 });

			items.Add(new TableViewDetailItem("Currency", information != null ? information.Description : currency.ToString()) { Style = TableCellLayout.Value1 });

			return new TableViewItemSource(items);
		}

		public double Price
		{
			get { return this.price; }
			set
			{
				// Every set is clamped to the range 0.5 to 1000, e.g. 0.2 becomes 0.5 and 1500
				// becomes 1000; Submit is re-checked only when the clamped value differs from the
				// stored one.
				const double max = 1000;
				
				value = Math.Max(value, 0.5);
				value = Math.Min(value, max);
			
				if (value != this.price)
				{
					this.price = value;
					this.SetSubmitButtonEnabled();
				}
			}
		}

		private void SetSubmitButtonEnabled()
		{
			// Submit needs a price above 0.4; every price set through the setter is at least 0.5,
			// so only the constructor's loaded value can fall below.
			this.submitButton.Enabled = this.Price > 0.4;
		}
		
		public FuelType FuelType
		{
			get { return this.fuelType; }
			set { this.fuelType = value; }
		}
	}
}
