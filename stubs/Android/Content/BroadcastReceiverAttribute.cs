// Part of the stand-in for the Android platform (Mono.Android): the [BroadcastReceiver] manifest attribute.
using System;

namespace Android.Content
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
	public sealed class BroadcastReceiverAttribute : Attribute
	{
		public string Name { get; set; }
		public bool Enabled { get; set; }
		public bool Exported { get; set; }
	}
}
