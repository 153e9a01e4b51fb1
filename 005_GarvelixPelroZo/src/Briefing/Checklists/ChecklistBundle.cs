using System.Collections;
using System.Collections.Generic;

namespace Garvelix.PelroZo.Checklists
{
	/// <summary>
	/// The ordered checklists of one aircraft.
	/// </summary>
	public class ChecklistBundle : IEnumerable<Checklist>
	{
		private List<Checklist> checklists = new List<Checklist>();

		public int Count
		{
			get { return checklists.Count; }
		}

		public Checklist this[int index]
		{
			get { return checklists[index]; }
		}

		public int IndexOf(Checklist checklist)
		{
			return checklists.IndexOf(checklist);
		}

		public void AddChecklist(Checklist checklist)
		{
			checklists.Add(checklist);
		}

		/// <summary>
		/// Inserts at the index, held within the bundle.
		/// </summary>
		public void AddChecklist(Checklist checklist, int index)
		{
			checklists.Insert(System.Math.Max(0, System.Math.Min(index, checklists.Count)), checklist);
		}

		public void RemoveChecklist(Checklist checklist)
		{
			checklists.Remove(checklist);
		}

		public void Clear()
		{
			checklists.Clear();
		}

		/// <summary>
		/// Clears the ticks of every checklist.
		/// </summary>
		public void Reset()
		{
			foreach (Checklist checklist in checklists)
				checklist.Reset();
		}

		/// <summary>
		/// The first checklist with exactly this name, or null.
		/// </summary>
		public Checklist FindByName(string name)
		{
			return checklists.Find(c => c.Name == name);
		}

		public IEnumerator<Checklist> GetEnumerator()
		{
			return checklists.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
