/*
 * TCP transport that connects to a stored endpoint, reads incoming bytes in an async loop and
 * hands each chunk to BytesReceived. A connection failure, a closed stream or a read error ends in
 * Disconnected. After that, Heartbeat reconnects unless Close was called, and it also drops a link
 * that has been silent for ten seconds after its first data. Status changes raise
 * ConnectionStatusChanged.
 */
using System;
using System.Drawing.Imaging;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Garvelix.PelroZo.IO.Devices.Transport
{
  internal class TcpTransport : IDeviceTransport
  {
    public event EventHandler ConnectionStatusChanged;

    private const int DISCONNECTTHRESHOLDSECONDS = 10;

    private IPEndPoint target;
    private bool closed;
    private TcpConnectionStatus connectionStatus;
    private TcpClient tcpClient;
    private NetworkStream networkStream;
    private DateTime lastDataReceived;

    public TcpTransport()
    {
    }

    public void Open(IPEndPoint target)
    {
      if (this.closed || this.tcpClient != null)
      {
        throw new InvalidOperationException();
      }
      this.target = target;
      this.Connect(target);
    }

    public void Close()
    {
      this.closed = true;
      this.HardDisconnect();
    }

    /// <summary>
    /// Because it is async void, Connect hands control back to Open or Heartbeat at the first await
    /// with status Connecting. Success, failure and the end of the read loop are reported only
    /// through status changes and LastConnectionError.
    /// </summary>
    private async void Connect(IPEndPoint target)
    {
      if (this.ConnectionStatus != TcpConnectionStatus.Disconnected)
      {
        throw new InvalidOperationException();
      }
      this.ConnectionStatus = TcpConnectionStatus.Connecting;
      this.lastDataReceived = DateTime.MinValue;

      TcpClient tcpClient = new TcpClient();
      NetworkStream networkStream;
      try
      {
        await tcpClient.ConnectAsync(target.Address, target.Port);
        networkStream = tcpClient.GetStream();

        this.tcpClient = tcpClient;
        this.networkStream = networkStream;
      }
      catch (Exception ex)
      {
        try
        {
          tcpClient.Close();
        }
        catch
        {
        }

        SocketException socketException = ex as SocketException;
        // A socket timeout gets its own message; other errors keep the exception text.
        if (socketException != null && socketException.SocketErrorCode == SocketError.TimedOut)
        {
          this.LastConnectionError = "Connection Timed Out";
        }
        else
        {
          this.LastConnectionError = ex.Message;
        }

        this.ConnectionStatus = TcpConnectionStatus.Disconnected;
        return;
      }

      this.ConnectionStatus = TcpConnectionStatus.Connected;

      // The same 4096-byte buffer is reused for every read, so BytesReceived handlers must use the
      // data before returning.
      byte[] buffer = new byte[4096];
      while (!this.closed)
      {
        int read;
        try
        {
          // Any read exception, including one caused by the client being closed elsewhere, counts
          // as a zero-byte read and ends the loop.
          read = await networkStream.ReadAsync(buffer, 0, buffer.Length);
        }
        catch
        {
          read = 0;
        }
        if (read == 0)
        {
          break;
        }

        this.lastDataReceived = DateTime.UtcNow;

        if (this.BytesReceived != null)
        {
          this.BytesReceived(buffer, 0, read);
        }
      }

      try
      {
        // Closes the client created by this call, not the one held in the field.
        tcpClient.Close();
      }
      catch
      {
      }

      this.ConnectionStatus = TcpConnectionStatus.Disconnected;
    }

    public void Heartbeat()
    {
      // target is null until Open, so only a transport that was opened and not closed reconnects.
      if (this.ConnectionStatus == TcpConnectionStatus.Disconnected && !this.closed && this.target != null)
      {
        this.Connect(this.target);
      }

      if (this.ConnectionStatus == TcpConnectionStatus.Connected)
      {
        if (this.lastDataReceived != DateTime.MinValue && DateTime.UtcNow >= this.lastDataReceived.AddSeconds(DISCONNECTTHRESHOLDSECONDS))
        {
          this.LastConnectionError = "Device Timed Out";
          this.HardDisconnect();
        }
      }
    }

    private void HardDisconnect()
    {
      if (this.tcpClient != null)
      {
        try
        {
          this.tcpClient.Close();
        }
        catch
        {
        }
        this.tcpClient = null;
        this.networkStream = null;
      }
      this.ConnectionStatus = TcpConnectionStatus.Disconnected;
    }

    public void SendBytes(byte[] buffer, int start, int length)
    {
      // Sends made before the connection completes, or after a disconnect, are dropped silently.
      if (this.networkStream == null)
      {
        return;
      }
      try
      {
        this.networkStream.Write(buffer, start, length);
      }
      catch
      {
        this.LastConnectionError = "Error During Send";
        this.HardDisconnect();
      }
    }

    private TcpConnectionStatus ConnectionStatus
    {
      get { return this.connectionStatus; }
      set
      {
        // Only real changes raise the event.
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
          case TcpConnectionStatus.Connecting:
            return "Connecting to Device";
          case TcpConnectionStatus.Connected:
            return "Connected";
          case TcpConnectionStatus.Disconnected:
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
        return this.connectionStatus == TcpConnectionStatus.Connected;
      }
    }

    public BytesReceived BytesReceived { get; set; }

    public string LastConnectionError { get; private set; }
  }
}
