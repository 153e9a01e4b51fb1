using System;

namespace Garvelix.PelroZo.IO.Devices.Transport
{
  /// <summary>
  /// Receives the bytes a transport has read: buffer[start .. start + length).
  /// </summary>
  internal delegate void BytesReceived(byte[] buffer, int start, int length);

  /// <summary>
  /// A byte link to an external device (Bluetooth LE serial, serial port, TCP or UDP). Each
  /// transport is opened in its own way and then driven by Heartbeat about once a second.
  /// </summary>
  internal interface IDeviceTransport
  {
    event EventHandler ConnectionStatusChanged;

    BytesReceived BytesReceived { get; set; }

    bool IsConnected { get; }

    string FriendlyConnectionStatus { get; }

    string LastConnectionError { get; }

    void SendBytes(byte[] buffer, int start, int length);

    void Heartbeat();

    void Close();
  }
}
