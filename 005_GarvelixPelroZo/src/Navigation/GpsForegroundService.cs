/*
 * Android foreground service that keeps location access alive while a GPS device connection is
 * open. On each start it shows an ongoing notification and becomes a foreground service. It then
 * stops itself at once if the application environment has no open GPS device, or otherwise waits
 * for the next device state change to stop.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using AndroidX.Core.App;

namespace Garvelix.PelroZo.Navigation
{
	[Service(ForegroundServiceType = ForegroundService.TypeLocation)]
	class GpsForegroundService : Service
	{
		ApplicationEnvironment environment;
		public static readonly int GPSFOREGROUNDSERVICE_ID = 1;

		public GpsForegroundService()
		{
		}

		public override void OnCreate()
		{
			base.OnCreate();
			// The environment comes from the current activity. Any other activity type throws,
			// with its type name as the message.
			var sd = UserInterfaceHelpers.CurrentActivity as Activity1;
			if (sd == null)
				throw new Exception(UserInterfaceHelpers.CurrentActivity.GetType().FullName);
			environment = sd.Environment;
		}

		public override IBinder OnBind(Intent intent)
		{
			// Only started, never bound.
			return null;
		}


		[return: GeneratedEnum]
		public override StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId)
		{
			// Android O and later need a notification channel. Both branches call StartForeground
			// before the device check, so the service reaches the foreground state even when it
			// stops straight away.
			if ((int)Build.VERSION.SdkInt >= (int)BuildVersionCodes.O)
				RegisterForegroundServiceO();
			else
				RegisterForegroundService();

			if (environment == null || !environment.InFlightServices.GpsServices.IsDeviceOpen)
			{
				// There's no more GPS connection supporting the service, so remove it.
				StopSelf();
			}
			else
			{
				environment.InFlightServices.GpsServices.DeviceStateChanged += OnDeviceStateChanged;
			}
			
			// NotSticky means the system will not recreate this service after killing it.
			return StartCommandResult.NotSticky;
		}

		private void OnDeviceStateChanged(object sender, EventArgs e)
		{
			// Any state change counts. The handler unsubscribes first so the environment no longer
			// holds this service once it stops.
			environment.InFlightServices.GpsServices.DeviceStateChanged -= OnDeviceStateChanged;
			StopSelf();
		}

		void RegisterForegroundServiceO()
		{
			// The channel is created on every start; CreateNotificationChannel accepts an existing
			// ID again.
			string NOTIFICATION_CHANNEL_ID = "aero.skydemon.android.id";

			NotificationChannel chan = new NotificationChannel(NOTIFICATION_CHANNEL_ID,
										 "GPS Service", NotificationImportance.High);

			NotificationManager manager = (NotificationManager)GetSystemService(Context.NotificationService);
			manager.CreateNotificationChannel(chan);

			Notification notification = new NotificationCompat.Builder(this, NOTIFICATION_CHANNEL_ID)
				.SetSmallIcon(ApplicationInfo.Icon)
				.SetOngoing(true)
				.SetContentTitle("SkyDemon")
				.SetContentText("Navigation Mode")
				.SetOngoing(true)
				.Build();

			StartForeground(GPSFOREGROUNDSERVICE_ID, notification);


		}

		void RegisterForegroundService()
		{
			Notification notification = new Notification.Builder(this)
				.SetSmallIcon(ApplicationInfo.Icon)
				.SetContentTitle("SkyDemon")
				.SetContentText("Navigation Mode")
				.SetOngoing(true)
				.Build();

			StartForeground(GPSFOREGROUNDSERVICE_ID, notification);
		}

		public override void OnDestroy()
		{
			base.OnDestroy();
		}
	}
}
