namespace Garvelix.PelroZo.Navigation
{
    /// <summary>
    /// The fix type of the GGA quality indicator: 1 is a plain GPS fix, 2 a differential one.
    /// </summary>
    enum GpsFixQuality : byte
    {
        Unknown,
        Gps,
        DGps
    }
}
