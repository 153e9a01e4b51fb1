/*
 * Shows a table of Bluetooth peripherals found by a scanner and lets the user pick one. It then
 * opens a trial serial connection to that peripheral and collects incoming bytes for a one-second
 * window. After that it pushes CustomBluetoothDeviceScreen with the peripheral and those bytes.
 * All wiring of the trial connection goes through the AttemptingConnection setter, which attaches
 * and detaches handlers, owns the receive buffer, drives Busy and stops the timer. The scanner
 * lives only between OnAppeared and OnDisappearing, while the chosen peripheral outlasts a
 * disappearance so the connection is retried when the screen returns.
 */
using System;
using System.Collections.Generic;

using Garvelix.Aviation;
using Garvelix.PelroZo.IO.Devices.Transport;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.IO
{
	class BluetoothScanningScreen : SimpleTableViewController
	{
		private CustomDeviceOptions options;
		private BluetoothScanner scanner;
		/// <summary>
		/// Peripherals in discovery order; OnDiscoveredPeripheral keeps out a second entry with the
		/// same name and address.
		/// </summary>
		private List<BluetoothPeripheral> discoveredPeripherals;
		/// <summary>
		/// Exists only while a trial connection is attached: the setter creates it on attach and
		/// sets it to null on detach.
		/// </summary>
		private List<byte> receivedBytes;
		
		private BluetoothSerialDevice attemptingConnection;
		private BluetoothPeripheral attemptingConnectionPeripheral;
		private IndependentTimer receiveTimer;

		public BluetoothScanningScreen(CustomDeviceOptions options)
		{
			this.options = options;

			this.discoveredPeripherals = new List<BluetoothPeripheral>();
			Title = "Scanning for Devices";
		}

		protected override TableViewItemSource PopulateCore()
		{
			var categories = new List<TableViewCategory>();

			// While a trial connection is open the table is empty, so no second peripheral can be
			// picked.
			if (AttemptingConnection != null)
			{
				return new TableViewItemSource(categories);
			}

			if (discoveredPeripherals.Count > 0)
			{
				var items = new List<TableViewItem>();
				foreach (var peripheral in discoveredPeripherals)
				{
					// The peripheral rides in Tag so the click handler can recover it from the
					// sender.
					var item = new TableViewItem(peripheral.Name) { Accessory = TableCellAccessory.RightArrow, Tag = peripheral };
					items.Add(item);
					item.Clicked += OnDiscoveredPeripheralClicked;
				}
				categories.Add(new TableViewCategory(null, items) { Footer = "Select a device to connect to it." });
			}

			return new TableViewItemSource(categories);
		}

		private void OnDiscoveredPeripheralClicked(object sender, EventArgs e)
		{
			var peripheral = (BluetoothPeripheral)((TableViewItem)sender).Tag;
			if (peripheral == null)
				throw new ArgumentNullException("peripheral");

			// With no scanner the screen is not between OnAppeared and OnDisappearing, so the
			// click is ignored.
			if (scanner == null)
				return;

			foreach (var test in options.Devices)
			{
				// The transport key has the same "ble|" plus identifier form that
				// CustomBluetoothDeviceScreen writes, so a match means this peripheral is already
				// saved.
				if (test.Transport == ("ble|" + peripheral.GetIdentifier()))
				{
					var message = "This device is already configured under the name \"" + test.Name + "\".";
					UserInterfaceServices.Instance.ShowErrorMessage(message);
					return;
				}
			}

			// Scanning stops before the trial connection is assigned, and the peripheral is kept
			// afterwards so OnAppeared can reconnect to it.
			scanner.StopScanning();
			AttemptingConnection = new BluetoothSerialDevice();
			AttemptingConnection.Connect(peripheral.Address);

			attemptingConnectionPeripheral = peripheral;
		}

		private void OnAttemptingConnectionStatusChanged(object sender, EventArgs e)
		{
			// Status events are not handled inside the callback itself; the handling is queued
			// through Post.
			Post(() => OnMarshaledAttemptingConnectionStatusChanged(sender, e));
		}

		private void OnMarshaledAttemptingConnectionStatusChanged(object sender, EventArgs e)
		{
			// If the attempt was cleared before the posted call ran, there is nothing left to do.
			if (AttemptingConnection == null)
				return;

			if (AttemptingConnection.ConnectionStatus == BluetoothDeviceConnectionStatus.NotConnected)
			{
				// The error is read first because the setter closes and drops the connection.
				string lastConnectionError = AttemptingConnection.LastConnectionError;
				AttemptingConnection = null;
				attemptingConnectionPeripheral = null;
				if (!string.IsNullOrEmpty(lastConnectionError))
				{
					UserInterfaceServices.Instance.ShowErrorMessage(lastConnectionError);
				}
				return;
			}
			else if (AttemptingConnection.ConnectionStatus == BluetoothDeviceConnectionStatus.Connected)
			{
				// The timer is made once and restarted on each Connected status, giving one second
				// of received data before the tick.
				if (receiveTimer == null)
				{
					receiveTimer = new IndependentTimer(TimeSpan.FromSeconds(1), OnReceiveTimerTick);
				}
				receiveTimer.Start();
			}
		}

		private void OnReceiveTimerTick(object sender, EventArgs e)
		{
			// The bytes are copied before AttemptingConnection is cleared, because the setter sets
			// receivedBytes to null and stops the timer, so this work runs once per connection.
			var screen = new CustomBluetoothDeviceScreen(options, attemptingConnectionPeripheral, receivedBytes.ToArray());
			AttemptingConnection = null;

			UserInterfaceHelpers.PushOnStack(screen);

			// With the peripheral cleared, coming back to this screen restarts scanning instead of
			// reconnecting.
			attemptingConnectionPeripheral = null;
		}

		BluetoothSerialDevice AttemptingConnection
		{
			get
			{
				return attemptingConnection;
			}
			set
			{
				// Assigning the same instance does nothing, so the old connection is closed only
				// when it is really replaced or cleared.
				if (value != attemptingConnection)
				{
					if (attemptingConnection != null)
					{
						// Handlers are detached before Close, so status changes raised by closing
						// do not reach this screen.
						attemptingConnection.ConnectionStatusChanged -= OnAttemptingConnectionStatusChanged;
						attemptingConnection.BytesReceived = null;
						attemptingConnection.Close();
					}

					attemptingConnection = value;

					if (attemptingConnection != null)
					{
						attemptingConnection.ConnectionStatusChanged += OnAttemptingConnectionStatusChanged;
						attemptingConnection.BytesReceived = OnAttemptingConnectionBytesReceived;
					}

					// Busy stays set for the whole attempt and drops when the connection is
					// cleared.
					Busy = attemptingConnection != null;

					if (attemptingConnection != null)
					{
						this.receivedBytes = new List<byte>();
					}
					else
					{
						this.receivedBytes = null;

						if (receiveTimer != null)
						{
							receiveTimer.Stop();
						}
					}
				}
			}
		}

		private void OnAttemptingConnectionBytesReceived(byte[] bytes, int start, int length)
		{
			// Only the slice from start for length bytes is recorded.
			for (int i = start; i < start + length; i++)
			{
				this.receivedBytes.Add(bytes[i]);
			}
		}

		public override void OnAppearing()
		{
			base.OnAppearing();
			// Busy stays set until the first peripheral is discovered.
			Busy = true;
		}

		public override void OnAppeared()
		{
			base.OnAppeared();

			if (scanner == null)
			{
				scanner = new BluetoothScanner();
				scanner.DiscoveredPeripheral += OnDiscoveredPeripheral;
			}

			// A trial connection closed when the screen went away starts again.
			if (attemptingConnectionPeripheral != null)
			{
				AttemptingConnection = new BluetoothSerialDevice();
				AttemptingConnection.Connect(attemptingConnectionPeripheral.Address);
			}
			else if (scanner.CanStartScanning)
			{
				scanner.StartScanning();
			}
		}

		public override void OnDisappearing()
		{
			if (scanner != null)
			{
				scanner.StopScanning();
				scanner.DiscoveredPeripheral -= OnDiscoveredPeripheral;
				scanner = null;	// Because these things are created in OnAppeared and are heavyweight-ish.
			}
			// Clearing the connection closes it but leaves attemptingConnectionPeripheral set,
			// which is what lets OnAppeared reconnect.
			AttemptingConnection = null;
			base.OnDisappearing();
		}

		private void OnDiscoveredPeripheral(object sender, BluetoothPeripheralEventArgs e)
		{
			// The first discovery ends the busy state set in OnAppearing.
			if (Busy)
			{
				Busy = false;
			}

			foreach (var peripheral in discoveredPeripherals)
			{
				if ((peripheral.Name == e.Peripheral.Name) &&
					(peripheral.Address == e.Peripheral.Address))
				{
					// Already in the list - ignore this re-discovery.
					return;
				}
			}
			discoveredPeripherals.Add(e.Peripheral);
			// The table is rebuilt only when a new peripheral is added.
			Populate();
		}
	}
}
