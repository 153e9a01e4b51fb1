/*
 * Shows one TAF or one METAR as an HTML page in a web view, with a Decode toolbar toggle bound to
 * the shared weather options. The page is rebuilt on appearing and again whenever the options
 * raise OptionsChanged. The handler is attached only while the screen is visible.
 */
using System;
using Garvelix.PelroZo.Briefing;

using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Aviation.Weather;

using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo
{
    /// <summary>
    /// Allows the display of TAF and METAR bulletins.
    /// </summary>
    internal class TafMetarBulletinScreen : SimpleWebViewController
    {
        Garvelix.Aviation.DataManager dataManager;
        WeatherWarningOptions weatherOptions;
        Taf taf;
        Metar metar;

        ToolBarButton buttonDecode;

        /// <summary>
        /// The private constructor does the setup common to both public constructors. The button
        /// starts in the state of the current Decode option.
        /// </summary>
        private TafMetarBulletinScreen(DataManager dataManager, WeatherWarningOptions weatherOptions)
        {
            this.dataManager = dataManager;
            this.weatherOptions = weatherOptions;

            buttonDecode = new ToolBarButton()
            {
                Text = "Decode",
                Alignment = ToolBarButtonAlignment.Right,
                Checked = weatherOptions.Decode
            };
            buttonDecode.Click += OnDecodeActivate;

            ToolBar.AddButton(buttonDecode);
        }

        public TafMetarBulletinScreen(DataManager dataManager, WeatherWarningOptions weatherOptions, Taf taf)
            : this(dataManager, weatherOptions)
        {
            this.taf = taf;
            Title = "TAF for " + taf.Entity.Identifier;
        }

        public TafMetarBulletinScreen(DataManager dataManager, WeatherWarningOptions weatherOptions, Metar metar)
            : this(dataManager, weatherOptions)
        {
            this.metar = metar;
            Title = "METAR for " + metar.Entity.Identifier;
        }

        public void HideSettingsButton()
        {
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
            // The handler is removed in OnDisappeared, so an option change made elsewhere
            // re-renders this screen only while it is showing.
            weatherOptions.OptionsChanged += OnWeatherOptionsChanged;
            Populate();
        }

        public override void OnDisappeared()
        {
            weatherOptions.OptionsChanged -= OnWeatherOptionsChanged;
            base.OnDisappeared();
        }

        private void OnWeatherOptionsChanged(object sender, EventArgs e)
        {
            buttonDecode.Checked = weatherOptions.Decode;
            Populate();
        }

        private void Populate()
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            // Each public constructor sets only one of metar and taf. If both were null, an empty
            // weather document would still be loaded.
            if (this.metar != null)
            {
                WeatherHtmlOutput.AddMetar(builder, metar, dataManager, weatherOptions);
            }
            else if (this.taf != null)
            {
                WeatherHtmlOutput.AddTaf(builder, taf, dataManager, weatherOptions);
            }

            HtmlParts parts = WeatherHtmlOutput.GenerateHtmlParts(builder.ToString());
            parts.NoBorder = true;

            string html = HtmlOutput.CreateHtmlDocument(parts, false);
            LoadHtmlString(html, false, false);
        }

        private void OnDecodeActivate(object sender, EventArgs e)
        {
            // Only the option is flipped here. The button state and the page are then updated
            // through OnWeatherOptionsChanged.
            weatherOptions.Decode = !weatherOptions.Decode;
        }
    }
}
