/*
 * Three states of a TCP link: disconnected, connecting, connected.
 */
namespace Garvelix.PelroZo.IO.Devices.Transport
{
  internal enum TcpConnectionStatus
  {
    Disconnected,
    Connecting,
    Connected
  }
}
