// Part of the stand-in for the Android platform (Mono.Android): Android.Content.Context. System services
// are made on first request, one per context, from the stand-in's own classes.
using System;
using System.Collections.Generic;
using Android.OS;

namespace Android.Content
{
	public abstract partial class Context : Java.Lang.Object
	{
		public const string BluetoothService = "bluetooth";
		public const string ConnectivityService = "connectivity";
		public const string InputMethodService = "input_method";
		public const string LayoutInflaterService = "layout_inflater";
		public const string LocationService = "location";
		public const string NotificationService = "notification";
		public const string PrintService = "print";
		public const string SensorService = "sensor";

		static readonly Dictionary<string, string> serviceTypes = new Dictionary<string, string>
		{
			{ BluetoothService, "Android.Bluetooth.BluetoothManager" },
			{ ConnectivityService, "Android.Net.ConnectivityManager" },
			{ InputMethodService, "Android.Views.InputMethods.InputMethodManager" },
			{ LayoutInflaterService, "Android.Views.LayoutInflater" },
			{ LocationService, "Android.Locations.LocationManager" },
			{ NotificationService, "Android.App.NotificationManager" },
			{ PrintService, "Android.Print.PrintManager" },
			{ SensorService, "Android.Hardware.SensorManager" },
		};

		readonly Dictionary<string, Java.Lang.Object> services = new Dictionary<string, Java.Lang.Object>();

		public Looper MainLooper { get { return Looper.MainLooper; } }

		public Android.Content.Res.Resources Resources { get; } = new Android.Content.Res.Resources();

		public Android.Content.PM.PackageManager PackageManager { get; } = new Android.Content.PM.PackageManager();

		public Android.Content.PM.ApplicationInfo ApplicationInfo { get; } = new Android.Content.PM.ApplicationInfo();

		/// <summary>The app's private files folder: on this host, under the user's local application data,
		/// in a folder named after the app's package.</summary>
		public Java.IO.File FilesDir
		{
			get
			{
				string dir = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "aero.pelrozo.pelrozoandroid", "files");
				System.IO.Directory.CreateDirectory(dir);
				return new Java.IO.File(null, dir);
			}
		}

		public virtual Java.Lang.Object GetSystemService(string name)
		{
			Java.Lang.Object service;
			if (services.TryGetValue(name, out service))
				return service;
			string typeName;
			if (!serviceTypes.TryGetValue(name, out typeName))
				return null;
			// A listed service whose class this assembly lacks gives null, where Android returns
			// the real manager.
			Type type = typeof(Context).Assembly.GetType(typeName);
			if (type == null)
				return null;
			var withContext = type.GetConstructor(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new[] { typeof(Context) }, null);
			service = withContext != null
				? (Java.Lang.Object)withContext.Invoke(new object[] { this })
				: (Java.Lang.Object)Activator.CreateInstance(type, true);
			services[name] = service;
			return service;
		}

		public virtual void StartActivity(Intent intent)
		{
			if (intent.Action == Intent.ActionChooser)
			{
				// Android's chooser lists the apps that can take the intent; this host has none.
				App.AlertDialog chooser = new App.AlertDialog.Builder(this).SetTitle(intent.GetStringExtra(Intent.ExtraTitle)).Create();
				chooser.SetMessage("No apps can perform this action.");
				chooser.Show();
				return;
			}
			// Only intents naming an activity class start anything; Android also resolves action
			// intents to any installed app that handles them.
			if (intent.ComponentType == null)
				throw new ActivityNotFoundException("No Activity found to handle " + intent);
			App.ActivityHost.Start(intent);
		}

		public void StartActivity(Type type)
		{
			StartActivity(new Intent(this, type));
		}
	}

	public class ActivityNotFoundException : Exception
	{
		public ActivityNotFoundException()
		{
		}

		public ActivityNotFoundException(string message) : base(message)
		{
		}
	}
}
