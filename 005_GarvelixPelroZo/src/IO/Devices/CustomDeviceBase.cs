/*
 * Base for custom devices that pairs a transport with a device definition, both set once at
 * construction, and passes heartbeats on to the transport; an override of Heartbeat that skips the
 * base call stops the transport from receiving them.
 */
using Garvelix.PelroZo.IO.Devices.Transport;

namespace Garvelix.PelroZo.IO.Devices
{
	internal abstract class CustomDeviceBase : ITransportObject
	{
		#region Constructor

		protected CustomDeviceBase(IDeviceTransport transport, CustomDeviceDefinition device)
		{
			this.transport = transport;
			this.device = device;
		}

		#endregion Constructor

		#region Methods

		public virtual void Heartbeat()
		{
			transport.Heartbeat();
		}

		#endregion Methods

		#region Properties

		public IDeviceTransport Transport
		{
			get { return transport; }
		}

		public CustomDeviceDefinition Device
		{
			get { return device; }
		}

		#endregion  Properties

		#region Fields

		private IDeviceTransport transport;
		private CustomDeviceDefinition device;

		#endregion Fields
	}
}
