using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.UI
{
	/// <summary>
	/// A scrolling list of SimpleListItems stacked top to bottom, each as tall as it measures at
	/// the list's width less the horizontal padding.
	/// </summary>
	internal class SimpleList : Control
	{
		private List<SimpleListItem> items = new List<SimpleListItem>();
		private List<Rectangle> itemBounds = new List<Rectangle>();
		private bool border = true;
		private int scrollOffset;

		public SimpleList()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
			BackColor = SystemColors.Window;
		}

		/// <summary>
		/// Gap between the list's edges and the items' content.
		/// </summary>
		public int HorizontalPadding
		{
			get { return ScaledRendering.ScaleInt(4); }
		}

		public bool Border
		{
			get { return border; }
			set
			{
				border = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Replaces the items and scrolls back to the top.
		/// </summary>
		public void SetItems(List<SimpleListItem> newItems)
		{
			foreach (var item in items)
				item.parent = null;
			items = new List<SimpleListItem>(newItems);
			foreach (var item in items)
				item.parent = this;
			scrollOffset = 0;
			Invalidate();
		}

		/// <summary>
		/// Measures every item at the current width; the bounds are kept for hit testing.
		/// </summary>
		private int LayoutItems(Graphics graphics)
		{
			itemBounds.Clear();
			int width = ClientRectangle.Width - HorizontalPadding * 2;
			int y = -scrollOffset;
			foreach (var item in items)
			{
				Size size = item.Measure(graphics, width);
				itemBounds.Add(new Rectangle(HorizontalPadding, y, width, size.Height));
				y += size.Height;
			}
			return y + scrollOffset;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			LayoutItems(e.Graphics);
			var context = new DrawingContext(e.Graphics);
			for (int i = 0; i < items.Count; i++)
			{
				if (itemBounds[i].Bottom < 0 || itemBounds[i].Top > ClientRectangle.Height)
					continue;
				items[i].DrawBackground(e.Graphics, itemBounds[i]);
				items[i].Draw(context, itemBounds[i]);
			}
			if (border)
				ControlPaint.DrawBorder(e.Graphics, ClientRectangle, SystemColors.ControlDark, ButtonBorderStyle.Solid);
		}

		/// <summary>
		/// The press goes to the item under it, by the bounds of the last paint.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			for (int i = 0; i < itemBounds.Count && i < items.Count; i++)
			{
				if (itemBounds[i].Contains(e.Location))
				{
					if (items[i].IsEnabled)
						items[i].ProcessMouseDown(e.Location);
					break;
				}
			}
		}

		/// <summary>
		/// Scrolls by the wheel, no further than the last item's bottom reaching the list's bottom.
		/// </summary>
		protected override void OnMouseWheel(MouseEventArgs e)
		{
			base.OnMouseWheel(e);
			int totalHeight;
			using (var graphics = CreateGraphics())
				totalHeight = LayoutItems(graphics);
			int maximum = Math.Max(0, totalHeight - ClientRectangle.Height);
			scrollOffset = Math.Min(Math.Max(scrollOffset - e.Delta / 4, 0), maximum);
			Invalidate();
		}
	}
}
