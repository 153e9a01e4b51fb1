using System.Windows.Forms;

namespace Garvelix.PelroZo.Planning
{
	/// <summary>
	/// A list view row that fills its cells from the object it shows: Refresh asks the row for
	/// its column texts again, which it gives through SetColumnText.
	/// </summary>
	internal abstract class DataListViewItem : ListViewItem
	{
		/// <summary>
		/// Rebuilds the cells from the row's object.
		/// </summary>
		public void Refresh()
		{
			CreateSubItems();
		}

		protected abstract void CreateSubItems();

		/// <summary>
		/// The first text is the row's own, each further one a cell of the next column.
		/// </summary>
		protected void SetColumnText(params string[] texts)
		{
			SubItems.Clear();
			Text = texts.Length != 0 ? texts[0] : string.Empty;
			for (int i = 1; i < texts.Length; i++)
			{
				SubItems.Add(texts[i]);
			}
		}
	}
}
