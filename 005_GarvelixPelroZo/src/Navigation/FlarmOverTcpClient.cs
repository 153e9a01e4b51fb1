/*
 * Keeps a TCP link to a traffic device open with TcpClient and feeds what it reads, as ASCII text,
 * into the inherited sentence parser. Connect runs one connection from start to end as an async
 * read loop. Along the way the ConnectionStatus property moves through ConnectingInitial or
 * Reconnecting, then WaitingForPrompt, optionally Authenticating, then Connected, and drops back
 * to Disconnected when the loop ends or HardDisconnect runs. OneSecondTimer starts a new Connect
 * whenever the status is Disconnected. Close sets the closed flag, which ends the read loop and
 * stops any further reconnects.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Navigation
{
    class FlarmOverTcpClient
        : FlarmParser
    {
        /// <summary>
        /// The endpoint is kept so that every reconnect attempt from OneSecondTimer goes to the
        /// same address.
        /// </summary>
        IPEndPoint target;

        FlarmWifiConnectionStatus connectionStatus;
        /// <summary>
        /// Stamped in UTC by the ConnectionStatus setter, and only when the status actually
        /// changes.
        /// </summary>
        DateTime lastConnectionStatusChanged;
        /// <summary>
        /// Becomes true once any bytes have been read and is never reset. From then on Connect
        /// enters Reconnecting instead of ConnectingInitial, and the no-location messages say
        /// "Reconnecting".
        /// </summary>
        bool achievedConnection;

        /// <summary>
        /// Only Close sets this, and nothing clears it, so a closed instance never connects again.
        /// </summary>
        bool closed;

        /// <summary>
        /// Holds a client only after its connect has succeeded; HardDisconnect closes it and sets
        /// it back to null.
        /// </summary>
        TcpClient tcpClient;

        public FlarmOverTcpClient(OtherAircraftService otherAircraft, GroundstationMonitoring groundstationMonitoring, IPEndPoint target)
            : base(otherAircraft, groundstationMonitoring)
        {
            this.target = target;
            // Connect is async void, so the constructor returns while the attempt is still
            // running. Its outcome shows up only through ConnectionStatus.
            Connect(target);
        }

        public string AirConnectKey { get; set; }

        /// <summary>
        /// Runs the whole life of one connection: connect, then read until the stream ends, a read
        /// fails, or closed is seen, and finally mark the link Disconnected so the timer starts a
        /// new attempt.
        /// </summary>
        async void Connect(IPEndPoint target)
        {
            // Only a disconnected instance may begin an attempt, so two read loops can never run
            // side by side.
            if (ConnectionStatus != FlarmWifiConnectionStatus.Disconnected)
                throw new InvalidOperationException();

            // The status changes before the first await, so a timer tick that arrives during the
            // connect sees a non-Disconnected status and does not start a second attempt.
            ConnectionStatus = achievedConnection ? FlarmWifiConnectionStatus.Reconnecting : FlarmWifiConnectionStatus.ConnectingInitial;

            var tcpClient = new TcpClient();

            NetworkStream stream;
            try
            {
                // If this fails, the local client is closed and is never stored in the field, so
                // HardDisconnect has nothing to close afterwards.
                await tcpClient.ConnectAsync(target.Address, target.Port);
                stream = tcpClient.GetStream();
                this.tcpClient = tcpClient;
                ConnectionStatus = FlarmWifiConnectionStatus.WaitingForPrompt;
            }
            catch
            {
                try
                {
                    tcpClient.Close();
                }
                catch
                {
                }

                ConnectionStatus = FlarmWifiConnectionStatus.Disconnected;
                return;
            }

            // Each read takes up to 4096 bytes. The decoded text collects in incomingString until
            // ProcessData empties it.
            var buffer = new byte[4096];
            var incomingString = new StringBuilder();
            for (;;)
            {
                // The flag is checked once per loop pass. Close has already closed the client
                // through HardDisconnect, so the pending read ends and the loop leaves here or at
                // the zero-byte check.
                if (closed)
                    break;

                int bytes;
                try
                {
                    bytes = await stream.ReadAsync(buffer, 0, buffer.Length);
                }
                catch
                {
                    // A read that throws is handled exactly like a clean end of stream.
                    bytes = 0;
                }

                if (bytes == 0)
                {
                    // When the peer hangs up while the key is being checked, this is reported as a
                    // rejected key before the loop exits.
                    if (ConnectionStatus == FlarmWifiConnectionStatus.Authenticating)
                        OnConnectionLost(new ConnectionLostEventArgs("The Air Connect key supplied was rejected."));

                    break;
                }

                achievedConnection = true;

                incomingString.Append(Encoding.ASCII.GetString(buffer, 0, bytes));

                // Awaited so that any key reply is fully written before the next read is started.
                await ProcessData(incomingString, stream);
            }

            ConnectionStatus = FlarmWifiConnectionStatus.Disconnected;
        }

        /// <summary>
        /// Connection states take priority over the parser's own messages, which are used only once
        /// the link has moved past the handshake. For example, after a drop, Disconnected with
        /// achievedConnection true gives "Reconnecting to Device" and NoDeviceOfferBackup.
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
                // HardDisconnect runs before the flag is set. It publishes the empty position and
                // marks the link Disconnected, and the flag set afterwards keeps OneSecondTimer
                // from reconnecting.
                HardDisconnect();
                closed = true;
            }
        }

        public override void OneSecondTimer()
        {
            base.OneSecondTimer();

            // Retries once per second for as long as the link is down and Close has not been
            // called.
            if (ConnectionStatus == FlarmWifiConnectionStatus.Disconnected && !closed)
                Connect(target);
        }

        protected override void OnConnectionLossDetected()
        {
            HardDisconnect();
        }

        /// <summary>
        /// Closes and forgets the client, then publishes a freshly built NativeGpsPosition in place
        /// of the last fix and sets Disconnected.
        /// </summary>
        void HardDisconnect()
        {
            if (tcpClient != null)
            {
                try
                {
                    tcpClient.Close();
                }
                catch
                {
                }

                tcpClient = null;
            }

            OnPositionChanged(new PositionChangedEventArgs(new NativeGpsPosition()));
            ConnectionStatus = FlarmWifiConnectionStatus.Disconnected;
        }

        /// <summary>
        /// Handles the key handshake on the accumulated text. When the first five characters
        /// received are exactly "PASS?", the status moves to Authenticating, the buffer is emptied
        /// and the key is sent. When the text is some other string of five or more characters, the
        /// status goes straight to Connected and the text is passed on.
        /// </summary>
        async Task ProcessData(StringBuilder incomingString, NetworkStream stream)
        {
            if (ConnectionStatus == FlarmWifiConnectionStatus.WaitingForPrompt)
            {
                if (incomingString.Length >= 5)
                {
                    if (incomingString.ToString() == "PASS?")
                    {
                        ConnectionStatus = FlarmWifiConnectionStatus.Authenticating;
                        incomingString.Clear();
                        // When no key has been set, a fixed fallback key is sent.
                        await SendData(stream, AirConnectKey != null ? AirConnectKey : "1234");
                        return;
                    }
                    else
                        ConnectionStatus = FlarmWifiConnectionStatus.Connected;
                }
            }
            else if (ConnectionStatus == FlarmWifiConnectionStatus.Authenticating)
            {
                if (incomingString.Equals("AOK"))
                {
                    incomingString.Clear();
                    ConnectionStatus = FlarmWifiConnectionStatus.Connected;
                    return;
                }
                else
                    ConnectionStatus = FlarmWifiConnectionStatus.Connected;
            }

            // Text that the handshake did not consume goes to the inherited AppendBuffer, and the
            // accumulator is then emptied so each read's text is passed on only once.
            AppendBuffer(incomingString.ToString());
            incomingString.Clear();
        }

        /// <summary>
        /// Does nothing once closed. A failed write tears the link down, and the timer then
        /// reconnects.
        /// </summary>
        async Task SendData(NetworkStream stream, string data)
        {
            if (closed)
                return;

            var toSend = Encoding.ASCII.GetBytes(data);

            try
            {
                await stream.WriteAsync(toSend, 0, toSend.Length);
            }
            catch
            {
                HardDisconnect();
            }
        }

        FlarmWifiConnectionStatus ConnectionStatus
        {
            get
            {
                return connectionStatus;
            }
            set
            {
                // Setting the same value again does nothing, so the timestamp and OnConnected fire
                // only on a real change of state.
                if (value != connectionStatus)
                {
                    connectionStatus = value;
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
