/*
 * Presents a list of categories as one flat run of positions, each category taking its
 * SkipItemCount slots, and maps a flat position back to its category for view creation and clicks.
 * A plain item list is wrapped in a single category without a header.
 */
using Android.Widget;
using System.Collections.Generic;
using Android.Views;

namespace Garvelix.PelroZo.UI
{
	/// <summary>
	/// The main source of data for a simple table view.
	/// </summary>
	internal class TableViewItemSource
	{
		List<TableViewCategory> categories;
		int count;

		public TableViewItemSource(List<TableViewCategory> categories)
		{
			this.categories = categories;
			RecordStatistics();
		}

		public TableViewItemSource(List<TableViewItem> items)
		{
			categories = new List<TableViewCategory>();
			categories.Add(new TableViewCategory(null, items));
			RecordStatistics();
		}

		/// <summary>
		/// Count is cached from the categories' sizes at the time of the call; it is computed by
		/// the constructors, and this method must be called again after items are added or removed.
		/// </summary>
		public void RecordStatistics()
		{
			count = 0;
			foreach (var cat in categories)
				count += cat.SkipItemCount;
		}

		public List<TableViewCategory> Categories
		{
			get
			{
				return categories;
			}
		}

		public int Count
		{
			get
			{
				return count;
			}
		}

		public View GetView(int position, View convertView, SimpleTableViewController parent)
		{
			TableViewCategory cat;
			int posWithinCat;
			GetItemPath(position, out cat, out posWithinCat);

			return cat.GetView(posWithinCat, convertView, parent);
		}

		/// <summary>
		/// Subtracts each category's slot count until the position falls inside one. Example with 3
		/// and 1 items: position 6 is past the first category's 5 slots, leaving 1 in the second,
		/// which is its first item. Positions at or beyond Count give a null category.
		/// </summary>
		private void GetItemPath(int position, out TableViewCategory category, out int positionWithinCategory)
		{
			foreach (var cat in categories)
			{
				if (position < cat.SkipItemCount)
				{
					category = cat;
					positionWithinCategory = position;
					return;
				}
				position -= cat.SkipItemCount;
			}

			category = null;
			positionWithinCategory = 0;
		}

        /// <summary>
        /// Treats the list's click position as a flat position of this source, with header and
        /// footer slots counted.
        /// </summary>
        internal void OnItemClick(AdapterView.ItemClickEventArgs e)
        {
            TableViewCategory cat;
            int posWithinCat;
            GetItemPath(e.Position, out cat, out posWithinCat);
            cat.OnItemClick(posWithinCat);
        }
    }
}
