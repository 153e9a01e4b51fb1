/*
 * Builds a popover list of chart styles in three titled sections: recommended, country-specific
 * and special-purpose. Each row shows a renderer's display name with a description. A row is
 * checked when its renderer's runtime type matches that of ChartRenderer.Current. Tapping a row
 * stores that style in the shared MappingOptions and closes any open popovers.
 */
using System.Collections.Generic;

using Garvelix.Aviation;

using Garvelix.PelroZo.UI;


namespace Garvelix.PelroZo.Mapping
{
    internal class MapLayersChartStyleScreen : SimpleTableViewController
    {
       
        private MappingOptions mappingOptions;

        public MapLayersChartStyleScreen(MappingOptions mappingOptions)
        {
            this.mappingOptions = mappingOptions;
            Title = "Chart Style";
        }

        protected override TableViewItemSource PopulateCore()
        {
            // Each section starts a fresh items list, so rows from the section built before it
            // don't carry over into the next category.
            List<TableViewCategory> categories = new List<TableViewCategory>();
            List<TableViewItem> items;
            items = new List<TableViewItem>();
            AddChartStyleItem(items, ChartStyle.PelroZo3, "Our most detailed depiction of ground cover "
                                                           + "with grayscale terrain relief.");
            AddChartStyleItem(items, ChartStyle.PelroZo2, "Uses greens and browns for terrain relief" +
                                                           " with no depiction of vegetation.");
            categories.Add(new TableViewCategory("Recommended Styles", items));

            items = new List<TableViewItem>();
            AddChartStyleItem(items, ChartStyle.UKCaa, "Designed to closely match the colours " +
                                                       "used on this printed chart.");
            AddChartStyleItem(items, ChartStyle.PelroZo, "Uses browns for terrain relief and yellow " +
                                                          "for built-up areas.");
            AddChartStyleItem(items, ChartStyle.GermanDfs, "Designed to closely match the colours " +
                                                           "used on this printed chart.");
            categories.Add(new TableViewCategory("Country-Specific Styles", items));

            items = new List<TableViewItem>();
            AddChartStyleItem(items, ChartStyle.PelroZoHighContrast, "For night or low-light conditions.");
            categories.Add(new TableViewCategory("Special-Purpose Styles", items));

            return new TableViewItemSource(categories);
        }

        /// <summary>
        /// A renderer is created for the style only to read its FriendlyName and to compare its
        /// type. The check mark compares renderer classes, not style values, so it follows
        /// whichever renderer class is currently active.
        /// </summary>
        private void AddChartStyleItem(List<TableViewItem> items, ChartStyle style, string description)
        {
            ChartRenderer renderer = MappingOptions.CreateChartRenderer(style);
            TestItem item = new TestItem(renderer.FriendlyName, description);
            item.Accessory = ChartRenderer.Current.GetType() == renderer.GetType()
                                 ? TableCellAccessory.Checkmark
                                 : TableCellAccessory.None;
            // The handler captures this call's style, so each row writes its own style into
            // mappingOptions.ChartStyle4 before popovers are dismissed.
            item.Clicked += delegate
            {
                mappingOptions.ChartStyle4 = style;
                UserInterfaceHelpers.DismissPopovers();
            };
            items.Add(item);
        }

        /// <summary>
        /// Detail row used for every chart-style entry, with the renderer name as its main text and
        /// the description as its detail.
        /// </summary>
        private class TestItem : TableViewDetailItem
        {
            public TestItem(string text, string detail) : base(text, detail)
            {
            }

            protected internal override void OnWillAppear()
            {
                base.OnWillAppear();
                base.OnWillAppear();
            }
        }
    }
}
