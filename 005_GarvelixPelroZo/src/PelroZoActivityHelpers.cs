using Android.OS;
using System;

namespace Garvelix.PelroZo
{
	/// <summary>Helper class that allows running on the UI thread.</summary>
	class SingleShotRunnable : Java.Lang.Object, Java.Lang.IRunnable
	{
		private Action action;

		/// <summary>
		/// The action runs once, when Run is called on whatever thread the runnable is posted to.
		/// </summary>
		public SingleShotRunnable(Action action)
		{
			this.action = action;
		}

		public void Run()
		{
			action();
			// Disposing releases the Java peer after the single run, so this instance must not be
			// posted or run again.
			Dispose();
		}
	}

	/// <summary>
	/// Enumeration specifying the modes of online/offline operation the application can work at.
	/// </summary>
	public enum OfflineModeSetting
	{
		/// <summary>Completely disables all online resources.</summary>
		Offline = 0,
		/// <summary>Enables online resources whilst planning a route, and no-where else.</summary>
		OnlinePlanning,
		/// <summary>Enables online resources everywhere online content can be consumed.</summary>
		OnlineEverywhere
	}
}
