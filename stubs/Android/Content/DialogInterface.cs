// Part of the stand-in for the Android platform (Mono.Android): the dialog interfaces of Android.Content.
using System;
using Android.Views;

namespace Android.Content
{
	public interface IDialogInterface
	{
		void Cancel();
		void Dismiss();
	}

	public interface IDialogInterfaceOnKeyListener
	{
		bool OnKey(IDialogInterface dialog, Keycode keyCode, KeyEvent e);
	}

	public class DialogClickEventArgs : EventArgs
	{
		public DialogClickEventArgs(int which)
		{
			Which = which;
		}

		public int Which { get; private set; }
	}
}
