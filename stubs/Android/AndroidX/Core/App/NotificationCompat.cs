// Part of the stand-in for the AndroidX Core binding: NotificationCompat.Builder, making the same
// notifications as Android.App.Notification.Builder.
using Android.App;

namespace AndroidX.Core.App
{
	public static class NotificationCompat
	{
		public sealed class Builder : Java.Lang.Object
		{
			readonly Notification.Builder builder;

			public Builder(Android.Content.Context context, string channelId)
			{
				// channelId is dropped; the AndroidX Builder sets it as the notification's
				// channel.
				builder = new Notification.Builder(context);
			}

			public Builder SetContentTitle(string title)
			{
				builder.SetContentTitle(title);
				return this;
			}

			public Builder SetContentText(string text)
			{
				builder.SetContentText(text);
				return this;
			}

			public Builder SetOngoing(bool ongoing)
			{
				builder.SetOngoing(ongoing);
				return this;
			}

			public Builder SetSmallIcon(int icon)
			{
				builder.SetSmallIcon(icon);
				return this;
			}

			public Notification Build()
			{
				return builder.Build();
			}
		}
	}
}
