// Part of the stand-in for the Android platform (Mono.Android): Android.Views.IMenu and IMenuItem, the items
// of a popup menu.
using System.Collections.Generic;

namespace Android.Views
{
	public interface IMenuItem
	{
	}

	public interface IMenu
	{
		IMenuItem Add(string title);
	}

	sealed class Menu : Java.Lang.Object, IMenu
	{
		internal readonly List<MenuItem> Items = new List<MenuItem>();

		public IMenuItem Add(string title)
		{
			var item = new MenuItem(title);
			Items.Add(item);
			return item;
		}
	}

	/// <summary>A menu item; its string is its title, as a Java menu item's toString is.</summary>
	sealed class MenuItem : Java.Lang.Object, IMenuItem
	{
		readonly string title;

		internal MenuItem(string title)
		{
			this.title = title;
		}

		public override string ToString()
		{
			return title;
		}
	}
}
