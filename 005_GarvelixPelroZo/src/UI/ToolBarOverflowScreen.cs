/*
 * Lists the toolbar buttons that did not fit as a table, with one unheaded section per alignment
 * in Left, Center, Right order and no section for an empty group. Each row carries its button in
 * Tag and takes the button's text and enabled state at population time. Clicking a row closes
 * popovers and then triggers the button's own click.
 */
using System;
using System.Collections.Generic;
using Android.Views;
using Garvelix.Mapping;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.Properties;
using Garvelix.Aviation;
using System.Xml.Serialization;
using Android.Graphics;
using Java.Util;

namespace Garvelix.PelroZo.UI
{
	internal class ToolBarOverflowScreen : SimpleTableViewController
	{
		private ToolBar toolbar;

		public ToolBarOverflowScreen(ToolBar toolbar)
			: base(toolbar.Context)
		{
			this.toolbar = toolbar;
		}

		protected override TableViewItemSource PopulateCore()
		{
			var tableViewCategories = new List<TableViewCategory>();

			foreach (ToolBarButtonAlignment category in new[] { ToolBarButtonAlignment.Left, ToolBarButtonAlignment.Center, ToolBarButtonAlignment.Right })
			{
				var buttons = toolbar.GetOverflowedButtons(category);
				if (buttons.Count > 0)
				{
					var tableViewItems = new List<TableViewItem>();

					foreach (var button in buttons)
					{
						var tableViewItem = new TableViewItem(button.Text) { IsEnabled = button.Enabled };
						tableViewItem.Tag = button;
						tableViewItem.Clicked += OnItemClicked;
						tableViewItems.Add(tableViewItem);
					}
					tableViewCategories.Add(new TableViewCategory(null, tableViewItems));
				}
			}

			return new TableViewItemSource(tableViewCategories);
		}

		private void OnItemClicked(object sender, EventArgs e)
		{
			// Popovers are dismissed first, so the button's action runs with this overflow list
			// already closed.
			UserInterfaceHelpers.DismissPopovers();

			TableViewItem item = (TableViewItem)sender;
			// The cast relies on PopulateCore having stored a ToolBarButton in every item's Tag.
			ToolBarButton button = (ToolBarButton)item.Tag;
			button.PerformClick();
		}
	}
}
