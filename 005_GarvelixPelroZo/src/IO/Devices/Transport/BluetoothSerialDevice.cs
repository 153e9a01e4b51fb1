/*
 * Serial-style byte stream transport over a Bluetooth LE GATT characteristic with notifications,
 * built on the base connection manager. Negotiation is a chain of callbacks: request an MTU, then
 * discover services once the MTU reply arrives, then find the serial service and characteristic,
 * check their properties and enable notifications. Only after all of that is the link marked
 * Connected. Incoming notifications are passed to BytesReceived. Outgoing packets are written one
 * at a time, each further packet waiting in a queue until the previous write is confirmed. An
 * optional watchdog drops the link when data stops arriving.
 */
using System;


using System.Collections.Generic;

using Android.Bluetooth;
using System.Linq;

namespace Garvelix.PelroZo.IO.Devices.Transport
{
	class BluetoothSerialDevice : BluetoothDeviceBase, IDeviceTransport
	{
		BluetoothGattCharacteristic serialPortCharacteristic;

		DateTime lastDataReceived;

		/// <summary>
		/// Guarded by sendSync together with sendInProgress, because sends and write confirmations
		/// can arrive on different threads.
		/// </summary>
		Queue<byte[]> pendingPackets;
		bool sendInProgress;
		object sendSync = new object();

		public BluetoothSerialDevice()
		{
			pendingPackets = new Queue<byte[]>();
		}

		public BytesReceived BytesReceived
		{
			get;
			set;
		}

		public string SerializationString
		{
			get
			{
				return Address;
			}
		}

		public bool IsConnected
		{
			get
			{
				return ConnectionStatus == BluetoothDeviceConnectionStatus.Connected;
			}
		}

		protected override void OnConnectionStatusChanged(EventArgs e)
		{
			// We set this to an empty value so that we don't check for regular data updates until a new connection has been established.
			lastDataReceived = DateTime.MinValue;
			
			base.OnConnectionStatusChanged(e);
		}

		public bool EnsureDataReceivedRegularly { get; set; }

		public override void Heartbeat()
		{
			base.Heartbeat();
			
			// Example: with the watchdog on, data last at t and a heartbeat at t+11 s, the link is
			// dropped and the base class reconnects later.
			if(ConnectionStatus == BluetoothDeviceConnectionStatus.Connected && EnsureDataReceivedRegularly)
				if(lastDataReceived != DateTime.MinValue && DateTime.UtcNow > lastDataReceived.AddSeconds(10))
					NotifyConnectionError("No data received for 10 seconds.");
		}

		protected internal override void BeginConnectionNegotiation()
		{
			lock(sendSync)
			{
				// Resets the send state left from an earlier link, where an error could have left
				// sendInProgress true with packets still queued.
				sendInProgress = false;
				pendingPackets.Clear();
			}

			// Negotiation continues in OnMtuChanged once the device replies.
			if (!Gatt.RequestMtu(256))
			{
				NotifyConnectionError("Failed to set MTU.");
				return;
			}
		}

		protected internal override void OnMtuChanged(int mtu, GattStatus status)
		{
			// The granted MTU and its status are not checked; service discovery proceeds either
			// way.
			if(!Gatt.DiscoverServices())
			{
				NotifyConnectionError("Failed to discover services.");
				return;
			}
		}

		protected internal override void OnDiscoveredServices(GattStatus status)
		{
			if(status != GattStatus.Success)
			{
				NotifyConnectionError("Service discovery failed.");
				return;
			}

			BluetoothGattService serialPortService = null;
			Java.Util.UUID guid = Java.Util.UUID.FromString("0000ffe0-0000-1000-8000-00805f9b34fb");
			// If several services match, the last one wins.
			foreach(BluetoothGattService service in Gatt.Services)
			{
				if(StringComparer.InvariantCultureIgnoreCase.Compare(service.Uuid.ToString(), guid.ToString()) == 0)
					serialPortService = service;
			}
			if(serialPortService == null)
			{
				NotifyConnectionError("No serial port service found.");
				return;
			}

			guid = Java.Util.UUID.FromString("0000ffe1-0000-1000-8000-00805f9b34fb");

			foreach(BluetoothGattCharacteristic characteristic in serialPortService.Characteristics)
			{
				if(StringComparer.InvariantCultureIgnoreCase.Compare(characteristic.Uuid.ToString(), guid.ToString()) == 0)
					serialPortCharacteristic = characteristic;
			}
			if(serialPortCharacteristic == null)
			{
				NotifyConnectionError("No serial port characteristic found.");
				return;
			}

			// Write-with-response is used when available, since its confirmation drives the send
			// queue through OnCharacteristicWrite.
			bool writeWithResponse = (serialPortCharacteristic.Properties & GattProperty.Write) == GattProperty.Write;
			bool writeWithoutResponse = (serialPortCharacteristic.Properties & GattProperty.WriteNoResponse) == GattProperty.WriteNoResponse;
			// The characteristic must support notify and at least one kind of write; otherwise the
			// connection is failed.
			if(!(((int)serialPortCharacteristic.Properties & (int)GattProperty.Notify) == (int)GattProperty.Notify
			&& (writeWithResponse || writeWithoutResponse)))
			{
				NotifyConnectionError("Serial port characteristic does not have the correct properties.");
				return;
			}

			serialPortCharacteristic.WriteType = writeWithResponse ? GattWriteType.Default : GattWriteType.NoResponse;

			if(!Gatt.SetCharacteristicNotification(serialPortCharacteristic, true))
			{
				NotifyConnectionError("Failed to subscribe to updates from the characteristic.");
				return;
			}

			BluetoothGattDescriptor descriptor = serialPortCharacteristic.GetDescriptor(Java.Util.UUID.FromString("00002902-0000-1000-8000-00805f9b34fb"));

			byte[] bytes = new byte[BluetoothGattDescriptor.EnableNotificationValue.Count];
			BluetoothGattDescriptor.EnableNotificationValue.CopyTo(bytes, 0);
			descriptor.SetValue(bytes);
			// Enables notifications on the device side. The result of this write is not awaited
			// before the link is reported as connected.
			Gatt.WriteDescriptor(descriptor);

			NotifyConnectionSuccess();
		}

		protected internal override void OnCharacteristicChanged(BluetoothGattCharacteristic characteristic, byte[] bytes)
		{
			base.OnCharacteristicChanged(characteristic, bytes);
			
			if(characteristic != serialPortCharacteristic)
				return;

			if(BytesReceived != null)
				BytesReceived(bytes, 0, bytes.Length);

			lastDataReceived = DateTime.UtcNow;
		}

		public void SendBytes(byte[] bytes, int start, int length)
		{
			if(Gatt == null || ConnectionStatus != BluetoothDeviceConnectionStatus.Connected)
				throw new InvalidOperationException();

			// Only whole arrays are accepted, because the array itself is queued and written.
			if(start != 0 || length != bytes.Length)
				throw new NotSupportedException();

			lock(sendSync)
			{
				if(sendInProgress)
				{
					// Queued as the same array reference, not a copy.
					pendingPackets.Enqueue(bytes);
				}
				else
				{
					sendInProgress = true;
					SendBytesCore(bytes);
				}
			}
		}

		void SendBytesCore(byte[] bytes)
		{
			try
			{
				#pragma warning disable 612
				serialPortCharacteristic.SetValue(bytes);
				#pragma warning restore 612
				// A failed write closes the connection; sendInProgress is then cleared by the next
				// BeginConnectionNegotiation.
				if(!Gatt.WriteCharacteristic(serialPortCharacteristic))
					NotifyConnectionError("Error During Send");
			}
			catch
			{
				NotifyConnectionError("Error During Send");
			}
		}

		protected internal override void OnCharacteristicWrite(BluetoothGattCharacteristic characteristic, GattStatus status)
		{
			base.OnCharacteristicWrite(characteristic, status);
			
			if(characteristic != serialPortCharacteristic)
				return;

			lock(sendSync)
			{
				// Each write confirmation starts the next queued packet, so at most one write is
				// in flight.
				if(pendingPackets.Count != 0)
				{
					SendBytesCore(pendingPackets.Dequeue());
				}
				else
				{
					sendInProgress = false;
				}
			}
		}

		public void SendString(string s)
		{
			// UTF-8 encoded and sent as one packet through the same queue.
			byte[] bytes = System.Text.Encoding.UTF8.GetBytes(s);
			SendBytes(bytes, 0, bytes.Length);
		}
	}
}
