// Part of the stand-in for the Android platform (Mono.Android): the Bluetooth adapter. No instance is
// ever handed out (BluetoothManager.Adapter is null), so the members only let the app compile; they
// find and connect nothing.
using System.Collections.Generic;

namespace Android.Bluetooth
{
	public sealed class BluetoothAdapter : Java.Lang.Object
	{
		public const string ActionRequestEnable = "android.bluetooth.adapter.action.REQUEST_ENABLE";
		public const string ActionStateChanged = "android.bluetooth.adapter.action.STATE_CHANGED";
		public const string ExtraState = "android.bluetooth.adapter.extra.STATE";
		public const int Error = int.MinValue;

		public interface ILeScanCallback
		{
			void OnLeScan(BluetoothDevice device, int rssi, byte[] scanRecord);
		}

		BluetoothAdapter()
		{
		}

		public bool IsEnabled
		{
			// Always false, unlike Android, where it reflects whether the radio is on.
			get { return false; }
		}

		public BluetoothDevice GetRemoteDevice(string address)
		{
			// Always null; Android returns a device object for any well-formed address and throws
			// on a malformed one.
			return null;
		}

		public bool StartLeScan(Java.Util.UUID[] serviceUuids, ILeScanCallback callback)
		{
			return false;
		}

		public void StopLeScan(ILeScanCallback callback)
		{
		}
	}

	public sealed class BluetoothDevice : Java.Lang.Object
	{
		BluetoothDevice()
		{
		}

		public string Address { get; private set; }

		public string Name { get; private set; }

		public BluetoothGatt ConnectGatt(Android.Content.Context context, bool autoConnect, BluetoothGattCallback callback)
		{
			// Always null; Android returns a connection object and reports progress through the
			// callback.
			return null;
		}

		public BluetoothGatt ConnectGatt(Android.Content.Context context, bool autoConnect, BluetoothGattCallback callback, BluetoothTransports transport)
		{
			return null;
		}
	}

	/// <summary>
	/// The callbacks a GATT connection reports through; with no device none of them is ever called.
	/// </summary>
	public abstract class BluetoothGattCallback : Java.Lang.Object
	{
		public virtual void OnConnectionStateChange(BluetoothGatt gatt, GattStatus status, ProfileState newState)
		{
		}

		public virtual void OnServicesDiscovered(BluetoothGatt gatt, GattStatus status)
		{
		}

		public virtual void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic)
		{
		}

		public virtual void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status)
		{
		}

		public virtual void OnMtuChanged(BluetoothGatt gatt, int mtu, GattStatus status)
		{
		}
	}

	public sealed class BluetoothGatt : Java.Lang.Object
	{
		BluetoothGatt()
		{
		}

		public IList<BluetoothGattService> Services
		{
			get { return new List<BluetoothGattService>(); }
		}

		public void Disconnect()
		{
		}

		public void Close()
		{
		}

		public bool DiscoverServices()
		{
			return false;
		}

		public bool RequestMtu(int mtu)
		{
			return false;
		}

		public bool SetCharacteristicNotification(BluetoothGattCharacteristic characteristic, bool enable)
		{
			return false;
		}

		public bool WriteCharacteristic(BluetoothGattCharacteristic characteristic)
		{
			return false;
		}

		public bool WriteDescriptor(BluetoothGattDescriptor descriptor)
		{
			return false;
		}
	}

	public sealed class BluetoothGattService : Java.Lang.Object
	{
		BluetoothGattService()
		{
		}

		public Java.Util.UUID Uuid { get; private set; }

		public IList<BluetoothGattCharacteristic> Characteristics
		{
			get { return new List<BluetoothGattCharacteristic>(); }
		}
	}

	public sealed class BluetoothGattCharacteristic : Java.Lang.Object
	{
		BluetoothGattCharacteristic()
		{
		}

		public Java.Util.UUID Uuid { get; private set; }

		public GattProperty Properties { get; private set; }

		public GattWriteType WriteType { get; set; }

		public BluetoothGattDescriptor GetDescriptor(Java.Util.UUID uuid)
		{
			return null;
		}

		[System.Obsolete]
		public bool SetValue(byte[] value)
		{
			return false;
		}

		/// <summary>The value last read or notified; with no device there is none.</summary>
		public byte[] GetValue()
		{
			return null;
		}
	}

	public sealed class BluetoothGattDescriptor : Java.Lang.Object
	{
		/// <summary>The value that switches notifications on in a Client Characteristic Configuration descriptor.</summary>
		public static IList<byte> EnableNotificationValue
		{
			get { return new byte[] { 0x01, 0x00 }; }
		}

		BluetoothGattDescriptor()
		{
		}

		public bool SetValue(byte[] value)
		{
			return false;
		}
	}
}
