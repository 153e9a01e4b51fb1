namespace Garvelix.PelroZo.Navigation
{
    /// <summary>
    /// One satellite in view, from a GSV sentence: elevation and azimuth in degrees, signal to
    /// noise ratio in dB.
    /// </summary>
    struct NativeGpsSatellite
    {
        public int Identifier;
        public int Elevation;
        public int Azimuth;
        public int SignalNoiseRatio;
    }
}
