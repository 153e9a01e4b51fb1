/*
 * Manages a single Bluetooth LE GATT connection to one address and tracks its status for derived
 * device classes. Connect stores the address and starts a connection. Heartbeat is then meant to
 * be called repeatedly: it reconnects after a drop and times out a connection attempt that hangs.
 * Any error goes through NotifyConnectionError, which tears the link down but keeps the address,
 * so the next heartbeat retries. Close forgets the address and stops all of this. Derived classes
 * run the protocol-specific negotiation and receive GATT events through the virtual hooks.
 */
using System;

using Android.App;
using Android.OS;
using Android.Bluetooth;
using Android.Content;
using Android.Content.PM;
using System.Diagnostics;
using Garvelix.PelroZo.Briefing;

namespace Garvelix.PelroZo.IO.Devices.Transport
{
	abstract class BluetoothDeviceBase
	{
		AndroidInternetConnectionMonitor connectionMonitor;
		BluetoothAdapter bluetoothAdapter;
		string address;
		BluetoothDevice device;
		BluetoothGatt gatt;
		GattCallback gattCallback;

		public BluetoothDeviceBase()
		{
			// Without the expected activity type there is no monitor, so Bluetooth being turned
			// off is not reported for this instance.
			Activity1 activity = UserInterfaceHelpers.CurrentActivity as Activity1;
			if(activity == null)
				return;

			connectionMonitor = activity.ConnectionMonitor;
			connectionMonitor.BluetoothTurningOff += OnBluetoothTurningOff;
		}

		protected BluetoothGatt Gatt
		{
			get
			{
				return gatt;
			}
		}

		public string FriendlyConnectionStatus
		{
			get
			{
				// Negotiating is reported the same way as Connecting.
				switch(ConnectionStatus)
				{
					case BluetoothDeviceConnectionStatus.NotConnected:
						if(bluetoothAdapter == null)
							return "Bluetooth Not Available";
						return "Disconnected";
						
					case BluetoothDeviceConnectionStatus.Connecting:
					case BluetoothDeviceConnectionStatus.Negotiating:
						return "Connecting to Bluetooth Device";

					case BluetoothDeviceConnectionStatus.Connected:
						return "Waiting for Data";
				}

				if(bluetoothAdapter == null)
					return "Bluetooth Not Available";
				return "Disconnected";
			}
		}

		protected internal abstract void BeginConnectionNegotiation();

		protected internal virtual void OnDiscoveredServices(GattStatus status)
		{
		}

		protected internal virtual void OnCharacteristicChanged(BluetoothGattCharacteristic characteristic, byte[] bytes)
		{
		}

		protected internal virtual void OnCharacteristicWrite(BluetoothGattCharacteristic characteristic, GattStatus status)
		{
		}

		protected internal virtual void OnMtuChanged(int mtu, GattStatus status)
		{
		}

		/// <summary>
		/// Safe to call again, since a null address means it is already closed. Without an address,
		/// Heartbeat stops reconnecting.
		/// </summary>
		public void Close()
		{
			if(address == null)
				return;
				
			ForceCloseConnection();
			
			address = null;

			if(connectionMonitor != null)
				connectionMonitor.BluetoothTurningOff -= OnBluetoothTurningOff;
		}
		
		private void OnBluetoothTurningOff(object sender, EventArgs e)
		{
			if(device != null)
				NotifyConnectionError("Bluetooth was turned off.");
		}

		public void Connect(string address)
		{
			// Only one address per instance at a time; Close must come before connecting
			// elsewhere.
			if(this.address != null)
				throw new InvalidOperationException();
			if(address == null)
				throw new ArgumentNullException("address");

			this.address = address;

			if(bluetoothAdapter == null)
			{
				BluetoothManager bluetoothManager = (BluetoothManager)UserInterfaceHelpers.CurrentActivity.GetSystemService(Activity.BluetoothService);
				bluetoothAdapter = bluetoothManager.Adapter;
				// If the adapter is off, the system is asked to enable it, and EnsureConnection
				// returns without connecting. A later Heartbeat connects once Bluetooth is on.
				if(bluetoothAdapter != null && !bluetoothAdapter.IsEnabled)
				{
					Intent intent = new Intent(BluetoothAdapter.ActionRequestEnable);
					UserInterfaceHelpers.CurrentActivity.StartActivityForResult(intent, 99);
				}
			}

			EnsureConnection();
		}

		protected void NotifyConnectionSuccess()
		{
			LastConnectionError = null;
			UpdateConnectionStatus(BluetoothDeviceConnectionStatus.Connected);
		}

		internal void NotifyConnectionError(string error)
		{
			// The error is recorded before closing, so status listeners can read it when the
			// status changes to NotConnected.
			LastConnectionError = error;
			ForceCloseConnection();
		}

		private void EnsureConnection()
		{
			if(bluetoothAdapter == null || !bluetoothAdapter.IsEnabled)
				return;

			if(ConnectionStatus == BluetoothDeviceConnectionStatus.NotConnected)
			{
				InitiateDevicePeripheralConnection();
			}
			else
			{
				// Only the Connecting state is timed. For example, with no debugger, an attempt
				// still Connecting 11 s after its last status change is failed and closed, and the
				// next heartbeat starts a fresh attempt.
				int timeout = Debugger.IsAttached ? 30 : 10;
				if(ConnectionStatus == BluetoothDeviceConnectionStatus.Connecting)
					if(LastConnectionStatusChange < DateTime.UtcNow.AddSeconds(-timeout))
						NotifyConnectionError("Connection timed out.");
			}
		}

		private void InitiateDevicePeripheralConnection()
		{
			try
			{
				// An invalid address makes this throw. The exception is ignored and the status
				// stays NotConnected, so the next heartbeat tries again.
				device = bluetoothAdapter.GetRemoteDevice(address);
			}
			catch
			{
			}
			if(device == null)
				return;

			UpdateConnectionStatus(BluetoothDeviceConnectionStatus.Connecting);

			gattCallback = new GattCallback(this);

			// From Android 6.0 the LE transport is requested explicitly. Auto-connect is off in
			// both branches.
			if((int)Build.VERSION.SdkInt >= (int)BuildVersionCodes.M)
				gatt = device.ConnectGatt(UserInterfaceHelpers.CurrentActivity, false, gattCallback, BluetoothTransports.Le);
			else
				gatt = device.ConnectGatt(UserInterfaceHelpers.CurrentActivity, false, gattCallback);
		}

		private void ForceCloseConnection()
		{
			// Close the connection
			if(gattCallback != null)
			{
				// The callback is disassociated before the GATT is closed, and a new one is
				// created for each connection attempt.
				gattCallback.Disassociate();
				gattCallback = null;
			}
			if(gatt != null)
			{
				try
				{
					gatt.Disconnect();
					gatt.Close();
				}
				catch
				{
					// Close failures are swallowed in normal runs but rethrown under a debugger so
					// they can be seen.
					if(Debugger.IsAttached)
						throw;
				}
				gatt = null;
			}
			device = null;

			// Update status
			UpdateConnectionStatus(BluetoothDeviceConnectionStatus.NotConnected);
		}
		
		public virtual void Heartbeat()
		{
			EnsureConnection();
		}

		/// <summary>
		/// Fires only on a real change. Listeners run before LastConnectionStatusChange is updated,
		/// so they see the previous timestamp.
		/// </summary>
		internal void UpdateConnectionStatus(BluetoothDeviceConnectionStatus status)
		{
			if(status != ConnectionStatus)
			{
				ConnectionStatus = status;
				OnConnectionStatusChanged(EventArgs.Empty);
				LastConnectionStatusChange = DateTime.UtcNow;
			}
		}

		public event EventHandler ConnectionStatusChanged;

		protected virtual void OnConnectionStatusChanged(EventArgs e)
		{
			if(ConnectionStatusChanged != null)
				ConnectionStatusChanged(this, e);
		}

		public BluetoothDeviceConnectionStatus ConnectionStatus { get; private set; }
		public DateTime LastConnectionStatusChange { get; private set; }
		public string LastConnectionError { get; private set; }

		public string Address
		{
			get
			{
				return address;
			}
		}
	}
}
