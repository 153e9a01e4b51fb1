/*
 * Builds a NOTAM tools menu for the briefing screen it receives, with an action to unhide hidden
 * NOTAMs, proximity settings and a link to the advanced filtering screen. Clicks are routed back
 * to the parent screen. The proximity cells bind straight to the parent's briefing options rather
 * than to a copy, so their edits are not buffered.
 */
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;
using System;
using System.Collections.Generic;
using Android.Content;

namespace Garvelix.PelroZo.Briefing
{
	internal class NotamToolsScreen : SimpleTableViewController
	{
		NotamBriefingScreen parent;

		public NotamToolsScreen(NotamBriefingScreen parent)
			: base(parent.Context)
		{
			this.parent = parent;
			Title = LanguageStrings.MenuNOTAM;
		}

		protected override TableViewItemSource PopulateCore()
		{
			var categories = new List<TableViewCategory>();
			var items = new List<TableViewItem>();

			items.Add(new TableViewItem(LanguageStrings.ButtonUnhideHiddenNOTAM));
			items[items.Count - 1].Clicked += OnUnhideAllClicked;
			categories.Add(new TableViewCategory(null, items));

			items = new List<TableViewItem>();
			// The proximity section appears only when the parent's local flight centre equals
			// EarthPosition.Unknown; otherwise the menu shows just the two action rows.
			if (parent.PlanningServices.LocalFlightCentre == Garvelix.Mapping.EarthPosition.Unknown)
			{
				string horizontalPrompt = SettingsScreen.TrimColon(LanguageStrings.LabelHorizontalProximity);
				// Keeps only the text before the first space, so "Horizontal Proximity" becomes
				// "Horizontal"; a label without spaces is used whole.
				if (horizontalPrompt.IndexOf(' ') != -1)
					horizontalPrompt = horizontalPrompt.Substring(0, horizontalPrompt.IndexOf(' '));
				items.Add(new HorizontalDistanceTableCell(horizontalPrompt, parent.NotamBriefingOptions, "HorizontalProximity", 1) { Style = TableCellLayout.Value1 });
				items.Add(new VerticalProximityTableCell(parent.NotamBriefingOptions) { Style = TableCellLayout.Value1 });
				categories.Add(new TableViewCategory("Required Proximity to Route", items));
			}

			items = new List<TableViewItem>();
			items.Add(new TableViewItem(LanguageStrings.HeadingAdvanced));
			items[items.Count - 1].Clicked += OnAdvancedClicked;
			categories.Add(new TableViewCategory(null, items));

			return new TableViewItemSource(categories);
		}

		/// <summary>
		/// Triggers the unhiding of NOTAM hidden by the user.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void OnUnhideAllClicked(object sender, EventArgs e)
		{
			UserInterfaceHelpers.DismissPopovers();
			parent.UnhideAll();
		}

        /// <summary>
        /// Opens the Advanced NOTAM filtering screen.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnAdvancedClicked(object sender, EventArgs e)
		{
			// On phones the popover is dismissed immediately, and elsewhere through the normal
			// dismissal; either way this happens before the filtering screen is launched.
			if (ScaledRendering.IsPhone)
				UserInterfaceHelpers.DismissPopoversImmediate();
			else
				UserInterfaceHelpers.DismissPopovers();

            parent.LaunchFilteringScreen();
		}
	}
}
