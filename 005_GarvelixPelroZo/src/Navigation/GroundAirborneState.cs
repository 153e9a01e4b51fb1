namespace Garvelix.PelroZo.Navigation
{
    /// <summary>
    /// Whether a traffic source said the aircraft is on the ground or airborne; Unknown when it
    /// didn't say, and terrain then decides.
    /// </summary>
    enum GroundAirborneState
    {
        Unknown,
        OnGround,
        Airborne
    }
}
