namespace Garvelix.PelroZo.Checklists
{
	/// <summary>
	/// An entry of a checklist section. Check items are the only kind shown on the page; other
	/// kinds keep their place in the section.
	/// </summary>
	public abstract class ChecklistItemBase
	{
		/// <summary>
		/// Clears whatever the item holds from being worked through.
		/// </summary>
		public virtual void Reset()
		{
		}

		public abstract ChecklistItemBase Clone();

		/// <summary>
		/// True when the other item has the same content (not the same ticked state).
		/// </summary>
		public abstract bool CompareTo(ChecklistItemBase other);
	}
}
