/*
 * Serial port transport that opens a port at 8 data bits, no parity and one stop bit, and forwards
 * arriving bytes to the BytesReceived delegate. Open records the port name and baud rate. When
 * opening fails or the link drops, later Heartbeat calls reopen the port until Close is called.
 * Heartbeat also drops a link that has been silent for ten seconds after receiving data. Every
 * status change raises ConnectionStatusChanged.
 */
using System;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Garvelix.PelroZo.IO.Devices.Transport
{
  internal class SerialPortTransport : IDeviceTransport
  {
    public event EventHandler ConnectionStatusChanged;

    private const int DISCONNECTTHRESHOLDSECONDS = 10;

    private string portName;
    private int baudRate;
    private bool closed;
    private SerialPortConnectionStatus connectionStatus;
    private SerialPort serialPort;
    private DateTime lastDataReceived;

    public SerialPortTransport()
    {
    }

    /// <summary>
    /// Parses "portName,baudRate", for example "COM3,9600". Fewer than two fields or a non-integer
    /// rate return null, and extra fields are ignored. A port that fails to open still yields a
    /// transport, left disconnected with LastConnectionError set, for Heartbeat to retry.
    /// </summary>
    public static SerialPortTransport CreateFromSerialization(string s)
    {
      string[] split = s.Split(',');
      if (split.Length < 2)
      {
        return null;
      }
      string portName = split[0];
      int baudRate;
      if (!int.TryParse(split[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out baudRate))
      {
        return null;
      }
      SerialPortTransport transport = new SerialPortTransport();
      transport.Open(portName, baudRate);
      return transport;
    }

    public string SerializationString { get { return this.portName + "," + this.baudRate.ToString(CultureInfo.InvariantCulture); } }

    public void Open(string portName, int baudRate)
    {
      // Open may succeed once per instance: a second call, or a call after Close, throws.
      if (this.closed || this.serialPort != null)
      {
        throw new InvalidOperationException();
      }

      this.portName = portName;
      this.baudRate = baudRate;
      this.CreateAndOpenPort(portName, baudRate);
    }

    public void Close()
    {
      this.closed = true;
      this.HardDisconnect();
    }

    private void CreateAndOpenPort(string portName, int baudRate)
    {
      if (this.ConnectionStatus != SerialPortConnectionStatus.Disconnected)
      {
        throw new InvalidOperationException();
      }
      this.ConnectionStatus = SerialPortConnectionStatus.Connecting;
      // MinValue means no data yet. This keeps the silence timeout in Heartbeat from firing before
      // the first bytes arrive.
      this.lastDataReceived = DateTime.MinValue;

      try
      {
        SerialPort port = new SerialPort(portName, baudRate, Parity.None, 8, StopBits.One);
        port.Open();
        this.serialPort = port;
      }
      catch (Exception ex)
      {
        this.LastConnectionError = ex.Message;
        this.ConnectionStatus = SerialPortConnectionStatus.Disconnected;
        return;
      }

      // Handlers are attached only after the port has opened, and HardDisconnect detaches them
      // before closing.
      this.serialPort.DataReceived += this.OnSerialPortDataReceived;
      this.serialPort.ErrorReceived += this.OnSerialPortErrorReceived;
      this.ConnectionStatus = SerialPortConnectionStatus.Connected;
    }

    private void OnSerialPortErrorReceived(object sender, SerialErrorReceivedEventArgs e)
    {
      // Frame and TXFull errors are tolerated. Any other serial error drops the port and leaves
      // reconnection to Heartbeat.
      if (e.EventType == SerialError.Frame || e.EventType == SerialError.TXFull)
        return;

      this.LastConnectionError = e.EventType.ToString() + " Error Received";
      this.HardDisconnect();
    }

    private void OnSerialPortDataReceived(object sender, SerialDataReceivedEventArgs e)
    {
      this.lastDataReceived = DateTime.UtcNow;

      try
      {
        // Reads the bytes available now and passes on the count actually read. Read failures are
        // swallowed, which leaves the timeout or the error handler to notice a dead port.
        byte[] readBytes = new byte[this.serialPort.BytesToRead];
        int read = this.serialPort.Read(readBytes, 0, readBytes.Length);

        if (this.BytesReceived != null)
        {
          this.BytesReceived(readBytes, 0, read);
        }
      }
      catch
      {
      }
    }

    public void Heartbeat()
    {
      // portName stays null until Open, so a transport that was never opened never connects on its
      // own.
      if (this.ConnectionStatus == SerialPortConnectionStatus.Disconnected && !this.closed && this.portName != null)
      {
        this.CreateAndOpenPort(this.portName, this.baudRate);
      }
      if (this.ConnectionStatus == SerialPortConnectionStatus.Connected)
      {
        // Needs at least one earlier read. With last data at t = 0, the first heartbeat at t of 10
        // s or later drops the link.
        if (this.lastDataReceived != DateTime.MinValue && DateTime.UtcNow >= this.lastDataReceived.AddSeconds(DISCONNECTTHRESHOLDSECONDS))
        {
          this.LastConnectionError = "Device Timed Out";
          this.HardDisconnect();
        }
      }
    }

    private void HardDisconnect()
    {
      if (this.serialPort != null)
      {
        this.serialPort.DataReceived -= this.OnSerialPortDataReceived;
        this.serialPort.ErrorReceived -= this.OnSerialPortErrorReceived;
        try
        {
          this.serialPort.Close();
          this.serialPort.Dispose();
        }
        catch
        {
        }
        this.serialPort = null;
      }
      this.ConnectionStatus = SerialPortConnectionStatus.Disconnected;
    }

    public void SendBytes(byte[] buffer, int start, int length)
    {
      // Writes with no open port are dropped silently. A failed write disconnects, and Heartbeat
      // reopens the port later.
      if (this.serialPort == null || !this.serialPort.IsOpen)
      {
        return;
      }
      try
      {
        this.serialPort.Write(buffer, start, length);
      }
      catch
      {
        this.LastConnectionError = "Error During Write";
        this.HardDisconnect();
      }
    }

    private SerialPortConnectionStatus ConnectionStatus
    {
      get { return this.connectionStatus; }
      set
      {
        // The event is raised only on an actual change, so repeated HardDisconnect calls notify
        // once.
        if (value != this.connectionStatus)
        {
          this.connectionStatus = value;
          this.OnConnectionStatusChanged(EventArgs.Empty);
        }
      }
    }

    public string FriendlyConnectionStatus
    {
      get
      {
        switch (this.ConnectionStatus)
        {
          case SerialPortConnectionStatus.Connecting:
            return "Opening Port";
          case SerialPortConnectionStatus.Connected:
            return "Port Open";
          case SerialPortConnectionStatus.Disconnected:
          default:
            return "Not Connected";
        }
      }
    }

    protected virtual void OnConnectionStatusChanged(EventArgs e)
    {
      this.ConnectionStatusChanged?.Invoke(this, e);
    }

    public bool IsConnected
    {
      get
      {
        return this.connectionStatus == SerialPortConnectionStatus.Connected;
      }
    }

    public BytesReceived BytesReceived { get; set; }

    public string LastConnectionError { get; private set; }
  }
}
