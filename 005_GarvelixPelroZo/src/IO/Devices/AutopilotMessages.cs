using System;

namespace Garvelix.PelroZo.IO.Devices
{
  /// <summary>
  /// The NMEA sentences an autopilot is sent, as a mask. Auto (no bit set, the value a device
  /// without the setting reads as) sends every sentence; All sets every bit.
  /// </summary>
  [Flags]
  public enum AutopilotMessages
  {
    Auto = 0,
    Gprmc = 1 << 0,
    Gprmb = 1 << 1,
    Gpgga = 1 << 2,
    Gpgsa = 1 << 3,
    Gpgll = 1 << 4,
    Gpbod = 1 << 5,
    Gpbwc = 1 << 6,
    Gpvtg = 1 << 7,
    Gpxte = 1 << 8,
    Gpapb = 1 << 9,
    GprteGpwpl = 1 << 10,
    All = Gprmc | Gprmb | Gpgga | Gpgsa | Gpgll | Gpbod | Gpbwc | Gpvtg | Gpxte | Gpapb | GprteGpwpl
  }
}
