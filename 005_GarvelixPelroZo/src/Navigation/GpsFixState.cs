namespace Garvelix.PelroZo.Navigation
{
    /// <summary>
    /// Fix quality band taken from the horizontal dilution of precision (GpsServices).
    /// </summary>
    enum GpsFixState
    {
        None,
        Poor,
        Moderate,
        Good,
        Excellent
    }
}
