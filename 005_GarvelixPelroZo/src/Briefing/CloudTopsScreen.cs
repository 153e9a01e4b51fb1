/*
 * Shows one untitled table section with a single stepper that edits the cloud-tops altitude limit
 * on a WeatherWarningOptions object, from 3000 to 24000 in steps of 1000.
 */
using System.Collections.Generic;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Briefing
{
    internal class CloudTopsScreen : SimpleTableViewController
    {
        private WeatherWarningOptions options;

        public CloudTopsScreen(WeatherWarningOptions options)
        {
            this.options = options;
            Title = "Cloud Tops Options";
        }

        protected override TableViewItemSource PopulateCore()
        {
            List<TableViewCategory> categories = new List<TableViewCategory>();
            List<TableViewItem> items = new List<TableViewItem>();
            // The options member is given only as a string, so the compiler does not check that
            // name against the options type.
            items.Add(new VerticalDistanceStepper("My Max Altitude", 3000, 24000, 1000, options, "GoodCloudTops"));
            categories.Add(new TableViewCategory(null, items));
            return new TableViewItemSource(categories);
        }
    }
}
