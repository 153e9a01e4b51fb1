using System;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;

using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Planning
{
	/// <summary>
	/// Implements the communication protocol with a Skymap Transpacket device.
	/// </summary>
	internal class SkymapCommunicator
	{
		/// <summary>
		/// Indicates the progress has changed.
		/// </summary>
		public event EventHandler<SkymapProgressEventArgs> Progress;

		/// <summary>
		/// Raises the Progress event.
		/// </summary>
		/// <param name="e">The event arguments.</param>
		protected virtual void OnProgress(SkymapProgressEventArgs e)
		{
			// Copying the delegate to a local first would keep a handler removed on another thread
			// from causing a null call between the check and the call.
			if(Progress != null)
			{
				Progress(this, e);
			}
		}

		/// <summary>
		/// Creates a new instance.
		/// </summary>
		/// <param name="portName">The name of the COM port to use.</param>
		public SkymapCommunicator(string portName)
		{
			if(portName == null)
			{
				throw new ArgumentNullException("portName");
			}
			this.portName = portName;
			this.sync = new object();
		}

		/// <summary>
		/// Stores the name of the serial communication port to use.
		/// </summary>
		private string portName;

		/// <summary>
		/// Stores the serial port to use used for communication.
		/// </summary>
		private SerialPort port;

		/// <summary>
		/// Used for thread synchronization.
		/// </summary>
		private object sync;

		/// <summary>
		/// Transmits the flight plan with the given number to the Transpacket.
		/// </summary>
		/// <param name="number">The plan number.</param>
		/// <param name="journey">The plan to export.</param>
		/// <param name="waypointManager">The waypoint manager to resolve turningpoints with.</param>
		public void ExportFlightPlan(int number, Journey journey, WaypointManager waypointManager)
		{
			// After OpenPort has finished, the state is Idle only if the last packet was
			// acknowledged.
			if (this.state != SkymapCommunicationState.Idle)
			{
				throw new InvalidOperationException();
			}
			if(number < 1 || number > 99)
			{
				throw new ArgumentOutOfRangeException("number");
			}

			int index = 0;
			int miscWp = 1;
			foreach (Turningpoint t in journey.AllTurningpoints)
			{
				// Layout of the 32-byte waypoint record: plan number at offset 0, sequence index
				// at 4, name at 8 to 19, latitude at 20, longitude at 24. Bytes 28 to 31 stay
				// zero.
				byte[] packetData = new byte[32];
				Array.Copy(BitConverter.GetBytes(number), 0, packetData, 0, sizeof(uint));
				Array.Copy(BitConverter.GetBytes(index), 0, packetData, 4, sizeof(uint));
				Waypoint wp = waypointManager.ResolveOrFindCloseWaypoint(t.Position);
				string wpName;
				if (wp != null)
				{
					wpName = wp.Identifier;
					if (wpName.Length == 0)
					{
						wpName = wp.Name.Replace(" ", string.Empty);
					}
					// Names are capped at 9 characters, so at least 3 zero bytes always follow the
					// name within its 12-byte slot.
					if (wpName.Length > 9)
					{
						wpName = wpName.Substring(0, 9);
					}
				}
				else
				{
					// Turning points without a matching waypoint are named MISC1, MISC2 and so on,
					// counted separately for each export.
					wpName = "MISC" + (miscWp++).ToString();
				}
				// Characters outside ASCII are encoded as '?'.
				byte[] wpNameData = Encoding.ASCII.GetBytes(wpName);
				Array.Copy(wpNameData, 0, packetData, 8, wpNameData.Length);
				// Coordinates are sent in thousandths of an arc second. For example, 51.5 degrees
				// times 3600 times 1000 gives 185400000, which fits in an int.
				Array.Copy(BitConverter.GetBytes((int)Math.Round(t.Position.LatitudeInDegrees * 60.0f * 60.0f * 1000.0f)), 0, packetData, 20, sizeof(uint));
				Array.Copy(BitConverter.GetBytes((int)Math.Round(t.Position.LongitudeInDegrees * 60.0f * 60.0f * 1000.0f)), 0, packetData, 24, sizeof(uint));

				// Command 15 carries one waypoint. The first waypoint the device does not
				// acknowledge aborts the export, leaving earlier waypoints already sent.
				if(!this.SendPacket(new SkymapPacket(15, packetData)))
				{
					throw new InvalidOperationException("Transfer failed.");
				}
				index++;
			}

		}

		/// <summary>
		/// Closes the serial port connection to the device.
		/// 
		/// The serial port must have been opened with <see cref="OpenPort"/>.
		/// </summary>
		public void ClosePort()
		{
			if(port == null)
			{
				throw new InvalidOperationException();
			}
			try
			{
				port.DataReceived -= new SerialDataReceivedEventHandler(OnDataReceived);
				port.Close();
				// Resetting the state to Disconnected makes ExportFlightPlan reject calls until
				// the port is opened again.
				this.InitBuffers();
			}
			catch
			{
			}
			port = null;
		}

		/// <summary>
		/// Opens the serial port connection to the device.
		/// </summary>
		public void OpenPort()
		{
			if(port != null)
			{
				throw new InvalidOperationException();
			}
			this.InitBuffers();
			try
			{
				port = new SerialPort(
					this.portName,
					9600,
					Parity.None,
					8,
					StopBits.One);
				port.Open();
			}
			catch
			{
				// Clearing the field lets OpenPort be retried after a failed open.
				port = null;
				throw;
			}
			// The handler is attached after Open succeeds, and the state is set before the first
			// write, so replies are routed to the initializing check.
			port.DataReceived += new SerialDataReceivedEventHandler(OnDataReceived);
			try
			{
				state = SkymapCommunicationState.Initializing;
				// try initializing the communication several times
				for(int n = 0; n < 20; n++)
				{
					byte[] q = new byte[] { 0x80, 0x86, 0x98, 0x9e, 0xe0, 0xe6, 0xf8, 0xfe, };
					port.Write(q, 0, q.Length);
					Thread.Sleep(300);
					if(state == SkymapCommunicationState.Initialized)
					{
						break;
					}
				}
				if(state != SkymapCommunicationState.Initialized)
				{
					throw new InvalidOperationException("Unable to initiate communication with the device; timeout expired.");
				}

				// attempt opening with a much higher communication speed
				this.AttemptSpeedChange();

				if(!this.Authenticate())
				{
					throw new InvalidOperationException("Authenticaion failed.");
				}
			}
			catch
			{
				// Any failure after the port has opened closes it again, so port is non-null only
				// for an open, set-up connection.
				ClosePort();
				throw;
			}
		}

		/// <summary>
		/// Stores the CRC table for the CRC calculations.
		/// </summary>
		private static uint[] crc_table = new uint[256];

		/// <summary>
		/// Initializes the CRC table for the CRC calculations.
		/// </summary>
		static SkymapCommunicator()
		{
			for(int i=255; i >= 0; i--)
			{
				uint j;
				uint k = (uint)i << 24 ;
				j = 8; 
				do
				{ 
					// Table-driven, MSB-first CRC-32 using the polynomial 0x04C11DB7, with no bit
					// reflection. Entry i is the CRC of the single byte i placed in the top eight
					// bits.
					k = (k & 0x80000000) != 0 ? (k << 1) ^ 0x04c11db7 : (k << 1); 
				} 
				while (--j != 0); 
				crc_table[i] = k; 
			}
		}

		/// <summary>
		/// Calculates the CRC for the given data.
		/// </summary>
		/// <param name="buffer">The data to calculate the CRC for.</param>
		/// <returns>The CRC value.</returns>
		internal static uint CalculateCrc(byte[] buffer)
		{
			// The CRC starts at all ones and is inverted at the end. An empty buffer therefore
			// yields 0.
			uint crc		 = 0xffffffff;
			for(int n = 0; n < buffer.Length; n++)
			{
				crc = (crc << 8) ^ (crc_table[((crc >> 24) ^ buffer[n]) & 0xff]);
			}
			return ~crc;
		}

		/// <summary>
		/// Initializes the send/receive and progress member vars.
		/// </summary>
		private void InitBuffers()
		{
			this.state = SkymapCommunicationState.Disconnected;
			this.buffer = new byte[0];
		}

		/// <summary>
		/// Stores the data buffer to receive serial communication into.
		/// </summary>
		private byte[] buffer;

		/// <summary>
		/// Stores the memory for the current communication state.
		/// </summary>
		private SkymapCommunicationState state;

		/// <summary>
		/// Attempts to increase the transmission speed to 57.6 kbit/s.
		/// </summary>
		/// <returns><see langword="true"/> if the speed change succeeded, else <see langword="false"/>.</returns>
		private bool AttemptSpeedChange()
		{
			if (!this.SendPacket(new SkymapPacket(4, BitConverter.GetBytes(57600))))
			{
				return false;
			}
			// The local speed is switched only after the request has been acknowledged at 9600, so
			// the acknowledgement is still readable.
			port.BaudRate = 57600;
			return true;
		}

		/// <summary>
		/// Authenticates the user with the Transpacket.
		/// </summary>
		/// <returns><see langword="true"/> if the authentication succeeded, else <see langword="false"/>.</returns>
		private bool Authenticate()
		{
			if(!this.SendPacket(new SkymapPacket(5)))
			{
				return false;
			}
			SkymapPacket packet = this.GetPacket();
			if(packet.CommandID != 5)
			{
				return false;
			}
			uint keyParam = BitConverter.ToUInt32(packet.Data, 0);
			// Challenge response. The key is keyParam + ((keyParam / 1000) + 176)^2 + 215812,
			// using integer division and uint arithmetic that wraps. For example, 5000 gives 5 +
			// 176 = 181, 181^2 = 32761, and 5000 + 32761 + 215812 = 253573.
			uint keyValue = keyParam + ((uint)Math.Pow(((keyParam / 1000) + 176), 2) + 215812);
			byte[] keyValueData = BitConverter.GetBytes(keyValue);
			if(!this.SendPacket(new SkymapPacket(6, keyValueData)))
			{
				return false;
			}
			packet = this.GetPacket();
			if(packet.CommandID != 6)
			{
				return false;
			}
			uint replyKeyValue = BitConverter.ToUInt32(packet.Data, 0);
			// Authentication succeeds only when the device echoes back the key that was computed
			// here.
			return replyKeyValue == keyValue;
		}

		/// <summary>
		/// Reads a packet from the incoming data buffer.
		/// </summary>
		/// <returns>The packet.</returns>
		private SkymapPacket GetPacket()
		{
			// try the reception numerous times
			for(int n = 0; n < 10; n++)
			{
				// what we need is the header
				if(this.buffer.Length >= 2 + 4 + 4 + 4 && this.buffer[0] == '~' && this.buffer[1] == '~')
				{
					uint byteCount = BitConverter.ToUInt32(this.buffer, 2);
					if(this.buffer.Length >= byteCount + 2 + 4 + 4)
					{
						uint commandID = BitConverter.ToUInt32(this.buffer, 6);
						uint dataLen = byteCount - 4;
						byte[] data = null;
						if(dataLen != 0)
						{
							data = new byte[dataLen];
							Array.Copy(this.buffer, 10, data, 0, dataLen);
						}
						// Every received packet is acknowledged with 0x2A 0x00 once its bytes are
						// removed from the buffer.
						this.buffer = this.TrimBuffer(this.buffer, (int)(byteCount + 2 + 4 + 4));
						// send confirmation of each received packet
						this.SendPacketAcknowledgement(true);
						return new SkymapPacket((int)commandID, data);
					}
				}
				// wait 200ms for receiving, then try again
				lock(sync)
				{
					// The data handler pulses this monitor only while the state is Idle. In any
					// other state each wait runs the full 200 ms.
					Monitor.Wait(sync, 200);
				}
			}
			// After 10 waits, about 2 seconds, a packet with command 0 is returned, which no
			// caller accepts as valid.
			return new SkymapPacket(0);
		}

		/// <summary>
		/// Drops the specified number of bytes in the beginning of the given buffer.
		/// </summary>
		/// <param name="buffer">The buffer to drop bytes in.</param>
		/// <param name="chopOffBeginning">The number of bytes to drop.</param>
		/// <returns>A new array containing the remaining data in the buffer.</returns>
		private byte[] TrimBuffer(byte[] buffer, int chopOffBeginning)
		{
			byte[] newBuffer = new byte[buffer.Length - chopOffBeginning];
			Array.Copy(buffer, chopOffBeginning, newBuffer, 0, newBuffer.Length);
			return newBuffer;
		}

		/// <summary>
		/// Sends the specified packet to the device.
		/// </summary>
		/// <param name="skymapPacket">The packet to send.</param>
		/// <returns><see langword="true"/> if sending and acknowledgement succeeded, else <see langword="false"/>.</returns>
		private bool SendPacket(SkymapPacket skymapPacket)
		{
			int dataLen = (skymapPacket.Data == null ? 0 : skymapPacket.Data.Length);
			// Frame layout: "~~", a 4-byte count, a 4-byte command ID, the data, then a 4-byte
			// CRC. Multi-byte fields are written in BitConverter order, which is little-endian on
			// x86.
			byte[] packet = new byte[2 + 4 + 4 + dataLen + 4];
			packet[0] = (byte)'~';
			packet[1] = (byte)'~';
			// The count covers the command ID plus the data but not the CRC. A packet with no data
			// has a count of 4.
			byte[] byteCount = BitConverter.GetBytes(dataLen + 4);
			Array.Copy(byteCount, 0, packet, 2, byteCount.Length);
			byte[] commandID = BitConverter.GetBytes(skymapPacket.CommandID);
			Array.Copy(commandID, 0, packet, 6, commandID.Length);
			if(dataLen != 0)
			{
				Array.Copy(skymapPacket.Data, 0, packet, 10, skymapPacket.Data.Length);
			}
			byte[] crc = BitConverter.GetBytes(skymapPacket.CalculateCrc());
			Array.Copy(crc, 0, packet, 10 + dataLen, crc.Length);

			// send it repeatedly until a response arrives
			for(int n = 0; n < 20; n++)
			{
				this.state = SkymapCommunicationState.SendingPacket;
				this.port.Write(packet, 0, packet.Length);
				Thread.Sleep(50);
				if(this.state != SkymapCommunicationState.SendingPacket)
				{
					break;
				}
			}
			// Only a 0x2A 0x00 reply sets Idle. A reply of 0x2A followed by any other byte sets
			// Failed, and silence leaves SendingPacket; both return false.
			return (this.state == SkymapCommunicationState.Idle);
		}

		/// <summary>
		/// Sends an acknowledgement for the received packets.
		/// </summary>
		/// <param name="success"><see langword="true"/> if the packets were successfully received, else <see langword="false"/>.</param>
		private void SendPacketAcknowledgement(bool success)
		{
			byte[] packet = new byte[2];
			packet[0] = (byte)0x2a;
			packet[1] = (success ? (byte)0x00 : (byte)0xff);
			port.Write(packet, 0, packet.Length);
		}

		/// <summary>
		/// Receives an incoming serial port message.
		/// </summary>
		/// <param name="sender">The serial port.</param>
		/// <param name="e">The event arguments.</param>
		private void OnDataReceived(object sender, SerialDataReceivedEventArgs e)
		{
			try
			{
				// Incoming bytes are always appended to the buffer. Each state handler then
				// consumes only the bytes it recognises.
				byte[] newData = new byte[port.BytesToRead];
				port.Read(newData, 0, newData.Length);
				byte[] combination = new byte[buffer.Length + newData.Length];
				Array.Copy((Array)buffer, combination, buffer.Length);
				Array.Copy((Array)newData, 0, combination, buffer.Length, newData.Length);
				buffer = combination;

				switch (state)
				{
					// The state decides who consumes the buffer: send acknowledgements here, and
					// whole packets in GetPacket.
					case SkymapCommunicationState.SendingPacket:
						this.ProcessSendingPacketResponse();
						break;
					case SkymapCommunicationState.Initializing:
						this.ProcessInitializingResponse();
						break;
					case SkymapCommunicationState.Idle:
						lock (this.sync)
						{
							Monitor.Pulse(this.sync);
						}
						break;
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Processes the incoming data for the SendingPacket state.
		/// </summary>
		private void ProcessSendingPacketResponse()
		{
			if (this.buffer.Length >= 2)
			{
				byte[] response = new byte[2];
				Array.Copy(this.buffer, response, 2);
				this.buffer = this.TrimBuffer(this.buffer, 2);
				if (response[0] == 0x2a)
				{
					if (response[1] == 0)
					{
						this.state = SkymapCommunicationState.Idle;
						return;
					}
					state = SkymapCommunicationState.Failed;
				}
			}
		}

		/// <summary>
		/// Processes the incoming data for the Initializing state.
		/// </summary>
		private void ProcessInitializingResponse()
		{
			if (this.buffer.Length >= 8)
			{
				byte[] response = new byte[8];
				Array.Copy(this.buffer, response, 8);
				this.buffer = this.TrimBuffer(this.buffer, 8);
				// The device's wake-up reply must be the same eight bytes in reverse order. All
				// eight bytes are consumed whether or not they match.
				if (response[0] == 0xfe &&
					response[1] == 0xf8 &&
					response[2] == 0xe6 &&
					response[3] == 0xe0 &&
					response[4] == 0x9e &&
					response[5] == 0x98 &&
					response[6] == 0x86 &&
					response[7] == 0x80)
				{
					state = SkymapCommunicationState.Initialized;
				}
			}
		}
	}

	/// <summary>
	/// Stores the progress attribute for a progress report.
	/// </summary>
	internal class SkymapProgressEventArgs : EventArgs
	{
		/// <summary>
		/// Stores the progress attribute for a progress report.
		/// </summary>
		private int progress;

		/// <summary>
		/// Creates a new instance.
		/// </summary>
		/// <param name="progress">The progress attribute.</param>
		public SkymapProgressEventArgs(int progress)
		{
			this.progress = progress;
		}

		/// <summary>
		/// Gets the progress attribute.
		/// </summary>
		public int Progress
		{
			get
			{
				return progress;
			}
		}
	}

	/// <summary>
	/// Stores a packet to be sent over a Skymap communication channel.
	/// </summary>
	struct SkymapPacket
	{
		/// <summary>
		/// The ID of the command.
		/// </summary>
		public int CommandID;

		/// <summary>
		/// The extra data attached to the command.
		/// </summary>
		public byte[] Data;

		/// <summary>
		/// Creates a new instance.
		/// </summary>
		/// <param name="commandID">The command identifier.</param>
		public SkymapPacket(int commandID)
		{
			this.CommandID = commandID;
			this.Data = null;
		}

		/// <summary>
		/// Creates a new instance.
		/// </summary>
		/// <param name="commandID">The command identifier.</param>
		/// <param name="data">The associated data.</param>
		public SkymapPacket(int commandID, byte[] data)
			: this(commandID)
		{
			this.Data = data;
		}

		/// <summary>
		/// Calculates the CRC without length bytes for this packet.
		/// </summary>
		/// <returns>The CRC value.</returns>
		public uint CalculateCrc()
		{
			// The CRC covers the command ID and the data only. The "~~" marker and the length
			// field are not included.
			byte[] crcData = new byte[4 + (this.Data == null ? 0 : this.Data.Length)];
			byte[] commandID = BitConverter.GetBytes(this.CommandID);
			Array.Copy(commandID, 0, crcData, 0, commandID.Length);
			if (this.Data != null)
			{
				Array.Copy(this.Data, 0, crcData, 4, this.Data.Length);
			}
			return SkymapCommunicator.CalculateCrc(crcData);
		}
	}
}
