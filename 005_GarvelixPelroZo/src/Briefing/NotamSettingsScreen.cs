/*
 * Builds the NOTAM settings table: a row that unhides all hidden NOTAMs and, only while the local
 * flight centre is unknown, two steppers for the required horizontal and vertical proximity to the
 * route. Both stepper cells bind to properties of the NOTAM briefing options by name. They differ
 * only in how the editor value is shown.
 */
using System.Collections.Generic;
using Garvelix.Aviation;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;
using System;

namespace Garvelix.PelroZo.Briefing
{
	internal class VerticalProximityTableCell : TableViewBoundStepperItem
	{
		/// <summary>
		/// The stepper runs from 0 to 1000 in steps of 5 on the VerticalProximity property. The
		/// empty text given to the base is replaced by the label below.
		/// </summary>
		public VerticalProximityTableCell(NotamBriefingOptions notamBriefingOptions)
			: 
			base(string.Empty, 0, 1000, 5, notamBriefingOptions, "VerticalProximity")
		{
			this.Text = LanguageStrings.LabelVertical;
		}


		protected override string FormatEditorValue(double editorValue)
		{
			// The editor value is multiplied by 100 for display, so 15 is formatted as a vertical
			// distance of 1500.
			return FormattingOptions.Default.FormatVerticalDistance(editorValue * 100);
		}
	}

	internal class HorizontalDistanceTableCell : TableViewBoundStepperItem
	{
		public HorizontalDistanceTableCell(string text, object classInstance, string propertyName, double increment) : base(text, 0, 1000, increment, classInstance, propertyName)
		{
		}

		protected override string FormatEditorValue(double editorValue)
		{
			return FormattingOptions.Default.FormatDistance(editorValue);
		}
	}

	internal class NotamSettingsScreen : SimpleTableViewController
	{
		private ApplicationEnvironment environment;
		private NotamBriefingScreen parent;

		public NotamSettingsScreen(ApplicationEnvironment environment, NotamBriefingScreen parent)
		{
			this.environment = environment;
			this.parent = parent;

			this.Title = LanguageStrings.MenuNOTAM;
		}


		protected override TableViewItemSource PopulateCore()
		{
			List<TableViewCategory> categories = new List<TableViewCategory>();

			// Unhide them all block

			List<TableViewItem> items = new List<TableViewItem>();
			// The handler is attached to the item just added, which is the last in the list.
			items.Add(new TableViewItem(LanguageStrings.ButtonUnhideHiddenNOTAM));
			items[items.Count - 1].Clicked += OnUnhideAllClicked;
			categories.Add(new TableViewCategory(null, items));

			// Distances block

			items = new List<TableViewItem>();

			// The distance block is added only when the local flight centre is unknown. Otherwise
			// the table holds just the unhide row.
			if (environment.PlanningServices.LocalFlightCentre == Garvelix.Mapping.EarthPosition.Unknown)
			{
				items.Add(new HorizontalDistanceTableCell(LanguageStrings.LabelHorizontal, environment.Options.NotamBriefingOptions, "HorizontalProximity", 1) { Style = TableCellLayout.Value1 });
				items.Add(new VerticalProximityTableCell(environment.Options.NotamBriefingOptions) { Style = TableCellLayout.Value1 });

				categories.Add(new TableViewCategory(LanguageStrings.HeadingRequiredProximityToRoute, items));
			}

			// Done

			return new TableViewItemSource(categories);
		}

		private void OnUnhideAllClicked(object sender, EventArgs e)
		{
			// Popovers are dismissed before the NOTAMs are unhidden.
			UserInterfaceHelpers.DismissPopovers();
			environment.DataManager.NotamManager.UnhideAllNotams();
		}
	}

}
