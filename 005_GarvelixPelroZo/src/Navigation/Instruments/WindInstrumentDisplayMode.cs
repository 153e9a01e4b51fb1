namespace Garvelix.PelroZo.Navigation.Instruments
{
    /// <summary>
    /// Whether the wind instrument shows the wind itself or its head/tail and cross components.
    /// </summary>
    enum WindInstrumentDisplayMode
    {
        WindValue,
        ComponentValue
    }
}
