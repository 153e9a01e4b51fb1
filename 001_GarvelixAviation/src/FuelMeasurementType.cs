namespace Garvelix.Aviation
{
    /// <summary>
    /// Represents the type of measurement of fuel.
    /// </summary>
    public enum FuelMeasurementType
    {
        /// <summary>
        /// Whether fuel is measured by volume or weight.
        /// </summary>
        Volume,
        Weight
    }
}
