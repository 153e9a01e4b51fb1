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

	[Flags]
	public enum PackageInfoFlags
	{
		Activities = 1
	}
}
