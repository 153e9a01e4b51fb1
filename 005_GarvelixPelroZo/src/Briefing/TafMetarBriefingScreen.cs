/*
 * Shows the TAF/METAR list as generated HTML in a web view, with a gear button that opens the
 * decode and sort settings in a popup. Each time the screen appears, it creates a
 * WeatherHtmlOutputInteraction hooked to the environment and subscribes to its refresh requests.
 * On disappearing, it unhooks that object and drops it, so browser commands and refreshes while
 * hidden do nothing. Wind analysis and enroute wind entry are passed on to the static helpers of
 * WeatherToolsScreen.
 */
using System;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Briefing
{
	internal class TafMetarBriefingScreen : SimpleWebViewController
	{
		ApplicationEnvironment environment;
		WeatherHtmlOutputInteraction html;
		TableViewButton buttonSettings;
		/// <summary>
		/// UTC time of the last disappearance. It keeps its default value until the screen has
		/// disappeared once.
		/// </summary>
		DateTime lastClosed;

		public TafMetarBriefingScreen (ApplicationEnvironment environment)
		{
			this.environment = environment;
			Title = LanguageStrings.HeadingWeather;

			buttonSettings = new TableViewButton (PelroZoGraphicResources.GearIcon, OnSettingsButtonClicked);
			LeftButton = buttonSettings;
		}

		/// <summary>
		/// The command is rebuilt into call form before being handed on, e.g. command cmd with
		/// parameters a,b becomes cmd(a,b).
		/// </summary>
		protected override void OnWebViewCommand (string command, string parameters, System.Drawing.PointF point)
		{
			if (html != null)
				html.HandleBrowserCommand (command + '(' + parameters + ')');
		}

		/// <summary>
		/// The weather options that the TAF/METAR list follows (decoding, sort order).
		/// </summary>
		public WeatherWarningOptions WarningOptions
		{
			get { return environment.Options.WeatherWarningOptions; }
		}

		/// <summary>
		/// Shows the wind analysis of the selected journey, as the weather tools do.
		/// </summary>
		public void ShowWindAnalysis()
		{
			WeatherToolsScreen.ShowWindAnalysis(environment);
		}

		/// <summary>
		/// Opens the enroute wind conditions of the selected journey, as the weather tools do.
		/// </summary>
		public void SetEnrouteWindConditions()
		{
			WeatherToolsScreen.SetEnrouteWindConditions(environment);
		}

		void OnSettingsButtonClicked (object sender, EventArgs e)
		{
			DisplayViewGroup popup = new TafMetarSettingsScreen (environment.Options.WeatherWarningOptions, TafMetarSettingsScreenSituation.List);
			UserInterfaceHelpers.LaunchInPopup (popup, buttonSettings, true);
		}

		public override void OnAppearing()
		{
			base.OnAppearing();

			html = new WeatherHtmlOutputInteraction();
			html.Hook (environment);
			html.ShouldRefreshBrowser += ShouldRefreshBrowser;

			// Scroll position is restored only when the screen reappears within one minute of
			// closing. On first appearance lastClosed still has its default value, so nothing is
			// restored.
			RefreshBrowser (false, DateTime.UtcNow < lastClosed.AddMinutes (1));
		}

		public override void OnDisappeared()
		{
			base.OnDisappeared();
			if (html != null)
			{
				html.Unhook();
				html.ShouldRefreshBrowser -= ShouldRefreshBrowser;
				html = null;
			}
			lastClosed = DateTime.UtcNow;
		}

		void ShouldRefreshBrowser (object sender, HtmlRefreshEventArgs e)
		{
			RefreshBrowser (e.ShouldSaveScrollPosition, e.ShouldRestoreScrollPosition);
		}

		void RefreshBrowser (bool shouldSaveScrollPosition, bool shouldRestoreScrollPosition)
		{
			if (html == null)
				return;

			string htmlString = html.GenerateHtml();

			LoadHtmlString (htmlString, shouldSaveScrollPosition, shouldRestoreScrollPosition);
		}
	}
}
