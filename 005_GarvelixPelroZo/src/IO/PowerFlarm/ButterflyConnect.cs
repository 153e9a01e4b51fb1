/*
 * Keeps one TCP connection to an external device and turns the bytes it receives into text lines.
 * Connect picks an end point and starts an asynchronous connect. Each completion arms the next
 * receive through the shared pendingEventArgs field, so at most one connect or receive is in
 * flight. Received text moves the status from Connecting through an optional PIN exchange to
 * Connected, and each complete line is raised through IncomingSentence. Status events come from
 * socket or thread-pool threads, and a socket error or zero-byte read ends in HardDisconnect.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Garvelix.PelroZo.Navigation;

namespace Garvelix.PelroZo.IO.PowerFlarm
{
	internal class ButterflyConnect
	{
		public static readonly int TIMEOUTSECONDS = 8;
		private ConnectionStatus connectionStatus;
		private Socket socket;
		/// <summary>
		/// Args of the single connect or receive in flight; a completion for any other args is
		/// treated as stale.
		/// </summary>
		private SocketAsyncEventArgs pendingEventArgs;
		private SocketAsyncEventArgs sendingEventArgs;
		private string pin;
		private byte[] incomingBuffer;
		/// <summary>
		/// Text received but not yet split into lines, so a partial line carries over to the next
		/// read.
		/// </summary>
		private string incomingString;
		private SocketError lastConnectionError;
		/// <summary>
		/// Volatile because HardDisconnect can run on the UI thread while the receive loop reads
		/// this flag on a thread-pool thread.
		/// </summary>
		private volatile bool disconnected;

		public event EventHandler ConnectionStatusChanged;

		public event EventHandler<IncomingSentenceEventArgs> IncomingSentence;

		public ButterflyConnect()
		{
		}

		protected virtual void OnIncomingSentence(IncomingSentenceEventArgs e)
		{
			EventHandler<IncomingSentenceEventArgs> handler = IncomingSentence;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		/// <summary>
		/// Chooses the end point from the key. A numeric key other than the one literal excluded
		/// here picks one of four addresses on port 2000, with ranges checked from the top down:
		/// 6000 takes the first branch, 5000 the second, 1234 the third and 100 the fourth. Any
		/// other key falls back to a fixed address on port 100. The key is kept in pin for the
		/// prompt answered in ProcessData.
		/// </summary>
		public void Connect(string airConnectKey)
		{
			disconnected = false;
			pin = airConnectKey;
			if (airConnectKey != "0000" && Int32.TryParse(airConnectKey, out int key))
			{
				if (key >= 5226)
				{
					Connect(new IPEndPoint(IPAddress.Parse("192.168.1.1"), 2000));
				}
				else if (key >= 4743)
				{
					Connect(new IPEndPoint(IPAddress.Parse("1.2.3.4"), 2000));
				}
				else if (key == 1234)
				{
					Connect(new IPEndPoint(IPAddress.Parse("192.168.1.1"), 2000));
				}
				else
				{
					Connect(new IPEndPoint(IPAddress.Parse("169.254.1.1"), 2000));
				}
				return;
			}
			Connect(new IPEndPoint(IPAddress.Parse("192.168.0.14"), 100));
		}

		/// <summary>
		/// Only allowed from Disconnected, so a second call while a connection is under way throws.
		/// The buffer and pending text are reset so nothing from an earlier connection carries into
		/// this one.
		/// </summary>
		public void Connect(IPEndPoint target)
		{
			// PELROZO_DEVICE_HOST, when set, points the end point at another host, such as a device stand-in (stubs/Devices).
			if (Environment.GetEnvironmentVariable("PELROZO_DEVICE_HOST") != null) target = new IPEndPoint(IPAddress.Parse(Environment.GetEnvironmentVariable("PELROZO_DEVICE_HOST")), target.Port);
			if (ConnectionStatus != ConnectionStatus.Disconnected)
			{
				throw new InvalidOperationException();
			}
			ConnectionStatus = ConnectionStatus.Connecting;
			// Set up variables and start asynchronous processes
			incomingBuffer = new byte[4096];
			incomingString = String.Empty;

			socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			pendingEventArgs = new SocketAsyncEventArgs();
			pendingEventArgs.RemoteEndPoint = target;
			pendingEventArgs.Completed += OnSocketConnectCompleted;
			SocketAsyncEventArgs connectArgs = pendingEventArgs;
			// ConnectAsync returns false when it finished synchronously, and then Completed is not
			// raised, so the handler is queued on the thread pool to run the same path.
			if (!socket.ConnectAsync(connectArgs))
			{
				System.Threading.ThreadPool.QueueUserWorkItem(state => OnSocketConnectCompleted(this, connectArgs));
			}
		}

		void OnSocketConnectCompleted(object sender, SocketAsyncEventArgs e)
		{
			// A HardDisconnect that ran before the connect finished leaves socket null, and the
			// late completion is dropped.
			if (socket == null)
			{
				return;
			}
			e.Completed -= OnSocketConnectCompleted;
			System.Diagnostics.Debug.Assert(e == pendingEventArgs);
			if (e.SocketError == SocketError.Success)
			{
				pendingEventArgs = new SocketAsyncEventArgs();
				// Every receive reuses the single 4096-byte incomingBuffer; this works because the
				// next receive is armed only after ProcessData has consumed the bytes.
				pendingEventArgs.BufferList = new ArraySegment<byte>[] { new ArraySegment<byte>(incomingBuffer) };
				pendingEventArgs.Completed += OnSocketReceiveCompleted;
				SocketAsyncEventArgs receiveArgs = pendingEventArgs;
				if (!socket.ReceiveAsync(receiveArgs))
				{
					System.Threading.ThreadPool.QueueUserWorkItem(state => OnSocketReceiveCompleted(this, receiveArgs));
				}
				return;
			}
			// Status goes to Disconnected before HardDisconnect, so listeners already see
			// LastConnectionError; HardDisconnect's own assignment then raises no second event.
			lastConnectionError = e.SocketError;
			ConnectionStatus = ConnectionStatus.Disconnected;
			HardDisconnect();
		}

		public void HardDisconnect()
		{
			disconnected = true;
			if (socket != null)
			{
				socket.Close();
				socket = null;
			}
			ConnectionStatus = ConnectionStatus.Disconnected;
		}

		void OnSocketReceiveCompleted(object sender, SocketAsyncEventArgs e)
		{
			e.Completed -= OnSocketReceiveCompleted;
			if (socket == null || e != pendingEventArgs)
			{
				return;
			}
			System.Diagnostics.Debug.Assert(e == pendingEventArgs);
			if (e.SocketError != SocketError.Success)
			{
				lastConnectionError = e.SocketError;
				ConnectionStatus = ConnectionStatus.Disconnected;
				HardDisconnect();
				return;
			}
			// Zero bytes means the peer closed the connection normally, recorded as Success rather
			// than as a socket error.
			if (e.BytesTransferred == 0)
			{
				lastConnectionError = SocketError.Success;
				ConnectionStatus = ConnectionStatus.Disconnected;
				HardDisconnect();
				return;
			}
			ProcessData(incomingBuffer, e.BytesTransferred);
			// A HardDisconnect made during ProcessData or from another thread stops the loop here
			// instead of arming a receive on a socket that may be null.
			if (disconnected)
			{
				// Prevent further data from being sent
				return;
			}
			// Launch the next receive
			pendingEventArgs = new SocketAsyncEventArgs();
			pendingEventArgs.BufferList = new ArraySegment<byte>[] { new ArraySegment<byte>(incomingBuffer) };
			pendingEventArgs.Completed += OnSocketReceiveCompleted;
			SocketAsyncEventArgs nextArgs = pendingEventArgs;
			if (!socket.ReceiveAsync(nextArgs))
			{
				System.Threading.ThreadPool.QueueUserWorkItem(state => OnSocketReceiveCompleted(this, nextArgs));
			}
		}

		void ProcessData(byte[] data, int count)
		{
			string receivedString = System.Text.Encoding.ASCII.GetString(data, 0, count);
			incomingString += receivedString;
			// While Connecting, the first five or more characters decide the path. Exactly "PASS?"
			// moves to Authenticating and sends the PIN with no line ending. Any other text counts
			// as Connected and is split into lines below. Fewer than five characters wait for the
			// next read.
			if (ConnectionStatus == Garvelix.PelroZo.IO.PowerFlarm.ConnectionStatus.Connecting)
			{
				if (incomingString.Length >= 5)
				{
					if (incomingString == "PASS?")
					{
						ConnectionStatus = Garvelix.PelroZo.IO.PowerFlarm.ConnectionStatus.Authenticating;
						incomingString = String.Empty;
						// Butterfly Connect is prompting for the PIN code
						SendData(pin, false);
					}
					else
					{
						ConnectionStatus = Garvelix.PelroZo.IO.PowerFlarm.ConnectionStatus.Connected;
					}
				}
			}
			else if (ConnectionStatus == Garvelix.PelroZo.IO.PowerFlarm.ConnectionStatus.Authenticating)
			{
				// Only a buffer exactly equal to "AOK" completes authentication and is cleared;
				// the line splitting below runs in every state.
				if (incomingString == "AOK")
				{
					incomingString = String.Empty;
					ConnectionStatus = Garvelix.PelroZo.IO.PowerFlarm.ConnectionStatus.Connected;
				}
			}
			// Splits complete lines off the buffer. For "A\r\nB\nC" it yields "A" and "B" and
			// keeps "C" for the next read. The delimiter > 0 test keeps the CR check from reading
			// index -1.
			int i = 0;
			while (i < incomingString.Length)
			{
				int delimiter = incomingString.IndexOf('\n', i);
				if (delimiter == -1)
				{
					break;
				}
				string line;
				if (delimiter > 0 && incomingString[delimiter - 1] == '\r')
				{
					line = incomingString.Substring(i, delimiter - i - 1);
				}
				else
				{
					line = incomingString.Substring(i, delimiter - i);
				}
				i = delimiter + 1;
				ProcessLine(line);
			}
			incomingString = incomingString.Substring(i);
		}

		void ProcessLine(string line)
		{
			IncomingSentenceEventArgs e = new IncomingSentenceEventArgs(line);
			OnIncomingSentence(e);
		}

		protected virtual void OnConnectionStatusChanged(EventArgs e)
		{
			EventHandler handler = ConnectionStatusChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		public SocketError LastConnectionError
		{
			get { return lastConnectionError; }
		}

		/// <summary>
		/// The setter raises the event only on a real change, on whichever thread made it, so
		/// subscribers have to marshal to their own thread.
		/// </summary>
		public ConnectionStatus ConnectionStatus
		{
			get
			{
				return connectionStatus;
			}
			private set
			{
				if (value != connectionStatus)
				{
					connectionStatus = value;
					OnConnectionStatusChanged(EventArgs.Empty);
				}
			}
		}

		public void SendSentence(string sentence)
		{
			int checksum = NmeaSentenceParser.GenerateChecksum(sentence, 1, sentence.Length - 1);
			// Appends '*', the checksum as two uppercase hex digits and CRLF; a checksum of 10
			// becomes "*0A".
			sentence = sentence + '*' + checksum.ToString("X2") + "\r\n";
			SendData(sentence, false);
		}

		protected void SendLine(string line)
		{
			SendLine(line, true);
		}

		protected virtual void SendLine(string line, bool showDebug)
		{
			SendData(line + "\r\n", showDebug);
		}

		/// <summary>
		/// Each send gets fresh args in sendingEventArgs. Any exception while starting it,
		/// including a null socket after HardDisconnect, ends the connection.
		/// </summary>
		protected virtual void SendData(string data, bool showDebug)
		{
			byte[] encodedData = System.Text.Encoding.ASCII.GetBytes(data);
			try
			{
				sendingEventArgs = new SocketAsyncEventArgs();
				sendingEventArgs.BufferList = new ArraySegment<byte>[] { new ArraySegment<byte>(encodedData) };
				sendingEventArgs.Completed += OnSocketSendingCompleted;
				socket.SendAsync(sendingEventArgs);
			}
			catch
			{
				HardDisconnect();
			}
		}

		void OnSocketSendingCompleted(object sender, SocketAsyncEventArgs e)
		{
			e.Completed -= OnSocketSendingCompleted;
			System.Diagnostics.Debug.Assert(e == sendingEventArgs);
			if (e.SocketError != SocketError.Success)
			{
				lastConnectionError = e.SocketError;
				ConnectionStatus = ConnectionStatus.Disconnected;
				HardDisconnect();
			}
		}
	}
}
