/*
 * Listens for UDP datagrams on a local port, passes each non-empty one to the BytesReceived
 * delegate and sends outgoing bytes back to the endpoint of the latest non-empty datagram. The
 * status moves from Disconnected to WaitingForData when a socket is bound with a receive pending,
 * then to Connected when the first receive completes without error. Heartbeat, called from
 * outside, reopens a dropped socket and drops one after ten seconds of silence; Close stops all
 * reopening.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.Net;

namespace Garvelix.PelroZo.IO.Devices.Transport
{
    internal class UdpTransport : IDeviceTransport
    {
        private const int DISCONNECTTHRESHOLDSECONDS = 10;

        private UdpClient udpClient;
        private int listeningPort;
        private bool closed;
        private bool timedOut;
        private IPEndPoint lastDataReceivedFrom;
        private UdpConnectionStatus connectionStatus;
        private DateTime lastDataReceived;
        private DateTime lastPortOpened;

        public event EventHandler ConnectionStatusChanged;

        public UdpTransport()
        {
        }

        /// <summary>
        /// Only one Open per instance: a second call, or any call after Close, throws.
        /// </summary>
        public void Open(int listeningPort)
        {
            if (closed || udpClient != null)
                throw new InvalidOperationException();
            this.listeningPort = listeningPort;
            OpenSocket();
        }

        public void Close()
        {
            closed = true;
            HardDisconnect();
        }

        private void OpenSocket()
        {
            if (ConnectionStatus != UdpConnectionStatus.Disconnected)
                throw new InvalidOperationException();
            try
            {
                UdpClient udpClient = new UdpClient();
                udpClient.ExclusiveAddressUse = false;
                // Address reuse with non-exclusive use lets this socket bind a port that another
                // socket also holds.
                udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                udpClient.Client.Bind(new IPEndPoint(IPAddress.Any, this.listeningPort));
                // The field is set only after Bind succeeds; on failure the error is recorded and
                // the status stays Disconnected, so the next Heartbeat tries again.
                this.udpClient = udpClient;
            }
            catch (Exception ex)
            {
                LastConnectionError = ex.Message;
                return;
            }
            lastPortOpened = DateTime.UtcNow;
            try
            {
                // The status is set before BeginReceive so that a callback completing at once and
                // setting Connected is not overwritten back to WaitingForData. The state value
                // true marks the first receive after opening.
                ConnectionStatus = UdpConnectionStatus.WaitingForData;
                udpClient.BeginReceive(OnDataReceived, true);
            }
            catch (Exception ex)
            {
                HardDisconnect();
                LastConnectionError = ex.Message;
                return;
            }
            lastPortOpened = DateTime.UtcNow;
        }

        private void OnDataReceived(IAsyncResult result)
        {
            // Close or HardDisconnect may already have dropped the socket by the time this
            // callback runs.
            if (udpClient == null)
                return;
            byte[] buffer = null;
            IPEndPoint sender = new IPEndPoint(IPAddress.Any, 0);
            try
            {
                byte[] bufferLocal = udpClient.EndReceive(result, ref sender);
                if (bufferLocal.Length > 0)
                {
                    buffer = bufferLocal;
                    lastDataReceived = DateTime.UtcNow;
                    lastDataReceivedFrom = sender;
                    LastConnectionError = null;
                    timedOut = false;
                }

            }
            catch
            {
                HardDisconnect();
                return;
            }
            // Only the first receive after an open carries true, so this moves WaitingForData to
            // Connected once per socket, even for an empty datagram.
            if ((bool)result.AsyncState)
            {
                ConnectionStatus = UdpConnectionStatus.Connected;
            }
            // The delegate runs on the callback thread before the next receive is posted, so
            // further datagrams are not read until it returns.
            if (buffer != null && BytesReceived != null)
                BytesReceived(buffer, 0, buffer.Length);
            try
            {
                if (udpClient != null)
                    udpClient.BeginReceive(OnDataReceived, false);
            }
            catch (Exception ex)
            {
                LastConnectionError = ex.Message;
                HardDisconnect();
            }
        }

        public void Heartbeat()
        {
            if (ConnectionStatus == UdpConnectionStatus.Disconnected && !closed && listeningPort != 0)
                OpenSocket();
            // A Connected socket with no data for ten seconds is closed and timedOut is set. The
            // next Heartbeat reopens it, and while it waits for data the branch below reports how
            // long the device has been silent.
            if (ConnectionStatus == UdpConnectionStatus.Connected && lastDataReceived != DateTime.MinValue && DateTime.UtcNow >= lastDataReceived.AddSeconds(DISCONNECTTHRESHOLDSECONDS))
            {
                LastConnectionError = "Device Timed Out";
                timedOut = true;
                HardDisconnect();
            }
            if (ConnectionStatus == UdpConnectionStatus.WaitingForData && timedOut)
            {
                // For example, if data last arrived 25.4 seconds ago, the message reads Device
                // Offline for 25 Seconds.
                int seconds = (int)Math.Round((DateTime.UtcNow - lastDataReceived).TotalSeconds);
                LastConnectionError = String.Format("Device Offline for {0} Seconds", seconds);
            }
        }

        private void HardDisconnect()
        {
            if (udpClient != null)
            {
                try
                {
                    udpClient.Close();
                }
                catch
                {
                }
                udpClient = null;
                lastPortOpened = DateTime.MinValue;
            }
            ConnectionStatus = UdpConnectionStatus.Disconnected;
        }

        public void SendBytes(byte[] buffer, int start, int length)
        {
            // Nothing is sent until a non-empty datagram has arrived, because replies go only to
            // its sender.
            if (lastDataReceivedFrom == null)
                return;
            try
            {
                // A nonzero start copies the tail first: start 4 with length 10 sends buffer bytes
                // 4 to 13.
                udpClient.Send(start == 0 ? buffer : buffer.Skip(start).ToArray(), length, lastDataReceivedFrom);
            }
            catch
            {
                LastConnectionError = "Error During Send";
                HardDisconnect();
            }
        }

        private UdpConnectionStatus ConnectionStatus
        {
            get
            {
                return connectionStatus;
            }
            set
            {
                // The event fires only on a real change, on whichever thread sets the status,
                // which may be the receive callback thread.
                if (value != connectionStatus)
                {
                    connectionStatus = value;
                    OnConnectionStatusChanged(EventArgs.Empty);
                }
            }
        }

        public string FriendlyConnectionStatus
        {
            get
            {
                switch (ConnectionStatus)
                {
                    case UdpConnectionStatus.Disconnected:
                        return "Not Connected";

                    case UdpConnectionStatus.WaitingForData:
                        return "Waiting for Device";

                    case UdpConnectionStatus.Connected:
                        return "Connected";

                    default:
                        return "Not Connected";
                }
            }
        }

        protected virtual void OnConnectionStatusChanged(EventArgs e)
        {
            if (ConnectionStatusChanged != null)
                ConnectionStatusChanged(this, e);
        }

        public bool IsConnected
        {
            get
            {
                return ConnectionStatus == UdpConnectionStatus.Connected;
            }
        }

        public BytesReceived BytesReceived
        {
            get;
            set;
        }

        public string LastConnectionError
        {
            get;
            private set;
        }
    }
}
