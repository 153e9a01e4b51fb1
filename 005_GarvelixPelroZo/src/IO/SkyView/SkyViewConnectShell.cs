using Android.App;
using Garvelix.Aviation;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.Properties;
using System;
using Android.Content;

namespace Garvelix.PelroZo.IO.SkyView
{
	/// <summary>
	/// This class handles all the UI aspects of the SkyView Connect.
	/// All code is run on the UI thread.
	/// </summary>
	class SkyViewConnectShell
	{
		private ApplicationEnvironment environment;
		private AlertDialog alert;
		private SkyViewGps gps;
		private bool connected;

		/// <summary>
		/// Constructor.
		/// </summary>
		public SkyViewConnectShell(ApplicationEnvironment environment)
		{
			this.environment = environment;
		}

		/// <summary>
		/// Start the SkyView connection process.
		/// </summary>
		public void Go()
		{
			// Load alert message
			string bluetoothStartingUpText = LanguageStrings.StatusConnectingToExternalDevice;

			// Clear alert
			if (alert != null)
			{
				alert.Dispose();
			}

			// Display alert message
			alert = new AlertDialog.Builder(environment.Interface).Create();
			alert.SetTitle(ApplicationEnvironment.ProductName);
			// Cancel and dismissal share one handler; both may fire for the same close, which is
			// harmless because CloseConnection clears gps.
			alert.SetButton(LanguageStrings.ButtonCancel, this.OnDialogClosed);
			alert.DismissEvent += OnDialogClosed;
			alert.SetMessage(bluetoothStartingUpText);
			alert.Show();

			// Tell the device to start (and connect) to the SkyView GPS
			gps = new SkyViewGps();
			try
			{
				gps.Open();
				gps.ConnectedToDevice += OnConnectedToDevice;
			}
			catch (Exception e)
			{
				// Dismissing here runs OnDialogClosed, which closes the GPS that failed to open.
				alert.Dismiss();
				UserInterfaceServices.Instance.ShowErrorMessage(e.Message);
			}

		}

		/// <summary>
		/// Called when the device had been fully initialised and connected to the SkyView.
		/// </summary>
		private void OnConnectedToDevice(object sender, EventArgs e)
		{
			// Unsubscribe first so a repeated event cannot launch navigation twice.
			gps.ConnectedToDevice -= OnConnectedToDevice;

			// This event is fired on a different thread, so restore control to the UI thread.
			environment.RunOnUIThread(() => ConnectionCompleted());
		}

		/// <summary>
		/// Called when the user presses the cancel button on the initialisation dialog
		/// </summary>
		private void OnDialogClosed(object sender, EventArgs e)
		{
			// Dismissing the dialog after success also raises this handler, so it must leave the
			// connection open.
			if (connected)
				return;

			CloseConnection();
		}

		/// <summary>
		/// Connection completed successfully
		/// </summary>
		private void ConnectionCompleted()
		{
			// Set before Dismiss so the DismissEvent handler sees the link as established and does
			// not close the GPS being handed over.
			connected = true;
			alert.Dismiss();

			// Start GPS logging
			PlanningShellFunctions.LaunchGpsCore(environment.InFlightServices, environment.Licensing.DeviceLogin, gps);
			// Ownership of the GPS passes to the in-flight core; clearing the field keeps a later
			// cancel or retry from closing it.
			gps = null;
		}

		/// <summary>
		/// Close down the connection to the SkyView
		/// </summary>
		private void CloseConnection()
		{
			if (gps != null)
			{
				gps.ConnectedToDevice -= OnConnectedToDevice;
				gps.Close();
				gps = null;
			}
		}

	}
}
