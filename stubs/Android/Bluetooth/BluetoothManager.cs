// Part of the stand-in for the Android platform (Mono.Android): the Bluetooth service. This host has
// no Bluetooth, so the manager has no adapter, as on an Android device without Bluetooth.
namespace Android.Bluetooth
{
	public sealed class BluetoothManager : Java.Lang.Object
	{
		internal BluetoothManager()
		{
		}

		/// <summary>Always null: there is no Bluetooth adapter.</summary>
		public BluetoothAdapter Adapter
		{
			get { return null; }
		}
	}
}
