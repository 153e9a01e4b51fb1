/*
 * Abstract base for radio devices: it holds the transport given at construction, has an
 * overridable Heartbeat that does nothing by default, and leaves SendFrequency to subclasses.
 */
using System.Drawing.Imaging;
using Garvelix.Aviation;
using Garvelix.PelroZo.IO.Devices.Transport;

namespace Garvelix.PelroZo.IO.Devices
{
  internal abstract class RadioDevice : ITransportObject
  {
    private IDeviceTransport transport;

    public RadioDevice(IDeviceTransport transport)
    {
      this.transport = transport;
    }

    public virtual void Heartbeat()
    {
    }

    public IDeviceTransport Transport
    {
      get { return this.transport; }
    }

    public abstract bool SendFrequency(RadioService service, RadioFrequencySlot slot);
  }
}
