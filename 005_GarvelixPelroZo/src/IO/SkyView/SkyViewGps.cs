using System;
using System.IO;
using Garvelix.Aviation;
using Garvelix.PelroZo.IO.Devices.Transport;
using Garvelix.PelroZo.Navigation;

namespace Garvelix.PelroZo.IO.SkyView
{
	/// <summary>
	/// A SkyView display on the local network: it sends its GPS as NMEA sentences over UDP, and a
	/// route sent back to it (to the address its sentences come from) is a Garmin flight plan.
	/// ConnectedToDevice is raised, on the network thread, when its data first arrives.
	/// </summary>
	class SkyViewGps : NmeaDevice
	{
		/// <summary>
		/// The port of NMEA 0183 over IP.
		/// </summary>
		public const int UdpListeningPort = 10110;

		UdpTransport transport;

		public event EventHandler ConnectedToDevice;

		public SkyViewGps()
			: this(new UdpTransport())
		{
		}

		SkyViewGps(UdpTransport transport)
			: base(transport)
		{
			this.transport = transport;
		}

		public void Open()
		{
			transport.Open(UdpListeningPort);
		}

		protected override void OnTransportConnectionStatusChanged()
		{
			base.OnTransportConnectionStatusChanged();

			if (transport.IsConnected && ConnectedToDevice != null)
				ConnectedToDevice(this, EventArgs.Empty);
		}

		/// <summary>
		/// Sends the journey as a Garmin flight plan; before the device has been heard from there
		/// is nowhere to send it.
		/// </summary>
		public void TransferFlightplan(Journey journey, DataManager dataManager)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				new GfpFileExport().ExportTo(null, stream, journey, dataManager, ApplicationEnvironment.ProductName);
				byte[] bytes = stream.ToArray();
				transport.SendBytes(bytes, 0, bytes.Length);
			}
		}
	}
}
