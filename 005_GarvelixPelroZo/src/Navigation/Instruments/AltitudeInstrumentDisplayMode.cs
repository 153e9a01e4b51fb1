namespace Garvelix.PelroZo.Navigation.Instruments
{
    /// <summary>
    /// What the altitude instrument shows: GPS altitude, or height above the terrain below.
    /// </summary>
    public enum AltitudeInstrumentDisplayMode
    {
        Altitude,
        HeightAboveGround
    }
}
