/*
 * Wraps one checklist as a list row; CreateSubItems sets the checklist's name as the row's only
 * column, and Checklist returns the wrapped object.
 */
using Garvelix.Aviation;
using Garvelix.PelroZo.Checklists;

namespace Garvelix.PelroZo.Planning
{
	class ChecklistGridRow : DataListViewItem
	{
		private Checklist checklist;

		public ChecklistGridRow(Checklist checklist)
		{
			this.checklist = checklist;
			Refresh();
		}

		public Checklist Checklist
		{
			get { return checklist; }
		}

		protected override void CreateSubItems()
		{
			SetColumnText(new string[] { checklist.Name });
		}
	}
}
