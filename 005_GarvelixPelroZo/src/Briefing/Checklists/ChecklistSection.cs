using System.Collections.Generic;

namespace Garvelix.PelroZo.Checklists
{
	/// <summary>
	/// A named run of items within a checklist, with optional text above and below. An
	/// auto-reset section clears its ticks as soon as its last item is ticked.
	/// </summary>
	public class ChecklistSection
	{
		private List<ChecklistItemBase> items = new List<ChecklistItemBase>();

		public ChecklistSection(string name)
		{
			this.Name = name;
		}

		public string Name { get; set; }

		public string HeaderText { get; set; }

		public string FooterText { get; set; }

		public bool AutoReset { get; set; }

		public IEnumerable<ChecklistItemBase> Items
		{
			get { return items; }
		}

		public int Count
		{
			get { return items.Count; }
		}

		/// <summary>
		/// Returns null for an index outside the section, so a stale path from the page is
		/// ignored.
		/// </summary>
		public ChecklistItemBase GetItem(int index)
		{
			if (index < 0 || index >= items.Count)
				return null;
			return items[index];
		}

		public int GetItemIndex(ChecklistItemBase item)
		{
			return items.IndexOf(item);
		}

		public bool Contains(ChecklistItemBase item)
		{
			return items.Contains(item);
		}

		public void AddItem(ChecklistItemBase item)
		{
			items.Add(item);
		}

		/// <summary>
		/// Inserts at the index, held within the section, so moving the first item up or the last
		/// item down leaves it where it is.
		/// </summary>
		public void AddItem(ChecklistItemBase item, int index)
		{
			items.Insert(System.Math.Max(0, System.Math.Min(index, items.Count)), item);
		}

		public void RemoveItem(ChecklistItemBase item)
		{
			items.Remove(item);
		}

		/// <summary>
		/// True when every check item is ticked; a section with no check items is complete.
		/// </summary>
		public bool IsCompleted()
		{
			foreach (ChecklistItemBase item in items)
			{
				ChecklistCheckItem check = item as ChecklistCheckItem;
				if (check != null && !check.Checked)
					return false;
			}
			return true;
		}

		public void Reset()
		{
			foreach (ChecklistItemBase item in items)
				item.Reset();
		}

		public ChecklistSection Clone()
		{
			ChecklistSection section = new ChecklistSection(this.Name) { HeaderText = this.HeaderText, FooterText = this.FooterText, AutoReset = this.AutoReset };
			foreach (ChecklistItemBase item in items)
				section.AddItem(item.Clone());
			return section;
		}

		/// <summary>
		/// True when the other section has the same name, texts and items, in the same order.
		/// </summary>
		public bool CompareTo(ChecklistSection other)
		{
			if (other == null || other.Name != this.Name || other.HeaderText != this.HeaderText || other.FooterText != this.FooterText
				|| other.AutoReset != this.AutoReset || other.Count != this.Count)
				return false;
			for (int i = 0; i < items.Count; i++)
			{
				if (!items[i].CompareTo(other.items[i]))
					return false;
			}
			return true;
		}
	}
}
