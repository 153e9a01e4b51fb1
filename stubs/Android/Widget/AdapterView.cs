// Part of the stand-in for the Android platform (Mono.Android): the item-click arguments of
// Android.Widget.AdapterView, which the app's table source takes.
using System;
using Android.Views;

namespace Android.Widget
{
	public abstract class AdapterView : ViewGroup
	{
		public class ItemClickEventArgs : EventArgs
		{
			public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
			{
				Parent = parent;
				View = view;
				Position = position;
				Id = id;
			}

			public AdapterView Parent { get; private set; }
			public View View { get; private set; }
			public int Position { get; private set; }
			public long Id { get; private set; }
		}

		AdapterView(Content.Context context) : base(context)
		{
		}
	}
}
