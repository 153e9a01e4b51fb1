// Part of the stand-in for the Android platform (Mono.Android): Android.Widget.PopupMenu and PopupWindow,
// shown as panels next to their anchor view over the launcher's window.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;

namespace Android.Widget
{
	public class PopupMenu : Java.Lang.Object
	{
		public interface IOnMenuItemClickListener
		{
			bool OnMenuItemClick(IMenuItem item);
		}

		readonly Context context;
		readonly View anchor;
		readonly Menu menu = new Menu();
		IOnMenuItemClickListener listener;

		public PopupMenu(Context context, View anchor)
		{
			this.context = context;
			this.anchor = anchor;
		}

		public IMenu Menu { get { return menu; } }

		public void SetOnMenuItemClickListener(IOnMenuItemClickListener listener)
		{
			this.listener = listener;
		}

		public void Show()
		{
			var panel = new PopupPanel(context) { CanceledOnTouchOutside = true };
			var list = new LinearLayout(context) { Orientation = Orientation.Vertical };
			list.SetBackgroundColor(Color.White);
			foreach (MenuItem item in menu.Items)
			{
				var row = new TextView(context) { Text = item.ToString(), TextSize = 18, Clickable = true };
				row.SetPadding(16, 12, 16, 12);
				MenuItem clicked = item;
				row.Click += (sender, e) =>
				{
					panel.Dismiss();
					if (listener != null)
						listener.OnMenuItemClick(clicked);
				};
				list.AddView(row, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent));
			}
			panel.SetContentView(list);
			panel.ShowBelow(anchor, 0, 0, ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
		}
	}

	public class PopupWindow : Java.Lang.Object
	{
		readonly View contentView;
		readonly int width, height;
		PopupPanel panel;

		/// <summary>
		/// The focusable argument is dropped in this stub; Android's PopupWindow takes input focus
		/// when it is true.
		/// </summary>
		public PopupWindow(View contentView, int width, int height, bool focusable)
		{
			this.contentView = contentView;
			this.width = width;
			this.height = height;
		}

		public bool OutsideTouchable { get; set; }
		/// <summary>
		/// Only stored here and never read; in Android, a false value lets touches pass through the
		/// popup.
		/// </summary>
		public bool Touchable { get; set; }

		public void ShowAsDropDown(View anchor, int xoff, int yoff)
		{
			panel = new PopupPanel(anchor.Context) { CanceledOnTouchOutside = OutsideTouchable };
			panel.SetContentView(contentView);
			panel.ShowBelow(anchor, xoff, yoff, width, height);
		}

		public void Dismiss()
		{
			if (panel != null)
				panel.Dismiss();
			panel = null;
		}
	}

	/// <summary>A dialog placed below an anchor view rather than in the middle of the window.</summary>
	sealed class PopupPanel : Dialog
	{
		internal PopupPanel(Context context) : base(context)
		{
		}

		internal void ShowBelow(View anchor, int xoff, int yoff, int width, int height)
		{
			var location = new int[2];
			anchor.GetLocationOnScreen(location);
			Position = new System.Drawing.Point(location[0] + xoff, location[1] + anchor.Height + yoff);
			Window.SetLayout(width, height);
			Show();
		}
	}
}
