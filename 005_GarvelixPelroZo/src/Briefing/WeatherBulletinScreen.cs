/*
 * Displays one weather bulletin, a TAF or a METAR, as an HTML page. Both public constructors chain
 * to the private one, which keeps the planning services and warning options and installs the click
 * handler, then store the bulletin, set the title and look up the aerodrome by the bulletin's
 * entity code. When the screen appears, CreateHtml has WeatherHtmlOutput write the bulletin into a
 * text buffer, turns that text into HTML parts with the border switched off, wraps them in a
 * document and shows it.
 */
using System.Text;

using Garvelix.Aviation;
using Garvelix.Aviation.Weather;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Briefing
{
	class WeatherBulletinScreen : SmallHtmlViewer
	{
        private PlanningServices planningServices;
        private WeatherWarningOptions weatherWarningOptions;
        private Aerodrome airfield;
        private Metar metar;
        private Taf taf;

        private WeatherBulletinScreen(PlanningServices planningServices, WeatherWarningOptions weatherWarningOptions)
            : base(LanguageStrings.HeadingWeather, null, false, false)
        {
            this.planningServices = planningServices;
            this.weatherWarningOptions = weatherWarningOptions;

            UrlHandler = new UI.HandleUrlClick(OnHandleHtmlClick);
        }

		/// <summary>
		/// Returns true for every clicked URL and takes no other action.
		/// </summary>
		bool OnHandleHtmlClick(string url)
		{
			return true;
		}

		public WeatherBulletinScreen(Taf taf, PlanningServices planningServices, WeatherWarningOptions weatherWarningOptions)
            : this(planningServices, weatherWarningOptions)
        {
            this.taf = taf;

            Title = "TAF";

            airfield = planningServices.DataManager.WaypointManager.AerodromeManager.FindByIcao(taf.Entity);
        }

        public WeatherBulletinScreen(Metar metar, PlanningServices planningServices, WeatherWarningOptions weatherWarningOptions)
            : this(planningServices, weatherWarningOptions)
        {
            this.metar = metar;

            Title = "METAR";

            airfield = planningServices.DataManager.WaypointManager.AerodromeManager.FindByIcao(metar.Entity);
        }

        public override void OnAppearing()
        {
            base.OnAppearing();

            // The page is built after the base appearance handling, and rebuilt on every later
            // appearance.
            CreateHtml();
        }

        void CreateHtml()
        {
            StringBuilder plainText = new StringBuilder();

            // Each public constructor sets only one of taf and metar, so at most one branch adds
            // text.
            if (taf != null)
            {
                WeatherHtmlOutput.AddTaf(plainText, taf, planningServices.DataManager, weatherWarningOptions);
            }
            else if (metar != null)
            {
                WeatherHtmlOutput.AddMetar(plainText, metar, planningServices.DataManager, weatherWarningOptions);
            }

            HtmlParts p = WeatherHtmlOutput.GenerateHtmlParts(plainText.ToString());

            p.NoBorder = true;

            string html = HtmlOutput.CreateHtmlDocument(p, false);

            SetHtml(html);
        }
    }
}
