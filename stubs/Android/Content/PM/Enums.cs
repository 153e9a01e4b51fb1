// Part of the stand-in for the Android platform (Mono.Android): the Android.Content.PM values the app uses.
using System;

namespace Android.Content.PM
{
	[Flags]
	public enum ConfigChanges
	{
		Orientation = 128,
		ScreenSize = 1024
	}

	public enum LaunchMode
	{
		Multiple = 0,
		SingleTop = 1,
		SingleTask = 2,
		SingleInstance = 3
	}

	[Flags]
	public enum ForegroundService
	{
		TypeLocation = 8
	}

	public enum Permission
	{
		Denied = -1,
		Granted = 0
	}
}
