using Android.Bluetooth;

namespace Garvelix.PelroZo.IO.Devices.Transport
{
	/// <summary>
	/// A Bluetooth LE device found by a scan.
	/// </summary>
	class BluetoothPeripheral
	{
		public BluetoothDevice Device { get; set; }

		public string Name { get; set; }

		public string Details { get; set; }

		public string Address { get; set; }

		/// <summary>
		/// What a "ble|" transport descriptor holds to reach this device again: its address, as
		/// BluetoothSerialDevice.SerializationString gives it back.
		/// </summary>
		public string GetIdentifier()
		{
			return Address;
		}
	}
}
