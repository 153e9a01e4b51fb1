using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text;
using Garvelix.Aviation;
using Garvelix.Aviation.Weather;
using Garvelix.Mapping;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.IO.Devices.Transport;
using Garvelix.PelroZo.Navigation;
using AircraftSymbolType = Garvelix.Aviation.AircraftSymbolType;

namespace Garvelix.PelroZo.IO.Devices
{
	/// <summary>
	/// A receiver that speaks GDL90 on its transport. Frames are cut out of the byte stream, their
	/// CRC checked, and each message handled by type: the heartbeat (0) publishes the ownship
	/// position gathered since the one before, the ownship report (10) and geometric altitude (11)
	/// build that position, traffic reports (20) become sightings, and UAT uplinks (7) give the
	/// ground station, NEXRAD rainfall into the tactical rainfall overlay and METAR/TAF text into
	/// the weather cache. Sightings, ground stations and rainfall tiles are handed on in
	/// DispatchOtherData.
	/// </summary>
	internal class Gdl90Device : IGpsProviderRequiringGeoidCorrection, IGpsProviderWithUat, ITransportObject
	{
		private const byte HeartbeatMessage = 0;
		private const byte UplinkDataMessage = 7;
		private const byte OwnshipReportMessage = 10;
		private const byte OwnshipGeometricAltitudeMessage = 11;
		private const byte TrafficReportMessage = 20;

		private const int UplinkPayloadLength = 432;
		private const int RegionalNexradProduct = 63;
		private const int ConusNexradProduct = 64;
		private const int TextProduct = 413;

		/// <summary>
		/// The intensity levels 0 to 7 of a NEXRAD bin, from no rain to extreme.
		/// </summary>
		private static readonly Color[] NexradColors = new Color[]
		{
			Color.FromArgb(0, 0, 0, 0),
			Color.FromArgb(90, 0, 200, 0),
			Color.FromArgb(160, 0, 170, 0),
			Color.FromArgb(180, 255, 255, 0),
			Color.FromArgb(190, 255, 150, 0),
			Color.FromArgb(200, 255, 0, 0),
			Color.FromArgb(210, 180, 0, 0),
			Color.FromArgb(220, 255, 0, 255),
		};

		private static readonly ushort[] CrcTable = CreateCrcTable();

		private const string DlacAlphabet = "\x03" + "ABCDEFGHIJKLMNOPQRSTUVWXYZ" + "\x1A\t\x1E\n| !\"#$%&'()*+,-./0123456789:;<=>?";

		private IDeviceTransport transport;
		private OtherAircraftService otherAircraft;
		private TacticalRainfallOverlay rainfallOverlay;
		private TafMetarContainer tafMetarContainer;
		private GroundstationMonitoring groundstationMonitoring;
		private FifoGdl90Buffer buffer;

		private object sync = new object();
		private List<OtherAircraftSighting> aircraftSightings = new List<OtherAircraftSighting>();
		private HashSet<EarthPosition> pendingGroundstationPositions = new HashSet<EarthPosition>();
		private List<Point> updatedTiles = new List<Point>();
		private TafMetarPackage pendingWeather = new TafMetarPackage();

		private NativeGpsPosition pendingPosition;
		private bool ownshipReceived;
		private uint ownshipAddress;
		private DateTime lastHeartbeatReceived = DateTime.MinValue;
		private bool gpsPositionValid;
		private bool maintenanceRequired;
		private DateTime lastUatPacketReceived = DateTime.MinValue;

		public event EventHandler<PositionChangedEventArgs> PositionChanged;
		public event EventHandler<CorrectAltitudeEventArgs> CorrectGpsAltitude;
		public event EventHandler LastUatPacketReceivedChanged;

		public Gdl90Device(IDeviceTransport transport, OtherAircraftService otherAircraft, TacticalRainfallOverlay rainfallOverlay,
			TafMetarContainer tafMetarContainer, GroundstationMonitoring groundstationMonitoring)
		{
			this.transport = transport;
			this.otherAircraft = otherAircraft;
			this.rainfallOverlay = rainfallOverlay;
			this.tafMetarContainer = tafMetarContainer;
			this.groundstationMonitoring = groundstationMonitoring;
			this.buffer = new FifoGdl90Buffer(this.OnPacketReceived);

			transport.BytesReceived = this.OnBytesReceived;
			transport.ConnectionStatusChanged += this.OnTransportConnectionStatusChanged;
		}

		public IDeviceTransport Transport
		{
			get { return this.transport; }
		}

		/// <summary>
		/// The ownship position being gathered from this second's reports, published at the next
		/// heartbeat.
		/// </summary>
		protected NativeGpsPosition PendingPosition
		{
			get { return this.pendingPosition; }
		}

		public DateTime LastUatPacketReceived
		{
			get { return this.lastUatPacketReceived; }
		}

		public Gdl90ConnectionStatus ConnectionStatus
		{
			get
			{
				if (!this.transport.IsConnected || this.lastHeartbeatReceived == DateTime.MinValue)
					return Gdl90ConnectionStatus.AwaitingDeviceConnection;
				// Heartbeats come once a second; a device that stops sending them, or asks for
				// maintenance, is unhealthy.
				if (this.maintenanceRequired || DateTime.UtcNow - this.lastHeartbeatReceived > TimeSpan.FromSeconds(3))
					return Gdl90ConnectionStatus.ConnectionUnhealthy;
				return Gdl90ConnectionStatus.ConnectionHealthy;
			}
		}

		private void OnBytesReceived(byte[] bytes, int start, int length)
		{
			this.buffer.Append(bytes, start, length);
		}

		private void OnTransportConnectionStatusChanged(object sender, EventArgs e)
		{
			// A new connection starts a new stream, so no half frame or half-built fix carries over.
			this.buffer.Reset();
			lock (this.sync)
			{
				this.pendingPosition = new NativeGpsPosition();
				this.ownshipReceived = false;
			}
		}

		/// <summary>
		/// A whole frame, flags included: 0x7E, message type, payload, two CRC bytes (least
		/// significant first), 0x7E.
		/// </summary>
		private void OnPacketReceived(byte[] packet)
		{
			if (packet.Length < 5)
				return;

			int crcPosition = packet.Length - 3;
			ushort crc = CalculateCrc(packet, 1, crcPosition - 1);
			if (crc != (ushort)(packet[crcPosition] | (packet[crcPosition + 1] << 8)))
				return;

			try
			{
				ProcessGdl90Message(packet[1], packet);
			}
			catch (Exception e)
			{
				CrashReporter.LogException(e, "Processing GDL90 Packet " + Convert.ToBase64String(packet));
			}
		}

		protected virtual void ProcessGdl90Message(byte messageType, byte[] packet)
		{
			switch (messageType)
			{
				case HeartbeatMessage:
					ProcessHeartbeat(packet);
					break;
				case UplinkDataMessage:
					ProcessUplink(packet);
					break;
				case OwnshipReportMessage:
					ProcessOwnshipReport(packet);
					break;
				case OwnshipGeometricAltitudeMessage:
					ProcessOwnshipGeometricAltitude(packet);
					break;
				case TrafficReportMessage:
					ProcessTrafficReport(packet);
					break;
				default:
					break;
			}
		}

		private void ProcessHeartbeat(byte[] packet)
		{
			if (packet.Length < 10)
				return;

			byte status1 = packet[2];
			byte status2 = packet[3];
			this.gpsPositionValid = (status1 & 0x80) != 0;
			this.maintenanceRequired = (status1 & 0x40) != 0;
			this.lastHeartbeatReceived = DateTime.UtcNow;

			// Seconds since 0000Z, 17 bits: the top bit is in the second status byte.
			int secondsOfDay = ((status2 & 0x80) << 9) | (packet[5] << 8) | packet[4];
			bool timeValid = (status2 & 0x01) != 0 && secondsOfDay < 86400;

			NativeGpsPosition position;
			lock (this.sync)
			{
				if (!this.ownshipReceived)
					return;

				position = this.pendingPosition;
				this.ownshipReceived = false;
			}

			if (timeValid)
			{
				DateTime now = DateTime.UtcNow;
				DateTime time = now.Date.AddSeconds(secondsOfDay);
				// Just after midnight the device may still report the last seconds of yesterday.
				if (time > now.AddHours(12))
					time = time.AddDays(-1);
				position.DateTime = time;
				position.DateTimeValid = true;
			}

			if (!this.gpsPositionValid)
			{
				position.LatitudeValid = false;
				position.LongitudeValid = false;
			}

			OnPositionChanged(new PositionChangedEventArgs(position));
		}

		private void ProcessOwnshipReport(byte[] packet)
		{
			Gdl90Report report;
			if (!Gdl90Report.TryRead(packet, out report))
				return;

			lock (this.sync)
			{
				this.ownshipAddress = report.Address;
				this.ownshipReceived = true;

				// A zero position with NIC 0 means the device has no fix.
				bool positionValid = report.Nic != 0 || report.Latitude != 0 || report.Longitude != 0;
				this.pendingPosition.LatitudeValid = positionValid;
				this.pendingPosition.Latitude = report.Latitude;
				this.pendingPosition.LongitudeValid = positionValid;
				this.pendingPosition.Longitude = report.Longitude;
				this.pendingPosition.FixQuality = positionValid ? GpsFixQuality.Gps : GpsFixQuality.Unknown;

				this.pendingPosition.SpeedValid = report.GroundSpeedValid;
				this.pendingPosition.Speed = report.GroundSpeed;
				this.pendingPosition.TrackValid = report.TrackValid;
				this.pendingPosition.Track = report.Track;

				// The dilutions are not sent; the navigation accuracy category stands in for them.
				this.pendingPosition.HorizontalDilutionOfPrecisionValid = positionValid;
				this.pendingPosition.HorizontalDilutionOfPrecision = report.Nacp >= 9 ? 1f : report.Nacp >= 7 ? 2f : 5f;
			}
		}

		private void ProcessOwnshipGeometricAltitude(byte[] packet)
		{
			if (packet.Length < 8)
				return;

			// Signed, in 5 ft steps, above the WGS-84 ellipsoid.
			short raw = (short)((packet[2] << 8) | packet[3]);
			float altitudeMetres = raw * 5 / 3.28084f;

			NativeGpsPosition position;
			lock (this.sync)
			{
				position = this.pendingPosition;
			}
			if (!position.LatitudeValid || !position.LongitudeValid)
				return;

			CorrectAltitudeEventArgs args = new CorrectAltitudeEventArgs(position.Longitude, position.Latitude, altitudeMetres);
			OnCorrectGpsAltitude(args);

			// The vertical figure of merit (metres, 0x7FFF none) stands in for the vertical dilution,
			// at the scale GpsServices gives a dilution in metres.
			int verticalMerit = ((packet[4] & 0x7F) << 8) | packet[5];
			lock (this.sync)
			{
				this.pendingPosition.AltitudeValid = true;
				this.pendingPosition.AltitudeMetres = args.AltitudeMetres;
				this.pendingPosition.VerticalDilutionOfPrecisionValid = verticalMerit != 0x7FFF;
				this.pendingPosition.VerticalDilutionOfPrecision = verticalMerit / GpsServices.DopToMetres;
			}
		}

		private void ProcessTrafficReport(byte[] packet)
		{
			Gdl90Report report;
			if (!Gdl90Report.TryRead(packet, out report))
				return;

			// Ground station beacons are not aircraft, and a rebroadcast of ourselves is not traffic.
			if (report.AddressType == 5 || (report.Address == this.ownshipAddress && report.Address != 0))
				return;
			if (report.Latitude == 0 && report.Longitude == 0 && report.Nic == 0)
				return;

			OtherAircraftIdentifierType identifierType;
			switch (report.AddressType)
			{
				case 0:
					identifierType = OtherAircraftIdentifierType.AdsBIcao;
					break;
				case 2:
					identifierType = OtherAircraftIdentifierType.TisBIcao;
					break;
				case 4:
					identifierType = OtherAircraftIdentifierType.SurfaceVehicle;
					break;
				default:
					identifierType = OtherAircraftIdentifierType.AdsBNonIcao;
					break;
			}
			OtherAircraftIdentifier identifier = new OtherAircraftIdentifier(identifierType, report.Address);
			if (identifier == OtherAircraftIdentifier.GenericBearingless)
				return;

			string description = report.Callsign;
			if (description.Length == 0)
				description = identifierType == OtherAircraftIdentifierType.AdsBIcao ? "!" + OtherAircraftIdentifier.FormatHexcode(report.Address) : "ADS-B";

			OtherAircraftSighting sighting = new OtherAircraftSighting(identifier, ConvertEmitterCategory(report.EmitterCategory),
				report.AltitudeValid ? report.AltitudeFeet : float.NaN, report.VerticalSpeedValid ? report.VerticalSpeedFpm : 0,
				description, new EarthPosition(report.Longitude, report.Latitude), report.TrackValid ? report.Track : 0,
				report.GroundSpeedValid ? report.GroundSpeed : 0);
			sighting.AirborneState = report.Airborne ? GroundAirborneState.Airborne : GroundAirborneState.OnGround;

			NotifyAircraftSighting(sighting);
		}

		/// <summary>
		/// Queues a sighting for the next dispatch.
		/// </summary>
		protected virtual void NotifyAircraftSighting(OtherAircraftSighting sighting)
		{
			lock (this.sync)
			{
				this.aircraftSightings.Add(sighting);
			}
		}

		private static AircraftSymbolType ConvertEmitterCategory(byte category)
		{
			switch (category)
			{
				case 1:
					return AircraftSymbolType.GenericFixedWingProp;
				case 2:
					return AircraftSymbolType.TwinTurbopropFixedDefault;
				case 3:
				case 4:
				case 5:
					return AircraftSymbolType.Airliner;
				case 6:
					return AircraftSymbolType.GenericHighPerformance;
				case 7:
					return AircraftSymbolType.Helicopter;
				case 9:
					return AircraftSymbolType.Glider;
				case 10:
					return AircraftSymbolType.Balloon;
				case 12:
					return AircraftSymbolType.Microlight;
				case 14:
					return AircraftSymbolType.Uav;
				default:
					return AircraftSymbolType.Default;
			}
		}

		/// <summary>
		/// A UAT uplink: 3 bytes time of reception, then the 432-byte uplink payload, which is an
		/// 8-byte ground station header and information frames.
		/// </summary>
		private void ProcessUplink(byte[] packet)
		{
			const int payloadStart = 5;
			if (packet.Length < payloadStart + UplinkPayloadLength + 3)
				return;

			this.lastUatPacketReceived = DateTime.UtcNow;
			OnLastUatPacketReceivedChanged(EventArgs.Empty);

			// Ground station position: 23 bits of latitude and 24 of longitude in units of
			// 360/2^24 degrees, and a valid flag.
			int rawLatitude = (packet[payloadStart] << 15) | (packet[payloadStart + 1] << 7) | (packet[payloadStart + 2] >> 1);
			int rawLongitude = ((packet[payloadStart + 2] & 0x01) << 23) | (packet[payloadStart + 3] << 15) | (packet[payloadStart + 4] << 7) | (packet[payloadStart + 5] >> 1);
			bool positionValid = (packet[payloadStart + 5] & 0x01) != 0;
			bool applicationDataValid = (packet[payloadStart + 6] & 0x20) != 0;
			if (positionValid)
			{
				double latitude = rawLatitude * 360.0 / 16777216.0;
				if (latitude > 90)
					latitude -= 180;
				double longitude = rawLongitude * 360.0 / 16777216.0;
				if (longitude > 180)
					longitude -= 360;
				lock (this.sync)
				{
					this.pendingGroundstationPositions.Add(new EarthPosition(longitude, latitude));
				}
			}

			if (!applicationDataValid)
				return;

			// Information frames: 9 bits of length, 3 reserved, 4 of type, then the data.
			int position = payloadStart + 8;
			int end = payloadStart + UplinkPayloadLength;
			while (position + 2 <= end)
			{
				int length = (packet[position] << 1) | (packet[position + 1] >> 7);
				int frameType = packet[position + 1] & 0x0F;
				if (length == 0 || position + 2 + length > end)
					break;

				if (frameType == 0)
					ProcessApdu(packet, position + 2, length);

				position += 2 + length;
			}
		}

		/// <summary>
		/// A FIS-B application data unit: flags, product identifier and time, then the product.
		/// Segmented products are not joined up.
		/// </summary>
		private void ProcessApdu(byte[] data, int start, int length)
		{
			if (length < 4)
				return;

			int productId = ((data[start] & 0x1F) << 6) | (data[start + 1] >> 2);
			bool segmented = (data[start + 1] & 0x02) != 0;
			int timeOption = ((data[start + 1] & 0x01) << 1) | (data[start + 2] >> 7);
			int headerLength = timeOption == 0 ? 4 : timeOption == 3 ? 6 : 5;
			if (segmented || length <= headerLength)
				return;

			switch (productId)
			{
				case RegionalNexradProduct:
				case ConusNexradProduct:
					ProcessNexrad(data, start + headerLength, length - headerLength);
					break;
				case TextProduct:
					ProcessText(DecodeDlac(data, start + headerLength, length - headerLength));
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// A NEXRAD block: the run-length flag, hemisphere, scale and block number, then either 128
		/// run-length coded bins (4 rows of 32) or a map of blocks with no rain.
		/// </summary>
		private void ProcessNexrad(byte[] data, int start, int length)
		{
			if (length < 4)
				return;

			bool runLengthEncoded = (data[start] & 0x80) != 0;
			bool south = (data[start] & 0x40) != 0;
			int scaleFactor = ((data[start] & 0x30) >> 4) == 1 ? 5 : ((data[start] & 0x30) >> 4) == 2 ? 9 : 1;
			int blockNumber = ((data[start] & 0x0F) << 16) | (data[start + 1] << 8) | data[start + 2];

			if (runLengthEncoded)
			{
				byte[] intensities = new byte[128];
				int bin = 0;
				for (int i = start + 3; i < start + length && bin < intensities.Length; i++)
				{
					int run = (data[i] >> 3) + 1;
					byte intensity = (byte)(data[i] & 0x07);
					for (int j = 0; j < run && bin < intensities.Length; j++)
						intensities[bin++] = intensity;
				}

				GlobalBlock block = GlobalBlock.Create(new GlobalBlockAddress(south, blockNumber), scaleFactor);
				if (block != null)
					FillBlock(block, intensities);
			}
			else
			{
				// The block itself has no rain, and so does each block named by a bit of the map:
				// the top four bits of the first byte name the next four blocks, and bit j of each
				// further byte i names the block 8i + j - 3 along, wrapping within the row.
				List<int> emptyBlocks = new List<int>();
				emptyBlocks.Add(blockNumber);
				int rowStart = blockNumber - blockNumber % 450;
				int bitmapLength = data[start + 3] & 0x0F;
				for (int i = 0; i < bitmapLength && start + 3 + i < start + length; i++)
				{
					byte bits = i == 0 ? (byte)(data[start + 3] & 0xF0) : data[start + 3 + i];
					for (int j = 0; j < 8; j++)
					{
						if ((bits & (1 << j)) != 0)
							emptyBlocks.Add(rowStart + (blockNumber - rowStart + 8 * i + j - 3) % 450);
					}
				}

				byte[] noRain = new byte[128];
				foreach (int emptyBlock in emptyBlocks)
				{
					GlobalBlock block = GlobalBlock.Create(new GlobalBlockAddress(south, emptyBlock), scaleFactor);
					if (block != null)
						FillBlock(block, noRain);
				}
			}
		}

		/// <summary>
		/// Paints the bins of one block into every rainfall tile that it touches.
		/// </summary>
		private unsafe void FillBlock(GlobalBlock block, byte[] intensities)
		{
			SphereRegion region = block.Region;
			bool empty = Array.TrueForAll(intensities, i => i == 0);

			foreach (Point tilePosition in TacticalRainfallOverlay.GetTilePositionsFromRegion(region))
			{
				TacticalRadarTile tile = empty ? this.rainfallOverlay.BorrowTileForMakingEmpty(tilePosition) : this.rainfallOverlay.BorrowTileForFilling(tilePosition);
				lock (tile.sync)
				{
					if (tile.Bitmap == null)
						continue;

					PointF northWest = tile.Projection.WorldToLocalPlatform(new EarthPosition(region.LongitudeStart, region.FurthestNorth));
					PointF southEast = tile.Projection.WorldToLocalPlatform(new EarthPosition(region.LongitudeStart + region.LongitudeSpan, region.FurthestSouth));
					int left = Math.Max(0, (int)Math.Floor(Math.Min(northWest.X, southEast.X)));
					int right = Math.Min(tile.PixelWidth, (int)Math.Ceiling(Math.Max(northWest.X, southEast.X)));
					int top = Math.Max(0, (int)Math.Floor(Math.Min(northWest.Y, southEast.Y)));
					int bottom = Math.Min(tile.PixelHeight, (int)Math.Ceiling(Math.Max(northWest.Y, southEast.Y)));
					if (left >= right || top >= bottom)
						continue;

					BitmapData bits = tile.Bitmap.LockBits(new Rectangle(0, 0, tile.PixelWidth, tile.PixelHeight), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
					try
					{
						int* pixels = (int*)bits.Scan0;
						for (int y = top; y < bottom; y++)
						{
							for (int x = left; x < right; x++)
							{
								EarthPosition position = tile.Projection.LocalToWorldPlatform(new PointF(x + 0.5f, y + 0.5f));
								if (position.LongitudeInDegrees < region.LongitudeStart || position.LongitudeInDegrees > region.LongitudeStart + region.LongitudeSpan
									|| position.LatitudeInDegrees < region.FurthestSouth || position.LatitudeInDegrees > region.FurthestNorth)
									continue;
								tile.SetPixel(pixels, x, y, NexradColors[block.GetBinValue(intensities, position) & 0x07]);
							}
						}
					}
					finally
					{
						tile.Bitmap.UnlockBits(bits);
					}
					tile.NotifyUpdated();
				}

				lock (this.sync)
				{
					if (!this.updatedTiles.Contains(tilePosition))
						this.updatedTiles.Add(tilePosition);
				}
			}
		}

		/// <summary>
		/// Six-bit DLAC characters, four to each three bytes. A tab is followed by the number of
		/// spaces it stands for.
		/// </summary>
		private static string DecodeDlac(byte[] data, int start, int length)
		{
			StringBuilder text = new StringBuilder();
			bool tab = false;
			int end = start + length;
			int i = start;
			int step = 0;
			while (i < end)
			{
				int c;
				switch (step)
				{
					case 0:
						c = data[i] >> 2;
						i++;
						break;
					case 1:
						c = ((data[i - 1] & 0x03) << 4) | (data[i] >> 4);
						i++;
						break;
					case 2:
						c = ((data[i - 1] & 0x0F) << 2) | (data[i] >> 6);
						break;
					default:
						c = data[i] & 0x3F;
						i++;
						break;
				}
				step = (step + 1) % 4;

				if (tab)
				{
					text.Append(' ', c);
					tab = false;
				}
				else if (DlacAlphabet[c] == '\t')
				{
					tab = true;
				}
				else
				{
					text.Append(DlacAlphabet[c]);
				}
			}
			return text.ToString();
		}

		/// <summary>
		/// Text records are separated by record separators; each starts with its product name.
		/// METARs, SPECIs and TAFs go to the weather cache at the next dispatch.
		/// </summary>
		private void ProcessText(string text)
		{
			foreach (string record in text.Split('\x1E', '\x03'))
			{
				string trimmed = record.Replace("\n", " ").Trim();
				int space = trimmed.IndexOf(' ');
				if (space == -1)
					continue;

				string product = trimmed.Substring(0, space);
				string bulletin = trimmed.Substring(space + 1);
				try
				{
					if (product == "METAR" || product == "SPECI")
					{
						Metar metar = Metar.Parse(bulletin);
						if (metar != null && metar.Entity != null)
							lock (this.sync)
								this.pendingWeather.Metar.Add(metar);
					}
					else if (product.StartsWith("TAF"))
					{
						Taf taf = Taf.Parse(bulletin);
						if (taf != null && taf.Entity != null)
							lock (this.sync)
								this.pendingWeather.Taf.Add(taf);
					}
				}
				catch
				{
					// A report that does not parse is left out.
				}
			}
		}

		protected virtual void OnPositionChanged(PositionChangedEventArgs e)
		{
			if (this.PositionChanged != null)
				this.PositionChanged(this, e);
		}

		protected virtual void OnCorrectGpsAltitude(CorrectAltitudeEventArgs e)
		{
			if (this.CorrectGpsAltitude != null)
				this.CorrectGpsAltitude(this, e);
		}

		protected virtual void OnLastUatPacketReceivedChanged(EventArgs e)
		{
			if (this.LastUatPacketReceivedChanged != null)
				this.LastUatPacketReceivedChanged(this, e);
		}

		public virtual NoLocationStatus GetNoLocationMessage(out string message, out string submessage)
		{
			submessage = null;
			switch (ConnectionStatus)
			{
				case Gdl90ConnectionStatus.AwaitingDeviceConnection:
					message = this.transport.LastConnectionError ?? this.transport.FriendlyConnectionStatus;
					return NoLocationStatus.NoDevice;
				case Gdl90ConnectionStatus.ConnectionUnhealthy:
					message = this.maintenanceRequired ? "Device Requires Maintenance" : "Device Not Responding";
					return NoLocationStatus.NoDevice;
				default:
					message = this.gpsPositionValid ? "Waiting for GPS Position" : "Seeking GPS Satellites";
					return NoLocationStatus.NoFix;
			}
		}

		public virtual void OneSecondTimer()
		{
			this.transport.Heartbeat();
		}

		public virtual void DispatchOtherData()
		{
			List<OtherAircraftSighting> sightings;
			List<Point> tiles;
			TafMetarPackage weather;
			lock (this.sync)
			{
				this.groundstationMonitoring.ReportGroundstationsInLastSecond(this.pendingGroundstationPositions);
				this.pendingGroundstationPositions.Clear();

				sightings = new List<OtherAircraftSighting>(this.aircraftSightings);
				this.aircraftSightings.Clear();
				tiles = new List<Point>(this.updatedTiles);
				this.updatedTiles.Clear();
				weather = this.pendingWeather;
				if (weather.Metar.Count != 0 || weather.Taf.Count != 0)
					this.pendingWeather = new TafMetarPackage();
			}

			if (sightings.Count > 0)
			{
				this.otherAircraft.BeginChanges();
				foreach (OtherAircraftSighting sighting in sightings)
					this.otherAircraft.ReportPositionedTargetSighting(sighting);
				this.otherAircraft.EndChanges();
			}

			if (tiles.Count > 0)
				this.rainfallOverlay.NotifyTilesUpdated(tiles);

			if (weather.Metar.Count != 0 || weather.Taf.Count != 0)
				this.tafMetarContainer.Merge(weather);
		}

		public void Close()
		{
			this.transport.ConnectionStatusChanged -= this.OnTransportConnectionStatusChanged;
			this.transport.Close();
			this.buffer.Dispose();
		}

		/// <summary>
		/// The CRC-16-CCITT of GDL90, over the message type and payload.
		/// </summary>
		private static ushort CalculateCrc(byte[] data, int start, int length)
		{
			ushort crc = 0;
			for (int i = start; i < start + length; i++)
				crc = (ushort)(CrcTable[crc >> 8] ^ (crc << 8) ^ data[i]);
			return crc;
		}

		private static ushort[] CreateCrcTable()
		{
			ushort[] table = new ushort[256];
			for (int i = 0; i < 256; i++)
			{
				int crc = i << 8;
				for (int bit = 0; bit < 8; bit++)
					crc = (crc << 1) ^ ((crc & 0x8000) != 0 ? 0x1021 : 0);
				table[i] = (ushort)crc;
			}
			return table;
		}

		/// <summary>
		/// The 27-byte body shared by the ownship and traffic reports.
		/// </summary>
		private struct Gdl90Report
		{
			public int AddressType;
			public uint Address;
			public double Latitude;
			public double Longitude;
			public bool AltitudeValid;
			public float AltitudeFeet;
			public bool Airborne;
			public int Nic;
			public int Nacp;
			public bool GroundSpeedValid;
			public float GroundSpeed;
			public bool VerticalSpeedValid;
			public float VerticalSpeedFpm;
			public bool TrackValid;
			public float Track;
			public byte EmitterCategory;
			public string Callsign;

			public static bool TryRead(byte[] packet, out Gdl90Report report)
			{
				report = new Gdl90Report();
				const int p = 2;
				if (packet.Length < p + 27 + 3)
					return false;

				report.AddressType = packet[p] & 0x0F;
				report.Address = (uint)((packet[p + 1] << 16) | (packet[p + 2] << 8) | packet[p + 3]);
				report.Latitude = ReadSigned24(packet, p + 4) * 180.0 / 8388608.0;
				report.Longitude = ReadSigned24(packet, p + 7) * 180.0 / 8388608.0;

				// Pressure altitude in 25 ft steps from -1000 ft; 0xFFF is none.
				int altitude = (packet[p + 10] << 4) | (packet[p + 11] >> 4);
				report.AltitudeValid = altitude != 0xFFF;
				report.AltitudeFeet = altitude * 25 - 1000;

				int misc = packet[p + 11] & 0x0F;
				report.TrackValid = (misc & 0x03) != 0;
				report.Airborne = (misc & 0x08) != 0;

				report.Nic = packet[p + 12] >> 4;
				report.Nacp = packet[p + 12] & 0x0F;

				int horizontalVelocity = (packet[p + 13] << 4) | (packet[p + 14] >> 4);
				report.GroundSpeedValid = horizontalVelocity != 0xFFF;
				report.GroundSpeed = horizontalVelocity;

				// Signed 12 bits in 64 fpm steps; 0x800 is none.
				int verticalVelocity = ((packet[p + 14] & 0x0F) << 8) | packet[p + 15];
				report.VerticalSpeedValid = verticalVelocity != 0x800;
				if (verticalVelocity >= 0x800)
					verticalVelocity -= 0x1000;
				report.VerticalSpeedFpm = verticalVelocity * 64;

				report.Track = packet[p + 16] * 360f / 256f;
				report.EmitterCategory = packet[p + 17];
				report.Callsign = Encoding.ASCII.GetString(packet, p + 18, 8).Trim(' ', '\0');
				return true;
			}

			private static int ReadSigned24(byte[] packet, int start)
			{
				int value = (packet[start] << 16) | (packet[start + 1] << 8) | packet[start + 2];
				if ((value & 0x800000) != 0)
					value -= 0x1000000;
				return value;
			}
		}
	}
}
