/*
 * Turns simulator text sentences arriving on a device transport into own-ship positions and
 * traffic sightings. Received bytes are decoded as ASCII, buffered and split on CRLF. XGPS
 * sentences update the current position and raise PositionChanged at once. XTRAFFIC sentences are
 * queued under a lock until DispatchOtherData hands them to the aircraft service in one batch.
 * OneSecondTimer drives the transport's heartbeat, and any connection status change resets the
 * position.
 */
using System;
using System.Globalization;
using System.Collections.Generic;

using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.IO.Devices.Transport;
using Garvelix.PelroZo.Navigation;

namespace Garvelix.PelroZo.IO.Devices
{
  internal class XPlaneGps : IGpsProvider
  {
    private IDeviceTransport transport;
    private OtherAircraftService aircraftService;
    private NativeGpsPosition currentPosition;
    private List<OtherAircraftSighting> aircraftSightings;

    public XPlaneGps(IDeviceTransport transport, OtherAircraftService aircraftService)
    {
      this.transport = transport;
      this.aircraftService = aircraftService;
      this.aircraftSightings = new List<OtherAircraftSighting>();

      this.ResetPosition();

      // Assigning the property replaces any delegate already set on the transport, so this object
      // becomes its only byte consumer.
      this.transport.BytesReceived = this.OnBytesReceived;
      transport.ConnectionStatusChanged += new EventHandler(OnConnectionStatusChanged);
    }

    private void OnBytesReceived(byte[] bytes, int start, int length)
    {
      // A CRLF is added to every chunk so that a sentence sent without a terminator is still
      // processed. A chunk that already ends in CRLF produces an extra empty sentence, which
      // matches no prefix and is ignored.
      string data = System.Text.Encoding.ASCII.GetString(bytes, start, length) + "\r\n";
      this.AppendBuffer(data);
    }

    private void OnConnectionStatusChanged(object sender, EventArgs e)
    {
      this.ResetPosition();
    }

    public NoLocationStatus GetNoLocationMessage(out string message, out string submessage)
    {
      message = "Waiting for Simulator";
      submessage = null;
      return NoLocationStatus.NoDevice;
    }

    private void ResetPosition()
    {
      // A fresh position whose only set fields are the three dilution values, each valid at 1.0.
      // Coordinates, altitude, track and speed stay as the new object has them until the next XGPS
      // sentence.
      this.currentPosition = new NativeGpsPosition();
      this.currentPosition.HorizontalDilutionOfPrecisionValid = true;
      this.currentPosition.HorizontalDilutionOfPrecision = 1.0f;
      this.currentPosition.VerticalDilutionOfPrecisionValid = true;
      this.currentPosition.VerticalDilutionOfPrecision = 1.0f;
      this.currentPosition.PositionDilutionOfPrecisionValid = true;
      this.currentPosition.PositionDilutionOfPrecision = 1.0f;
    }

    protected virtual void OnPositionChanged(PositionChangedEventArgs e)
    {
      if (this.PositionChanged != null)
        this.PositionChanged(this, e);
    }

    public event EventHandler<PositionChangedEventArgs> PositionChanged;

    private string buffer = string.Empty;

    private void AppendBuffer(string data)
    {
      this.buffer += data;
      this.ProcessBuffer();
    }

    private void ProcessBuffer()
    {
      int start = 0;
      while (true)
      {
        int crlfPosition = this.buffer.IndexOf("\r\n", start);
        if (crlfPosition == -1)
        {
          // Keeps any text after the last CRLF for the next chunk.
          this.buffer = this.buffer.Substring(start);
          return;
        }
        string sentence = this.buffer.Substring(start, crlfPosition - start);
        start = crlfPosition + 2;
        this.ProcessSentence(sentence);
      }
    }

    private void ProcessSentence(string sentence)
    {
      if (sentence.StartsWith("XGPS"))
      {
        this.ProcessGpsSentence(sentence);
        return;
      }
      if (sentence.StartsWith("XTRAFFIC"))
      {
        this.ProcessTrafficSentence(sentence);
        return;
      }
      if (sentence.StartsWith("XATT"))
      {
        this.ProcessAttitudeSentence(sentence);
        return;
      }
    }

    private void ProcessAttitudeSentence(string sentence)
    {
      try
      {
        var parts = sentence.Split(',');

        var roll = float.Parse(parts[1], CultureInfo.InvariantCulture);
      }
      catch
      {
      }
    }

    private void ProcessTrafficSentence(string sentence)
    {
      try
      {
        // Fields 1 to 5 and 7 to 9 are read, and field 6 is skipped. For example,
        // "XTRAFFIC,42,47.5,-122.3,3500,-200,1,270,120,ABC" gives id 42 at latitude 47.5 and
        // longitude -122.3, 3500 ft, -200 ft/min, heading 270 and 120 kt. A missing or unparsable
        // field drops the whole sentence.
        var parts = sentence.Split(',');

        uint trafficId = uint.Parse(parts[1], CultureInfo.InvariantCulture);
        float latitude = float.Parse(parts[2], CultureInfo.InvariantCulture);
        float longitude = float.Parse(parts[3], CultureInfo.InvariantCulture);
        float altitudeFeet = float.Parse(parts[4], CultureInfo.InvariantCulture);
        float verticalSpeedFeetPerMinute = float.Parse(parts[5], CultureInfo.InvariantCulture);
        float heading = float.Parse(parts[7], CultureInfo.InvariantCulture);
        float groundspeedKnots = float.Parse(parts[8], CultureInfo.InvariantCulture);
        string description = parts[9];

        // Every simulated target gets an ICAO-type identifier and the default symbol.
        OtherAircraftIdentifier identifier = new OtherAircraftIdentifier(OtherAircraftIdentifierType.AdsBIcao, trafficId);
        AircraftSymbolType aircraftType = AircraftSymbolType.Default;
        OtherAircraftSighting sighting = new OtherAircraftSighting(identifier, aircraftType, altitudeFeet, verticalSpeedFeetPerMinute, description, new EarthPosition(longitude, latitude), heading, groundspeedKnots);
        lock (this.aircraftSightings)
        {
          this.aircraftSightings.Add(sighting);
        }
      }
      catch
      {
      }
    }

    private void ProcessGpsSentence(string sentence)
    {
      try
      {
        // Longitude comes before latitude. All five fields are parsed before anything is assigned,
        // so a bad sentence leaves the position unchanged and raises no event.
        var parts = sentence.Split(',');

        var longitude = float.Parse(parts[1], CultureInfo.InvariantCulture);
        var latitude = float.Parse(parts[2], CultureInfo.InvariantCulture);
        var altitudeMetres = float.Parse(parts[3], CultureInfo.InvariantCulture);
        var trackDegrees = float.Parse(parts[4], CultureInfo.InvariantCulture);
        var groundspeedMetresPerSecond = float.Parse(parts[5], CultureInfo.InvariantCulture);

        // An exact zero in either coordinate marks both coordinates invalid.
        this.currentPosition.LongitudeValid = longitude == 0.0 || latitude == 0.0 ? false : true;
        this.currentPosition.Longitude = longitude;
        this.currentPosition.LatitudeValid = longitude == 0.0 || latitude == 0.0 ? false : true;
        this.currentPosition.Latitude = latitude;
        this.currentPosition.AltitudeValid = true;
        this.currentPosition.AltitudeMetres = altitudeMetres;
        this.currentPosition.TrackValid = true;
        this.currentPosition.Track = trackDegrees;
        this.currentPosition.SpeedValid = true;
        // Metres per second to knots: 50 m/s gives about 97.2 kt.
        this.currentPosition.Speed = groundspeedMetresPerSecond * 1.9438444f;
        this.currentPosition.DateTimeValid = true;
        // The time is the moment of receipt, not a value from the sentence.
        this.currentPosition.DateTime = DateTime.UtcNow;
      }
      catch
      {
        return;
      }

      this.OnPositionChanged(new PositionChangedEventArgs(this.currentPosition));
    }

    public void Close()
    {
      this.transport.Close();
    }

    public void OneSecondTimer()
    {
      this.transport.Heartbeat();
    }

    public void DispatchOtherData()
    {
      // The lock is held while the service is called, so traffic parsing waits until the batch has
      // been reported. With no queued sightings, BeginChanges and EndChanges are not called.
      lock (this.aircraftSightings)
      {
        if (this.aircraftSightings.Count == 0)
        {
          return;
        }
        aircraftService.BeginChanges();
        foreach (var sighting in this.aircraftSightings)
        {
          this.aircraftService.ReportPositionedTargetSighting(sighting);
        }
        this.aircraftSightings.Clear();
        aircraftService.EndChanges();
      }
    }

    public static int UdpListeningPort
    {
      get
      {
        return 49002;
      }
    }
  }
}
