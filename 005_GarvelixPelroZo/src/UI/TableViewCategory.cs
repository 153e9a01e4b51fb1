/*
 * Groups a list of table items under an optional header and footer and turns a position within the
 * group into a view. Each category occupies items.Count + 2 positions: 0 is the header slot, 1 to
 * items.Count are the items, and the last is the footer slot. Header and footer views are built
 * lazily and cached; item cells come from the items themselves, which are bound to the controller
 * when they are first shown.
 */
using Android.Widget;
using Android.Views;
using System;
using System.Collections.Generic;
using Garvelix.PelroZo.Drawing;
using Android.Graphics;

namespace Garvelix.PelroZo.UI
{
	/// <summary>
	/// A conceptual category of table items
	/// </summary>
	internal class TableViewCategory
    {
        private string header, footer;
        private List<TableViewItem> items;
        private View footerView;
        private View headerView;

        public TableViewCategory(string header, List<TableViewItem> items)
        {
            this.header = header;
            this.items = items;
        }

        /// <summary>
        /// One position per item plus a header slot and a footer slot, even when no header or
        /// footer is set; 3 items give 5.
        /// </summary>
        public int SkipItemCount
        {
            get
            {
                return items.Count + 1 + 1;
            }
        }

        public View HeaderView
        {
            get
            {
                return headerView;
            }
            set
            {
                this.headerView = value;
            }
        }

        public View FooterView
        {
            get
            {
                return footerView;
            }
            set
            {
                this.footerView = value;
            }
        }

        public string Header
        {
            get
            {
                return header;
            }
        }

        public string Footer
        {
            get
            {
                return footer;
            }
            set
            {
                this.footer = value;
            }
        }

        public List<TableViewItem> Items
        {
            get
            {
                return items;
            }
        }

		/// <summary>
		/// Example with 3 items: position 0 is the header, 1 to 3 map to items 0 to 2, and 4 is the
		/// footer.
		/// </summary>
		internal View GetView(int position, View convertView, SimpleTableViewController parent)
		{
			if (position == 0)
			{
				if (header != null || headerView != null)
				{
					// A text header becomes a grey 14sp label once and is cached in headerView, so
					// later calls and the HeaderView property return that same view.
					if ((header != null) && (headerView == null))
					{
						var tv = new TextView(parent.Context) { Text = header, Typeface = Typeface.Default };
						tv.SetTextColor(Color.Argb(255, 109, 109, 114));
						tv.SetTextSize(Android.Util.ComplexUnitType.Sp, 14.0f);
						tv.SetPadding((int)ScaledRendering.MM(2), (int)ScaledRendering.MM(2), (int)ScaledRendering.MM(2), (int)ScaledRendering.MM(1));
						headerView = tv;
					}
					// An Android view can have only one parent, so the cached view is removed from
					// any earlier layout before it is returned for re-adding.
					var headerParent = headerView.Parent as ViewGroup;
					if (headerParent != null)
						headerParent.RemoveView(headerView);
					return headerView;
				}
				else
				{
					// Without a header, a spacer with a minimum height of
					// UIElementSize.StandardPadding fills the slot.
					var spacer = new View(parent.Context);
					spacer.SetMinimumHeight(UIElementSize.StandardPadding);
					return spacer;
				}
			}

			// Shifts past the header slot so the position now indexes items; a value equal to
			// items.Count is the footer slot.
			position--;
			if (position == items.Count)
			{
				if (footer != null || footerView != null)
				{
					if ((footer != null) && (footerView == null))
					{
						TextView tv = new TextView(parent.Context) { Text = footer, Typeface = Typeface.Default };
						tv.SetTextColor(Color.Argb(255, 109, 109, 114));
						tv.SetTextSize(Android.Util.ComplexUnitType.Sp, 14.0f);
						tv.SetPadding((int)ScaledRendering.MM(2), (int)ScaledRendering.MM(1), (int)ScaledRendering.MM(2), (int)ScaledRendering.MM(1));
						footerView = tv;
					}
					var footerParent = footerView.Parent as ViewGroup;
					if (footerParent != null)
						footerParent.RemoveView(footerView);
					return footerView;
				}
				else
				{
					var spacer = new View(parent.Context);
					spacer.SetMinimumHeight(UIElementSize.StandardPadding);
					return spacer;
				}
			}

			TableViewItem item = items[position];
			var cview = item.GetCell(convertView, parent);
			// Marks the first and last item so the cell can style its edges; a lone item gets both
			// flags.
			var tcp = TableCellCategoryPosition.None;
			if (position == 0)
				tcp |= TableCellCategoryPosition.StartsCategory;
			if (position == items.Count - 1)
				tcp |= TableCellCategoryPosition.EndsCategory;
			if (cview is TableCell)
				((TableCell)cview).CategoryPosition = tcp;
			// The controller link and OnWillAppear run only for items not yet appearing, so the
			// cell's event handlers are added once per appearance.
			if (!item.Appearing)
			{
				item.controller = parent;
				item.OnWillAppear();
			}
			return cview;
		}

		/// <summary>
		/// Clicks on the header and footer slots are ignored; other positions are shifted by one to
		/// reach the item.
		/// </summary>
		internal void OnItemClick(int position)
		{
            if (position == 0)
                return;
            position--;
            if (position == items.Count)
                return;
			items[position].OnClicked(EventArgs.Empty);
		}
    }
}
