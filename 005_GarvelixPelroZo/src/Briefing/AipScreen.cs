/*
 * Shows one country's AIP for one publisher as an HTML page: buttons for the general sections,
 * then each airfield's matching plates. The airfield list is cached at construction and rebuilt
 * when plate availability changes, while GenerateHtml filters plates again on each render.
 * OnAppearing asks the plate download manager to search the country unless the connectivity queue
 * is offline. A section button raises a launchSection command that pushes an AipSectionScreen. The
 * download button runs the same checks as the AIP list before a bulk download of this single
 * country.
 */
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;

namespace Garvelix.PelroZo.Briefing
{
    /// <summary>
    /// A view that shows the AIP sections and airfield plates of one country. The user can filter it using the search.
    /// </summary>
    class AipScreen : PlateListScreenBase2
    {
        private ApplicationEnvironment environment;
        private IcaoCountry country;
        private int publisherID;
        private List<Aerodrome> airfields;

        public AipScreen(ApplicationEnvironment environment, IcaoCountry country, int publisherID) : base(environment)
        {
            this.environment = environment;
            this.country = country;
            this.publisherID = publisherID;
            this.Title = country.Name;

            RightButton = new TableViewButton(PelroZoGraphicResources.DownloadIcon, OnDownloadClicked);

            CreateAirfieldCache();
        }

        private void OnDownloadClicked(object sender, EventArgs e)
        {
            if (!environment.InternetConnectivity.ConnectionMonitor.IsConnectionAvailable)
            {
                UserInterfaceServices.Instance.ShowMessage(LanguageStrings.NoticeNoInternetConnection);
                return;
            }

            // Unlike the list screen, a missing device login is treated like an evaluation licence
            // and also gets the subscribers-only notice.
            if (environment.Licensing.DeviceLogin == null || environment.Licensing.DeviceLogin.LicenseType == SkyDemonLicenseType.Evaluation ) 
            {
                UserInterfaceServices.Instance.ShowMessage(LanguageStrings.NoticeSubscribersOnly);
                return;
            }

            UserInterfaceServices.Instance.ShowYesNo(LanguageStrings.HelpBulkDownload, () => { PerformDownload(); });
        }

        private void PerformDownload()
        {
            IcaoCountry[] countries = new IcaoCountry[] {  country };

            PlateDownloadAllScreen screen = PlateDownloadAllScreen.CreateForAip(environment.PlanningServices.PlateDownloadManager, environment.PlateFileManager, environment.InternetConnectivity, countries, includeNonAirfield: true, environment.Options.PlateFilteringOptions);
            // The base is told of the bulk download before the modal screen is launched.
            NotifyBulkDownloadStarting(screen);

            UserInterfaceHelpers.LaunchModally(screen, this, true);
        }

        protected override void OnWebViewCommand(string command, string parameters, PointF point)
        {
            // Parameters hold the raw section code, such as "ENR", taken from the button built in
            // GenerateHtml.
            if (command == "launchSection")
            {
                AipSectionScreen aipSectionScreen = new AipSectionScreen(environment, country, publisherID, parameters);
                PushScreen(aipSectionScreen);
                return;
            }

            base.OnWebViewCommand(command, parameters, point);
        }

        /// <summary>
        /// Keeps every aerodrome that has at least one plate whose category starts with "AIP|" plus
        /// this country's code, sorted by name. Publisher is not checked here, so an airfield can
        /// be cached yet show no plates for this publisher. GenerateHtml skips those airfields
        /// through its plate count check.
        /// </summary>
        private void CreateAirfieldCache()
        {
            airfields = new List<Aerodrome>();

            foreach (Aerodrome airfield in environment.DataManager.WaypointManager.AerodromeManager)
            {
                if (DoesAirfieldHaveAipPlatesFrom(airfield, this.country))
                    airfields.Add(airfield);
            }

            airfields.Sort((s1, s2) => { return s1.Name.CompareTo(s2.Name); });
        }

        protected override void OnPlateAvailabilityChanged()
        {
            // The cache is rebuilt before the base call so that whatever the base does on a change
            // works from the new airfield list.
            CreateAirfieldCache();
            base.OnPlateAvailabilityChanged();
        }

        private bool DoesAirfieldHaveAipPlatesFrom(Aerodrome airfield, IcaoCountry country)
        {
            if (airfield.IcaoEntity != null)
            {
                // Aerodromes without an ICAO entity can't be looked up here and count as having no
                // plates.
                AirfieldPlateResults plateResults = environment.PlanningServices.PlateDownloadManager.FindPlates(airfield.IcaoEntity);
                if (plateResults != null)
                {
                    foreach (AirfieldPlate plate in plateResults.Results)
                    {
                        if (plate.Category.StartsWith("AIP|" + country.Code))
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Because this is async void, the base appearance logic runs first and the country search
        /// finishes after the method has returned. Any exception from the search is swallowed, so a
        /// failed search leaves the page as it was.
        /// </summary>
        public async override void OnAppearing()
        {
            base.OnAppearing();

            if (!environment.ConnectivityQueue.Offline)
            {
                try
                {
                    await environment.PlanningServices.PlateDownloadManager.PerformSearchByCountry(country, true);
                }
                catch { }
            }
        }

        #region HTML generation
        protected override HtmlParts GenerateHtml()
        {
            StringBuilder contents = new StringBuilder();

            AirfieldPlateResults countryPlates = environment.PlanningServices.PlateDownloadManager.FindPlates(country.Code);
            // Section buttons appear only while the search box is empty. During a search, only
            // matching airfield plates are listed.
            if (countryPlates != null && countryPlates.Results.Count != 0 && this.SearchText.Length == 0)
            {
                List<string> sections = new List<string>(GetGeneralAipSections(countryPlates.Results, this.publisherID));
                if (sections.Count != 0)
                {
                    contents.AppendLine("<div class=\"buttons\">");
                    foreach (string section in sections)
                    {
                        // The label uses the friendly name, but the command carries the raw code
                        // so AipSectionScreen can match categories against it.
                        AirfieldHtmlOutput.AddVerticalButton(contents, GetFriendlyAipSection(section), "ios:launchSection(" + section + ")");
                    }
                    contents.AppendLine("</div>");
                }
            }

            foreach (Aerodrome airfield in airfields)
            {
                AirfieldPlateResults plate = this.environment.PlanningServices.PlateDownloadManager.FindPlates(airfield);
                if (plate != null)
                {
                    List<AirfieldPlate> plates = new List<AirfieldPlate>(plate.Results);
                    // Walking backwards lets RemoveAt drop an item without skipping the next one.
                    // A plate stays only if it has this publisher, has a category under this
                    // country's AIP, passes the user's filtering options for the current login,
                    // and matches the search.
                    for (int i = plates.Count - 1; i >= 0; i--)
                    {
                        if (plates[i].Publisher.ID != publisherID || plates[i].Category.StartsWith("AIP|" + country.Code) == false ||
                            !this.environment.Options.PlateFilteringOptions.DocumentPassesFiltering(plates[i], this.environment.Licensing.DeviceLogin) || 
                            !PlateMatchesSearchCriteria(airfield, plates[i]))
                        {
                            plates.RemoveAt(i);
                        }
                    }

                    if (plates.Count != 0)
                        PlateHtmlOutput.AddDocuments2(contents, plates, airfield.FriendlyNameAndIdentifier, environment.PlateFileManager, this.environment.Licensing.DeviceLogin, false, false, true);
                }
            }

            // Empty contents means that neither section buttons nor any airfield plates were
            // added.
            if (contents.Length == 0)
                return HtmlParts.GenerateEmpty("No plates were found.");

            HtmlParts htmlParts = new HtmlParts("PelroZo Plates List", PlateHtmlOutput.PlatesCss2 + PlateHtmlOutput.DeleteJavascript, contents.ToString());
            htmlParts.EmbeddedStylesheets = new string[] { "general.css", "buttons.css" };
            return htmlParts;
        }

        /// <summary>
        /// Codes not listed here are shown as they are.
        /// </summary>
        private static string GetFriendlyAipSection(string section)
        {
            switch (section)
            {
                case "GEN": return "General";
                case "ENR": return "Enroute";
                case "AD": return "Aerodrome";
                case "AIC": return "Circulars";
                case "SUP": return "Supplements";
                case "AMDT": return "Amendments";
                default: return section;
            }
        }

        /// <summary>
        /// Collects the distinct section codes of this publisher's plates for the country. It
        /// returns GEN, ENR and AD first, then any others in the dictionary's enumeration order.
        /// With a two-letter code, the prefix "AIP|XX|" is seven characters long. So a category
        /// "AIP|XX|ENR|2" gives "ENR|2", which is cut at the next bar to "ENR".
        /// </summary>
        private IEnumerable<string> GetGeneralAipSections(List<AirfieldPlate> plates, int publisherID)
        {

            Dictionary<string, bool> sections = new Dictionary<string, bool>();
            foreach (AirfieldPlate plate in plates)
            {
                // Determine the general AIP sections (GEN, ENR, AD) that are currently visible
                if (plate.Publisher.ID == publisherID && plate.Category.StartsWith("AIP|" + country.Code + "|"))
                {
                    string sectionEntry = plate.Category.Substring(7);
                    if (sectionEntry.IndexOf('|') != -1)
                        sectionEntry = sectionEntry.Substring(0, sectionEntry.IndexOf('|'));

                    // The dictionary serves as a set, so repeated sections collapse into one key.
                    sections[sectionEntry] = true;
                }
            }

            List<string> orderedSections = new List<string>();
            if (sections.ContainsKey("GEN"))
            {
                orderedSections.Add("GEN");
                sections.Remove("GEN");
            }

            if (sections.ContainsKey("ENR"))
            {
                orderedSections.Add("ENR");
                sections.Remove("ENR");
            }

            if (sections.ContainsKey("AD"))
            {
                orderedSections.Add("AD");
                sections.Remove("AD");
            }

            foreach (string section in sections.Keys)
            {
                orderedSections.Add(section);
            }

            return orderedSections;
        }

        #endregion
    }
}
