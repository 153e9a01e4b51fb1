/*
 * Lists loaded chart packages that contain ICAO aerodromes, sorted by chart name, and fetches
 * weather for a package's aerodromes when its row is tapped. PopulateCore builds one untitled
 * category of rows. Each row keeps its aerodrome list in Tag, which OnItemClicked reads back
 * before dismissing popovers and starting the weather request with services taken from the
 * environment.
 */
using System;
using Garvelix.Aviation;
using Garvelix.Aviation.Loaders;
using Garvelix.PelroZo.UI;
using Garvelix.PelroZo.Properties;
using System.Collections.Generic;

namespace Garvelix.PelroZo.Briefing
{
    class TafMetarChartsScreen
        : SimpleTableViewController
    {
        ApplicationEnvironment environment;

        public TafMetarChartsScreen(ApplicationEnvironment environment)
            : base(UserInterfaceHelpers.CurrentActivity)
        {
            this.environment = environment;
            Title = LanguageStrings.ButtonGetWeatherForChart;
        }

        protected override TableViewItemSource PopulateCore()
        {
            List<TableViewCategory> categories = new List<TableViewCategory>();
            List<TableViewItem> items = new List<TableViewItem>();

            List<LoadedChartFile> packages = new List<LoadedChartFile>();
            foreach (LoadedChartFile package in environment.DataManager.GetPackages())
            {
                // Packages without chart headers are skipped, since the sort and item titles below read
                // Chart.Name.
                if (package.Chart != null)
                {
                    packages.Add(package);
                }
            }

            // String.CompareTo compares using the current culture, so the order of the rows can
            // differ between locales.
            packages.Sort(delegate(LoadedChartFile s1, LoadedChartFile s2) { return s1.Chart.Name.CompareTo(s2.Chart.Name); });
            foreach (LoadedChartFile package in packages)
            {
                List<Aerodrome> icaoFields = TafMetarService.GetIcaoAirfields(package);
                // Packages with no ICAO aerodromes get no row at all.
                if (icaoFields.Count > 0)
                {
                    // For example, a chart with 12 ICAO aerodromes shows the subtitle "12 ICAO
                    // Airfields".
                    TableViewItem item = new TableViewDetailItem(package.Chart.Name, icaoFields.Count + " ICAO Airfields");
                    item.Tag = icaoFields;
                    item.Clicked += new EventHandler(OnItemClicked);
                    items.Add(item);
                }
            }

            // When no package qualifies, the source has no categories rather than one empty
            // category.
            if (items.Count > 0)
            {
                categories.Add(new TableViewCategory(null, items));
            }

            return new TableViewItemSource(categories);
        }

        void OnItemClicked(object sender, EventArgs e)
        {
            TableViewItem item = (TableViewItem)sender;
            // This cast depends on PopulateCore having stored a List<Aerodrome> in Tag.
            List<Aerodrome> icaoFields = (List<Aerodrome>)item.Tag;
            UserInterfaceHelpers.DismissPopovers();
            TafMetarService.GetWeatherForChartShell(
                icaoFields,
                environment.TafMetarService,
                environment.RainfallDownloader,
                environment.HighlightingService,
                environment.Options.WeatherWarningOptions);
        }
    }
}
