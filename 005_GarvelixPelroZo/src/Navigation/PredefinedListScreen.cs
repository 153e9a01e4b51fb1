/*
 * Shows a fixed set of table rows, given either as categories or as a flat item list, and hands
 * them to the base table controller when it calls PopulateCore.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Navigation
{
    internal class PredefinedListScreen : SimpleTableViewController
    {
        List<TableViewCategory> categories;

        public PredefinedListScreen(View parent, List<TableViewCategory> categories)
            : base(parent.Context)
        {
            this.categories = categories;
        }

        public PredefinedListScreen(View parent, List<TableViewItem> items)
            : base(parent.Context)
        {
            // A flat list is wrapped in a single category whose first argument is null.
            categories = new List<TableViewCategory>(new[] {new TableViewCategory(null, items) });
        }

        protected override TableViewItemSource PopulateCore()
        {
            // A new item source is built on each call, over the categories stored at construction.
            return new TableViewItemSource(categories);
        }
    }
}
