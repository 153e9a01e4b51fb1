using System;

using Android.Bluetooth;

namespace Garvelix.PelroZo.IO.Devices.Transport
{
	/// <summary>
	/// Passes the GATT events of one connection to the device that opened it. Once disassociated
	/// (when that connection is closed) late events from the old gatt are dropped.
	/// </summary>
	class GattCallback : BluetoothGattCallback
	{
		BluetoothDeviceBase device;
		object sync = new object();

		public GattCallback(BluetoothDeviceBase device)
		{
			this.device = device;
		}

		public void Disassociate()
		{
			lock(sync)
			{
				device = null;
			}
		}

		BluetoothDeviceBase Device
		{
			get
			{
				lock(sync)
				{
					return device;
				}
			}
		}

		public override void OnConnectionStateChange(BluetoothGatt gatt, GattStatus status, ProfileState newState)
		{
			BluetoothDeviceBase target = Device;
			if(target == null)
				return;

			// Connected: negotiation (MTU, services, subscription) takes over. A failed or lost
			// connection closes it, and the next heartbeat tries again.
			if(status == GattStatus.Success && newState == ProfileState.Connected)
			{
				target.UpdateConnectionStatus(BluetoothDeviceConnectionStatus.Negotiating);
				target.BeginConnectionNegotiation();
			}
			else if(newState == ProfileState.Disconnected)
			{
				target.NotifyConnectionError(status == GattStatus.Success ? "Disconnected." : "Connection failed.");
			}
		}

		public override void OnServicesDiscovered(BluetoothGatt gatt, GattStatus status)
		{
			BluetoothDeviceBase target = Device;
			if(target != null)
				target.OnDiscoveredServices(status);
		}

		public override void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic)
		{
			BluetoothDeviceBase target = Device;
			if(target != null)
				target.OnCharacteristicChanged(characteristic, characteristic.GetValue());
		}

		public override void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status)
		{
			BluetoothDeviceBase target = Device;
			if(target != null)
				target.OnCharacteristicWrite(characteristic, status);
		}

		public override void OnMtuChanged(BluetoothGatt gatt, int mtu, GattStatus status)
		{
			BluetoothDeviceBase target = Device;
			if(target != null)
				target.OnMtuChanged(mtu, status);
		}
	}
}
