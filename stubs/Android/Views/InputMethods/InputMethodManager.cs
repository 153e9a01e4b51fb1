// Part of the stand-in for the Android platform (Mono.Android): Android.Views.InputMethods. The launcher's
// keyboard is always there, so there is no soft keyboard to show or hide.
using System;
using Android.OS;

namespace Android.Views.InputMethods
{
	public enum ImeAction
	{
		Unspecified = 0,
		None = 1,
		Go = 2,
		Search = 3,
		Send = 4,
		Next = 5,
		Done = 6,
	}

	[Flags]
	public enum ShowFlags
	{
		Implicit = 1,
		Forced = 2,
	}

	[Flags]
	public enum HideSoftInputFlags
	{
		None = 0,
	}

	public sealed class InputMethodManager : Java.Lang.Object
	{
		InputMethodManager()
		{
		}

		public bool ShowSoftInput(View view, ShowFlags flags)
		{
			return false;
		}

		public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags)
		{
			return false;
		}
	}
}
