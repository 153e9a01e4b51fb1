/*
 * Shows the plog generation switches, bound by property name to the PlogGenerationOptions the
 * caller passes in, so edits land directly on that object.
 */
using System.Collections.Generic;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Briefing
{
    internal class PlogSettingsScreen : SimpleTableViewController
    {
        private PlogGenerationOptions options;

        public PlogSettingsScreen(PlogGenerationOptions options)
        {
            this.options = options;

            this.Title = LanguageStrings.ButtonSettings;
        }

        /// <summary>
        /// Produces three categories in a fixed order: the ETA switch alone without a heading, the
        /// frequencies switch under the Frequencies heading, and the wind calculation switch
        /// without a heading. A new item list is made for each category because every category
        /// keeps its own list.
        /// </summary>
        protected override TableViewItemSource PopulateCore()
        {
            var categories = new List<TableViewCategory>();

            var items = new List<TableViewItem>();
            items.Add(new WrappingBoundSwitchItem(LanguageStrings.CheckPopulateEta, options, "PopulateEta"));
            categories.Add(new TableViewCategory(null, items));

		    items = new List<TableViewItem>();
			items.Add(new TableViewBoundSwitchItem(LanguageStrings.CheckShowFrequenciesSection, options, "ShowFrequencies"));
            categories.Add(new TableViewCategory(LanguageStrings.HeadingFrequencies, items));

		    items = new List<TableViewItem>();
			items.Add(new TableViewBoundSwitchItem(LanguageStrings.CheckShowWindCalculationOutput, options, "ShowWindCalculations"));
            categories.Add(new TableViewCategory(null, items));

            return new TableViewItemSource(categories);
        }
    }
}
