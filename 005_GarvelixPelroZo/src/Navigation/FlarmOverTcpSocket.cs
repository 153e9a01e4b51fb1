/*
 * Keeps a raw TCP Socket open to a traffic device using SocketAsyncEventArgs callbacks. Connect
 * starts an asynchronous connect, OnSocketConnectCompleted posts the first receive, and
 * OnSocketReceiveCompleted handles each chunk and posts the next, so only one receive is ever
 * outstanding. Received ASCII text goes through ProcessData, which answers the "PASS?" key prompt
 * before handing data to the inherited parser. Every callback returns early once closed is set or
 * socket is null. HardDisconnect nulls the socket and sets Disconnected, after which
 * OneSecondTimer reconnects, and it also restarts attempts that stay connecting for more than five
 * seconds.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Navigation
{
    class FlarmOverTcpSocket
        : FlarmParser
    {
        IPEndPoint target;

        FlarmWifiConnectionStatus connectionStatus;
        DateTime lastConnectionStatusChanged;
        /// <summary>
        /// Becomes true after the first successful receive and never goes back. It chooses
        /// Reconnecting over ConnectingInitial and picks the no-location messages.
        /// </summary>
        bool achievedConnection;

        bool closed;

        Socket socket;
        /// <summary>
        /// pendingEventArgs holds the current connect or receive operation, and sendingEventArgs
        /// holds the latest send. Each operation gets a new instance.
        /// </summary>
        SocketAsyncEventArgs pendingEventArgs, sendingEventArgs;

        /// <summary>
        /// Every receive writes into this one buffer. Connect recreates it together with
        /// incomingString, so no partial text survives into a new connection.
        /// </summary>
        byte[] incomingBuffer;
        string incomingString;

        public FlarmOverTcpSocket(OtherAircraftService otherAircraft, GroundstationMonitoring groundstationMonitoring, IPEndPoint target)
            : base(otherAircraft, groundstationMonitoring)
        {
            this.target = target;
            // The connect starts right away and its result arrives on a socket callback thread.
            Connect(target);
        }

        public string AirConnectKey { get; set; }

        /// <summary>
        /// Connection states take priority over the parser's messages until the handshake is over,
        /// exactly as in the TcpClient variant.
        /// </summary>
        public override NoLocationStatus GetNoLocationMessage(out string message, out string submessage)
        {
            submessage = null;

            if (ConnectionStatus == FlarmWifiConnectionStatus.ConnectingInitial)
            {
                message = "Connecting to Device";
                return NoLocationStatus.NoDevice;
            }
            if (ConnectionStatus == FlarmWifiConnectionStatus.Disconnected)
            {
                message = achievedConnection ? "Reconnecting to Device" : "Connecting to Device";
                return achievedConnection ? NoLocationStatus.NoDeviceOfferBackup : NoLocationStatus.NoDevice;
            }
            if (ConnectionStatus == FlarmWifiConnectionStatus.Reconnecting)
            {
                message = "Reconnecting to Device";
                return NoLocationStatus.NoDeviceOfferBackup;
            }
            if (ConnectionStatus == FlarmWifiConnectionStatus.WaitingForPrompt
                || ConnectionStatus == FlarmWifiConnectionStatus.Authenticating)
            {
                message = "Authenticating";
                return NoLocationStatus.NoDevice;
            }
            return base.GetNoLocationMessage(out message, out submessage);
        }

        public override bool IsOpen
        {
            get
            {
                return !closed;
            }
        }

        public override void Close()
        {
            if (!closed)
            {
                HardDisconnect();
                closed = true;
            }
        }

        public override void OneSecondTimer()
        {
            base.OneSecondTimer();

            // The reconnect check runs before the timeout check. An attempt aborted on this tick
            // is therefore restarted on the next tick.
            if (ConnectionStatus == FlarmWifiConnectionStatus.Disconnected && !closed)
                Connect(target);

            if (ConnectionStatus == FlarmWifiConnectionStatus.ConnectingInitial || ConnectionStatus == FlarmWifiConnectionStatus.Reconnecting)
            {
                // Stuck-attempt timeout. If the status changed to Reconnecting at time T and has
                // not changed since, the first tick after T plus 5 seconds calls HardDisconnect,
                // and the following tick starts a fresh Connect.
                if (DateTime.UtcNow > lastConnectionStatusChanged.AddSeconds(5))
                    HardDisconnect(); // Restart connection process
            }
        }

        protected override void OnConnectionLossDetected()
        {
            HardDisconnect();
        }

        /// <summary>
        /// Setting socket to null is what tells any late connect, receive or send callback to drop
        /// out without acting.
        /// </summary>
        void HardDisconnect()
        {
            if (socket != null)
            {
                try
                {
                    socket.Close();
                }
                catch
                {
                }

                socket = null;
            }

            OnPositionChanged(new PositionChangedEventArgs(new NativeGpsPosition()));
            ConnectionStatus = FlarmWifiConnectionStatus.Disconnected;
        }

        /// <summary>
        /// Throws unless the link is Disconnected. If creating the socket or starting the connect
        /// throws, HardDisconnect puts the status back to Disconnected, so the timer simply
        /// retries.
        /// </summary>
        void Connect(IPEndPoint target)
        {
            if (ConnectionStatus != FlarmWifiConnectionStatus.Disconnected)
                throw new InvalidOperationException();

            ConnectionStatus = achievedConnection ? FlarmWifiConnectionStatus.Reconnecting : FlarmWifiConnectionStatus.ConnectingInitial;
            incomingBuffer = new byte[4096];
            incomingString = string.Empty;

            try
            {
                socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                pendingEventArgs = new SocketAsyncEventArgs();
                pendingEventArgs.RemoteEndPoint = target;
                pendingEventArgs.Completed += OnSocketConnectCompleted;
                socket.ConnectAsync(pendingEventArgs);
            }
            catch
            {
                HardDisconnect();
            }
        }

        /// <summary>
        /// The handler unhooks itself first so this args object can never call it twice. On success
        /// it starts receiving into incomingBuffer.
        /// </summary>
        void OnSocketConnectCompleted(object sender, SocketAsyncEventArgs e)
        {
            e.Completed -= OnSocketConnectCompleted;

            // A connect that completes after Close or HardDisconnect is ignored.
            if (closed || socket == null)
                return;

            if (e.SocketError == SocketError.Success)
            {
                ConnectionStatus = FlarmWifiConnectionStatus.WaitingForPrompt;
                pendingEventArgs = new SocketAsyncEventArgs();
                pendingEventArgs.BufferList = new ArraySegment<byte>[] { new ArraySegment<byte>(incomingBuffer) };
                pendingEventArgs.Completed += OnSocketReceiveCompleted;

                try
                {
                    // ReceiveAsync returns false when it finished synchronously, and in that case
                    // Completed is not raised, so the handler is called directly. An
                    // ObjectDisposedException means the socket was closed in the meantime, and the
                    // exception is ignored because HardDisconnect has already set the state.
                    if (!socket.ReceiveAsync(pendingEventArgs))
                        OnSocketReceiveCompleted(socket, pendingEventArgs);
                }
                catch (ObjectDisposedException)
                {
                }
            }
            else
                HardDisconnect();
        }

        void OnSocketReceiveCompleted(object sender, SocketAsyncEventArgs e)
        {
            // Unhooks from the field. That field holds the same object as e, because each new
            // receive stores its args there before starting.
            pendingEventArgs.Completed -= OnSocketReceiveCompleted;

            if (closed || socket == null)
                return;

            if (e.SocketError != SocketError.Success)
            {
                HardDisconnect();
                return;
            }

            // Zero bytes means the peer closed the connection. When this happens during
            // Authenticating, it is reported as a rejected key.
            if (e.BytesTransferred == 0)
            {
                if (ConnectionStatus == FlarmWifiConnectionStatus.Authenticating)
                    OnConnectionLost(new ConnectionLostEventArgs("The Air Connect key supplied was rejected."));

                HardDisconnect();
                return;
            }

            achievedConnection = true;

            // ProcessData can send the key, and a failed send calls HardDisconnect synchronously,
            // which is why the socket is checked again right afterwards.
            ProcessData(incomingBuffer, e.BytesTransferred);

            if (closed || socket == null)
                return;

            // A fresh args object is used for each receive, so the unhook in this handler always
            // pairs with this hook.
            pendingEventArgs = new SocketAsyncEventArgs();
            pendingEventArgs.BufferList = new ArraySegment<byte>[] { new ArraySegment<byte>(incomingBuffer) };
            pendingEventArgs.Completed += OnSocketReceiveCompleted;

            try
            {
                if (!socket.ReceiveAsync(pendingEventArgs))
                    OnSocketReceiveCompleted(socket, pendingEventArgs);
            }
            catch (ObjectDisposedException)
            {
            }
        }

        /// <summary>
        /// Collects text across receives. While still WaitingForPrompt, fewer than five characters
        /// just waits for more, so "PA" followed by "SS?" still matches "PASS?". A "PASS?" match
        /// sends the key and moves to Authenticating. Any other text of five or more characters
        /// means no prompt is coming, so the link goes straight to Connected and the text is
        /// parsed.
        /// </summary>
        void ProcessData(byte[] data, int count)
        {
            string dataString = Encoding.ASCII.GetString(data, 0, count);

            incomingString += dataString;

            if (ConnectionStatus == FlarmWifiConnectionStatus.WaitingForPrompt)
            {
                if (incomingString.Length >= 5)
                {
                    if (incomingString == "PASS?")
                    {
                        ConnectionStatus = FlarmWifiConnectionStatus.Authenticating;
                        incomingString = string.Empty;
                        SendData(AirConnectKey != null ? AirConnectKey : "1234");
                        return;
                    }
                    else
                        ConnectionStatus = FlarmWifiConnectionStatus.Connected;
                }
                else
                    return;
            }
            else if (ConnectionStatus == FlarmWifiConnectionStatus.Authenticating)
            {
                // During Authenticating, an exact "AOK" completes the handshake and is swallowed.
                // Any other text is parsed without changing the status.
                if (incomingString == "AOK")
                {
                    incomingString = string.Empty;
                    ConnectionStatus = FlarmWifiConnectionStatus.Connected;
                    return;
                }
            }

            AppendBuffer(incomingString);
            incomingString = string.Empty;
        }

        /// <summary>
        /// Appends the checksum as two uppercase hex digits, then CR LF. GenerateChecksum is given
        /// start 1 and length minus one, which leaves out the first character. A checksum of 10,
        /// for example, appends "*0A\r\n".
        /// </summary>
        public void SendSentence(string sentence)
        {
            int checksum = GenerateChecksum(sentence, 1, sentence.Length - 1);
            sentence = sentence + "*" + String.Format("{0:X2}", checksum) + "\r\n";

            SendData(sentence);
        }

        /// <summary>
        /// Ignored once closed or disconnected. Only the most recent send's args are kept, and a
        /// send that throws while starting tears the link down.
        /// </summary>
        void SendData(string data)
        {
            if (closed || socket == null)
                return;

            var toSend = Encoding.ASCII.GetBytes(data);

            try
            {
                sendingEventArgs = new SocketAsyncEventArgs();
                sendingEventArgs.BufferList = new ArraySegment<byte>[] { new ArraySegment<byte>(toSend) };
                sendingEventArgs.Completed += OnSocketSendingCompleted;
                socket.SendAsync(sendingEventArgs);
            }
            catch
            {
                HardDisconnect();
            }
        }

        /// <summary>
        /// A failed send disconnects unless the link has already been closed or dropped.
        /// </summary>
        void OnSocketSendingCompleted(object sender, SocketAsyncEventArgs e)
        {
            e.Completed -= OnSocketSendingCompleted;

            if (closed || socket == null)
                return;

            if (e.SocketError != SocketError.Success)
                HardDisconnect();
        }

        FlarmWifiConnectionStatus ConnectionStatus
        {
            get
            {
                return connectionStatus;
            }
            set
            {
                if (value != connectionStatus)
                {
                    connectionStatus = value;
                    // This timestamp drives the five-second connecting timeout in OneSecondTimer.
                    lastConnectionStatusChanged = DateTime.UtcNow;

                    if (connectionStatus == FlarmWifiConnectionStatus.Connected)
                        OnConnected();
                }
            }
        }

        void OnConnected()
        {
        }
    }
}
