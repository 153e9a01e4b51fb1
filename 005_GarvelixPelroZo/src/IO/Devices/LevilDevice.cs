using System;
using System.Text;
using Garvelix.PelroZo.IO.Devices.Transport;
using Garvelix.PelroZo.Navigation;

namespace Garvelix.PelroZo.IO.Devices
{
	/// <summary>
	/// A Levil receiver: GDL90 on UDP, and it passes the route guidance that we send back to it
	/// (an NMEA RMB sentence each second) on to an autopilot.
	/// </summary>
	internal class LevilDevice : Gdl90Device
	{
		public const int UdpListeningPort = 4000;

		private IDeviceTransport transport;
		private ApplicationEnvironment environment;
		private AutopilotState state;

		public bool SendAutopilotMessages { get; set; } = true;

		public LevilDevice(IDeviceTransport transport, ApplicationEnvironment environment)
			: base(transport, environment.InFlightServices.OtherAircraftService, environment.InFlightServices.TacticalRainfallOverlay, environment.TafMetarContainer, environment.InFlightServices.GroundstationMonitoring)
		{
			this.transport = transport;
			this.environment = environment;
			this.state = new AutopilotState();
		}

		public override void OneSecondTimer()
		{
			base.OneSecondTimer();

			if (!transport.IsConnected || !SendAutopilotMessages)
				return;

			// The UDP transport answers the address that the device sends from.
			string info = Autopilot.GenerateGprmb(environment.InFlightServices.NavigationData, environment.InFlightServices.CourseGuard, environment.DataManager.WaypointManager, state);
			byte[] encodedMessage = Encoding.ASCII.GetBytes(NmeaDevice.WrapSentence(info));
			transport.SendBytes(encodedMessage, 0, encodedMessage.Length);
		}
	}
}
