/*
 * Reads traffic data from a PowerFlarm over a ButterflyConnect link and passes it on to the
 * aircraft and warning services. Incoming sentences are appended to the NMEA parser's buffer, and
 * proprietary ones arrive at ProcessUnknownSentence. There, PFLAA becomes an aircraft sighting,
 * and PFLAU may add a bearingless sighting and always sets or clears the current traffic warning.
 * Both use the own position remembered from PositionChanged to turn relative offsets into
 * altitudes and positions. Sightings and the warning wait under a lock on the sighting list until
 * DispatchOtherData hands them on as one batch.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.Properties;


namespace Garvelix.PelroZo.IO.PowerFlarm
{
	/// <summary>
	///     PowerFlarm connection class.
	/// </summary>
	internal class PowerFlarm : NmeaSentenceParser
	{
		private ButterflyConnect connection;
		private OtherAircraftService aircraftService;
		private WarningService warningService;

		private bool expectingDisconnect;

		/// <summary>
		/// Sightings collected since the last dispatch; locking this list also guards
		/// trafficWarning.
		/// </summary>
		private List<OtherAircraftSightingBase> aircraftSightings;
		/// <summary>
		/// Current warning from the last PFLAU; null means none, and the value is sent again on
		/// every dispatch.
		/// </summary>
		private TrafficWarning trafficWarning;

		/// <summary>
		/// Own position from the base parser; PFLAA is ignored until it has a latitude, longitude
		/// and altitude.
		/// </summary>
		private NativeGpsPosition lastPosition;
		
		
		
		/// <summary>
		///     Initialises a new PowerFlarm.
		/// </summary>
		public PowerFlarm(ButterflyConnect connection, OtherAircraftService aircraftService, WarningService warningService)
		{
			this.connection = connection;
			this.aircraftService = aircraftService;
			this.warningService = warningService;
			this.aircraftSightings = new List<OtherAircraftSightingBase>();
			
			this.PositionChanged += this.OnOwnPositionChanged;
			
			if (connection != null)
			{
				connection.ConnectionStatusChanged += this.OnConnectionStatusChanged;
				connection.IncomingSentence += this.OnIncomingSentence;
				// Sends a fixed PFLAC sentence to the device as soon as the connection is
				// attached.
				connection.SendSentence("$PFLAC,S,NMEAOUT,61");
			}
		}

		/// <summary>
		///     When our own position changes, we need to update the GPS data used for the calculations.
		/// </summary>
		private void OnOwnPositionChanged(object sender, PositionChangedEventArgs e)
		{
			this.lastPosition = e.Position;
		}
		
		public override void DispatchOtherData()
		{
			base.DispatchOtherData();

			lock (this.aircraftSightings)
			{
				if (this.aircraftSightings.Count > 0)
				{
					// The whole batch is reported between BeginChanges and EndChanges, with
					// bearingless and positioned targets each sent through their own call, and
					// then the list is emptied.
					this.aircraftService.BeginChanges();
					foreach (OtherAircraftSightingBase sighting in this.aircraftSightings)
						if (sighting is BearinglessTarget)
							this.aircraftService.ReportBearinglessTargetSighting((BearinglessTarget)sighting);
						else
							this.aircraftService.ReportPositionedTargetSighting((OtherAircraftSighting)sighting);
					this.aircraftSightings.Clear();
					this.aircraftService.EndChanges();
				}

				// Called on every dispatch, so a null warning from PFLAU clears the warning shown.
				this.warningService.SetTrafficWarning(this.trafficWarning);
			}
		}

		
		private void OnConnectionStatusChanged(object sender, EventArgs e)
		{
			// Any status change that Close did not cause is reported as a lost connection.
			if (!this.expectingDisconnect)
				this.OnConnectionLost(new ConnectionLostEventArgs(null));
		}


		protected override void ProcessUnknownSentence(string[] words)
		{
			// words[0] holds the sentence name; names not listed here are ignored.
			switch (words[0])
			{
				case "PFLAU":
					this.ProcessPFLAU(words);
					break;

				case "PFLAA":
					this.ProcessPFLAA(words);
					break;

				case "PFLAE":
					this.ProcessPFLAE(words);
					break;

				case "PFLAV":
					break;

				case "PGRMZ":
					this.ProcessPGRMZ(words);
					break;

				case "PFLAS":
					break;
			}
		}

		
		
		private void ProcessPGRMZ(string[] words)
		{
			// Own barometric alt.
			float altitude = float.Parse(words[1], CultureInfo.InvariantCulture);
			// Only feet are accepted; any other unit letter in the second field throws.
			if (words[2].ToUpperInvariant() != "F")
				throw new NotSupportedException();
		}

		
		private void ProcessPFLAE(string[] words)
		{
			// Alert status
			int status = int.Parse(words[2], CultureInfo.InvariantCulture);

			// Alert detail
			string detail = words[3];
		}
		
		private void ProcessPFLAA(string[] words)
		{
			if (double.IsNaN(this.lastPosition.Latitude) ||
				double.IsNaN(this.lastPosition.Longitude) ||
				float.IsNaN(this.lastPosition.AltitudeMetres))
			{
				return;
			}

		    // Fields used by index: 1 threat, 2 and 3 metres north and east, 4 metres vertical, 5
		    // and 6 identifier type and text, 7 track, 9 ground speed in m/s, 10 climb rate in
		    // m/s, 11 aircraft type in hex.
		    AircraftThreatType threatType = (AircraftThreatType) int.Parse(words[1], CultureInfo.InvariantCulture);
			int relativeNorth = int.Parse(words[2], CultureInfo.InvariantCulture);
			// A blank east offset is marked with int.MinValue, which later produces a bearingless
			// target.
			int relativeEast = words[3].Length == 0 ? int.MinValue : int.Parse(words[3], CultureInfo.InvariantCulture);
			int relativeVertical;
			// Without a vertical offset no altitude can be worked out, so the sentence is dropped.
			if (words[4].Length > 0)
				relativeVertical = int.Parse(words[4], CultureInfo.InvariantCulture);
			else
				return;

			AircraftIdentificationType idType = AircraftIdentificationType.None;
			if (words[5].Length > 0)
				idType = (AircraftIdentificationType) int.Parse(words[5], CultureInfo.InvariantCulture);
			// An identifier type outside the enum throws NotSupportedException.
			if (!Enum.IsDefined(typeof(AircraftIdentificationType), idType))
				throw new NotSupportedException();
			
			string idText = words[6];
			int trackOfTarget = words[7].Length == 0 ? int.MinValue : int.Parse(words[7], CultureInfo.InvariantCulture);
			if (words[8].Length > 0)
				float.Parse(words[8], CultureInfo.InvariantCulture);
			// Multiplying by 1.9438444 turns m/s into knots, e.g. 10 m/s is about 19.4 kt; a blank
			// speed or climb rate becomes NaN.
			float groundSpeed = (words[9].Length == 0) ? float.NaN :
			    float.Parse(words[9], CultureInfo.InvariantCulture)*1.9438444f;
			// Climb rate in m/s times 60 and times 3.28084 gives ft/min, e.g. 2 m/s is about 394
			// ft/min.
			float climbRate = (words[10].Length == 0) ? float.NaN :
			    float.Parse(words[10], CultureInfo.InvariantCulture)*60*3.28084f;
			// The aircraft type field is hexadecimal, e.g. "A" parses to 10.
			AircraftType aircraftType = (AircraftType) Convert.ToInt32(words[11], 16);

			
			string label;
			string extraInfo;
			if (idType == AircraftIdentificationType.None)
			{
				label = "MODEC";
				extraInfo = string.Empty;
			}
			else
			{
				label = (idType == AircraftIdentificationType.Icao) ? "I" : "F";
				label += idText;

				if (label.IndexOf('!') != -1)
				{
					extraInfo = label.Substring(label.IndexOf('!') + 1);
					label = label.Substring(0, label.IndexOf('!'));

					// A target with text after '!' and no east offset has its threat reset to
					// Unspecified.
					if (relativeEast == int.MinValue)
						threatType = AircraftThreatType.Unspecified;
				}
				else
					extraInfo = string.Empty;
			}

			// The identifier is the address in hex, after the I (ICAO) or F (FLARM) of the label.
			OtherAircraftIdentifier identifier = idType == AircraftIdentificationType.None ? OtherAircraftIdentifier.GenericBearingless :
				new OtherAircraftIdentifier(idType == AircraftIdentificationType.Icao ? OtherAircraftIdentifierType.AdsBIcao : OtherAircraftIdentifierType.FlarmSpecific, OtherAircraftIdentifier.ParseHexcode(label.Substring(1)));

			// Symbol icon
			AircraftSymbolType symbol = AircraftSymbolType.Aeroplane;
			// Aircraft types not listed here keep the aeroplane symbol.
			switch (aircraftType)
			{
				case AircraftType.Glider:
				case AircraftType.HangGlider:
				case AircraftType.ParaGlider:
					symbol = AircraftSymbolType.Glider;
					break;

				case AircraftType.Helicopter:
					symbol = AircraftSymbolType.Helicopter;
					break;

				case AircraftType.Jet:
					symbol = AircraftSymbolType.Airliner;
					break;

				case AircraftType.PilotAwareFastJet:
					symbol = AircraftSymbolType.FastJet;
					break;

				case AircraftType.PilotAwareMicrolight:
					symbol = AircraftSymbolType.Microlight;
					break;
			}
			
			// Create the PowerFlarm sighting
			OtherAircraftSightingBase sighting;
			float relativeVerticalFt = relativeVertical*3.28084f;
			// With no east offset, relativeNorth is used as the distance, e.g. 3704 m gives 2 NM.
			if (relativeEast == int.MinValue)
			{
				float distanceNm = relativeNorth/1852f;
				
				sighting = new BearinglessTarget(identifier, symbol,
					this.lastPosition.AltitudeMetres*3.28084f + relativeVerticalFt,
					climbRate, extraInfo, distanceNm, threatType);
			}
			else
			{
				// Atan2 of east over north gives a bearing between -180 and 180 degrees; e.g. 1000
				// m north and 1000 m east gives 45° at about 0.76 NM.
				float bearing = (float)(Math.Atan2(relativeEast, relativeNorth)*180/Math.PI);
				float horizontalDistanceNm = (float)Math.Sqrt(Math.Pow(relativeNorth, 2) + Math.Pow(relativeEast, 2))/1852f;
				EarthPosition aircraftPosition = GreatCircle.CalculatePosition(
					new EarthPosition(this.lastPosition.Longitude, this.lastPosition.Latitude),
					(double)bearing, (double)horizontalDistanceNm);
				// A missing track is sent as 0.
				sighting = new OtherAircraftSighting(identifier, symbol,
					this.lastPosition.AltitudeMetres*3.28084f + relativeVerticalFt, climbRate, extraInfo,
					aircraftPosition, trackOfTarget==int.MinValue ? 0 : trackOfTarget,
					groundSpeed);
			}
			
			lock (this.aircraftSightings)
				this.aircraftSightings.Add(sighting);
		}


		private void ProcessPFLAU(string[] words)
		{
			// Fields used by index: 5 alarm level, 6 relative bearing, 7 alarm type, 8 vertical
			// metres, 9 distance metres; blank fields give 0, int.MinValue, 0 or NaN.
			AlarmLevel alarmLevel = (AlarmLevel) (words[5].Length > 0 ? int.Parse(words[5], CultureInfo.InvariantCulture) : 0);
			int relativeBearing = words[6].Length > 0 ? int.Parse(words[6], CultureInfo.InvariantCulture) : int.MinValue;
			int alarmType = words[7].Length > 0 ? int.Parse(words[7], CultureInfo.InvariantCulture) : 0;
			float relativeVertical = (words[8].Length > 0) ? int.Parse(words[8], CultureInfo.InvariantCulture)*3.28084f : float.NaN;
			float relativeDistance = (words[9].Length > 0) ? int.Parse(words[9], CultureInfo.InvariantCulture)/1852f : float.NaN;

			// The fallback also needs a valid own track, so none is made before the position
			// source reports one.
			if (relativeBearing == int.MinValue && alarmType >= 0 && alarmType <= 2 && this.lastPosition.TrackValid &&
				!float.IsNaN(relativeVertical) && !float.IsNaN(relativeDistance))
			{
				// Sometimes PowerFlarm gives distance, bearing, vertical diff and alarm zone but doesn't actually tell us
				// where the aircraft is ("relative bearing" is blank). Seems to be specifically when it's detecting a SSR
				// target. Trying to plot that aircraft causes it to turn in a circle. To handle this, say that if bearing
				// is blank but alarm zone is 0, 1 or 2 - the most severe alert zones -we should still show the aircraft.
				BearinglessTarget sighting = new BearinglessTarget(OtherAircraftIdentifier.GenericBearingless, AircraftSymbolType.Unknown,
					this.lastPosition.AltitudeMetres*3.28084f + relativeVertical, 0, string.Empty, relativeDistance, AircraftThreatType.LowLevel);
				
				lock (this.aircraftSightings)
					this.aircraftSightings.Add(sighting);

				// Replaces the blank-bearing marker so the warning below gets a bearing of 0
				// rather than int.MinValue.
				relativeBearing = 0;
			}
			
			lock (this.aircraftSightings)
			{
				// A warning is kept only for Important or Urgent alarms of type 1 or 2; anything
				// else clears it.
				if (alarmLevel == AlarmLevel.Important || alarmLevel == AlarmLevel.Urgent)
				{
					if (alarmType == 1 || alarmType == 2)
					{
						this.trafficWarning = new TrafficWarning(null, relativeDistance, relativeVertical, relativeBearing);
						return;
					}
				}

				this.trafficWarning = null;
			}
		}

		private void OnIncomingSentence(object sender, IncomingSentenceEventArgs e)
		{
			// Each sentence gets CR LF added back before it joins the parser buffer.
			this.AppendBuffer(e.Sentence + "\r\n");
		}

		/// <summary>
		///     Gets whether the GPS source is open and data is being read.
		/// </summary>
		public override bool IsOpen
		{
			// True whenever a connection was supplied, whatever that connection's current state.
			get { return this.connection != null; }
		}

		/// <summary>
		///     Closes the NMEA 0183 source and stops accepting input.
		/// </summary>
		public override void Close()
		{
			// Set before disconnecting, so the status change this causes is not reported as a lost
			// connection.
			this.expectingDisconnect = true;
			this.connection.HardDisconnect();
		}

		
		public override void Open(string portName, int baud)
		{
			// The device comes only through the constructor's connection, so opening by port
			// always throws.
			throw new InvalidOperationException();
		}
	}
}
