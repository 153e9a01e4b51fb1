// Part of the stand-in for the Android platform (Mono.Android): Android.App.Service, the base of the
// app's foreground service. Nothing on this host runs services, so starting and stopping do nothing.
using Android.Content;
using Android.OS;

namespace Android.App
{
	public abstract class Service : Context
	{
		public virtual void OnCreate()
		{
		}

		public abstract IBinder OnBind(Intent intent);

		public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
		{
			return StartCommandResult.Sticky;
		}

		public virtual void OnDestroy()
		{
		}

		public void StartForeground(int id, Notification notification)
		{
		}

		public void StopSelf()
		{
		}
	}

	public enum StartCommandResult
	{
		NotSticky = 2,
		Sticky = 1
	}

	[System.Flags]
	public enum StartCommandFlags
	{
		Redelivery = 1,
		Retry = 2
	}
}
