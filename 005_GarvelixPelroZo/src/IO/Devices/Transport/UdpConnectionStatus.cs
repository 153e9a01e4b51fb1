/*
 * UDP link states, with WaitingForData between Disconnected and Connected.
 */
namespace Garvelix.PelroZo.IO.Devices.Transport
{
    internal enum UdpConnectionStatus
    {
        Disconnected,
        WaitingForData,
        Connected
    }
}
