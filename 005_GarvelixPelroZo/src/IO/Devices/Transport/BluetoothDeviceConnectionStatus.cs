/*
 * Connection states a Bluetooth device transport can be in, including scanning.
 */
namespace Garvelix.PelroZo.IO.Devices.Transport;

internal enum BluetoothDeviceConnectionStatus
        {
            NotConnected,
            Connecting,
            Negotiating,
            Connected,
            Scanning
        }
