using System;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Views;
using AndroidX.Core.View;

using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo
{
	/// <summary>
	/// The main activity, which SplashActivity starts once the software may start and charts
	/// exist. It builds the environment and the planning screen and shows the screen under the root
	/// navigation controller. Turning the device keeps the activity, so the environment is built
	/// once.
	/// </summary>
	[Activity (Label = "PelroZo", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
	internal class Activity1 : Activity, IOnApplyWindowInsetsListener
	{
		ConnectivityChangeReceiver connectivityChangeReceiver;
		BluetoothStateReceiver bluetoothStateReceiver;

		public AndroidInternetConnectionMonitor ConnectionMonitor { get; private set; }
		public ApplicationEnvironment Environment { get; private set; }
		public PlanningScreen MainScreen { get; private set; }
		public NavigationController NavigationController { get; private set; }

		/// <summary>
		/// Null until the main screen, which makes the map, exists.
		/// </summary>
		public AviationMapController MapController
		{
			get { return MainScreen == null ? null : MainScreen.MapController; }
		}

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			// Started on its own (a restored process, or by name), the activity also sets up the
			// storage that SplashActivity sets up before it.
			StorageServices.Initialize(this);
			// The warning sounds come with the package's assets, which StorageServices puts in PackagedResources.
			SoundService.SoundPath = StorageServices.Instance.PackagedResourcesPath;
			InitializeActivityServices();

			ConnectionMonitor = new AndroidInternetConnectionMonitor(this);
			Environment = new ApplicationEnvironment(ConnectionMonitor);
			// The route of the last session, saved every minute, is opened once the charts have loaded.
			Environment.AutoLoadRoute = StorageServices.Instance.AutoSaveFile;
			Environment.Go(this);
			IO.CloudStorageSyncManager.Initialize(Environment.InternetConnectivity);

			MainScreen = new PlanningScreen(this, Environment);
			NavigationController = new NavigationController(MainScreen);
			NavigationController.FireAppearing2(NavigationController);
			SetContentView(NavigationController);
			ViewCompat.SetOnApplyWindowInsetsListener(NavigationController, this);
			NavigationController.FireAppeared(NavigationController);

			connectivityChangeReceiver = new ConnectivityChangeReceiver(this);
			RegisterReceiver(connectivityChangeReceiver, new IntentFilter(ConnectivityManager.ConnectivityAction));
			bluetoothStateReceiver = new BluetoothStateReceiver(this);
			RegisterReceiver(bluetoothStateReceiver, new IntentFilter(BluetoothAdapter.ActionStateChanged));

			// The app is offline for the "setup" reason until the main screen exists; from here the
			// connection and the user's settings decide.
			Environment.Options.CommunicationOptions.ClearOfflineReason("setup");
			SetOfflineMode();
		}

		protected override void OnResume()
		{
			base.OnResume();
			// Another activity (the satellite map) points these at itself while it shows.
			InitializeActivityServices();
		}

		protected override void OnDestroy()
		{
			UnregisterReceiver(connectivityChangeReceiver);
			UnregisterReceiver(bluetoothStateReceiver);
			if (Program.ShowUpgradeUI)
			{
				UserInterfaceServices.Instance.OpenUrl("market://details?id=aero.pelrozo.pelrozoandroid");
			}
			base.OnDestroy();
		}

		/// <summary>
		/// The per-activity set-up, as NativeMapActivity.OnResume does it: the scaled rendering,
		/// messages, images and popups work on this activity.
		/// </summary>
		void InitializeActivityServices()
		{
			ScaledRendering.Initialize(this);
			UserInterfaceServices.Instance = new UserInterfaceServices(this);
			PelroZoGraphicResources.Initialize(this);
			UserInterfaceHelpers.Initialize(this);
		}

		/// <summary>
		/// Back closes a popover or modal screen first, then pops the screen pushed over the main
		/// screen, then goes back within the open tab; on the bare main screen it leaves the app.
		/// </summary>
		public override void OnBackPressed()
		{
			if (UserInterfaceHelpers.HandleBackButton())
			{
				return;
			}
			if (UserInterfaceHelpers.CurrentFloatingViewHost != null)
			{
				UserInterfaceHelpers.DismissPopovers();
				return;
			}
			if (NavigationController.NotifyChildBackUp() || MainScreen.HandleBackButton())
			{
				return;
			}
			base.OnBackPressed();
		}

		/// <summary>
		/// Called by ConnectivityChangeReceiver when the network changes: the internet usage
		/// manager takes the app offline or online again.
		/// </summary>
		public void SetOfflineMode()
		{
			ConnectionMonitor.NotifyConnectionAvailabilityChanged();
		}

		/// <summary>
		/// Keeps the content and popovers clear of the system bars and any display cut-out.
		/// </summary>
		public WindowInsetsCompat OnApplyWindowInsets(View v, WindowInsetsCompat insets)
		{
			AndroidX.Core.Graphics.Insets bars = insets.GetInsets(WindowInsetsCompat.Type.SystemBars() | WindowInsetsCompat.Type.DisplayCutout());
			v.SetPadding(bars.Left, bars.Top, bars.Right, bars.Bottom);
			return WindowInsetsCompat.Consumed;
		}

		/// <summary>
		/// After a log-out the welcome screen, with its disclaimer and login, starts the program
		/// again.
		/// </summary>
		public void ShowDisclaimerScreen()
		{
			StartActivity(typeof(SplashActivity));
			Finish();
		}

		/// <summary>
		/// The main screen's map view.
		/// </summary>
		public MapView Map
		{
			get { return MapController.MapView; }
		}

		public void ShowWarningMessage(string message)
		{
			UserInterfaceServices.Instance.ShowWarningMessage(message);
		}

		public void ShowInfoMessage(string message)
		{
			UserInterfaceServices.Instance.ShowMessage(message);
		}

		public void LaunchFeature(MajorFeature feature, object parameters)
		{
			MainScreen.LaunchFeature(feature, parameters);
		}

		public void LaunchAircraftManager(bool showImmediateCreate)
		{
			MainScreen.ShowAircraftManagement(showImmediateCreate);
		}

		public void ShowFlightPlanUI()
		{
			MainScreen.LaunchFileFlightplan();
		}

		public void LaunchFileGar()
		{
			MainScreen.LaunchFileGar();
		}

		/// <summary>
		/// The desktop status bar line (what lies under the pointer) is the activity's title here.
		/// </summary>
		public void SetStatusText(string text)
		{
			Title = text;
		}

		public void ClearStatusText()
		{
			Title = ApplicationEnvironment.ProductName;
		}

		/// <summary>
		/// The desktop shortcut menu at the position readout is the in-flight menu, opened in a
		/// popover at that point as the start button opens it.
		/// </summary>
		public void ShowShortcutMenu(View host, System.Drawing.Point location)
		{
			UserInterfaceHelpers.LaunchInPopup(new Navigation.NavigationMenu(Environment, MainScreen), host, new System.Drawing.RectangleF(location, System.Drawing.SizeF.Empty), true);
		}

		/// <summary>
		/// There is no main window to place the print centre over, so it opens in the middle of
		/// the screen.
		/// </summary>
		public void ConfigurePrintCentre(System.Windows.Forms.Form printCentre)
		{
			printCentre.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
		}

		/// <summary>
		/// Minimizing the desktop window is moving the task to the back; the activity has no other
		/// window states.
		/// </summary>
		public System.Windows.Forms.FormWindowState WindowState
		{
			set
			{
				if (value == System.Windows.Forms.FormWindowState.Minimized)
				{
					MoveTaskToBack(true);
				}
			}
		}

		/// <summary>
		/// Passes Bluetooth being turned off on to the connection monitor, which the open
		/// Bluetooth devices listen to.
		/// </summary>
		class BluetoothStateReceiver : BroadcastReceiver
		{
			Activity1 activity;

			public BluetoothStateReceiver(Activity1 activity)
			{
				this.activity = activity;
			}

			public override void OnReceive(Context context, Intent intent)
			{
				if (intent.GetIntExtra(BluetoothAdapter.ExtraState, BluetoothAdapter.Error) == (int)State.TurningOff)
				{
					activity.ConnectionMonitor.NotifyBluetoothTurningOff();
				}
			}
		}
	}
}
