using System;
using System.Collections.Generic;

namespace Garvelix.PelroZo.UI
{
	/// <summary>
	/// An entry of the program's own menus (the start menu, the map context menu). An item with
	/// sub-items opens them as a submenu, raising BeforePopup first so it can bring them up to
	/// date; an item without raises Activate when chosen. MenuLooper shows the tree.
	/// </summary>
	internal class MenuItem
	{
		private List<MenuItem> subItems = new List<MenuItem>();

		public MenuItem()
		{
			this.Enabled = true;
		}

		public MenuItem(string text) : this()
		{
			this.Text = text;
		}

		public event EventHandler Activate;
		public event EventHandler BeforePopup;

		public string Text { get; set; }

		public bool Enabled { get; set; }

		public bool Checked { get; set; }

		public List<MenuItem> SubItems
		{
			get { return this.subItems; }
		}

		protected virtual void OnActivate(EventArgs e)
		{
			if (Activate != null)
				Activate(this, e);
		}

		protected internal virtual void OnBeforePopup(EventArgs e)
		{
			if (BeforePopup != null)
				BeforePopup(this, e);
		}

		/// <summary>
		/// Called by MenuLooper when the user chooses this item.
		/// </summary>
		internal void PerformActivate()
		{
			OnActivate(EventArgs.Empty);
		}
	}
}
