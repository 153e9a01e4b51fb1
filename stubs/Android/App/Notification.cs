// Part of the stand-in for the Android platform (Mono.Android): notifications. The host has no
// notification shade, so a notification is built and shown nowhere.
namespace Android.App
{
	public sealed class Notification : Java.Lang.Object
	{
		Notification()
		{
		}

		public sealed class Builder : Java.Lang.Object
		{
			public Builder(Android.Content.Context context)
			{
			}

			public Builder SetContentTitle(string title)
			{
				return this;
			}

			public Builder SetContentText(string text)
			{
				return this;
			}

			public Builder SetOngoing(bool ongoing)
			{
				return this;
			}

			public Builder SetSmallIcon(int icon)
			{
				return this;
			}

			public Notification Build()
			{
				return new Notification();
			}
		}
	}

	public sealed class NotificationChannel : Java.Lang.Object
	{
		public NotificationChannel(string id, string name, NotificationImportance importance)
		{
		}
	}

	public enum NotificationImportance
	{
		High = 4
	}

	public sealed class NotificationManager : Java.Lang.Object
	{
		internal NotificationManager()
		{
		}

		public void CreateNotificationChannel(NotificationChannel channel)
		{
		}
	}
}
