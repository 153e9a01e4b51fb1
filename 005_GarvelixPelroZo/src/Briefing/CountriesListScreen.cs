/*
 * Shows the list of countries from the loaded charts as buttons in a web view, and opens a
 * CountryScreen when one is tapped. While the screen is visible it listens for chart changes and
 * redraws the list, keeping the scroll position.
 */
using Garvelix.Aviation;
using Garvelix.Aviation.Loaders;
using  Garvelix.PelroZo.UI;
using Garvelix.PelroZo.Properties;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Garvelix.PelroZo.Briefing
{
	internal class CountriesListScreen : SimpleWebViewController
	{
		ApplicationEnvironment environment;
		
		public CountriesListScreen(ApplicationEnvironment environment)
		{
			this.environment = environment;
			Title = LanguageStrings.HeadingAllCountries;
		}

		public override void OnAppearing()
		{
			base.OnAppearing();
			// The subscription is made on appearing and removed on disappearing, so a hidden
			// screen does no redraws.
			environment.DataManager.ChartsChanged += new EventHandler(OnDependentItemChanged);
			RefreshBrowser(false, false);
		}

		public override void OnDisappeared()
		{
			// Removing with a new delegate works because delegates compare equal when their target
			// and method match.
			environment.DataManager.ChartsChanged -= new EventHandler(OnDependentItemChanged);
			base.OnDisappeared();
		}

		void OnDependentItemChanged(object sender, EventArgs e)
		{
			RefreshBrowser(true, true);
		}

		protected override void OnWebViewCommand(string command, string parameters, PointF point)
		{
			if (command == "selectCountry")
			{
				// The parameter comes from a link such as "'GB'", so the two characters after the
				// opening quote give the code.
				string isoCode = parameters.Substring(1, 2);
				SelectCountry(isoCode);
			}
		}

		private void SelectCountry(string isoCode)
		{
			CountryMetadata country = null;
			foreach (LoadedChartFile chart in environment.DataManager.ChartLoader.GetLoadedCharts())
			{
				foreach (CountryMetadata metadata in chart.CountryMetadata)
				{
					if (metadata.IsoCode == isoCode)
					{
						country = metadata;
						// The break exits only the inner loop, so if several chart files have the
						// same ISO code, the match in the last file is used.
						break;
					}
				}
			}

			if (country == null)
				return;

			CountryScreen newScreen = new CountryScreen(environment, country);
			this.PushScreen(newScreen);
		}

		void RefreshBrowser(bool shouldSaveScrollPosition, bool shouldRestoreScrollPosition)
		{
			LoadHtmlString(GenerateHtml(), shouldSaveScrollPosition, shouldRestoreScrollPosition);
		}

		string GenerateHtml()
		{
			return HtmlOutput.CreateHtmlDocument(CountriesHtmlOutput.GenerateListHtmlOutput(environment.DataManager.ChartLoader, environment.TafMetarContainer, environment.AirfieldExtendedFeedbackManager), false);
		}
	}
}
