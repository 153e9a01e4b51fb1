/*
 * Lists an aircraft's checklists grouped by flight phase and lets the user add, open and delete
 * them. The bundle is the aircraft's Checklists object taken at construction, and every change is
 * made on it directly. Each populate first removes any checklist that still matches the
 * CreateNewChecklist template. So a new checklist, which is added to the bundle before its editor
 * opens, disappears on return if it was left unedited.
 */
using System;
using System.Collections.Generic;
using Garvelix.Aviation;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.UI;
using Garvelix.PelroZo.Checklists;

namespace Garvelix.PelroZo.Planning
{
	/// <summary>
	/// A screen for editing checklists in an aircraft.
	/// </summary>
	internal class ChecklistBundleEditorScreen : SimpleTableViewController
	{
		private AircraftManager aircraftManager;
		private ChecklistBundle bundle;
		private Aircraft aircraft;


		public ChecklistBundleEditorScreen(AircraftManager aircraftManager, Aircraft aircraft)
		{
			this.aircraftManager = aircraftManager;
			this.aircraft = aircraft;
			this.bundle = aircraft.Checklists;

			Title = "Checklists for " + aircraft.Name;
			EmptyText = "There are not yet any checklists for this aircraft.";

			RightButton = new TableViewButton("New Checklist", OnNewChecklistClicked);
		}

        /// <summary>
        /// With an empty bundle, the user is offered generic checklists: yes adds five of them, and
        /// no opens a new blank checklist instead.
        /// </summary>
        private void OnNewChecklistClicked(object sender, EventArgs e)
        {
            if (bundle.Count == 0)
            {
				string message = "Would you like to populate this aircraft with some generic checklists that you can edit?";
				UserInterfaceServices.Instance.ShowYesNo(message,
					() => { PopulateGeneric(); },
					() => { LaunchNewChecklistEditor(); });
			}
			else
			{
				LaunchNewChecklistEditor();
			}
		}

		private void PopulateGeneric()
		{
			bundle.AddChecklist(Checklist.CreateGenericPreflightInspection());
			bundle.AddChecklist(Checklist.CreateGenericStart());
			bundle.AddChecklist(Checklist.CreateGenericCruise());
			bundle.AddChecklist(Checklist.CreateGenericArrival());
			bundle.AddChecklist(Checklist.CreateGenericEmergency());
			Populate();
		}

		/// <summary>
		/// The checklist joins the bundle before its editor is pushed, so edits land in the bundle.
		/// The pruning in PopulateCore drops it if it comes back unchanged.
		/// </summary>
		private void LaunchNewChecklistEditor()
		{
			var editor = CreateNewChecklist();
			bundle.AddChecklist(editor);
			UserInterfaceHelpers.PushOnStack(new ChecklistItemsEditorScreen(editor, bundle, aircraftManager));
		}

		public static Checklist CreateNewChecklist()
		{
			var checklist = new Checklist("New Checklist", ChecklistFlightPhase.Preflight);
			var section = new ChecklistSection("New Section");
			checklist.AddSection(section);
			section.AddItem(new ChecklistCheckItem("First Item", "Checked"));
			section.AddItem(new ChecklistCheckItem("Second Item", "Checked"));
			return checklist;
		}

		protected override TableViewItemSource PopulateCore()
		{
			var items = new System.Collections.Generic.List<TableViewCategory>();

			Checklist newChecklist = CreateNewChecklist();
			// Walking backwards keeps indices valid while matching checklists are removed.
			for (int i = this.bundle.Count - 1; i >= 0; i--)
				if (newChecklist.CompareTo(this.bundle[i]))
					this.bundle.RemoveChecklist(this.bundle[i]);

			List<TableViewItem> categoryItems;
			foreach (Checklist[] group in ChecklistHtmlOutput.GetChecklistGroups(this.bundle))
			{
				categoryItems = new List<TableViewItem>();
				foreach (Checklist checklist in group)
				{
					categoryItems.Add(new TableViewItem(checklist.Name) { Accessory = TableCellAccessory.RightArrow, Tag = checklist, AllowDelete = true });
					categoryItems[categoryItems.Count - 1].Clicked += this.OnChecklistClicked;
				}
				// Each category heading is the FlightPhase name of the first checklist in its
				// group.
				items.Add(new TableViewCategory(group[0].FlightPhase.ToString(), categoryItems));
			}

			return new TableViewItemSource(items);
		}

		private void OnChecklistClicked(object sender, EventArgs e)
		{
			TableViewItem item = (TableViewItem)sender;
			Checklist checklist = (Checklist)item.Tag;
			UserInterfaceHelpers.PushOnStack(new ChecklistItemsEditorScreen(checklist, this.bundle, this.aircraftManager));
        }

		/// <summary>
		/// The checklist is removed from the bundle and the table is rebuilt; the base handler
		/// isn't called.
		/// </summary>
		protected internal override void OnDeleteClicked(TableViewItem item)
		{
			Checklist checklist = (Checklist)item.Tag;
			this.bundle.RemoveChecklist(checklist);
			Populate();
		}
	}
}
