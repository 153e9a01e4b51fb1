/*
 * Shows one country's briefing page and keeps its plate data current. When the screen appears it
 * draws the page from cached plates at once. Then, if online, it refreshes plate searches older
 * than six hours and draws the page again. Clicks on the page's "ios:" links come back as commands
 * that highlight airfields, open AIP sections or start the download prompt.
 */
using Garvelix.Aviation;
using Garvelix.Aviation.Loaders;
using  Garvelix.PelroZo.UI;
using Garvelix.PelroZo.Properties;
using Garvelix.Mapping;
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading.Tasks;

namespace Garvelix.PelroZo.Briefing
{
	internal class CountryScreen : SimpleWebViewController
	{
		ApplicationEnvironment environment;
		CountryMetadata country;
		
		public CountryScreen(ApplicationEnvironment environment, CountryMetadata country)
		{
			this.environment = environment;
			this.country = country;
			Title = country.Name;
		}

		async public override void OnAppearing()
		{
			base.OnAppearing();
			
			// Drawing from the cached plates before any network call means the page shows even
			// when the refresh is slow or fails.
			RefreshBrowser(false, false);

			if (!environment.ConnectivityQueue.Offline)
			{
				try
				{
					IcaoCountry icaoCountry = IcaoCountry.Find(country.IcaoCode);
					if (icaoCountry != null)
					{
						await RefreshCountryPlateResultsIfNecessary(icaoCountry);

						if (icaoCountry.Code == "ED")
						{
							// German military plates are listed under "ET", matching the code that
							// CountriesHtmlOutput uses for that publisher, so that code is
							// refreshed too.
							await RefreshCountryPlateResultsIfNecessary(new IcaoCountry("German Military", "ET"));
						}
					}
				}
				catch { }
			}

			ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.ViewedCountryScreen);
		}

		private async Task RefreshCountryPlateResultsIfNecessary(IcaoCountry icaoCountry)
		{
			AirfieldPlateResults results = environment.PlanningServices.PlateDownloadManager.FindPlates(icaoCountry.Code);
			// Results are refreshed when missing or when their validity time is more than six
			// hours old. For example, results valid from 07:00 UTC are refreshed at 13:01 UTC, but
			// not at 12:59.
			if (results == null || results.ValidityTime < DateTime.UtcNow.AddHours(-6))
			{
				// Stale results, so refresh
				await environment.PlanningServices.PlateDownloadManager.PerformSearchByCountry(icaoCountry, true);
				// The page is redrawn after each refresh with the scroll position kept, so a
				// second refresh for "ET" redraws the page again.
				RefreshBrowser(true, true);
			}
		}
		
		/// <summary>
		/// Respond to a click within the WebView
		/// </summary>
		protected override void OnWebViewCommand(string command, string parameters, PointF point)
		{
			if (command == "highlightPosition")
			{
				EarthPosition position = EarthPosition.Parse(parameters);
				environment.HighlightingService.RequestHighlight(null, new PositionGeometry(position));
				return;
			}

			if (command == "showAipSection")
			{
				// The parameters are icao, publisher id and section, as written in the AIP section
				// links, and the array is passed to the feature as it is.
				string[] parts = parameters.Split(',');
				environment.Interface.MainScreen.LaunchFeature(MajorFeature.ShowAipSection, (object)parts);
				return;
			}

			if (command == "downloadAip")
			{
				OnDownloadClicked(this, EventArgs.Empty);
				return;
			}
		}

		/// <summary>
		/// Respond to the Download button.
		/// </summary>
		private void OnDownloadClicked(object sender, System.EventArgs e)
		{
			if (!environment.InternetConnectivity.ConnectionMonitor.IsConnectionAvailable)
			{
				UserInterfaceServices.Instance.ShowMessage(LanguageStrings.NoticeNoInternetConnection);
				return;
			}

			// A missing device login and an evaluation license are treated the same way, and the
			// user gets the subscribers-only notice.
			if (environment.Licensing.DeviceLogin == null || environment.Licensing.DeviceLogin.LicenseType == SkyDemonLicenseType.Evaluation)
			{
				UserInterfaceServices.Instance.ShowMessage(LanguageStrings.NoticeSubscribersOnly);
				return;
			}
			
			UserInterfaceServices.Instance.ShowYesNo(LanguageStrings.HelpBulkDownload, delegate
				{
					PerformDownload(new IcaoCountry(country.Name, country.IcaoCode));
				});
		}
		
		private void PerformDownload(IcaoCountry country)
		{
		}
		
		void RefreshBrowser(bool shouldSaveScrollPosition, bool shouldRestoreScrollPosition)
		{
			LoadHtmlString(GenerateHtml(), shouldSaveScrollPosition, shouldRestoreScrollPosition);
		}

		string GenerateHtml()
		{
			HtmlParts results = CountriesHtmlOutput.GenerateHtmlOutput(country, environment.PlanningServices.PlateDownloadManager);
			// NoBorder is set on the parts before wrapping, so it applies to this page only and
			// not to the countries list.
			results.NoBorder = true;
			return HtmlOutput.CreateHtmlDocument(results, false);
		}
	}
}
