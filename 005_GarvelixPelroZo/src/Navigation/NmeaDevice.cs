using System;
using System.Text;
using Garvelix.PelroZo.IO.Devices.Transport;

namespace Garvelix.PelroZo.Navigation
{
    /// <summary>
    /// An NMEA receiver on a device transport (Bluetooth, serial, TCP, UDP): the transport's bytes
    /// are cut into lines, each line goes through OnTransportStringReceived (where a subclass can
    /// take handshake lines) to the NMEA parser, and each parsed position through PushPosition
    /// (where a subclass can amend it) before it is published. The transport is opened by whoever
    /// created it.
    /// </summary>
    abstract class NmeaDevice : NmeaSentenceParser, ITransportObject
    {
        IDeviceTransport transport;
        StringBuilder line = new StringBuilder();

        protected NmeaDevice(IDeviceTransport transport)
        {
            this.transport = transport;
            ResetBuffer();

            transport.BytesReceived = OnBytesReceived;
            transport.ConnectionStatusChanged += delegate { OnTransportConnectionStatusChanged(); };
        }

        public IDeviceTransport Transport
        {
            get { return transport; }
        }

        public override bool IsOpen
        {
            get { return transport.IsConnected; }
        }

        /// <summary>
        /// The transport is opened by its creator with its own address; a port name and baud rate
        /// mean nothing to it.
        /// </summary>
        public override void Open(string portName, int baud)
        {
            throw new NotSupportedException();
        }

        public override void Close()
        {
            transport.Close();
        }

        /// <summary>
        /// The transport's heartbeat reconnects a dropped link and notices a silent one.
        /// </summary>
        public override void OneSecondTimer()
        {
            base.OneSecondTimer();
            transport.Heartbeat();
        }

        public override NoLocationStatus GetNoLocationMessage(out string message, out string submessage)
        {
            if (!transport.IsConnected)
            {
                message = transport.LastConnectionError ?? transport.FriendlyConnectionStatus;
                submessage = null;
                return NoLocationStatus.NoDevice;
            }
            return base.GetNoLocationMessage(out message, out submessage);
        }

        /// <summary>
        /// Adds the checksum and line end to a sentence that starts with '$'.
        /// </summary>
        public static string WrapSentence(string sentenceWithoutChecksum)
        {
            int checksum = GenerateChecksum(sentenceWithoutChecksum, 1, sentenceWithoutChecksum.Length - 1);
            return sentenceWithoutChecksum + "*" + checksum.ToString("X2") + "\r\n";
        }

        private void OnBytesReceived(byte[] bytes, int start, int length)
        {
            // NMEA is ASCII; a line ends at LF, and a CR before it is dropped.
            for (int i = start; i < start + length; i++)
            {
                char c = (char)bytes[i];
                if (c == '\n')
                {
                    string s = line.ToString();
                    line.Clear();
                    OnTransportStringReceived(s);
                }
                else if (c != '\r')
                {
                    line.Append(c);
                }
            }
        }

        /// <summary>
        /// A connect or disconnect starts the stream afresh, so no half line or half-built fix
        /// carries over.
        /// </summary>
        protected virtual void OnTransportConnectionStatusChanged()
        {
            line.Clear();
            ResetBuffer();
        }

        protected virtual void OnTransportStringReceived(string s)
        {
            AppendBuffer(s + "\r\n");
        }

        protected override void OnPositionChanged(PositionChangedEventArgs e)
        {
            PushPosition(e.Position);
        }

        protected virtual void PushPosition(NativeGpsPosition position)
        {
            base.OnPositionChanged(new PositionChangedEventArgs(position));
        }
    }
}
