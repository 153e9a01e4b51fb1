/*
 * Adapts a device connection to the FlarmParser base. The constructor subscribes to the connection
 * and requests sentence output. Each received line goes back into the parser buffer with its CRLF
 * restored, and Close marks the status change that follows as expected.
 */
using System;
using Garvelix.PelroZo.Navigation;

namespace Garvelix.PelroZo.IO.PowerFlarm
{
	internal class ButterflyConnectParser : FlarmParser
	{
		private ButterflyConnect connection;
		private bool expectingDisconnect;
		public ButterflyConnectParser(ButterflyConnect connection, OtherAircraftService aircraftService, GroundstationMonitoring groundstationMonitoring)
			: base(aircraftService, groundstationMonitoring)
		{
			this.connection = connection;
			if (connection != null)
			{
				connection.ConnectionStatusChanged += OnConnectionStatusChanged;
				connection.IncomingSentence += OnIncomingSentence;
				// Request NMEAOUT output
				connection.SendSentence("$PFLAC,S,NMEAOUT,61");
			}
		}

		/// <summary>
		/// After Connected, the connection only ever changes to Disconnected, so any change that
		/// Close did not cause is reported as a lost connection.
		/// </summary>
		void OnConnectionStatusChanged(object sender, EventArgs e)
		{
			if (!expectingDisconnect)
			{
				OnConnectionLost(new ConnectionLostEventArgs(null));
			}
		}

		void OnIncomingSentence(Object sender, IncomingSentenceEventArgs e)
		{
			AppendBuffer(e.Sentence + "\r\n");
		}

		public override bool IsOpen
		{
			get { return connection != null; }
		}

		public override void Close()
		{
			expectingDisconnect = true;
			if (connection != null)
			{
				connection.HardDisconnect();
			}
		}
	}
}
