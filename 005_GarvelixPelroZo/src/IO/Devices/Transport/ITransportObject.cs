namespace Garvelix.PelroZo.IO.Devices.Transport
{
  /// <summary>
  /// A device (autopilot, radio, custom device) that talks through a transport.
  /// </summary>
  internal interface ITransportObject
  {
    IDeviceTransport Transport { get; }
  }
}
