/*
 * Lists the plates of one country's AIP section for one publisher, sorted by name and narrowed by
 * the search text. A plate's category must be exactly that country's section. The screen is opened
 * from AipScreen's section buttons and uses the same page styling. The title shows the raw section
 * code after the country name.
 */
using Garvelix.Aviation;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.UI;
using System;
using System.Collections.Generic;
using System.Text;

namespace Garvelix.PelroZo.Briefing
{
    /// <summary>
    /// A view that shows the plates of one AIP section. The user can filter it using the search.
    /// </summary>
    class AipSectionScreen : PlateListScreenBase2
    {
        private ApplicationEnvironment environment;
        private IcaoCountry country;
        private int publisherID;
        private string section;

        public AipSectionScreen(ApplicationEnvironment environment, IcaoCountry country, int publisherID, string section) : base(environment)
        {
            this.environment = environment;
            this.country = country;
            this.publisherID = publisherID;
            this.section = section;
            this.Title = country.Name + " " + section;
        }

        #region HTML Generation
        protected override HtmlParts GenerateHtml()
        {
            StringBuilder contents = new StringBuilder();

            AirfieldPlateResults countryPlates = environment.PlanningServices.PlateDownloadManager.FindPlates(country.Code);
            if (countryPlates != null && countryPlates.Results.Count != 0)
            {
                List<AirfieldPlate> plates = new List<AirfieldPlate>(countryPlates.Results);
                for (int i = plates.Count - 1; i >= 0; i--)
                {
                    // The category must equal "AIP|" plus the code, a bar and the section, so
                    // plates filed one level deeper under the section are dropped. A null airfield
                    // is passed because these plates belong to the country rather than to an
                    // aerodrome.
                    if (plates[i].Category != "AIP|" + country.Code + "|" + this.section || !PlateMatchesSearchCriteria(null, plates[i]) || plates[i].Publisher.ID != this.publisherID)
                    {
                        plates.RemoveAt(i);
                    }
                }

                // Sorting runs after filtering, so only the remaining plates are compared.
                plates.Sort((AirfieldPlate s1, AirfieldPlate s2) => { return s1.Name.CompareTo(s2.Name); });
                if (plates.Count != 0)
                    PlateHtmlOutput.AddDocuments2(contents, plates, string.Empty, environment.PlateFileManager, this.environment.Licensing.DeviceLogin, false, false, true);
            }

            if (contents.Length == 0)
                return HtmlParts.GenerateEmpty("No plates were found.");

            HtmlParts htmlParts = new HtmlParts("PelroZo Plates List", PlateHtmlOutput.PlatesCss2 + PlateHtmlOutput.DeleteJavascript, contents.ToString());
            htmlParts.EmbeddedStylesheets = new string[] { "general.css", "buttons.css" };
            return htmlParts;
        }
        #endregion
    }
}
