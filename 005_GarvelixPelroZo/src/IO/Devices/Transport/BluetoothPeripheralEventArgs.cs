/*
 * Event data that carries one Bluetooth LE peripheral found by a scan.
 */
using System;

namespace Garvelix.PelroZo.IO.Devices.Transport
{
	class BluetoothPeripheralEventArgs : EventArgs
	{
		public BluetoothPeripheral Peripheral { get; set; }
	}
}
