/*
 * Runs the interactive connect to the external device. Go shows a cancellable progress dialog,
 * starts a connection with the configured key and then waits for status events. On Connected the
 * connection is handed to a new ButterflyConnectParser, and the GPS core is started with it. On
 * Disconnected the connection is closed and an error is shown, worded by whether the PIN stage was
 * reached. Status events arrive off the UI thread and are moved onto it before the dialog is
 * touched.
 */
using System;
using Android.App;
using Android.Content;
using Garvelix.Aviation;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.IO.PowerFlarm
{
	internal class PowerFlarmConnectShell
	{
		private ApplicationEnvironment environment;
		AlertDialog alert;
		/// <summary>
		/// Static, so the connection in progress is shared by every instance of this shell.
		/// </summary>
		private static ButterflyConnect connection;
		bool reachedAuthenticationPhase;
		public PowerFlarmConnectShell(ApplicationEnvironment environment)
		{
			this.environment = environment;
		}

		public void Go()
		{
			String message = LanguageStrings.StatusConnectingToExternalDevice;
			if (alert != null)
			{
				alert.Dispose();
			}
			alert = new AlertDialog.Builder(environment.Interface).Create();
			alert.SetTitle(ApplicationEnvironment.ProductName);
			alert.SetButton(LanguageStrings.ButtonCancel, OnCancelButtonClick);
			alert.SetMessage(message);
			alert.Show();

			connection = new ButterflyConnect();
			connection.ConnectionStatusChanged += OnConnectionStatusChanged;
			connection.Connect(environment.Options.ThirdPartyDeviceOptions.FlarmDeviceAirConnectKey);
		}

		void OnCancelButtonClick(object sender, EventArgs e)
		{
			CloseConnection();
		}

		/// <summary>
		/// Authenticating is only recorded here, so that a later Disconnected can be reported as a
		/// rejected PIN.
		/// </summary>
		void OnConnectionStatusChanged(object sender, EventArgs e)
		{
			if (connection.ConnectionStatus == ConnectionStatus.Connected)
			{
				environment.RunOnUIThread(delegate
					{
						ConnectionCompleted(true);
					});
			}
			else if (connection.ConnectionStatus == ConnectionStatus.Disconnected)
			{
				environment.RunOnUIThread(delegate
				{
					ConnectionCompleted(false);
				});
			}
			else if (connection.ConnectionStatus == ConnectionStatus.Authenticating)
			{
				reachedAuthenticationPhase = true;
			}
		}

		private void ConnectionCompleted(bool success)
		{
			// Null once a cancel or an earlier completion has finished with the connection, so a
			// completion queued afterwards does nothing.
			if (connection == null)
			{
				return;
			}
			var errorCode = connection.LastConnectionError;

			alert.Dismiss();
			if (success)
			{
				// Unsubscribing first keeps the parser's own disconnect handling from also setting
				// off this dialog flow.
				connection.ConnectionStatusChanged -= OnConnectionStatusChanged;
				ButterflyConnectParser parser = new ButterflyConnectParser(connection, environment.InFlightServices.OtherAircraftService, environment.InFlightServices.GroundstationMonitoring);
				PlanningShellFunctions.LaunchGpsCore(environment.InFlightServices, environment.Licensing.DeviceLogin, parser);
			}
			else
			{
				CloseConnection();
				string text;
				if (reachedAuthenticationPhase)
				{
					text = "The pincode supplied was rejected.";
				}
				else
				{
					text = "Failed to establish a connection with the Butterfly Connect unit.";
				}
				UserInterfaceServices.Instance.ShowErrorMessage(text);
			}
			connection = null;
		}

		private void CloseConnection()
		{
			if (connection != null)
			{
				connection.ConnectionStatusChanged -= OnConnectionStatusChanged;
				connection.HardDisconnect();
				connection = null;
			}
		}
	}
}
