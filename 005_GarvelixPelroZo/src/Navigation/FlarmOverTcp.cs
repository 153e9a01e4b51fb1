/*
 * Keeps a TCP connection to a FLARM device and feeds the text it receives into the base FLARM
 * parser. A status property moves through connecting, optional password handshake and connected
 * states, and every change is time-stamped. The one-second timer reconnects while disconnected and
 * drops any connect attempt that takes more than five seconds. Each failure path goes through
 * HardDisconnect, which clears the socket, publishes an empty position and sets the status to
 * Disconnected so the timer retries. Once Close has run, late socket callbacks are ignored and no
 * further reconnection happens.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Garvelix.PelroZo.Navigation
{
	/// <summary>
	/// Represents a FLARM sensor connected via air connect.
	/// </summary>
	class FlarmOverTcp : FlarmParser
	{
		/// <summary>
		/// Kept so that every reconnect from the timer uses the same endpoint.
		/// </summary>
		private IPEndPoint target;
		private FlarmWifiConnectionStatus connectionStatus;
		/// <summary>
		/// Written only by the ConnectionStatus setter and read by the five-second connect timeout.
		/// </summary>
		DateTime lastConnectionStatusChanged;
		/// <summary>
		/// Set on the first received data and never cleared. It makes later attempts report
		/// Reconnecting and offer a backup.
		/// </summary>
		private bool achievedConnection;
		/// <summary>
		/// Set by Close and never reset. Callbacks and sends check it so nothing runs after
		/// closing.
		/// </summary>
		private bool closed;
		private Socket socket;
		private SocketAsyncEventArgs pendingEventArgs;
		private SocketAsyncEventArgs sendingEventArgs;
		/// <summary>
		/// One 4096-byte buffer per connection, reused by every receive on that connection.
		/// </summary>
		private byte[] incomingBuffer;
		/// <summary>
		/// Collects received text until the handshake is decided; after that each chunk is passed
		/// on and the string is cleared.
		/// </summary>
		private string incomingString;

		/// <summary>
		/// Creates a connection to a monitor at the specified network endpoint.
		/// </summary>
		public FlarmOverTcp(OtherAircraftService otherAircraft,
		    GroundstationMonitoring groundstationMonitoring, IPEndPoint target)
			: base(otherAircraft, groundstationMonitoring)
		{
			this.target = target;

			Connect(target);
		}

		public string AirConnectKey { get; set; }

		public override NoLocationStatus GetNoLocationMessage(out string message, out string submessage)
		{
			submessage = null;
			switch (ConnectionStatus)
			{
				case FlarmWifiConnectionStatus.ConnectingInitial:
					message = "Connecting to Device";
					return NoLocationStatus.NoDevice;
				case FlarmWifiConnectionStatus.Disconnected:
					// Before any data has arrived, a Disconnected state still reads as a first
					// connection.
					message = this.achievedConnection ? "Reconnecting to Device" : "Connecting to Device";
					return this.achievedConnection ? NoLocationStatus.NoDeviceOfferBackup : NoLocationStatus.NoDevice;
				case FlarmWifiConnectionStatus.Reconnecting:
					message = "Reconnecting to Device";
					return NoLocationStatus.NoDeviceOfferBackup;
				case FlarmWifiConnectionStatus.WaitingForPrompt:
				case FlarmWifiConnectionStatus.Authenticating:
					message = "Authenticating";
					return NoLocationStatus.NoDevice;
				default:
					return base.GetNoLocationMessage(out message, out submessage);
			}
		}

		public override bool IsOpen => !this.closed;

		public override void Close()
		{
			if (!this.closed)
			{
				// Disconnecting before setting the flag publishes the empty position once; the
				// flag then stops OneSecondTimer from reconnecting.
				HardDisconnect();
				this.closed = true;
			}
		}

		public override void OneSecondTimer()
		{
			base.OneSecondTimer();

			// With this check before the timeout below, a timed-out attempt is disconnected on one
			// tick and retried on the next.
			if (this.ConnectionStatus == FlarmWifiConnectionStatus.Disconnected && !this.closed)
			{
				Connect(this.target);
			}

			if (this.ConnectionStatus == FlarmWifiConnectionStatus.ConnectingInitial ||
					this.ConnectionStatus == FlarmWifiConnectionStatus.Reconnecting)
			{
				// For example, a status change at 12:00:00 with no progress is dropped at the
				// first tick after 12:00:05.
				if (DateTime.UtcNow > this.lastConnectionStatusChanged.AddSeconds(5))
				{
					HardDisconnect();
				}
			}
		}

		protected override void OnConnectionLossDetected()
		{
			// Disconnect so that we quickly reconnect in OneSecondTimer()
			HardDisconnect();
		}

		private void HardDisconnect()
		{
			if (this.socket != null)
			{
				try
				{
					this.socket.Close();
				}
				catch
				{
				}

				this.socket = null;
			}

			// An empty position tells consumers that there is no fix while the link is down.
			OnPositionChanged(new PositionChangedEventArgs(new NativeGpsPosition()));
			this.ConnectionStatus = FlarmWifiConnectionStatus.Disconnected;
		}

		private void Connect(IPEndPoint target)
		{
			// Callers must first reach Disconnected; OneSecondTimer checks the status before
			// calling.
			if (this.ConnectionStatus != FlarmWifiConnectionStatus.Disconnected)
			{
				throw new InvalidOperationException();
			}

			this.ConnectionStatus = this.achievedConnection ? FlarmWifiConnectionStatus.Reconnecting : FlarmWifiConnectionStatus.ConnectingInitial;

			// A fresh buffer and empty text keep leftovers from an earlier connection out of the
			// next handshake.
			this.incomingBuffer = new byte[4096];
			this.incomingString = string.Empty;

			try
			{
				this.socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
				this.pendingEventArgs = new SocketAsyncEventArgs();
				this.pendingEventArgs.RemoteEndPoint = target;
				this.pendingEventArgs.Completed += OnSocketConnectCompleted;
				this.socket.ConnectAsync(this.pendingEventArgs);
			}
			catch
			{
				HardDisconnect();
			}
		}

		private void OnSocketConnectCompleted(object sender, SocketAsyncEventArgs e)
		{
			// Each event-args object is used once and then replaced, so its handler is detached.
			e.Completed -= OnSocketConnectCompleted;

			// HardDisconnect sets the socket to null, so completions that arrive after a
			// disconnect or Close are ignored here.
			if (this.closed || this.socket == null)
			{
				return;
			}

			if (e.SocketError == SocketError.Success)
			{
				this.ConnectionStatus = FlarmWifiConnectionStatus.WaitingForPrompt;

				this.pendingEventArgs = new SocketAsyncEventArgs();
				this.pendingEventArgs.BufferList = new ArraySegment<byte>[] { new ArraySegment<byte>(this.incomingBuffer) };
				this.pendingEventArgs.Completed += OnSocketReceiveCompleted;

				try
				{
					// ReceiveAsync returns false when it finished synchronously, and then
					// Completed is not raised, so the handler is called directly.
					if (!this.socket.ReceiveAsync(this.pendingEventArgs))
					{
						OnSocketReceiveCompleted(this.socket, this.pendingEventArgs);
					}
				}
				catch (ObjectDisposedException)
				{
				}
			}
			else
			{
				HardDisconnect();
			}
		}

		private void OnSocketReceiveCompleted(object sender, SocketAsyncEventArgs e)
		{
			this.pendingEventArgs.Completed -= OnSocketReceiveCompleted;

			if (this.closed || this.socket == null)
			{
				return;
			}

			if (e.SocketError != SocketError.Success)
			{
				HardDisconnect();
				return;
			}

			// A zero-byte receive means the peer closed the stream; during authentication this is
			// reported as a rejected key.
			if (e.BytesTransferred == 0)
			{
				if (this.ConnectionStatus == FlarmWifiConnectionStatus.Authenticating)
				{
					OnConnectionLost(new ConnectionLostEventArgs("The Air Connect key supplied was rejected."));
				}

				HardDisconnect();
				return;
			}

			this.achievedConnection = true;

			ProcessData(this.incomingBuffer, e.BytesTransferred);

			// Processing may send a reply whose failure disconnects, so the socket is checked
			// again before the next receive is started.
			if (this.closed || this.socket == null)
			{
				return;
			}

			this.pendingEventArgs = new SocketAsyncEventArgs();
			this.pendingEventArgs.BufferList = new ArraySegment<byte>[] { new ArraySegment<byte>(this.incomingBuffer) };
			this.pendingEventArgs.Completed += OnSocketReceiveCompleted;

			try
			{
				if (!this.socket.ReceiveAsync(this.pendingEventArgs))
				{
					OnSocketReceiveCompleted(this.socket, this.pendingEventArgs);
				}
			}
			catch (ObjectDisposedException)
			{
			}
		}

		private void ProcessData(byte[] data, int count)
		{
			string s = Encoding.ASCII.GetString(data, 0, count);
			this.incomingString += s;

			// The prompt is decided once five characters have arrived. Exactly "PASS?" starts
			// authentication. Anything else means no password is needed, so the status becomes
			// Connected and the collected text, such as a first NMEA line, goes on to the parser.
			if (this.ConnectionStatus == FlarmWifiConnectionStatus.WaitingForPrompt)
			{
				if (this.incomingString.Length >= 5)
				{
					if (this.incomingString == "PASS?")
					{
						this.ConnectionStatus = FlarmWifiConnectionStatus.Authenticating;
						this.incomingString = string.Empty;
						// Sends AirConnectKey, or a built-in default when the key is null.
						SendData(this.AirConnectKey ?? "1234");
						return;
					}
					else
					{
						this.ConnectionStatus = FlarmWifiConnectionStatus.Connected;
					}
				}
				else
				{
					return;
				}
			}
			else if (this.ConnectionStatus == FlarmWifiConnectionStatus.Authenticating)
			{
				// The reply must equal "AOK" exactly, and it is then discarded. Any other text
				// received while authenticating goes to the parser, and the status stays
				// Authenticating.
				if (this.incomingString == "AOK")
				{
					this.incomingString = string.Empty;
					this.ConnectionStatus = FlarmWifiConnectionStatus.Connected;
					return;
				}
			}

			AppendBuffer(this.incomingString);
			this.incomingString = string.Empty;
		}

		public void SendSentence(string sentence)
		{
			// The checksum covers every character after the first. It is appended as "*" plus two
			// uppercase hex digits and CRLF, so a checksum of 10 gives "*0A\r\n".
			int checkSum = NmeaSentenceParser.GenerateChecksum(sentence, 1, sentence.Length - 1);
			sentence = sentence + "*" + checkSum.ToString("X2") + "\r\n";
			SendData(sentence);
		}

		private void SendData(string data)
		{
			if (this.closed || this.socket == null)
			{
				return;
			}

			byte[] bytes = Encoding.ASCII.GetBytes(data);

			try
			{
				// Each send gets new event args that replace the field, so only the most recent
				// send is referenced.
				this.sendingEventArgs = new SocketAsyncEventArgs();
				this.sendingEventArgs.BufferList = new ArraySegment<byte>[] { new ArraySegment<byte>(bytes) };
				this.sendingEventArgs.Completed += OnSocketSendingCompleted;
				this.socket.SendAsync(this.sendingEventArgs);
			}
			catch
			{
				HardDisconnect();
			}
		}

		private void OnSocketSendingCompleted(object sender, SocketAsyncEventArgs e)
		{
			e.Completed -= OnSocketSendingCompleted;

			if (this.closed || this.socket == null)
			{
				return;
			}

			if (e.SocketError != SocketError.Success)
			{
				HardDisconnect();
			}
		}

		private FlarmWifiConnectionStatus ConnectionStatus
		{
			get { return this.connectionStatus; }
			set
			{
				// Assigning the same status again does not restart the timeout clock or raise
				// OnConnected a second time.
				if (value != this.connectionStatus)
				{
					this.connectionStatus = value;
					this.lastConnectionStatusChanged = DateTime.UtcNow;

					if (this.connectionStatus == FlarmWifiConnectionStatus.Connected)
					{
						OnConnected();
					}
				}
			}
		}

		private void OnConnected()
		{
		}
	}
}
