// Part of the stand-in for the Android platform (Mono.Android): broadcast receivers registered by an
// activity. This host sends no system broadcasts (network or Bluetooth changes), so a registered receiver
// is only kept until it is unregistered.
using System;
using System.Collections.Generic;

namespace Android.Content
{
	public class IntentFilter : Java.Lang.Object
	{
		public IntentFilter(string action)
		{
			Action = action;
		}

		internal string Action { get; private set; }
	}

	public abstract partial class Context
	{
		readonly Dictionary<BroadcastReceiver, IntentFilter> receivers = new Dictionary<BroadcastReceiver, IntentFilter>();

		public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
		{
			receivers[receiver] = filter;
			return null;
		}

		public void UnregisterReceiver(BroadcastReceiver receiver)
		{
			if (!receivers.Remove(receiver))
				throw new ArgumentException("Receiver not registered: " + receiver);
		}
	}
}
