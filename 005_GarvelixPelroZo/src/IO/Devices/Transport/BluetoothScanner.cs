/*
 * Runs a Bluetooth LE scan filtered to a single service UUID and raises DiscoveredPeripheral once
 * for each new named device address. The set of seen addresses also acts as the "scanning" flag:
 * it exists only between StartScanning and StopScanning. Because of that, repeated starts or stops
 * do nothing, and scan results that arrive after stopping are ignored.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Widget;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.IO.Devices.Transport
{
	class BluetoothScanner : Java.Lang.Object, BluetoothAdapter.ILeScanCallback
	{
		public event EventHandler<BluetoothPeripheralEventArgs> DiscoveredPeripheral;

		BluetoothAdapter bluetoothAdapter;
		HashSet<string> discoveredAddresses;

		public BluetoothScanner()
		{
			BluetoothManager bluetoothManager = (BluetoothManager)UserInterfaceHelpers.CurrentActivity.GetSystemService(Activity.BluetoothService);
			bluetoothAdapter = bluetoothManager.Adapter;
		}

		/// <summary>
		/// A null adapter means the device has no Bluetooth; both start and stop throw in that
		/// case.
		/// </summary>
		public bool CanStartScanning
		{
			get
			{
				return bluetoothAdapter != null;
			}
		}

		public void StartScanning()
		{
			if(!CanStartScanning)
				throw new InvalidOperationException();

			if(discoveredAddresses != null)
				return;

			discoveredAddresses = new HashSet<string>();

			Java.Util.UUID[] sequoiaLeAudioGatt = new Java.Util.UUID[] { Java.Util.UUID.FromString("0000ffe0-0000-1000-8000-00805f9b34fb") };
			// The adapter reports matching devices through this object's OnLeScan.
			bluetoothAdapter.StartLeScan(sequoiaLeAudioGatt, this);		
		}

		public void OnLeScan(BluetoothDevice device, int rssi, byte[] scanRecord)
		{
			if(discoveredAddresses == null)
				return;
		
			if(discoveredAddresses.Contains(device.Address))
				return;

			// The address is recorded before the name check. A device first seen without a name is
			// therefore never reported during this scan, even if its name appears later.
			discoveredAddresses.Add(device.Address);

			// A null name skips the device, while an empty name is shown as "(no name)".
			if(device.Name == null)
				 return;

			BluetoothPeripheral peripheral = new BluetoothPeripheral()
			{
				Device = device,
				Name = !string.IsNullOrEmpty(device.Name) ? device.Name : "(no name)",
				Details = string.Empty,
				Address = device.Address
			};
				
			OnDiscoveredPeripheral(new BluetoothPeripheralEventArgs()
			{
				Peripheral = peripheral
			});
		}


		protected virtual void OnDiscoveredPeripheral(BluetoothPeripheralEventArgs e)
		{
			if(DiscoveredPeripheral != null)
				DiscoveredPeripheral(this, e);
		}

		public void StopScanning()
		{
			if(bluetoothAdapter == null)
				throw new InvalidOperationException();
			
			if(discoveredAddresses == null)
				return;

			bluetoothAdapter.StopLeScan(this);
			// Clearing the set lets the next StartScanning begin again with no remembered
			// addresses.
			discoveredAddresses = null;
		}
	}
}
