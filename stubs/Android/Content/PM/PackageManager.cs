// Part of the stand-in for the Android platform (Mono.Android): the package manager. No other app is
// installed on this host, so every package lookup fails as Android's does for a missing package.
using System;

namespace Android.Content.PM
{
	public class PackageManager : Java.Lang.Object
	{
		public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
		{
			throw new NameNotFoundException(packageName);
		}

		public class NameNotFoundException : Exception
		{
			public NameNotFoundException(string name) : base(name)
			{
			}
		}
	}

	public class PackageInfo : Java.Lang.Object
	{
	}

	/// <summary>The app's manifest entry; this host draws no launcher icon, so its resource id is 0.</summary>
	public class ApplicationInfo : Java.Lang.Object
	{
		public int Icon { get; }
	}

	[Flags]
	public enum PackageInfoFlags
	{
		Activities = 1
	}
}
