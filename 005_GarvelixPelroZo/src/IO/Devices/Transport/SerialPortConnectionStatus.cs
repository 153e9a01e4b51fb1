/*
 * Three states of a serial port link: disconnected, connecting, connected.
 */
namespace Garvelix.PelroZo.IO.Devices.Transport
{
  internal enum SerialPortConnectionStatus
  {
    Disconnected,
    Connecting,
    Connected
  }
}
