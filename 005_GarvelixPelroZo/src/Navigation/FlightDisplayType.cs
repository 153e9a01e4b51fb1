namespace Garvelix.PelroZo.Navigation
{
    /// <summary>
    /// The in-flight display: the moving map or the instrument panel. Chart is the older name of
    /// Maps.
    /// </summary>
    enum FlightDisplayType
    {
        Maps,
        Instruments,

        Chart = Maps
    }
}
