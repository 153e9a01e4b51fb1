/*
 * Backs the HTML list of airfields of interest. GenerateHtml builds the page and, through its out
 * parameter, remembers the airfields in the order they are shown. HandleBrowserCommand turns
 * clicks into airfield selection, country screens or launching features. Hook points one handler
 * at interest-list, feedback and penetration-calculation changes; each change raises
 * ShouldRefreshBrowser so the host regenerates the page, and Unhook removes the handlers and
 * clears environment.
 */
using System;
using Garvelix.Aviation;
using System.Globalization;

namespace Garvelix.PelroZo.Briefing
{
    class AirfieldListHtmlOutputInteraction
    {
        ApplicationEnvironment environment;
        public AirfieldsListScreen parentScreen;
        /// <summary>
        /// Filled only by GenerateHtml. selectAirfield indexes into it, so that command throws
        /// before the first GenerateHtml or for an index beyond the last generated list.
        /// </summary>
        Aerodrome[] displayingAirfields;

        public event EventHandler<HtmlRefreshEventArgs> ShouldRefreshBrowser = delegate { };
        public event EventHandler<AirfieldEventArgs> AirfieldSelected = delegate { };

        public AirfieldListHtmlOutputInteraction(AirfieldsListScreen parentScreen)
        {
            this.parentScreen = parentScreen;
        }

        protected virtual void OnAirfieldSelected(AirfieldEventArgs e)
        {
            if (AirfieldSelected != null) AirfieldSelected(this, e);
        }

        protected virtual void OnShouldRefreshBrowser(HtmlRefreshEventArgs e)
        {
            if (ShouldRefreshBrowser != null) ShouldRefreshBrowser(this, e);
        }

        public void Hook(ApplicationEnvironment environment)
        {
            this.environment = environment;
            environment.PlanningServices.InterestedAirfieldsChanged += OnDependentItemChanged;
            environment.AirfieldExtendedFeedbackManager.DataChanged += OnDependentItemChanged;
            environment.PlanningServices.PenetrationCalculation.ResultsChanged += OnDependentItemChanged;
        }

        public void Unhook()
        {
            environment.PlanningServices.InterestedAirfieldsChanged -= OnDependentItemChanged;
            environment.AirfieldExtendedFeedbackManager.DataChanged -= OnDependentItemChanged;
            environment.PlanningServices.PenetrationCalculation.ResultsChanged -= OnDependentItemChanged;
            environment = null;
        }

        void OnDependentItemChanged(object sender, EventArgs e)
        {
            RequestRefresh();
        }

        public void HandleBrowserCommand(string command, string parameters)
        {
            switch (command)
            {
                case "selectCountry":
                    // Takes the two characters after the first one; for example "'FR'" gives "FR".
                    // A parameter shorter than three characters makes Substring throw.
                    string isoCode = parameters.Substring(1, 2);
                    SelectCountry(isoCode);
                    break;
                case "addFavourite":
                    environment.Interface.MainScreen.LaunchFeature(MajorFeature.AddFavouriteAirfield);
                    break;
                case "selectAirfield":
                    // The number is a position in displayingAirfields, so it stays valid only
                    // while the page matches the last GenerateHtml output.
                    int airfield = int.Parse(parameters, NumberFormatInfo.InvariantInfo);
                    Aerodrome af = displayingAirfields[airfield];
                    OnAirfieldSelected(new AirfieldEventArgs(af));
                    break;
                case "createRoute":
                    environment.Interface.MainScreen.LaunchFeature(MajorFeature.CreateRoute);
                    break;
                case "selectCountries":
                    CountriesListScreen clScreen = new CountriesListScreen(environment);
                    parentScreen.PushScreen(clScreen, true);
                    break;
            }
        }

        void SelectCountry(string isoCode)
        {
            Garvelix.Aviation.Loaders.CountryMetadata foundMetadata = null;
            // The break leaves only the inner loop, so later chart files are still scanned and the
            // last matching CountryMetadata wins. With no match, no screen is pushed.
            foreach (Garvelix.Aviation.Loaders.LoadedChartFile file in environment.DataManager.ChartLoader.GetLoadedCharts())
                foreach (Garvelix.Aviation.Loaders.CountryMetadata metadata in file.CountryMetadata)
                    if (metadata.IsoCode == isoCode) { foundMetadata = metadata; break; }
            if (foundMetadata == null) return;

            CountryScreen countryScreen = new CountryScreen(environment, foundMetadata);
            parentScreen.PushScreen(countryScreen);
        }

        private void RequestRefresh()
        {
            // Sets both HtmlRefreshEventArgs flags to true, the same values the detail page passes
            // for its change-driven refreshes.
            OnShouldRefreshBrowser(new HtmlRefreshEventArgs(true, true));
        }

        public string GenerateHtml()
        {
            // The out argument replaces displayingAirfields on every generation, keeping indices
            // in step with the page just built.
            HtmlParts parts = AirfieldsListHtmlOutput.GenerateListHtmlOutput(environment.PlanningServices, environment.InFlightServices, environment.TafMetarContainer, environment.AirfieldExtendedFeedbackManager, out displayingAirfields);
            parts.NoBorder = true;
            return HtmlOutput.CreateHtmlDocument(parts, false);
        }
    }
}
