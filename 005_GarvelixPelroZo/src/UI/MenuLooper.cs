using System;
using System.Drawing;
using System.Windows.Forms;

namespace Garvelix.PelroZo.UI
{
	/// <summary>
	/// Shows a MenuItem tree as a popup menu of the owner and runs the message loop until the
	/// menu closes. Each menu raises its BeforePopup just before it opens, so its items are built
	/// then; choosing an item raises its Activate.
	/// </summary>
	internal class MenuLooper
	{
		private Control owner;

		public MenuLooper(Control owner)
		{
			this.owner = owner;
		}

		/// <summary>
		/// Opens the menu's sub-items at the screen point and returns once the menu has closed.
		/// </summary>
		public void StartPresentation(MenuItem menu, Point screenPoint)
		{
			bool closed = false;
			using (ContextMenuStrip strip = new ContextMenuStrip())
			{
				strip.Closed += delegate { closed = true; };
				menu.OnBeforePopup(EventArgs.Empty);
				AddItems(strip.Items, menu);
				strip.Show(this.owner, this.owner.PointToClient(screenPoint));
				while (!closed && !this.owner.IsDisposed)
				{
					Application.DoEvents();
					System.Threading.Thread.Sleep(10);
				}
			}
		}

		private static void AddItems(ToolStripItemCollection items, MenuItem menu)
		{
			foreach (MenuItem item in menu.SubItems)
			{
				if (item is MenuSeparator)
				{
					items.Add(new ToolStripSeparator());
					continue;
				}

				MenuItem menuItem = item;
				ToolStripMenuItem stripItem = new ToolStripMenuItem(item.Text);
				stripItem.Enabled = item.Enabled;
				stripItem.Checked = item.Checked;
				if (item.SubItems.Count != 0)
				{
					// A placeholder lets the item show as a submenu; it is rebuilt when it opens.
					stripItem.DropDownItems.Add(new ToolStripMenuItem());
					stripItem.DropDownOpening += delegate
					{
						menuItem.OnBeforePopup(EventArgs.Empty);
						stripItem.DropDownItems.Clear();
						AddItems(stripItem.DropDownItems, menuItem);
					};
				}
				else
				{
					stripItem.Click += delegate { menuItem.PerformActivate(); };
				}
				items.Add(stripItem);
			}
		}
	}
}
