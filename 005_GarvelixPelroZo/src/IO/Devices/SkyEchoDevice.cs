/*
 * Extends GDL90 handling with decoding of FLARM reports carried inside an OEM message, and adds
 * HTTP helpers that read and write device settings. Messages of other types go to the base class.
 * Type 117 packets with OEM id 65 and sub id 17 are decoded only when FLARM decoding was enabled
 * at construction, which SupportsFlarmDecoding can decide from a device login. Each decoded report
 * becomes a sighting, using the device's pending own position as reference, and is passed to the
 * base sighting notification. Two sets, guarded by one lock, count distinct FLARM-decoded and
 * ADS-B identifiers for the count properties.
 */
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.IO.Devices.Transport;
using Garvelix.PelroZo.Navigation;
using FlarmDecode;
using AircraftType = FlarmDecode.AircraftType;
using LightJson;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AircraftSymbolType = Garvelix.Aviation.AircraftSymbolType;

namespace Garvelix.PelroZo.IO.Devices
{
  internal class SkyEchoDevice : Gdl90Device
  {
    private const byte GEnModMessageType = 117;
    private const byte UAvionixOemId = 65;
    private const byte UAvionixFlarmReport = 17;
    private const int FlarmPacketLength = 24;
    private static readonly Guid FlarmLicenseGuid = new Guid("{9E218763-4329-4F5E-9E97-80C307269937}");

    private IDeviceTransport transport;
    private ApplicationEnvironment environment;
    private bool supportsFlarmDecoding;
    /// <summary>
    /// Distinct ADS-B identifiers seen through NotifyAircraftSighting. The set ignores repeats, and
    /// nothing here removes entries.
    /// </summary>
    private HashSet<OtherAircraftIdentifier> adsbCounter;
    /// <summary>
    /// Distinct identifiers produced by FLARM decoding. Both sets are also read by the count
    /// properties, so every access goes through sync.
    /// </summary>
    private HashSet<OtherAircraftIdentifier> flarmCounter;
    private object sync = new object();

    public SkyEchoDevice(IDeviceTransport transport, ApplicationEnvironment environment, bool supportsFlarmDecoding)
      : base(transport, environment.InFlightServices.OtherAircraftService, environment.InFlightServices.TacticalRainfallOverlay, environment.TafMetarContainer, environment.InFlightServices.GroundstationMonitoring)
    {
      this.transport = transport;
      this.environment = environment;
      this.supportsFlarmDecoding = supportsFlarmDecoding;
      this.adsbCounter = new HashSet<OtherAircraftIdentifier>();
      this.flarmCounter = new HashSet<OtherAircraftIdentifier>();

      transport.ConnectionStatusChanged += this.OnConnectionStatusChanged;
    }

    public static bool SupportsFlarmDecoding(DeviceLogin deviceLogin)
    {
      return deviceLogin.FindValidLicense(FlarmLicenseGuid) != null;
    }

    protected override void ProcessGdl90Message(byte messageType, byte[] packet)
    {
      if (messageType != GEnModMessageType)
      {
        base.ProcessGdl90Message(messageType, packet);
        return;
      }
      // Byte 2 carries the OEM id. Type 117 packets from any other OEM are dropped, not handed to
      // the base class.
      if (packet[2] != UAvionixOemId)
      {
        return;
      }
      ProcessUAvionixOem(packet);
    }

    private void ProcessUAvionixOem(byte[] packet)
    {
      byte subId = packet[3];
      if (subId != UAvionixFlarmReport || !this.supportsFlarmDecoding)
      {
        return;
      }
      ProcessFlarmReport(packet);
    }

    private void ProcessFlarmReport(byte[] packet)
    {
      // The decoder needs the receiver's own position as a reference, so reports are dropped until
      // the base class holds a valid latitude and longitude.
      if (!this.PendingPosition.LatitudeValid || !this.PendingPosition.LongitudeValid)
      {
        return;
      }

      byte[] payload = new byte[FlarmPacketLength];
      // The 24-byte FLARM payload starts at offset 10, so a packet shorter than 34 bytes makes
      // Array.Copy throw.
      Array.Copy(packet, 10, payload, 0, FlarmPacketLength);

      uint garminCurrentTime = Convert32BitUInt(packet, 5);
      // Own position is passed as integers in 1e-7 degrees, so 47.5 degrees becomes 475000000, and
      // altitude is passed as 0. A null result means the payload gave no report.
      AircraftInformation report = Marshaller.unmarshall(payload, garminCurrentTime, new Wgs84Point((int)Math.Round(this.PendingPosition.Latitude * 1e7), (int)Math.Round(this.PendingPosition.Longitude * 1e7), 0));
      if (report == null)
      {
        return;
      }

      OtherAircraftIdentifierType identifierType;
      OtherAircraftIdentifier aircraftIdentifier;
      // Only ICAO, random and FLARM radio ids produce a sighting. Any other id type ends
      // processing here.
      if (report.RadioIdentifier.Type == RadioIdentifier.RadioIdentifierType.ID_TYPE_ICAO)
      {
        identifierType = OtherAircraftIdentifierType.AdsBIcao;
        aircraftIdentifier = new OtherAircraftIdentifier(identifierType, report.RadioIdentifier.Identifier);
      }
      else if (report.RadioIdentifier.Type == RadioIdentifier.RadioIdentifierType.ID_TYPE_RANDOM)
      {
        identifierType = OtherAircraftIdentifierType.FlarmRandom;
        aircraftIdentifier = new OtherAircraftIdentifier(identifierType, report.RadioIdentifier.Identifier);
      }
      else if (report.RadioIdentifier.Type == RadioIdentifier.RadioIdentifierType.ID_TYPE_FLARM)
      {
        identifierType = OtherAircraftIdentifierType.FlarmSpecific;
        aircraftIdentifier = new OtherAircraftIdentifier(identifierType, report.RadioIdentifier.Identifier);
      }
      else
      {
        return;
      }

      AircraftSymbolType aircraftType = SkyEchoDevice.ConvertFlarmAircraftType(report.Type);
      EarthPosition position = new EarthPosition(report.PositionIn2Seconds.Longitude / 1e7, report.PositionIn2Seconds.Latitude / 1e7);
      CorrectAltitudeEventArgs args = new CorrectAltitudeEventArgs(position.LongitudeInDegrees, position.LatitudeInDegrees, report.PositionIn2Seconds.Altitude);
      // Gives the base class's altitude correction a chance to adjust the reported altitude. The
      // value used below is read back from args.AltitudeMetres afterwards.
      this.OnCorrectGpsAltitude(args);

      float altitudeFeet = args.AltitudeMetres * 3.28084f; // metres to feet
      // 0.0194384 converts cm/s to knots, so 1000 gives about 19.4 kt. The climb factor likewise
      // treats the rate as cm/s, so 508 gives about 1000 ft/min.
      float groundspeedKnots = (float)report.Speed * 0.0194384f;
      float climbRateFeetMinute = report.ClimbRate * 0.0328084f * 60f;
      string description;
      // ICAO targets get "!" plus their hex code as the description. Every other id type is
      // labelled "Flarm".
      if (identifierType == OtherAircraftIdentifierType.AdsBIcao)
      {
        description = "!" + OtherAircraftIdentifier.FormatHexcode(aircraftIdentifier.Value);
      }
      else
      {
        description = "Flarm";
      }

      lock (this.sync)
      {
        this.flarmCounter.Add(aircraftIdentifier);
      }

      OtherAircraftSighting sighting = new OtherAircraftSighting(
        aircraftIdentifier,
        aircraftType,
        altitudeFeet,
        climbRateFeetMinute,
        description,
        position,
        (float)report.Track,
        groundspeedKnots
      );

      // Calls the base directly and skips this class's override, so decoded FLARM targets, ICAO
      // ones included, are counted only in flarmCounter.
      base.NotifyAircraftSighting(sighting);
    }

    protected override void NotifyAircraftSighting(OtherAircraftSighting sighting)
    {
      base.NotifyAircraftSighting(sighting);

      switch (sighting.UniqueIdentifier.Type)
      {
        case OtherAircraftIdentifierType.AdsBIcao:
        case OtherAircraftIdentifierType.AdsBNonIcao:
          lock (this.sync)
          {
            this.adsbCounter.Add(sighting.UniqueIdentifier);
          }
          break;
        default:
          break;
      }
    }

    private static uint Convert32BitUInt(byte[] packet, int startPosition)
    {
      // BitConverter reads the first four bytes in the machine's byte order, which puts the least
      // significant byte first on little-endian hosts. The fifth, zero byte is never read.
      return BitConverter.ToUInt32(new byte[] { packet[startPosition], packet[startPosition + 1], packet[startPosition + 2], packet[startPosition + 3], 0 }, 0);
    }

    public static AircraftSymbolType ConvertFlarmAircraftType(AircraftType flarmType)
    {
      switch (flarmType)
      {
        case AircraftType.AT_BALLOON:
          return AircraftSymbolType.Balloon;
        case AircraftType.AT_GLIDER:
          return AircraftSymbolType.Glider;
        case AircraftType.AT_HELICOPTER:
          return AircraftSymbolType.Helicopter;
        case AircraftType.AT_JET:
          // Jets get the twin-turboprop symbol, and unlisted FLARM types fall back to the default
          // symbol.
          return AircraftSymbolType.TwinTurbopropFixedDefault;
        default:
          return AircraftSymbolType.Default;
      }
    }

    public int FlarmTargetsDecoded
    {
      get
      {
        lock (this.sync)
        {
          return this.flarmCounter.Count;
        }
      }
    }

    public int AdsbTargetsReceived
    {
      get
      {
        lock (this.sync)
        {
          return this.adsbCounter.Count;
        }
      }
    }

    private void OnConnectionStatusChanged(object sender, EventArgs e)
    {
      return;
    }

    public override NoLocationStatus GetNoLocationMessage(out string message, out string submessage)
    {
      NoLocationStatus status = base.GetNoLocationMessage(out message, out submessage);

      return status;
    }

    public bool IsWifiSsidValid(string ssid)
    {
      // Case-sensitive prefix test. A null ssid throws.
      return ssid.StartsWith("SkyEcho_");
    }

    /// <summary>
    /// Posts the serialized settings to the device's config endpoint with a five-second limit. A
    /// timeout surfaces as OperationCanceledException and becomes the "no response" error. Any
    /// other failure, including a non-success status caught by EnsureSuccessStatusCode, becomes the
    /// "invalid response" error.
    /// </summary>
    public static async Task SaveSettingsToDevice(JsonValue settingsObject)
    {
      string jsonSettingsString = settingsObject.ToString(true);
      try
      {
        var httpClient = new System.Net.Http.HttpClient();
        using (var cts = new System.Threading.CancellationTokenSource())
        {
          cts.CancelAfter(TimeSpan.FromSeconds(5.0));
          var result = await httpClient
              .PostAsync(SkyEchoDevice.baseUrl + "/config/?action=set", new System.Net.Http.StringContent(jsonSettingsString), cts.Token);
          result.EnsureSuccessStatusCode();
        }
      }
      catch (OperationCanceledException)
      {
        throw new Exception("There was no response from your device.");
      }
      catch
      {
        throw new Exception("An invalid response was received from your device.");
      }
    }

    /// <summary>
    /// Fetches the config with the same five-second limit and error messages as
    /// SaveSettingsToDevice. It then parses the body in a separate step, so malformed JSON also
    /// gives the "invalid response" error.
    /// </summary>
    public static async Task<JsonValue> GetSettingsFromDevice()
    {

      string jsonString ;
      try
      {
        using (var httpClient = new System.Net.Http.HttpClient())
        using (var cts = new System.Threading.CancellationTokenSource())
        {
          cts.CancelAfter(TimeSpan.FromSeconds(5.0));
          var result = await httpClient.GetAsync(SkyEchoDevice.baseUrl + "/config/?action=get", cts.Token);
          result.EnsureSuccessStatusCode();
          jsonString = await result.Content.ReadAsStringAsync();
        }
      }
      catch (OperationCanceledException)
      {
        throw new Exception("There was no response from your device.");
      }
      catch (Exception)
      {
        throw new Exception("An invalid response was received from your device.");
      }

      try
      {
        return JsonValue.Parse(jsonString);
      }
      catch
      {
        throw new Exception("An invalid response was received from your device.");
      }
    }

    /// <summary>
    /// Keeps only characters that char.IsLetterOrDigit accepts, so "N-12 3" becomes "N123". Letters
    /// from other scripts are kept too, and an empty input returns an empty string.
    /// </summary>
    public static string StripInvalidCallsignCharacters(string value)
    {
      string strippedValue = string.Empty;
      foreach (char c in value)
      {
        if (char.IsLetterOrDigit(c))
        {
          strippedValue += c;
        }
      }
      return strippedValue;
    }

    /// <summary>
    /// The device host comes from the PELROZO_DEVICE_HOST environment variable, with a fixed
    /// default when it is unset. It is read once, when the class is initialised.
    /// </summary>
    private static readonly string baseUrl = "http://" + (Environment.GetEnvironmentVariable("PELROZO_DEVICE_HOST") ?? "192.168.4.1");
  }
}
