/*
 * Shows a fixed list of table rows, given either as categories or as a flat item list wrapped in
 * one untitled category.
 */
using System.Collections.Generic;

namespace Garvelix.PelroZo.UI
{
    internal class PredefinedListScreen : SimpleTableViewController
    {
        List<TableViewCategory> categories;
        
        public PredefinedListScreen(List<TableViewCategory> categories)
        {
            this.categories = categories;
        }

        public PredefinedListScreen(List<TableViewItem> items)
        {
            categories = new List<TableViewCategory>(new[] { new TableViewCategory(null, items) });
        }

        protected override TableViewItemSource PopulateCore()
        {
            // The same categories list instance is handed over on each populate.
            return new TableViewItemSource(categories);
        }
    }
}
