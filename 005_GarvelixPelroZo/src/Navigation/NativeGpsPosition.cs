using System;

namespace Garvelix.PelroZo.Navigation
{
    /// <summary>
    /// One fix as a receiver reports it. Each value has its own Valid flag, because receivers
    /// report the parts of a fix in separate sentences; a new instance has nothing valid.
    /// Speed is in knots, track in degrees true, altitude in metres above mean sea level.
    /// </summary>
    struct NativeGpsPosition
    {
        public bool DateTimeValid;
        public DateTime DateTime;

        public GpsFixQuality FixQuality;

        public bool LatitudeValid;
        public double Latitude;
        public bool LongitudeValid;
        public double Longitude;

        public bool AltitudeValid;
        public float AltitudeMetres;

        public bool SpeedValid;
        public float Speed;
        public bool TrackValid;
        public float Track;

        public bool HorizontalDilutionOfPrecisionValid;
        public float HorizontalDilutionOfPrecision;
        public bool VerticalDilutionOfPrecisionValid;
        public float VerticalDilutionOfPrecision;
        public bool PositionDilutionOfPrecisionValid;
        public float PositionDilutionOfPrecision;

        public bool SatelliteCountValid;
        public int SatelliteCount;

        public bool SatellitesInViewValid;
        public NativeGpsSatellite[] SatellitesInView;
    }
}
