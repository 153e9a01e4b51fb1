/*
 * Edits one checklist's Name and FlightPhase through table items bound to those properties by
 * name. The name field capitalises words, and the flight phase can be set only to Preflight,
 * Start, Enroute or Emergency.
 */
using Garvelix.Aviation;
using Garvelix.PelroZo.UI;
using Garvelix.PelroZo.Checklists;

namespace Garvelix.PelroZo.Planning
{
	/// <summary>
	/// A dialog for editing the details of a particular checklist.
	/// </summary>
	internal class ChecklistEditorScreen : SimpleTableViewController
	{
		private ChecklistBundle bundle;
		private Checklist editingChecklist;

		public ChecklistEditorScreen(Checklist editingChecklist)
		{
			this.editingChecklist = editingChecklist;
			this.Title = "Edit Checklist";
		}

		protected override TableViewItemSource PopulateCore()
		{
			var items = new System.Collections.Generic.List<TableViewCategory>();

			var categoryItems = new System.Collections.Generic.List<TableViewItem>();

			categoryItems.Add(new TableViewBoundTextFieldItem(SettingsScreen.TrimColon(Properties.LanguageStrings.LabelName), this.editingChecklist, "Name")
			{
				InputType = Android.Text.InputTypes.TextFlagCapWords
			});
			// The property names passed as strings must match Checklist's properties, or the
			// binding fails.
			categoryItems.Add(new TableViewEnumItem2(this, "Flight Phase", this.editingChecklist, "FlightPhase", ChecklistFlightPhase.Preflight, ChecklistFlightPhase.Start, ChecklistFlightPhase.Enroute, ChecklistFlightPhase.Emergency));
			items.Add(new TableViewCategory(null, categoryItems));

			return new TableViewItemSource(items);
		}
	}
}
