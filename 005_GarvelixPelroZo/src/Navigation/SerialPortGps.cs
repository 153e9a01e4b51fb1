/*
 * Reads GPS data from a serial port and passes it as ASCII text to the NMEA parser buffer of the
 * base class. IsOpen depends only on whether a port object is held. Open creates the port, hooks
 * its events and reports the connection. Close unhooks the events, drops the port and clears the
 * buffer. Port errors other than framing and TXFull close the port and raise ConnectionLost.
 */
namespace Garvelix.PelroZo.Navigation
{
    using System.IO.Ports;

    class SerialPortGps : NmeaSentenceParser
    {
        public SerialPortGps()
        {
        }

        public override void Open(string portName, int baudRate)
        {
            if (portName == null)
                throw new System.ArgumentNullException(nameof(portName));
            if (this.IsOpen)
                throw new System.InvalidOperationException();

            // Clears any partial sentence left over from an earlier connection, so new data is not
            // appended to it.
            this.ResetBuffer();

            try
            {
                // Only the port name and baud rate vary, and the framing is fixed at 8 data bits,
                // no parity and one stop bit.
                this.netPort = new System.IO.Ports.SerialPort(portName, baudRate, System.IO.Ports.Parity.None, 8, System.IO.Ports.StopBits.One);
                this.netPort.DataReceived += this.OnNetPortDataReceived;
                this.netPort.ErrorReceived += this.OnNetPortErrorReceived;
                this.netPort.Open();

                this.OnConnectionEstablished();
            }
            catch
            {
                // If the port object exists, Close unhooks its handlers and clears it. If
                // construction failed, netPort is still null and Close does nothing.
                this.Close();
                throw;
            }
        }

        void OnNetPortErrorReceived(object sender, System.IO.Ports.SerialErrorReceivedEventArgs e)
        {
            if (e.EventType == System.IO.Ports.SerialError.Frame
                || e.EventType == System.IO.Ports.SerialError.TXFull)
            {
                // Just a GPS glitch - ignore.
                return;
            }

            // Any other error ends the connection. The port is closed first, so IsOpen is already
            // false when ConnectionLost is raised.
            this.Close();
            this.OnConnectionLost(new ConnectionLostEventArgs(null));
        }

        void OnNetPortDataReceived(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
        {
            string chunk = null;
            try
            {
                // Reads only the bytes available right now, so one sentence may arrive split
                // across several chunks, and the base buffer must join them.
                var buffer = new byte[this.netPort.BytesToRead];
                var chunkLength = this.netPort.Read(buffer, 0, buffer.Length);
                chunk = System.Text.Encoding.ASCII.GetString(buffer, 0, chunkLength);
            }
            catch
            {
            }

            // A failed read leaves chunk null and is dropped without comment, so a glitch never
            // reaches the parser.
            if (chunk != null)
                this.AppendBuffer(chunk);
        }

        public override void Close()
        {
            if (this.IsOpen)
            {
                // The handlers are removed before closing, so no data or error events arrive while
                // the port is being torn down.
                this.netPort.DataReceived -= this.OnNetPortDataReceived;
                this.netPort.ErrorReceived -= this.OnNetPortErrorReceived;

                try
                {
                    this.netPort.Close();
                }
                catch
                {
                }

                this.netPort = null;
                // After the reference is cleared, IsOpen becomes false and Open can be called
                // again.
                this.ResetBuffer();
                this.OnConnectionClosed();
            }
        }

        public override bool IsOpen
        {
            get { return this.netPort != null; }
        }

        System.IO.Ports.SerialPort netPort;
    }
}
