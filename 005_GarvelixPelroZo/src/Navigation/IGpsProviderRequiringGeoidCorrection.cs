using System;

namespace Garvelix.PelroZo.Navigation
{
    /// <summary>
    /// A provider whose altitudes are above the ellipsoid; it asks for each to be corrected to
    /// mean sea level through CorrectGpsAltitude, which GpsServices answers from the geoid table.
    /// </summary>
    interface IGpsProviderRequiringGeoidCorrection : IGpsProvider
    {
        event EventHandler<CorrectAltitudeEventArgs> CorrectGpsAltitude;
    }
}
